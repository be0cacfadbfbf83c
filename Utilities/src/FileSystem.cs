using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using LogFramework;
using Microsoft.Win32;

namespace Utilities
{
    /// <summary>
    /// Represents the result of a show dialog process
    /// </summary>
    public class ShowDialogResult
    {
        /// <summary>
        /// Constructor which creates a new ShowDialogResult.
        /// </summary>
        /// <param name="file">File (output).</param>
        /// <param name="files">List of selected files (if applicable).</param>
        /// <param name="result">Result of the dialog.</param>
        public ShowDialogResult(string file, IEnumerable<string> files, bool result)
        {
            this.Result = result;
            this.Path = file;

            if (files != null)
            {
                // Paths stays null when no file list is given, as for the folder browser and early
                // failures; callers must check for null.
                this.Paths = files.ToList();
            }
        }

        /// <summary>
        /// Gets the result.
        /// </summary>
        /// <value>
        /// The result.
        /// </value>
        public bool Result { get; private set; }

        /// <summary>
        /// Gets the path of the selected file or the directory.
        /// </summary>
        /// <value>
        /// The path.
        /// </value>
        public string Path { get; private set; }

        /// <summary>
        /// Gets a list of all selected files (if applicable).
        /// </summary>
        /// <value>
        /// The paths.
        /// </value>
        public List<string> Paths { get; private set; }
    }

    /// <summary>
    /// Some helper methods for the file system operations.
    /// </summary>
    public static class FileSystem
    {
        /// <summary>
        /// Copies/Merges from the source directory to the target directory.
        /// </summary>
        /// <param name="sourceDirectory">The source directory.</param>
        /// <param name="targetDirectory">The target directory.</param>
        public static void CopyDirectory(string sourceDirectory, string targetDirectory)
        {
            var diSource = new DirectoryInfo(sourceDirectory);
            var diTarget = new DirectoryInfo(targetDirectory);

            CopyDirectory(diSource, diTarget);
        }

        /// <summary>
        /// Copies/Merges from the source directory to the target directory.
        /// </summary>
        /// <param name="source">The source directory.</param>
        /// <param name="target">The target directory.</param>
        public static void CopyDirectory(DirectoryInfo source, DirectoryInfo target)
        {
            // Creating the target first lets the copy merge into an existing folder or start a new
            // one; files with the same name are overwritten.
            if (!Directory.Exists(target.FullName))
            {
                Directory.CreateDirectory(target.FullName);
            }

            // Copy each file into it's new directory.
            foreach (FileInfo fi in source.GetFiles())
            {
                // The overwrite flag is true, so existing files in the target are replaced rather
                // than causing an exception.
                fi.CopyTo(Path.Combine(target.ToString(), fi.Name), true);
            }

            // Copy each subdirectory using recursion.
            foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
            {
                // CreateSubdirectory returns the existing folder if it is already there, so
                // repeated copies merge instead of failing.
                DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
                CopyDirectory(diSourceSubDir, nextTargetSubDir);
            }
        }

        /// <summary>
        /// Deletes the specified folder content.
        /// </summary>
        /// <param name="path">The path.</param>
        public static void DeleteFolderContents(string path)
        {
            var oPath = new DirectoryInfo(path);
            DeleteFolderContents(oPath);
        }

        /// <summary>
        /// Deletes the specified folder content.
        /// </summary>
        /// <param name="path">The path.</param>
        public static void DeleteFolderContents(DirectoryInfo path)
        {
            // Only the contents are removed; the folder passed in is kept. A read-only or locked
            // file makes Delete throw and stops the loop partway.
            foreach (FileInfo file in path.GetFiles())
            {
                // delete all files
                file.Delete();
            }

            // goto subfolder
            foreach (DirectoryInfo folder in path.GetDirectories())
            {
                // Contents are cleared first, then the now-empty folder is deleted recursively.
                DeleteFolderContents(folder);
                folder.Delete(true);
            }
        }

