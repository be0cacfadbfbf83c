/*
 * Creates an extension key whose default value names a class key. It then checks that
 * RegistryHelper writes the context menu entry under that class's shell key rather than under the
 * extension, and that unregistering removes it. Both keys are deleted in finally.
 */
using Microsoft.Win32;
using Utilities;
using Xunit;

namespace Tests.Utilities
{
    public class RegistryHelperTests
    {
        [Fact]
        public void RegisterThenUnregisterAContextMenuEntryFollowingTheExtensionsClass()
        {
            const string extension = ".testapkx";
            const string className = "TestApkFile";
            using (var key = Registry.ClassesRoot.CreateSubKey(extension))
            {
                key.SetValue(null, className);
            }
            // The class key must exist beforehand; Close releases the handle that CreateSubKey
            // returns.
            Registry.ClassesRoot.CreateSubKey(className).Close();
            try
            {
                Assert.True(RegistryHelper.RegisterContextMenuEntry("decompile", extension, "Decompile apk", "tool.exe \"%1\"", "tool.ico"));

                using (var entry = Registry.ClassesRoot.OpenSubKey(className + @"\shell\decompile"))
                {
                    Assert.Equal("Decompile apk", entry.GetValue(null));
                    Assert.Equal("tool.ico", entry.GetValue("Icon"));
                    using (var command = entry.OpenSubKey("command"))
                    {
                        Assert.Equal("tool.exe \"%1\"", command.GetValue(null));
                    }
                }

                Assert.True(RegistryHelper.UnregisterContextMenuEntry("decompile", extension));
                Assert.Null(Registry.ClassesRoot.OpenSubKey(className + @"\shell\decompile"));
            }
            finally
            {
                Registry.ClassesRoot.DeleteSubKeyTree(extension, false);
                Registry.ClassesRoot.DeleteSubKeyTree(className, false);
            }
        }
    }
}
