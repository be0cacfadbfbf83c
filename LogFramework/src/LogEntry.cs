using System;

namespace LogFramework
{
    /// <summary>
    /// One logged message with its state, its optional tag and the time it was logged.
    /// </summary>
    public class LogEntry
    {
        public LogEntry(string message, LogState state, string tag)
        {
            Time = DateTime.Now;
            Message = message;
            State = state;
            Tag = tag;
        }

        public DateTime Time { get; private set; }

        public string Message { get; private set; }

        public LogState State { get; private set; }

        public string Tag { get; private set; }

        /// <summary>
        /// For example "[09:05:30] Error ADB: Pushing apk failed!"; an entry without a tag leaves
        /// the tag out.
        /// </summary>
        public override string ToString()
        {
            return string.IsNullOrEmpty(Tag)
                ? string.Format("[{0:HH:mm:ss}] {1}: {2}", Time, State, Message)
                : string.Format("[{0:HH:mm:ss}] {1} {2}: {3}", Time, State, Tag, Message);
        }
    }
}
