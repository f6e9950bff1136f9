/*
 * Formats each DEBUG or ERROR message into one timestamped line and hands it to Trace; caller-info
 * attributes supply the calling file and member, so call sites pass only a message and an optional
 * exception.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Talberen.ralneDor.Logging
{
    /// <summary>
    /// Log of the CENTRAL parts, written through System.Diagnostics.Trace (the listeners of the
    /// host's config decide where it goes) under the category "Talberen.ralneDor".
    /// </summary>
    public static class Logger
    {
        private const string Category = "Talberen.ralneDor";

        /// <summary>
        /// Passing file or member explicitly replaces the caller's own values.
        /// </summary>
        public static void Debug(string message, Exception exception = null, [CallerFilePath] string file = "", [CallerMemberName] string member = "")
        {
            Write("DEBUG", message, exception, file, member);
        }

        public static void Error(string message, Exception exception = null, [CallerFilePath] string file = "", [CallerMemberName] string member = "")
        {
            Write("ERROR", message, exception, file, member);
        }

        private static void Write(string level, string message, Exception exception, string file, string member)
        {
            // A call from GetSAPUserList in Log.cs is tagged "[Log.GetSAPUserList]". The time is
            // local. A non-null exception is appended after a space as its ToString text, stack
            // trace included.
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} [{2}.{3}] {4}{5}", DateTime.Now, level,
                System.IO.Path.GetFileNameWithoutExtension(file), member, message, exception == null ? string.Empty : " " + exception);
            Trace.WriteLine(line, Category);
        }
    }
}
