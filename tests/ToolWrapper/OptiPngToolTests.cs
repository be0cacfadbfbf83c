/*
 * Checks that OptiPngTool.OptimizePngs shrinks every file in a list of generated 40 by 40 PNGs
 * whose names contain a space. It also checks that a list holding a text file with a .png name
 * makes it return false.
 */
using System.Collections.Generic;
using System.IO;
using ToolWrapper;
using Xunit;

namespace Tests.ToolWrapper
{
    public class OptiPngToolTests
    {
        [Fact]
        public void SeveralPngsAreOptimizedAndABrokenOneFails()
        {
            TestEnvironment.Prepare();
            var work = TestEnvironment.NewTempFolder();
            var pngs = new List<string>();
            for (var i = 0; i < 3; i++)
            {
                pngs.Add(Path.Combine(work, "image " + i + ".png"));
                File.WriteAllBytes(pngs[i], TestEnvironment.Png(40, 40));
            }
            // All three images are generated alike, so the first one's size is the baseline for
            // every file.
            var original = new FileInfo(pngs[0]).Length;

            Assert.True(OptiPngTool.OptimizePngs(pngs));
            Assert.All(pngs, p => Assert.True(new FileInfo(p).Length < original));

            var broken = Path.Combine(work, "broken.png");
            File.WriteAllText(broken, "not a png");
            Assert.False(OptiPngTool.OptimizePngs(new List<string> { broken }));
        }
    }
}
