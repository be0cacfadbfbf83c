/*
 * Builds a small folder with a nested file and a 500-character manifest, zips it with
 * ZipTool.RezipAPK and reads it back with DotNetZip. The zip must hold just the two files, under
 * forward-slash relative names, all stored without compression. A missing source folder gives
 * false.
 */
using System.IO;
using System.Linq;
using Ionic.Zip;
using ToolWrapper;
using Xunit;

namespace Tests.ToolWrapper
{
    public class ZipToolTests
    {
        [Fact]
        public void RezipApkStoresTheFolderUncompressed()
        {
            var work = TestEnvironment.NewTempFolder();
            var folder = Path.Combine(work, "apk");
            Directory.CreateDirectory(Path.Combine(folder, "res", "raw"));
            // 500 repeated letters would shrink a lot if compressed, so CompressionMethod.None
            // reflects the tool's choice, not an input that cannot be compressed.
            File.WriteAllText(Path.Combine(folder, "AndroidManifest.xml"), new string('m', 500));
            File.WriteAllText(Path.Combine(folder, "res", "raw", "data.txt"), "data");
            var apk = Path.Combine(work, "out.apk");

            Assert.True(ZipTool.RezipAPK(folder, apk));

            using (var zip = ZipFile.Read(apk))
            {
                var files = zip.Entries.Where(e => !e.IsDirectory).ToList();
                Assert.Equal(new[] { "AndroidManifest.xml", "res/raw/data.txt" }, files.Select(e => e.FileName).OrderBy(n => n));
                Assert.All(files, e => Assert.Equal(CompressionMethod.None, e.CompressionMethod));
            }
            Assert.False(ZipTool.RezipAPK(Path.Combine(work, "missing"), Path.Combine(work, "missing.apk")));
        }
    }
}