        /// <summary>
        /// Deletes a folder and its content.
        /// </summary>
        /// <param name="folderPath">The folder path.</param>
        /// <returns>Returns true in case of success; otherwise false.</returns>
        public static bool DeleteFolderWithErrorHandling(string folderPath)
        {
            // The loop ends once the user chooses to ignore the error.
            bool ignoreError;

            do
            {
                try
                {
                    DeleteFolderContents(folderPath);
                    // Contents are cleared before the folder itself, so a failure in either step
                    // goes to the same prompt.
                    Directory.Delete(folderPath, true);

                    return true;
                }
                catch (Exception e)
                {
                    MessageBoxResult result = ModernAlertWindow.ShowDialog(string.Format("An error occured while deleting a folder. Exception: '{0}'\r\nPlease select how to continue:\r\n\r\nYes: Retry to delete\r\nNo: Ignore and continue\r\nCancel: Cancel the process", e.Message),
                                                                           "Error while deleting folder",
                                                                           System.Windows.MessageBoxButton.YesNoCancel);

                    // Yes leaves ignoreError false and loops again. No sets it true and ends the
                    // loop, and the method still returns true after the ignored failure.
                    ignoreError = result != MessageBoxResult.Yes;

                    // second chance
                    if (result == MessageBoxResult.Cancel)
                    {
                        // Only Cancel reports failure; an ignored error (No) counts as success for
                        // the caller.
                        return false;
                    }
                }
            }
            while (!ignoreError);

            // Reached only after the user chose No, so true here means "continue", not "deleted".
            return true;
        }

        /// <summary>
        /// Shows a dialog to select a specific file.
        /// </summary>
        /// <param name="fileExt">The file extension (e.g. *.txt|*.txt|*.*|*.*).</param>
        /// <param name="fileDesc">The file description (e.g. Text ).</param>
        /// <param name="filename">The initial filename (default empty).</param>
        /// <param name="initDir">The initial directory (default last or user directory).</param>
        /// <param name="multiSelect">if set to <c>true</c> allows multi select of files.</param>
        /// <returns>Instance of the ShowDialogResult with all details about the selection.</returns>
        public static ShowDialogResult ShowOpenFileDialog(string fileExt, string fileDesc, string filename = "", string initDir = "", bool multiSelect = false)
        {
            List<string> lFileExt = new List<string>() { fileExt };
            List<string> lFileDesc = new List<string>() { fileDesc };

            // The filter index is 1-based in OpenFileDialog, so 1 selects the single filter built
            // from this pair.
            return ShowOpenFileDialog(lFileExt, lFileDesc, filename, initDir, filterIndex:1, multiSelect:multiSelect);
        }

        /// <summary>
        /// Shows a dialog to select a specific file.
        /// </summary>
        /// <param name="fileExts">The list of file extensions (e.g. *.txt;*.xml;*.json).</param>
        /// <param name="fileDescs">The list of file descriptions (e.g. Text;XML;JSON).</param>
        /// <param name="filename">The initial filename (default empty).</param>
        /// <param name="initDir">The initial directory (default last or user directory).</param>
        /// <param name="filterIndex">Index of the starting selection (default 0).</param>
        /// <param name="multiSelect">if set to <c>true</c> allows multi select of files (default false).</param>
        /// <returns>Instance of the ShowDialogResult with all details about the selection.</returns>
        public static ShowDialogResult ShowOpenFileDialog(List<string> fileExts, List<string> fileDescs, string filename = "", string initDir = "", int filterIndex = 1, bool multiSelect = false)
        {
            // Descriptions and extensions are paired by index, so the lists must be the same
            // length. Otherwise a failed result is returned without showing a dialog.
            if (fileExts == null || fileDescs == null || fileExts.Count != fileDescs.Count)
            {
                Logger.LogFatalError("Wrong parameters for ShowOpenFileDialog!");

                return new ShowDialogResult(null, null, false);
            }

            string finalFilter = "";

            for (int i = 0; i < fileExts.Count; i++)
            {
                // Each pair becomes "description|pattern", and pairs are joined with "|". For
                // example ("Text", "*.txt") and ("XML", "*.xml") give "Text|*.txt|XML|*.xml".
                finalFilter += String.Format("{0}|{1}", fileDescs[i], fileExts[i]);

                if (i < fileExts.Count - 1)
                {
                    finalFilter += "|";
                }
            }

            // A missing or invalid folder is replaced by an empty string, so the dialog picks its
            // own start folder instead of using a bad path.
            if (!Directory.Exists(initDir))
            {
                initDir = "";
            }

            var ofd = new Microsoft.Win32.OpenFileDialog
            {
                AddExtension = true,
                CheckFileExists = true,
                InitialDirectory = initDir,
                FileName = filename,
                Filter = finalFilter,
                FilterIndex = filterIndex,
                Multiselect = multiSelect
            };

            var result = ofd.ShowDialog();
            // A null ShowDialog result counts as false. FileNames is passed in every case, so
            // Paths holds the selection even when only one file was chosen.
            return new ShowDialogResult(ofd.FileName, ofd.FileNames, result.HasValue ? result.Value : false);
        }

