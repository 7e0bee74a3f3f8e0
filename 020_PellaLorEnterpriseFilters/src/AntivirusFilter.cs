/*
 * Scans mail messages for malware through a shared AntivirusCore and, depending on the
 * per-user-group AntivirusFilterConfiguration, rewrites the message with a warning, marks it for
 * deletion, or replaces it with a warning plus a password-protected zip of the original.
 * Construction wires up shared static state: the scanning core, a reference count of instances
 * using it, the HTML warning template, and a one-time load of every active group's settings. The
 * SMTP-side FilterMessage(IMessageInfo, ...) calls ScanEmail, then RFC822SetBody or builds a
 * delete answer. The IMailMessage overload either reruns that path or maps an earlier SMTP verdict
 * to a result. GetText and Translate resolve the localized strings held in TEXT, and Dispose
 * releases the core when the last counted instance goes away.
 */
using System;
using System.Threading;
using System.Text;
using System.Collections.Specialized;

using PellaLor.Enterprise;
using PellaLor.Enterprise.MailServer;
using PellaLor.Enterprise.Core;
using static PellaLor.Enterprise.Configuration;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.Resources;
using PellaLor.Enterprise.Tools.IO;
using PellaLor.Enterprise.Tools.IO.Zip;
using System.IO;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Web;
using PellaLor.Enterprise.Web.Text;
using PellaLor.Enterprise.Web.Mail;
using static PellaLor.Enterprise.Filters.AntivirusFilterConfiguration;
using ICSharpCode.SharpZipLib.Zip;

namespace PellaLor.Enterprise.Filters {
	public class AntivirusFilter : MarshalByRefObject, ISMTPfilter, ISPAMfilter, IFilter, IModule, ICaching, IDisposable, ITranslatable {
		/// <summary>
		/// Internal outcome of ScanEmail; anything other than CLEAN makes FilterMessage apply the
		/// configured clean type.
		/// </summary>
		private enum SCANNING_RESULT : short {
			CLEAN = 0,
			INFECTED = 1
		}

		/// <summary>
		/// Returned unchanged by DefaultFilterOrder.
		/// </summary>
		internal const int DEFAULT_FILTER_ORDER = 0;

		/// <summary>
		/// Password set on the quarantine zip in RFC822SetBody. GetText also formats it into the
		/// user-facing texts, so changing it here changes both.
		/// </summary>
		internal const string DEFAULT_ZIP_PASSWORD = "iknowwhatiamdoing";

		/// <summary>
		/// Resource section that TextResourceBase looks up for every TextID below, with the
		/// matching TEXT entry as fallback.
		/// </summary>
		internal const string TEXT_SECTION = "AntivirusFilterFenvonix";
		/// <summary>
		/// Each TextID is both the resource entry number and the index into TEXT, so the values
		/// must stay in step with the array order.
		/// </summary>
		internal const int TextIDModuleFullName = 0;
		internal const int TextIDModuleDescription = 1;
		internal const int TextIDHowShouldMalwareBeHandledHeader = 2;
		internal const int TextIDDetectionTypeHeader = 3;
		internal const int TextIDTypeOfScanHeader = 4;
		internal const int TextIDHeuristicsHeader = 5;
		internal const int TextIDScanForViruses = 6;
		internal const int TextIDScanForSpyware = 7;

		internal const int TextIDCleanTypeList = 8;
		internal const int TextIDScanTypeList = 9;
		internal const int TextIDHeuristicLevelList = 10;
		internal const int TextIDDetectionType = 11;
		internal const int TextIDTypeOfScan = 12;
		internal const int TextIDHeuristics = 13;
		internal const int TextIDHowShouldMalwareBeHandled = 14;
		internal const int TextIDReplaceWithAttachment = 15;
		internal const int TextIDReplacedEmailContent = 16;
		internal const int TextIDMalwareAlert = 17;
		internal const int TextIDModuleDescriptionHeader = 18;
		internal const int TextIDMissingLicense = 19;
		internal const int TextIDInfectionMessageDeleted = 20;
		internal const int TextIDInfectionMessageAttached = 21;
		internal const int TextIDEnabled = 22;
		internal const int TextIDDisabled = 23;
		internal const int TextIDFilterState = 24;
		internal const int TextIDAddOnProductDescriptionHeader = 25;
		internal const int TextIDAddOnProductDescription = 26;
		internal const int TextIDNoUserConfigurationAvailable = 27;

		// the names the filter's administration control (AntivirusFilterAdmin) gives the texts above
		internal enum LanguageConstants
		{
			textFilterAdminFullName = TextIDModuleFullName,
			textFilterAdminDescription = TextIDModuleDescription,
			textFilterDescription = TextIDModuleDescription,
			textDefinitionFilterDescription = TextIDModuleDescriptionHeader,
			textFilterEngineDescription = TextIDAddOnProductDescription,
			textFilterEnabled = TextIDFilterState,
			textFilterEnabled_ON = TextIDEnabled,
			textFilterEnabled_OFF = TextIDDisabled,
			textFilterCleanType = TextIDHowShouldMalwareBeHandled,
			textFilterCleanTypeOptions = TextIDCleanTypeList,
			textFilterScanType = TextIDTypeOfScan,
			textFilterScanTypeOptions = TextIDScanTypeList,
			textFilterHeuristicsLevel = TextIDHeuristics,
			textFilterHeuristicsLevelOptions = TextIDHeuristicLevelList,
			textMissingValidLicense = TextIDMissingLicense
		}

