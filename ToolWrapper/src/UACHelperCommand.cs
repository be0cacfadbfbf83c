using Microsoft.Win32;

namespace ToolWrapper
{
	/// <summary>
	/// Represents the command issued to the UAC Helper program
	/// </summary>
	public enum UACHelperCommand
	{
		/// <summary>
		/// The UAC Helper should write the license to the registry.
		/// </summary>
		RegisterLicense,

		/// <summary>
		/// The UAC Helper should register a new context menu entry.
		/// </summary>
		RegisterContextMenuEntry,

		/// <summary>
		/// The UAC Helper should unregister an existing context menu entry.
		/// </summary>
		UnregisterContextMenuEntry
	}

}
