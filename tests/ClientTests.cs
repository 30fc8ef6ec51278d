/*
 * Checks the JSON frame format and the backup mail. One test round-trips a message through
 * Serialize and Deserialize. The other runs a bare SMTP listener on loopback port 9125, sends
 * through SendEmail, and searches the captured DATA section for subject, recipient, body and
 * attachment.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Win7.Services.Client;
using Win7.Sqlite;
using Xunit;

namespace Win7.Tests
{
    public class ClientTests
    {
        [Fact]
        public void MessageFrameRoundTrips()
        {
            byte[] frame = new BaseMessage { FromUser = 7, Content = "hello" }.Serialize();

            // The frame ends in the zero byte that serves as end token.
            Assert.Equal(0, frame[frame.Length - 1]);
            BaseMessage received = frame.Deserialize<BaseMessage>();
            Assert.Equal(7, received.FromUser);
            Assert.Equal("hello", received.ToString());
        }

        [Fact]
        public async Task BackupMailCarriesTheAttachment()
        {
            string attachment = Path.GetTempFileName();
            File.WriteAllText(attachment, "database bytes");
            TcpListener listener = new TcpListener(IPAddress.Loopback, 9125);
            listener.Start();
            try
            {
                Task<string> received = Task.Run(() => ReceiveMail(listener));
                // Null to and cc send the mail to the configured From account, so the To assertion
                // holds only when App.config names backup@localhost and points SMTP at this
                // listener.
                SendEmail.SendMailUseGmail("backup", "database backup", new[] { attachment }, null, null);

                string mail = await received;
                Assert.Contains("Subject: backup", mail);
                Assert.Contains("To: backup@localhost", mail);
                Assert.Contains("database backup", mail);
                Assert.Contains(Path.GetFileName(attachment), mail);
                // The 14-byte content encodes to 20 Base64 characters, short enough to stay
                // unbroken on one line of the mail.
                Assert.Contains(Convert.ToBase64String(Encoding.UTF8.GetBytes("database bytes")), mail);
            }
            finally
            {
                listener.Stop();
                File.Delete(attachment);
            }
        }

        /// <summary>
        /// Answers 220 on connect, 354 to DATA and 250 to each command, gathering mail lines until
        /// a lone dot; returns on QUIT or a closed stream.
        /// </summary>
        private static string ReceiveMail(TcpListener listener)
        {
            using (TcpClient client = listener.AcceptTcpClient())
            using (StreamReader reader = new StreamReader(client.GetStream()))
            using (StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
            {
                StringBuilder mail = new StringBuilder();
                writer.WriteLine("220 localhost");
                string line;
                while ((line = reader.ReadLine()) != null && !line.StartsWith("QUIT"))
                {
                    if (line.StartsWith("DATA"))
                    {
                        writer.WriteLine("354 go on");
                        while ((line = reader.ReadLine()) != ".")
                            mail.AppendLine(line);
                    }
                    writer.WriteLine("250 OK");
                }
                return mail.ToString();
            }
        }
    }
}
