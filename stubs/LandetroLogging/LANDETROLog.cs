// Stand-in for the outside LandetroLogging library, which no package registry serves: it keeps
// only the members that the framework calls and writes a plain text log.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;

namespace LandetroLogging
{
    /// <summary>
    /// The kinds of log entry.
    /// </summary>
    public enum LANDETROLogType
    {
        Error,
        Info,
        Debug
    }

    /// <summary>
    /// Writes the program's log file, named after the program, in the system's temp folder.
    /// </summary>
    public static class LANDETROLog
    {
        private static readonly object logLock = new object();
        private static string logFile;

        /// <summary>
        /// Starts the program's log file.
        /// </summary>
        public static void InitializeLogging()
        {
            logFile = Path.Combine(Path.GetTempPath(), Process.GetCurrentProcess().ProcessName + ".log");
            LogEntry(LANDETROLogType.Info, "Logging started.");
        }

        /// <summary>
        /// Appends a line with the time, the type and the text.
        /// </summary>
        public static void LogEntry(LANDETROLogType type, string text)
        {
            lock (logLock)
                File.AppendAllText(logFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + type + " " + text + Environment.NewLine);
        }

        /// <summary>
        /// Writes information, named by the method that called this one.
        /// </summary>
        public static void LogInfo(string text, [CallerMemberName] string caller = "")
        {
            LogEntry(LANDETROLogType.Info, caller + ": " + text);
        }
    }
}