        /// <summary>
        /// Shows a dialog to select a specific file for store.
        /// </summary>
        /// <param name="fileExt">The file extension (e.g. *.txt;*.xml;*.json).</param>
        /// <param name="fileDesc">The file description (e.g. Text;XML;JSON).</param>
        /// <param name="filename">The initial filename (default empty).</param>
        /// <param name="initDir">The initial directory (default last or user directory).</param>
        /// <returns>Instance of the ShowDialogResult with all details about the selection.</returns>
        public static ShowDialogResult ShowSaveFileDialog(string fileExt, string fileDesc, string filename = "", string initDir = "")
        {
            // A start folder that does not exist is cleared, as in the open dialog.
            if (!Directory.Exists(initDir))
            {
                initDir = "";
            }

            var ofd = new Microsoft.Win32.SaveFileDialog
            {
                AddExtension = true,
                CheckFileExists = false,
                InitialDirectory = initDir,
                DefaultExt = fileExt,
                FileName = filename,
                Filter = String.Format("{0}|{1}", fileDesc, fileExt)
            };

            var result = ofd.ShowDialog();
            return new ShowDialogResult(ofd.FileName, ofd.FileNames, result.HasValue ? result.Value : false);
        }

        /// <summary>
        /// Shows the folder browser dialog.
        /// </summary>
        /// <param name="description">The description.</param>
        /// <param name="initialDir">The initial directory.</param>
        /// <returns>Instance of the ShowDialogResult with all details about the selection.</returns>
        public static ShowDialogResult ShowFolderBrowserDialog(string description = "", string initialDir = "")
        {
            // SelectedPath is set only from a folder that exists; otherwise it starts empty.
            if (!Directory.Exists(initialDir))
            {
                initialDir = "";
            }

            var ofd = new Ookii.Dialogs.Wpf.VistaFolderBrowserDialog
            {
                Description = description,
                SelectedPath = initialDir
            };

            var result = ofd.ShowDialog();
            // The folder browser has no file list, so Paths stays null in this result.
            return new ShowDialogResult(ofd.SelectedPath, null, result.HasValue ? result.Value : false);
        }

