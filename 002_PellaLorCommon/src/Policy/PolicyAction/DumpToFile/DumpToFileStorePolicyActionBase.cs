/*
 * Base for the actions that save each processed mail as an .eml file in a configured directory.
 * LoadSettingsCallback takes the settings' path only if that directory exists, and Enabled then
 * reflects whether a path is held. ApplyActionCallback writes the mail to a new, uniquely named
 * file in that directory and wraps any failure in a PolicyActionException.
 */
using System;
using System.IO;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Common.Policy.PolicyAction.DumpToFile
{
	public abstract class DumpToFileStorePolicyActionBase : PolicyAction
	{
		/// <summary>
		/// Null until a load accepts a path; a later load with an unusable path keeps the previous
		/// one.
		/// </summary>
		private string _dumpPath;
		/// <summary>
		/// Starts true, so Enabled reports true before any settings load.
		/// </summary>
		private bool _enabled = true;

		private static readonly Guid POLICY_PLUGIN_GROUP_GUID = new Guid("{180F30E0-D8F1-42FF-B765-703120C6E1C3}");

		protected DumpToFileStorePolicyActionBase(DumpToFileStorePolicyActionInformationProvider informationProvider)
			: base(informationProvider)
		{
		}

		#region Overrides

		#region Internal

		public override Guid PolicyPluginGroupGuid
		{
			get
			{
				return POLICY_PLUGIN_GROUP_GUID;
			}
		}

		protected override void LoadSettingsCallback(IPolicyActionSettings settings)
		{
			LoadSettingsCallback(settings as DumpToFileStorePolicyActionSettings);
		}

		/// <summary>
		/// A null result from the as cast, an empty path or a missing directory leaves _dumpPath
		/// unchanged, so an earlier valid path stays in use and the action stays enabled.
		/// </summary>
		private void LoadSettingsCallback(DumpToFileStorePolicyActionSettings settings)
		{
			if (settings != null
				&& !string.IsNullOrEmpty(settings.DumpPath)
				&& Directory.Exists(settings.DumpPath)
				)
			{
				_dumpPath = settings.DumpPath;
			}

			_enabled = !string.IsNullOrEmpty(_dumpPath);
		}

		#endregion

		#region Public

		public override Guid UpdateModuleGUID
		{
			get
			{
				return PolicyActionCommonConfiguration.UPDATE_MODULE_GUID;
			}
		}

		public override bool PluginAllowed
		{
			get
			{
				return true;
			}
		}

		public override int ActionOrder
		{
			get
			{
				return DumpToFileStorePolicyActionInformationProvider.DEFAULT_ACTION_ORDER;
			}
		}

		public override bool Enabled
		{
			get
			{
				return _enabled;
			}
		}

		protected override PolicyActionApplyActionResult ApplyActionCallback(IPluginUser user, IMailTransaction transaction)
		{
			// The directory is checked again at apply time. Directory.Exists returns false for a
			// null path, so calling this before any path is loaded throws the invalid-path
			// exception.
			if (Directory.Exists(_dumpPath))
			{
				// Each mail is named by a new GUID in hyphenated D format plus .eml. CreateNew
				// throws rather than overwrite an existing file.
				string fileName = Path.Combine(_dumpPath, Guid.NewGuid().ToString("D") + ".eml");
				FileStream fs = null;

				try
				{
					fs = new FileStream(fileName, FileMode.CreateNew, FileAccess.Write, FileShare.None, 4096);
					transaction.Mail.WriteToStream(fs);
					fs.Flush();
				}
				catch (Exception ex)
				{
					throw new PolicyActionException(ModuleGUID, "DumpToFileStorePolicyAction :: ApplyActionCallback() failed", ex);
				}
				finally
				{
					if (fs != null)
					{
						fs.Close();
						fs.Dispose();
						fs = null;
					}
				}
			}
			else
			{
				throw new PolicyActionException(ModuleGUID, "Invalid path :: path=" + _dumpPath);
			}

			return PolicyActionApplyActionResult.DEFAULT_VALUE_ACTION_APPLIED;
		}

		public override bool PluginAdmin
		{
			get
			{
				return true;
			}
		}

		public override string GetModuleDescription(int languageID)
		{
			return DumpToFileStoreTextResource.GetText(languageID,
				DumpToFileStoreTextResource.TextIDModuleDescription);
		}

		public override string GetModuleFullName(int languageID)
		{
			return DumpToFileStoreTextResource.GetText(languageID,
				DumpToFileStoreTextResource.TextIDModuleFullName);
		}

		#endregion

		#endregion
	}
}
