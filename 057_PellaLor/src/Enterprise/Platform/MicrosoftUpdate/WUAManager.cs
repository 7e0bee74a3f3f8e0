/*
 * Queries the Windows Update Agent through its COM interfaces for updates that are not installed,
 * and reports or turns on registration of the Microsoft Update service. GetUpdateList builds a
 * manager only when the agent's wuaueng.dll is version 5.4.3790.1000 or later. It searches online,
 * copies each update's title, support link, description and severity into plain entries, then
 * disposes the manager, which releases the COM objects it kept. The Microsoft Update checks need
 * the agent at 7.0.6000.0 or later. Failures are logged and end in an empty list or false instead
 * of an exception.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Microsoft.COM.WUA;


using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using System.IO;

namespace PellaLor.Enterprise.Platform.MicrosoftUpdate
{
	public sealed class WUAManager : IDisposable
	{
		// Variables

		private Microsoft.COM.WUA.UpdateSession		_uSession;		// the update session used to search for updates

		private IUpdateSearcher	_uSearcher;  	// created by the session for each search

		private ISearchResult	_sResult;		// result of the last search

		/// <summary>
		/// Holds the updates of the last search; ClearUpdateList releases each one, so an IUpdate
		/// taken from this list is unusable after the next search or after Dispose.
		/// </summary>
		private List<IUpdate> _updateList;	// each time when search, old list must be cleared


		/// <summary>
		/// The locale used for the search until GetUpdateList sets the caller's language.
		/// </summary>
		private uint _userLocale = 2057; //to be updated if needed

		// WUA construction
		private WUAManager()
		{
			_uSession			= new Microsoft.COM.WUA.UpdateSession();
		}

		#region API
		/// <summary>
		/// Gets the list of all Windows Updates available in a language, given the language ID.
		/// </summary>
		/// <param name="languageID">LCID of the language.</param>
		/// <returns>List of Windows Updates.</returns>
		public static WindowsUpdateEntryList GetUpdateList(uint languageID)
		{
			WUAManager wuaManager = null;

			try
			{
				wuaManager = CreateWUAManager();
				if (wuaManager == null)
				{
					// This is thrown into the catch below, so a missing or too old agent also
					// yields the empty list.
					throw new Exception("Failed to create WUAManager ; ");
				}

				wuaManager.UserLocale = languageID;

				// FindUpdates returns null on failure, so Count below throws and the catch turns
				// that into the empty list.
				List<IUpdate> updateList = wuaManager.FindUpdates();

				// create message for all the updates found
				WindowsUpdateEntryList strList = new WindowsUpdateEntryList(updateList.Count);
				strList.MicrosoftUpdateEnabled = IsMicrosoftUpdateEnabled ?	TriState.True : TriState.False;
				foreach (IUpdate update in updateList)
				{
					// The strings are copied out here because the finally block releases the COM
					// update objects.
					WindowsUpdateEntry wue = new WindowsUpdateEntry();
					wue.Title = update.Title;
					wue.SupportUrl = update.SupportUrl;
					wue.Description = update.Description;

					wue.Severity = update.MsrcSeverity;

					// done with this update
					strList.Add(wue);
				}

				return strList;
			}
			catch (Exception ex)
			{
				if (ExceptionLog.Enabled)
				{
					ExceptionLog.Publish(ex, ExceptionLevelEnum.Medium, true);
				}
			}
			finally
			{
				if (wuaManager != null)
				{
					wuaManager.Dispose();
					wuaManager = null;
				}
			}

			return new WindowsUpdateEntryList(0);
		}

		/// <summary>
		/// True when wuaueng.dll is version 7.0.6000.0 or later.
		/// </summary>
		public static bool IsMicrosoftUpdateSupported
		{
			get { return WUAManager.EnsureMicrosoftUpdateAvailable(); }
		}

		public static bool IsMicrosoftUpdateEnabled
		{
			get
			{
				if (WUAManager.EnsureMicrosoftUpdateAvailable())
				{
					IUpdateServiceManager serviceManager = null;
					try
					{
						serviceManager = new UpdateServiceManager();
						foreach (IUpdateService service in serviceManager.Services)
						{
							// Enabled means that the service with this ID is among those
							// registered with the agent.
							if (service != null && 
								Functions.StringCompareIgnoreCase(service.ServiceID, "7971f918-a847-4430-9279-4a52d1efe18d"))
							{
								return true;
							}
						}
					}
					catch (COMException ex)
					{
						if (ExceptionLog.Enabled)
						{
							ExceptionLog.Publish(new Exception(WUAErrorCodes.FormatErrorCode(ex), ex), ExceptionLevelEnum.Medium, false);
						}
					}
					catch (Exception ex)
					{
						if (ExceptionLog.Enabled)
						{
							ExceptionLog.Publish(ex, ExceptionLevelEnum.Medium, true);
						}
					}
					finally
					{
						if (serviceManager != null)
						{
							Marshal.ReleaseComObject(serviceManager);
							serviceManager = null;
						}
					}
				}
				return false;
			}
			set
			{
				// The setter only registers, and only when the service is not registered yet;
				// setting false changes nothing.
				if (IsMicrosoftUpdateEnabled == false)
				{
					if (value)
					{
						if (WUAManager.EnsureMicrosoftUpdateAvailable())
						{
							UpdateServiceManager serviceManager = null;
							try
							{
								serviceManager = new UpdateServiceManager();
								serviceManager.ClientApplicationID = "PellaLor Mail Gateway";
								// The flags allow online and pending registration and register the
								// service with Automatic Updates.
								serviceManager.AddService2("7971f918-a847-4430-9279-4a52d1efe18d", 
															(int)tagAddServiceFlag.asfAllowOnlineRegistration | (int)tagAddServiceFlag.asfAllowPendingRegistration | (int)tagAddServiceFlag.asfRegisterServiceWithAU, 
															String.Empty);
							}
							catch (COMException ex)
							{
								if (ExceptionLog.Enabled)
								{
									ExceptionLog.Publish(new Exception(WUAErrorCodes.FormatErrorCode(ex), ex), ExceptionLevelEnum.Medium, false);
								}
							}
							catch (Exception ex)
							{
								if (ExceptionLog.Enabled)
								{
									ExceptionLog.Publish(ex, ExceptionLevelEnum.Medium, true);
								}
							}
							finally
							{
								if (serviceManager != null)
								{
									Marshal.ReleaseComObject(serviceManager);
									serviceManager = null;
								}
							}
						}
					}
				}
			}
		}
		#endregion
		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			// The search objects are released before the session that created them.
			ReleaseCOMObjects();

			if (_uSession != null)
			{
				Marshal.ReleaseComObject(_uSession);
				_uSession = null;
			}
		}

		#endregion
		#region COM clean up
		private void ReleaseCOMObjects()
		{
			ClearUpdateList();

			if (_sResult != null)
			{
				Marshal.ReleaseComObject(_sResult);
				_sResult = null;
			}

			if (_uSearcher != null)
			{
				Marshal.ReleaseComObject(_uSearcher);
				_uSearcher = null;
			}
		}

		private void ClearUpdateList()
		{
			if (_updateList != null)
			{
				foreach (IUpdate update in _updateList)
				{
					Marshal.ReleaseComObject(update);
				}
				_updateList = null;
			}

		}
		#endregion
		#region Properties & Methods
		private uint UserLocale
		{
			get { return _userLocale; }
			set { _userLocale = value; }
		}

		private List<IUpdate> FindUpdates()
		{
			return FindUpdates(true);
		}

		private List<IUpdate> FindUpdates(bool searchOnline)
		{
			return FindUpdates(searchOnline, "IsInstalled=0 And IsHidden=0 And BrowseOnly=0");
		}

		private List<IUpdate> FindUpdates(bool searchOnline, string searchCriteria)
		{
			try
			{
				if (_uSession == null)
				{
					// The session is created again if Dispose has already released it.
					_uSession = new Microsoft.COM.WUA.UpdateSession();
				}

				((Microsoft.COM.WUA.IUpdateSession3)_uSession).UserLocale = UserLocale;

				// The previous search's searcher, result and updates are released before new ones
				// replace the references.
				ReleaseCOMObjects();

				_uSearcher				= ((Microsoft.COM.WUA.IUpdateSession3)_uSession).CreateUpdateSearcher();
				_uSearcher.Online		= searchOnline;
				_uSearcher.IncludePotentiallySupersededUpdates = false;
				// The default criteria select updates that are not installed, not hidden and not
				// browse-only.
				_sResult				= (ISearchResult)_uSearcher.Search(searchCriteria);

				_updateList = new List<IUpdate>(_sResult.Updates.Count);

				foreach (IUpdate update in _sResult.Updates)
				{
					_updateList.Add(update);
				}
				return _updateList;
			}
			catch (COMException ex)
			{
				if (PellaLor.Common.Diagnostics.ExceptionLog.Enabled)
				{
					PellaLor.Common.Diagnostics.ExceptionLog.Publish(new Exception(WUAErrorCodes.FormatErrorCode(ex), ex), ExceptionLevelEnum.Medium, false);
				}
			}
			catch (Exception ex)
			{
				if (PellaLor.Common.Diagnostics.ExceptionLog.Enabled)
				{
					PellaLor.Common.Diagnostics.ExceptionLog.Publish(ex, ExceptionLevelEnum.Medium, false);
				}
			}
			// Failures are logged and return null, which GetUpdateList handles through its catch.
			return null;
		}
		#endregion
		#region Coordinate the WUA creation
		private static WUAManager CreateWUAManager()
		{
			if (WUAManager.EnsureWindowsUpdateAgent())
			{
				WUAManager wuaManager = null;
				try
				{
					wuaManager = new WUAManager();
					return wuaManager;
				}
				catch (Exception)
				{
					// This is reached when the constructor throws; wuaManager is then still null,
					// so the method returns null.
					if (wuaManager != null)
					{
						wuaManager.Dispose();
						wuaManager = null;
					}
				}
			}
			return null;
		}
		#endregion
		#region Check WUA installed?
		private static bool EnsureMicrosoftUpdateAvailable()
		{
			// The minimum packs to 7<<48 + 6000<<16 and is compared with the packed version of the
			// installed wuaueng.dll.
			return WUAManager.EnsureWindowsUpdateAgent(Conversion.ConvertVersionNumberToLong("7.0.6000.0"));
		}

		private static bool EnsureWindowsUpdateAgent()
		{
			return WUAManager.EnsureWindowsUpdateAgent(Conversion.ConvertVersionNumberToLong("5.4.3790.1000"));
		}

		private static bool EnsureWindowsUpdateAgent(long minimumVersionNumber)
		{
			String wuaFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "wuaueng.dll");
			FileInfo fileInfo = new FileInfo(wuaFile);
			// A missing file counts as too old; otherwise the file's version string is packed by
			// ConvertVersionNumberToLong and compared as a number.
			bool tooOldVersion = 
				!fileInfo.Exists || Conversion.ConvertVersionNumberToLong(PellaLor.Common.IO.FileVersionInfoEx.GetVersionInfo(wuaFile).ToString()) < minimumVersionNumber;
			return !tooOldVersion;
		}

		#endregion

	}
}
