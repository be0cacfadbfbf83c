using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using AppSettings;

namespace Tests
{
    /// <summary>
    /// Puts Debian's real tools where the tool wrappers look for them (External\... beside the
    /// assemblies) and points the settings at java and at the adb stand-in. Call it before a tool
    /// wrapper's static constructor runs.
    /// </summary>
    internal static class TestEnvironment
    {
        public static readonly string BinFolder = Path.GetDirectoryName(typeof(TestEnvironment).Assembly.Location);
        public static readonly string External = Path.Combine(BinFolder, "External");

        /// <summary>
        /// Where ApkTool looks for framework files: "apktool/framework" beside the desktop folder.
        /// </summary>
        public static readonly string FrameworkFolder = Path.Combine(
            Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.Desktop)), "apktool", "framework");

        private static bool ToolsPlaced;

        public static void Prepare()
        {
            PathSettings.Instance.Java = "/usr/bin/java";
            PathSettings.Instance.ADB = Path.Combine(BinFolder, "adb.exe");
            ExternalSettings.Instance.AdditionalADBCommands = "";
            if (ToolsPlaced)
            {
                return;
            }

            // apktool keeps its frameworks in $XDG_DATA_HOME/apktool/framework on Linux; this makes
            // that the folder ApkTool reads.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.GetDirectoryName(Path.GetDirectoryName(FrameworkFolder)));
            Directory.CreateDirectory(FrameworkFolder);

            // Debian's apktool jars have no main class; a jar holding only a manifest starts them.
            var apkTool = Directory.CreateDirectory(Path.Combine(External, "ApkTool")).FullName;
            WriteLauncherJar(Path.Combine(apkTool, "apktool_2.7.0.jar"), "brut.apktool.Main", Directory.GetFiles("/usr/share/apktool", "*.jar"));
            File.Copy(Path.Combine(apkTool, "apktool_2.7.0.jar"), Path.Combine(apkTool, "apktool_custom.jar"), true);
            File.WriteAllText(Path.Combine(apkTool, "apktool_custom.version"), "10.0.0");

            var smali = Directory.CreateDirectory(Path.Combine(External, "Smali")).FullName;
            File.Copy("/usr/share/java/baksmali.jar", Path.Combine(smali, "baksmali.jar"), true);
            File.Copy("/usr/share/java/smali.jar", Path.Combine(smali, "smali.jar"), true);

            var sign = Directory.CreateDirectory(Path.Combine(External, "Sign")).FullName;
            File.Copy("/usr/share/signapk/signapk.jar", Path.Combine(sign, "signapk.jar"), true);

            // The wrappers hand Windows paths such as "External\ApkTool\x.jar" to java, which Mono's
            // IOMAP does not map; links named like those paths lead java to the files.
            Run("ln", "-sfn External/ApkTool " + Path.Combine(BinFolder, "'External\\ApkTool\\'"));
            Run("ln", "-sf External/Sign/signapk.jar " + Path.Combine(BinFolder, "'External\\Sign\\signapk.jar'"));

            var misc = Directory.CreateDirectory(Path.Combine(External, "Misc")).FullName;
            Run("ln", "-sf /usr/bin/zipalign " + Path.Combine(misc, "zipalign.exe"));
            Run("ln", "-sf /usr/bin/optipng " + Path.Combine(misc, "optipng.exe"));
            ToolsPlaced = true;
        }

        public static int Run(string program, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false }))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        public static string NewTempFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tests-" + Guid.NewGuid().ToString("N"))).FullName;
        }

        public static string DataFile(string name)
        {
            return Path.Combine(BinFolder, "data", name);
        }

        /// <summary>
        /// Makes a folder of stand-in devices, one per serial, each with an empty file system, and
        /// lets the adb stand-in use it.
        /// </summary>
        public static string NewDevices(params string[] serials)
        {
            var root = NewTempFolder();
            foreach (var serial in serials)
            {
                Directory.CreateDirectory(Path.Combine(root, serial, "fs"));
            }
            Environment.SetEnvironmentVariable("ADB_STANDIN_DEVICES", root);
            return root;
        }

        /// <summary>
        /// A striped PNG of the given size with its pixel data stored uncompressed.
        /// </summary>
        public static byte[] Png(int width, int height)
        {
            var raw = new MemoryStream();
            for (var y = 0; y < height; y++)
            {
                raw.WriteByte(0);
                for (var x = 0; x < width * 3; x++)
                {
                    raw.WriteByte((byte)(x / 3 % 2 * 255));
                }
            }
            var pixels = raw.ToArray();
            // zlib header, then the pixels in stored deflate blocks of at most 65535 bytes.
            var zlib = new MemoryStream();
            zlib.WriteByte(0x78);
            zlib.WriteByte(0x01);
            for (var offset = 0; offset < pixels.Length; offset += 65535)
            {
                var length = Math.Min(65535, pixels.Length - offset);
                zlib.WriteByte((byte)(offset + length == pixels.Length ? 1 : 0));
                zlib.Write(new[] { (byte)length, (byte)(length >> 8), (byte)~length, (byte)(~length >> 8) }, 0, 4);
                zlib.Write(pixels, offset, length);
            }
            uint a = 1, b = 0;
            foreach (var p in pixels)
            {
                a = (a + p) % 65521;
                b = (b + a) % 65521;
            }
            WriteBigEndian(zlib, (b << 16) | a);

            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new MemoryStream();
            WriteBigEndian(header, (uint)width);
            WriteBigEndian(header, (uint)height);
            header.Write(new byte[] { 8, 2, 0, 0, 0 }, 0, 5);
            WriteChunk(png, "IHDR", header.ToArray());
            WriteChunk(png, "IDAT", zlib.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void WriteChunk(Stream png, string type, byte[] data)
        {
            WriteBigEndian(png, (uint)data.Length);
            var typed = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            png.Write(typed, 0, typed.Length);
            var crc = 0xFFFFFFFF;
            foreach (var t in typed)
            {
                crc ^= t;
                for (var k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            WriteBigEndian(png, crc ^ 0xFFFFFFFF);
        }

        private static void WriteBigEndian(Stream stream, uint value)
        {
            stream.Write(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }, 0, 4);
        }

        /// <summary>
        /// A jar that only names the main class and the jars that hold it.
        /// </summary>
        private static void WriteLauncherJar(string path, string mainClass, string[] classPath)
        {
            var manifest = "Manifest-Version: 1.0\r\n" + ManifestLine("Main-Class: " + mainClass)
                           + ManifestLine("Class-Path: " + string.Join(" ", classPath)) + "\r\n";
            using (var jar = new Ionic.Zip.ZipFile())
            {
                jar.AddEntry("META-INF/MANIFEST.MF", Encoding.ASCII.GetBytes(manifest));
                jar.Save(path);
            }
        }

        /// <summary>
        /// Manifest lines are at most 72 bytes; the rest continues on lines starting with a space.
        /// </summary>
        private static string ManifestLine(string line)
        {
            var result = new StringBuilder(line.Substring(0, Math.Min(70, line.Length)) + "\r\n");
            for (var i = 70; i < line.Length; i += 69)
            {
                result.Append(" " + line.Substring(i, Math.Min(69, line.Length - i)) + "\r\n");
            }
            return result.ToString();
        }
    }
}
