/*
 * Wraps NLog loggers with a second, in-memory call trace. Each SVLogger sends messages to NLog
 * when NLog and the user filter allow it, and when the configured trace level is above zero it
 * also hands them to SVLogManager.Consume. SVLogManager keeps one process-wide stack of text
 * blocks: it pushes a block on each Entering call and pops it on Exiting, so the stack follows the
 * nesting of traced methods. Error calls write that stack to a file through Dump and then clear
 * it. Loggers come from SVLogManager.GetLogger, which reads the level and trace path from app
 * settings and caches one logger per name. SVLogUtility holds separate string helpers that mask
 * passwords or put SQL parameter values into command text.
 */
using NLog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Text;
using System.Threading;

namespace ZenteVex.SVCore
{
    public class SVLogger
    {
        private Logger logger;
        private string className;

        private bool traceEnabled;
        private bool infoEnabled;
        private bool warnEnabled;
        private bool debugEnabled;
        private bool errorEnabled;
        private const string ENTERING = "Entering";

        private const string EXITING = "Exiting";

        /// <summary>
        /// theLevel is the SVTraceLevel setting passed in by SVLogManager.GetLogger. It is -1 when
        /// that setting could not be parsed, which turns off every level-driven flag.
        /// </summary>
        public SVLogger(string theType, int theLevel)
        {
            logger = LogManager.GetLogger(theType);
            // Removes every occurrence of "Trace.", so "Trace.Orders.Repo" becomes "Orders.Repo".
            // That shortened name is what appears in the trace blocks.
            className = theType.Replace("Trace.", "");

            // Level 1 turns on tracing, and with it info. Level 2 or higher also turns on warn and
            // debug whatever NLog says. Error follows NLog alone. These cached flags are only read
            // through the Is*Enabled properties, because the logging methods check NLog's own
            // flags directly.
            traceEnabled = theLevel > 0;
            infoEnabled = traceEnabled || (logger.IsInfoEnabled);
            warnEnabled = theLevel > 1 || (logger.IsWarnEnabled);
            debugEnabled = theLevel > 1 || (logger.IsDebugEnabled);
            errorEnabled = (logger.IsErrorEnabled);
        }
        public string ClassName { get { return className; } }

        public bool IsInfoEnabled { get { return infoEnabled; } }
        public bool IsWarnEnabled { get { return warnEnabled; } }
        public bool IsDebugEnabled { get { return debugEnabled; } }
        public bool IsErrorEnabled { get { return errorEnabled; } }

        #region Methods
        /// <summary>
        /// Called when entering a method.
        /// </summary>
        public void Entering()
        {
            if (logger.IsInfoEnabled && SVLogManager.IsUserEnabled)
            {
                var info = new LogEventInfo(LogLevel.Info, logger.Name, ENTERING);
                // Passing the wrapper type lets NLog skip SVLogger's frames when it resolves the
                // call site, so layouts show the real caller.
                logger.Log(typeof(SVLogger), info);
            }
            if (traceEnabled)
            {
                // The "Entering" text is a marker: Consume opens a new nested block for the
                // calling method instead of recording a line.
                SVLogManager.Consume(className, ENTERING);
            }
        }

        /// <summary>
        /// Called when exiting a method.
        /// </summary>
        public void Exiting()
        {
            if (logger.IsInfoEnabled && SVLogManager.IsUserEnabled)
            {
                var info = new LogEventInfo(LogLevel.Info, logger.Name, EXITING);
                logger.Log(typeof(SVLogger), info);
            }
            if (traceEnabled)
            {
                // Consume treats "Exiting" as a marker and drops the block opened by the matching
                // Entering, restoring the caller's block.
                SVLogManager.Consume(className, EXITING);
            }
        }

        // Info
        public void Info(string message)
        {
            if (logger.IsInfoEnabled && SVLogManager.IsUserEnabled)
            {
                var info = new LogEventInfo(LogLevel.Info, logger.Name, message);
                logger.Log(typeof(SVLogger), info);
            }
            if (traceEnabled)
            {
                // Any plain message equal to "Entering" or "Exiting" is taken as a marker by
                // Consume, not as text.
                SVLogManager.Consume(className, message);
            }
        }

