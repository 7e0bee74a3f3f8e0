using System.Diagnostics;
using Microsoft.Win32;

namespace PellaLor.Enterprise.Tools
{
	/// <summary>Opens the registry editor at a key (the editor opens at the key it last showed, which it keeps in the registry).</summary>
	internal static class RegEditLocator
	{
		public static void Locate(string keyPath)
		{
			string path = keyPath.Replace("HKLM\\", "HKEY_LOCAL_MACHINE\\").Replace("HKCU\\", "HKEY_CURRENT_USER\\");
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Applets\Regedit"))
			{
				key.SetValue("LastKey", "Computer\\" + path);
			}
			System.Diagnostics.Process.Start("regedit.exe", "/m").Dispose();
		}
	}
}
