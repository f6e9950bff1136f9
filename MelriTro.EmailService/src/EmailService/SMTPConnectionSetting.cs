/*
 * SMTP connection values, filled in by MailServerConnectionFactory and read by SMTPMailSender on
 * every send.
 */
namespace MelriTro.EmailService
{
    public class SMTPConnectionSetting : MailConnectionSetting
    {
        public override string MailServerType => "SMTP";
        public string Username { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        public string Password { get; set; }
        public bool EnableSSL { get; set; }
        public bool UseDefaultCrentials { get; set; }
    }
}