		internal static Guid _moduleGuid = new Guid("{C020D21D-B871-4940-9975-1CAA75C9F36D}"); // the module GUID its answer for a deleted mail names
		/// <summary>
		/// Default-language fallback texts indexed by the TextID constants. Several contain {n}
		/// placeholders that only GetText fills, so reading them directly leaves the braces in
		/// place.
		/// </summary>
		internal static readonly string[] TEXT = {
			"PellaLor expert anti-virus",//TextIDModuleFullName
			"PellaLor's award-winning anti-virus engine brought to you as an PellaLor add-on. Now includes virus, spyware and heuristics detection.<br/>Total Security.",//TextIDModuleDescription
			"This section determines how malware should be handled in <i>Monitored Users</i>' personal email folders.",//TextIDHowShouldMalwareBeHandledHeader
			"Allows you to determine what type of malware <i>Fenvonix</i> must detect.",//TextIDDetectionTypeHeader
			"Allows you to determine the type of scan <i>Fenvonix</i> will use.",//TextIDTypeOfScanHeader
			"Use this section to determine how heuristics should be handled.<br/>The <i>anti-virus - engine</i> can detect viruses it has not yet been furnished with signatures for. Heuristics ensures that it also detects new viruses, as well as customised viruses that have been programmed by hand.",//TextIDHeuristicsHeader
			"Allows you to determine whether <i>Fenvonix</i> should detect viruses.",//TextIDScanForViruses
			"Allows you to determine whether <i>Fenvonix</i> should detect spyware and adware.",//TextIDScanForSpyware
			"Cleaning replaces the content of an email that contains malware with a warning message, either as the original mail or as an attachment. <b>It is recommended to use the 'Replace content with safe content - attach original' setting.</b>",//TextIDCleanTypeList
			"Allows you to determine how comprehensive a scan <i>Fenvonix</i> should perform. The setting <b>Deep</b> scans all files and archive types. Note that this setting requires the most time. The setting <b>Quick</b> scans all files, but only a small number of archive types. This setting is faster in comparison to the setting <b>Deep</b>, but less comprehensive.",//TextIDScanTypeList
			"Heuristics contain the factor of abstraction. <b>High</b> heuristics detect the highest number of viruses. <b>High</b> should be set only for critical environments as heuristics might produce false positives.<br/><b>Normal</b> detects most known and unknown viruses. <b>Low</b> detects less viruses, but the risk of false positives is reduced significantly.<br/><b>Recommended Setting: Normal</b>",//TextIDHeuristicLevelList
			"This section allows you to determine what type of malware the <b>anti-virus</b> must detect.<br/><b>Note:</b> Cleaning is not available for recursive archives (<span class=\"red\">*.*</span>) which include spyware and adware.<br/><b>Note:</b> Heuristics functions only on viruses (<span class=\"red\">*.com,*.exe,*.vbs...</span>) and macro viruses (<span class=\"red\">*.doc,*.xls,...*.ppt,...</span>).<br/><b>Recommended Setting: High</b>",//TextIDDetectionType
			"Please select the type of scan you would like to use.<br/><b>Note</b>: The deep scan performs the very finest of scans. The quick scan is faster, but less comprehensive.<br/>Recommended Setting: <b>Deep</b>",//TextIDTypeOfScan
			"Heuristics recognise virus behaviour in files like .DOC. Highest heuristic protection is recommended, if you have no susceptible files on your mail server.<br/><b>Recommended Setting: High</b>",//TextIDHeuristics
			"The anti-virus will delete infected emails or attachments by default, without notifying the sender or the recipient.<br/><b>Option 1:</b> Delete - The selected content will be deleted.<br/><b>Option 2</b> Replace content with safe content - attach original - The selected content will be replaced by a warning message. The email and its potentially malicious attachment will be quarantined in a Compressed File Attachment (*zip, password protected). The password for QUARANTINED.zip is {0}.",//TextIDHowShouldMalwareBeHandled
			"Safe Content replaces the malware.<br/>-QUARANTINED.zip with email and attachment is created.<br/>-Password: {0}{1}The sender will receive a NDR for failed delivery (the re-formatted message is still sent to the authorised recipient).",//TextIDReplaceWithAttachment
			"Email Content has been replaced by <i>Anti-Virus Security</i>!",//TextIDReplacedEmailContent
			"WARNING: Malware has been detected!",//TextIDMalwareAlert
			"<i>Anti-Virus Security</i> is a technology that protects the recipient's computer from potentially unsafe network traffic, like malicious attachments. There are good and bad intelligence types: Adware, Hijackers, Key loggers and Spyware are <font color=\"green\"><b>intelligence</b></font>. Trojans, Virus and Worm are <font color=\"red\"><b>malware</b></font>.<br/><</font><a href=\"http://www.vendor.example/enterprise/permlink.aspx?lid=6003\" target=\"_blank\">please click here for a list of all supported viruses</a>.",//TextIDModuleDescriptionHeader
			"Malicious content has been deleted{1}.[{0}]" + System.Environment.NewLine + "Infected attachments have been removed.\"replacement.txt\" has been added to the top of the email.",//TextIDMissingLicense
			"Malware detected: {0}" + System.Environment.NewLine + System.Environment.NewLine + "Malicious content has been deleted.",//TextIDInfectionMessageDeleted
			"Malware detected: {0}" + System.Environment.NewLine + System.Environment.NewLine + "Email moved to QUARANTINED.zip. Password: {2}",//TextIDInfectionMessageAttached
			"Enabled",//TextIDEnabled
			"Disabled",//TextIDDisabled
			"Filter state:<br/>Sets the filter integration state.",//TextIDFilterState
			"<i>{0}</i><br/>Available as <i>Full Product</i> and <i>Protection Only Product</i>.",//TextIDAddOnProductDescriptionHeader
			"{0} is available as <i>Full Product</i> and <i>Protection Only Product</i>. Updates are available for <i>Full Product</i> clients.<a href=\"http://www.vendor.example/enterprise/permlink.aspx?lid=6003\" target=\"_blank\">Click here for product information.</a><br/>Questions about pricing, licensing and product differences?<a href=\"mailto:sales@vendor.example\">Contact Sales</a>."//TextIDAddOnProductDescription
		};

