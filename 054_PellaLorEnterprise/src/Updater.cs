/*
 * Schedules, checks for and runs updates for three product kinds (Core, SEM, OWA), and runs a
 * repair or a COM+ component setup on demand. Settings live under one registry key in
 * HKEY_LOCAL_MACHINE: LoadSettings copies them into fields, and ResetTimers turns those fields
 * into one TaskTimer per enabled product. Each timer callback asks FileUpdater for release info,
 * calls Update when an automatic release is offered, then re-arms its own timer. Update, RunRepair
 * and DoConfigureCOM share SyncObject and the _updateInProgress flag, so only one of them works at
 * a time. Timers exist only after Start or SetSettings.
 */
using System;
using System.Data;
using System.IO;
using Microsoft.Win32;
using System.Configuration;

using PellaLor.Enterprise;
using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.Resources;
using PellaLor.Enterprise.Tools.IO;
using PellaLor.Enterprise.Diagnostics;

namespace PellaLor.Enterprise
{
    /// <summary>
    /// Update mechanism
    /// </summary>
    public class Updater : IUpdater, IConfigurable, System.IDisposable
    {
        /// <summary>
        /// Guards the settings fields, the three timers and _updateInProgress; Update, RunRepair,
        /// DoConfigureCOM, LoadSettings and all timer callbacks take it, and callbacks call Update
        /// while holding it, which works because Monitor locks are reentrant on the same thread.
        /// </summary>
        private readonly object SyncObject = new object();

        #region Const

        /// <summary>
        /// Relative to Registry.LocalMachine; GetSettings, SetSettings and LoadSettings all read or
        /// write this single key.
        /// </summary>
        internal const string SW_REGISTRY_ROOT = @"Software\PellaLor\Enterprise\Settings\Update";

        #endregion Const

        #region Fields

        /// <summary>
        /// Set by either Dispose path; the public Dispose checks it so that a second call does
        /// nothing.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// Constructor defaults stay in force for any product whose values are absent because the
        /// whole registry key is missing, since LoadSettings only overwrites fields when the key
        /// opens.
        /// </summary>
        protected UPDATEDAYS _updateCoreDay = UPDATEDAYS.EVERY_DAY;
        /// <summary>
        /// The minute fields are never read from or written to the registry, so the firing minutes
        /// are always these defaults: Core at 5, SEM at 0, OWA at 10.
        /// </summary>
        protected short _updateCoreMinute = 5;

        protected UPDATEDAYS _updateSEMDay = UPDATEDAYS.EVERY_DAY;

        protected UPDATEDAYS _updateOWADay = UPDATEDAYS.EVERY_DAY;

        /// <summary>
        /// Enable flags checked by ResetTimers; a false flag leaves that product's timer null.
        /// </summary>
        protected bool _bUpdateCore = false;
        protected bool _bUpdateSEM = false;
        protected bool _bUpdateOWA = false;
        /// <summary>
        /// Each timer is replaced by a new instance on every reset and every callback; StopTimer
        /// disposes the old one and nulls the field through its ref parameter.
        /// </summary>
        protected TaskTimer _timerCoreUpdater = null;
        protected TaskTimer _timerSEMUpdater = null;
        protected TaskTimer _timerOWAUpdater = null;

        protected short _updateCoreHour = 0;
        protected short _updateSEMHour = 0;
        protected short _updateSEMMinute = 0;

        protected short _updateOWAHour = 10;
        protected short _updateOWAMinute = 10;
        
        /// <summary>
        /// Filled from decrypted repository credentials by the SEM path of Update and by
        /// ConfigureCOM, and read later by DoConfigureCOM to build the installer command line; they
        /// stay in memory after use.
        /// </summary>
        protected string _username = null;
        protected string _password = null;
        protected string _domain = null;
        /// <summary>
        /// True while an update, repair or COM configuration is running; each worker checks it
        /// under SyncObject and does nothing while it is set.
        /// </summary>
        protected bool _updateInProgress = false;

        protected string _updateUrl = "";
        /// <summary>
        /// Only Update writes this, moving it from downloading to updating or to an error text; it
        /// is never cleared afterwards, so it shows the last run's outcome.
        /// </summary>
        protected string _updateStatus = "";

        #endregion Fields

        #region Constructors

        /// <summary>
        /// The constructor loads settings without building timers, so nothing fires until Start or
        /// SetSettings is called.
        /// </summary>
        internal Updater()
        {
			LoadSettings(false);
        }

        /// <summary>
        /// The finalizer passes false, so it only marks the object disposed and leaves the timers
        /// alone.
        /// </summary>
        ~Updater()
        {
            Dispose(false);
        }

		#endregion Constructors

        #region Public properties

        /// <summary>
        /// Returns the last status text set by Update, or an empty string before any update has
        /// run.
        /// </summary>
        public string UpdateStatus
        {
            get
            {
                return _updateStatus;
            }
        }

		#endregion Public properties

		#region IUpdater

        /// <summary>
        /// retrieve update info and check for new version
        /// </summary>
        /// <param name="updateProductType"></param>
        /// <param name="updateType"></param>
        /// <returns></returns>
        public virtual bool IsUpdateAvailable(UpdateProductTypeEnum updateProductType, UpdateTypeEnum updateType)
        {
            // Builds the full update table with CheckForUpdates, passing 2057 as the language
            // LCID, and returns true as soon as one row has the requested UpdateType. An empty
            // table, for example because the OWA plugin is absent or the lookup failed, gives
            // false.
            bool bResult = false;

            // The DataSet is disposed as soon as the scan ends, since only the boolean leaves this
            // method.
            using (DataSet ds = CheckForUpdates(updateProductType, 2057))
            {
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    if (updateType == (UpdateTypeEnum)row["UpdateType"])
                    {
                        bResult = true;
                        break;
                    }
                }
            }

            return bResult;
        }

