/*
 * Builds a Microsoft.Extensions.Logging factory backed by NLog, and edits the nlog.config file on
 * disk. Config runs the caller's setup on a fresh LogSettings. Build then loads nlog.config from
 * the FilePath folder into LogManager.Configuration and adds the NLog provider to a new
 * LoggerFactory, so Config must come before Build. ReConfigureAuditing and ReConfigureLogging are
 * static. They load the nlog.config in the base directory's bin folder, set attributes on the
 * AuditLogger rule, the "*" rule or the asyncFile target's "f" child, and save the file.
 */
using Microsoft.Extensions.Logging;
using NLog;
using NLog.Config;
using NLog.Extensions.Logging;
using System;
using System.Linq;
using System.Xml.Linq;

namespace MelriTro.Logging
{
    public class FinxLoggerConfiguration
    {
        #region Members

        private readonly LogSettings logSettings = new LogSettings();
        #endregion

        #region Constructor        
        #endregion

        /// <summary>
        /// Configures the specified setup.
        /// </summary>
        /// <param name="setup">The setup.</param>
        /// <returns></returns>
        public static FinxLoggerConfiguration Config(Action<LogSettings> setup)
        {
            var lc = new FinxLoggerConfiguration();
            setup.Invoke(lc.logSettings);
            return lc;
        }

        public static void ReConfigureAuditing(string flag)
        {
            string baseDir = AppDomain.CurrentDomain.BaseDirectory + @"\" +"bin";

            string logpath = baseDir + @"\" + "nlog.config";
            var xdoc = XDocument.Load(logpath);
            XNamespace ns = xdoc.Root.GetDefaultNamespace();

            // This takes the first element under rules whose name is AuditLogger. The flag is
            // written verbatim as its enabled attribute, e.g. "false".
            XElement rulesTarget = xdoc.Descendants(ns + "rules").Descendants().Where(x => x.Attribute("name").Value.Equals("AuditLogger")).FirstOrDefault();
            rulesTarget.SetAttributeValue("enabled", flag);

            xdoc.Save(logpath);
        }

        public static void ReConfigureLogging( string path  , string level , string fileSize , string maxRollingCount)
        {

            string baseDir = AppDomain.CurrentDomain.BaseDirectory + @"\" + "bin";
            string logpath = baseDir + @"\" + "nlog.config";

            var xdoc = XDocument.Load(logpath);
            XNamespace ns = xdoc.Root.GetDefaultNamespace();

            //Configure target
            XElement fileOutputTarget = xdoc.Descendants(ns + "target").FirstOrDefault(t => (string)t.Attribute("name") == "asyncFile");
            // The "*" rule is the one whose enabled and minlevel attributes the level argument
            // controls.
            XElement rulesTarget = xdoc.Descendants(ns + "rules").Descendants().FirstOrDefault(x => x.Attribute("name").Value.Equals("*"));

            XElement fileOutputTargetChild = fileOutputTarget.Descendants().FirstOrDefault(x => x.Attribute("name").Value.Equals("f"));

            // Both "D:\data" and "D:\data\" produce "D:\data\logs\finx_logs.log", because the
            // separator is added only when the path lacks it.
            if (!string.IsNullOrEmpty(path))
            {
                string logFileName = "finx_logs.log";
                if (!path.EndsWith(@"\"))
                {
                    logFileName = @"\logs\" + logFileName;                    
                }
                else
                {
                    logFileName = "logs" + @"\" + logFileName;
                }
                fileOutputTargetChild.SetAttributeValue("fileName", path + logFileName);
            }
            

            if (!string.IsNullOrEmpty(level))
            {
                // The level is a numeric string mapped onto EnumLogLevel. "0" disables the rule,
                // while "3" enables it with minlevel "Info". A non-numeric string makes Convert
                // throw.
                EnumLogLevel enumLogLevel = (EnumLogLevel)Convert.ToInt32(level);
                if (level == "0")
                {
                    rulesTarget.SetAttributeValue("enabled", "false");
                }
                else
                {
                    rulesTarget.SetAttributeValue("enabled", "true");
                    rulesTarget.SetAttributeValue("minlevel", enumLogLevel.ToString());
                }
            }

            if (!string.IsNullOrEmpty(fileSize))
            {

                // The size is given in megabytes and stored in bytes, e.g. "10" becomes 10 * 1024
                // * 1024 = 10485760.
                fileSize = (Convert.ToInt64(fileSize)*1024*1024).ToString();
                fileOutputTargetChild.SetAttributeValue("archiveAboveSize", fileSize);
            }

            if (!string.IsNullOrEmpty(maxRollingCount))
            {
                fileOutputTargetChild.SetAttributeValue("maxArchiveFiles", maxRollingCount);
            }
            // Arguments that are null or empty leave their attribute unchanged. All other changes
            // go back to the file in this one save.
            xdoc.Save(logpath);
        }

        /// <summary>
        /// Initializes the logging.
        /// </summary>
        private void InitializeLogging()
        {
            // FilePath is a folder; "\nlog.config" is appended to it.
            LogManager.Configuration = new XmlLoggingConfiguration(logSettings.FilePath + "\\nlog.config");
        }

        /// <summary>
        /// Builds this instance.
        /// </summary>
        /// <returns></returns>
        public ILoggerFactory Build()
        {
            InitializeLogging();
            ILoggerFactory loggerFactory = new LoggerFactory();
            loggerFactory.AddNLog();
            return loggerFactory;
        }
    }

    /// <summary>
    /// The numbers match the level strings ReConfigureLogging accepts, and the names are written as
    /// NLog minlevel values.
    /// </summary>
    internal enum EnumLogLevel
    {
        None = 0,
        Error = 1,
        Warn = 2,
        Info = 3,
        Debug = 4
    }
}
