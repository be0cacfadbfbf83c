/*
 * Unpacks zip archives and APKs into a fresh working directory and repacks a directory into an
 * uncompressed archive, using DotNetZip. Each method catches any exception, logs it and returns
 * false instead of throwing. The two unzip methods follow the same steps. They clear any existing
 * working directory, show a message box asking whether to retry when deletion fails, recreate the
 * directory and then extract.
 */
using System;
using System.IO;
using System.Windows;
using LogFramework;

namespace ToolWrapper {
	public static class ZipTool {

		public static bool Unzip(string zipPath, string workingDir) {
			try {
				var zipName = Path.GetFileName(zipPath);
				Logger.LogDebug($"Unzipping '{zipName}' to '{workingDir}'");

				if (Directory.Exists(workingDir)) {
					Logger.LogDebug($"Deleting old Directory: {workingDir}");
					bool deleteEventSuccessful;
					do {
						try {
							Directory.Delete(workingDir, true);
							deleteEventSuccessful = true;
						} catch (Exception) {
							Logger.LogWarning("Can't delete old working dir...");
							var decision = MessageBox.Show("Can't delete old working directory.\r\n" +
														   "Please check if you have any running program using this path:\r\n" +
														   $"{workingDir}\r\n\r\nRetry?", "Error",
								MessageBoxButton.OKCancel, MessageBoxImage.Error);
							// OK repeats the delete. Cancel ends the loop, and extraction goes
							// ahead into whatever is left of the old directory.
							deleteEventSuccessful = decision == MessageBoxResult.Cancel;
						}
					} while (!deleteEventSuccessful);
				}

				Directory.CreateDirectory(workingDir);
				using (var archive = new Ionic.Zip.ZipFile(zipPath)) {
					// With Throw, any file already present, such as one left behind by a cancelled
					// delete, raises an exception, which the outer catch turns into false.
					archive.ExtractAll(workingDir, Ionic.Zip.ExtractExistingFileAction.Throw);
				}
			} catch (Exception ex) {
				Logger.LogError($"Error while unzipping {zipPath}: {ex.Message}");
				return false;
			}

			return true;
		}

		public static bool UnzipAPK(string apkPath, string workingDir) {
			try {
				// Unlike Unzip, the logged name drops the extension, so 'app.apk' is logged as
				// 'app'.
				var zipName = Path.GetFileNameWithoutExtension(apkPath);
				Logger.LogDebug($"Unzipping '{zipName}' to '{workingDir}'");

				if (Directory.Exists(workingDir)) {
					Logger.LogDebug($"Deleting old Directory: {workingDir}");
					bool deleteEventSuccessful;
					do {
						try {
							Directory.Delete(workingDir, true);
							deleteEventSuccessful = true;
						} catch (Exception) {
							Logger.LogWarning("Can't delete old working dir...");
							var decision = MessageBox.Show("Can't delete old working directory.\r\n" +
														   "Please check if you have any running program using this path:\r\n" +
														   $"{workingDir}\r\n\r\nRetry?", "Error",
								MessageBoxButton.OKCancel, MessageBoxImage.Error);
							deleteEventSuccessful = decision == MessageBoxResult.Cancel;
						}
					} while (!deleteEventSuccessful);
				}

				Directory.CreateDirectory(workingDir);
				using (var archive = new Ionic.Zip.ZipFile(apkPath)) {
					archive.ExtractAll(workingDir, Ionic.Zip.ExtractExistingFileAction.Throw);
				}
				return true;
			} catch (Exception ex) {
				Logger.LogError($"Error while unzipping apk: {ex.Message}");
				return false;
			}
		}

		public static bool RezipAPK(string workingDir, string apkTargetPath) {
			try {
				Logger.LogDebug("Rezipping apk...");
				// CompressionLevel.None stores every entry without compression.
				using (var compressor = new Ionic.Zip.ZipFile {
					CompressionLevel = Ionic.Zlib.CompressionLevel.None
				}) {
					// Adds the whole tree under workingDir to the archive before it is saved to
					// apkTargetPath.
					compressor.AddDirectory(workingDir);
					compressor.Save(apkTargetPath);
				}
				return true;
			} catch (Exception ex) {
				Logger.LogError($"Error while zipping apk: {ex.Message}");
			}
			// Reached only after the catch above has logged an error.
			return false;
		}
	}
}