        /// <summary>
        /// retrieve update info and check for new version
        /// </summary>
        /// <param name="updateProductType"></param>
        public virtual DataSet CheckForUpdates(UpdateProductTypeEnum updateProductType, int languageLCID)
        {
            // Returns a DataSet with one table, UpdateInfo, holding one row per update that
            // FileUpdater reports for the product. The schema is always present, even when no rows
            // are added.
            DataSet dsResult = new DataSet();
            DataTable table = dsResult.Tables.Add("UpdateInfo");
            table.BeginInit();
            table.Columns.Add("Version", typeof(System.String));
            table.Columns.Add("AutoUpdate", typeof(System.Boolean));
            table.Columns.Add("Description", typeof(System.String));
            table.Columns.Add("ReleaseHistoryUrl", typeof(System.String));
            table.Columns.Add("UpdateType", typeof(UpdateTypeEnum));
            table.EndInit();

            try
            {
                // OWA rows are only fetched when the OWA plugin is installed; otherwise the table
                // is returned empty without asking the server.
                if ((updateProductType != UpdateProductTypeEnum.OWA)
                    || Configuration.OWAPluginInstalled)
                {
                    table.BeginLoadData();

                    // CheckForUpdate never returns null, so this loop runs zero times when no info
                    // is available.
                    foreach (PellaLor.Enterprise.Web.SEMConnect.UpdateResponseInfo update in CheckForUpdate(updateProductType, languageLCID))
                    {
                        DataRow row = table.NewRow();
                        row["Version"] = update.Version;
                        row["AutoUpdate"] = update.AutoUpdate;
                        row["Description"] = update.Description;
                        row["ReleaseHistoryUrl"] = update.ReleaseHistoryUrl;

                        // Translates the service's update type into the local enum; a service
                        // value outside these three cases leaves the UpdateType cell unset.
                        switch (update.UpdateType)
                        {
                            case Web.SEMConnect.UpdateTypeEnum.Release:
                                row["UpdateType"] = UpdateTypeEnum.Release;
                                break;
                            case Web.SEMConnect.UpdateTypeEnum.ReleaseCandidate:
                                row["UpdateType"] = UpdateTypeEnum.ReleaseCanditate;
                                break;
                            case Web.SEMConnect.UpdateTypeEnum.Beta:
                                row["UpdateType"] = UpdateTypeEnum.Beta;
                                break;
                        }

                        table.Rows.Add(row);
                    }

                    table.EndLoadData();
                    // Accepting changes marks the new rows as unchanged, so callers see them as
                    // loaded data rather than pending inserts.
                    table.AcceptChanges();
                }
            }
            catch (Exception e)
            {
                // Any failure is published and swallowed; the caller still gets the DataSet with
                // whatever rows were added before the error.
                ExceptionManager.Publish(e);
            }

            return dsResult;
        }

        /// <summary>
        /// Matches the three-argument Update overload so it can be started through
        /// AsyncHelper.FireAndForget, both here and from InstallOWA.
        /// </summary>
        private delegate void UpdateDelegate(UpdateProductTypeEnum updateProductType, UpdateTypeEnum updateType, int languageLCID);

        /// <summary>
        /// execute automatic update
        /// </summary>
        /// <param name="updateProductType"></param>
        public virtual void Update(UpdateProductTypeEnum updateProductType,
                                   UpdateTypeEnum updateType,
                                   int languageLCID,
                                   bool async)
        {
            // With async set, the three-argument overload is handed to AsyncHelper.FireAndForget
            // instead of being called directly; otherwise it runs on the calling thread.
            if (async)
            {
                UpdateDelegate d = new UpdateDelegate(this.Update);
                // The boxed arguments must stay in the delegate's parameter order: product, update
                // type, then LCID.
                object[] args = new object[] { updateProductType, updateType, languageLCID };

                AsyncHelper.FireAndForget(d, args);
            }
            else
            {
                this.Update(updateProductType, updateType, languageLCID);
            }
        }

