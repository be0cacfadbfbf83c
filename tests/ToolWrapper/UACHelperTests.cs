/*
 * Registers a context menu entry for a made-up extension through UACHelper and reads the registry
 * to check that the label, icon and command kept their quotes and trailing backslash. It then
 * removes the entry and checks that a file which is not a license is refused. The extension's
 * whole key is deleted in finally in any case.
 */
using Microsoft.Win32;
using ToolWrapper;
using Xunit;

namespace Tests.ToolWrapper
{
    /// <summary>
    /// UACHelper through the real helper program, which changes Mono's registry here.
    /// </summary>
    public class UACHelperTests
    {
        [Fact]
        public void TheHelperRegistersAndUnregistersAnEntryWithItsParametersUnchangedAndRefusesALicense()
        {
            const string extension = ".testuachelper";
            try
            {
                // The values hold embedded quotes and a trailing backslash, characters that must
                // pass through the helper program's arguments unchanged.
                Assert.True(UACHelper.RegisterContextMenuEntry("decompile", extension, "Decompile \"apk\"", @"C:\tools\tool.exe ""%1""", @"C:\icons\"));
                using (var entry = Registry.ClassesRoot.OpenSubKey(extension + @"\shell\decompile"))
                {
                    Assert.Equal("Decompile \"apk\"", entry.GetValue(null));
                    Assert.Equal(@"C:\icons\", entry.GetValue("Icon"));
                    using (var command = entry.OpenSubKey("command"))
                    {
                        Assert.Equal(@"C:\tools\tool.exe ""%1""", command.GetValue(null));
                    }
                }

                Assert.True(UACHelper.UnregisterContextMenuEntry("decompile", extension));
                Assert.Null(Registry.ClassesRoot.OpenSubKey(extension + @"\shell\decompile"));

                Assert.False(UACHelper.RegisterLicense(TestEnvironment.DataFile("hello.apk")));
            }
            finally
            {
                // With false as the second argument, the cleanup passes quietly when the key was
                // never created.
                Registry.ClassesRoot.DeleteSubKeyTree(extension, false);
            }
        }
    }
}
