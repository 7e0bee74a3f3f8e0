using System;
using System.IO;
using System.Text;
using Microsoft.Win32;

namespace PellaLor.Enterprise.Tools
{
	/// <summary>
	/// Registry branches to and from registration files (the text form of the registry editor, version 5): the diagnostics
	/// export the product's branch into their archive and import the settings that turn full logging on.
	/// </summary>
	internal sealed class RegistryHelper
	{
		private RegistryHelper()
		{
		}

		/// <summary>Writes the key under the root and all its sub keys into a registration file.</summary>
		public static void ExportKey(RegistryKey root, string keyPath, string fileName)
		{
			StringBuilder text = new StringBuilder("Windows Registry Editor Version 5.00\r\n");
			using (RegistryKey key = root.OpenSubKey(keyPath))
			{
				if (key != null)
				{
					Export(key, root.Name + "\\" + keyPath, text);
				}
			}
			File.WriteAllText(fileName, text.ToString(), Encoding.Unicode);
		}

		private static void Export(RegistryKey key, string path, StringBuilder text)
		{
			text.Append("\r\n[").Append(path).Append("]\r\n");
			foreach (string name in key.GetValueNames())
			{
				object value = key.GetValue(name);
				text.Append(name.Length == 0 ? "@" : "\"" + Escape(name) + "\"").Append('=');
				if (value is int)
				{
					text.Append("dword:").Append(((int)value).ToString("x8"));
				}
				else if (value is byte[])
				{
					text.Append("hex:").Append(BitConverter.ToString((byte[])value).Replace('-', ',').ToLowerInvariant());
				}
				else
				{
					text.Append('"').Append(Escape(Convert.ToString(value))).Append('"');
				}
				text.Append("\r\n");
			}
			foreach (string name in key.GetSubKeyNames())
			{
				using (RegistryKey subKey = key.OpenSubKey(name))
				{
					Export(subKey, path + "\\" + name, text);
				}
			}
		}

		/// <summary>Writes the keys and values of a registration file into the registry.</summary>
		public static void ImportKey(string fileName)
		{
			RegistryKey key = null;
			try
			{
				foreach (string rawLine in File.ReadAllLines(fileName))
				{
					string line = rawLine.Trim();
					if (line.StartsWith("[") && line.EndsWith("]"))
					{
						if (key != null)
						{
							key.Close();
						}
						string path = line.Substring(1, line.Length - 2);
						int separator = path.IndexOf('\\');
						key = Root(path.Substring(0, separator)).CreateSubKey(path.Substring(separator + 1));
					}
					else if (key != null && line.Contains("="))
					{
						int equals = line.IndexOf("=", line.StartsWith("\"") ? line.IndexOf('"', 1) : 0);
						string name = line.Substring(0, equals);
						name = name == "@" ? "" : Unescape(name.Trim('"'));
						string value = line.Substring(equals + 1);
						if (value.StartsWith("dword:"))
						{
							key.SetValue(name, Convert.ToInt32(value.Substring(6), 16), RegistryValueKind.DWord);
						}
						else if (value.StartsWith("\""))
						{
							key.SetValue(name, Unescape(value.Substring(1, value.Length - 2)));
						}
					}
				}
			}
			finally
			{
				if (key != null)
				{
					key.Close();
				}
			}
		}

		private static RegistryKey Root(string name)
		{
			switch (name.ToUpperInvariant())
			{
				case "HKEY_CURRENT_USER": return Registry.CurrentUser;
				case "HKEY_USERS": return Registry.Users;
				case "HKEY_CLASSES_ROOT": return Registry.ClassesRoot;
				default: return Registry.LocalMachine;
			}
		}

		private static string Escape(string text)
		{
			return text.Replace("\\", "\\\\").Replace("\"", "\\\"");
		}

		private static string Unescape(string text)
		{
			return text.Replace("\\\"", "\"").Replace("\\\\", "\\");
		}
	}
}
