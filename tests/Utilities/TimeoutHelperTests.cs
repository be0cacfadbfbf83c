/*
 * Checks TimeoutHelper with real sleeps: a reset restarts the countdown so the callback fires once
 * and later, and a deleted timeout never fires.
 */
using System.Diagnostics;
using System.Threading;
using Utilities;
using Xunit;

namespace Tests.Utilities
{
    public class TimeoutHelperTests
    {
        [Fact]
        public void ATimeoutFiresOnceAndAResetPushesItBack()
        {
            var fired = 0;
            var watch = Stopwatch.StartNew();
            long firedAt = 0;
            var id = TimeoutHelper.RegisterTimeOut(300, () => { firedAt = watch.ElapsedMilliseconds; Interlocked.Increment(ref fired); });

            Thread.Sleep(200);
            // Reset at about 200 ms of 300, so firing moves to about 500 ms and nothing has fired
            // by 400.
            TimeoutHelper.ResetTimeOut(id);
            Thread.Sleep(200);
            Assert.Equal(0, fired);

            Thread.Sleep(600);
            Assert.Equal(1, fired);
            // The 480 threshold leaves slack below the expected 500 ms.
            Assert.True(firedAt >= 480, "fired after " + firedAt + " ms");
        }

        [Fact]
        public void ADeletedTimeoutNeverFires()
        {
            var fired = false;
            var id = TimeoutHelper.RegisterTimeOut(100, () => fired = true);
            TimeoutHelper.DeleteTimeOut(id);

            Thread.Sleep(300);
            Assert.False(fired);
        }
    }
}
