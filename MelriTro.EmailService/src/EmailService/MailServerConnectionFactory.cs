/*
 * Turns a server type and its settings dictionary into an IMailSender, validating required values
 * first. Only SMTP produces a sender; every other type yields null.
 */
using System;
using System.Collections.Generic;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;

namespace MelriTro.EmailService
{
    static class MailServerConnectionFactory
    {
        public static IMailSender GetMailSender(MailServerType mailServerType,Dictionary<string, string> connectionSettingValue)
        {
            switch (mailServerType)
            {
                case MailServerType.SMTP:
                    {
                        var smtpConnectionSetting = new SMTPConnectionSetting();
                        // The dictionary indexer throws KeyNotFoundException for a missing key,
                        // and ValidateMailSettings rejects null or empty values with
                        // MAIL_SETTINGS_NOT_CONFIGURED.
                        smtpConnectionSetting.Host = ValidateMailSettings(connectionSettingValue["Host"]);
                        smtpConnectionSetting.Port = Convert.ToInt32(ValidateMailSettings(connectionSettingValue["Port"]));

                        // Boolean.Parse accepts only "true" or "false", in any case, and throws
                        // FormatException otherwise.
                        smtpConnectionSetting.UseDefaultCrentials = Boolean.Parse( ValidateMailSettings(connectionSettingValue["UseDefaultCredentials"]));
                     
                        smtpConnectionSetting.Username = connectionSettingValue["Username"];
                        smtpConnectionSetting.Password = connectionSettingValue["Password"];
                        // Username and Password skip ValidateMailSettings and are required only
                        // when default credentials are off; for example, UseDefaultCredentials
                        // "false" with an empty Password throws USER_CREDENTIALS_NOT_CONFIGURED.
                        if(!smtpConnectionSetting.UseDefaultCrentials && (string.IsNullOrEmpty(smtpConnectionSetting.Username) || string.IsNullOrEmpty(smtpConnectionSetting.Password)))
                        { 
                            throw new SharedInfra.FinxException("USER_CREDENTIALS_NOT_CONFIGURED", "USER_CREDENTIALS_NOT_CONFIGURED");
                        }
                        smtpConnectionSetting.EnableSSL = Boolean.Parse( ValidateMailSettings(connectionSettingValue["EnableSSL"]));
                        return new SMTPMailSender(smtpConnectionSetting);
                    }
                default:
                    return null;
            }
        }
        /// <summary>
        /// Returns the value unchanged when it is non-empty.
        /// </summary>
        private static string ValidateMailSettings(string setting)
        {
            if (string.IsNullOrEmpty(setting))
            {
                throw new SharedInfra.FinxException("MAIL_SETTINGS_NOT_CONFIGURED", "MAIL_SETTINGS_NOT_CONFIGURED");
            }
            return setting;
        }
    }
}