        public void Info(string message, params object[] args)
        {
            if (logger.IsInfoEnabled && SVLogManager.IsUserEnabled)
            {
                var info = new LogEventInfo(LogLevel.Info, logger.Name, null, message, args);
                logger.Log(typeof(SVLogger), info);
            }
            // Only level 2 or higher pays for string.Format in the trace. At level 1 the raw
            // format string is recorded, for example "Loaded {0} rows" rather than "Loaded 5
            // rows".
            if (debugEnabled)
            {
                SVLogManager.Consume(className, string.Format(message, args));
            }
            else if (traceEnabled)
            {
                SVLogManager.Consume(className, message);
            }
        }

        // Debug
        public void Debug(string message)
        {
            if (logger.IsDebugEnabled && SVLogManager.IsUserEnabled)
            {
                var info = new LogEventInfo(LogLevel.Debug, logger.Name, message);
                logger.Log(typeof(SVLogger), info);
            }
            if (traceEnabled)
            {
                SVLogManager.Consume(className, message);
            }
        }

        public void Debug(string message, params object[] args)
        {
            if (logger.IsDebugEnabled && SVLogManager.IsUserEnabled)
            {
                var info = new LogEventInfo(LogLevel.Debug, logger.Name, null, message, args);
                logger.Log(typeof(SVLogger), info);
            }

            if (debugEnabled)
            {
                SVLogManager.Consume(className, string.Format(message, args));
            }
            else if (traceEnabled)
            {
                SVLogManager.Consume(className, message);
            }
        }

        // Warn
        public string Warn(string message)
        {
            if (logger.IsWarnEnabled && SVLogManager.IsUserEnabled)
            {
                var info = new LogEventInfo(LogLevel.Warn, logger.Name, message);
                logger.Log(typeof(SVLogger), info);
            }
            if (traceEnabled)
            {
                SVLogManager.Consume(className, message);
            }
            // Returns the message so a caller can log and reuse the same text, for example as an
            // exception message.
            return message;
        }

        public string Warn(string message, params object[] args)
        {
            if (logger.IsWarnEnabled && SVLogManager.IsUserEnabled)
            {
                var info = new LogEventInfo(LogLevel.Warn, logger.Name, null, message, args);
                logger.Log(typeof(SVLogger), info);
            }

            if (traceEnabled)
            {
                SVLogManager.Consume(className, string.Format(message, args));
            }
            // Formats again for the return value, so the result is the formatted text even when
            // nothing was logged.
            return string.Format(message, args);
        }

        /// <summary>
        /// ex must not be null: both the trace line and the return value call ex.ToString().
        /// </summary>
        public string WarnException(string message, Exception ex)
        {
            if (logger.IsWarnEnabled && SVLogManager.IsUserEnabled)
            {
                var info = new LogEventInfo(LogLevel.Warn, logger.Name, null, message, null, ex);
                logger.Log(typeof(SVLogger), info);
            }

            if (traceEnabled)
            {
                SVLogManager.Consume(className, message + " : " + ex.ToString());
            }
            return message + "\r\n" + ex.ToString();
        }

        // Error
        public void Error(string message)
        {
            if (logger.IsErrorEnabled && SVLogManager.IsUserEnabled)
            {
                var info = new LogEventInfo(LogLevel.Error, logger.Name, message);
                logger.Log(typeof(SVLogger), info);
            }
            if (traceEnabled)
            {
                SVLogManager.Consume(className, message);
                // An error writes the current trace stack to svstack.Log, when a trace path is
                // set, and then clears the stack.
                SVLogManager.Dump();
            }
        }

        public void Error(string message, params object[] args)
        {
            if (logger.IsErrorEnabled && SVLogManager.IsUserEnabled)
            {
                var info = new LogEventInfo(LogLevel.Error, logger.Name, null, message, args);
                logger.Log(typeof(SVLogger), info);
            }
            if (traceEnabled)
            {
                SVLogManager.Consume(className, string.Format(message, args));
                // Same as the single-message Error: the formatted message is recorded first, so it
                // is the last line in the dumped trace.
                SVLogManager.Dump();
            }
        }

