using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using PellaLor.Enterprise.MailServer;

namespace PellaLor.Enterprise.SystemDiagnostics
{
	/// <summary>
	/// Whether the product's Outlook Web Access plug-in stands in Exchange's web client folder (Exchange 2000/2003: exchweb
	/// under the Exchange folder; 2007: ClientAccess\Owa), and a ZIP of that folder's file list for the diagnostics archive.
	/// </summary>
	internal sealed class OWAVerificator
	{
		private OWAVerificator()
		{
		}

		public static bool IsIntegrated(ExchangeServerVersion version, string exchangePath)
		{
			string folder = OwaFolder(version, exchangePath);
			return folder != null && Directory.GetFiles(folder, "PellaLor*", SearchOption.AllDirectories).Length != 0;
		}

		/// <summary>Writes the list of the web client folder's files into a ZIP; false when there is no such folder.</summary>
		public static bool RetrieveInformation(string zipFile, ExchangeServerVersion version, string exchangePath)
		{
			string folder = OwaFolder(version, exchangePath);
			if (folder == null)
			{
				return false;
			}
			using (ZipOutputStream zip = new ZipOutputStream(File.Create(zipFile)))
			using (StreamWriter list = new StreamWriter(zip))
			{
				zip.PutNextEntry(new ZipEntry("OWAFiles.txt"));
				foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
				{
					list.WriteLine(file + "\t" + new FileInfo(file).Length + "\t" + File.GetLastWriteTime(file).ToString("s"));
				}
			}
			return true;
		}

		private static string OwaFolder(ExchangeServerVersion version, string exchangePath)
		{
			if (string.IsNullOrEmpty(exchangePath))
			{
				return null;
			}
			string folder = Path.Combine(exchangePath, version == ExchangeServerVersion.Exchange2007 ? @"ClientAccess\Owa" : "exchweb");
			return Directory.Exists(folder) ? folder : null;
		}
	}
}
