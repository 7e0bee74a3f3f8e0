/*
 * Registers and removes the program's Exchange event sinks, SMTP handler and hub transport agent
 * through one SinkRegistration object, which is created lazily and then reused, and tracks
 * progress in an integration state. Integrate and RemoveIntegration run under the same lock. Each
 * builds the sync-save and SMTP-arrival registration data from the class constants and hands
 * per-store work to protected helpers, which wrap SinkRegistration calls with activity logging. A
 * finished Integrate leaves the state Integrated and a finished RemoveIntegration leaves it
 * NotIntegrated, whether or not individual steps failed, so WaitForIntegrationCompleted only
 * detects the end of an attempt. The ghost-registration methods use the same registration object
 * to list and delete stale registrations.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.DirectoryServices;
using System.Threading;
using System.Security.Principal;
using ADODB;
using Microsoft.Win32;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.Resources;
using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.Tools.COM;

namespace PellaLor.Enterprise.MailServer
{
	/// <summary>
	/// Responsible for integrating Exchange Event Manager Sinks to 
	/// the MS Exchange Server
	/// </summary>
	public class ExchangeIntegrator : IExchangeIntegrator
	{
        protected const string EXCHANGE_SINK_ONSAVE = "PellaLorAS";
        /// <summary>
        /// Used as the sink name of the sync-save registration data built by both Integrate and
        /// RemoveIntegration, so registration and removal refer to the same name.
        /// </summary>
        protected const string EXCHANGE_SINK_ONSYNCSAVE = "PellaLorSS";
        protected const string EXCHANGE_SINK_ONTIMER = "PellaLorST";
        /// <summary>
        /// Used as the sink name of the SMTP-arrival registration data in both Integrate and
        /// RemoveIntegration.
        /// </summary>
        protected const string EXCHANGE_SMTP_SINK_ONARRIVAL = "PellaLorSMTP";
		
		#region private member datastructures
		
        /// <summary>
        /// Goes NotIntegrated, InProgress, Integrated in Integrate, and RemovalInProgress,
        /// NotIntegrated in RemoveIntegration; the public IntegrationState setter can also change
        /// it outside the lock.
        /// </summary>
        protected INTEGRATION_STATE _integrationState = INTEGRATION_STATE.NotIntegrated;
        /// <summary>
        /// Created on first use by Integrate, RemoveIntegration, CheckGhostRegistrations or the
        /// parameterless RemoveGhostRegistrations, then reused. Until then SinkRegistrations
        /// returns null and the DataSet overload of RemoveGhostRegistrations does nothing.
        /// </summary>
        protected SinkRegistration _lRegistration  = null;
        protected bool mIsSMTPIntegrationDisabled = false;
        protected bool mIsPublicFoldersDisabled = false;

        /// <summary>
        /// Read only when _lRegistration is constructed, so changing it later has no effect on an
        /// existing registration object.
        /// </summary>
        protected bool _useExchangeDirectoryServer = true;
        /// <summary>
        /// Taken by Integrate and RemoveIntegration so the two never overlap on one instance;
        /// SyncObject exposes it so callers can hold the same lock.
        /// </summary>
        private readonly object _syncObject = new object();

        public object SyncObject => _syncObject;

        public bool UseExchangeDirectoryServer
        {
            get { return _useExchangeDirectoryServer; }
            set { _useExchangeDirectoryServer = value; }
        }

        #endregion
		
		#region public member status variables
		
		public DataSet SinkRegistrations
		{
			get
			{
				if( _lRegistration != null )
					return _lRegistration.IntegrationStatus;
				return null;
			}
		}

        public bool IsSMTPIntegrationDisabled
        {
            get { return mIsSMTPIntegrationDisabled; }
            set { mIsSMTPIntegrationDisabled = value; }
        }

        public bool IsPublicFoldersDisabled
        {
            get { return mIsPublicFoldersDisabled; }
            set { mIsPublicFoldersDisabled = value; }
        }

		public bool RemoveGhostRegistrations( DataSet ds)
		{
			if( _lRegistration != null )
			{
				// Only the first table and its first column are read, and each value is converted
				// to the registration name to remove; a DataSet with no tables makes the indexer
				// throw.
				DataTable dt = ds.Tables[ 0 ];
				if( dt.Rows.Count != 0 )
				{
					foreach( DataRow dRow in dt.Rows )
					{
						_lRegistration.RemoveRegistration( Convert.ToString( dRow[ 0 ] ) ); 				
					}
					// True means every row was passed on for removal, not that each removal
					// succeeded.
					return true;
				}
			}
			return false;
		}

		public StringCollection CheckGhostRegistrations()
		{
			// Lists ghost registrations without removing them, creating the registration object
			// first if needed.
			if( _lRegistration == null )
			{
				_lRegistration = new SinkRegistration( Configuration.ExchangeServerName, _useExchangeDirectoryServer );
			}
			return _lRegistration.GhostRegistrations;
		}
		/// <summary>
		/// removes all registrations of the injector
		/// whose exchange-folder content has been removed
		/// </summary>
		public bool RemoveGhostRegistrations()
		{
			// Never set to false, so the method returns true whenever it returns normally.
			bool bOk = true;
			if( _lRegistration == null )
			{
				_lRegistration = new SinkRegistration( Configuration.ExchangeServerName, _useExchangeDirectoryServer );
			}
			StringCollection al = _lRegistration.GhostRegistrations;
			if( al.Count != 0 )
			{
				foreach( string sName in al )
				{
					_lRegistration.RemoveRegistration( sName );
				}
			}
			return bOk;
		}

		#endregion

        #region Integration

        public INTEGRATION_STATE WaitForIntegrationCompleted()
        {
            // wait at most for 45 sec
            int wait = 90;
            // The decrement runs only while the state is not Integrated. Wait values 89 down to 1
            // each allow one 500 ms sleep, so at most 89 sleeps (44.5 s) happen before wait
            // reaches 0. The state is read without the lock, and after a timeout the returned
            // value can be InProgress or any other state.
            while (IntegrationState != INTEGRATION_STATE.Integrated &&
                   (wait = wait - 1) != 0)
            {
                Thread.Sleep(500);
            }
            return _integrationState;
        }

        public INTEGRATION_STATE IntegrationState
        {
            get { return _integrationState; }
            set { _integrationState = value; }
        }

		#region Handler Registrations

		/// <summary>
		/// 
		/// creates the sink objects and registers them in the Exchange Event Manager
		/// </summary>
		public bool Integrate( bool integrateMailbox, bool integratePublicFolder, bool integrateSMTP )
		{
			bool bOk = true;
		    lock( _syncObject )
			{
                try
                {
                    // Set inside the lock before any work, so callers polling IntegrationState see
                    // that an attempt is running.
                    _integrationState = INTEGRATION_STATE.InProgress;

                    ActivityLog.LogActivityEvent( ACTIVITY_TYPE.adUnspecified, STATUS_TYPE.adInformation,
					                        "Microsoft Exchange Integration Initializing" );


                    // This data serves mailbox registration, public-folder registration and, in
                    // the else branch below, public-folder removal.
                    SinkRegistration.SyncSaveRegistrationData onSyncSave = new SinkRegistration.SyncSaveRegistrationData(
                        EXCHANGE_SINK_ONSYNCSAVE, "PellaLor.SinkProcessor" );

                    SinkRegistration.SMTPOnArrivalRegistrationData onSMTPArrival = new SinkRegistration.SMTPOnArrivalRegistrationData(
                        EXCHANGE_SMTP_SINK_ONARRIVAL, "PellaLor.SMTPProcessor" );


                    if (_lRegistration == null)
                    {
                        _lRegistration = new SinkRegistration(Configuration.ExchangeServerName, _useExchangeDirectoryServer);
                    }
                    if (integrateMailbox && !IntegrateMailboxStorageHandlers(ref onSyncSave))
                    {
                        bOk = false;
                    }
                    // If public folders are not requested or are disabled, existing public-storage
                    // handlers are removed instead, so the disabled setting clears earlier
                    // registrations.
                    if (integratePublicFolder && !mIsPublicFoldersDisabled)
                    {
                        if (!IntegratePublicStorageHandlers(ref onSyncSave))
                        {
                            bOk = false;
                        }
                    }
                    else
                    {
                        RemovePublicStorageHandlers(ref onSyncSave);
                    }

                    if (integrateSMTP)
                    {
                        // On Exchange 2007 the SMTP sink is not used. A hub transport agent is
                        // registered instead, and only on a hub transport server with SMTP
                        // integration enabled; a failed agent registration is logged but leaves
                        // bOk true.
                        if (Configuration.ExchangeVersion == ExchangeServerVersion.Exchange2007)
                        {
                            if (Configuration.ExchangeIsHubTransport && !mIsSMTPIntegrationDisabled)
                            {
                                ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adUnspecified, STATUS_TYPE.adInformation,
                                                        "Registering Hub Transport Agent");
                                if (_lRegistration.RegisterExchangeV8Agent("SFExAgent",
                                   Configuration.AssemblyPath + "\\PellaLor.Enterprise.Exchange.v8.Agent.dll", "PellaLor.Enterprise.Exchange.v8.AntivirusAgentFactory"))
                                {
                                    ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adUnspecified, STATUS_TYPE.adInformation,
                                                            "Registering Hub Transport Agent Complete");
                                }
                                else
                                {
                                    ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adUnspecified, STATUS_TYPE.adError,
                                                            "Registering Hub Transport Agent Failed");
                                }
                            }
                        }
                        else
                        {
                            // Removal runs before registration and its result is ignored. With
                            // SMTP integration disabled the handler ends up unregistered; with it
                            // enabled the handler is registered afresh.
                            RemoveSMTPHandler(ref onSMTPArrival);
                            // if running on 2000 or xp SMTP service is mandatory, thus fail integration unless
                            // it is connected.
                            if ((!mIsSMTPIntegrationDisabled) && (!IntegrateSMTPHandler(ref onSMTPArrival)))
                            {
                                bOk = false;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception skips the remaining steps; it is logged and published, and the
                    // state below still becomes Integrated.
                    bOk = false;
                    ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adUnspecified, STATUS_TYPE.adError,
                                            ex.Message);
                    ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.Error);
                }
                // Set even after failures, so it marks the attempt as finished rather than
                // successful; the return value carries success.
                _integrationState = INTEGRATION_STATE.Integrated;
			}
			return bOk;
		}
		/// <summary>
		/// intregates only sink events associated with a storage (mailbox)
		/// takes a time because it has to query the active directory
		/// </summary>
		protected bool IntegrateMailboxStorageHandlers( ref SinkRegistration.SyncSaveRegistrationData lSyncRegistration )
		{
			bool bOk = true;
			ActivityLog.LogActivityEvent( ACTIVITY_TYPE.adUnspecified, STATUS_TYPE.adInformation,
					                "Registering Maibox Storages" );
			
			// Overwrites the initial true, so the result is exactly SinkRegistration's; the
			// completion message below is logged either way.
			bOk = _lRegistration.RegisterMailboxStorageHandlers( lSyncRegistration );
						
			ActivityLog.LogActivityEvent( ACTIVITY_TYPE.adUnspecified, STATUS_TYPE.adInformation,
					                "Registering Maibox Storages Complete" );
			return bOk;
		}

        /// <summary>
        /// intregates only sink events associated with a storage (public folders)
        /// takes a time because it has to query the active directory
        /// </summary>
        protected bool IntegratePublicStorageHandlers( ref SinkRegistration.SyncSaveRegistrationData lSyncRegistration )
        {
            bool bOk = true;

            bOk = _lRegistration.RegisterPublicStorageHandlers( lSyncRegistration );

            return bOk;
        }

        /// <summary>
        /// intregates only sink events associated with the SMTP service
        /// </summary>
        protected virtual bool IntegrateSMTPHandler( ref SinkRegistration.SMTPOnArrivalRegistrationData lSMTPRegistration )
        {
            bool bOk = true;
            ActivityLog.LogActivityEvent( ACTIVITY_TYPE.adUnspecified, STATUS_TYPE.adInformation,
                    "Registering SMTP Handler" );

            // Result comes straight from SinkRegistration; a failure is logged with information
            // status, not error.
            bOk = _lRegistration.RegisterSMTPHandler( lSMTPRegistration );

            if( bOk )
            {
                ActivityLog.LogActivityEvent( ACTIVITY_TYPE.adUnspecified, STATUS_TYPE.adInformation,
                    "Registering SMTP Handler Complete" );
            }
            else
            {
                ActivityLog.LogActivityEvent( ACTIVITY_TYPE.adUnspecified, STATUS_TYPE.adInformation,
                    "Registering SMTP Handler Failed" );
            }
            return bOk;
        }

        #endregion

		#region Integration Removal
		
		/// <summary>
		/// removes all integrated items from the Exchange Manager
		/// </summary>
		public void RemoveIntegration()
		{
		    lock( _syncObject )
			{
				// Nothing is removed while the state is NotIntegrated, so a call before any
				// Integrate, or a second call in a row, does nothing.
				if( _integrationState != INTEGRATION_STATE.NotIntegrated )
				{
					_integrationState = INTEGRATION_STATE.RemovalInProgress;
					try
					{
						ActivityLog.LogActivityEvent( ACTIVITY_TYPE.adUnspecified, STATUS_TYPE.adInformation,
							"Removing integration in Maibox Storages" );

                        SinkRegistration.SyncSaveRegistrationData onSyncSave = new SinkRegistration.SyncSaveRegistrationData(
                            EXCHANGE_SINK_ONSYNCSAVE, "PellaLor.SinkProcessor" );

                        SinkRegistration.SMTPOnArrivalRegistrationData onSMTPArrival = new SinkRegistration.SMTPOnArrivalRegistrationData(
                            EXCHANGE_SMTP_SINK_ONARRIVAL, "PellaLor.SMTPProcessor" );
						
						if( _lRegistration == null )
						{
							_lRegistration = new SinkRegistration( Configuration.ExchangeServerName, _useExchangeDirectoryServer );
						}

                        RemoveMailboxStorageHandlers( ref onSyncSave );
                        RemovePublicStorageHandlers( ref onSyncSave );
                        // The hub transport agent is removed on any Exchange 2007 hub transport
                        // server whatever IsSMTPIntegrationDisabled says, whereas registration
                        // checks that flag.
                        if (Configuration.ExchangeVersion == ExchangeServerVersion.Exchange2007)
                        {
                            if (Configuration.ExchangeIsHubTransport)
                            {
                                ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adUnspecified, STATUS_TYPE.adInformation, "Removing Hub Transport Agent");
                                _lRegistration.UnregisterExchangeV8Agent( "SFExAgent" );
                                ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adUnspecified, STATUS_TYPE.adInformation, "Removing Hub Transport Agent Complete");
                            }
                        }
                        else
                        {
                            ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adUnspecified, STATUS_TYPE.adInformation, "Removing SMTP Handler");
                            RemoveSMTPHandler(ref onSMTPArrival);
                            ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adUnspecified, STATUS_TYPE.adInformation, "Removing SMTP Handler Complete");
                        }
						
						// The inner try keeps a failure to stop the COM+ application from reaching
						// the outer handler; both handlers log and publish the same way.
						try
						{
							COMPlusHelper.StopPellaLorCOMPlus();
						}
						catch( Exception ex )
						{
							ActivityLog.LogActivityEvent( ACTIVITY_TYPE.adUnspecified, STATUS_TYPE.adError,
								ex.Message );

							ExceptionManager.Publish( ex, EXCEPTION_LOG_LEVEL.Error);
						}
					}
					catch( Exception ex )
					{
						ActivityLog.LogActivityEvent( ACTIVITY_TYPE.adUnspecified, STATUS_TYPE.adError,
							ex.Message );

						ExceptionManager.Publish( ex, EXCEPTION_LOG_LEVEL.Error);
					}
					// Reached after success or after either handler, so the state is NotIntegrated
					// even if some registrations were not removed.
					_integrationState = INTEGRATION_STATE.NotIntegrated;
				}
			}
		}
		
		/// <summary>
		/// removes only the storage-sink registrations
		/// </summary>
		protected bool RemoveMailboxStorageHandlers( ref SinkRegistration.SyncSaveRegistrationData lSyncRegistration )
		{
			bool bOk = true;
			ActivityLog.LogActivityEvent( ACTIVITY_TYPE.adUnspecified, STATUS_TYPE.adInformation,
				"Removing Maibox Storages" );
			
			// The unregistration result is not used, so this returns true; the null check matters
			// only for callers that have not created the registration object.
			if( _lRegistration != null )
			{
                _lRegistration.UnRegisterMailboxStorageHandlers( lSyncRegistration );
			}
			ActivityLog.LogActivityEvent( ACTIVITY_TYPE.adUnspecified, STATUS_TYPE.adInformation,
				"Removal of Maibox Storages Complete" );
			return bOk;
		}

        /// <summary>
        /// removes only the storage-sink registrations
        /// </summary>
        protected bool RemovePublicStorageHandlers( ref SinkRegistration.SyncSaveRegistrationData lSyncRegistration )
        {
            bool bOk = true;
            if( _lRegistration != null )
            {
                _lRegistration.UnRegisterPublicStorageHandlers( lSyncRegistration );
            }
            return bOk;
        }

        /// <summary>
        /// removes only the SMTP sink registration
        /// </summary>
        protected virtual bool RemoveSMTPHandler( ref SinkRegistration.SMTPOnArrivalRegistrationData lSMTPRegistration )
        {
            bool bOk = true;
            // With no registration object there is nothing to remove and the result is true;
            // otherwise the result is SinkRegistration's, which Integrate ignores.
            if( _lRegistration != null )
            {
                bOk = _lRegistration.UnRegisterSMTPHandler( lSMTPRegistration );
            }
            return bOk;
        }

        #endregion

        #endregion
    }
}
