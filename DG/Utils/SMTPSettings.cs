namespace DG.Utils {
    /// <summary>The mail settings that the host hands to an Emailer: how to send, the SMTP server and the sender.</summary>
    public class SMTPSettings {
        public Emailer.enmEmailerType EmailerType { get; set; } = Emailer.enmEmailerType.emtVendor;
        public string Server { get; set; } = "localhost";
        public int Port { get; set; } = 25;
        public bool EnableSsl { get; set; }
        public string UserName { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public string FromAddress { get; set; } = string.Empty;
    }
}
