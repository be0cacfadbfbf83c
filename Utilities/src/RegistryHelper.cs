/*
 * Adds or removes an Explorer context-menu verb for a file extension under HKEY_CLASSES_ROOT. If
 * the extension key's default value names another key, that key is used instead, and the verb is
 * written to its shell subkey. The verb holds the display name, an Icon value and a command subkey
 * with the command line. Any existing entry with the same name is deleted first, so registering
 * replaces it, and unregistering runs the same path with deleteOnly. Returns false when a key
 * cannot be opened or created.
 */
using Microsoft.Win32;
using LogFramework;

namespace Utilities
{
    public static class RegistryHelper
    {
        /// <summary>
        /// Also returns true when the extension has no key at all.
        /// </summary>
        public static bool UnregisterContextMenuEntry(string entryName, string extension)
        {
            return RegisterContextMenuEntry(entryName, extension, null, null, null, true);
        }

        public static bool RegisterContextMenuEntry(string entryName, string extension, string entryVisibleName,
            string cmdPath, string iconPath, bool deleteOnly = false)
        {
            Logger.LogDebug("Registering context menu, " +
                $"extension: {extension}, visible name: {entryVisibleName}, command: {cmdPath}, entry name: {entryName}, delete entry: {deleteOnly}");
            var workingKey = Registry.ClassesRoot.OpenSubKey(extension, true);
            if (workingKey != null)
            {
                Logger.LogDebug("Existing extension key found");
                // The unnamed default value of an extension key names the class key that holds its
                // verbs.
                var redirect = workingKey.GetValue(null);
                if (redirect != null && !string.IsNullOrEmpty(redirect.ToString()))
                {
                    Logger.LogDebug("Existing key redirect found: " + redirect);
                    workingKey.Close();
                    // Can return null if the named key is missing; that is caught by the null
                    // check below.
                    workingKey = Registry.ClassesRoot.OpenSubKey(redirect.ToString(), true);
                }
            }
            else
            {
                // Nothing to remove when the extension has no key.
                if (deleteOnly) return true;
                Logger.LogDebug("No existing extension keys found, creating new one");
                //No existing keys
                workingKey = Registry.ClassesRoot.CreateSubKey(extension);
            }
            if (workingKey == null)
            {
                Logger.LogError("Error while registering context menu, workingKey == null");
                return false;
            }
            // CreateSubKey opens the shell key if it exists, or creates it.
            var shellKey = workingKey.CreateSubKey("shell");
            if (shellKey == null)
            {
                Logger.LogError("Error while registering context menu, shellKey == null");
                return false;
            }
            var oldEntryKey = shellKey.OpenSubKey(entryName);
            if (oldEntryKey != null)
            {
                oldEntryKey.Close();
                // Removes the old entry with all its subkeys, so no stale command or icon is left
                // behind.
                shellKey.DeleteSubKeyTree(entryName);
            }
            if (deleteOnly)
            {
                shellKey.Close();
                workingKey.Close();
                return true;
            }
            var nameKey = shellKey.CreateSubKey(entryName);
            if (nameKey == null)
            {
                Logger.LogError("Error while registering context menu, nameKey == null");
                return false;
            }
            // The default value is the text shown in the menu.
            nameKey.SetValue(null, entryVisibleName);
            nameKey.SetValue("Icon", iconPath);
            var commandKey = nameKey.CreateSubKey("command");
            if (commandKey == null)
            {
                Logger.LogError("Error while registering context menu, commandKey == null");
                return false;
            }
            commandKey.SetValue(null, cmdPath);
            commandKey.Close();
            nameKey.Close();
            shellKey.Close();
            workingKey.Close();
            return true;
        }
    }
}
