namespace Win7.Services.Client {
    using System.Configuration;
    using System.Net.Configuration;
    using System.Net.Mail;

    public static class SendEmail {
        /// <summary>
        /// Sends one mail through the SMTP server and account of system.net/mailSettings in App.config;
        /// with no recipients it goes to the account itself.
        /// </summary>
        public static void SendMailUseGmail(string subject, string body, string[] attachments, string[] to, string[] cc) {
            var settings = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
            using (var mail = new MailMessage { From = new MailAddress(settings.From), Subject = subject, Body = body })
            using (var client = new SmtpClient()) {
                foreach (string address in to ?? new[] { settings.From }) {
                    mail.To.Add(address);
                }
                foreach (string address in cc ?? new string[0]) {
                    mail.CC.Add(address);
                }
                foreach (string path in attachments) {
                    mail.Attachments.Add(new Attachment(path));
                }
                client.Send(mail);
            }
        }
    }
}