        #endregion
        // For Logging User Specific Data in the NLog Mapped Diagnostics Context
        /// <summary>
        /// The values are stored under the keys loginname, email, name and ip
        /// and can be used in the layout of the NLog configuration.
        /// </summary>
        /// <param name="LoginName"></param>
        /// <param name="Email"></param>
        /// <param name="Name"></param>
        /// <param name="UserHostAddress"></param>
        public static void SetupLoggerMDC(string LoginName, string Email, string Name, string UserHostAddress)
        {
            // NLog's MDC holds values per thread, so this must run on the thread whose log entries
            // should carry these user values.
            NLog.MDC.Set("loginname", LoginName);
            NLog.MDC.Set("email", Email);
            NLog.MDC.Set("name", Name);
            NLog.MDC.Set("ip", UserHostAddress);
        }
    }

    public static class SVLogManager
    {
        /// <summary>
        /// Shared by every thread. Lines are tagged with the managed thread id, and Trace later
        /// keeps only the calling thread's lines.
        /// </summary>
        private static Stack<StringBuilder> stack = new Stack<StringBuilder>();
        /// <summary>
        /// The block for the innermost open method. Entering pushes it onto stack and starts a
        /// fresh one; Exiting replaces it with the popped one.
        /// </summary>
        private static StringBuilder block = new StringBuilder();
        /// <summary>
        /// -1 means the level has not been read yet. GetLogger keeps retrying the read until
        /// parsing succeeds.
        /// </summary>
        private static int theLevel = -1;
        private static string strSVTraceDirectory = string.Empty;
        private static Hashtable loggers;
        /// <summary>
        /// Set by GetLogger and by each Entering. Entering clears the whole trace when more than 4
        /// seconds have passed since.
        /// </summary>
        private static DateTime lastUpdate;
        private static readonly object loggersLock = new object();
        private static readonly object stackLock = new object();

        const string IMPERSONATEDPROPERTY = "impersonated";

        /// <summary>
        /// Read once when the class is initialised. An empty or missing value disables the per-user
        /// filter in IsUserEnabled.
        /// </summary>
        static string svLogUser = ConfigurationManager.AppSettings["SVLogUser"];
        static string currentUser = null;

        public static bool Impersonated
        {
            get
            {
                // The value is a stack of impersonation scopes, so nested impersonations count as
                // one state until all are ended.
                Stack<bool> impersonating = (Stack<bool>)CallContext.GetData(IMPERSONATEDPROPERTY);
                if (impersonating == null)
                {
                    return false;
                }
                return impersonating.Count > 0;
            }
            set
            {
                Stack<bool> impersonating = (Stack<bool>)CallContext.GetData(IMPERSONATEDPROPERTY);
                if (impersonating == null)
                {
                    impersonating = new Stack<bool>();
                }
                bool yes = value;
                if (yes)
                {
                    // Each true opens one more scope and each false closes one, so sets must come
                    // in matched pairs.
                    impersonating.Push(yes);
                }
                else
                {
                    if (impersonating.Count > 0)
                    {
                        impersonating.Pop();
                    }
                    else
                    {
                        // Setting false with no open scope breaks into an attached debugger and
                        // then throws.
                        Debugger.Break();
                        throw new Exception("Impersonation stack unbalanced");
                    }
                }
                // Stored again on each set so that a newly created stack is kept in the
                // CallContext.
                CallContext.SetData(IMPERSONATEDPROPERTY, impersonating);
                if (impersonating.Count > 0)
                {
                    // Captures the impersonated principal's name. The field is static, so it is
                    // shared by all threads, not only this call context.
                    currentUser = Thread.CurrentPrincipal.Identity.Name;
                }
                else
                {
                    currentUser = null;
                }
            }
        }

        public static bool IsUserEnabled
        {
            get
            {
                // No SVLogUser setting means every user is logged.
                if (string.IsNullOrEmpty(svLogUser))
                {
                    return true;
                }
                if (Impersonated)
                {
                    // While impersonating, the user name captured when Impersonated was last set
                    // is used, not the current principal. The string comparison is exact and
                    // case-sensitive.
                    return (currentUser == svLogUser);
                }
                return (Thread.CurrentPrincipal.Identity.Name == svLogUser);
            }
        }

