/*
 * Assembles small smali sources with SmaliTool.Smali and turns the dex back into smali with
 * Deodex. Deodex gets a framework folder whose boot class path files are all copies of a tiny dex
 * holding only Object and String. The second test checks that a syntax error fails, removes the
 * stale output and reports a file position, and that deodexing a missing file fails with messages.
 * The constructor gives each test its own Work folder.
 */
using System.IO;
using System.Linq;
using ToolWrapper;
using Xunit;

namespace Tests.ToolWrapper
{
    public class SmaliToolTests
    {
        /// <summary>
        /// The boot class path baksmali expects for API 23, each entry a file in the framework
        /// folder.
        /// </summary>
        private static readonly string[] BootClassPath =
        {
            "core-libart.jar", "conscrypt.jar", "okhttp.jar", "core-junit.jar", "bouncycastle.jar", "ext.jar",
            "framework.jar", "telephony-common.jar", "voip-common.jar", "ims-common.jar", "apache-xml.jar",
            "org.apache.http.legacy.boot.jar"
        };

        /// <summary>
        /// A fresh temporary folder for each test, since xUnit builds a new instance per test.
        /// </summary>
        private readonly string Work;

        public SmaliToolTests()
        {
            TestEnvironment.Prepare();
            Work = TestEnvironment.NewTempFolder();
        }

        /// <summary>
        /// Writes text to Work/folder/file, creating directories on the way, and returns
        /// Work/folder, the root to hand to Smali, so several files can share one root.
        /// </summary>
        private string WriteSmali(string folder, string file, string text)
        {
            var path = Path.Combine(Work, folder, file);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return Path.Combine(Work, folder);
        }

        [Fact]
        public void ASmaliFolderIsAssembledAndDeodexedBackWithAFrameworkFolder()
        {
            var source = WriteSmali("src", "com/example/Hello.smali",
                ".class public Lcom/example/Hello;\n.super Ljava/lang/Object;\n\n" +
                ".method public static greet()Ljava/lang/String;\n    .registers 1\n    const-string v0, \"hello\"\n    return-object v0\n.end method\n");
            // The core sources only declare Object and String, which are the classes the Hello
            // code refers to.
            var core = WriteSmali("core", "java/lang/Object.smali", ".class public Ljava/lang/Object;\n");
            WriteSmali("core", "java/lang/String.smali", ".class public final Ljava/lang/String;\n.super Ljava/lang/Object;\n");
            var classesDex = Path.Combine(Work, "classes.dex");
            var coreDex = Path.Combine(Work, "core.dex");

            var assembled = SmaliTool.Smali(source, (int)APILevel.Android6, classesDex, "", false);
            // The message lines are joined into the assertion message so that a failed assembly
            // shows the tool's output.
            Assert.True(assembled.Succeeded, string.Join("\n", assembled.Messages));
            Assert.True(SmaliTool.Smali(core, 23, coreDex, "--jobs 1", true).Succeeded);
            var framework = Directory.CreateDirectory(Path.Combine(Work, "framework")).FullName;
            // Every boot class path entry is the same core dex copied under each expected name, so
            // whichever entry the tool opens resolves Object and String.
            foreach (var entry in BootClassPath)
            {
                File.Copy(coreDex, Path.Combine(framework, entry));
            }

            var output = Path.Combine(Work, "out");
            var deodexed = SmaliTool.Deodex(classesDex, framework, (int)APILevel.Android6, output, false);

            Assert.True(deodexed.Succeeded, string.Join("\n", deodexed.Messages));
            // Getting the string constant back shows that the dex holds the method body written
            // above.
            Assert.Contains("const-string v0, \"hello\"", File.ReadAllText(Path.Combine(output, "com", "example", "Hello.smali")));
        }

        [Fact]
        public void ASyntaxErrorOrAMissingFrameworkFailsWithTheToolsMessages()
        {
            var broken = WriteSmali("broken", "Bad.smali",
                ".class public LBad;\n.super Ljava/lang/Object;\n.method public static x()V\n    .registers 1\n    bogus-op v0\n.end method\n");
            var dex = Path.Combine(Work, "bad.dex");
            // A stale file sits at the output path beforehand; after the failed run it must be
            // gone, so a failure leaves no old dex behind.
            File.WriteAllText(dex, "stale");

            var plain = SmaliTool.Smali(broken, 23, dex, "", false);
            var verbose = SmaliTool.Smali(broken, 23, dex, "", true);

            Assert.False(plain.Succeeded);
            Assert.False(File.Exists(dex));
            Assert.Contains(plain.Messages, m => m.Contains("Bad.smali[5,4]") && m.Contains("bogus-op"));
            // The verbose flag changes what is reported, so the two runs must not give the same
            // messages.
            Assert.NotEqual(plain.Messages, verbose.Messages);

            // Neither the odex file nor any framework file exists here, and the failure must still
            // carry messages.
            var deodexed = SmaliTool.Deodex(Path.Combine(Work, "missing.odex"), Work, 23, Path.Combine(Work, "out"), false);
            Assert.False(deodexed.Succeeded);
            Assert.NotEmpty(deodexed.Messages);
        }
    }
}
