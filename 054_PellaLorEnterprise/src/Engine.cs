using System;
using System.IO;
using System.Data;
using System.Diagnostics;

using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Filters;
using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.Tools.Network;
using PellaLor.Enterprise.Tools.IO;
using PellaLor.Enterprise.MailServer;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.Data.SQLite;

namespace PellaLor.Enterprise
{
	/// <summary>
	/// The class that represents the engine.
	/// </summary>
	public class Engine : EngineBase, IDisposable
	{
		/// <summary>
		/// Holds an object that implements the IATUD interface.
		/// </summary>
		private IUserDirectory _userDirectory; 
		private IGroupDirectory _groupDirectory; 
		private IDomainDirectory _domainDirectory; 
		private IExchangeDirectory _exchangeDirectory; 

		/// <summary>
		/// Holds an object that implements the IAUG interface.
		/// </summary>
		private IUserGroup _userGroupDirectory;

		/// <summary>
		/// A override flag used for shutting down the engine.
		/// </summary>
		private bool _stopping = false;
		
		/// <summary>
		/// License object
		/// </summary>
		private License _license = null;

		private ISecurity _security;

		/// <summary>
		/// int.MinValue means no account ID has been loaded or created yet.
		/// </summary>
		private int _pellalorCommunityCoreAccountID = int.MinValue;

		internal Engine()
		{
			// The test data manager is created first so that IDataManager.Current refers to it
			// before the cast below.
			new DataManagerTest();
			Engine.Current = this;

			//-------------------------------------------------------------------------
			// Backup & switch database file for test purposes
			try
			{
				// The live database is copied to a .bak file, overwriting any older copy. The test
				// provider is then pointed at that copy so that tests leave the live file
				// untouched.
				string origPath = Path.Combine(Configuration.InstallationPath, @"db\SQLite\sem.dat");
				if (File.Exists(origPath))
					File.Copy(origPath, origPath + ".bak", true);
				
				// Any failure here, including a failed cast, is swallowed. The engine then goes on
				// using whatever database the provider already had.
				DataManagerTest dmt = (DataManagerTest)IDataManager.Current;
				string origDbName = ((SQLiteDataProviderTest)(dmt.CurrentTestProvider)).DatabaseName;

				string newDbName = @"sem.dat.bak";
				((SQLiteDataProviderTest)(dmt.CurrentTestProvider)).DatabaseName = newDbName;
			}
			catch (Exception)
			{
			}
			//-------------------------------------------------------------------------

			ActiveDirectory ad = new ActiveDirectory();
			_userDirectory = ad;
			_groupDirectory = ad;
			_domainDirectory = ad;
			_exchangeDirectory = ad;
			_userGroupDirectory = new UserGroup();

			_security = new Security();

			// The test flag is set before License.Current is read so that the license object is
			// created in test mode.
			License.IsTest = true; // engine is inside execution test sterile environment
			_license = License.Current;

			DateTime lastUseTime = DateTime.MinValue;
			// When no stored credentials exist, a new account ID is requested. It is stored only
			// if it is positive, so a failed creation is asked for again on the next start.
			if (!IDataManager.Current.GetToolbarUserCredentials(
				Configuration.Identity,
				ToolbarTypeEnum.SEMEngine,
				out _pellalorCommunityCoreAccountID,
				out lastUseTime))
			{
				_pellalorCommunityCoreAccountID = License.Current.CreateToolbarAccountID(Configuration.Identity,
					Configuration.MachineKey,
					ToolbarTypeEnum.SEMEngine);
				if (_pellalorCommunityCoreAccountID > 0)
					IDataManager.Current.SetToolbarUserCredentials(
						Configuration.Identity,
						ToolbarTypeEnum.SEMEngine,
						_pellalorCommunityCoreAccountID);
			}
		}

		/// <summary>
		/// The finalizer calls Dispose, and Dispose does not suppress finalization. Dispose can
		/// therefore run twice, once explicitly and once from the finalizer.
		/// </summary>
		~Engine()
		{
			this.Dispose();
		}


		#region Engine public class interface

		#region Implementation of the abstract base members

		/// <summary>
		/// used to start the engine. 
		/// </summary>
		public override void Start()
		{
		}

		/// <summary>
		/// The test engine always reports OWA integration as present.
		/// </summary>
		public override bool CheckOWAIntegration()
		{
			return true;
		}
		public override void RemoveOWA()
		{
		}

		public override void RestartService()
		{
		}

        public override void ProcessClientMessages(string pFilterGUID, string pMessage, ref IMailMessage pMessageData)
        {
 
        }

