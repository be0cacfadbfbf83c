/*
 * Covers three FileSystem helpers: GetRelativePath inside and outside a main folder, CopyDirectory
 * merging into an existing tree, and the MD5 helpers on a file, a missing file and empty input.
 * Each test removes the temporary folders it used.
 */
using System.IO;
using Utilities;
using Xunit;

namespace Tests.Utilities
{
    public class FileSystemTests
    {
        [Fact]
        public void RelativePathsInsideAndOutsideTheMainFolder()
        {
            var main = Path.Combine(Path.GetTempPath(), "Main", "Apk");
            var inside = Path.Combine(main, "res", "values", "strings.xml");
            var outside = Path.Combine(Path.GetTempPath(), "Main", "Other", "strings.xml");

            Assert.Equal(Path.Combine("res", "values", "strings.xml"), FileSystem.GetRelativePath(main, inside));
            // An upper-cased main folder still matches, so the prefix comparison ignores case.
            Assert.Equal(Path.Combine("res", "values", "strings.xml"), FileSystem.GetRelativePath(main.ToUpperInvariant(), inside));
            // A path outside the main folder comes back whole and unchanged, not as a path
            // climbing out with "..".
            Assert.Equal(outside, FileSystem.GetRelativePath(main, outside));
        }

        [Fact]
        public void CopyDirectoryMergesIntoAnExistingFolder()
        {
            var source = FileSystem.GetRandomTmpFolder();
            var target = FileSystem.GetRandomTmpFolder();
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "a.txt"), "new a");
            File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "b");
            Directory.CreateDirectory(Path.Combine(target, "sub"));
            File.WriteAllText(Path.Combine(target, "a.txt"), "old a");
            File.WriteAllText(Path.Combine(target, "sub", "kept.txt"), "kept");

            // Expected merge: a.txt is overwritten with the source text, sub/b.txt is added, and
            // sub/kept.txt, absent from source, is kept.
            FileSystem.CopyDirectory(source, target);

            Assert.Equal("new a", File.ReadAllText(Path.Combine(target, "a.txt")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(target, "sub", "b.txt")));
            Assert.Equal("kept", File.ReadAllText(Path.Combine(target, "sub", "kept.txt")));
            Directory.Delete(source, true);
            Directory.Delete(target, true);
        }

        [Fact]
        public void Md5OfAFileAndOfMissingOrEmptyInput()
        {
            var file = FileSystem.GetRandomTmpFile(6, ".txt");
            // Creating the folder first means the write below does not depend on the helper having
            // made it.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "abc");

            // The expected form is sixteen upper-case hex pairs joined by dashes, one pair per
            // digest byte.
            Assert.Equal("90-01-50-98-3C-D2-4F-B0-D6-96-3F-7D-28-E1-7F-72", FileSystem.GetMD5FileHash(file));
            // Both a missing file and an empty byte array give the empty string rather than an
            // exception.
            Assert.Equal("", FileSystem.GetMD5FileHash(file + ".missing"));
            Assert.Equal("", FileSystem.GetMD5Hash(new byte[0]));
            Directory.Delete(Path.GetDirectoryName(file), true);
        }
    }
}
