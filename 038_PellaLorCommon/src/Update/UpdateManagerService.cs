using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Threading;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Threading;

namespace PellaLor.Common.Update
{
	/// <summary>
	/// Base of an edition's update manager, a plug-in service. It keeps the update settings of
	/// every updatable module (<see cref="ProductUpdateSetting"/> types found in the plug-in
	/// paths), asks the update server whether a module has an update, and installs the updates:
	/// on request, or at the time the edition calculates from the settings of the modules set to
	/// automatic updates. The editions say when updates run (<see cref="CalculateUpdateTime"/>,
	/// <see cref="UpdateCallback"/>) and how the update script is run
	/// (<see cref="RunUpdateScript"/>). The administration and the other services call it through
	/// the plug-in host with <see cref="MODULE_GUID"/>: GetSettings, SetSettings, CheckForUpdate,
	/// InitiateUpdate and GetUpdateManagerState.
	/// </summary>
	public abstract partial class UpdateManagerService : Plugin.v1.Client.Service.PluginService
	{
		#region constants
		private const string SW_MODULE_GUID = "{1AB7B890-2F96-42A7-A56A-8C8BBC7D5E34}";

		/// <summary>
		/// The module GUID of the update manager, under which the plug-in host finds it.
		/// </summary>
		public static readonly Guid MODULE_GUID = new Guid(SW_MODULE_GUID);
		#endregion

		#region members
		private readonly object _taskLock = new object();
		private readonly object _updateLock = new object();
		private TaskItem _updateTask;
		private volatile UpdateManagerStateEnum _state = UpdateManagerStateEnum.Idle;
		#endregion

		#region constructor
		protected UpdateManagerService()
			: base(new UpdateManagerServiceInformationProvider(SW_MODULE_GUID))
		{
		}
		#endregion

		#region properties
		public override Guid ModuleGUID
		{
			get { return MODULE_GUID; }
		}

		public override bool PluginAdmin
		{
			get { return false; }
		}
		#endregion

		#region plug-in methods
		/// <summary>
		/// Gets the update settings of all modules.
		/// </summary>
		[PluginMethodInvokeType(PluginInvokeTypeEnum.AnyClient)]
		public new UpdateSettings GetSettings()
		{
			return base.GetSettings() as UpdateSettings;
		}

		/// <summary>
		/// Loads new update settings; the next automatic update is scheduled from them.
		/// </summary>
		[PluginMethodInvokeType(PluginInvokeTypeEnum.AnyClient)]
		public void SetSettings(UpdateSettings settings)
		{
			base.SetSettings(settings);
		}

		/// <summary>
		/// Asks the update server whether the module has an update. A module that is unknown or
		/// whose updates are off is not checked.
		/// </summary>
		/// <param name="productUpdateGUID">The module GUID of the update setting.</param>
		/// <param name="languageID">The language of the description.</param>
		/// <returns>{ whether an update is available, its description }.</returns>
		[PluginMethodInvokeType(PluginInvokeTypeEnum.AnyClient)]
		public object[] CheckForUpdate(Guid productUpdateGUID, int languageID)
		{
			bool updateAvailable = false;
			string updateDescription = String.Empty;

			ProductUpdateSetting setting = GetSettings().GetUpdateSetting(productUpdateGUID);
			if (setting != null && setting.InitiationType != ProductUpdateInitiationTypeEnum.Off)
			{
				CreateProductUpdateEngine(setting).GetUpdateInformation(languageID, false, String.Empty
					, out updateAvailable, out updateDescription);
			}

			return new object[] { updateAvailable, updateDescription };
		}

		/// <summary>
		/// Installs the update of one module now, on a thread of its own when async is set. A
		/// module that is unknown or whose updates are off is not updated.
		/// </summary>
		[PluginMethodInvokeType(PluginInvokeTypeEnum.AnyClient)]
		public void InitiateUpdate(Guid productUpdateGUID, bool async)
		{
			ProductUpdateSetting setting = GetSettings().GetUpdateSetting(productUpdateGUID);
			if (setting == null || setting.InitiationType == ProductUpdateInitiationTypeEnum.Off)
			{
				return;
			}

			List<ProductUpdateSetting> settings = new List<ProductUpdateSetting>(1);
			settings.Add(setting);

			if (async)
			{
				new Thread(() => RunUpdate(settings, false)) { IsBackground = true }.Start();
			}
			else
			{
				RunUpdate(settings, false);
			}
		}