        /// <summary>
        /// execute automatic update
        /// </summary>
        /// <param name="updateProductType"></param>
        public virtual void Update(UpdateProductTypeEnum updateProductType,
                                   UpdateTypeEnum updateType,
                                   int languageLCID)
        {
            // Maps the local product and update type to the service enums, returning silently for
            // any unknown value. For SEM it first loads and checks the service account. It then,
            // under SyncObject, downloads and installs every offered update of the requested type,
            // retrying each download.
            string sUpdateProduct = "";
            PellaLor.Enterprise.Web.SEMConnect.ProductTypeEnum updateProdType;
            PellaLor.Enterprise.Web.SEMConnect.UpdateTypeEnum updateVersionType;
            switch ( updateProductType )
            {
            case UpdateProductTypeEnum.Core:
                updateProdType = PellaLor.Enterprise.Web.SEMConnect.ProductTypeEnum.CoreUpgrade;
                sUpdateProduct = "Core";
                break;
            case UpdateProductTypeEnum.SEM:
                updateProdType = PellaLor.Enterprise.Web.SEMConnect.ProductTypeEnum.SEMUpgrade;
                sUpdateProduct = "SEM";
                break;
            case UpdateProductTypeEnum.OWA:
                updateProdType = PellaLor.Enterprise.Web.SEMConnect.ProductTypeEnum.OWAToolbarUpgrade;
                sUpdateProduct = "OWA";
                break;
            default:
                return;
            }
            switch (updateType)
            {
            case UpdateTypeEnum.Release:
                updateVersionType = PellaLor.Enterprise.Web.SEMConnect.UpdateTypeEnum.Release;
                break;
            case UpdateTypeEnum.ReleaseCanditate:
                updateVersionType = PellaLor.Enterprise.Web.SEMConnect.UpdateTypeEnum.ReleaseCandidate;
                break;
            case UpdateTypeEnum.Beta:
                updateVersionType = PellaLor.Enterprise.Web.SEMConnect.UpdateTypeEnum.Beta;
                break;
            default:
                return;
            }

            // Only SEM updates need the account credentials, because only the SEM install passes
            // them on to DoUpdate.
            if (updateProductType == UpdateProductTypeEnum.SEM)
            {
                // Get account credentials from repository
                IEngine engine = EngineBase.Current;
                ISecurity security = engine.Security;
                // Credentials come from the first row of the first table, with user name, password
                // and domain in columns 0, 1 and 2, each stored encrypted and decrypted here.
                DataSet dsCredentials = IDataManager.Current.GetUserAccountCredentials();
                DataTable table = dsCredentials.Tables[0];
                DataRow row = table.Rows[0];
                _username = security.AsymmetricDecryptString(row[0].ToString());
                _password = security.AsymmetricDecryptString(row[1].ToString());
                _domain = security.AsymmetricDecryptString(row[2].ToString());

                // Validate credentials
                if (!engine.UserDirectory.ValidateCredentials(_username, _password, _domain))
                {
                    // Invalid credentials, exit
                    return;
                }
            }

            // Because the whole download and install runs inside the lock, a second caller blocks
            // until the first finishes instead of running alongside it.
            lock (SyncObject)
            {
                // The flag also stays true after RunRepair or DoConfigureCOM have started their
                // external process successfully, and while it is true this method does nothing.
                if (!_updateInProgress)
                {
                    _updateStatus = "Downloading update";
                    _updateInProgress = true;

                    try
                    {
                        using (FileUpdater updater = new FileUpdater())
                        {
                            foreach (PellaLor.Enterprise.Web.SEMConnect.UpdateResponseInfo update in updater.GetUpdateInfo(languageLCID, updateProdType))
                            {
                                // Every offered entry of the requested type is processed in turn,
                                // so two matching entries give two download and install passes.
                                if (updateVersionType == update.UpdateType)
                                {
                                    // Allows 50 download attempts with a one-second pause between
                                    // them: attempt 1 fails and the counter drops to 49 and
                                    // sleeps, and so on until attempt 50 drops it to 0. That is at
                                    // most 49 seconds of sleeping before giving up.
                                    int iErrorCounter = 50;
                                    int iSleepTimer = 1000;
                                    do
                                    {
                                        if (updater.DownloadUpdateFile(update))
                                        {
                                            // Setting the counter to zero is what ends the
                                            // do-while after a successful download.
                                            iErrorCounter = 0;

                                            _updateStatus = "Updating installation";

                                            switch (updateProductType)
                                            {
                                                case UpdateProductTypeEnum.Core:
                                                    // Core and OWA installs are started with a product
                                                    // switch, while SEM uses the credential overload, so
                                                    // the SEM branch relies on the fields filled above.
                                                    updater.DoUpdate("/ucore", false);
                                                    break;
                                                case UpdateProductTypeEnum.SEM:
                                                    updater.DoUpdate(_username, _password, _domain, true);
                                                    break;
                                                case UpdateProductTypeEnum.OWA:
                                                    updater.DoUpdate("/uowa", false);
                                                    break;
                                            }
                                        }
                                        else
                                        {
                                            // The pre-decrement means the last failure reaches
                                            // zero without sleeping and falls into the error
                                            // branch, which also ends the loop.
                                            if (--iErrorCounter > 0)
                                            {
                                                System.Threading.Thread.Sleep(iSleepTimer);
                                            }
                                            else
                                            {
                                                // After this status, the failure is also sent as a
                                                // notification and written to the activity log with
                                                // the product name.
                                                _updateStatus = "Error:Failed to download update";

                                                string sClient = "";
                                                switch (updateProductType)
                                                {
                                                    case UpdateProductTypeEnum.Core:
                                                        sClient = "Core update";
                                                        break;
                                                    case UpdateProductTypeEnum.SEM:
                                                        sClient = "SEM update";
                                                        break;
                                                    case UpdateProductTypeEnum.OWA:
                                                        sClient = "OWA update";
                                                        break;
                                                }
                                                PellaLor.Enterprise.Diagnostics.NotificationManager.PublishMessage("Failed to download " + sClient);
                                                PellaLor.Enterprise.Diagnostics.ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adUnspecified,
                                                                                                                STATUS_TYPE.adError,
                                                                                                                String.Format("{0}: Failed to download {1}", sUpdateProduct, sClient));
                                            }
                                        }
                                    } while (0 != iErrorCounter);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        ExceptionManager.Publish(e);
                    }
                    finally
                    {
                        // The flag is cleared whether the run succeeded, ran out of retries or
                        // threw, so the next Update call can proceed.
                        _updateInProgress = false;
                    }
                }
            }
        }

        /// <summary>
        /// retrieves update info for the product type
        /// </summary>
        /// <param name="updateProductType"></param>
        protected PellaLor.Enterprise.Web.SEMConnect.UpdateResponseInfo[] CheckForUpdate(UpdateProductTypeEnum updateProductType, int languageLCID)
        {
            // Fetches raw update info from FileUpdater for one product and never returns null: an
            // unknown product type or a null reply both give an empty array.
            PellaLor.Enterprise.Web.SEMConnect.UpdateResponseInfo[] updates = null;
            PellaLor.Enterprise.Web.SEMConnect.ProductTypeEnum cdService;
            switch ( updateProductType )
            {
                case UpdateProductTypeEnum.Core:
                    cdService = PellaLor.Enterprise.Web.SEMConnect.ProductTypeEnum.CoreUpgrade;
                    break;
                case UpdateProductTypeEnum.SEM:
                    cdService = PellaLor.Enterprise.Web.SEMConnect.ProductTypeEnum.SEMUpgrade;
                    break;
                case UpdateProductTypeEnum.OWA:
                    cdService = PellaLor.Enterprise.Web.SEMConnect.ProductTypeEnum.OWAToolbarUpgrade;
                    break;
                default:
                    return new PellaLor.Enterprise.Web.SEMConnect.UpdateResponseInfo[] { };
            }

            // The FileUpdater is disposed before the result is returned; only the info array is
            // kept.
            using ( FileUpdater updater = new FileUpdater() )
            {
                updates = updater.GetUpdateInfo( languageLCID, cdService );
            }
            
            if ( null != updates )
            {
                return updates;
            }
            else
            {
                return new PellaLor.Enterprise.Web.SEMConnect.UpdateResponseInfo[] { };
            }
        }

        /// <summary>
        /// retrieve raw repair file
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public virtual bool GetRepairFileRaw(out byte[] content)
        {
            // Reads the repair executable from the assembly folder; the returned flag is whatever
            // FileUtilities.LoadFileRaw reports, with the bytes in content.
            string sUpdateFile = System.IO.Path.Combine(Configuration.AssemblyPath, "sfins000.exe");
            return FileUtilities.LoadFileRaw(sUpdateFile, out content);
        }

        /// <summary>
        /// save raw repair file
        /// </summary>
        /// <param name="content"></param>
        public virtual void SetRepairFileRaw(byte[] content)
        {
            // Writes the given bytes to the same path that GetRepairFileRaw reads and RunRepair
            // copies from.
            string sUpdateFile = System.IO.Path.Combine(Configuration.AssemblyPath, "sfins000.exe");
            FileUtilities.SaveFileRaw(sUpdateFile, content);
        }

        /// <summary>
        /// run repair
        /// </summary>
        public virtual void RunRepair()
        {
            // Under SyncObject, copies the repair executable to the TEMP folder and starts it
            // through FileUpdater.DoUpdate with the /u switch and the service account. On success
            // _updateInProgress stays set; only an exception clears it.
            try
            {
                lock (SyncObject)
                {
                    if (!_updateInProgress)
                    {
                        _updateInProgress = true;

                        // Log the update event
                        ActivityLog.LogActivityEvent(
                            ACTIVITY_TYPE.adShutdown,
                            STATUS_TYPE.adOK,
                            "Running Repair");

                        // Credentials come from EngineBase.Current.Security here, unlike Update
                        // and ConfigureCOM, which decrypt them from the data manager.
                        string sUsername;
                        string sPassword;
                        string sDomain;

                        EngineBase.Current.Security.GetUserAccountCredentials(out sUsername, out sPassword, out sDomain);

                        string sRepairSource = System.IO.Path.Combine(Configuration.AssemblyPath, "sfins000.exe");
                        // The target path is built by plain concatenation on the TEMP environment
                        // variable, and the same TEMP folder is passed to DoUpdate as its working
                        // directory.
                        string sRepairTarget = System.Environment.GetEnvironmentVariable("TEMP") + "\\sfins000.exe";

                        // delete file (if exist)
                        FileUtilities.DeleteFile(sRepairTarget);

                        // copy file
                        System.IO.File.Copy(sRepairSource, sRepairTarget);

                        // Call repair file (/U switch)
                        FileUpdater.DoUpdate("/u",
                                             sUsername,
                                             sPassword,
                                             sDomain,
                                             false,
                                             System.Environment.GetEnvironmentVariable("TEMP"),
                                             sRepairTarget);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionManager.Publish(e);

                // Errors are published and the flag is released so a later repair or update can
                // try again.
                _updateInProgress = false;
            }
        }

        /// <summary>
        /// checks for update and does update if necessary
        /// </summary>
        public virtual bool DoStartupCheckForUpdate()
        {
            // Always returns false; no startup check happens.
            return false;
        }

        /// <summary>
        /// retrieves current settings
        /// </summary>
        /// <returns></returns>
        public DataSet GetSettings()
        {
            // Returns a one-row UpdateSettings table. Values are read from the registry with
            // defaults, or taken wholly from defaults when the key is missing. Columns are filled
            // by position, and SetSettings reads them back by the same positions, so the column
            // order here is part of the contract.
            DataSet dsResult = new DataSet();
            DataTable table = dsResult.Tables.Add( "UpdateSettings" );
            table.BeginInit();
            table.Columns.Add( "UpdateUrl", typeof(System.String) );
            table.Columns.Add( "UpdateCore", typeof(System.Boolean) );
            table.Columns.Add( "UpdateCoreDay", typeof(System.Int16) );
            table.Columns.Add( "UpdateCoreHour", typeof(System.Int16) );
            table.Columns.Add( "UpdateSEM", typeof(System.Boolean) );
            table.Columns.Add( "UpdateSEMDay", typeof(System.Int16) );
            table.Columns.Add( "UpdateSEMHour", typeof(System.Int16) );
            table.Columns.Add( "UpdateOWA", typeof(System.Boolean) );
            table.Columns.Add( "UpdateOWADay", typeof(System.Int16) );
            table.Columns.Add( "UpdateOWAHour", typeof(System.Int16) );
            table.Columns.Add( "OWAInstalled", typeof(System.Boolean) );
            table.EndInit();

            // The key is opened read-only; it is closed only in the branch where it was found.
            RegistryKey baseKey = Registry.LocalMachine.OpenSubKey( SW_REGISTRY_ROOT );
            DataRow row = table.NewRow();
            if (null != baseKey)
            {
                row[0] = Convert.ToString(baseKey.GetValue("UpdateUrl", "http://download.updates.example/download/enterprise/"));
                row[1] = Convert.ToBoolean(baseKey.GetValue("UpdateCore", true));
                // Day values are read as Int16, and UPDATEDAYS uses -1 for every day and 0 to 6
                // for Sunday to Saturday.
                row[2] = Convert.ToInt16(baseKey.GetValue("UpdateCoreDay", (int)UPDATEDAYS.EVERY_DAY));
                row[3] = Convert.ToInt16(baseKey.GetValue("UpdateCoreHour", 0));
                row[4] = Convert.ToBoolean(baseKey.GetValue("UpdateSEM", true));
                row[5] = Convert.ToInt16(baseKey.GetValue("UpdateSEMDay", (int)UPDATEDAYS.EVERY_DAY));
                row[6] = Convert.ToInt16(baseKey.GetValue("UpdateSEMHour", 0));
                row[7] = Convert.ToBoolean(baseKey.GetValue("UpdateOWA", true));
                row[8] = Convert.ToInt16(baseKey.GetValue("UpdateOWADay", (int)UPDATEDAYS.EVERY_DAY));
                row[9] = Convert.ToInt16(baseKey.GetValue("UpdateOWAHour", 10));
                // The OWA-installed flag is never stored in the registry; it always reflects the
                // current configuration.
                row[10] = Configuration.OWAPluginInstalled;
                baseKey.Close();
            }
            else
            {
                row[0] = "http://download.updates.example/download/enterprise/";
                row[1] = true;
                row[2] = (int)UPDATEDAYS.EVERY_DAY;
                row[3] = 0;
                row[4] = true;
                row[5] = (int)UPDATEDAYS.EVERY_DAY;
                row[6] = 0;
                row[7] = true;
                row[8] = (int)UPDATEDAYS.EVERY_DAY;
                row[9] = 0;
                row[10] = Configuration.OWAPluginInstalled;
            }
            // The row is added without AcceptChanges, so it stays in the Added state.
            table.BeginLoadData();
            table.Rows.Add( row );
            table.EndLoadData();
            
            return dsResult;
        }

        /// <summary>
        /// sets new settings (values should be prefetched using GetSettings)
        /// </summary>
        /// <param name="newSettings"></param>
        public void SetSettings(DataSet newSettings)
        {
            // Writes the first UpdateSettings row back to the registry by column position, then
            // reloads the fields and rebuilds the timers. The minute fields and the OWA-installed
            // column are not written.
            RegistryKey baseKey = Registry.LocalMachine.OpenSubKey( SW_REGISTRY_ROOT, true );
            if ( null == baseKey )
            {
                // key was deleted, recreate it
                baseKey = Registry.LocalMachine.CreateSubKey( SW_REGISTRY_ROOT );
                // After the key is created, the method calls itself once; the second call finds
                // the key, opens it writable and does the actual writes.
                baseKey.Close();
                this.SetSettings( newSettings );
                return;
            }

            // Only row 0 of the UpdateSettings table is read, so the table must exist and hold at
            // least one row.
            DataTable table = newSettings.Tables["UpdateSettings"];
            DataRow row = table.Rows[0];
            // SetValue stores non-Int32 values as string data, and LoadSettings and GetSettings
            // read them through Convert, which parses that text back.
            baseKey.SetValue("UpdateCore", row[1]);	        // bool
            baseKey.SetValue("UpdateCoreDay", row[2]);       // DayOfWeek as short
            baseKey.SetValue("UpdateCoreHour", row[3]);      // short
            baseKey.SetValue("UpdateSEM", row[4]);	        // bool
            baseKey.SetValue("UpdateSEMDay", row[5]);        // DayOfWeek as short
            baseKey.SetValue("UpdateSEMHour", row[6]);       // short
            baseKey.SetValue("UpdateOWA", row[7]);	        // bool
            baseKey.SetValue("UpdateOWADay", row[8]);        // DayOfWeek as short
            baseKey.SetValue("UpdateOWAHour", row[9]);       // short
            // An empty URL leaves the stored UpdateUrl unchanged instead of clearing it.
            if ( 0 < Convert.ToString( row[0] ).Length )
            {
                baseKey.SetValue("UpdateUrl", row[0]);
            }
            baseKey.Flush();
            baseKey.Close();

            // Passing true rebuilds all timers so the new schedule takes effect at once.
            LoadSettings(true);
        }

        /// <summary>
        /// install OWA after intergration activation
        /// </summary>
        public void InstallOWA()
        {
            // Starts an OWA Release update with LCID 2057 through FireAndForget, without checking
            // here whether the OWA plugin is installed.
            UpdateDelegate d = new UpdateDelegate(Update);
            object[] args = new object[]{UpdateProductTypeEnum.OWA,
                                        UpdateTypeEnum.Release,
                                        2057 };
            
            AsyncHelper.FireAndForget(d, args);
        }

        /// <summary>
        /// installs SE COM Component
        /// </summary>
        public void ConfigureCOM()
        {
            // Get account credentials from repository
            IEngine engine = EngineBase.Current;
            // Loads and decrypts the service account the same way Update does for SEM, and starts
            // DoConfigureCOM through FireAndForget only when the account validates; otherwise it
            // does nothing. The fields keep the decrypted values either way.
            ISecurity security = engine.Security;
            DataSet dsCredentials = IDataManager.Current.GetUserAccountCredentials();
            DataTable table = dsCredentials.Tables[0];
            DataRow row = table.Rows[0];
            _username = security.AsymmetricDecryptString(row[0].ToString());
            _password = security.AsymmetricDecryptString(row[1].ToString());
            _domain = security.AsymmetricDecryptString(row[2].ToString());

            // Validate credentials
            if (engine.UserDirectory.ValidateCredentials(_username, _password, _domain))
            {
                // DoConfigureCOM reads _username, _password and _domain when it builds its
                // arguments, so those fields must be filled before this call.
                AsyncHelper.FireAndForget(new NoParamDelegate(DoConfigureCOM));
            }
        }

        #endregion Public interface
		#region Internal

		/// <summary>
		/// Builds the timers from the settings already loaded by the constructor or by SetSettings.
		/// </summary>
		public void Start()
        {
            ResetTimers();
        }

        /// <summary>
        /// Disposes all three timers and nulls their fields; Start or SetSettings builds them
        /// again.
        /// </summary>
        public void Stop()
        {
            if (null != _timerCoreUpdater)
            {
                StopTimer( ref _timerCoreUpdater );
            }
            if (null != _timerSEMUpdater)
            {
                StopTimer( ref _timerSEMUpdater );
            }
            if (null != _timerOWAUpdater)
            {
                StopTimer( ref _timerOWAUpdater );
            }
        }

        /// <summary>
        /// Taking the timer by ref lets it null the caller's field, so the stale instance is never
        /// reused after disposal.
        /// </summary>
        protected void StopTimer( ref TaskTimer timer )
        {
            if ( null != timer )
            {
                timer.Dispose();
                timer = null;
            }
        }

		#endregion Internal

        #region Protected members

        /// <summary>
        /// Under SyncObject, copies registry values into the fields, using the same defaults as
        /// GetSettings when a single value is missing. If the whole key is missing the fields keep
        /// their current values. The timers are rebuilt only when reset is true.
        /// </summary>
        protected void LoadSettings(bool reset)
        {
            lock (SyncObject)
            {
                RegistryKey baseKey;
                baseKey = Registry.LocalMachine.OpenSubKey(SW_REGISTRY_ROOT);
                if (null != baseKey)
                {
                    _bUpdateCore = Convert.ToBoolean(baseKey.GetValue("UpdateCore", true));
                    // The stored short is cast to UPDATEDAYS without a range check; ResetTimer
                    // handles values outside the named cases.
                    _updateCoreDay = (UPDATEDAYS)Convert.ToInt16(baseKey.GetValue("UpdateCoreDay", (int)UPDATEDAYS.EVERY_DAY));
                    _updateCoreHour = Convert.ToInt16(baseKey.GetValue("UpdateCoreHour", 0));
                    _bUpdateSEM = Convert.ToBoolean(baseKey.GetValue("UpdateSEM", true));
                    _updateSEMDay = (UPDATEDAYS)Convert.ToInt16(baseKey.GetValue("UpdateSEMDay", (int)UPDATEDAYS.EVERY_DAY));
                    _updateSEMHour = Convert.ToInt16(baseKey.GetValue("UpdateSEMHour", 0));
                    _bUpdateOWA = Convert.ToBoolean(baseKey.GetValue("UpdateOWA", true));
                    _updateOWADay = (UPDATEDAYS)Convert.ToInt16(baseKey.GetValue("UpdateOWADay", (int)UPDATEDAYS.EVERY_DAY));
                    _updateOWAHour = Convert.ToInt16(baseKey.GetValue("UpdateOWAHour", 10));
                    _updateUrl = Convert.ToString(baseKey.GetValue("UpdateUrl", "http://download.updates.example/download/enterprise/"));
                    baseKey.Close();
                }
                if (reset)
                {
                    ResetTimers();
                }
            }
        }

        /// <summary>
        /// Stops all three timers first, then creates one only for each enabled product. The OWA
        /// timer also requires the OWA plugin to be installed, matching the check in
        /// CheckForUpdates.
        /// </summary>
        protected void ResetTimers()
        {
            StopTimer( ref _timerCoreUpdater );
            StopTimer( ref _timerSEMUpdater );
            StopTimer( ref _timerOWAUpdater );

            if ( _bUpdateCore )
            {
                ResetTimer(ref _timerCoreUpdater, _updateCoreDay, _updateCoreHour, _updateCoreMinute, new System.Threading.TimerCallback( CoreUpdaterCallBack ));
            }
            if ( _bUpdateSEM )
            {
                ResetTimer(ref _timerSEMUpdater, _updateSEMDay, _updateSEMHour, _updateSEMMinute, new System.Threading.TimerCallback( SEMUpdaterCallBack ));
            }
            if (_bUpdateOWA && Configuration.OWAPluginInstalled)
            {
                ResetTimer(ref _timerOWAUpdater, _updateOWADay, _updateOWAHour, _updateOWAMinute, new System.Threading.TimerCallback( OWAUpdaterCallBack ));
            }
        }

        /// <summary>
        /// Replaces the given timer field with a new TaskTimer that fires at
        /// updateHour:updateMinute. The recurrence comes from updateDay: each weekday value maps to
        /// the matching weekday trigger.
        /// </summary>
        protected void ResetTimer( ref TaskTimer timer, UPDATEDAYS updateDay, short updateHour, short updateMinute, System.Threading.TimerCallback handler )
        {
            if (null != timer)
            {
                StopTimer( ref timer );
            }

            // This starting value is used only when updateDay matches none of the cases below, for
            // example a stored day of 9.
            TaskTimer.TriggerRecurrence recurring = TaskTimer.TriggerRecurrence.FIRE_EVERY;

            switch (updateDay)
            {
                case UPDATEDAYS.EVERY_DAY:
                    // Every day maps to a single firing; the callbacks re-create their timer after
                    // each run, which schedules the next one.
                    recurring = TaskTimer.TriggerRecurrence.FIRE_ONCE;
                    break;
                case UPDATEDAYS.SUNDAY:
                    recurring = TaskTimer.TriggerRecurrence.SUNDAY;
                    break;
                case UPDATEDAYS.MONDAY:
                    recurring = TaskTimer.TriggerRecurrence.MONDAY;
                    break;
                case UPDATEDAYS.TUESDAY:
                    recurring = TaskTimer.TriggerRecurrence.TUESDAY;
                    break;
                case UPDATEDAYS.WEDNESDAY:
                    recurring = TaskTimer.TriggerRecurrence.WEDNESDAY;
                    break;
                case UPDATEDAYS.THURSDAY:
                    recurring = TaskTimer.TriggerRecurrence.THURSDAY;
                    break;
                case UPDATEDAYS.FRIDAY:
                    recurring = TaskTimer.TriggerRecurrence.FRIDAY;
                    break;
                case UPDATEDAYS.SATURDAY:
                    recurring = TaskTimer.TriggerRecurrence.SATURDAY;
                    break;
            }

            // The handler is attached before Start so the first firing already reaches the
            // callback.
            timer = new TaskTimer(recurring, updateHour, updateMinute, false);
            timer.Handler = handler;
            timer.Start();
        }

        /// <summary>
        /// performs update following timer elabsed
        /// </summary>
        /// <param name="state"></param>
        protected void OWAUpdaterCallBack(object state)
        {
            // Under SyncObject, checks OWA integration before doing anything. If it is active and
            // the server offers an automatic Release update, the update runs synchronously. The
            // timer is always re-armed afterwards, whether or not an update ran.
            lock (SyncObject)
            {
                ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adShutdown,
                                             STATUS_TYPE.adInformation,
                                             "OWA updating timer elabsed");

                if (EngineBase.Current.CheckOWAIntegration())
                {
                    bool bAutoUpdateAvailable = false;
                    using (FileUpdater updater = new FileUpdater())
                    {
                        // Uses LCID 2057, like the other callbacks and InstallOWA; only Release
                        // entries with AutoUpdate set trigger an update, so release candidates and
                        // betas are never installed on a schedule.
                        foreach (PellaLor.Enterprise.Web.SEMConnect.UpdateResponseInfo update in updater.GetUpdateInfo(2057, PellaLor.Enterprise.Web.SEMConnect.ProductTypeEnum.OWAToolbarUpgrade))
                        {
                            if (PellaLor.Enterprise.Web.SEMConnect.UpdateTypeEnum.Release == update.UpdateType
                                && update.AutoUpdate)
                            {
                                bAutoUpdateAvailable = true;
                                break;
                            }
                        }
                    }
                    if (bAutoUpdateAvailable)
                    {
                        this.Update(UpdateProductTypeEnum.OWA, UpdateTypeEnum.Release, 2057);
                    }
                }
                // Re-arming inside the lock uses the current settings fields, so a change made by
                // SetSettings is picked up at the next firing.
                ResetTimer(ref _timerOWAUpdater, _updateOWADay, _updateOWAHour, _updateOWAMinute, new System.Threading.TimerCallback(OWAUpdaterCallBack));
            }
        }

        /// <summary>
        /// performs update following timer elabsed
        /// </summary>
        /// <param name="state"></param>
        protected void CoreUpdaterCallBack(object state)
        {
            // Same flow as the OWA callback without the integration check: log the firing, look
            // for an automatic Release update, run it synchronously, then re-arm the Core timer.
            lock (SyncObject)
            {
                ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adShutdown,
                                             STATUS_TYPE.adInformation,
                                             "Core updating timer elabsed");


                bool bAutoUpdateAvailable = false;
                using (FileUpdater updater = new FileUpdater())
                {
                    foreach (PellaLor.Enterprise.Web.SEMConnect.UpdateResponseInfo update in updater.GetUpdateInfo(2057, PellaLor.Enterprise.Web.SEMConnect.ProductTypeEnum.CoreUpgrade))
                    {
                        if (PellaLor.Enterprise.Web.SEMConnect.UpdateTypeEnum.Release == update.UpdateType 
                            && update.AutoUpdate )
                        {
                            bAutoUpdateAvailable = true;
                            break;
                        }
                    }
                }
                if ( bAutoUpdateAvailable )
                {
                    // The lock is already held here; Update takes it again on the same thread and
                    // runs the download and install before the timer is re-armed.
                    this.Update( UpdateProductTypeEnum.Core, UpdateTypeEnum.Release, 2057 );
                }
                ResetTimer(ref _timerCoreUpdater, _updateCoreDay, _updateCoreHour, _updateCoreMinute, new System.Threading.TimerCallback(CoreUpdaterCallBack));
            }
        }

        /// <summary>
        /// performs update following timer elabsed
        /// </summary>
        /// <param name="state"></param>
        protected void SEMUpdaterCallBack(object state)
        {
            // Same flow as the Core callback for SEM. The Update call it makes also loads and
            // validates the account credentials, and returns without installing if they are
            // invalid.
            lock (SyncObject)
            {
                ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adShutdown,
                                             STATUS_TYPE.adInformation,
                                             "SEM updating timer elabsed");

                bool bAutoUpdateAvailable = false;
                using (FileUpdater updater = new FileUpdater())
                {
                    foreach (PellaLor.Enterprise.Web.SEMConnect.UpdateResponseInfo update in updater.GetUpdateInfo(2057, PellaLor.Enterprise.Web.SEMConnect.ProductTypeEnum.SEMUpgrade))
                    {
                        if (PellaLor.Enterprise.Web.SEMConnect.UpdateTypeEnum.Release == update.UpdateType 
                            && update.AutoUpdate )
                        {
                            bAutoUpdateAvailable = true;
                            break;
                        }
                    }
                }
                if ( bAutoUpdateAvailable )
                {
                    this.Update( UpdateProductTypeEnum.SEM, UpdateTypeEnum.Release, 2057 );
                }
                ResetTimer(ref _timerSEMUpdater, _updateSEMDay, _updateSEMHour, _updateSEMMinute, new System.Threading.TimerCallback(SEMUpdaterCallBack));
            }
        }

        /// <summary>
        /// Under SyncObject, extracts the updater executable, its config and two libraries into
        /// TEMP. On success it starts the updater with /rc, plus the PostInstallation path and
        /// escaped credentials when all three are known. The process is started without waiting,
        /// and _updateInProgress stays set after a successful start.
        /// </summary>
        protected virtual void DoConfigureCOM()
        {
            try
            {
                lock (SyncObject)
                {
                    if (!_updateInProgress)
                    {
                        _updateInProgress = true;

                        ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adShutdown,
                                                     STATUS_TYPE.adOK,
                                                     "Configuring COM+ Component");

                        string sTemp = System.Environment.GetEnvironmentVariable("TEMP") + '\\';
                        string sInstDir = Configuration.InstallationPath + '\\';

                        // Each path already carries its own quote characters, since the names are
                        // later used as the process file name and in arguments.
                        string sCOMUpdater = "\"" + sTemp + "SEMUpgrade-CF35351B-C70A-4a8c-B8F2-BBB28D46D66C.exe\"";
                        string sCOMUpdaterConfig = "\"" + sTemp + "SEMUpgrade-CF35351B-C70A-4a8c-B8F2-BBB28D46D66C.exe.config\"";
                        string sCOMProcess = "\"" + sTemp + "SFProcess.dll\"";
                        string sCOMClusterLib = "\"" + sTemp + "Microsoft.COM.Cluster.dll\"";

                        bool bResult = false;
                        // The executable and its config are the same for both platforms; only the
                        // two libraries come from the x64 or x86 resource folder.
                        if (Configuration.Is64Bit)
                        {
                            // The && chain stops at the first resource that fails to extract, so
                            // later files are not written once one fails.
                            bResult = ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Resources.Update.sfOOPEngine.exe", sCOMUpdater)
                                   && ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Resources.Update.sfOOPEngine.exe.config", sCOMUpdaterConfig)
                                   && ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Resources.Update.x64.SFProcess.dll", sCOMProcess)
                                   && ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Resources.Update.x64.Microsoft.COM.Cluster.dll", sCOMClusterLib);
                        }
                        else
                        {
                            bResult = ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Resources.Update.sfOOPEngine.exe", sCOMUpdater)
                                   && ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Resources.Update.sfOOPEngine.exe.config", sCOMUpdaterConfig)
                                   && ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Resources.Update.x86.SFProcess.dll", sCOMProcess)
                                   && ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Resources.Update.x86.Microsoft.COM.Cluster.dll", sCOMClusterLib);
                        }

                        if (bResult)
                        {
                            string sArguments = "/rc";
                            // Credentials are added only when all three fields are non-null,
                            // meaning ConfigureCOM or an SEM update has filled them; otherwise
                            // only /rc is passed.
                            if ( null != this._username
                                && null != this._password
                                && null != this._domain )
                            {
                                // Each value is escaped before it goes inside its own pair of
                                // quotes, so embedded quotes or trailing backslashes cannot split
                                // the argument.
                                sArguments += String.Format( " \"{0}\\bin\\PostInstallation.exe\" \"{1}\" \"{2}\" \"{3}\"",
                                                                sInstDir,
                                                                EscapeArgument(this._username),
                                                                EscapeArgument(this._password),
                                                                EscapeArgument(this._domain) );
                            }
                            System.Diagnostics.Process updProc = new System.Diagnostics.Process();
                            updProc.EnableRaisingEvents = false;
                            updProc.StartInfo.FileName = sCOMUpdater;
                            updProc.StartInfo.Arguments = sArguments;
                            updProc.Start();
                        }
                        else
                        {
                            ExceptionManager.Publish(new Exception("Could not exctract update resource - update aborted"), 
                                                                                                 EXCEPTION_LOG_LEVEL.Important);
                            // A failed extraction is published as important and releases the flag
                            // so the operation can be tried again.
                            _updateInProgress = false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionManager.Publish(e);

                _updateInProgress = false;
            }
        }

        /// <summary>
        /// escapes a value placed inside a quoted command line argument
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeArgument(string value)
        {
            // Applies the Windows command-line quoting rules in two passes. First, any backslashes
            // before a quote are doubled and the quote is escaped: a\"b becomes a\\\"b. Then
            // trailing backslashes are doubled so they cannot escape the closing quote: x\ becomes
            // x\\.
            string escaped = System.Text.RegularExpressions.Regex.Replace(value, "(\\\\*)\"", "$1$1\\\"");
            return System.Text.RegularExpressions.Regex.Replace(escaped, "(\\\\+)$", "$1$1");
        }

        #endregion Protected members

        #region Const

        /// <summary>
        /// The weekday values 0 to 6 follow System.DayOfWeek numbering, and -1 stands for every
        /// day; ResetTimer maps these onto TaskTimer recurrences.
        /// </summary>
        public enum UPDATEDAYS : int { EVERY_DAY = -1, SUNDAY = 0, MONDAY = 1, TUESDAY = 2, WEDNESDAY = 3, THURSDAY = 4, FRIDAY = 5, SATURDAY = 6, }

        #endregion Const

        /// <summary>
        /// Picks the update file name for a product and, for beta, inserts Beta before the
        /// extension: SEMUpgrade.exe becomes SEMUpgradeBeta.exe.
        /// </summary>
        protected virtual string GetUpdateFilename(UpdateProductTypeEnum type, bool beta)
        {
            string updatefilename = null;
            string filenameending = "";
            switch (type)
            {
                case UpdateProductTypeEnum.Core:
                    updatefilename = "SEMSFSEUpgrade.exe";
                    break;
                case UpdateProductTypeEnum.SEM:
                    updatefilename = "SEMUpgrade.exe";
                    break;
                case UpdateProductTypeEnum.OWA:
                    updatefilename = "SEMOWA.exe";
                    break;
            }

            if (beta)
            {
                // Since filenameending is empty, this replaces .exe with Beta.exe.
                updatefilename = updatefilename.Replace(filenameending + ".exe", "Beta" + filenameending + ".exe");
            }

            return updatefilename;
        }

        #region IDispose Interface

        /// <summary>
        /// Stops the timers once and suppresses finalization; later calls see _disposed and do
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Only the explicit path, with disposing true, touches the timers, because during
        /// finalization they may already have been finalized themselves.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (null != _timerCoreUpdater)
                {
                    StopTimer( ref _timerCoreUpdater );
                }
                if (null != _timerSEMUpdater)
                {
                    StopTimer( ref _timerSEMUpdater );
                }
                if (null != _timerOWAUpdater)
                {
                    StopTimer( ref _timerOWAUpdater );
                }
            }
            _disposed = true;
        }

        #endregion IDispose Interface
    }
}
