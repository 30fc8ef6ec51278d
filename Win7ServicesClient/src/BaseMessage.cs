/*
 * A sender number plus text; ToString gives the text alone.
 */
namespace Win7.Services.Client {
    public class BaseMessage {
        public int FromUser { get; set; }

        public string Content { get; set; }

        public override string ToString() {
            return this.Content;
        }
    }
}