		/// <summary>
		/// Gets whether an update runs, or the last one failed.
		/// </summary>
		[PluginMethodInvokeType(PluginInvokeTypeEnum.AnyClient)]
		public UpdateManagerStateEnum GetUpdateManagerState()
		{
			return _state;
		}
		#endregion

		#region plug-in service
		public override IPluginServiceSettings CreateDefaultSettings()
		{
			return new UpdateSettings(FindProductUpdateSettings());
		}

		public override string GetModuleFullName(int languageID)
		{
			return "Update Manager Service";
		}

		public override string GetModuleDescription(int languageID)
		{
			return "Checks for and installs the updates of the product and its modules";
		}

		protected override void StartPluginServiceCallback()
		{
			ScheduleUpdate(GetSettings());
		}

		protected override void StopPluginServiceCallback()
		{
			lock (_taskLock)
			{
				RemoveUpdateTask();
			}
		}

		protected override void LoadSettingsCallback(IPluginServiceSettings settings)
		{
			if (IsStarted)
			{
				ScheduleUpdate(settings as UpdateSettings);
			}
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				lock (_taskLock)
				{
					RemoveUpdateTask();
				}
			}
		}
		#endregion

		#region update
		/// <summary>
		/// Calculates when the next automatic update runs; DateTime.MaxValue when none is due.
		/// </summary>
		protected abstract DateTime CalculateUpdateTime(UpdateSettings settings);

		/// <summary>
		/// Gets the settings of the modules whose automatic update is due now.
		/// </summary>
		protected abstract List<ProductUpdateSetting> UpdateCallback();

