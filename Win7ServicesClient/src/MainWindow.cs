namespace Win7.Services.Client {
    using StriveEngine;
    using StriveEngine.Core;
    using StriveEngine.Tcp.Passive;
    using System;
    using System.IO;
    using Win7.Sqlite;
    using System.Windows;
    using System.Windows.Controls;
    using System.Net;

    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow {
        public MainWindow() {
            InitializeComponent();
        }

        #region Server Info
        /// <summary>
        /// Null means not connected; SendMessage relies on this to choose between connecting and
        /// sending.
        /// </summary>
        private ITcpPassiveEngine tcpPassiveEngine;

        /// <summary>
        /// 初始化websocket
        /// </summary>
        private void InitWebsocket() {
            try {
                this.tcpPassiveEngine = NetworkEngineFactory.CreateTextTcpPassiveEngine(
                                            "127.0.0.1", 9000, new DefaultTextContractHelper("\0"));
                this.tcpPassiveEngine.MessageReceived += delegate(IPEndPoint ip, byte[] bmsg) {
                    // Each received byte array arrives on the network thread; it is deserialized as a
                    // BaseMessage and added as a ListView item on the window's thread.
                    this.Dispatcher.BeginInvoke(new Action(() => this.WebsocketContent.Items.Add(bmsg.Deserialize<BaseMessage>())));
                };
                this.tcpPassiveEngine.Initialize();
                this.WebsocketButton.Content = "Send";
                // Once connected, it sends one message whose only set field is FromUser 0.
                this.tcpPassiveEngine.SendMessageToServer(new BaseMessage {
                    FromUser = 0
                }.Serialize());
            }
            catch {
                // Any exception while connecting lands here: the button text is reset, any partly
                // built engine is disposed, and the field is cleared.
                this.WebsocketButton.Content = "Link Service";
                this.tcpPassiveEngine?.Dispose();
                this.tcpPassiveEngine = null;
            }
        }
        #endregion

        private void SendMessage(object sender, RoutedEventArgs e) {
            if (this.tcpPassiveEngine == null) {
                this.InitWebsocket();
            } else {
                // Only Content is set here, so FromUser keeps its default.
                var message = new BaseMessage {
                    Content = this.WebsocketInput.Text
                };
                var bmsg = message.Serialize();
                this.tcpPassiveEngine.SendMessageToServer(bmsg);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            // Goes three directories above the base directory, so a base of C:\a\b\c\d\ gives
            // C:\a\个人文件\DB\services.db3.
            string dbPath = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Parent.Parent.FullName +
                "\\个人文件\\DB\\services.db3";
            string subject = "备份";
            string body = "Win7数据库数据备份";
            SendEmail.SendMailUseGmail(subject, body, new[] { dbPath }, null, null);
        }
    }
}
