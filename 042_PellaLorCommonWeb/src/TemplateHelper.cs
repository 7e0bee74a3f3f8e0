/*
 * Reads HTML template files under App\Templates in the installation path, either directly by name
 * or from a subfolder chosen by template type. It also maps an LCID to a lowercase two-letter
 * region code. Six template types each map to one folder, and any other type throws
 * ArgumentException before a file is opened.
 */
using System;
using System.Globalization;
using System.IO;

namespace PellaLor.Common.Web
{
	public static class TemplateHelper
	{
		/// <summary>
		/// Reads App\Templates\&lt;templateName&gt;.html under the installation path: a template
		/// of no kind of its own, such as the "masterpage" that the page manager puts every page into.
		/// </summary>
		public static string LoadTemplate(string templateName)
		{
			// A missing file surfaces as the exception that File.ReadAllText throws; nothing is
			// caught here.
			return File.ReadAllText(Path.Combine(Configuration.InstallationPath, @"App\Templates\" + templateName + ".html"));
		}

		public static string LoadTemplate(string templateName, TemplateTypeEnum type)
		{
			string path;
			switch (type)
			{
				case TemplateTypeEnum.Page:
				{
					path = "Pages";
					break;
				}
				case TemplateTypeEnum.Dialog:
				{
					path = "Dialogs";
					break;
				}
				case TemplateTypeEnum.MailFilterDialog:
				{
					path = "MailFilters";
					break;
				}
				case TemplateTypeEnum.PolicyActionDialog:
				{
					path = "PolicyActions";
					break;
				}
				case TemplateTypeEnum.PluginServiceDialog:
				{
					path = "PluginServices";
					break;
				}
				case TemplateTypeEnum.Control:
				{
					path = "Controls";
					break;
				}
				default:
				{
					throw new ArgumentException("Unknown TemplateType");
				}
			}
			// Closing the reader in finally also closes the FileStream it wraps, so the file
			// handle is released even when reading throws.
			StreamReader streamReader = null;
			try
			{
				streamReader = new StreamReader(
						File.OpenRead(Path.Combine(
						Configuration.InstallationPath,
						@"App\Templates\" + path + @"\" + templateName + ".html")));

				return streamReader.ReadToEnd();
			}
			finally
			{
				if (streamReader != null)
				{
					streamReader.Close();
					streamReader = null;
				}
			}
		}

		public static string GetFlagResource(int lcid)
		{
			// Applies the same mapping as FlagResourceHelper.GetFlagCssResource but returns the
			// bare region code without the CSS class prefix.
			switch (lcid)
			{
				case 2129:
				{
					return "bt";
				}

				case 2128:
				{
					return "mn";
				}
			}

			// Unknown or neutral LCIDs make RegionInfo throw; the exception is swallowed and null
			// is returned.
			try
			{
				RegionInfo regionInfo = new RegionInfo(lcid);
				return regionInfo.TwoLetterISORegionName.ToLowerInvariant();
			}
			catch (Exception)
			{
			}
			return null;
		}
	}
}