		public override void SetFilterSettings(string pFilterGuid, int userGroupID, DataSet pFilterSettings)
		{
		}

		public override void SetFilterOrdering(string[] filterGUIDs)
		{
		}

		public override void ReloadFilterConfiguration()
		{
		}

        public override DataSet GetProductKeys()
		{
			return null;
		}

		public override DataSet GetSettings()
		{
			return null;
		}

		public override void SetSettings(DataSet pSettings)
		{
		}


		/// <summary>
		/// Returns the community account ID of the engine
		/// </summary>
		public override int PellaLorCommunityCoreAccountID
		{
			get
			{
				return _pellalorCommunityCoreAccountID;
			}
		}


		/// <summary>
		/// Return true when in limbo
		/// </summary>
		public override bool InLimbo
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// This function returns the IUpdater interface for the engine.
		/// This function can therefore only be called from the main process.
		/// </summary>
		public override IUpdater UpdateEngine
		{
			get
			{
				// A new updater is fetched from the factory on every read and is not cached.
				return UpdaterFactory.GetUpdater();
			}
		}

		/// <summary>
		/// This property get the IAUD interface for the engine.
		/// This function can therefore only be called from the main process.
		/// </summary>
		public override IUserDirectory UserDirectory
		{
			get { return _userDirectory; }
			// The setter replaces only the user directory. The group, domain and Exchange
			// directories keep the ActiveDirectory instance set in the constructor.
			set { this._userDirectory = value; }
		}

		public override IGroupDirectory GroupDirectory
		{
			get { return _groupDirectory; }
		}

		public override IDomainDirectory DomainDirectory
		{
			get { return _domainDirectory; }
		}


		public override IExchangeDirectory ExchangeDirectory
		{
			get { return _exchangeDirectory; }
		}

		/// <summary>
		/// This property get the IAUG interface for the engine.
		/// This function can therefore only be called from the main process.
		/// </summary>
		public override IUserGroup UserGroupDirectory
		{
			get
			{
				Debug.Assert(null != _userGroupDirectory, "_userGroupDirectory can not be null");
				return _userGroupDirectory;
			}
		}

        /// <summary>
        /// This property get the ISecurity interface for the engine.
        /// This function can therefore only be called from the main process.
        /// </summary>
	    public override ISecurity Security
	    {
	        get { return _security; }
	    }

	    /// <summary>
		/// What to do when the engine is asked to shut down.
		/// </summary>
		public override void Stop()
		{
			// This only sets the flag; nothing in this class reads it.
			this._stopping = true;
		}

		public override IMessageInfoCache MessageInfoCache
		{
			get { return null; }
		}
    public override void FilterMessage(ref IMailMessage message, bool async)
    {
    }

    public override FILTER_RESPONSE ProcessMessage(ref IMailMessage message)
    {
		// The test engine never filters; every message gets adUnknown.
		return FILTER_RESPONSE.adUnknown;
    }

		public override IMailProcessor SMTPProcessor
		{
			get
			{
				return null;
			}
		}

		public override IMailServer MailServer
		{
			get { return null; }
			// Assignments are ignored, and the getter always returns null.
			set { ;}
		}

		#endregion

        public override string GetFilterAdminFullname(string filterGuid)
        {
            return null;
        }
        /// <summary>
		/// This function gets all the active product keys
		/// </summary>
		/// <returns>collection of all the active product keys</returns>
		public override DataSet GetActiveProductKeys()
		{
			return null;
		}
		/// <summary>
		/// This function gets all the settings that are set in the filter
		/// </summary>
		/// <param name="filterGuid"></param>
		public override DataSet GetFilterSettings(string filterGuid, int userGroupID)
		{ 
			return null;
		}

		/// <summary>
		/// Get the loaded filter module information/
		/// </summary>
		/// <returns></returns>
		public override DataSet GetLoadedFilterModuleInformation
		{
			get
			{
				return null;
			}
		}

    public override void Dispose()
    {
		// The license is released before the data manager, and the shared data manager instance is
		// disposed as well.
		if(_license != null)
			_license.Dispose();

		IDataManager dm = IDataManager.Current;
		if(dm != null)
			dm.Dispose();
			

		// remove test db
		FileUtilities.DeleteFile(Path.Combine(Configuration.InstallationPath, @"bin\sem.dat.bak"));
    }

	/// <summary>
	/// Clears the cache 
	/// </summary>
	public override void ClearCache()
	{
	}

	#endregion
	}
}