        public static SVLogger GetLogger(string theType)
        {
            // Updated outside the lock. It counts as activity for the 4-second reset in Consume.
            lastUpdate = System.DateTime.Now;

            lock (loggersLock)
            {
                if (loggers == null)
                {
                    loggers = new Hashtable();
                }

                // Repeated calls with the same name return the same instance. That instance keeps
                // the level it was built with.
                if (loggers.ContainsKey(theType))
                {
                    return (SVLogger)loggers[theType];
                }

                if (theLevel < 0)
                {
                    try
                    {
                        // A missing SVTraceLevel converts to 0, which turns tracing off. A
                        // non-numeric value throws, is swallowed, and leaves theLevel at -1 and
                        // the path unread.
                        theLevel = Convert.ToInt32(ConfigurationManager.AppSettings["SVTraceLevel"]);
                        strSVTraceDirectory = ConfigurationManager.AppSettings["SVTracePath"];
                    }
                    catch
                    {
                    }
                }
                // Turns a missing SVTracePath (null) into an empty string, which Dump reads as "no
                // file output".
                if (string.IsNullOrEmpty(strSVTraceDirectory))
                {
                    strSVTraceDirectory = string.Empty;
                }

                SVLogger result = new SVLogger(theType, theLevel);
                loggers.Add(theType, result);
                return result;
            }
        }

        private static void ResetStack()
        {
            stack = new Stack<StringBuilder>();
            block = new StringBuilder();
        }

        public static void Consume(string className, string message)
        {
            // A null message is ignored.
            if (message == null)
            {

            }
            else if (message.Equals("Entering"))
            {
                lock (stackLock)
                {
                    // More than 100 nested blocks, or a gap longer than 4 seconds since the last
                    // update, throws away the whole trace before the new block is opened. For
                    // example, a last update 5 seconds ago triggers a reset.
                    if (stack.Count > 100)
                    {
                        ResetStack();
                    }
                    else if (lastUpdate.AddSeconds(4).CompareTo(System.DateTime.Now) < 0)
                    {
                        ResetStack();
                    }
                    lastUpdate = System.DateTime.Now;
                    stack.Push(block);
                    block = new StringBuilder();
                    block.Append(Thread.CurrentThread.ManagedThreadId.ToString());
                    block.Append(":");
                    // Display as code block
                    block.Append("<b>");
                    block.Append(className);
                    // Frame 0 is Consume and frame 1 is the SVLogger method, so frame 2 is the
                    // method that called Entering. Its name completes the "Class.Method" header.
                    StackFrame frame = new StackFrame(2);
                    if (frame != null)
                    {
                        string methodName = frame.GetMethod().Name;
                        block.Append(".");
                        block.Append(methodName);
                    }
                    block.AppendLine("</b>");
                }
            }
            else if (message.Equals("Exiting"))
            {
                lock (stackLock)
                {
                    // Popping discards the lines of the method being exited. With an empty stack
                    // the current block stays as it is.
                    if (stack.Count > 0)
                    {
                        block = stack.Pop();
                    }
                }
            }
            else
            {
                lock (stackLock)
                {
                    // A block over 1,048,576 characters clears the whole trace before the line is
                    // added.
                    if (block.Length > 1048576)
                    {
                        ResetStack();
                    }
                    if (message.Length > 2048)
                    {
                        // Messages over 2048 characters keep only their first 512 plus "...". A
                        // 3000-character message becomes 515 characters, while a 2000-character
                        // one is kept whole.
                        message = message.Substring(0, 512) + "...";
                    }
                    // Angle brackets become square ones so message text cannot clash with the <b>
                    // and <br/> markup that Trace emits.
                    message = message.Replace("<", "[");
                    message = message.Replace(">", "]");
                    message = message.Replace("\r", "");
                    // Newlines become '|' so each message stays on one line that starts with the
                    // thread id. IndentedBlock relies on this when it splits on '\n'.
                    message = message.Replace("\n", "|");
                    block.Append(Thread.CurrentThread.ManagedThreadId.ToString());
                    block.Append(":");
                    block.AppendLine(message);
                }
            }
        }

