using System;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using System.Text;

namespace DG.Utils {
    /// <summary>
    /// Sends one message through the SMTP server of its settings. A MAPI (desktop mail client)
    /// send cannot be had here: it is sent the same way, with the HTML body attached under
    /// MAPIAttachHTMLName as the mail client would attach it.
    /// </summary>
    public class Emailer {
        public enum enmEmailerType { emtVendor = 0, emtMAPI = 1 }

        private SMTPSettings _settings = new SMTPSettings();

        public enmEmailerType EmailerType { get; set; } = enmEmailerType.emtVendor;
        public string MAPIAttachHTMLName { get; set; } = string.Empty;
        public string ToAddress { get; set; } = string.Empty;
        public string CCAddress { get; set; } = string.Empty;
        public string Subject { get; set; } = string.Empty;
        public string Body { get; set; } = string.Empty;
        public bool IsHTML { get; set; }

        public void ApplySMTPSettings(SMTPSettings s) {
            _settings = s;
            EmailerType = s.EmailerType;
        }

        public void SendEmail() {
            using (var msg = new MailMessage()) {
                msg.From = new MailAddress(_settings.FromAddress);
                foreach (string sTo in Split(ToAddress)) msg.To.Add(sTo);
                foreach (string sCC in Split(CCAddress)) msg.CC.Add(sCC);
                msg.Subject = Subject;
                msg.Body = Body;
                msg.IsBodyHtml = IsHTML;
                if (EmailerType == enmEmailerType.emtMAPI && IsHTML) {
                    string sName = MAPIAttachHTMLName.Length > 0 ? MAPIAttachHTMLName : "Message";
                    msg.Attachments.Add(Attachment.CreateAttachmentFromString(Body, sName + ".html", Encoding.UTF8, MediaTypeNames.Text.Html));
                }
                using (var client = new SmtpClient(_settings.Server, _settings.Port)) {
                    client.EnableSsl = _settings.EnableSsl;
                    if (_settings.UserName.Length > 0) client.Credentials = new NetworkCredential(_settings.UserName, _settings.Password);
                    client.Send(msg);
                }
            }
        }

        // Addresses are separated by ';' or ','.
        private static string[] Split(string sAddresses) =>
            (sAddresses ?? string.Empty).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
    }
}
