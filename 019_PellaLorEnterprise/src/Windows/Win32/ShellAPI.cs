using System;
using System.Runtime.InteropServices;

namespace PellaLor.Enterprise.Windows.Win32
{
	/// <summary>The Windows shell's file information (shell32's SHGetFileInfo), with which the drive box gets each drive's name and icon.</summary>
	public sealed class ShellAPI
	{
		[Flags]
		public enum SHGFI : uint
		{
			SHGFI_ICON = 0x000000100,
			SHGFI_DISPLAYNAME = 0x000000200,
			SHGFI_SYSICONINDEX = 0x000004000,
			SHGFI_SMALLICON = 0x000000001,
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		public struct SHFILEINFO
		{
			public IntPtr hIcon;
			public int iIcon;
			public uint dwAttributes;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			public string szDisplayName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
			public string szTypeName;
		}

		private ShellAPI()
		{
		}

		[DllImport("shell32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, SHGFI uFlags);
	}
}