        public static string Trace()
        {
            string theThreadID = Thread.CurrentThread.ManagedThreadId.ToString();
            int theDepth = 0;
            StringBuilder theCode = new StringBuilder();
            lock (stackLock)
            {
                // ToArray lists the top of the stack first, so walking backwards goes from the
                // outermost block to the innermost.
                StringBuilder[] theContents = stack.ToArray();
                for (int i = theContents.Length - 1; i >= 0; i--)
                {
                    StringBuilder theBlock = theContents[i];
                    // Empty blocks, and blocks with no lines from this thread, do not add a level
                    // of indentation.
                    if (theBlock.Length > 0)
                    {
                        string theIndentedBlock = IndentedBlock(theThreadID, theDepth, theBlock.ToString());
                        if (theIndentedBlock.Length > 0)
                        {
                            theCode.Append(theIndentedBlock);
                            theDepth++;
                        }
                    }
                }
                // The current block is printed last, at the deepest indentation.
                if (block.Length > 0)
                {
                    theCode.Append(IndentedBlock(theThreadID, theDepth, block.ToString()));
                }
            }
            return theCode.ToString();
        }

        /// <summary>
        /// Keeps only the lines of one thread and prefixes each with Depth dots. The thread id is
        /// cut off but its colon stays, so at depth 1 "7:&lt;b&gt;Orders.Load&lt;/b&gt;" becomes
        /// ".:&lt;b&gt;Orders.Load&lt;/b&gt;&lt;br/&gt;".
        /// </summary>
        private static string IndentedBlock(string ThreadID, int Depth, string Block)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < Depth; i++)
            {
                sb.Append(".");
            }
            string indent = sb.ToString();

            StringBuilder result = new StringBuilder();

