/*
 * Declares the P/Invoke entry points for two native libraries. The image library's functions use
 * the stdcall convention and pass data through native buffers returned as IntPtr. The boot image
 * library's functions use cdecl and take file and folder paths. The class holds no state of its
 * own, and every member is an extern declaration.
 */
using System;
using System.Runtime.InteropServices;


namespace ToolWrapper
{
	/// <summary>
	/// Provides P/Invokes for the native M10 image library and the boot image library.
	/// </summary>
	internal static class NativeImports
	{
		/// <summary>
		/// Both DLL paths are relative, and each library is loaded at the first call to one of its
		/// members, not when the class loads.
		/// </summary>
		const string M10DllPath = @"External\M10\m10id.dll";
		const string BootDllPath = @"External\BootTools\libbootimg.dll";

		/// <summary>
		/// The returned pointer is not a managed array, so callers exchange data through it with
		/// Marshal copies or unsafe code.
		/// </summary>
		[DllImport(M10DllPath, EntryPoint = "GetInputArray", CallingConvention=CallingConvention.StdCall)]
		internal static extern IntPtr M10_GetInputArray(Int32 dataSize);

		[DllImport(M10DllPath, EntryPoint = "DecodeImage", CallingConvention=CallingConvention.StdCall)]
		internal static extern Int32 M10_DecodeImage(Int32 width, Int32 height,
			Int32 payload, Int32 type);

		[DllImport(M10DllPath, EntryPoint = "WasZipped", CallingConvention=CallingConvention.StdCall)]
		internal static extern Int32 M10_WasZipped();

		/// <summary>
		/// With no MarshalAs attribute, shouldZip is passed as a four-byte Win32 BOOL rather than a
		/// one-byte value.
		/// </summary>
		[DllImport(M10DllPath, EntryPoint = "EncodeImage", CallingConvention=CallingConvention.StdCall)]
		internal static extern Int32 M10_EncodeImage(Int32 type, bool shouldZip);

		[DllImport(M10DllPath, EntryPoint = "GetOutputArray", CallingConvention=CallingConvention.StdCall)]
		internal static extern IntPtr M10_GetOutputArray();

		[DllImport(M10DllPath, EntryPoint = "FinalizeData", CallingConvention=CallingConvention.StdCall)]
		internal static extern void M10_FinalizeData();

		[DllImport(M10DllPath, EntryPoint = "CanHandle", CallingConvention = CallingConvention.StdCall)]
		internal static extern Int32 M10_CanHandle(Int32 type);

		[DllImport(BootDllPath, EntryPoint = "BI_Init", CallingConvention = CallingConvention.Cdecl)]
		internal static extern void BI_Init(UInt32 loglevel);

		/// <summary>
		/// No CharSet is set, so both path strings are marshalled as ANSI, and characters outside
		/// the system code page may not reach the library unchanged.
		/// </summary>
		[DllImport(BootDllPath, EntryPoint = "BI_Unpack", CallingConvention = CallingConvention.Cdecl)]
		internal static extern Int32 BI_Unpack(string bootImgPath, string outputFolder);

		[DllImport(BootDllPath, EntryPoint = "BI_Pack", CallingConvention = CallingConvention.Cdecl)]
		internal static extern Int32 BI_Pack(string extractedBootFolder, string outputImgPath);

	}

}
