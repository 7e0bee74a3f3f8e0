using System;
using System.Runtime.InteropServices;

namespace PellaLor.Enterprise.Windows.Win32
{
	/// <summary>The calls of Windows' user32 that the controls make (releasing the icons the shell hands out).</summary>
	public sealed class User32API
	{
		private User32API()
		{
		}

		[DllImport("user32.dll")]
		public static extern bool DestroyIcon(IntPtr hIcon);
	}
}