            string[] blocks = Block.Split(new char[] { '\n' });
            foreach (string block in blocks)
            {
                // Trim removes the '\r' that AppendLine leaves before each '\n'.
                string trim = block.Trim();
                if (trim.Length > 0)
                {
                    // The colon keeps thread 1 from matching lines of thread 12.
                    if (trim.StartsWith(ThreadID + ":"))
                    {
                        result.Append(indent);
                        result.Append(trim.Substring(ThreadID.Length));
                        result.AppendLine("<br/>");
                    }
                }
            }
            return result.ToString();
        }

        public static void Dump()
        {
            lock (stackLock)
            {
                // Nothing is written while no method block is open, and the trace is then left as
                // it is.
                if (stack.Count > 0)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(strSVTraceDirectory))
                        {
                            // The same file name is used each time, and WriteAllText replaces it,
                            // so only the latest dump is kept.
                            string strLogFilename = "svstack.Log";

                            strLogFilename = System.IO.Path.Combine(strSVTraceDirectory, strLogFilename);

                            // Trace takes stackLock again inside this lock, which Monitor allows
                            // on the same thread.
                            System.IO.File.WriteAllText(strLogFilename, Trace());
                        }
                    }
                    catch
                    {
                    }
                    // Runs after the write attempt whether or not it succeeded or a path was set,
                    // so each dump starts a fresh trace.
                    ResetStack();
                }
            }
        }
    }

    public class SVLogUtility
    {

        //Hides the password in a SQLServer specific connection string.
        public static string HidePasswordSQLConnection(string connectionString)
        {
            // Only the first "Password", in any letter case, is masked. For
            // "Server=x;Password=abc;" it is found at 9, the ';' at 21 gives an end of 22, and
            // "abc" at 18 to 20 is masked, giving "Server=x;Password=***;".
            int passwordStartIndex = connectionString.IndexOf("Password", StringComparison.OrdinalIgnoreCase);
            int passwordEndIndex = passwordStartIndex > -1 ? connectionString.IndexOf(';', passwordStartIndex) : -1;
            // Without a closing ';' the end is Length + 1, so the mask runs to the last character
            // of the string.
            passwordEndIndex = passwordEndIndex > -1 ? passwordEndIndex + 1 : connectionString.Length + 1;

            if (passwordStartIndex > -1 && passwordEndIndex > -1)
            {
                StringBuilder tempBuilder = new StringBuilder(connectionString);

                // Masking starts 9 chars after "Password", which skips "Password=", and stops
                // at the ";" that ends the password, or at the end of the string.
                for (int i = passwordStartIndex + 9; i < passwordEndIndex - 1; i++)
                {
                    tempBuilder[i] = '*';
                }
                return tempBuilder.ToString();
            }
            else
            {
                return connectionString;
            }
        }

        // Masks the text between the first occurrence of the tag and its next occurrence.
        // Using this method you could hide the passwords in a string. 
        public static string HidePasswordInTag(string stringToProcess, string whatTagNotToShow)
        {
            // The tag is matched in any letter case. The string is returned unchanged unless the
            // tag occurs at least twice.
            int startIndex = stringToProcess.IndexOf(whatTagNotToShow, StringComparison.OrdinalIgnoreCase);

            if (startIndex > -1)
            {
                // Searching from startIndex + 1 keeps the search from finding the first occurrence
                // again.
                int endIndex = stringToProcess.IndexOf(whatTagNotToShow, startIndex + 1, StringComparison.OrdinalIgnoreCase);

                if (endIndex > -1)
                {
                    StringBuilder sb = new StringBuilder(stringToProcess);

                    for (int i = startIndex + whatTagNotToShow.Length; i < endIndex - 1; i++)
                    {
                        sb[i] = '*';
                    }
                    return sb.ToString();
                }
                else
                {
                    return stringToProcess;
                }
            }
            else
            {
                return stringToProcess;
            }
        }

        // Search and hide passwords are search the given string for given pattern,
        // and validate that string of length 137 special for Oracle type passwords
        // Note: You can call this method multiple time for any given string for other form f pattern,
        // after passing the earlier pattern
        // Example: You can call this method in pair like 
        //  "ALTER SESSION SET CURRENT_SCHEMA = xxxxx", " IDENTIFIED BY " and
        //  "Tool.exe -bs=<secret>; -pp"
        public static string SearchAndHidePasswords(string hidePWInMe, string pwBeforeWhatString, string passwordEqualString, string replaceWith)
        {
            string tempString = hidePWInMe;
            // A null pwBeforeWhatString returns the input unchanged. "AT_THE_END" switches to
            // masking everything from passwordEqualString to the end.
            if (pwBeforeWhatString != null && !pwBeforeWhatString.Equals("AT_THE_END"))
            {
                int startIndex = tempString.IndexOf(pwBeforeWhatString, StringComparison.OrdinalIgnoreCase);

                if (startIndex > -1)
                {
                    // find an index of a "string" = 

                    int endIndex = tempString.LastIndexOf(passwordEqualString, startIndex);

                    if (startIndex > -1 && endIndex > -1 && startIndex > endIndex)
                    {
                        string theStringToReplace = tempString.Substring(endIndex, startIndex - endIndex);

                        // Assumption:- User provided string like as "IDENTIFIED BY" should not be greater than length 137
                        // Why 137:- because Oracle IDENTIFIED BY "137 length string"

                        if (theStringToReplace.Length < 137)
                        {
                            // Replace changes every occurrence of that text in the whole string,
                            // not only the one found.
                            tempString = tempString.Replace(theStringToReplace, replaceWith);
                        }
                    }
                }
            }
            else if (pwBeforeWhatString != null && pwBeforeWhatString.Equals("AT_THE_END"))
            {
                // For "Tool.exe -pw=abc" with " -pw=", everything from index 8 onward is replaced,
                // giving "Tool.exe" followed by replaceWith.
                int explodeIndex = tempString.IndexOf(passwordEqualString, StringComparison.OrdinalIgnoreCase);

                if (explodeIndex > -1)
                {
                    // find an index of a "string" = 

                    tempString = tempString.Replace(tempString.Substring(explodeIndex), replaceWith);
                }
            }

            return tempString;
        }


        //call this method to parse commandtext string and assigning the values
        public static string ReplaceParameters(System.Data.SqlClient.SqlCommand theCommand)
        {
            string s = theCommand.CommandText;
            // Parameters are substituted in collection order by plain text replacement of every
            // occurrence of each name.
            for (int i = 0, t = theCommand.Parameters.Count; i < t; i++)
            {
                string name = theCommand.Parameters[i].ParameterName;
                // Convert.ToString turns a null value and DBNull into an empty string, so such
                // parameters vanish from the text.
                string value = Convert.ToString(theCommand.Parameters[i].Value);
                s = s.Replace(name, value);
            }
            return s;
        }
    }

}
