/*
 * Times named operations with stopwatches and appends each result to a text file, through one
 * lazily created shared instance. ConfigureLogging enables it and may set the folder;
 * BeginPerformanceLogging then creates the folder and file and writes a start banner. Each
 * category is then started, optionally paused and resumed, and completed to write its line, and
 * EndPerformanceLogging writes an end banner. While logging is disabled the timing methods return
 * at once, and every method swallows its own exceptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;

namespace Talberen.Core.ClientData
{
    public class PerformanceLog
    {
        /// <summary>
        /// Created on first access to Logger with double-checked locking, then reused for the life
        /// of the process.
        /// </summary>
        static PerformanceLog logger = null;
        /// <summary>
        /// Guards creation of the instance as well as the stopwatch and file work in the instance
        /// methods.
        /// </summary>
        static object lockObject = new object();
        /// <summary>
        /// Default folder under the user's roaming application data; ConfigureLogging may replace
        /// it.
        /// </summary>
        private string tracePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\TalbeRen\Studio\PerfLogs";
        private string perfLogFileName = "PerformanceLogs.txt";
        /// <summary>
        /// Set by BeginPerformanceLogging and empty until then. Completing a category before Begin
        /// fails to open a writer; the exception is swallowed, so that measurement is lost and its
        /// stopwatch stays in the map.
        /// </summary>
        private string perfLogFilePath = String.Empty;
        /// <summary>
        /// One stopwatch per category, keyed case-sensitively. An entry lives from Start until
        /// Complete, Begin or End.
        /// </summary>
        private Dictionary<string, Stopwatch> perfStopwatchCollection = new Dictionary<string, Stopwatch>();

        /// <summary>
        /// NameValueCollection compares keys ignoring case and joins repeated Adds for one key with
        /// commas. Unlike the stopwatch map, it is not accessed under the lock.
        /// </summary>
        NameValueCollection extraInfo = new NameValueCollection();
        bool isPerformanceLoggingEnabled = false;

        public bool IsPerformanceLoggingEnabled
        {
            get { return isPerformanceLoggingEnabled; }
        }

        private PerformanceLog()
        {

        }

        public static PerformanceLog Logger
        {
            get
            {
                if (logger == null)
                {
                    lock (lockObject)
                    {
                        if (logger == null)
                        {
                            logger = new PerformanceLog();
                        }
                    }
                }
                return logger;
            }
        }

        /// <summary>
        /// The folder is replaced only when enabling with a non-blank path; disabling keeps the
        /// earlier one. A new folder takes effect at the next BeginPerformanceLogging, which
        /// rebuilds the file path.
        /// </summary>
        public void ConfigureLogging(bool enableLogging, string logFilePath)
        {
            lock (lockObject)
            {

                try
                {
                    isPerformanceLoggingEnabled = enableLogging;
                    if (enableLogging)
                    {
                        if (!string.IsNullOrWhiteSpace(logFilePath))
                        {
                            tracePath = logFilePath;
                        }
                    }
                }
                catch
                { }

            }
        }

        public void BeginPerformanceLogging()
        {
            lock (lockObject)
            {
                try
                {
                    if (isPerformanceLoggingEnabled)
                    {
                        // Drops stopwatches left from an earlier session, so categories still
                        // running are lost without a log line.
                        perfStopwatchCollection.Clear();
                        if (!Directory.Exists(tracePath))
                        {
                            Directory.CreateDirectory(tracePath);
                        }

                        perfLogFilePath = Path.Combine(tracePath, perfLogFileName);
                        if (!File.Exists(perfLogFilePath))
                        {
                            // The stream from File.Create is disposed at once so its handle
                            // doesn't block the StreamWriter opened next.
                            File.Create(perfLogFilePath).Dispose();
                        }
                        using (StreamWriter perfWriter = new StreamWriter(perfLogFilePath, true))
                        {
                            perfWriter.WriteLine();
                            perfWriter.WriteLine(string.Format("-------------------- Performance Log Started at : {0} --------------------------", DateTime.Now.ToString()));
                        }
                    }
                }
                catch
                { }
            }
        }

        public void EndPerformanceLogging()
        {
            lock (lockObject)
            {
                try
                {
                    if (isPerformanceLoggingEnabled)
                    {
                        if (File.Exists(perfLogFilePath))
                        {
                            using (StreamWriter perfWriter = new StreamWriter(perfLogFilePath, true))
                            {
                                perfWriter.WriteLine(string.Format("-------------------- Performance Log End at : {0} --------------------------", DateTime.Now.ToString()));
                                perfWriter.WriteLine();
                            }
                        }
                        // Categories that were never completed are discarded here without being
                        // written.
                        perfStopwatchCollection.Clear();
                    }
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Starts a new stopwatch for an unknown category, or resumes a paused one; a running one
        /// is left alone. Elapsed time adds up across pauses: 200 ms running, a 100 ms pause, then
        /// 300 ms more logs 500 ms at completion.
        /// </summary>
        public void StartPerformanceLogging(string categoryName)
        {
            try
            {
                // The enabled flag is read outside the lock.
                if (!isPerformanceLoggingEnabled)
                {
                    return;
                }

                lock (lockObject)
                {
                    if (perfStopwatchCollection.ContainsKey(categoryName))
                    {
                        Stopwatch stopwatch = this.perfStopwatchCollection[categoryName];
                        if (!stopwatch.IsRunning)
                        {
                            stopwatch.Start();
                        }
                    }
                    else
                    {
                        Stopwatch stopWatch = new Stopwatch();
                        stopWatch.Start();
                        perfStopwatchCollection.Add(categoryName, stopWatch);
                    }
                }
            }
            catch
            {
                //Eat Exception for Perf Logger
            }
        }

        public void PausePerformanceLogging(string categoryName)
        {
            try
            {
                if (!isPerformanceLoggingEnabled)
                {
                    return;
                }

                lock (lockObject)
                {
                    if (perfStopwatchCollection.ContainsKey(categoryName))
                    {
                        Stopwatch stopwatch = this.perfStopwatchCollection[categoryName];
                        stopwatch.Stop();
                    }
                }
            }
            catch
            {
                //Eat Exception for Perf Logger
            }
        }

        /// <summary>
        /// Resumes an existing stopwatch without resetting it. Unlike StartPerformanceLogging it
        /// never creates one, so an unknown category is ignored.
        /// </summary>
        public void RestartPerformanceLogging(string categoryName)
        {
            try
            {
                if (!isPerformanceLoggingEnabled)
                {
                    return;
                }

                lock (lockObject)
                {
                    if (perfStopwatchCollection.ContainsKey(categoryName))
                    {
                        Stopwatch stopwatch = this.perfStopwatchCollection[categoryName];
                        stopwatch.Start();
                    }
                }
            }
            catch
            {
                //Eat Exception for Perf Logger
            }
        }

        /// <summary>
        /// Stops the stopwatch and writes one line with its total milliseconds plus any extra info,
        /// then removes both. A later Start of the same name therefore begins again at zero.
        /// </summary>
        public void CompletePerformanceLogging(string categoryName)
        {
            try
            {
                if (!isPerformanceLoggingEnabled)
                {
                    return;
                }

                lock (lockObject)
                {
                    if (perfStopwatchCollection.ContainsKey(categoryName))
                    {
                        Stopwatch stopwatch = this.perfStopwatchCollection[categoryName];
                        stopwatch.Stop();

                        string logInfo = string.Format("Performance: Total Time taken to perform {0}: {1} milliseconds", categoryName, stopwatch.ElapsedMilliseconds);
                        // Extra info is consumed only when the category has a stopwatch; otherwise
                        // it waits for a later completion of that name.
                        if (this.extraInfo[categoryName] != null)
                        {
                            logInfo += " Extra Info: " + this.extraInfo[categoryName];
                            this.extraInfo.Remove(categoryName);
                        }

                        using (StreamWriter perfWriter = new StreamWriter(perfLogFilePath, true))
                        {
                            perfWriter.WriteLine(logInfo);
                        }

                        perfStopwatchCollection.Remove(categoryName);
                    }
                }
            }
            catch
            {
                //Eat Exception for Perf Logger
            }
        }

        /// <summary>
        /// Runs even while logging is disabled, so text added then waits for a later completion of
        /// the same category.
        /// </summary>
        public void AddInformationToLog(string category, string info)
        {
            try
            {
                this.extraInfo.Add(category, info);
            }
            catch
            {
                //Eat Exception for Perf Logger
            }
        }
    }
}