        /// <summary>
        /// Gets the java installation path.
        /// </summary>
        /// <returns>Returns the path (so an empty string if not found). </returns>
        public static string GetJavaInstallationPath()
        {
            try
            {
                //search in the registry for reliable version
                string javaKey = @"SOFTWARE\JavaSoft\Java Runtime Environment";

                // This opens the 32-bit registry view explicitly, so a 64-bit process reads the
                // same Java keys that a 32-bit process would.
                var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

                using (var key = baseKey.OpenSubKey(javaKey))
                {
                    if (key != null)
                    {
                        // If CurrentVersion is missing, GetValue returns null and ToString throws.
                        // The catch then skips the JDK lookup and goes on to the PATH search.
                        string currentVersion = key.GetValue("CurrentVersion").ToString();

                        string[] subKeys = key.GetSubKeyNames();

                        // This only confirms that some subkey starts with the version. The subkey
                        // opened afterwards is the exact CurrentVersion name, not the match found
                        // here.
                        string versionKey = subKeys.FirstOrDefault(k => k.StartsWith(currentVersion));

                        if (!String.IsNullOrEmpty(versionKey))
                        {
                            // A null versionSubKey falls through to the JDK lookup rather than returning.
                            using (var versionSubKey = key.OpenSubKey(currentVersion))
                            {
                                if (versionSubKey != null)
                                {
                                    return System.IO.Path.Combine(versionSubKey.GetValue("JavaHome").ToString(),
                                                                  @"bin\java.exe");
                                }
                            }
                        }
                    }
                }

                //now try JDK
                javaKey = @"SOFTWARE\JavaSoft\Java Development Kit";

                // The JDK key is tried only when the runtime lookup did not return; it follows the
                // same steps.
                using (var key = baseKey.OpenSubKey(javaKey))
                {
                    if (key != null)
                    {
                        string currentVersion = key.GetValue("CurrentVersion").ToString();

                        string[] subKeys = key.GetSubKeyNames();

                        string versionKey = subKeys.FirstOrDefault(k => k.StartsWith(currentVersion));

                        if (!string.IsNullOrEmpty(versionKey))
                        {
                            using (var versionSubKey = key.OpenSubKey(currentVersion))
                            {
                                if (versionSubKey != null)
                                {
                                    return System.IO.Path.Combine(versionSubKey.GetValue("JavaHome").ToString(),
                                                                  @"bin\java.exe");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogDebug("Error while trying to get java path from registry. Exception: " + e.Message);
            }

            //search in path variables
            string path = FindBinaryInPathVariable("java.exe");

            if (!string.IsNullOrWhiteSpace(path))
            {
                return path;
            }

            Logger.LogError("Can't find java binary automatically! Please specify the right path in the VTS settings on your own.");

            // An empty string, not null, means not found here, unlike FindBinaryInPathVariable,
            // which returns null.
            return "";
        }

        /// <summary>
        /// Tries to find the given binary in the system PATH environment variable. 
        /// </summary>
        /// <param name="binaryName">Name of the binary to search for (e.g. java.exe).</param>
        /// <returns>Fully qualified path to the binary or null if not found.</returns>
        public static string FindBinaryInPathVariable(string binaryName)
        {
            try
            {
                //search PATH environment variable
                var values = System.Environment.GetEnvironmentVariable("path");

                if (values != null)
                {
                    // Entries are split on ";" and empty ones are dropped, so "a;;b;" gives two
                    // folders. Entries are not trimmed or unquoted.
                    string[] folders = values.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (var path in folders)
                    {
                        // A PATH entry with invalid path characters would make Combine throw, so
                        // it is skipped.
                        if (path.IndexOfAny(System.IO.Path.GetInvalidPathChars()) >= 0) continue;
                        string binary = System.IO.Path.Combine(path, binaryName);

                        // The first match in PATH order wins.
                        if (System.IO.File.Exists(binary))
                        {
                            return binary;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error while trying to find binary in PATH variable, exception: " + e.Message);
            }

            return null;
        }

        /// <summary>
        /// Calculates a relative file path by the relative main directory and the absolute file path.
        /// </summary>
        /// <param name="mainDirPath">The main directory path.</param>
        /// <param name="absoluteFilePath">The absolute file path.</param>
        /// <returns>Returns the relative computed path.</returns>
        public static string GetRelativePath(string mainDirPath, string absoluteFilePath)
        {
            // Leading and trailing separators are trimmed so that "\a\b\" and "a\b" split into the
            // same parts. Only the platform separator is handled, not "/".
            string[] firstPathParts = mainDirPath.Trim(Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar);
            string[] secondPathParts = absoluteFilePath.Trim(Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar);

            int sameCounter = 0;

            for (int i = 0; i < Math.Min(firstPathParts.Length, secondPathParts.Length); i++)
            {
                // Parts are compared case-insensitively, as Windows paths are.
                if (!firstPathParts[i].ToLower().Equals(secondPathParts[i].ToLower()))
                {
                    break;
                }
                sameCounter++;
            }

            // If the file is not under the main folder, the absolute path is returned unchanged.
            // For example, main "C:\a\b" and file "C:\a\c\f.txt" returns the input.
            if (sameCounter != firstPathParts.Length)
            {
                return absoluteFilePath;
            }

            String newPath = String.Empty;
            // The remaining parts are joined with no leading separator. For example, main "C:\a"
            // and file "C:\a\b\f.txt" gives "b\f.txt". If both paths are equal, the result is an
            // empty string.
            for (int i = sameCounter; i < secondPathParts.Length; ++i)
            {
                newPath += secondPathParts[i];
                if (i < secondPathParts.Length - 1)
                    newPath += Path.DirectorySeparatorChar;
            }

            return newPath;
        }

        /// <summary>
        /// Gets the MD5 file hash.
        /// </summary>
        /// <param name="path">The file path.</param>
        /// <returns>Returns the MD5 hash string or an empty string in case of a error.</returns>
        public static string GetMD5FileHash(string path)
        {
            if (!File.Exists(path))
            {
                return string.Empty;
            }

            try
            {
                // The whole file is loaded into memory before hashing.
                byte[] bytesToHash = File.ReadAllBytes(path);

                return GetMD5Hash(bytesToHash);
            }
            catch (Exception)
            {
                // An unreadable file gives the same empty string as a missing or empty file.
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the MD5 hash from the given text.
        /// </summary>
        /// <param name="TextToHash">The text to hash.</param>
        /// <returns>Returns the MD5 hash string or an empty string in case of a error.</returns>
        public static string GetMD5Hash(string TextToHash)
        {
            if (string.IsNullOrEmpty(TextToHash))
            {
                return string.Empty;
            }

            // Encoding.Default is the system ANSI code page, so the same text can hash differently
            // on machines with other code pages.
            return GetMD5Hash(System.Text.Encoding.Default.GetBytes(TextToHash));
        }

        /// <summary>
        /// Gets the MD5 hash from the given byte data.
        /// </summary>
        /// <param name="bytesToHash">The bytes to hash.</param>
        /// <returns>Returns the MD5 hash string or an empty string in case of a error.</returns>
        public static string GetMD5Hash(byte[] bytesToHash)
        {
            // Empty input gives an empty string, not the hash of zero bytes.
            if (bytesToHash == null || bytesToHash.Length == 0)
            {
                return String.Empty;
            }

            using (var m = new System.Security.Cryptography.MD5CryptoServiceProvider())
            {
                byte[] bytes = m.ComputeHash(bytesToHash);
                // BitConverter output is upper-case hex pairs joined by dashes, such as
                // "9E-10-7D-..."; callers strip the dashes if they need plain hex.
                return BitConverter.ToString(bytes);
            }
        }

        /// <summary>
        /// Creates a character random name.
        /// </summary>
        /// <param name="length">The length of the appended e.g. md5 string (but max. 32).</param>
        /// <returns>Returns the random name.</returns>
        public static string GetRandomName(int length = 6)
        {
            string UID = Guid.NewGuid().ToString(); //generate unique string

            // With the dashes removed, the hash has 32 hex characters, so length must be between 0
            // and 32 or Substring throws.
            string hash = GetMD5Hash(UID).Replace("-", "");

            return hash.Substring(0, length);
        }

        /// <summary>
        /// Returns a temporary folder path with a random sub folder string.
        /// </summary>
        /// <param name="length">The length of the appended e.g. md5 string (but max. 32).</param>
        /// <returns>Returns the temporary folder path e.g. "%TEMP%/Ab3Ws3".</returns>
        public static string GetRandomTmpFolder(int length = 6)
        {
            return Path.Combine(Path.GetTempPath(), GetRandomName(length));
        }

        /// <summary>
        /// Returns a random generated temporary file with the given name.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="length">The length of the appended e.g. md5 string (but max. 32).</param>
        /// <returns>Returns the random temporary file path e.g. "%TEMP%/Ab3Ws3/name.txt".</returns>
        public static string GetTmpFile(string fileName, int length = 6)
        {
            return Path.Combine(GetRandomTmpFolder(length), fileName);
        }

        /// <summary>
        /// Returns a random generated temporary file.
        /// </summary>
        /// <param name="length">The length of the appended e.g. md5 string (but max. 32).</param>
        /// <param name="extension">The extension.</param>
        /// <returns>Returns the random temporary file path e.g. "%TEMP%/Ab3Ws3/Ab3Ws3.txt".</returns>
        public static string GetRandomTmpFile(int length = 6, string extension = ".tmp")
        {
            // The file name always uses the default 6-character random name; length applies only
            // to the folder part. For example, "%TEMP%\3f9a1c\b07e2d.tmp".
            return GetTmpFile(GetRandomName() + extension, length);
        }

        /// <summary>
        /// Closes all explorer windows with path.
        /// </summary>
        /// <param name="path">The path.</param>
        public static void CloseAllExplorerWindowsWithPath(string path)
        {
            var shellWindows = new SHDocVw.ShellWindows();

            foreach (SHDocVw.InternetExplorer window in shellWindows)
            {
                // Only windows hosted by explorer.exe are closed; other shell windows in the
                // collection are skipped.
                string filename = Path.GetFileNameWithoutExtension(window.FullName).ToLower();
                // LocationURL is a file URL with forward slashes and escaped characters, so it is
                // unescaped and the path's backslashes are turned into "/" before matching.
                string locationName = Uri.UnescapeDataString(window.LocationURL);
                // Contains is a substring match and is case-sensitive, so any window whose
                // location contains the path, including subfolders, is closed.
                if (filename.Equals("explorer") &&
                    locationName.Contains(path.Replace("\\", @"/")))
                {
                    window.Quit();
                }
            }
        }
    }
}