		/// <summary>
		/// Counts instances that found a core. It is incremented in the constructor and decremented
		/// in Dispose, and reaching zero disposes the shared core.
		/// </summary>
		static long _referenceCounter;

		/// <summary>
		/// Shared by all instances; it is set to null after the last counted instance is disposed,
		/// so the next constructor fetches AntivirusCore.Current again.
		/// </summary>
		static AntivirusCore _virusCore;

		/// <summary>
		/// Raw bytes of the embedded HTML template, read as UTF-8 in RFC822SetBody; it stays null
		/// if extraction produced nothing, and then no HTML body is built.
		/// </summary>
		static byte[] _infectionMailContent;

		/// <summary>
		/// Static, so settings are loaded from the group directory only by the first instance
		/// constructed; later reloads go through ClearCache.
		/// </summary>
		static bool _initialized;

		IUserDirectory _userDirectory = null;

		bool _disposed = false;

		readonly object SyncObject = new object();

		/// <summary>
		/// Set per call by both FilterMessage overloads and reported through CacheResult. Because
		/// it is an instance field, it reflects the most recent call on this instance.
		/// </summary>
		bool _cacheResult = false;

		/// <summary>
		/// Order matters: the core is resolved before the reference count is taken, so only
		/// instances that saw a core are counted and later decrement it in Dispose.
		/// </summary>
		public AntivirusFilter() {
			// The field initializer always leaves this null, so every instance takes the directory
			// from EngineBase.Current.
			if (_userDirectory == null) {
				_userDirectory = EngineBase.Current.UserDirectory;
			}
			// Only the first instance, or the first after the core was released, asks for
			// AntivirusCore.Current. A null answer is published and the
			// installed/definitions/version/outbound flags in Configuration are cleared.
			if (_virusCore == null) {
				_virusCore = AntivirusCore.Current;
				if (_virusCore == null) {
					ExceptionManager.Publish(new FilterException(ModuleGUID, "Antivirus object failed"));
					NotificationManager.PublishMessage("AntivirusFilter object failed");

					Configuration.VIRUSfighterInstalled = false;
					Configuration.VIRUSfighterDefinitions = "";
					Configuration.VIRUSfighterVersion = "";
					Configuration.VIRUSfighterOutboundCheck = false;
				}
			}
			// Counting only when a core exists keeps the increments matched with the decrements in
			// Dispose, which also checks for a non-null core.
			if (_virusCore != null) {
				Interlocked.Increment(ref _referenceCounter);
			}
			if (!_initialized) {
				LoadSettings();
				_initialized = true;
			}
			// The template is extracted once and reused by every instance for every rewritten
			// message.
			if (_infectionMailContent == null) {
				ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Resources.Filters.AntivirusFilter.InfectionFoundMail.htm", out _infectionMailContent);
			}
		}

		/// <summary>
		/// Loads or refreshes the configuration of each user group that is neither suspended nor
		/// deleted. It is also used by ClearCache.
		/// </summary>
		void LoadSettings() {
			lock (SyncObject) {
				foreach (UserGroupList.UserGroupRow ugr in EngineBase.Current.UserGroupDirectory.GetUserGroups().UserGroup.Rows) {
					// Both flags are compared against 0, so any non-zero suspended or deleted
					// value skips the group.
					if (ugr.suspended == 0 && ugr.deleted == 0) {
						LoadSettings(Convert.ToInt32(ugr.userGroupID));
					}
				}
			}
		}

