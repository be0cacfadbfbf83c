using System;
using System.Text.RegularExpressions;
using LogFramework;

namespace SharedElements.LogcatViewer
{
    /// <summary>
    /// Contains one parsed logcat entry.
    /// </summary>
    public class LogcatEntry
    {
        /// <summary>
        /// The regex to parse a log entry.
        /// </summary>
        private static readonly Regex Regex = new Regex(@"(?<Type>[ADEIVW])/(?<Source>.+?)\(.*?\(?(?<ID>[0-9]+)\):(?<Message>.+)");

        /// <summary>
        /// Gets the raw message.
        /// </summary>
        /// <value>
        /// The raw message.
        /// </value>
        public string RawMessage { get; private set; }

        /// <summary>
        /// The timestamp at which this instance was created.
        /// </summary>
        private readonly string Timestamp;


        /// <summary>
        /// Only GenerateEntry creates instances.
        /// </summary>
        private LogcatEntry(string rawMessage)
        {
            RawMessage      = rawMessage;
            // Time of creation on this machine, not of the device log; ToString yields e.g.
            // "[09:05:30] E/Tag(123): text".
            Timestamp = DateTime.Now.ToString("[HH:mm:ss] ");
        }

        /// <summary>
        /// Generates the entry.
        /// </summary>
        /// <param name="rawMsg">The raw message.</param>
        /// <param name="isRealEntry">if set to <c>true</c> [is real entry].</param>
        /// <returns></returns>
        public static LogcatEntry GenerateEntry(string rawMsg, out bool isRealEntry)
        {
            // Null or empty input returns null with isRealEntry false.
            isRealEntry = false;
            if (string.IsNullOrEmpty(rawMsg))
            {
                return null;
            }

            // Only success is checked; the groups are not read. "E/MyTag( 123): boom" matches with
            // Type E, Source MyTag, ID 123.
            Match match = Regex.Match(rawMsg);
            if (!match.Success)
            {
                Logger.LogDebug("Skipping input, not a valid logcat entry. Message: " + rawMsg);
                // Non-matching lines still become entries; isRealEntry stays false so callers can
                // tell them apart.
                return new LogcatEntry(rawMsg);
            }
            isRealEntry = true;

            return new LogcatEntry(rawMsg);
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return Timestamp + RawMessage;
        }
    }
}
