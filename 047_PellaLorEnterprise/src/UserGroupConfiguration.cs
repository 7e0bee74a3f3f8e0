/*
 * Holds per-user-group settings backed by IDataManager under the key path UserGroup\<id>\Settings:
 * default language, post-processing actions and redirect mailboxes for three channels, toolbar
 * text, money-saved figures, and per-module filter DataSets under UserGroup\<id>\Filters\<module>.
 * The toolbar image is kept as a file on disk. Instances come from GetUserGroupConfiguration,
 * which keeps one object per group ID in a static map. Group -1 is the default, and any other
 * group is seeded from it on first request. Getters load lazily, treating a sentinel field value
 * (-1, 0, null or "[NULL]") as not yet read and substituting a built-in default when the store has
 * nothing, while every setter updates the field and writes through to the store at once.
 */
using System;
using System.Data;
using System.Collections.Specialized ;
using PellaLor.Enterprise.MailServer;
using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Enterprise
{
	public class UserGroupConfiguration : IUserGroupConfiguration
	{

		/// <summary>
		/// Sentinel for the toolbar strings, compared by value; a stored value that is literally
		/// "[NULL]" would never stick and would be re-read from the store on every access.
		/// </summary>
		private const string		STRING_UNINITIALIZED = "[NULL]";

		/// <summary>
		/// Static cache shared by every caller, keyed by group ID (the default group sits under
		/// -1), so each group gets a single instance for the life of the process.
		/// </summary>
		private static HybridDictionary _configurationMap = new HybridDictionary () ;

		private int						_userGroupID							= 	-1;

		/// <summary>
		/// Per-instance cache of filter DataSets keyed by module GUID string; only non-null
		/// DataSets are put here.
		/// </summary>
		private HybridDictionary _filterConfiguration = new HybridDictionary() ;

		/// <summary>
		/// -1 means not yet read; DefaultLanguage loads it on the next get.
		/// </summary>
		private int						_defaultLanguage						= 	-1;

		/// <summary>
		/// 0 means not yet read for all three action fields, so an action stored as 0 is fetched
		/// from the store again on every get.
		/// </summary>
		private	POSTPROCESSING_ACTION	_postProcessing							=	0;
		private	POSTPROCESSING_ACTION	_pop3PostProcessing						=	0;
		private	POSTPROCESSING_ACTION	_mobilePostProcessing					=	0;

		/// <summary>
		/// null means not yet read; the getters turn a missing stored value into "" (or "** SPAM
		/// **" for the sink-block subjects), so after loading these are non-null.
		/// </summary>
		private	string					_postProcessingRedirectMailboxUserID	=	null;
		private string					_pop3PostProcessingSinkBlockSubject		= 	null;
		private	string					_pop3PostProcessingRedirectMailboxUserID= 	null;
		private string					_mobilePostProcessingSinkBlockSubject	= 	null;
		private	string					_mobilePostProcessingRedirectMailboxUserID = null;

		// toolbar 
		private string	_toolbarImgUrl			= STRING_UNINITIALIZED;
		private string	_toolbarMessage			= STRING_UNINITIALIZED;
		private string	_toolbarMessageUrl		= STRING_UNINITIALIZED;
		/// <summary>
		/// Cache for the encoded toolbar image; Reset leaves it alone, and only SetSEMToolbarImage
		/// sets it back to the sentinel.
		/// </summary>
		private string	_toolbarImgBase64		= STRING_UNINITIALIZED;

		/// <summary>
		/// -1 means not yet read; a stored ratio of exactly -1 is therefore re-read on every
		/// access.
		/// </summary>
		private float		_moneySavedRatio		= -1;
		private	string	_moneySavedCurrencySymbol	= null;

		private UserGroupConfiguration ()
		{}

		/// <summary>
		/// _userGroupID must be assigned before Reset, because every getter that Reset calls builds
		/// its store key path from it.
		/// </summary>
		private UserGroupConfiguration ( int userGroupID )
		{
			_userGroupID = userGroupID ;
			this.Reset () ;
		}

		/// <summary>
		/// Builds the settings for a new group from the default group. Only values that the group
		/// has not stored yet are copied; every assignment goes through a property setter, so each
		/// copied value is also written under the new group's key.
		/// </summary>
		private static IUserGroupConfiguration Copy ( int userGroupID , IUserGroupConfiguration copySettingsFromThisConfiguration )
		{
			UserGroupConfiguration userGroupConfiguration ;
			userGroupConfiguration = new UserGroupConfiguration ( userGroupID ) ;

			// The new instance has already been loaded from the store by its constructor; IsStored
			// asks the store directly so that a value the group really owns is never overwritten
			// by the default group's value.
			if ( !userGroupConfiguration.IsStored ( "defaultlanguage" ) )
				userGroupConfiguration.DefaultLanguage				=	copySettingsFromThisConfiguration.DefaultLanguage ;
			//PostProcessing
			if ( !userGroupConfiguration.IsStored ( "PostProcessing" ) && ( copySettingsFromThisConfiguration.PostProcessingAction & POSTPROCESSING_ACTION.POSTPROCESSING_ENABLED ) !=
				copySettingsFromThisConfiguration.PostProcessingAction )
			{
				userGroupConfiguration.PostProcessingAction			=	copySettingsFromThisConfiguration.PostProcessingAction ;
				userGroupConfiguration.PostProcessingRedirectMailboxUserID	=	copySettingsFromThisConfiguration.PostProcessingRedirectMailboxUserID ;
			}
			if ( !userGroupConfiguration.IsStored ( "Pop3PostProcessing" ) && ( copySettingsFromThisConfiguration.Pop3PostProcessingAction & POSTPROCESSING_ACTION.POSTPROCESSING_ENABLED ) !=
				copySettingsFromThisConfiguration.Pop3PostProcessingAction )
			{
				userGroupConfiguration.Pop3PostProcessingAction		=	copySettingsFromThisConfiguration.Pop3PostProcessingAction ;
				userGroupConfiguration.Pop3PostProcessingRedirectMailboxUserID	=	copySettingsFromThisConfiguration.Pop3PostProcessingRedirectMailboxUserID ;
			}
			//Mobile
			if ( !userGroupConfiguration.IsStored ( "MobilePostProcessing" ) && ( copySettingsFromThisConfiguration.MobilePostProcessingAction & POSTPROCESSING_ACTION.POSTPROCESSING_ENABLED ) !=
				copySettingsFromThisConfiguration.MobilePostProcessingAction )
			{
				userGroupConfiguration.MobilePostProcessingAction				= copySettingsFromThisConfiguration.MobilePostProcessingAction ;
				userGroupConfiguration.MobilePostProcessingRedirectMailboxUserID	= copySettingsFromThisConfiguration.MobilePostProcessingRedirectMailboxUserID ;
			}

			//MoneySaved
			if ( !userGroupConfiguration.IsStored ( "moneySavedRatio" ) )
				userGroupConfiguration.MoneySaveRatio				= copySettingsFromThisConfiguration.MoneySaveRatio ;
			if ( !userGroupConfiguration.IsStored ( "moneySavedCurrencySymbol" ) )
				userGroupConfiguration.MoneySavedCurrencySymbol		= copySettingsFromThisConfiguration.MoneySavedCurrencySymbol ;

			return userGroupConfiguration ;
		}

		// True when this group has its own value for the key under "Settings".
		private bool IsStored ( string key )
		{
			// For group 7 the path is "UserGroup\7\Settings"; a null from the store, not an empty
			// string, is what counts as not stored.
			return IDataManager.Current.GetConfigurationValue ( @"UserGroup\" + _userGroupID + @"\Settings" , key ) != null ;
		}

		/// <summary>
		/// Reset this object's cache and reload the settings from the database.
		/// A call to reset will synchronize the cache in this object with whatever is
		/// in the DB (before we start setting them manually via our API). This will insure consistency 
		/// since clients modify only the db anyway.
		/// </summary>
		private void Reset ()
		{
			// Putting every field back to its sentinel first is what makes the property reads
			// below go to the store instead of returning stale cached values.
			_defaultLanguage = -1 ;

			_postProcessing = 0 ;
			_pop3PostProcessing = 0 ;
			_mobilePostProcessing = 0 ;

			_postProcessingRedirectMailboxUserID = null ;
			_pop3PostProcessingSinkBlockSubject = null ;
			_pop3PostProcessingRedirectMailboxUserID = null ;
			_mobilePostProcessingSinkBlockSubject = null ;
			_mobilePostProcessingRedirectMailboxUserID = null ;

			_toolbarImgUrl = STRING_UNINITIALIZED ;
			_toolbarMessage = STRING_UNINITIALIZED ;
			_toolbarMessageUrl = STRING_UNINITIALIZED ;

			_moneySavedRatio = -1 ;
			_moneySavedCurrencySymbol = null ;

			// THIS WILL CAUSE THE 'LAZY LOAD' BEHAVIOR TO BE ABLE 
			// TO READ THESE VARIABLES NEXT TIME.
			_defaultLanguage								=	DefaultLanguage ;
			_postProcessing									=	PostProcessingAction ;
			_pop3PostProcessing								=	Pop3PostProcessingAction ;
			_mobilePostProcessing							=	MobilePostProcessingAction ;

			_postProcessingRedirectMailboxUserID			=	PostProcessingRedirectMailboxUserID ;
			_pop3PostProcessingSinkBlockSubject				=	Pop3PostProcessingSinkBlockSubject ;
			_pop3PostProcessingRedirectMailboxUserID		=	Pop3PostProcessingRedirectMailboxUserID ;
			_mobilePostProcessingSinkBlockSubject			=	MobilePostProcessingSinkBlockSubject ;
			_mobilePostProcessingRedirectMailboxUserID		=	MobilePostProcessingRedirectMailboxUserID ;

		}


		#region IUserGroupConfiguration Members

		public static UserGroupConfiguration GetUserGroupConfiguration ( int userGroupID ) 
		{
			// the default one
			if ( userGroupID == int.MinValue ) 
			{
				// int.MinValue is accepted as another way of asking for the default group.
				userGroupID = -1 ;
			}
			IUserGroupConfiguration retUserGroupConfiguration = null ;
			retUserGroupConfiguration = _configurationMap[ userGroupID ] as IUserGroupConfiguration ;
			if ( retUserGroupConfiguration == null ) 
			{
				if ( userGroupID == -1 ) 
				{
					retUserGroupConfiguration = new UserGroupConfiguration (-1) ;
				}
				else
				{
					// Non-default groups are built from the default group, which this recursive
					// call creates and caches first if needed; the recursion goes only one level
					// deep because -1 takes the other branch.
					retUserGroupConfiguration = Copy ( userGroupID , GetUserGroupConfiguration ( -1 ) ) ;
				}
				// Cached so that Copy runs at most once per group; later calls return this same
				// object without touching the store.
				_configurationMap[ userGroupID ] = retUserGroupConfiguration ;
			}
			return ( UserGroupConfiguration ) retUserGroupConfiguration ;
		}

		public int DefaultLanguage
		{
			get
			{
				if ( _defaultLanguage == -1 )
				{
					// IF THE VALUE IS NEGATIVE, WE NEED TO READ FROM THE DB
					object result = IDataManager.Current.GetConfigurationValue ( @"UserGroup\" + _userGroupID + @"\Settings" , "defaultlanguage" ) ;
					// A missing store value gives 2057; a stored value of -1 cannot be cached and
					// causes a store read on each get.
					_defaultLanguage = result == null ? 2057 : Convert.ToInt32 ( result ) ;
				}
				return _defaultLanguage;
			}
			set
			{
				// WRITE THE VALUE TO THE DB!
				_defaultLanguage = value ;
				IDataManager.Current.SetConfigurationValue ( @"UserGroup\" + _userGroupID + @"\Settings" , "defaultlanguage" , _defaultLanguage ) ;	
			}
		}
		/// <summary>
		/// Builds a one-table, one-row DataSet for editing: for each of the three channels, the
		/// action as an int, the redirect user ID and that user's mailbox name.
		/// </summary>
		public DataSet GetPostProcessing ()
		{
			DataSet ret = new DataSet ();
			DataTable dt	= ret.Tables.Add ( "PostProcessing" ) ;

			dt.BeginInit ();
			dt.Columns.Add ( "PostProcessingAction" , Type.GetType ( "System.Int32" ) ) ;
			dt.Columns.Add ( "RedirectMailboxUserID" , Type.GetType ( "System.String" ) ) ;
			dt.Columns.Add ( "RedirectMailboxUsername" , Type.GetType ( "System.String" ) ) ;
			dt.Columns.Add ( "Pop3PostProcessingAction" , Type.GetType ( "System.Int32" ) ) ;
			dt.Columns.Add ( "Pop3RedirectMailboxUserID" , Type.GetType ( "System.String" ) ) ;
			dt.Columns.Add ( "Pop3RedirectMailboxUsername" , Type.GetType ( "System.String" ) ) ;
			dt.Columns.Add ( "MobilePostProcessingAction" , Type.GetType ( "System.Int32" ) ) ;
			dt.Columns.Add ( "MobileRedirectMailboxUserID" , Type.GetType ( "System.String" ) ) ;
			dt.Columns.Add ( "MobileRedirectMailboxUsername" , Type.GetType ( "System.String" ) ) ;
			
			dt.EndInit () ;
			dt.AcceptChanges () ;

			// Column order (0–8) is the contract with SetPostProcessing, which reads the same
			// positions by index.
			DataRow dr = dt.NewRow () ;
			dr [ 0 ]	= Convert.ToInt32 ( PostProcessingAction ) ;
			dr [ 1 ]	= PostProcessingRedirectMailboxUserID ;
			// The name lookup runs only for a non-empty ID; an empty ID or an ID the user
			// directory cannot resolve both give "" in the name column.
			if ( PostProcessingRedirectMailboxUserID.Length != 0 )
			{
					IUser user = EngineBase.Current.UserDirectory.GetUserFromUniqueID ( PostProcessingRedirectMailboxUserID ) ;
				if ( user != null)
				{
					dr [ 2 ]	= user.MailboxUsername ;
				}
				else
				{
					dr [ 2 ]	= "" ;
				}
			}
			else
			{
				dr [ 2 ]	= "" ;
			}
			
			dr [ 3 ]	= Convert.ToInt32 ( Pop3PostProcessingAction ) ;
			dr [ 4 ]	= Pop3PostProcessingRedirectMailboxUserID ;
			if ( Pop3PostProcessingRedirectMailboxUserID.Length != 0 )
			{
				IUser user = EngineBase.Current.UserDirectory.GetUserFromUniqueID ( Pop3PostProcessingRedirectMailboxUserID ) ;
				if ( user != null)
				{
					dr [ 5 ]	= user.MailboxUsername ;
				}
				else
				{
					dr [ 5 ]	= "" ;
				}
			}
			else
			{
				dr [ 5 ]	= "" ;
			}
			
			dr [ 6 ]	= Convert.ToInt32 ( MobilePostProcessingAction ) ;
			dr [ 7 ]	= MobilePostProcessingRedirectMailboxUserID ;
			if ( MobilePostProcessingRedirectMailboxUserID.Length != 0 )
			{
				IUser user = EngineBase.Current.UserDirectory.GetUserFromUniqueID ( MobilePostProcessingRedirectMailboxUserID ) ;
				if ( user != null)
				{
					dr [ 8 ]	= user.MailboxUsername ;
				}
				else
				{
					dr [ 8 ]	= "" ;
				}
			}
			else
			{
				dr [ 8 ]	= "" ;
			}
			
	

			// The row is added and then accepted, so the returned row has Unchanged state.
			dt.BeginLoadData () ;
			dt.Rows.Add ( dr ) ;
			dt.EndLoadData () ;
			dt.AcceptChanges () ;

			return ret ;
		}

		/// <summary>
		/// Reads only the first row of the first table by column position. The username columns 2,
		/// 5 and 8 are ignored, and each of the six assignments writes straight through to the
		/// store.
		/// </summary>
		public void SetPostProcessing ( DataSet ds ) 
		{
			DataRow dr = ds.Tables [ 0 ].Rows [ 0 ] ;			
			PostProcessingAction						=	(POSTPROCESSING_ACTION)Convert.ToInt32(dr[0]);
			PostProcessingRedirectMailboxUserID			=	Convert.ToString(dr[1]) ;
			
			Pop3PostProcessingAction					=	(POSTPROCESSING_ACTION)Convert.ToInt32(dr[3]);
			Pop3PostProcessingRedirectMailboxUserID		=	Convert.ToString(dr[4]) ;
			
			MobilePostProcessingAction					=	(POSTPROCESSING_ACTION)Convert.ToInt32(dr[6]);
			MobilePostProcessingRedirectMailboxUserID	=	Convert.ToString(dr[7]) ;
		}
		
		public POSTPROCESSING_ACTION PostProcessingAction
		{
			get
			{
				if ( _postProcessing ==  0 ) 
				{
					object result = IDataManager.Current.GetConfigurationValue ( @"UserGroup\" + _userGroupID + @"\Settings" , "PostProcessing" ) ;
					// A missing value gives 0x4. The ternary boxes the enum default, and
					// Convert.ToInt32 accepts both that and whatever object the store returned.
					_postProcessing = (POSTPROCESSING_ACTION) Convert.ToInt32 ( result == null ? (POSTPROCESSING_ACTION)( 0x4 ) : result ) ;
				}
				return _postProcessing;
			}
			set
			{
				// WRITE THE VALUE TO THE DB!
				_postProcessing = value ;
				IDataManager.Current.SetConfigurationValue ( @"UserGroup\" + _userGroupID + @"\Settings" , "PostProcessing" , (int)_postProcessing ) ;	
			}
		}

		public POSTPROCESSING_ACTION Pop3PostProcessingAction
		{
			get
			{
				if ( _pop3PostProcessing == 0 ) 
				{
					object result = IDataManager.Current.GetConfigurationValue ( @"UserGroup\" + _userGroupID + @"\Settings" , "Pop3PostProcessing" ) ;
					// Same pattern as PostProcessingAction, but the default when nothing is stored
					// is 0x40.
					_pop3PostProcessing = (POSTPROCESSING_ACTION) Convert.ToInt32 ( result == null ? (POSTPROCESSING_ACTION)( 0x40 ) : result ) ;
				}
				return _pop3PostProcessing;
			}
			set
			{
				// WRITE THE VALUE TO THE DB!
				_pop3PostProcessing = value ;
				IDataManager.Current.SetConfigurationValue ( @"UserGroup\" + _userGroupID + @"\Settings" , "Pop3PostProcessing" , (int)_pop3PostProcessing ) ;	
			}
		}

		public POSTPROCESSING_ACTION MobilePostProcessingAction
		{
			get
			{
				if ( _mobilePostProcessing == 0 ) 
				{
					object result = IDataManager.Current.GetConfigurationValue ( @"UserGroup\" + _userGroupID + @"\Settings" , "MobilePostProcessing" ) ;
					// Defaults to 0x40 when nothing is stored, matching the POP3 channel.
					_mobilePostProcessing = (POSTPROCESSING_ACTION) Convert.ToInt32 ( result == null ? (POSTPROCESSING_ACTION)( 0x40 ) : result ) ;
				}
				return _mobilePostProcessing;
			}
			set
			{
				// WRITE THE VALUE TO THE DB!
				_mobilePostProcessing = value ;
				IDataManager.Current.SetConfigurationValue ( @"UserGroup\" + _userGroupID + @"\Settings" , "MobilePostProcessing" , (int)_mobilePostProcessing ) ;	
			}
		}

		public string PostProcessingRedirectMailboxUserID
		{
			get
			{
				if ( _postProcessingRedirectMailboxUserID == null ) 
				{
					object result = IDataManager.Current.GetConfigurationValue ( @"UserGroup\" + _userGroupID + @"\Settings" , "PostProcessingMailboxUserID" ) ;
					// A missing value becomes "", so callers such as GetPostProcessing can rely on
					// Length without a null check after loading.
					_postProcessingRedirectMailboxUserID = result == null ? @"" : Convert.ToString ( result ) ;
				}
				return _postProcessingRedirectMailboxUserID;
			}
			set
			{
				// WRITE THE VALUE TO THE DB!
				_postProcessingRedirectMailboxUserID = value ;
				
				IDataManager.Current.SetConfigurationValue ( @"UserGroup\" + _userGroupID + @"\Settings" , "PostProcessingMailboxUserID" , _postProcessingRedirectMailboxUserID ) ;	

			}
		}

		public string Pop3PostProcessingSinkBlockSubject
		{
			get
			{
				if ( _pop3PostProcessingSinkBlockSubject == null ) 
				{
					object result = IDataManager.Current.GetConfigurationValue ( @"UserGroup\" + _userGroupID + @"\Settings" , "Pop3PostProcessingSinkBlockSubject" ) ;
					// When nothing is stored, the default subject is "** SPAM **";
					// GetPostProcessing and SetPostProcessing do not carry this value.
					_pop3PostProcessingSinkBlockSubject = result == null ? @"** SPAM **" : Convert.ToString ( result ) ;
				}
				return _pop3PostProcessingSinkBlockSubject;
			}
			set
			{
				// WRITE THE VALUE TO THE DB!
				_pop3PostProcessingSinkBlockSubject = value ;
				
				IDataManager.Current.SetConfigurationValue ( @"UserGroup\" + _userGroupID + @"\Settings" , "Pop3PostProcessingSinkBlockSubject" , _pop3PostProcessingSinkBlockSubject ) ;	

			}
		}

		public string Pop3PostProcessingRedirectMailboxUserID
		{
			get
			{
				if ( _pop3PostProcessingRedirectMailboxUserID == null ) 
				{
					object result = IDataManager.Current.GetConfigurationValue ( @"UserGroup\" + _userGroupID + @"\Settings" , "Pop3PostProcessingMailboxUserID" ) ;
					_pop3PostProcessingRedirectMailboxUserID = result == null ? @"" : Convert.ToString ( result ) ;
				}
				return _pop3PostProcessingRedirectMailboxUserID;
			}
			set
			{
				// WRITE THE VALUE TO THE DB!
				_pop3PostProcessingRedirectMailboxUserID = value ;
				
				IDataManager.Current.SetConfigurationValue ( @"UserGroup\" + _userGroupID + @"\Settings" , "Pop3PostProcessingMailboxUserID" , _pop3PostProcessingRedirectMailboxUserID ) ;	

			}
		}

		public string MobilePostProcessingSinkBlockSubject
		{
			get
			{
				if ( _mobilePostProcessingSinkBlockSubject == null ) 
				{
					object result = IDataManager.Current.GetConfigurationValue ( @"UserGroup\" + _userGroupID + @"\Settings" , "MobilePostProcessingSinkBlockSubject" ) ;
					_mobilePostProcessingSinkBlockSubject = result == null ? @"** SPAM **" : Convert.ToString ( result ) ;
				}
				return _mobilePostProcessingSinkBlockSubject;
			}
			set
			{
				// WRITE THE VALUE TO THE DB!
				_mobilePostProcessingSinkBlockSubject = value ;
				
				IDataManager.Current.SetConfigurationValue ( @"UserGroup\" + _userGroupID + @"\Settings" , "MobilePostProcessingSinkBlockSubject" , _mobilePostProcessingSinkBlockSubject ) ;	

			}
		}

		public string MobilePostProcessingRedirectMailboxUserID
		{
			get
			{
				if ( _mobilePostProcessingRedirectMailboxUserID == null ) 
				{
					object result = IDataManager.Current.GetConfigurationValue ( @"UserGroup\" + _userGroupID + @"\Settings" , "MobilePostProcessingMailboxUserID" ) ;
					_mobilePostProcessingRedirectMailboxUserID = result == null ? @"" : Convert.ToString ( result ) ;
				}
				return _mobilePostProcessingRedirectMailboxUserID;
			}
			set
			{
				// WRITE THE VALUE TO THE DB!
				_mobilePostProcessingRedirectMailboxUserID = value ;
				
				IDataManager.Current.SetConfigurationValue ( @"UserGroup\" + _userGroupID + @"\Settings" , "MobilePostProcessingMailboxUserID" , _mobilePostProcessingRedirectMailboxUserID ) ;	

			}
		}


		#endregion


		#region IToolbarSetting Members

		public string ToolbarImageUrl
		{
			get
			{
				// Values are kept under the separate Settings\Toolbar sub-key, and a missing value
				// becomes "".
				if ( _toolbarImgUrl.Equals( STRING_UNINITIALIZED ) ) 
				{
					object result = IDataManager.Current.GetConfigurationValue ( @"UserGroup\" + _userGroupID + @"\Settings\Toolbar" , "toolbarimgurl" ) ;
					_toolbarImgUrl = result == null ? @"" : Convert.ToString ( result ) ;
				}
				return _toolbarImgUrl;
			}
			set
			{
				_toolbarImgUrl = value ;
				
				IDataManager.Current.SetConfigurationValue ( @"UserGroup\" + _userGroupID + @"\Settings\Toolbar" , "toolbarimgurl" , _toolbarImgUrl ) ;	

			}
		}

		public string ToolbarMessage
		{
			get
			{
				if ( _toolbarMessage.Equals( STRING_UNINITIALIZED ) ) 
				{
					object result = IDataManager.Current.GetConfigurationValue ( @"UserGroup\" + _userGroupID + @"\Settings\Toolbar" , "toolbarmsg" ) ;
					_toolbarMessage = result == null ? @"" : Convert.ToString ( result ) ;
				}
				return _toolbarMessage;
			}
			set
			{
				_toolbarMessage = value ;
				
				IDataManager.Current.SetConfigurationValue ( @"UserGroup\" + _userGroupID + @"\Settings\Toolbar" , "toolbarmsg" , _toolbarMessage ) ;	
			}
		}

		public string ToolbarMessageUrl
		{
			get
			{
				if ( _toolbarMessageUrl.Equals( STRING_UNINITIALIZED ) ) 
				{
					object result = IDataManager.Current.GetConfigurationValue ( @"UserGroup\" + _userGroupID + @"\Settings\Toolbar" , "toolbarmsgurl" ) ;
					_toolbarMessageUrl = result == null ? @"" : Convert.ToString ( result ) ;
				}
				return _toolbarMessageUrl;
			}
			set
			{
				_toolbarMessageUrl = value ;
				
				IDataManager.Current.SetConfigurationValue ( @"UserGroup\" + _userGroupID + @"\Settings\Toolbar" , "toolbarmsgurl" , _toolbarMessageUrl ) ;	

			}
		}

		/// <summary>
		/// Returns the group's own bitmap if it exists, otherwise the shared logo file, and returns
		/// null if neither exists or any I/O error occurs.
		/// </summary>
		public byte[] GetSEMToolbarImage ()
		{
			byte [] ret = null ;

			try
			{
				// For group 7 this is InstallationPath + "\Images\Toolbar\7.bmp"; for the default
				// group the file name is "-1.bmp".
				string semToolbarImgFilePath =
					Configuration.InstallationPath +
					@"\Images\Toolbar\" +
					_userGroupID +
					@".bmp" ;

				if ( ! System.IO.File.Exists ( semToolbarImgFilePath ) )
				{
					semToolbarImgFilePath = Configuration.InstallationPath +
						@"\Images\SEMToolbarLogo.bmp" ;
				}

				// Checked again because the fallback logo may also be missing, in which case ret
				// stays null.
				if ( System.IO.File.Exists ( semToolbarImgFilePath ) )
				{
					using (	System.IO.FileStream fileStream = new System.IO.FileStream ( semToolbarImgFilePath , 
						System.IO.FileMode.Open , 
						System.IO.FileAccess.Read ) )
					{
						// The buffer is sized to the whole file, and the file is read in a single
						// Read call.
						ret = new byte [ fileStream.Length ] ;

						fileStream.Read ( ret , 0 , ret.Length ) ;

						fileStream.Close () ;
					}
				}
			}
			catch ( Exception )
			{
				// Any failure during path building or reading gives null instead of an exception.
				ret = null ;
			}

			return ret ;
		}

		public string GetSEMToolbarImageBase64 ()
		{
			// The encoding is computed once and cached, so later calls do not touch the disk until
			// SetSEMToolbarImage resets the cache.
			if ( _toolbarImgBase64 == STRING_UNINITIALIZED ) 
			{
				byte [] imgBytes ;
				imgBytes = GetSEMToolbarImage () ;
				
				// When no image could be read, the cache stays at the sentinel, so the next call
				// tries the disk again.
				if ( imgBytes != null )
				{					
					_toolbarImgBase64 = Convert.ToBase64String(imgBytes);
				}
			}

			if ( _toolbarImgBase64 != STRING_UNINITIALIZED )
			{
				return _toolbarImgBase64 ;
			}

			return null ;
		}

		/// <summary>
		/// Replaces only the group's own bitmap; null or empty data just deletes it, so
		/// GetSEMToolbarImage then falls back to the shared logo.
		/// </summary>
		public void SetSEMToolbarImage ( byte [] data )
		{
			try
			{
				// The cache is cleared before any file work, so even a failed write makes the next
				// base64 request re-read the disk.
				_toolbarImgBase64 = STRING_UNINITIALIZED ;

				string semToolbarImgFilePath =
					Configuration.InstallationPath +
					@"\Images\Toolbar\" +
					_userGroupID +
					@".bmp" ;

				// Any existing file is deleted first, so a later write failure leaves the group
				// with no image of its own.
				if ( System.IO.File.Exists ( semToolbarImgFilePath ) )
				{
					System.IO.File.Delete ( semToolbarImgFilePath ) ;
				}
				
				if ( data != null && data.Length > 0 )
				{
					using (	System.IO.FileStream fileStream = new System.IO.FileStream ( semToolbarImgFilePath , 
						System.IO.FileMode.Create , 
						System.IO.FileAccess.Write , 
						System.IO.FileShare.None ) )
					{
						fileStream.Write ( data , 0 , data.Length ) ;					
						fileStream.Flush () ;
						fileStream.Close () ;
					}
				}
			}
			catch ( Exception )
			{}
		}

		#endregion


		#region IMoneySavedSettings Members

		public float MoneySaveRatio
		{
			get
			{
				if ( _moneySavedRatio == -1 ) 
				{
					object result = IDataManager.Current.GetConfigurationValue ( @"UserGroup\" + _userGroupID + @"\Settings" , "moneySavedRatio" ) ;
					// Parsed with en-US number format so the stored text always uses '.' as the
					// decimal separator, whatever the server culture; "0.04" reads back as 0.04f,
					// and a missing value defaults to 0.04.
					_moneySavedRatio =  result == null ? 0.04f : float.Parse ( Convert.ToString ( result ) , new System.Globalization.CultureInfo( "en-US", false ).NumberFormat ) ;
				}
				return _moneySavedRatio;
			}
			set
			{
				_moneySavedRatio = value ;
				
				// Written with the same en-US format the getter parses with, so a value
				// round-trips unchanged.
				IDataManager.Current.SetConfigurationValue ( @"UserGroup\" + _userGroupID + @"\Settings" , "moneySavedRatio" , _moneySavedRatio.ToString(new System.Globalization.CultureInfo( "en-US", false ).NumberFormat) ) ;	

			}
		}

		public string  MoneySavedCurrencySymbol
		{
			get
			{
				if ( _moneySavedCurrencySymbol == null ) 
				{
					object result = IDataManager.Current.GetConfigurationValue ( @"UserGroup\" + _userGroupID + @"\Settings" , "moneySavedCurrencySymbol" ) ;
					// A missing value defaults to "$".
					_moneySavedCurrencySymbol = result == null ? @"$" : Convert.ToString ( result ) ;
				}
				return _moneySavedCurrencySymbol;
			}
			set
			{
				_moneySavedCurrencySymbol = value ;
				
				IDataManager.Current.SetConfigurationValue ( @"UserGroup\" + _userGroupID + @"\Settings" , "moneySavedCurrencySymbol" , _moneySavedCurrencySymbol ) ;	

			}
		}

		#endregion


		#region Filter Configuration

		public DataSet GetFilterConfiguration ( string MODULE_GUID )
		{
			// Defaults to the cached path.
			return GetFilterConfiguration ( MODULE_GUID, true );
		}
		public DataSet GetFilterConfiguration ( string MODULE_GUID, bool shallow )
		{
			DataSet retDs = null ;
			// With shallow true the cached DataSet is tried first; with false the cache is skipped
			// and the store is always read, and the fresh result then replaces the cache entry.
			retDs = shallow?_filterConfiguration[ MODULE_GUID ] as DataSet : null ;
			if ( retDs == null ) 
			{
				// this will load through DATA MANAGER FROM THE PERSISTENT STORE OF CHOICE!
				retDs = IDataManager.Current.GetConfigurationKey ( @"UserGroup\" + _userGroupID + @"\Filters\" + MODULE_GUID , false ) ;
				// A null result is not cached, so every later request for that module goes back to
				// the store.
				if ( retDs != null )
				{
					_filterConfiguration[ MODULE_GUID ] = retDs ;
				}
			}
			return retDs ;
		}

		/// <summary>
		/// The cache is updated before the store write, so even if the write throws, this instance
		/// returns the new DataSet from then on.
		/// </summary>
		public void SetFilterConfiguration ( string MODULE_GUID , DataSet ds )
		{
			// REMEMBER IN MEMORY!
			_filterConfiguration[ MODULE_GUID ] = ds ;

			// PUT IT INTO THE BACKING STORE!
			IDataManager.Current.SetConfigurationKey ( @"UserGroup\" + _userGroupID + @"\Filters\" + MODULE_GUID , ds ) ;
		}

		#endregion

	}
}