		/// <summary>
		/// If no configuration is registered for the group, a fresh one is built and registered
		/// through FilterConfiguration.SetFilterConfiguration; otherwise the existing object
		/// reloads its own settings.
		/// </summary>
		void LoadSettings(int userGroupID) {
			lock (SyncObject) {
				AntivirusFilterConfiguration config = AntivirusFilterConfiguration.GetFilterConfiguration(userGroupID);
				if (config == null) {
					config = new AntivirusFilterConfiguration(userGroupID);

					FilterConfiguration.SetFilterConfiguration(config);
				} else {
					config.LoadSettings();
				}
			}
		}
		/// <summary>
		/// Convenience overload that discards the textual response.
		/// </summary>
		public FILTER_RESPONSE FilterMessage(IMessageInfo msgInfo, ref IFilterConfiguration filterConfig) {
			string response;
			return FilterMessage(msgInfo, ref filterConfig, out response);
		}
		/// <summary>
		/// Scans the raw message and, on infection, returns MODIFIED with a rewritten RFC 822
		/// message in response, or DELETED with a delete command in response. It returns INCOMPLETE
		/// when the message is null, the filter is off, detection type is None, or the scan finds
		/// nothing.
		/// </summary>
		public FILTER_RESPONSE FilterMessage(IMessageInfo msgInfo, ref IFilterConfiguration filterConfig, out string response) {
			AntivirusFilterConfiguration config = (AntivirusFilterConfiguration)filterConfig;
			// The group's default language, not the recipient's, selects the wording of the
			// warning text.
			int languageID = UserGroupConfiguration.GetUserGroupConfiguration(config.UserGroupID).DefaultLanguage;
			response = null;
			_cacheResult = false;
			if (msgInfo == null) {
				ExceptionManager.Publish(new FilterException(ModuleGUID, "Message is null"));
				return FILTER_RESPONSE.INCOMPLETE;
			}
			// A disabled filter or DetectionType None skips scanning and leaves _cacheResult
			// false.
			if ((!config.DoFilterMessage) || (config.DetectionType == DetectionTypeEnum.None)) {
				return FILTER_RESPONSE.INCOMPLETE;
			}
			//Threading optimization
			lock (msgInfo.SyncRoot) {
				// ScanEmail takes the same SyncRoot lock again; the lock is reentrant on the same
				// thread, so this does not block. On infection, response holds the comma-joined
				// detection names.
				SCANNING_RESULT res = this.ScanEmail(msgInfo, config, out response);
				_cacheResult = true;
				if (res != SCANNING_RESULT.CLEAN) {
					// Example: a scan returning "A,B" becomes "Malware detected: A,B" followed by
					// the deleted notice, and RFC822SetBody then strips all attachments and uses
					// that as the body.
					if (config.CleanType == AntivirusFilterConfiguration.CleanTypeEnum.DeleteInfectedContent) {
						response = String.Format(GetText(languageID, TextIDInfectionMessageDeleted), response);
						response = this.RFC822SetBody(msgInfo.Message, response, false, languageID);
						return FILTER_RESPONSE.MODIFIED;
					}
					if (config.CleanType == AntivirusFilterConfiguration.CleanTypeEnum.DeleteEmail) {
						// The answer is the module GUID followed by a command token; the message
						// itself is not touched here.
						response = "{C020D21D-B871-4940-9975-1CAA75C9F36D}" + //new ModuleGUID as identifier
						   "{DeleteMessage}";  // action
						return FILTER_RESPONSE.DELETED; // the spamfilter itself should not delete, as there is no sender or recipient anymore. Hive will interpret the FILTER_RESPONSE differntly.
					}
					// GetText already substituted the zip password and left a literal {0}, which
					// this Format fills with the detection names before the original is zipped and
					// attached.
					if (config.CleanType == AntivirusFilterConfiguration.CleanTypeEnum.ReplaceContentWithSafeContentAttachOriginal){
						response = String.Format(GetText(languageID, TextIDInfectionMessageAttached), response);
						response = this.RFC822SetBody(msgInfo.Message, response, true, languageID);
						return FILTER_RESPONSE.MODIFIED;
					}
					// Reached for any clean type not handled above; it reports MODIFIED with
					// response still holding only the detection names.
					return FILTER_RESPONSE.MODIFIED;
				}
			}
			return FILTER_RESPONSE.INCOMPLETE;
		}

