using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using PellaLor.Common;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using COMWUA = Microsoft.COM.WUA;

namespace PellaLor.Enterprise.Platform.MicrosoftUpdate
{
    /// <summary>
    /// Interop wrapper class for reading Updates from Windows locally or from the Microsoft Site.
    /// </summary>
    /// <remarks>
    /// This class is not tread safe, and external synchronization should therefore be provided.
    /// This class implements IDisposable.
    /// </remarks>
    public sealed class WUAManager : IDisposable
    {
        #region Static Methods

        /// <summary>
        /// Get the list of updates in the default language.
        /// </summary>
        /// <returns>
        /// List of Windows updates.
        /// </returns>
        public static WindowsUpdateEntryList GetUpdateList()
        {
            // Uses the fixed locale 2057, the same default held in _userLocale, so both the
            // parameterless path and a bare instance search with one locale.
            return GetUpdateList(2057);
        }

        /// <summary>
        /// Get the <b>missing</b> Microsoft Updates available locally or remotely in the specified language
        /// and package with it the needed information for displaying the updates.
        /// </summary>
        /// <param name="languageID">
        /// The language ID used for the update titles and descriptions.
        /// </param>
        /// <returns>
        /// The <b>missing</b> Microsoft Updates according to the specified configuration.
        /// </returns>
        public static WindowsUpdateEntryList GetUpdateList(int languageID)
        {
            // Convert.ToUInt32 throws OverflowException for a negative ID. That throw happens
            // here, before the try block of the uint overload, so it reaches the caller instead of
            // being logged.
            return GetUpdateList(Convert.ToUInt32(languageID));
        }

