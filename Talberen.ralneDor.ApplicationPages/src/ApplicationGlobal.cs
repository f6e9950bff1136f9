using System;
using System.Net;
using Newtonsoft.Json;
using Talberen.ralneDor.Configuration;
using Talberen.ralneDor.Logging;

namespace Talberen.ralneDor.ApplicationPages
{
    /// <summary>
    /// Settings of the external change-event feed ("eConnect") and its sender. The feed is off
    /// unless the setting eConnectEnabled is true; events are posted as JSON to eConnectUrl.
    /// </summary>
    public static class ApplicationGlobal
    {
        public static bool eConnectEnabled { get { return string.Equals(Setting("eConnectEnabled"), "true", StringComparison.OrdinalIgnoreCase); } }

        /// <summary>The part of a file URL that the feed replaces by eConnectIngoreToUrl.</summary>
        public static string DestinationURLIngoare { get { return Setting("DestinationURLIngoare"); } }

        public static string eConnectIngoreToUrl { get { return Setting("eConnectIngoreToUrl"); } }

        public static string ServerName { get { return Environment.MachineName; } }

        public static string Version { get { return typeof(ApplicationGlobal).Assembly.GetName().Version.ToString(); } }

        private static string Setting(string pstrKey)
        {
            return ConfigurationSettings.AppSettings == null ? string.Empty : ConfigurationSettings.AppSettings[pstrKey] ?? string.Empty;
        }

        /// <summary>Posts the change event to the feed; a failure is logged, the change itself stands.</summary>
        public static void PushEvent(object pobjChangeEvent)
        {
            try
            {
                using (WebClient objClient = new WebClient())
                {
                    objClient.Headers[HttpRequestHeader.ContentType] = "application/json";
                    objClient.UploadString(Setting("eConnectUrl"), JsonConvert.SerializeObject(pobjChangeEvent));
                }
            }
            catch (Exception ex) when (ex is WebException || ex is ArgumentException || ex is NotSupportedException)
            {
                Logger.Error("Change event not sent.", ex);
            }
        }
    }
}
