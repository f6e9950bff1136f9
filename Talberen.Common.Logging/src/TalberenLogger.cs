using Microsoft.Extensions.Logging;
using NLog;
using NLog.Config;
using NLog.Extensions.Logging;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace Talberen.Common.Logging
{
    /// <summary>
    /// Takes care of writing Talberen Runtime Logs.
    /// </summary>
    public class TalberenLogger
    {
        /// <summary>
        /// Initializes a static instance of Logfactory class which is used to configure the Loggingservice using its Build method. 
        /// </summary>
        static ILoggerFactory logFactory = new LoggerFactory();

        /// <summary>
        /// Returns a Log Instance. This value will be used to log any exception that Talberen Automation for Sap encounters.
        /// </summary>
        private static ILogger logger;
        /// <summary>
        /// Lazily creates the "ExceptionLogging" category on first read; this check is not locked,
        /// so two first readers on different threads may each create a logger.
        /// </summary>
        public static ILogger Instance
        {
            get
            {
                if (logger == null)
                {
                    logger = logFactory.CreateLogger("ExceptionLogging");
                }
                return logger;
            }
        }

        /// <summary>
        /// Configures Logfactory instance to use NLog.
        /// </summary>
        public static void Build()
        {
            logFactory.AddNLog();
            // Build resets the folder to empty and switches to exception-only logging, so settings
            // made before Build are overwritten.
            filePath = string.Empty;
            IsLoggingEnabled = false;
        }

        private static bool isAppTraceEnabled;

        private static string filePath;
        /// <summary>
        /// Sets the directory that log files are written to.
        /// </summary>
        public static string FilePath
        {
            set
            {
                filePath = value;
                // Publishes the folder as the NLog global "logdir" value so the XML layout can
                // place log files there.
                GlobalDiagnosticsContext.Set("logdir", filePath);
            }
        }

        /// <summary>
        /// Gets or sets a boolean that enables all debug logs.
        /// </summary>
        public static bool IsLoggingEnabled
        {
            get { return isAppTraceEnabled; }
            set
            {
                isAppTraceEnabled = value;
                // Every assignment replaces the cached logger, so callers holding the old Instance
                // keep logging under the previous category.
                logger = null;
                if (isAppTraceEnabled)
                {
                    logger = logFactory.CreateLogger("AllLogging");
                }
                else
                {
                    logger = logFactory.CreateLogger("ExceptionLogging");
                }
            }
        }

        /// <summary>
        /// Used to initialize a static Logconfig file which will be common for all regardless of the service/app calling the logger.
        /// </summary>
        /// <param name="xml"></param>
        public static void InitializeConfig(string xml)
        {
            // Replaces the whole NLog configuration shared by every caller in the process.
            LogManager.Configuration = XmlLoggingConfiguration.CreateFromXmlString(xml);
        }

    }
}
