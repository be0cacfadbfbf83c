using System.IO;
using System.Linq;
using ToolWrapper.ApkTool;
using Xunit;

namespace Tests.ToolWrapper
{
    /// <summary>
    /// ApkTool with Debian's apktool: External\ApkTool holds apktool_2.7.0.jar, whose version is
    /// read from its output, and apktool_custom.jar beside apktool_custom.version ("10.0.0").
    /// </summary>
    public class ApkToolTests
    {
        public ApkToolTests()
        {
            TestEnvironment.Prepare();
        }

        [Fact]
        public void AJarBesideAVersionFileIsFoundAndChosenAndOthersAreAskedForTheirVersion()
        {
            Assert.True(ApkTool.HasApkToolVersion("10.0.0"));
            Assert.True(ApkTool.HasApkToolVersion("2.7.0"));
            // The newest choice is the custom jar because 10.0.0 is higher than 2.7.0; an unknown
            // version gives null rather than a fallback path.
            Assert.Equal("apktool_custom.jar", Path.GetFileName(ApkTool.GetNewestApkTool()));
            Assert.Equal("apktool_2.7.0.jar", Path.GetFileName(ApkTool.GetApkToolPath("2.7.0")));
            Assert.Null(ApkTool.GetApkToolPath("1.0"));
        }

        [Fact]
        public void FrameworkTagsAreTakenFromTheFileNames()
        {
            // Name format: the tag follows a dash before .apk, and a name without a dash has the
            // empty tag.
            var tagged = Path.Combine(TestEnvironment.FrameworkFolder, "2-htc.apk");
            var untagged = Path.Combine(TestEnvironment.FrameworkFolder, "2.apk");
            File.WriteAllText(tagged, "");
            File.WriteAllText(untagged, "");
            try
            {
                ApkTool.LoadFrameworks();

                Assert.Equal("htc", ApkTool.Frameworks.Single(f => f.FileName == "2-htc.apk").Tag);
                Assert.Equal("", ApkTool.Frameworks.Single(f => f.FileName == "2.apk").Tag);
                Assert.Contains("htc", ApkTool.Tags);
                // Tags holds only non-empty tags, so the untagged file adds nothing to it.
                Assert.DoesNotContain("", ApkTool.Tags);
            }
            finally
            {
                // Deleting the files and reloading in finally keeps them out of the static lists
                // that other tests read.
                File.Delete(tagged);
                File.Delete(untagged);
                ApkTool.LoadFrameworks();
            }
        }

        [Fact]
        public void FrameworksAreInstalledThenAnApkFolderIsCompiledAndDecompiled()
        {
            // Installing the same file with the empty tag and with "test" yields 1.apk and
            // 1-test.apk, the tag following a dash.
            Assert.True(ApkTool.InstallFramework("/usr/share/android-framework-res/framework-res.apk", ""));
            Assert.True(ApkTool.InstallFramework("/usr/share/android-framework-res/framework-res.apk", "test"));
            Assert.Contains(ApkTool.Frameworks, f => f.FileName == "1.apk");
            Assert.Contains(ApkTool.Frameworks, f => f.FileName == "1-test.apk" && f.Tag == "test");

            var work = TestEnvironment.NewTempFolder();
            var apk = Path.Combine(work, "hello.apk");
            var compiled = ApkTool.CompileApk(TestEnvironment.DataFile("HelloApk"), apk, true, "2.7.0", false, "");
            // ErrorMessage is passed as the assertion message so that a failing run shows the
            // tool's output.
            Assert.True(compiled.Succeeded, compiled.ErrorMessage);

            var decompiled = ApkTool.DecompileApk(apk, Path.Combine(work, "out"), false, null, null, true, "");
            Assert.True(decompiled.Succeeded, decompiled.ErrorMessage);
            Assert.Contains("<string name=\"app_name\">Hello</string>", File.ReadAllText(Path.Combine(work, "out", "res", "values", "strings.xml")));
            Assert.Contains("package=\"com.example.hello\"", File.ReadAllText(Path.Combine(work, "out", "AndroidManifest.xml")));
        }

        [Fact]
        public void AFailedCompileCarriesTheToolsMessages()
        {
            var broken = TestEnvironment.NewTempFolder();
            global::Utilities.FileSystem.CopyDirectory(TestEnvironment.DataFile("HelloApk"), broken);
            // An unknown element in strings.xml makes the resource build fail while the rest of
            // the copied folder stays valid.
            File.WriteAllText(Path.Combine(broken, "res", "values", "strings.xml"), "<resources><bogus/></resources>");

            var result = ApkTool.CompileApk(broken, Path.Combine(broken, "out.apk"), false, null, false, "");

            Assert.False(result.Succeeded);
            Assert.NotEmpty(result.Messages);
            // Asking for version 0.1, which no jar has, also fails.
            Assert.False(ApkTool.CompileApk(broken, Path.Combine(broken, "out.apk"), true, "0.1", false, "").Succeeded);

            // A java path that names a file which cannot be started.
            global::AppSettings.PathSettings.Instance.Java = TestEnvironment.DataFile("hello.apk");
            Assert.False(ApkTool.DecompileApk(TestEnvironment.DataFile("hello.apk"), Path.Combine(broken, "out"), false, null, null, true, "").Succeeded);
        }
    }
}
