/*
 * Lists mail server kinds and the key names for their settings. Each MailServerType member carries
 * a System.ComponentModel Description equal to its name, which can be read through reflection.
 * MailServerTypeKeyName gives settings key names for five of the six kinds, with none for InValid.
 * MailSettingsType holds the key names for incoming and outgoing server type and settings, the
 * approval account and the sender address.
 */
using System.ComponentModel;

namespace MelriTro.SharedInfra.Enums
{
    public enum MailServerType
    {
        [Description("SMTP")]
        SMTP,
        [Description("EWS")]
        EWS,
        [Description("IMAP")]
        IMAP,
        [Description("MAPI")]
        MAPI,
        [Description("POP3")]
        POP3,
        [Description("InValid")]
        InValid
    }

    public struct MailServerTypeKeyName
    {
        public const string SMTP = "SMTPSettings";
        public const string EWS = "EWSSettings";
        public const string IMAP = "IMAPSettings";
        public const string MAPI = "MAPISettings";
        public const string POP3 = "POP3Settings";
    }

    public struct MailSettingsType
    {
        public const string IncomingMailServerType = "IncomingMailServerType";
        public const string IncomingMailServerSettings = "IncomingMailServerSettings";
        public const string OutgoingMailServerType = "OutgoingMailServerType";
        public const string OutgoingMailServerSettings = "OutgoingMailServerSettings";
        public const string EmailApprovalAccount = "EmailApprovalAccount";
        public const string FromAddress = "FromAddress";
    }

}
