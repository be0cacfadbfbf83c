using System;
using System.IO;
using ToolWrapper;
using Xunit;

namespace Tests.ToolWrapper
{
    public class UACHelperTests
    {
        [Fact]
        public void TheHelperReceivesTheCommandAndQuotedParametersAndANonZeroExitGivesFalse()
        {
            // A stand-in for the elevated helper program: it writes its arguments one a line and
            // exits with the code in UAC_EXIT.
            var helper = Path.Combine(TestEnvironment.BinFolder, "UACHelperProcess.exe");
            File.WriteAllText(helper, "#!/bin/sh\nprintf '%s\\n' \"$@\" > \"$0.args\"\nexit ${UAC_EXIT:-0}\n");
            TestEnvironment.Run("chmod", "+x " + helper);
            try
            {
                Environment.SetEnvironmentVariable("UAC_EXIT", "0");
                Assert.True(UACHelper.RegisterContextMenuEntry("decompile", ".apk", "Decompile \"apk\"", @"C:\tools\tool.exe ""%1""", @"C:\icons\"));
                Assert.Equal(new[] { "RegisterContextMenuEntry", "decompile", ".apk", "Decompile \"apk\"", @"C:\tools\tool.exe ""%1""", @"C:\icons\" },
                    File.ReadAllLines(helper + ".args"));

                Environment.SetEnvironmentVariable("UAC_EXIT", "5");
                Assert.False(UACHelper.UnregisterContextMenuEntry("decompile", ".apk"));
                Assert.Equal(new[] { "UnregisterContextMenuEntry", "decompile", ".apk" }, File.ReadAllLines(helper + ".args"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("UAC_EXIT", null);
                File.Delete(helper);
            }
        }
    }
}
