/*
 * Declares kernel32 file functions for P/Invoke, all Unicode where they take strings, plus a
 * CreateFile wrapper that turns .NET file enums into Win32 arguments. SetLastError is true on
 * every import, so after a failed call the Win32 error code can be read with
 * Marshal.GetLastWin32Error. WIN32_FIND_DATA mirrors the native structure filled by FindFirstFile
 * and FindNextFile.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace PRILALIO.SDK.Internal.Util
{
	/// <summary>
	/// kernel32 calls used by DiskIODefaultWindows for paths of 260 characters or more (given
	/// with the "\\?\" prefix). Windows only; never called on other systems.
	/// </summary>
	internal static class NativeMethods
	{
		private const uint GENERIC_READ = 0x80000000;
		private const uint GENERIC_WRITE = 0x40000000;

		/// <summary>
		/// Sequential Unicode layout and inline buffers of 260 and 14 characters match the native
		/// structure, so the marshaller can fill it in place.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		internal struct WIN32_FIND_DATA
		{
			public FileAttributes dwFileAttributes;
			public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
			public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
			public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
			public uint nFileSizeHigh;
			public uint nFileSizeLow;
			public uint dwReserved0;
			public uint dwReserved1;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			public string cFileName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
			public string cAlternateFileName;
		}

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		internal static extern int GetFileAttributesW(string lpFileName);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool DeleteFileW(string lpFileName);

		[DllImport("kernel32.dll", EntryPoint = "RemoveDirectoryW", CharSet = CharSet.Unicode, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool RemoveDirectory(string lpPathName);

		[DllImport("kernel32.dll", EntryPoint = "CreateDirectoryW", CharSet = CharSet.Unicode, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool CreateDirectory(string lpPathName, IntPtr lpSecurityAttributes);

		/// <summary>
		/// The handle is a raw IntPtr, so the caller must compare it with INVALID_HANDLE_VALUE (-1)
		/// and close it with FindClose.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "FindFirstFileW", CharSet = CharSet.Unicode, SetLastError = true)]
		internal static extern IntPtr FindFirstFile(string lpFileName, out WIN32_FIND_DATA lpFindFileData);

		[DllImport("kernel32.dll", EntryPoint = "FindNextFileW", CharSet = CharSet.Unicode, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool FindNextFile(IntPtr hFindFile, out WIN32_FIND_DATA lpFindFileData);

		[DllImport("kernel32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool FindClose(IntPtr hFindFile);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool MoveFileW(string lpExistingFileName, string lpNewFileName);

		/// <summary>
		/// Declared private so that all callers go through CreateFile. The returned SafeFileHandle
		/// closes itself on dispose, and a failed call shows up as IsInvalid.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "CreateFileW", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern SafeFileHandle CreateFileW(string lpFileName, uint dwDesiredAccess, uint dwShareMode,
			IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

		/// <summary>
		/// FileMode and FileShare values equal the Win32 creation dispositions and share flags;
		/// FileAccess is turned into the GENERIC_READ/GENERIC_WRITE rights.
		/// </summary>
		internal static SafeFileHandle CreateFile(string fileName, FileAccess fileAccess, FileShare fileShare,
			IntPtr securityAttributes, FileMode fileMode, int flagsAndAttributes, IntPtr templateFile)
		{
			// The access rights are built bit by bit. For example, FileAccess.ReadWrite sets both
			// bits, giving 0xC0000000.
			uint access = 0;
			if ((fileAccess & FileAccess.Read) != 0)
			{
				access |= GENERIC_READ;
			}

			if ((fileAccess & FileAccess.Write) != 0)
			{
				access |= GENERIC_WRITE;
			}

			// The enum values are cast straight through. For example, FileMode.Create (2) becomes
			// CREATE_ALWAYS, Open (3) becomes OPEN_EXISTING, OpenOrCreate (4) becomes OPEN_ALWAYS,
			// and FileShare.Read (1) becomes FILE_SHARE_READ.
			return CreateFileW(fileName, access, (uint)fileShare, securityAttributes, (uint)fileMode,
				(uint)flagsAndAttributes, templateFile);
		}
	}
}
