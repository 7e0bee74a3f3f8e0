/*
 * Represents one directory user or mailbox built from values already read from Active Directory,
 * plus the per-user settings the product keeps in its own store. The constructor derives the
 * mailbox domain and alias from the primary SMTP address and classifies the mailbox server as
 * local or not. The filter, antivirus and toolbar switches live as bits in one USER_STATE value.
 * Each setter edits its bit, writes the whole user through IDataManager.Current.SetUserInformation
 * and stamps LastRefreshed. ExchangeServerInfo is a separate read-only record of an Exchange
 * server's path, name and type.
 */
using System;
using System.IO;

using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Enterprise.UserDirectory
{
	public class ActiveDirectoryUser : IUser, IDisposable
	{
		#region Fields

		private string   mSid 					= "";
		private string   mSamAccountName 		= "";
		private string   mFullname;
        private string   mExchangeAlias;

		private string   mMailboxDomain 		= "";
		private string   mDisplayname 			= "";
		
		private string[] mSMTPAddresses 		= new string[0];
		private string   mMailboxPrefixPath		= "";
		
		/// <summary>
		/// Bit set holding the filter, antivirus and toolbar switches; the properties and
		/// SetEnabledStatus read and edit it by masking.
		/// </summary>
		private USER_STATE mUserState;
		private USER_TYPE mUserType 				= USER_TYPE.USER_EXCHANGE_UNKNOWN;
		private bool      mHideFromAddressList 		= false;
		private MAILBOX_TYPE mMailboxType			= MAILBOX_TYPE.MAILBOX_TYPE_UNKNOWN;
		/// <summary>
		/// -1 means no user group is assigned; UserGroup resets every user to this value before
		/// reassigning groups.
		/// </summary>
		private int	      mUserGroupID				= -1;
		/// <summary>
		/// Stays at DateTime.MinValue until one of the persisting setters runs; the constructor
		/// does not set it.
		/// </summary>
		private DateTime  mLastRefreshed;
		private string    mInboxPath				= null;
		private bool      mAccountDisabled			= false;
		private string    mMailboxServer			= null;
		private string    mADSpath					= null;
		/// <summary>
		/// Derived from mMailboxServer by the MailboxServer setter and not assigned anywhere else.
		/// </summary>
		private TriState  mMailboxServerIsLocalServer = TriState.Undefined;
		private bool      mIncludeUser				= true;

 #endregion

 #region Constructors

		internal ActiveDirectoryUser(
			string pUniqueId, 
			string pUsername, 
			string pFullName,
			string pDisplayname,
			string pPrimarySMTP, 
			string[] pOtherSMTP, 
			string pMailAlias, 
			USER_TYPE userType,
			bool hideFromAddressList,
			USER_STATE state,
            MAILBOX_TYPE mailboxType,
			int userGroupID,
            bool accountDisabled,
            string mailServer,
            string adsPath,
            bool includeUser)
		{
			mSid 				= pUniqueId;
			mSamAccountName 	= pUsername;
			mFullname			= pFullName;
            mExchangeAlias      = pMailAlias;
			mDisplayname 		= pDisplayname;
		
			string[] smtpAddress = pPrimarySMTP.Split(new Char[]{'@'}, 2);
			if (smtpAddress.Length > 1)
			{
            	mMailboxDomain = smtpAddress[1];
                if (smtpAddress[0].ToLower() != mExchangeAlias.ToLower()) mExchangeAlias = smtpAddress[0].ToLower();
			}
			mSMTPAddresses 	= pOtherSMTP;
			mUserType			= userType;
			mHideFromAddressList = hideFromAddressList;
			mAccountDisabled = accountDisabled;
			mMailboxType		= mailboxType;
			mUserState			= state;
			mUserGroupID		= userGroupID;
            // Assigned through the property, not the field, so mMailboxServerIsLocalServer is
            // computed as well.
            MailboxServer       = mailServer;
            // Stored lower-cased; adsPath must not be null.
            this.mADSpath = adsPath.ToLower();
            mIncludeUser = includeUser;
		}

		/// <summary>
		/// Save all IUser settings to user store
		/// </summary>
        internal void SaveSettingsToDataStore()
        {
            this.SaveSettingsToDataStore(true);
        }

        internal void SaveSettingsToDataStore(bool reloadUserCache)
        {
            // Distribution lists and contacts are never written. reloadUserCache is passed through
            // to the store call, and the parameterless overload passes true.
            if ((this.mUserType != USER_TYPE.USER_DISTRIBUTIONLIST) && (this.mUserType != USER_TYPE.USER_CONTACT))
            {
                IDataManager.Current.SetUserInformation(this, reloadUserCache);
            }
        }

        #endregion

        #region Properties

        public bool IncludeUser
        {
            get { return this.mIncludeUser; }
        }

        public string ADSPath
        {
            get { return this.mADSpath; }
        }

        public DateTime LastRefreshed
        {
            get { return mLastRefreshed;}
        }

        public string UniqueID
		{
			get { return mSid;}
		}

		/// <summary>
		/// Username of mailbox
		/// </summary>
		public string MailboxUsername		
		{
			get { return mExchangeAlias;}
		}
		
		/// <summary>
		/// Domain of mailbox
		/// </summary>
		public string MailboxDomainName		
		{
			get { return mMailboxDomain;}
		}		
		
		/// <summary>
		/// Display name of user
		/// </summary>
		public string DisplayName			
		{
			get { return mDisplayname;}
		}
		
		/// <summary>
		/// Wether filter is enable for user
		/// </summary>
		public bool FilterEnabled			
		{
			get 
			{
				// True only when every bit of the flag value is set in mUserState.
				return (((int)this.mUserState & (int)USER_STATE.USER_STATE_FILTERENABLED)
					== (int)USER_STATE.USER_STATE_FILTERENABLED);
			}
			set 
			{
				// Setting ORs the bit in. Clearing subtracts the flag only when it is currently
				// set, which then removes exactly that bit and leaves the others intact. The whole
				// user is written to the store on every assignment, even if the bit did not
				// change.
				if(value == true)
				{
					this.mUserState |= USER_STATE.USER_STATE_FILTERENABLED;
				}
				else if(this.FilterEnabled == true)
				{
					this.mUserState -= USER_STATE.USER_STATE_FILTERENABLED;
				}

				IDataManager.Current.SetUserInformation(this);

				mLastRefreshed = DateTime.Now;
			}
		}
		
		
		/// <summary>
		/// Wether antivirus is enable for user
		/// </summary>
		public bool AntivirusEnabled		
		{
			get 
			{
				return (((int)this.mUserState & (int)USER_STATE.USER_STATE_ANTIVIRUSENABLED)
					== (int)USER_STATE.USER_STATE_ANTIVIRUSENABLED);
			}
			
			set 
			{
				
				// Same set, clear and persist pattern as FilterEnabled.
				if(value == true)
				{
					this.mUserState |= USER_STATE.USER_STATE_ANTIVIRUSENABLED;
				}
				else if(this.AntivirusEnabled == true)
				{
					this.mUserState -= USER_STATE.USER_STATE_ANTIVIRUSENABLED;
				}
				
				IDataManager.Current.SetUserInformation(this);
				mLastRefreshed = DateTime.Now;
			}
		}
		
		
		/// <summary>
		/// Wether mailbox is POP3, SMTP.
		/// </summary>
		public MAILBOX_TYPE MailboxType
		{
			get { return mMailboxType;}
			set
			{
				// Persists on every assignment and stamps LastRefreshed.
				mMailboxType = value;
				IDataManager.Current.SetUserInformation(this);
				mLastRefreshed = DateTime.Now;
			}
		}

		/// <summary>
		/// Username without mailbox domain (not full domain\username)
		/// </summary>
		public string Username				
		{
			get 
			{
				if ("" == mSamAccountName)
				{
					Expand();
				}
				return mSamAccountName;
			}
		}
		
		/// <summary>
		/// Full name of user
		/// </summary>
		public string Fullname				
		{
			get 
			{
				if ("" == mSamAccountName)
				{
					Expand();
				}
				return mFullname;
			}
		}
		
		/// <summary>
		/// SMTPAddresses that this mailbox is known by
		/// </summary>
		public string[] SMTPAdddresses		
		{ 
			get { return mSMTPAddresses;}
		}
		
		/// <summary>
		/// Wether toolbar is enable for user
		/// </summary>
		public bool ToolbarEnabled			
		{ 
			get 
			{
				return (((int)this.mUserState & (int)USER_STATE.USER_STATE_TOOLBARENABLED)
					== (int)USER_STATE.USER_STATE_TOOLBARENABLED);
			}
			set 
			{ 
				
				// Same set, clear and persist pattern as FilterEnabled.
				if(value == true)
				{
					this.mUserState |= USER_STATE.USER_STATE_TOOLBARENABLED;
				}
				else if(this.ToolbarEnabled == true)
				{
					this.mUserState -= USER_STATE.USER_STATE_TOOLBARENABLED;
				}
				
				IDataManager.Current.SetUserInformation(this);
				mLastRefreshed = DateTime.Now;
			}
        }
		
		/// <summary>
		/// UNC to the mailboxes Exchange 2000 MBXSTORE object.
		/// </summary>
		public string MailboxPrefixPath			
		{
			get{ return mMailboxPrefixPath;}
			// Plain storage; unlike the switch setters, this setter and InboxPath's do not write
			// to the store.
			set{ mMailboxPrefixPath = value;}
		}

		public USER_TYPE UserType
		{
			get { return mUserType;}
		}

		public bool HideFromAddressList
		{
			get { return mHideFromAddressList;}
		}
		public bool AccountDisabled
		{
			get{ return mAccountDisabled;}
		}

		public int UserGroupID
		{
			get { return mUserGroupID;}
			// Goes through SetUserGroupID with a cache reload, so the store is written only when
			// the ID actually changes.
			set{ SetUserGroupID(value, true);}
		}
		public string InboxPath
		{
			get { return mInboxPath;}
			set { mInboxPath = value;}
		}

        public string MailboxServer
        {
            get { return this.mMailboxServer; }
            set 
            { 
                this.mMailboxServer = value;
                // Null or empty gives Undefined. Otherwise a case-insensitive match with the
                // configured Exchange server name gives True and anything else gives False, so
                // "EXCH01" against a configured "exch01" gives True.
                if ((this.mMailboxServer == "") || (this.mMailboxServer == null))
                {
                    this.mMailboxServerIsLocalServer = TriState.Undefined;
                }
                else
                {
                    if (this.mMailboxServer.ToLower() == PellaLor.Enterprise.Configuration.ExchangeServerName.ToLower())
                    {
                        this.mMailboxServerIsLocalServer = TriState.True;
                    }
                    else
                    {
                        this.mMailboxServerIsLocalServer = TriState.False;
                    }
                }
            }
        }

        public TriState MailboxServerIsLocalServer
        {
            get { return this.mMailboxServerIsLocalServer; }
        }

 #endregion

		#region Methods
		
		/// <summary>
		/// Set the users enable status.
		/// </summary>
		/// <param name="filterEnabled"></param>
		/// <param name="antiviruEnabled"></param>
		/// <param name="toolbarEnabled"></param>
		public void SetEnabledStatus(bool filterEnabled, 
			bool antiviruEnabled, 
			bool toolbarEnabled)
		{

            this.SetEnabledStatus(filterEnabled, antiviruEnabled, toolbarEnabled, true);
		}

        /// <summary>
        /// Applies all three switches to mUserState and then writes the user once, rather than once
        /// per switch as the individual properties do; the three-argument overload reloads the user
        /// cache.
        /// </summary>
        public void SetEnabledStatus(bool filterEnabled, bool antiviruEnabled, bool toolbarEnabled, bool reloadUserCache)
        {
            if (filterEnabled == true)
            {
                this.mUserState |= USER_STATE.USER_STATE_FILTERENABLED;
            }
            else if (this.FilterEnabled == true)
            {
                this.mUserState -= USER_STATE.USER_STATE_FILTERENABLED;
            }

            if (antiviruEnabled == true)
            {
                this.mUserState |= USER_STATE.USER_STATE_ANTIVIRUSENABLED;
            }
            else if (this.AntivirusEnabled == true)
            {
                this.mUserState -= USER_STATE.USER_STATE_ANTIVIRUSENABLED;
            }

            if (toolbarEnabled == true)
            {
                this.mUserState |= USER_STATE.USER_STATE_TOOLBARENABLED;
            }
            else if (this.ToolbarEnabled == true)
            {
                this.mUserState -= USER_STATE.USER_STATE_TOOLBARENABLED;
            }

            IDataManager.Current.SetUserInformation(this, reloadUserCache);
            mLastRefreshed = DateTime.Now;
        }

		public void SetUserGroupID(int userGroupID, bool reloadUserCache)
		{
			// The new ID is stored even when unchanged, but the store is written only when it
			// differs. UserGroup passes false here while updating many users and reloads the cache
			// once at the end.
			bool changed = mUserGroupID != userGroupID;
			mUserGroupID = userGroupID;
			if(changed == true)
			{
				IDataManager.Current.SetUserInformation(this, reloadUserCache);
			}
		}

		/// <summary>
		/// Get information about Outlook/Exchange Toolbar account
		/// </summary>
		/// <param name="toolbarType"></param>
		/// <param name="accountID"></param>
		/// <param name="lastDayUsed"></param>
		/// <returns></returns>
	public bool GetToolbarUserCredentials(
		PellaLor.Enterprise.MailServer.ToolbarTypeEnum toolbarType,
		out int accountID,
		out DateTime lastDayUsed)
	{
		// Defaults are set first; the data store call, keyed by this user's UniqueID, supplies the
		// real values and the success flag.
		accountID = 0;
		lastDayUsed = DateTime.MinValue;
		return PellaLor.Enterprise.IDataManager.Current.GetToolbarUserCredentials(
			UniqueID, toolbarType, out accountID, out lastDayUsed);
	}

	/// <summary>
	/// Set the users toolbar credentials.
	/// </summary>
	/// <param name="toolbarType"></param>
	/// <param name="accountID"></param>
	/// <returns></returns>
	public bool SetToolbarUserCredentials(
		PellaLor.Enterprise.MailServer.ToolbarTypeEnum toolbarType,
		int accountID)
	{
		// Keyed by UniqueID, like the lookup above.
		return PellaLor.Enterprise.IDataManager.Current.SetToolbarUserCredentials(
			UniqueID, toolbarType, accountID);
	}

		private void Expand()
		{
		}



		#endregion
		
		#region IDisposable members
		/// <summary>
		/// Holds no unmanaged resources, so there is nothing to release.
		/// </summary>
		public void Dispose()
		{
		}
		#endregion
		#region Overrides
		public override string ToString()
		{
			// Mailbox and user types are printed by enum name; Enum.GetName returns null for a
			// value without a name, which prints as empty.
			return string.Format("UniqueID={0} ; MailboxUsername={1} ; MailboxDomainName={2} ; DisplayName={3} ; Fullname={4} ; InboxPath={5} ; MailboxType={6}, UserType={7}, FilterEnabled={8}, AntivirusEnabled={9}, ToolbarEnabled={10}",
				UniqueID, MailboxUsername, MailboxDomainName,
				DisplayName, Fullname, InboxPath,
				Enum.GetName(typeof(MAILBOX_TYPE), MailboxType),
				Enum.GetName(typeof(USER_TYPE), UserType),
				FilterEnabled, AntivirusEnabled, ToolbarEnabled);
		}
		
		public override int GetHashCode()
		{
			// The hash depends only on the SID, so it stays stable while settings change; mSid
			// must not be null.
			return mSid.GetHashCode();
		}

		#endregion
	}

	#region Class ExchangeInfo
	/// <summary>
	/// Immutable description of an Exchange server; the private parameterless constructor leaves
	/// the internal three-argument one as the only way for other code to create an instance.
	/// </summary>
	public class ExchangeServerInfo : IExchangeServerInfo
	{
		string _path;
		string _server;
		ExchangeServerType _type;
		private ExchangeServerInfo() {}

		internal ExchangeServerInfo(string path, string server, ExchangeServerType type)
		{
			_path = path;
			_server = server;
			_type = type;
		}

		#region IExchangeServerInfo members
		public string Path
		{
			get{return _path;}
		}
		public string Server
		{
			get{ return _server;}
		}
		public ExchangeServerType ServerType
		{
			get{ return _type;}
		}
		#endregion
	}
	#endregion ExchangeInfo
}
