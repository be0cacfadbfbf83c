/*
 * Checks Logger's static API: entries reach EntryAdded subscribers and Logger.Entries, and
 * performance tokens measure time until deleted.
 */
using System.Collections.Generic;
using LogFramework;
using Xunit;

namespace Tests.LogFramework
{
    public class LoggerTests
    {
        [Fact]
        public void AnEntryReachesTheEventWithItsStateAndTagAndIsKept()
        {
            var received = new List<LogEntry>();
            // The list's Add serves as the handler, so entries are collected in the order they are
            // raised.
            Logger.EntryAdded += received.Add;
            try
            {
                Logger.LogWarning("disk almost full", "ADB");
                Logger.LogError(new System.InvalidOperationException("broken"));
            }
            finally
            {
                // Unsubscribed in finally so the handler never stays on the static event for other
                // tests, even after a failed log call.
                Logger.EntryAdded -= received.Add;
            }

            Assert.Equal(2, received.Count);
            Assert.Equal(LogState.Warning, received[0].State);
            Assert.Equal("ADB", received[0].Tag);
            Assert.Equal("disk almost full", received[0].Message);
            Assert.Equal(LogState.Error, received[1].State);
            Assert.Contains("InvalidOperationException: broken", received[1].Message);
            Assert.Contains(received[0], Logger.Entries);
        }

        [Fact]
        public void APerformanceTokenMeasuresUntilItIsDeleted()
        {
            var token = Logger.StartPerformanceLogger();
            System.Threading.Thread.Sleep(30);

            // The bound sits below the 30 ms slept, so a coarse clock still passes.
            Assert.True(Logger.GetElapsed(token) >= 25);
            Logger.DeletePerformanceToken(token);
            Assert.Equal(-1, Logger.GetElapsed(token));
        }
    }
}