		/// <summary>
		/// Runs the update script that the modules' engines built. The base logs that it runs;
		/// the editions hand the script to their out-of-process engine.
		/// </summary>
		/// <param name="updateScript">The commands of the script.</param>
		/// <param name="servicesToRestart">The services to restart after the script; null for none.</param>
		protected virtual void RunUpdateScript(StringBuilder updateScript, string[] servicesToRestart)
		{
			if (ActivityLog.Enabled)
			{
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Information,
					"UpdateManagerService :: RunUpdateScript :: " + updateScript.ToString().Replace("\r\n", "; "));
			}
		}

		/// <summary>
		/// Creates the engine of a module, set to its update name and last-seen number.
		/// </summary>
		private static ProductUpdateEngine CreateProductUpdateEngine(ProductUpdateSetting setting)
		{
			ProductUpdateEngine engine = setting.CreateProductUpdateEngine();
			engine.Initialize(setting.BuildToolkitUpdateProductName(), setting.LastSeenNumber);
			return engine;
		}

		/// <summary>
		/// Updates the modules one at a time, in their update order: asks the server for each
		/// module's files, downloads and checks the newer ones, lets the module's engine add its
		/// install commands to the update script, and runs the script when it has commands. The
		/// state is UpdateInProgress meanwhile, then Error when a module failed, else Idle.
		/// </summary>
		private void RunUpdate(List<ProductUpdateSetting> settings, bool isAutoUpdate)
		{
			lock (_updateLock)
			{
				_state = UpdateManagerStateEnum.UpdateInProgress;
				bool failed = false;
				try
				{
					settings.Sort(delegate(ProductUpdateSetting s1, ProductUpdateSetting s2)
					{
						return s1.UpdateOrder.CompareTo(s2.UpdateOrder);
					});

					UpdateScriptBuilder updateScript = new UpdateScriptBuilder();
					bool hasCommands = false;

					foreach (ProductUpdateSetting setting in settings)
					{
						ProductUpdateEngine engine = CreateProductUpdateEngine(setting);

						bool updateAvailable;
						string updateDescription;
						if (!engine.GetUpdateInformation(0, isAutoUpdate, String.Empty, out updateAvailable, out updateDescription))
						{
							failed = true;
							continue;
						}

						if (!updateAvailable)
						{
							continue;
						}

						List<ProductUpdateFileInfo> newerFiles = engine.FileList.FindAll(delegate(ProductUpdateFileInfo file)
						{
							return !file.IsDeleted && file.LastSeenNumber > engine.LastSeenNumber;
						});

						bool success;
						engine.PrepareCallback(newerFiles, out success);
						if (success)
						{
							engine.CreateUpdateScriptCallback(updateScript, newerFiles, out success);
						}

						if (success)
						{
							hasCommands = true;
						}
						else
						{
							failed = true;
						}
					}

					if (hasCommands)
					{
						RunUpdateScript(new StringBuilder(updateScript.ToString()), null);
					}
				}
				catch (Exception ex)
				{
					failed = true;
					if (ExceptionLog.Enabled)
					{
						ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
					}
				}
				finally
				{
					_state = failed ? UpdateManagerStateEnum.Error : UpdateManagerStateEnum.Idle;
				}
			}
		}

		/// <summary>
		/// Schedules the next automatic update from the settings, in place of a scheduled one.
		/// </summary>
		private void ScheduleUpdate(UpdateSettings settings)
		{
			lock (_taskLock)
			{
				RemoveUpdateTask();

				if (settings == null || IsDisposed || Configuration.ShutdownFlag)
				{
					return;
				}

				DateTime updateTime = CalculateUpdateTime(settings);
				if (updateTime != DateTime.MaxValue)
				{
					_updateTask = new TaskItem(updateTime, OnScheduledUpdate);
					TaskTimer.Current.AddTaskItem(_updateTask);
				}
			}
		}

		private void RemoveUpdateTask()
		{
			if (_updateTask != null && !Configuration.ShutdownFlag)
			{
				TaskTimer.Current.RemoveTaskItem(ref _updateTask, true);
			}
			_updateTask = null;
		}

		/// <summary>
		/// Runs the automatic updates that are due and schedules the next one.
		/// </summary>
		private void OnScheduledUpdate()
		{
			lock (_taskLock)
			{
				if (_updateTask != null)
				{
					_updateTask.Dispose();
					_updateTask = null;
				}
			}

			try
			{
				List<ProductUpdateSetting> dueSettings = UpdateCallback();
				if (dueSettings.Count != 0)
				{
					RunUpdate(dueSettings, true);
				}
			}
			catch (Exception ex)
			{
				if (ExceptionLog.Enabled)
				{
					ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
				}
			}
			finally
			{
				if (IsStarted)
				{
					ScheduleUpdate(GetSettings());
				}
			}
		}

		/// <summary>
		/// Creates a setting of every concrete <see cref="ProductUpdateSetting"/> type with a
		/// public parameterless constructor in the plug-in paths, in update order.
		/// </summary>
		private static List<ProductUpdateSetting> FindProductUpdateSettings()
		{
			List<ProductUpdateSetting> settings = new List<ProductUpdateSetting>();
			HashSet<Guid> moduleGuids = new HashSet<Guid>();

			AssemblyInspector inspector = new AssemblyInspector(Configuration.PluginPaths, "*.dll"
				, new Type[] { typeof(ProductUpdateSetting) }, false);
			inspector.RequiresMarshalByRef = false;
			inspector.PerformSearch();

			foreach (AssemblyInspector.AssemblyInformation assemblyInformation in inspector.FoundAssemblies)
			{
				Assembly assembly = AssemblyLoader.GetAssembly(assemblyInformation.Filename, true);
				if (assembly == null)
				{
					continue;
				}

				foreach (string typeName in assemblyInformation.TypeNames)
				{
					Type type = assembly.GetType(typeName, false);
					if (type == null || type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null)
					{
						continue;
					}

					try
					{
						ProductUpdateSetting setting = (ProductUpdateSetting)Activator.CreateInstance(type);
						// A module is kept once, even when its assembly is found in several paths.
						if (moduleGuids.Add(setting.ModuleGUID))
						{
							settings.Add(setting);
						}
					}
					catch (Exception ex)
					{
						if (ExceptionLog.Enabled)
						{
							ExceptionLog.Publish(ex, ExceptionLevelEnum.Warning);
						}
					}
				}
			}

			settings.Sort(delegate(ProductUpdateSetting s1, ProductUpdateSetting s2)
			{
				return s1.UpdateOrder.CompareTo(s2.UpdateOrder);
			});
			return settings;
		}
		#endregion
	}
}
