namespace Win7.Services.Client {
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App {
    }
}