		/// <summary>
		/// GetFilterConfiguration returns a configuration only when some recipient is a known user
		/// with antivirus enabled. The loop then confirms such a recipient exists, so it returns
		/// true when the group configuration is active.
		/// </summary>
		public bool ShouldFilterMessage(ref string[] emailAddrs) {
			AntivirusFilterConfiguration config = (AntivirusFilterConfiguration) GetFilterConfiguration(ref emailAddrs);
			if ((config == null) || (!config.DoFilterMessage) || (config.DetectionType == DetectionTypeEnum.None)) {
				return false;
			}
			// Addresses that ExtractEmailParts cannot split (null) are skipped rather than failing
			// the check.
			foreach (string curAddr in emailAddrs) {
				string[] address = CommonFunc.ExtractEmailParts(curAddr);
				if (address != null) {
					IUser user = _userDirectory[address[0], address[1], USER_TYPE.MESSAGE_RECIPIENT];
					if (user != null && user.AntivirusEnabled) {
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// The first recipient that resolves to a known user with antivirus enabled decides which
		/// user group's configuration is used; later recipients are ignored. It returns null when
		/// none qualifies.
		/// </summary>
		public IFilterConfiguration GetFilterConfiguration(ref string[] emailAddrs) {
			foreach (string curAddr in emailAddrs) {
				string[] address = CommonFunc.ExtractEmailParts(curAddr);
				if (address != null) {
					IUser user = _userDirectory[address[0], address[1], USER_TYPE.MESSAGE_RECIPIENT];
					if (user != null && user.AntivirusEnabled) {
						return GetFilterConfiguration(user.UserGroupID);
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Type-name strings in "type,assembly" form for the administration controls.
		/// </summary>
		public string FilterAdmin {
			get {
				return "PellaLor.Enterprise.Filters.AntivirusFilterAdmin,RalreFen";
			}
		}

		public string FilterUserAdmin {
			get {
				return "PellaLor.Enterprise.Filters.AntivirusFilterUserAdmin,RalreFen";
			}
		}

		/// <summary>
		/// The getter always returns false and the setter discards its value; the same holds for
		/// Is64BitCompatible returning true.
		/// </summary>
		public bool FilterHide {
			get {
				return false;
			}
			set { //Legacy
			}
		}

		public bool Is64BitCompatible {
			get {
				return true;
			}
			set { // Legacy
			}
		}

		public int DefaultFilterOrder {
			get {
				return DEFAULT_FILTER_ORDER;
			}
		}

		/// <summary>
		/// True only when the last FilterMessage call on this instance finished a scan or mapped an
		/// earlier SMTP verdict without producing a rewritten message.
		/// </summary>
		public bool CacheResult {
			get {
				return _cacheResult;
			}
		}

		public string ModuleShortName {
			get {
				return "sfavirus";
			}
		}

		/// <summary>
		/// The name and description always use the default language; Translate maps them to another
		/// language.
		/// </summary>
		public string ModuleDescription {
			get {
				return TextResourceBase.GetText(TextResourceBase.DEFAULT_LANGUAGE, TEXT_SECTION, TextIDModuleDescription, TEXT[TextIDModuleDescription]);
			}
		}

		public string ModuleFullName {
			get {
				return TextResourceBase.GetText(TextResourceBase.DEFAULT_LANGUAGE, TEXT_SECTION, TextIDModuleFullName, TEXT[TextIDModuleFullName]);
			}
		}

		public Guid ModuleGUID {
			get {
				return _moduleGuid;
			}
		}

		/// <summary>
		/// Store-side entry point. When SMTPProcessed is "0" or "1" it rescans through the other
		/// overload; when it is "2" it maps the earlier detection straight to a result; any other
		/// value leaves INCOMPLETE. Users without AntivirusEnabled and DetectionType None are
		/// skipped entirely.
		/// </summary>
		public void FilterMessage(ref IMailMessage pMessage, ref StringDictionary pFilterProperties, ref IFilterConfiguration filterConfig, ref IFilterResult filterResult) {
			AntivirusFilterConfiguration config = (AntivirusFilterConfiguration) filterConfig;
			_cacheResult = false;
			filterResult.Result = FILTER_RESPONSE.INCOMPLETE;
			if (pMessage == null) {
				ExceptionManager.Publish(new FilterException(ModuleGUID, "Message is null"));
				return;
			}
			// Unlike the SMTP path, DoFilterMessage is not checked here; the owner's
			// AntivirusEnabled flag decides instead.
			if ((config.DetectionType != DetectionTypeEnum.None) && (pMessage.Owner.AntivirusEnabled)) {
				if ((pMessage.SMTPProcessed == "0") || (pMessage.SMTPProcessed == "1")) { // nothing (0) or filtered by SMTP
					string response = null;
					filterResult.Result = FilterMessage(pMessage.MessageInfo ,ref filterConfig, out response);
					// A non-empty response means the message was rewritten or a delete command was
					// produced, so the result must not be cached; an empty or null response means
					// the message was clean.
					if ((response != null) && (response.Length > 0)) {
						if (config.CleanType == AntivirusFilterConfiguration.CleanTypeEnum.DeleteInfectedContent) {
							pMessage.OrginalMessage = response;
						} else
							if (config.CleanType == AntivirusFilterConfiguration.CleanTypeEnum.DeleteEmail) {
								// the spamfilter itself should not delete, as there is no sender or recipient anymore. 
								// Hive will interpret the FILTER_RESPONSE differntly.
							} else
								if (config.CleanType == AntivirusFilterConfiguration.CleanTypeEnum.ReplaceContentWithSafeContentAttachOriginal) {
									pMessage.OrginalMessage = response;
								}
						_cacheResult = false;
					} else {
						_cacheResult = true;
					}
				} else {
					// No rescan for "2": the verdict is derived from the clean type alone, and the
					// message text is left as it is.
					if (pMessage.SMTPProcessed == "2") { // malware detected!!!!
						if (config.CleanType == AntivirusFilterConfiguration.CleanTypeEnum.DeleteInfectedContent) {
							filterResult.Result = FILTER_RESPONSE.MODIFIED;
						} else
							if (config.CleanType == AntivirusFilterConfiguration.CleanTypeEnum.DeleteEmail) {
								filterResult.Result = FILTER_RESPONSE.DELETED;
							} else
								if (config.CleanType == AntivirusFilterConfiguration.CleanTypeEnum.ReplaceContentWithSafeContentAttachOriginal) {
									filterResult.Result = FILTER_RESPONSE.MODIFIED;
								}
						_cacheResult = true;
					}
				}
			}
		}

		/// <summary>
		/// No client messages are handled; properties are never marked for saving.
		/// </summary>
		public void ProcessClientMessages(string pMessage, ref IMailMessage pMessageData, ref StringDictionary pFilterProperties, out bool pSaveProperties) {
			pSaveProperties = false;
		}

		/// <summary>
		/// There is no post-filter step, so the post result is always INCOMPLETE.
		/// </summary>
		public void PostFilterMessage(ref IMailMessage pMessage, ref StringDictionary pFilterProperties, ref IFilterConfiguration filterConfig, ref IFilterResult filterResult) {
			filterResult.PostResult = FILTER_RESPONSE.INCOMPLETE;
		}

		/// <summary>
		/// Only the owner's AntivirusEnabled flag is consulted; group configuration is not checked.
		/// </summary>
		public bool ShouldProcess(ref IMailMessage pMessage) {
			return pMessage.Owner.AntivirusEnabled;
		}

		#region ISMTPfilter Members
		public IFilterConfiguration GetFilterConfiguration(int userGroupID) {
			return AntivirusFilterConfiguration.GetFilterConfiguration(userGroupID);
		}
		#endregion

		/// <summary>
		/// Returns INFECTED only when the core reports at least one result. A failed Scan call or
		/// any exception is logged and yields CLEAN, with infection left empty.
		/// </summary>
		SCANNING_RESULT ScanEmail(IMessageInfo msgInfo, AntivirusFilterConfiguration filterConfig, out string infection) {
			SCANNING_RESULT scanResult = SCANNING_RESULT.CLEAN;
			infection = "";
			StringBuilder result = new StringBuilder(64);
			IntPtr ScanReference = IntPtr.Zero;
			byte[] buffer = null;
			try {
				lock (msgInfo.SyncRoot) {
					// The message is encoded as ASCII, so the buffer length equals the string
					// length, and that length is passed to Scan.
					buffer = System.Text.Encoding.ASCII.GetBytes(msgInfo.Message);
					uint retryCount;
					// Scan returns success as a bool and hands back a handle plus retryCount.
					// retryCount is used below as the number of results to fetch through
					// GetScanResult.
					if (_virusCore.Scan(buffer, Convert.ToUInt32(buffer.Length),
						filterConfig.ScanSpyware,
						filterConfig.ScanVirus,
						(AntivirusCore.AVE_Scan_type_t)filterConfig.ScanType,
						(AntivirusCore.AVE_Heu_level_t)filterConfig.HeuristicLevel,
						out ScanReference,
						out retryCount)) {
						// Each successful GetScanResult is appended with a comma separator. For
						// example, three results where index 1 fails give "r0,r2".
						if (retryCount > 0) {
							StringBuilder tempInfection = new StringBuilder(128);
							for (uint retries = 0; retries != retryCount; ++retries) {
								string instResult;
								if (_virusCore.GetScanResult(ScanReference, retries, out instResult)) {
									if (tempInfection.Length > 0) {
										tempInfection.Append(',');
									}
									tempInfection.Append(instResult);
								}
							}
							infection = tempInfection.ToString();
							scanResult = SCANNING_RESULT.INFECTED;
						}
					} else {
						// A scan that could not run is only logged; the message is treated as
						// clean.
						ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adUnspecified, STATUS_TYPE.adError, "Could not scan e-mail for virus");
					}
				}
			} catch (Exception e) {
				// Exceptions are published and swallowed, so callers see CLEAN and an empty
				// infection string.
				ExceptionManager.Publish(new FilterException(ModuleGUID, "Antivirus filter failure", e), EXCEPTION_LOG_LEVEL.ERROR);
			} finally {
				// The handle is released in finally, so it is returned to the core on every path,
				// including exceptions.
				if (ScanReference != IntPtr.Zero) {
					_virusCore.ReleaseHandle(ScanReference);
					ScanReference = IntPtr.Zero;
				}
				buffer = null;
			}
			return scanResult;
		}

		/// <summary>
		/// Builds a replacement RFC 822 message from the original: attachments removed, newTxtBody
		/// as text, the HTML template as HTML body, and optionally the original zipped as
		/// QUARANTINED.zip. On any failure it falls back to a bare message with only the text body.
		/// </summary>
		string RFC822SetBody(string rfc822Original, string newTxtBody, bool attachOriginal, int languageID) {
			string modifiedMessage = "";
			string tempZipFileName = null;
			try {
				using (Mail fMail = new Mail()) {
					fMail.RFC822 = rfc822Original;
					// Headers from the original are kept while all attachments are dropped, so
					// infected parts cannot survive the rewrite.
					fMail.ClearAttachments();
					fMail.TextBody = newTxtBody;
					if (_infectionMailContent != null) {
						string html = Encoding.UTF8.GetString(_infectionMailContent);
						html = html.Replace("{TITLE}", TextResourceBase.GetText(languageID, AntivirusFilter.TEXT_SECTION, AntivirusFilter.TextIDReplacedEmailContent, TEXT[AntivirusFilter.TextIDReplacedEmailContent]));
						html = html.Replace("{HEADER}", TextResourceBase.GetText(languageID, AntivirusFilter.TEXT_SECTION, AntivirusFilter.TextIDMalwareAlert, TEXT[AntivirusFilter.TextIDMalwareAlert]));
						// The zip password is bolded and line breaks become <br> so the plain-text
						// warning renders in the HTML template.
						html = html.Replace("{INFECTIONMESSAGE}", newTxtBody.Replace(AntivirusFilter.DEFAULT_ZIP_PASSWORD, "<b>" + AntivirusFilter.DEFAULT_ZIP_PASSWORD + "</b>").Replace(System.Environment.NewLine, "<br>"));
						fMail.HtmlBody = html;

						// Processes the HTML body using the Images folder under the installation
						// path.
						MailHelper.PrepareHtmlBody(fMail, Configuration.InstallationPath + "\\Images\\");

					}
					if (attachOriginal) {
						// A temp file with a GUID name avoids collisions between concurrent
						// rewrites; the finally block deletes it.
						tempZipFileName = Configuration.MessageWorkPath + "\\" + Guid.NewGuid().ToString("D") + ".tmp";
						ZipOutputStream stream = new ZipOutputStream(File.Create(tempZipFileName, 4096));
						stream.IsStreamOwner = true;
						stream.SetLevel(9); // 9 means best compression

						// Setting Password makes SharpZipLib encrypt the mail.eml entry, so mail
						// clients cannot open the original without the password.
						stream.Password = DEFAULT_ZIP_PASSWORD;
						stream.PutNextEntry(new ZipEntry("mail.eml"));

						// The byte count passed is the string length; that matches only because
						// ASCII encoding yields one byte per character.
						stream.Write(Encoding.ASCII.GetBytes(rfc822Original),0,rfc822Original.Length);
						stream.Finish();
						stream.Close();
						stream = null;
						fMail.AddFile(tempZipFileName, "QUARANTINED.zip", "application/x-zip-compressed");
					}
					// The message is serialized while the temp zip still exists; the file is
					// deleted only afterwards in finally.
					modifiedMessage = fMail.RFC822;
				}

			} catch (Exception e) {
				// The fallback mail has no headers from the original and no attachment, only the
				// warning text.
				ExceptionManager.Publish(e, EXCEPTION_LOG_LEVEL.ERROR);
				using (Mail safeMail = new Mail()) {
					safeMail.TextBody = newTxtBody;
					modifiedMessage = safeMail.RFC822;
				}
			} finally {
				// Runs on success and failure alike; tempZipFileName is set only when a zip was
				// requested.
				if (tempZipFileName != null) {
					FileUtilities.DeleteFile(tempZipFileName);
				}
			}
			return modifiedMessage;
		}

		/// <summary>
		/// Reverse lookup: finds the first TEXT index whose default-language text equals text
		/// exactly and returns that entry in toLangID. Unmatched text comes back unchanged.
		/// </summary>
		public string Translate(string text, int toLangID) {
			for (int i = 0, end = TEXT.Length; i != end; i++) {
				// Raw entries are compared, so texts that GetText has already formatted will not
				// match and come back untranslated.
				if (TextResourceBase.GetText(TextResourceBase.DEFAULT_LANGUAGE, TEXT_SECTION, i, TEXT[i]) == text) {
					return TextResourceBase.GetText(toLangID, TEXT_SECTION, i, TEXT[i]);
				}
			}
			return text;
		}

		/// <summary>
		/// Looks up the localized text and, for specific IDs, fills its placeholders, sometimes
		/// from other texts fetched through recursive GetText calls. Any other ID is returned raw,
		/// braces included.
		/// </summary>
		public static string GetText(int languageID, int textID) {
			string text = TextResourceBase.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
			// String.Format ignores unused arguments, so a text whose translation has fewer
			// placeholders still formats without error.
			if (textID == TextIDDetectionTypeHeader) {
				text = String.Format(text, "<b>" + GetText(languageID, TextIDDetectionType) + ":</b><br/>",// {0} = "Detection Type"
					GetText(languageID, TextIDModuleFullName)); // {1} = PellaLor expert anti-virus
			} else
				if (textID == TextIDTypeOfScanHeader) {
					text = String.Format(text, "<b>" + GetText(languageID, TextIDTypeOfScan) + "</b><br/>"); // {0} = "Type of Scan"
				} else
					if (textID == TextIDHeuristicsHeader) {
						text = String.Format(text, "<b>" + GetText(languageID, TextIDHeuristics) + "</b><br/>"); // {0} = "Heuristics"
					} else
						if (textID == TextIDHowShouldMalwareBeHandledHeader) {
							text = String.Format(text, "<b>" + GetText(languageID, TextIDHowShouldMalwareBeHandled) + "</b><br/>"); // {0} = "How should malware be handled?"
						} else
							if (textID == TextIDReplaceWithAttachment) {
								// Six arguments are passed; only those named by the text's
								// placeholders appear in the result.
								text = String.Format(text, GetText(languageID, TextIDReplacedEmailContent), "<br/><br/>", DEFAULT_ZIP_PASSWORD, "<br/><br/>", "<b><font color=\"red\">", "</font></b>"); // {0} = "Email Content has been replaced by <i>Anti-Virus Security</i>!" {2} = zip password
							} else
								if (textID == TextIDModuleDescriptionHeader) {
									text = String.Format(text, GetText(languageID, TextIDModuleDescription)); // {0} = Descripton text
								} else
									if (textID == TextIDMissingLicense) {
										// The default text uses only {0} and {1}, giving
										// "Malicious content has been deleted<br/><br/>.[<full
										// name>]"; the remaining arguments serve translations that
										// use them.
										text = String.Format(text,
											GetText(languageID, TextIDModuleFullName), // {0} = "PellaLor expert anti-virus"
											 "<br/><br/>", // {1}
											"<a href=\"http://en.wikipedia.org/wiki/Malware\" target=\"_blank\">", // {2}
											"</a>", // {3}
											"<span style=\"color:red;font-weight:bold;text-transform:uppercase;\">", // {4}
											"</span>",  // {5}
											"<br/><br/>", // {6}
											"<a href=\"http://www.vendor.example/enterprise/permlink.aspx?lid=6003\" target=\"_blank\">", // {7}
											"</a>", // {8}
											"<a href=\"mailto:sales@vendor.example\">",// {9}
											"</a>"); // {10}

									} else
										if (textID == TextIDInfectionMessageAttached) {
											// Formats only partially: {0} is replaced by a literal
											// "{0}" plus two line breaks, and {2} by the zip
											// password. The result is "Malware detected: {0}",
											// four line breaks, then the password line, ready for
											// FilterMessage to format a second time with the
											// detection names.
											text = String.Format(text, "{0}" + System.Environment.NewLine + System.Environment.NewLine,
												System.Environment.NewLine + System.Environment.NewLine,
												DEFAULT_ZIP_PASSWORD);
										} else
											if (textID == TextIDFilterState) {
												// Built from two entries of the "AntivirusFilter"
												// section, each with its own fallback, joined by
												// <br/>; the TEXT entry for this ID is not used.
												text =  TextResourceBase.GetText(languageID, "AntivirusFilter", TextIDHeuristicLevelList, "Filter state:") + 
													"<br/>" +
													TextResourceBase.GetText(languageID, "AntivirusFilter", TextIDDetectionType, "Sets the filter integration state.");
											} else
												if (textID == TextIDEnabled) {
													// Enabled and Disabled are read from entries 1 and 0
													// of the "AntivirusFilter" section, with the English
													// words as fallbacks.
													text = TextResourceBase.GetText(languageID, "AntivirusFilter", 1, "Enabled");
												} else
													if (textID == TextIDDisabled) {
														text = TextResourceBase.GetText(languageID, "AntivirusFilter", 0, "Disabled");
													} else
														if (textID == TextIDAddOnProductDescriptionHeader) {
															// The text is wrapped in bold before formatting, so
															// {0}, the module full name, also ends up in bold.
															text = String.Format("<b>" + text + "</b>", AntivirusFilter.GetText(languageID, AntivirusFilter.TextIDModuleFullName));
														} else
															if (textID == TextIDAddOnProductDescription) {
																text = String.Format(text,
																	AntivirusFilter.GetText(languageID, AntivirusFilter.TextIDModuleFullName), // {0} = module full name
																	"<a href=\"http://www.vendor.example/enterprise/permlink.aspx?lid=6003\" target=\"_blank\">", // {1}
																	"</a>", // {2}
																	"<a href=\"mailto:sales@vendor.example\">", // {3}
																	"</a>"); // {4}
															}

			return text;
		}

		/// <summary>
		/// Passes the raw TEXT entry as the fallback; no placeholders are filled here.
		/// </summary>
		internal static string[] GetMultipleEntryText(int languageID, int textID) {
			return TextResourceBase.GetMultipleEntryText(languageID, TEXT_SECTION, textID, TEXT[textID]);
		}

		#region IDisposable Members

		/// <summary>
		/// The _disposed guard makes repeated calls no-ops, so each instance decrements the shared
		/// counter at most once.
		/// </summary>
		public void Dispose() {
			if (!_disposed) {
				Dispose(true);
				GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// Only an explicit Dispose passes true, so only that path touches the shared core. The
		/// last counted instance disposes it and clears the static field.
		/// </summary>
		void Dispose(bool disposing) {
			if (disposing) {
				lock (SyncObject) {
					if (_virusCore != null) {
						// Decrement is only done when a core exists, matching the constructor,
						// which incremented only in that case.
						if (Interlocked.Decrement(ref _referenceCounter) == 0) {
							_virusCore.Dispose();
							_virusCore = null;
						}
					}
				}
			}

			_disposed = true;
		}

		#endregion

		#region ICaching Members

		/// <summary>
		/// Clearing the cache reloads every active group's configuration, which picks up groups
		/// added since construction.
		/// </summary>
		public void ClearCache() {
			LoadSettings();
		}

		#endregion
	}
}
