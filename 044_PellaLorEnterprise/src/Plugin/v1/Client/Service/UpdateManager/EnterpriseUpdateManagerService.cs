/*
 * Schedules automatic product updates and launches the update script outside the service process.
 * CalculateUpdateTime collects the auto-initiated, included settings, sorts their daily update
 * times into _updateTimeList and returns the first. UpdateCallback later reads that list to pick
 * the settings due at that time, so it depends on CalculateUpdateTime having run first.
 * RunUpdateScript lets the base class act, then extracts an out-of-process executable, saves the
 * script as a command file and starts that executable with the script path, the installed services
 * to restart and a log path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.Platform;
using PellaLor.Common.Platform.Service;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Threading;
using PellaLor.Common.Update;
using PellaLor.Common.Web.Controls;
using PellaLor.Enterprise.Plugin.v1.Client.Service.UpdateManager.Resources.Text;

namespace PellaLor.Enterprise.Plugin.v1.Client.Service.UpdateManager
{
	/// <summary>
	/// Service that controls update process in Enterprise environment.
	/// </summary>
	public sealed class EnterpriseUpdateManagerService : UpdateManagerService
	{
		#region Fields (2)

		private const uint MISSED_UPDATECOUNT_THRESHOLD = 60;

		/// <summary>
		/// Module GUID and update time pairs in schedule order; the list is replaced on each
		/// CalculateUpdateTime and read by UpdateCallback. It starts empty, so a callback before
		/// any calculation returns no settings.
		/// </summary>
		private List<Pair<Guid, DateTime>> _updateTimeList = new List<Pair<Guid, DateTime>>();

		#endregion Fields

		#region Constructors (1)

		/// <summary>
		/// Constructor, initializes a new instance of the <see cref="EnterpriseUpdateManagerService"/> class
		/// </summary>
		public EnterpriseUpdateManagerService()
			: base()
		{
			;
		}
		#endregion Constructors

		#region Properties (1)

		/// <summary>
		/// Gets Guid to use for updating Enterprise module.
		/// </summary>
		public override Guid UpdateModuleGUID
		{
			get { return Guid.Empty; }
		}
		#endregion Properties

		#region Methods (3)

		// Protected Methods (3) 

		/// <summary>
		/// Determines update time.
		/// </summary>
		/// <param name="settings">Update settings.</param>
		/// <returns>
		/// Returns update time.
		/// </returns>
		protected override DateTime CalculateUpdateTime(UpdateSettings settings)
		{
			Dictionary<Guid, bool[,]> updateTimeMap;
			DateTime nextUpdateTime;

			using (ReaderWriterLockManager readLock = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.Lock))
			{
				updateTimeMap = new Dictionary<Guid, bool[,]>();

				foreach (ProductUpdateSetting productUpdateSetting in settings)
				{
					// Only settings that are both included and set to automatic initiation are
					// scheduled. Dictionary.Add throws ArgumentException if two such settings
					// share a ModuleGUID.
					if (productUpdateSetting.IncludeUpdateSettings
						&& productUpdateSetting.InitiationType == ProductUpdateInitiationTypeEnum.Auto)
					{
						updateTimeMap.Add(productUpdateSetting.ModuleGUID, productUpdateSetting.UpdateTime);
					}
				}

				// Populate _updateTimeList.
				_updateTimeList = TimeSelectionControl.SortTimeSelections<Guid>(updateTimeMap
					, TimeSelectionControl.ViewTypeEnum.Daily);

				// With nothing scheduled, the next update time is DateTime.MaxValue; otherwise it
				// is the time of the first sorted entry.
				nextUpdateTime = _updateTimeList.Count == 0 ? DateTime.MaxValue : _updateTimeList[0].Second;
			}

			return nextUpdateTime;
		}

		/// <summary>
		/// Gets list for product with the same updatetime.
		/// </summary>
		/// <returns>Returns list of the returned productupdates.</returns>
		protected override List<ProductUpdateSetting> UpdateCallback()
		{
			List<ProductUpdateSetting> globalList = new List<ProductUpdateSetting>();

			if (_updateTimeList.Count != 0)
			{
				UpdateSettings settings = this.GetSettings() as UpdateSettings;
				DateTime updateTime = _updateTimeList[0].Second;

				// Collects the leading run of entries that share the first time, and stops at the
				// first entry whose time differs or whose setting is gone or no longer automatic.
				// Example: A 02:00, B 02:00, C 03:00 returns A and B; if B has been switched to
				// manual, only A is returned.
				foreach (Pair<Guid, DateTime> pair in _updateTimeList)
				{
					if (pair.Second != updateTime)
					{
						break;
					}

					ProductUpdateSetting productUpdateSetting = settings.GetUpdateSetting(pair.First);

					if (productUpdateSetting == null
						|| productUpdateSetting.InitiationType != ProductUpdateInitiationTypeEnum.Auto)
					{
						break;
					}

					globalList.Add(productUpdateSetting);
				}
			}

			return globalList;
		}

		/// <summary>
		/// Run the resulting update script.
		/// </summary>
		/// <param name="updateScript">Text of the script.</param>
		/// <param name="servicesToRestart">Services that should be restarted.</param>
		protected override void RunUpdateScript(StringBuilder updateScript, string[] servicesToRestart)
		{
			base.RunUpdateScript(updateScript, servicesToRestart);

			String oopExecutablePath;
			// The executable is extracted to the platform temporary directory, and the script is
			// written to the same directory as ASCII.
			bool resourceExtracted = PellaLor.Enterprise.Resources.ResourceInfo.Extract_OutOfProcessEngine(
				EnvironmentEx.GetPlatformTemporaryDirectory(), out oopExecutablePath);

			if (resourceExtracted)
			{
				String initialUpdateScriptPath = Path.Combine(EnvironmentEx.GetPlatformTemporaryDirectory(), "updateScript.cmd");
				bool scriptSaved = FileHelper.FileSave(initialUpdateScriptPath, updateScript.ToString(), false, System.Text.Encoding.ASCII);

				if (scriptSaved)
				{
					StringBuilder serviceList = new StringBuilder(128);

					// Requested services that are not installed are dropped; if none remain, no
					// /servicesToRestart switch is passed.
					if (servicesToRestart != null && servicesToRestart.Length != 0)
					{
						// Make sure that the service exists.
						List<string> installedServices = new List<string>(servicesToRestart.Length);

						for (int i = 0; i != servicesToRestart.Length; ++i)
						{
							if (ServiceHelper.IsServiceInstalled(servicesToRestart[i]))
							{
								installedServices.Add(servicesToRestart[i]);
							}
						}

						servicesToRestart = installedServices.ToArray();

						if (servicesToRestart.Length != 0)
						{
							// Builds a switch such as ' /servicesToRestart:"X"+"Y" ', with each
							// name quoted and joined by '+'. It ends in a space so the /log switch
							// that follows stays separate.
							serviceList.Append(" /servicesToRestart:");

							for (int i = 0; i != servicesToRestart.Length; ++i)
							{
								if (i != 0)
								{
									serviceList.Append("+");
								}

								serviceList.Append("\"");
								serviceList.Append(servicesToRestart[i]);
								serviceList.Append("\"");
							}

							serviceList.Append(" ");
						}
					}

					using (System.Diagnostics.Process process = new System.Diagnostics.Process())
					{
						System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
						startInfo.FileName = oopExecutablePath;
						startInfo.Arguments = "RunUpdate \"" + initialUpdateScriptPath + "\" " + serviceList.ToString()
							+ "/log:\""
							+ System.IO.Path.Combine(PellaLor.Common.Configuration.LogPath, "OOP") + "\"";
						startInfo.CreateNoWindow = true;
						startInfo.UseShellExecute = true;
						startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
						startInfo.LoadUserProfile = false;

						process.EnableRaisingEvents = false;
						process.StartInfo = startInfo;

						// The engine is started hidden and not waited for, so this method returns
						// without knowing whether the update succeeded.
						process.Start();

						startInfo = null;
					}
				}
				else
				{
					// A failed save or extraction is only logged: to the activity log as a
					// Shutdown error and to the exception log, each when enabled. Nothing is
					// thrown and no process is started.
					if (ActivityLog.Enabled)
					{
						ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Error,
							"EnterpriseUpdateManagerService :: RunUpdateScript :: Could not save update script");
					}

					if (ExceptionLog.Enabled)
					{
						ExceptionLog.Publish("EnterpriseUpdateManagerService :: RunUpdateScript :: Could not save update script");
					}
				}
			}
			else
			{
				if (ActivityLog.Enabled)
				{
					ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Error,
						"EnterpriseUpdateManagerService :: RunUpdateScript :: Could not extract OOPE resource");
				}

				if (ExceptionLog.Enabled)
				{
					ExceptionLog.Publish("EnterpriseUpdateManagerService :: RunUpdateScript :: Could not extract OOPE resource");
				}
			}
		}
		#endregion Methods
	}
}
