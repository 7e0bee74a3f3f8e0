/*
 * Holds the settings of each user group. Values are read lazily from the configuration store under
 * "UserGroup\<id>\" and written straight back to it. Instances come only from
 * GetUserGroupConfiguration, which keeps one per group ID in a static map. ID -1 is the top
 * configuration; any other group is built by Copy, which fills the group's unstored settings from
 * the top one and writes them under the group's own path. Each property getter loads its value
 * once, using a sentinel (-1, adUndefined, null or "[NULL]") to mark it unloaded, and each setter
 * updates the field and the store together. Filter module DataSets are cached per module key, and
 * the toolbar image is kept as a bitmap file under the installation path.
 */
using System;
using System.Configuration;
using System.Collections.Generic;

using System.Data;
using System.IO;
using System.Globalization;
using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Enterprise
{
	/// <summary>
	/// Both constructors are private, so callers must go through GetUserGroupConfiguration and
	/// share the cached instance for a group.
	/// </summary>
	public class UserGroupConfiguration : IUserGroupConfiguration
	{
		
		#region Private fields

		/// <summary>
		/// -1 selects the top configuration. The ID forms part of every store path and of the
		/// toolbar image file name.
		/// </summary>
		private int _userGroupID = -1;

		// Cache for configurations
		private Dictionary<string, DataSet> _filterConfiguration = new Dictionary<string, DataSet> ();
		// Configuration objects cache.
		private static Dictionary<int, IUserGroupConfiguration> _configurationMap = new Dictionary<int, IUserGroupConfiguration> ();

		/// <summary>
		/// -1 means not yet loaded; DefaultLanguage reads the store while the field holds -1.
		/// </summary>
		private int _defaultLanguage = -1;

		/// <summary>
		/// adUndefined marks each of these three actions as not yet loaded, so the matching getter
		/// goes to the store.
		/// </summary>
		private MailServer.POSTPROCESSING_ACTION _postProcessing = MailServer.POSTPROCESSING_ACTION.adUndefined;
		private MailServer.POSTPROCESSING_ACTION _pop3PostProcessing = MailServer.POSTPROCESSING_ACTION.adUndefined;
		private MailServer.POSTPROCESSING_ACTION _mobilePostProcessing = MailServer.POSTPROCESSING_ACTION.adUndefined;

		/// <summary>
		/// null marks these strings as not loaded. Getters replace it with the stored value or a
		/// default, so after a read they are non-null unless a setter assigns null.
		/// </summary>
		private string _postProcessingRedirectMailboxUserID = null;
		private string _pop3PostProcessingSinkBlockSubject = null;
		private string _pop3PostProcessingRedirectMailboxUserID = null;
		private string _mobilePostProcessingSinkBlockSubject = null;
		private string _mobilePostProcessingRedirectMailboxUserID = null;

		/// <summary>
		/// These use the "[NULL]" sentinel rather than null, so a stored value that is literally
		/// "[NULL]" is reread from the store on every get.
		/// </summary>
		private string _toolbarImgUrl = STRING_UNINITIALIZED;
		private string _toolbarMessage = STRING_UNINITIALIZED;
		private string _toolbarMessageUrl = STRING_UNINITIALIZED;

		/// <summary>
		/// Being a const, it can be used in the field initializers above even though it is declared
		/// after them.
		/// </summary>
		private const string STRING_UNINITIALIZED = "[NULL]";

		/// <summary>
		/// Cached Base64 text of the toolbar bitmap; it stays "[NULL]" while no image file could be
		/// read.
		/// </summary>
		private string _toolbarImgBase64 = STRING_UNINITIALIZED;

		/// <summary>
		/// -1 marks the ratio unloaded, just as null does for the currency symbol below.
		/// </summary>
		private float _moneySavedRatio = -1;
		private string _moneySavedCurrencySymbol = null;

		#endregion


		#region Private methods.

		private UserGroupConfiguration ()
		{
		}

		/// <summary>
		/// The ID must be set before Reset, since every property builds its store path from it.
		/// </summary>
		private UserGroupConfiguration (int userGroupID)
		{
			_userGroupID = userGroupID;
			Reset ();
		}

		// Root path of this user group in the configuration store.
		private string CONFIGURATION_ROOT_PATH {
			get {
				// For ID 7 this yields "UserGroup\7\", and that group's settings then live under
				// "UserGroup\7\Settings".
				return "UserGroup\\" + _userGroupID + "\\";
			}
		}

		/// <summary>
		/// Builds a group's configuration from the top one. The constructor first loads the
		/// group's own stored values, and only values that the group has not stored yet are
		/// copied, so what was stored for this group is kept.
		/// </summary>
		private static IUserGroupConfiguration Copy (int userGroupID, IUserGroupConfiguration copySettingsFromThisConfiguration)
		{
			// Copy and replace userGroupID.
			UserGroupConfiguration conf = new UserGroupConfiguration (userGroupID);

			// Each setter used here also writes to the store, so a copied value becomes stored for
			// this group and IsStored is true for it afterwards.
			if (!conf.IsStored ("defaultlanguage"))
				conf.DefaultLanguage = copySettingsFromThisConfiguration.DefaultLanguage;
			// The action and its redirect user ID are copied together, and only when masking the
			// top action with adMoveToDedicatedMailbox changes it, that is, when it has a bit
			// outside that flag. Otherwise the group keeps its own loaded or default action and
			// redirect ID.
			if (!conf.IsStored ("PostProcessing") && (copySettingsFromThisConfiguration.PostProcessingAction & MailServer.POSTPROCESSING_ACTION.adMoveToDedicatedMailbox) !=
			    copySettingsFromThisConfiguration.PostProcessingAction) {
				conf.PostProcessingAction = copySettingsFromThisConfiguration.PostProcessingAction;
				conf.PostProcessingRedirectMailboxUserID = copySettingsFromThisConfiguration.PostProcessingRedirectMailboxUserID;
			}
			// The POP3 and mobile actions follow the same rule; the sink block subjects are never
			// copied.
			if (!conf.IsStored ("Pop3PostProcessing") && (copySettingsFromThisConfiguration.Pop3PostProcessingAction & MailServer.POSTPROCESSING_ACTION.adMoveToDedicatedMailbox) !=
			    copySettingsFromThisConfiguration.Pop3PostProcessingAction) {
				conf.Pop3PostProcessingAction = copySettingsFromThisConfiguration.Pop3PostProcessingAction;
				conf.Pop3PostProcessingRedirectMailboxUserID = copySettingsFromThisConfiguration.Pop3PostProcessingRedirectMailboxUserID;
			}
			if (!conf.IsStored ("MobilePostProcessing") && (copySettingsFromThisConfiguration.MobilePostProcessingAction & MailServer.POSTPROCESSING_ACTION.adMoveToDedicatedMailbox) !=
			    copySettingsFromThisConfiguration.MobilePostProcessingAction) {
				conf.MobilePostProcessingAction = copySettingsFromThisConfiguration.MobilePostProcessingAction;
				conf.MobilePostProcessingRedirectMailboxUserID = copySettingsFromThisConfiguration.MobilePostProcessingRedirectMailboxUserID;
			}
			// The ratio and the currency symbol are copied whenever the group has none stored,
			// with no further condition.
			if (!conf.IsStored ("moneySavedRatio"))
				conf.MoneySaveRatio = copySettingsFromThisConfiguration.MoneySaveRatio;
			if (!conf.IsStored ("moneySavedCurrencySymbol"))
				conf.MoneySavedCurrencySymbol = copySettingsFromThisConfiguration.MoneySavedCurrencySymbol;
			return conf;
		}

		// True when this group has its own value for the key under "Settings".
		private bool IsStored (string key)
		{
			// Only a null result counts as not stored; any non-null value, an empty string
			// included, counts as stored.
			return IDataManager.Current.GetConfigurationValue (CONFIGURATION_ROOT_PATH + "Settings", key) != null;
		}


		private void Reset ()
		{
			// Setting the sentinels first forces each getter below to read the store instead of
			// returning a value already held in a field.
			_defaultLanguage = -1;
			_postProcessing = MailServer.POSTPROCESSING_ACTION.adUndefined;
			_pop3PostProcessing = MailServer.POSTPROCESSING_ACTION.adUndefined;
			_mobilePostProcessing = MailServer.POSTPROCESSING_ACTION.adUndefined;
			_postProcessingRedirectMailboxUserID = null;
			_pop3PostProcessingSinkBlockSubject = null;
			_pop3PostProcessingRedirectMailboxUserID = null;
			_mobilePostProcessingSinkBlockSubject = null;
			_mobilePostProcessingRedirectMailboxUserID = null;
			_toolbarImgUrl = STRING_UNINITIALIZED;
			_toolbarMessage = STRING_UNINITIALIZED;
			_toolbarMessageUrl = STRING_UNINITIALIZED;
			_moneySavedRatio = -1;
			_moneySavedCurrencySymbol = null;

			// Cache all heavy loading values right away:
			_defaultLanguage = DefaultLanguage;
			_postProcessing = PostProcessingAction;
			_pop3PostProcessing = Pop3PostProcessingAction;
			_mobilePostProcessing = MobilePostProcessingAction;
			_postProcessingRedirectMailboxUserID = PostProcessingRedirectMailboxUserID;
			_pop3PostProcessingSinkBlockSubject = Pop3PostProcessingSinkBlockSubject;
			_pop3PostProcessingRedirectMailboxUserID = Pop3PostProcessingRedirectMailboxUserID;
			_mobilePostProcessingSinkBlockSubject = MobilePostProcessingSinkBlockSubject;
			_mobilePostProcessingRedirectMailboxUserID = MobilePostProcessingRedirectMailboxUserID;
		}

		#endregion

		/// <summary>
		/// Get the configuration of a user group, creating and caching it when needed.
		/// </summary>
		/// <param name="userGroupID">ID of the user group; -1 or int.MinValue for the top configuration.</param>
		/// <returns>The configuration of the user group.</returns>
		public static IUserGroupConfiguration GetUserGroupConfiguration (int userGroupID)
		{
			// int.MinValue is a second way of asking for the top configuration, so both values
			// share one cache entry.
			if (userGroupID == int.MinValue) {
				userGroupID = -1;
			}

			IUserGroupConfiguration conf = null;

			// Load from cache:
			if (_configurationMap.ContainsKey (userGroupID)) {
				conf = _configurationMap[userGroupID];
			}

			if (conf == null) {
				// Not in cache, so we create it:
				if (userGroupID == -1) {
					conf = new UserGroupConfiguration (-1);
				} else {
					// If this is a userGroup, we copy the settings of the top configuration that it has not stored.
					conf = UserGroupConfiguration.Copy (userGroupID, GetUserGroupConfiguration (-1));
				}
				// A cached instance is returned for the rest of the process. Changes made directly
				// in the store are not seen through it, because its fields stay loaded.
				_configurationMap[userGroupID] = conf;
			}

			return conf;
		}

		#region IUserGroupConfiguration member implmentation

		/// <summary>
		/// Get/Set DefaultLanguage.
		/// </summary>
		public int DefaultLanguage {
			get {
				// The value is loaded only on the first read. With nothing stored the group gets
				// 2057, which is then cached but not written back.
				if (_defaultLanguage == -1) {
					object defaultLang = IDataManager.Current.GetConfigurationValue (CONFIGURATION_ROOT_PATH + "Settings", "defaultlanguage");
					_defaultLanguage = (defaultLang == null)? 2057 : Convert.ToInt32 (defaultLang);
				}
				return _defaultLanguage;
			}
			set {
				_defaultLanguage = value;
				// The setter writes to the store immediately; no property here has a separate save
				// step.
				IDataManager.Current.SetConfigurationValue (CONFIGURATION_ROOT_PATH + "Settings", "defaultlanguage", _defaultLanguage);
			}
		}

		/// <summary>
		/// Flattens the three post-processing settings into a one-row, nine-column table. For each
		/// of plain, POP3 and mobile it holds the action as an int, the redirect user ID and that
		/// user's mailbox username.
		/// </summary>
		public DataSet GetPostProcessing ()
		{
			DataSet ds = new DataSet ();
			DataTable table = ds.Tables.Add ("PostProcessing");
			table.BeginInit ();

			table.Columns.Add ("PostProcessingAction", Type.GetType("System.Int32"));
			table.Columns.Add ("RedirectMailboxUserID", Type.GetType ("System.String"));
			table.Columns.Add ("RedirectMailboxUsername", Type.GetType ("System.String"));

			table.Columns.Add ("Pop3PostProcessingAction", Type.GetType("System.Int32"));
			table.Columns.Add ("Pop3RedirectMailboxUserID", Type.GetType ("System.String"));
			table.Columns.Add ("Pop3RedirectMailboxUsername", Type.GetType ("System.String"));

			table.Columns.Add ("MobilePostProcessingAction", Type.GetType("System.Int32"));
			table.Columns.Add ("MobileRedirectMailboxUserID", Type.GetType ("System.String"));
			table.Columns.Add ("MobileRedirectMailboxUsername", Type.GetType ("System.String"));

			table.EndInit ();
			table.AcceptChanges ();

			DataRow row = table.NewRow ();
			row[0] = Convert.ToInt32 (this.PostProcessingAction);
			row[1] = this.PostProcessingRedirectMailboxUserID;
			// The user directory is queried only for a non-empty ID. An empty ID or an unknown
			// user gives "" rather than DBNull.
			if (this.PostProcessingRedirectMailboxUserID.Length > 0) {
				IUser user = EngineBase.Current.UserDirectory.GetUserFromUniqueID (this.PostProcessingRedirectMailboxUserID);
				if (user != null) {
					row[2] = user.MailboxUsername;
				} else {
					row[2] = "";
				}
			} else {
				row[2] = "";
			}

			row[3] = Convert.ToInt32 (this.Pop3PostProcessingAction);
			row[4] = this.Pop3PostProcessingRedirectMailboxUserID;
			if (this.Pop3PostProcessingRedirectMailboxUserID.Length > 0) {
				IUser user = EngineBase.Current.UserDirectory.GetUserFromUniqueID (this.Pop3PostProcessingRedirectMailboxUserID);
				if (user != null) {
					row[5] = user.MailboxUsername;
				} else {
					row[5] = "";
				}
			} else {
				row[5] = "";
			}
			
			row[6] = Convert.ToInt32 (this.MobilePostProcessingAction);
			row[7] = this.MobilePostProcessingRedirectMailboxUserID;
			if (this.MobilePostProcessingRedirectMailboxUserID.Length > 0) {
				IUser user = EngineBase.Current.UserDirectory.GetUserFromUniqueID (this.MobilePostProcessingRedirectMailboxUserID);
				if (user != null) {
					row[8] = user.MailboxUsername;
				} else {
					row[8] = "";
				}
			} else {
				row[8] = "";
			}

			// The final AcceptChanges leaves the added row unmodified, so the returned set reports
			// no pending changes.
			table.BeginLoadData ();
			table.Rows.Add (row);
			table.EndLoadData ();
			table.AcceptChanges ();

			return ds;
		}

		public void SetPostProcessing (DataSet ds)
		{
			// Reads only the first row of the first table, taking columns 0, 1, 3, 4, 6 and 7 by
			// position, so the layout must match GetPostProcessing. The username columns are
			// ignored.
			DataRow row = ds.Tables[0].Rows[0];

			// Each assignment goes through a setter and so reaches the store at once. The int is
			// cast to the enum without checking that a named action has that value.
			this.PostProcessingAction = (MailServer.POSTPROCESSING_ACTION) Convert.ToInt32 (row[0]);
			this.PostProcessingRedirectMailboxUserID = Convert.ToString (row[1]);

			this.Pop3PostProcessingAction = (MailServer.POSTPROCESSING_ACTION) Convert.ToInt32 (row[3]);
			this.Pop3PostProcessingRedirectMailboxUserID = Convert.ToString (row[4]);

			this.MobilePostProcessingAction = (MailServer.POSTPROCESSING_ACTION) Convert.ToInt32 (row[6]);
			this.MobilePostProcessingRedirectMailboxUserID = Convert.ToString (row[7]);
		}

		public MailServer.POSTPROCESSING_ACTION PostProcessingAction {
			get {
				// With nothing stored the action is adMoveToSPAMfolder; the POP3 and mobile
				// actions default to adPrefixSubject instead.
				if (_postProcessing == MailServer.POSTPROCESSING_ACTION.adUndefined) {
					object act = IDataManager.Current.GetConfigurationValue (CONFIGURATION_ROOT_PATH + "Settings", "PostProcessing");
					// The enum default is boxed so both branches are object, and Convert.ToInt32
					// accepts either that default or the stored number.
					_postProcessing = (MailServer.POSTPROCESSING_ACTION)Convert.ToInt32 ((act == null)? MailServer.POSTPROCESSING_ACTION.adMoveToSPAMfolder : act);
				}
				return _postProcessing;
			}
			set {
				_postProcessing = value;
				// The action is stored as its int value, which the getter's Convert.ToInt32 reads
				// back.
				IDataManager.Current.SetConfigurationValue (CONFIGURATION_ROOT_PATH + "Settings", "PostProcessing", (int)_postProcessing);
			}
		}

		public MailServer.POSTPROCESSING_ACTION Pop3PostProcessingAction {
			get {
				if (_pop3PostProcessing == MailServer.POSTPROCESSING_ACTION.adUndefined) {
					object act = IDataManager.Current.GetConfigurationValue (CONFIGURATION_ROOT_PATH + "Settings", "Pop3PostProcessing");
					_pop3PostProcessing = (MailServer.POSTPROCESSING_ACTION) Convert.ToInt32 ((act == null)? MailServer.POSTPROCESSING_ACTION.adPrefixSubject : act);
				}
				return _pop3PostProcessing;
			}
			set {
				_pop3PostProcessing = value;
				IDataManager.Current.SetConfigurationValue (CONFIGURATION_ROOT_PATH + "Settings", "Pop3PostProcessing", (int)_pop3PostProcessing);
			}
		}

		public MailServer.POSTPROCESSING_ACTION MobilePostProcessingAction {
			get {
				if (_mobilePostProcessing == MailServer.POSTPROCESSING_ACTION.adUndefined) {
					object act = IDataManager.Current.GetConfigurationValue (CONFIGURATION_ROOT_PATH + "Settings", "MobilePostProcessing");
					_mobilePostProcessing = (MailServer.POSTPROCESSING_ACTION) Convert.ToInt32 ((act == null)? MailServer.POSTPROCESSING_ACTION.adPrefixSubject : act);
				}
				return _mobilePostProcessing;
			}
			set {
				_mobilePostProcessing = value;
				IDataManager.Current.SetConfigurationValue (CONFIGURATION_ROOT_PATH + "Settings", "MobilePostProcessing", (int)_mobilePostProcessing);
			}
		}

		public string PostProcessingRedirectMailboxUserID {
			get {
				// An unset redirect ID loads as "", not null. GetPostProcessing relies on this
				// when it reads Length.
				if (_postProcessingRedirectMailboxUserID == null) {
					object act = IDataManager.Current.GetConfigurationValue (CONFIGURATION_ROOT_PATH + "Settings", "PostProcessingMailboxUserID");
					_postProcessingRedirectMailboxUserID = (act == null)? "" : Convert.ToString (act);
				}
				return _postProcessingRedirectMailboxUserID;
			}
			set {
				_postProcessingRedirectMailboxUserID = value;
				// Assigning null stores null and empties the field, so the next get rereads the
				// store.
				IDataManager.Current.SetConfigurationValue (CONFIGURATION_ROOT_PATH + "Settings", "PostProcessingMailboxUserID", _postProcessingRedirectMailboxUserID);
			}
		}

		public string Pop3PostProcessingSinkBlockSubject {
			get {
				if (_pop3PostProcessingSinkBlockSubject == null) {
					object act = IDataManager.Current.GetConfigurationValue (CONFIGURATION_ROOT_PATH + "Settings", "Pop3PostProcessingSinkBlockSubject");
					// The default subject is "** SPAM **" when the group has none stored; the
					// mobile subject below uses the same default.
					_pop3PostProcessingSinkBlockSubject = (act == null)? "** SPAM **" : Convert.ToString (act);
				}
				return _pop3PostProcessingSinkBlockSubject;
			}
			set {
				_pop3PostProcessingSinkBlockSubject = value;
				IDataManager.Current.SetConfigurationValue (CONFIGURATION_ROOT_PATH + "Settings", "Pop3PostProcessingSinkBlockSubject", _pop3PostProcessingSinkBlockSubject);
			}
		}

		public string Pop3PostProcessingRedirectMailboxUserID {
			get {
				if (_pop3PostProcessingRedirectMailboxUserID == null) {
					object act = IDataManager.Current.GetConfigurationValue (CONFIGURATION_ROOT_PATH + "Settings", "Pop3PostProcessingMailboxUserID");
					_pop3PostProcessingRedirectMailboxUserID = (act == null)? "" : Convert.ToString (act);
				}
				return _pop3PostProcessingRedirectMailboxUserID;
			}
			set {
				_pop3PostProcessingRedirectMailboxUserID = value;
				IDataManager.Current.SetConfigurationValue (CONFIGURATION_ROOT_PATH + "Settings", "Pop3PostProcessingMailboxUserID", _pop3PostProcessingRedirectMailboxUserID);
			}
		}
		
		public string MobilePostProcessingSinkBlockSubject {
			get {
				if (_mobilePostProcessingSinkBlockSubject == null) {
					object act = IDataManager.Current.GetConfigurationValue (CONFIGURATION_ROOT_PATH + "Settings", "MobilePostProcessingSinkBlockSubject");
					_mobilePostProcessingSinkBlockSubject = (act == null)? "** SPAM **" : Convert.ToString (act);
				}
				return _mobilePostProcessingSinkBlockSubject;
			}
			set {
				_mobilePostProcessingSinkBlockSubject = value;
				IDataManager.Current.SetConfigurationValue (CONFIGURATION_ROOT_PATH + "Settings", "MobilePostProcessingSinkBlockSubject", _mobilePostProcessingSinkBlockSubject);
			}
		}
		
		public string MobilePostProcessingRedirectMailboxUserID {
			get {
				if (_mobilePostProcessingRedirectMailboxUserID == null) {
					object act = IDataManager.Current.GetConfigurationValue (CONFIGURATION_ROOT_PATH + "Settings", "MobilePostProcessingMailboxUserID");
					_mobilePostProcessingRedirectMailboxUserID = (act == null)? "" : Convert.ToString (act);
				}
				return _mobilePostProcessingRedirectMailboxUserID;
			}
			set {
				_mobilePostProcessingRedirectMailboxUserID = value;
				IDataManager.Current.SetConfigurationValue (CONFIGURATION_ROOT_PATH + "Settings", "MobilePostProcessingMailboxUserID", _mobilePostProcessingRedirectMailboxUserID);
			}
		}

		/// <summary>
		/// gets or sets ToolbarImageUrl.
		/// </summary>
		public string ToolbarImageUrl {
			get {
				// An unset toolbar text loads as "". After the first read the field no longer
				// holds the sentinel, so the store is not queried again.
				if (_toolbarImgUrl.Equals (STRING_UNINITIALIZED)) {
					// Toolbar settings live in a "Settings\Toolbar" subkey rather than directly
					// under "Settings".
					object Img = IDataManager.Current.GetConfigurationValue (CONFIGURATION_ROOT_PATH + "Settings\\Toolbar", "toolbarimgurl");
					_toolbarImgUrl  = (Img == null)? "" : Convert.ToString (Img);
				}
				return _toolbarImgUrl;
			}

			set {
				_toolbarImgUrl  = value;
				IDataManager.Current.SetConfigurationValue (CONFIGURATION_ROOT_PATH + "Settings\\Toolbar", "toolbarimgurl", _toolbarImgUrl);
			}
		}

		/// <summary>
		/// gets or sets ToolbarMessage.
		/// </summary>
		public string ToolbarMessage {
			get {
				if (_toolbarMessage.Equals (STRING_UNINITIALIZED)) {
					object msg = IDataManager.Current.GetConfigurationValue (CONFIGURATION_ROOT_PATH + "Settings\\Toolbar", "toolbarmsg");
					_toolbarMessage  = (msg == null)? "" : Convert.ToString (msg);
				}
				return _toolbarMessage;
			}

			set {
				_toolbarMessage  = value;
				IDataManager.Current.SetConfigurationValue (CONFIGURATION_ROOT_PATH + "Settings\\Toolbar", "toolbarmsg", _toolbarMessage);
			}
		}

		/// <summary>
		/// gets or sets ToolbarMessageUrl.
		/// </summary>
		public string ToolbarMessageUrl
		{
			get
			{
				if (_toolbarMessageUrl.Equals (STRING_UNINITIALIZED))
				{
					object txt = IDataManager.Current.GetConfigurationValue (CONFIGURATION_ROOT_PATH + "Settings\\Toolbar", "toolbarmsgurl");
					_toolbarMessageUrl = (txt == null)? "" : Convert.ToString (txt);
				}
				return _toolbarMessageUrl;
			}

			set
			{
				_toolbarMessageUrl = value;
				IDataManager.Current.SetConfigurationValue (CONFIGURATION_ROOT_PATH + "Settings\\Toolbar", "toolbarmsgurl", _toolbarMessageUrl);
			}
		}

		/// <summary>
		/// Reads the group's own bitmap "&lt;InstallationPath&gt;\Images\Toolbar\&lt;id&gt;.bmp"
		/// and falls back to the shared "SEMToolbarLogo.bmp". It returns null when neither file
		/// exists or when any step throws.
		/// </summary>
		public byte[] GetSEMToolbarImage ()
		{
			byte[] imgData = null;
			try {
				string fileName = Configuration.InstallationPath + "\\Images\\Toolbar\\" + _userGroupID + ".bmp";
				if (!File.Exists (fileName)) {
					fileName = Configuration.InstallationPath + "\\Images\\SEMToolbarLogo.bmp";
				}
				
				if (File.Exists (fileName)) {
					// The whole file is read with one Read call into a buffer sized to the file
					// length.
					using (FileStream fileStream = new FileStream (fileName, FileMode.Open, FileAccess.Read)) {
						// Create a byte array of file stream length
						imgData = new byte[fileStream.Length];
						//Read block of bytes from stream into the byte array
						fileStream.Read (imgData, 0, Convert.ToInt32 (fileStream.Length));
						//Close the File Stream
						fileStream.Close ();
					}
				}
			}

			catch (Exception) {
				imgData = null;
			}

			return imgData;

		}

		public string GetSEMToolbarImageBase64 ()
		{
			// The encoded image is cached after the first successful read. While no image is found
			// the sentinel stays, so each call retries the file read and returns null.
			if (_toolbarImgBase64 == STRING_UNINITIALIZED) {
				byte[] imgData = GetSEMToolbarImage ();
				if (imgData != null) {
					_toolbarImgBase64 = Convert.ToBase64String (imgData);
				}
			}
			return (_toolbarImgBase64 != STRING_UNINITIALIZED)? _toolbarImgBase64 : null;
		}

		public void SetSEMToolbarImage (byte[] data)
		{
			try {
				// Clearing the cache first makes the next GetSEMToolbarImageBase64 read the file
				// again, even if the steps below fail.
				_toolbarImgBase64 = STRING_UNINITIALIZED;

				string fileName = Configuration.InstallationPath + "\\Images\\Toolbar\\" + _userGroupID + ".bmp";

				// The group's old file is always removed first, so null or empty data leaves the
				// group on the shared logo.
				if (File.Exists (fileName)) {
					File.Delete (fileName);
				}
			
				if ((data != null) && (data.Length > 0)) {
					using (FileStream fileStream = new FileStream (fileName, FileMode.Create, FileAccess.Write, FileShare.None)) {
				
						//Write the bytes into the file
						fileStream.Write (data, 0, Convert.ToInt32 (data.Length));
			
						//Close the File Stream
						fileStream.Flush();
						fileStream.Close ();
					}
				}
			}
			catch (Exception) {
			}

		}

		public float MoneySaveRatio
		{
			get
			{
				// -1 marks the ratio unloaded, so a ratio actually stored as -1 would be reread on
				// every get.
				if (_moneySavedRatio == -1) {
					object val = IDataManager.Current.GetConfigurationValue (CONFIGURATION_ROOT_PATH + "Settings", "moneySavedRatio");
					// The stored text is parsed with the en-US number format whatever the current
					// culture, so "0.05" reads as 0.05 even where a comma is the decimal
					// separator. With nothing stored the ratio is 0.04.
					_moneySavedRatio = (val == null)? 0.04f : float.Parse (Convert.ToString(val), new CultureInfo("en-US", false).NumberFormat);
				}
				return _moneySavedRatio;
			}
			set
			{
				_moneySavedRatio = value;
				// Convert into string with no thousands groups and with dot separator for fractional part:
				string val = _moneySavedRatio.ToString (new CultureInfo("en-US", false).NumberFormat);
				// Stored as that text, for example 0.05f becomes "0.05", which the getter's en-US
				// parse reads back unchanged.
				IDataManager.Current.SetConfigurationValue (CONFIGURATION_ROOT_PATH + "Settings", "moneySavedRatio", val);
			}
		}

		public string MoneySavedCurrencySymbol
		{
			get
			{
				if (_moneySavedCurrencySymbol == null) {
					object val = IDataManager.Current.GetConfigurationValue (CONFIGURATION_ROOT_PATH + "Settings", "moneySavedCurrencySymbol");
					// Defaults to "$" when nothing is stored for the group.
					_moneySavedCurrencySymbol = (val == null)? "$" : Convert.ToString(val);
				}
				return _moneySavedCurrencySymbol;
			}
			set
			{
				_moneySavedCurrencySymbol = value;
				IDataManager.Current.SetConfigurationValue (CONFIGURATION_ROOT_PATH + "Settings", "moneySavedCurrencySymbol", _moneySavedCurrencySymbol);
			}
		}

		/// <summary>
		/// Retrieves all the configurations from the configuration DB.
		/// </summary>
		public DataSet GetFilterConfiguration (string MODULE_GUID)
		{
			// The one-argument form is always shallow, so it may be served from this instance's
			// cache.
			return GetFilterConfiguration (MODULE_GUID, true);
		}

		/// <summary>
		/// Retrieves all the configurations from the configuration DB.
		/// </summary>
		public DataSet GetFilterConfiguration (string MODULE_GUID, bool shallow)
		{
			DataSet conf = null;

			// With shallow false the cache is bypassed, and the DataSet is reloaded from the store
			// and then replaces the cached entry.
			if (shallow && _filterConfiguration.ContainsKey (MODULE_GUID)) {
				conf = _filterConfiguration[MODULE_GUID];
			}

			if (conf == null) {
				// Load it from database:
				conf = IDataManager.Current.GetConfigurationKey (CONFIGURATION_ROOT_PATH + "Filters\\" + MODULE_GUID, false);
				// A null result is not cached, so a module with no stored key is looked up again
				// on the next call.
				if (conf != null) {
					_filterConfiguration[MODULE_GUID] = conf;
				}
			}
			return conf;
		}

		/// <summary>
		/// Stores the configuration of a filter module in the configuration DB.
		/// </summary>
		public void SetFilterConfiguration (string MODULE_GUID, DataSet ds)
		{
			// Cache it
			_filterConfiguration[MODULE_GUID] = ds;

			// Save it
			IDataManager.Current.SetConfigurationKey (CONFIGURATION_ROOT_PATH + "Filters\\" + MODULE_GUID, ds);
		}

		#endregion

	}
}
