using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace LogFramework
{
    /// <summary>
    /// The log shared by every part. Entries are kept in order and announced through
    /// <see cref="EntryAdded"/> on the thread that logged them.
    /// </summary>
    public static class Logger
    {
        #region Fields

        private static readonly object Locker = new object();

        private static readonly List<LogEntry> LogEntries = new List<LogEntry>();

        private static readonly Dictionary<string, Stopwatch> PerformanceTokens = new Dictionary<string, Stopwatch>();

        #endregion

        #region Events & Properties

        /// <summary>
        /// Raised for every new entry, after it has been kept.
        /// </summary>
        public static event Action<LogEntry> EntryAdded;

        /// <summary>
        /// A copy of all entries logged so far, oldest first.
        /// </summary>
        public static List<LogEntry> Entries
        {
            get
            {
                lock (Locker)
                {
                    return new List<LogEntry>(LogEntries);
                }
            }
        }

        #endregion

        #region Logging

        public static void Log(string message)
        {
            Log(message, LogState.Default, null);
        }

        public static void Log(string message, LogState state, string tag)
        {
            var entry = new LogEntry(message, state, tag);
            lock (Locker)
            {
                LogEntries.Add(entry);
            }
            Debug.WriteLine(entry.ToString());

            var handler = EntryAdded;
            if (handler != null)
            {
                handler(entry);
            }
        }

        public static void LogDebug(string message, string tag = null)
        {
            Log(message, LogState.Debug, tag);
        }

        public static void LogSuccess(string message, string tag = null)
        {
            Log(message, LogState.Success, tag);
        }

        public static void LogWarning(string message, string tag = null)
        {
            Log(message, LogState.Warning, tag);
        }

        public static void LogError(string message, string tag = null)
        {
            Log(message, LogState.Error, tag);
        }

        /// <summary>
        /// Logs the exception's type, message and stack trace as one error entry.
        /// </summary>
        public static void LogError(Exception exception)
        {
            Log(exception.ToString(), LogState.Error, null);
        }

        public static void LogFatalError(string message)
        {
            Log(message, LogState.FatalError, null);
        }

        #endregion

        #region Performance

        /// <summary>
        /// Starts a stopwatch and returns the token that reads and deletes it.
        /// </summary>
        public static string StartPerformanceLogger()
        {
            var token = Guid.NewGuid().ToString();
            lock (Locker)
            {
                PerformanceTokens.Add(token, Stopwatch.StartNew());
            }
            return token;
        }

        /// <summary>
        /// Milliseconds since the token was started, or -1 for an unknown token.
        /// </summary>
        public static long GetElapsed(string token)
        {
            lock (Locker)
            {
                Stopwatch watch;
                if (token == null || !PerformanceTokens.TryGetValue(token, out watch))
                {
                    return -1;
                }
                return watch.ElapsedMilliseconds;
            }
        }

        public static void DeletePerformanceToken(string token)
        {
            lock (Locker)
            {
                if (token != null)
                {
                    PerformanceTokens.Remove(token);
                }
            }
        }

        #endregion
    }
}
