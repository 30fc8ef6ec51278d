// Stand-in for the StriveEngine library (a commercial TCP engine that NuGet does not serve): a plain
// TCP client for a text protocol whose messages end in an end token, with only the members the
// client calls.
namespace StriveEngine {
    using StriveEngine.Core;
    using StriveEngine.Tcp.Passive;

    public static class NetworkEngineFactory {
        public static ITcpPassiveEngine CreateTextTcpPassiveEngine(string serverIP, int serverPort, DefaultTextContractHelper helper) {
            return new TextTcpPassiveEngine(serverIP, serverPort, helper.EndToken);
        }
    }
}

namespace StriveEngine.Core {
    public class DefaultTextContractHelper {
        public DefaultTextContractHelper(string endToken) {
            this.EndToken = endToken;
        }

        public string EndToken { get; private set; }
    }
}

namespace StriveEngine.Tcp.Passive {
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;

    public interface ITcpPassiveEngine : IDisposable {
        event Action<IPEndPoint, byte[]> MessageReceived;

        void Initialize();

        void SendMessageToServer(byte[] message);
    }

    internal class TextTcpPassiveEngine : ITcpPassiveEngine {
        private readonly string serverIP;
        private readonly int serverPort;
        private readonly string endToken;
        private TcpClient client;

        public TextTcpPassiveEngine(string serverIP, int serverPort, string endToken) {
            this.serverIP = serverIP;
            this.serverPort = serverPort;
            this.endToken = endToken;
        }

        public event Action<IPEndPoint, byte[]> MessageReceived;

        public void Initialize() {
            this.client = new TcpClient(this.serverIP, this.serverPort);
            IPEndPoint server = (IPEndPoint)this.client.Client.RemoteEndPoint;
            StreamReader reader = new StreamReader(this.client.GetStream(), Encoding.UTF8);
            // Messages are raised on this receiving thread.
            new Thread(() => this.Receive(server, reader)) { IsBackground = true }.Start();
        }

        public void Dispose() {
            this.client?.Close();
        }

        public void SendMessageToServer(byte[] message) {
            this.client.GetStream().Write(message, 0, message.Length);
        }

        private void Receive(IPEndPoint server, StreamReader reader) {
            string pending = "";
            char[] buffer = new char[4096];
            int read, end;
            try {
                while ((read = reader.Read(buffer, 0, buffer.Length)) > 0) {
                    pending += new string(buffer, 0, read);
                    while ((end = pending.IndexOf(this.endToken, StringComparison.Ordinal)) >= 0) {
                        byte[] message = Encoding.UTF8.GetBytes(pending.Substring(0, end + this.endToken.Length));
                        pending = pending.Substring(end + this.endToken.Length);
                        this.MessageReceived?.Invoke(server, message);
                    }
                }
            }
            catch (IOException) {
            }
            catch (ObjectDisposedException) {
            }
        }
    }
}
