/*
 * Writes an uncompressed zip with a three-byte and a five-byte entry, which zipalign -c 4 reports
 * as unaligned. ZipalignTool then aligns it in place, and the file must pass the same check and
 * leave no .bak file. A text file with an apk name must fail, keep its content and leave no
 * backup.
 */
using System.IO;
using Ionic.Zip;
using Ionic.Zlib;
using ToolWrapper;
using Xunit;

namespace Tests.ToolWrapper
{
    public class ZipalignToolTests
    {
        [Fact]
        public void AnApkIsAlignedInPlaceAndAFailingRunRestoresTheBackup()
        {
            TestEnvironment.Prepare();
            var work = TestEnvironment.NewTempFolder();
            var apk = Path.Combine(work, "stored.apk");
            using (var zip = new ZipFile { CompressionLevel = CompressionLevel.None })
            {
                zip.AddEntry("a.txt", "odd");
                zip.AddEntry("resources.arsc", new byte[] { 1, 2, 3, 4, 5 });
                zip.Save(apk);
            }
            // A nonzero exit here confirms the input starts unaligned, so the later zero exit is
            // due to the tool.
            Assert.NotEqual(0, TestEnvironment.Run("/usr/bin/zipalign", "-c 4 " + apk));

            Assert.True(ZipalignTool.Zipalign(apk));
            Assert.Equal(0, TestEnvironment.Run("/usr/bin/zipalign", "-c 4 " + apk));
            Assert.False(File.Exists(apk + ".bak"));

            var notAnApk = Path.Combine(work, "notes.apk");
            File.WriteAllText(notAnApk, "text");
            Assert.False(ZipalignTool.Zipalign(notAnApk));
            Assert.Equal("text", File.ReadAllText(notAnApk));
            Assert.False(File.Exists(notAnApk + ".bak"));
        }
    }
}