        /// <summary>
        /// Get the <b>missing</b> Microsoft Updates available locally or remotely in the specified language
        /// and package with it the needed information for displaying the updates.
        /// </summary>
        /// <param name="languageID">
        /// The language ID used for the update titles and descriptions.
        /// </param>
        /// <returns>
        /// The <b>missing</b> Microsoft Updates according to the specified configuration.
        /// </returns>
        public static WindowsUpdateEntryList GetUpdateList(uint languageID)
        {
            // Starts as null so the finally block can tell whether a manager was ever created.
            WUAManager updateManager = null;
            WindowsUpdateEntryList entryList;
            try
            {
                updateManager = CreateWUAManager();
                // CreateWUAManager returns null when wuaueng.dll is missing, older than the
                // minimum version, or the session constructor fails. Throwing here sends that case
                // to the logged, empty-list path below.
                if (updateManager == null)
                {
                    throw new Exception("Failed to create WUAManager ; ");
                }

                // Must be set before FindUpdates, which copies it into the session before
                // searching.
                updateManager.UserLocale = languageID;
                // FindUpdates returns null on any failure. The following .Count then throws
                // NullReferenceException, which is caught below, so a failed search also ends as
                // an empty list.
                List<COMWUA.IUpdate> winUpdateList = updateManager.FindUpdates();
                entryList = new WindowsUpdateEntryList(winUpdateList.Count);
                // This reads the service manager in a separate COM session. A failure there is
                // logged and reported as False, not as an error of the whole call.
                entryList.MicrosoftUpdateEnabled = IsMicrosoftUpdateEnabled ? Common.Datatypes.TriState.True : Common.Datatypes.TriState.False;
                // Only plain strings are copied into the entries, so they stay usable after the
                // finally block releases the COM update objects.
                foreach (COMWUA.IUpdate update in winUpdateList)
                {
                    WindowsUpdateEntry entry = new WindowsUpdateEntry();
                    entry.Title = update.Title;
                    entry.SupportUrl = update.SupportUrl;
                    entry.Description = update.Description;
                    entry.Severity = update.MsrcSeverity;
                    entryList.Add(entry);
                }
                // The finally block still runs and disposes the manager before the caller receives
                // the list.
                return entryList;
            }
            catch (Exception ex)
            {
                // Add to exception log and pretend there are no updates
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex, Common.Diagnostics.ExceptionLevelEnum.Error, true);
                }
                // Callers cannot tell failure from "no updates". Both give an empty list, and
                // MicrosoftUpdateEnabled keeps its default value here.
                return new WindowsUpdateEntryList(0);
            }
            finally
            {
                // Dispose releases the searcher, the result, each update and the session. It must
                // run on the success path and on the failure path.
                if (updateManager != null)
                {
                    updateManager.Dispose();
                    updateManager = null;
                }
            }
        }

        /// <summary>
        /// Boolean status indicating whether Microsoft Update is supported on the current platform.
        /// </summary>
        public static bool IsMicrosoftUpdateSupported
        {
            get
            {
                // True only when wuaueng.dll exists and its file version is at least 7.0.6000.0.
                return EnsureMicrosoftUpdateAvailable();
            }
        }

        /// <summary>
        /// Boolean status indicating whether Microsoft Update is enabled on the current platform.
        /// </summary>
        /// <remarks>Setting this value to true will try and enable Microsoft Update for updates other than system updates.</remarks>
        public static bool IsMicrosoftUpdateEnabled
        {
            get
            {
                // The version is checked first, so the COM service manager is never created on
                // hosts below that version.
                if (EnsureMicrosoftUpdateAvailable())
                {
                    COMWUA.IUpdateServiceManager serviceManager = null;
                    try
                    {
                        serviceManager = new COMWUA.UpdateServiceManagerClass();
                        // Enabled means a service with exactly this ID is registered. The ID
                        // comparison ignores case, and null entries are skipped.
                        foreach (COMWUA.IUpdateService service in serviceManager.Services)
                        {
                            if (service != null && Functions.StringCompareIgnoreCase(service.ServiceID, "7971f918-a847-4430-9279-4a52d1efe18d"))
                            {
                                // Returning from inside the try still runs the finally block,
                                // which releases the service manager.
                                return true;
                            }
                        }
                    }
                    catch (COMException cex)
                    {
                        // Add to exception log and pretend Microsoft Update is not enabled
                        if (ExceptionLog.Enabled)
                        {
                            // COM failures are logged with text from
                            // WUAErrorCodes.FormatErrorCode, and the original exception is kept as
                            // the inner exception.
                            ExceptionLog.Publish(new Exception(WUAErrorCodes.FormatErrorCode(cex), cex), Common.Diagnostics.ExceptionLevelEnum.Error, false);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Add to exception log and pretend Microsoft Update is not enabled
                        if (ExceptionLog.Enabled)
                        {
                            ExceptionLog.Publish(ex, Common.Diagnostics.ExceptionLevelEnum.Error, true);
                        }
                    }
                    finally
                    {
                        if (serviceManager != null)
                        {
                            ReleaseComObject(serviceManager);
                            serviceManager = null;
                        }
                    }
                }
                // Reached when the agent is too old, no matching service is registered, or any
                // exception was caught.
                return false;
            }
            set
            {
                // Only a change from not enabled to enabled does anything, and setting false never
                // removes the service. The getter is evaluated first, so every assignment costs
                // one COM service scan, even when value is false.
                if (!IsMicrosoftUpdateEnabled && value && EnsureMicrosoftUpdateAvailable())
                {
                    COMWUA.IUpdateServiceManager2 serviceManager = null;
                    try
                    {
                        serviceManager = new COMWUA.UpdateServiceManagerClass();
                        // Set before AddService2 so the registration carries this client
                        // application ID.
                        serviceManager.ClientApplicationID = "PellaLor Exchange Module";
                        // This is the same ID the getter searches for, so a later read returns
                        // true once the call succeeds. Failures are only logged; callers must read
                        // the getter again to learn the outcome.
                        serviceManager.AddService2("7971f918-a847-4430-9279-4a52d1efe18d", 7, string.Empty);
                    }
                    catch (COMException cex)
                    {
                        // Add to exception log and pretend Microsoft Update is not enabled
                        if (ExceptionLog.Enabled)
                        {
                            ExceptionLog.Publish(new Exception(WUAErrorCodes.FormatErrorCode(cex), cex), Common.Diagnostics.ExceptionLevelEnum.Error, false);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Add to exception log and pretend Microsoft Update is not enabled
                        if (ExceptionLog.Enabled)
                        {
                            ExceptionLog.Publish(ex, Common.Diagnostics.ExceptionLevelEnum.Error, true);
                        }
                    }
                    finally
                    {
                        if (serviceManager != null)
                        {
                            ReleaseComObject(serviceManager);
                            serviceManager = null;
                        }
                    }
                }
            }
        }
        #endregion

        #region Private Static Methods

        /// <summary>
        /// Create a new WUA Manager.
        /// This method first tries to locate the current installations of WUA Main Libraries before
        /// it returns a WUAManager handle to the caller in case the Main Libraries were available.
        /// </summary>
        /// <returns>
        /// The WUA Manager handle or null in case of an error
        /// </returns>
        private static WUAManager CreateWUAManager()
        {
            // This requires the lower floor of 5.4.3790.1000, while Microsoft Update needs
            // 7.0.6000.0.
            if (EnsureWindowsUpdateAgent())
            {
                WUAManager manager = null;
                try
                {
                    // If the constructor throws, manager is still null, so the exception is
                    // swallowed and null is returned.
                    manager = new WUAManager();
                    return manager;
                }
                catch (Exception)
                {
                    if (manager != null)
                    {
                        manager.Dispose();
                        manager = null;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Method for checking if the Microsoft Update Service is supported/available on the current platform.
        /// </summary>
        /// <returns>
        /// True if it is the case, otherwise False.
        /// </returns>
        private static bool EnsureMicrosoftUpdateAvailable()
        {
            // Ensure Microsoft Update Service is supported/available
            return EnsureWindowsUpdateAgent(Conversion.ConvertVersionNumberToLong("7.0.6000.0"));
        }

        /// <summary>
        /// Method for checking if the Windows Update Agent is properly installed to support the WindowsUpdateAgent functionality.
        /// </summary>
        /// <returns>
        /// True if it is the case, otherwise False.
        /// </returns>
        private static bool EnsureWindowsUpdateAgent()
        {
            return EnsureWindowsUpdateAgent(Conversion.ConvertVersionNumberToLong("5.4.3790.1000"));
        }

        /// <summary>
        /// Method for checking if the Windows Update Agent is properly installed to support the WindowsUpdateAgent functionality.
        /// </summary>
        /// <returns>
        /// True if it is the case, otherwise False.
        /// </returns>
        private static bool EnsureWindowsUpdateAgent(long minimumVersionNumber)
        {
            // Only the file's presence and version are checked; the library is not loaded.
            string winUpdateMainLibrary = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "wuaueng.dll");
            FileInfo fi = new FileInfo(winUpdateMainLibrary);
            // Both sides go through ConvertVersionNumberToLong, so the comparison orders versions
            // consistently. A missing file short-circuits before its version info is read.
            bool notSupported = !fi.Exists || Conversion.ConvertVersionNumberToLong(FileVersionInfoEx.GetVersionInfo(winUpdateMainLibrary).ToString()) < minimumVersionNumber;
            return !notSupported;
        }
        #endregion

        // Instance members
        private COMWUA.UpdateSession _uSession;
        private COMWUA.IUpdateSearcher _uSearcher;
        private COMWUA.ISearchResult _sResult;
        private List<COMWUA.IUpdate> _updateList;

        /// <summary>
        /// Matches the default passed by the parameterless GetUpdateList.
        /// </summary>
        private uint _userLocale = 2057u;

        #region Constructors, Finalizers and Dispose

        /// <summary>
        /// Private constructor for creating the Windows Update Agent.
        /// </summary>
        private WUAManager()
        {
            // The session is created eagerly. FindUpdates creates a new one if Dispose has already
            // cleared this one.
            _uSession = new COMWUA.UpdateSessionClass();
        }

        /// <summary>
        /// Dispose of the object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose of the object resources.
        /// </summary>
        /// <param name="disposing">
        /// Refers to that Dispose is called deterministicly or on garbage collection.
        /// Hence whether safe object references are valid.
        /// </param>
        private void Dispose(bool disposing)
        {
            // Release the COM objects
            ReleaseCOMObjects();

            // Release the UpdateSession as the UpdateSession object is only valid for the duration of one conversation (i.e. one call to Class method in this case),
            // it can not be reused in a subsequent conversation.
            // http://msdn2.microsoft.com/en-us/library/aa387112.aspx
            if (_uSession != null)
            {
                // After this, a further FindUpdates call on the same instance creates a fresh
                // session.
                ReleaseComObject(_uSession);
                _uSession = null;
            }
        }

        /// <summary>
        /// Release the COM objects.
        /// </summary>
        private void ReleaseCOMObjects()
        {
            // The updates taken from the result are released before the result itself.
            ClearUpdateList();

            // Per recommendation from MS (http://msdn2.microsoft.com/en-us/library/aa387102.aspx .NET and COM Memory Management):
            // The best way to clean up the underlying COM object is to only use one reference to it.
            // Release COM objects
            if (_sResult != null)
            {
                ReleaseComObject(_sResult);
                _sResult = null;
            }

            // Release COM objects
            if (_uSearcher != null)
            {
                ReleaseComObject(_uSearcher);
                _uSearcher = null;
            }
        }

        /// <summary>
        /// Release an object of the agent. Where the agent answers with plain objects rather than COM objects there is
        /// no COM reference to release.
        /// </summary>
        private static void ReleaseComObject(object agentObject)
        {
            if (Marshal.IsComObject(agentObject))
            {
                Marshal.ReleaseComObject(agentObject);
            }
        }

        /// <summary>
        /// Clear the Update List if it is all non-null
        /// </summary>
        private void ClearUpdateList()
        {
            if (_updateList != null)
            {
                // Releases each wrapper taken from the result collection. The list is then set to
                // null so a second call does not release the same objects twice.
                foreach (COMWUA.IUpdate update in _updateList)
                {
                    // Release each update in the collection
                    ReleaseComObject(update);
                }
                _updateList = null;
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// User Locale for Windows Updates and Descriptions.
        /// </summary>
        uint UserLocale
        {
            get { return _userLocale; }
            set { _userLocale = value; }
        }
        #endregion

        // Instance methods

        #region Methods

        private List<COMWUA.IUpdate> FindUpdates()
        {
            return FindUpdates(true);
        }

        /// <summary>
        /// Only updates that are not installed, not hidden and not browse-only are returned.
        /// </summary>
        private List<COMWUA.IUpdate> FindUpdates(bool searchOnline)
        {
            // IsHidden = 0 ==> Show non-hidden updates
            // BrowseOnly = 0 ==> Do not show Update Rollups or other non-users updates
            return FindUpdates(searchOnline, "IsInstalled=0 And IsHidden=0 And BrowseOnly=0");
        }

        /// <summary>
        /// Method for finding the Windows Updates currently available on the computer
        /// according to the specified criteria.
        /// </summary>
        /// <param name="searchOnline">
        /// Determines whether the searching is done online with the Windows Update Server(s).
        /// </param>
        /// <param name="searchCriteria">
        /// Search criteria for the Updates which should be found.
        /// see http://msdn2.microsoft.com/en-us/library/aa386099.aspx
        /// </param>
        /// <returns>
        /// The list of found Windows Updates that matches the specified criteria
        /// This List holds the IUpdate interface object references.
        /// Null if it is not possible to find the Windows Updates.
        /// </returns>
        private List<COMWUA.IUpdate> FindUpdates(bool searchOnline, string searchCriteria)
        {
            try
            {
                if (_uSession == null)
                {
                    _uSession = new COMWUA.UpdateSessionClass();
                }

                // The locale is applied on every search, because the session may have just been
                // recreated.
                _uSession.UserLocale = UserLocale;

                // Release potential COM objects first
                ReleaseCOMObjects();

                // ReleaseCOMObjects ran just before this, so a second search on the same instance
                // invalidates any list returned by the first search.
                _uSearcher = _uSession.CreateUpdateSearcher();
                // The parameterless overload passes true, so a normal check contacts the update
                // server rather than only local data.
                _uSearcher.Online = searchOnline;

                // Potentially superseded updates are excluded, so only the current replacements
                // are listed.
                _uSearcher.IncludePotentiallySupersededUpdates = false;

                //  Find the matching updates based on the specified search criteria
                _sResult = _uSearcher.Search(searchCriteria);
                // The instance owns this list and the COM objects in it. Callers must not release
                // them, and must not use them after Dispose or after another search.
                _updateList = new List<COMWUA.IUpdate>(_sResult.Updates.Count);
                foreach (COMWUA.IUpdate update in _sResult.Updates)
                {
                    _updateList.Add(update);
                }
                return _updateList;
            }
            catch (COMException e)
            {
                // Add to exception log and return null
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(new Exception(WUAErrorCodes.FormatErrorCode(e), e), Common.Diagnostics.ExceptionLevelEnum.Error, false);
                }
            }
            catch (Exception ex)
            {
                // Add to exception log and return null
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex, Common.Diagnostics.ExceptionLevelEnum.Error, false);
                }
            }
            // Returns null on failure; the caller must check for it.
            return null;
        }
        #endregion
    }
}
