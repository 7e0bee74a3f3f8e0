/*
 * Classifies each message as must-not-be-spam, spam or not applied by checking every sender
 * address and its domain against per-user lists from the filter properties and global lists from a
 * SenderFilterConfiguration, in a fixed priority order. The constructor loads that configuration
 * through the SenderFilterConfiguration cache, and FilterMessage receives it again as its
 * filterConfig argument. ProcessClientMessages rebuilds the user's filter properties from an
 * "updatecfg" client message in one of two body formats. Display texts sit in TEXT by index, and
 * two enums name those indices for the admin views. A static counter shared by all instances rises
 * on settings loads that find lockdown on and falls on every dispose.
 */
using System;
using System.Web;
using System.Data;
using System.Threading;
using System.Collections.Specialized;

using static PellaLor.Enterprise.Configuration;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.MailServer;
using PellaLor.Enterprise.Web.Text;
using PellaLor.Enterprise.Tools;

namespace PellaLor.Enterprise.Filters
{
	/// <summary>
	/// Filters messages by whitelisted and blacklisted senders.
	/// </summary>
	public class SenderFilter : SPAMfilter, IDisposable
	{
		/// <summary>
		/// Section passed to every TextResourceBase lookup; the key is an index into TEXT, and the
		/// TEXT entry is the fallback text.
		/// </summary>
		internal const string TEXT_SECTION = "SenderFilter";

		/// <summary>
		/// Per-instance lock taken by LoadSettings and Dispose(bool); the static counter itself is
		/// changed with Interlocked.
		/// </summary>
		private readonly Object SyncObject = new object();
		/// <summary>
		/// Set by Dispose(bool) so that the public Dispose releases only once.
		/// </summary>
		private bool _disposed = false;

		internal const int DEFAULT_FILTER_ORDER = 1;

		// section name
		// index from 0 to n
		// default english text
		internal static readonly string[] TEXT = new string[] {		
			"Invalid IP",								//  0	   
			"Blacklisted senders",						//  1	   
			"Whitelisted senders",						//  2	   

			"Sender",									//  3	 
			"In Å‚Address æ list",							//  4
			"In Åaddress æ list",							//  5			
			"In Åemail æ list",							//  6	 
			"In Ådomain æ list",							//  7	 
			"In Åwhitelist æ",							//  8	
			"In Åblacklist æ",							//  9	 

			"Copied from {0}",							// 10

			"e-mail",									// 11
			"address",									// 12
			"domain",									// 13

			"at end of",								// 14
			"at end of global",							// 15
			"at end of user",							// 16

			"No valid sender address found",			// 17

			"Global list",								// 18
			"User list",								// 19

			"User Whitelist email found",				// 20
			"User Whitelist domain found",				// 21
			"User Blacklist email found",				// 22
			"User Blacklist domain found",				// 23

			"Global Whitelist Email found",				// 24
			"Global Whitelist Domain found",			// 25
			"Global Blacklist Email found",				// 26
			"Global Blacklist Domain found",			// 27

			"Internal email",							// 28
			"Lockdown enabled",							// 29

			"/UBLD",									// 30
			"/GBLD",									// 31
			"/UWLD",									// 32
			"/GWLD",									// 33

			"Whitelists and blacklists",				// 34
			"Sender filter",							// 35
			"The filter for whitelisting and blacklisting of senders.", // 36
			"Enter the e-mail addresses of senders you want to whitelist or blacklist. Wildcards are supported, for example all senders within a domain can be identified by the wildcards domain.* or just *@domain.com",				// 37

			// the administration controls' buttons, import, notices and errors (SenderFilterAdmin)
			"Add",				// 38 ADD
			"Remove",				// 39 REMOVEB
			"Import",				// 40 IMPORT
			"Export",				// 41 EXPORT
			"Import",				// 42 IMPORTB
			"Cancel",				// 43 CANCELB
			"File to import:",				// 44 IMP_FILE
			"Entries are separated by",				// 45 IMP_SEPERATORS
			"New line",				// 46 IMP_LF
			"Semicolon",				// 47 IMP_SEMICOLON
			"Comma",				// 48 IMP_COMMA
			"Import",				// 49 IMP_TYPE
			"Append to the list",				// 50 IMP_APPEND
			"Replace the list",				// 51 IMP_OVERWRITE
			"The file could not be imported: ",				// 52 IMP_ERROR
			"Import e-mail addresses to the whitelist",				// 53 IMPORT_EMAIL_WHITELIST
			"Import domains to the whitelist",				// 54 IMPORT_DOMAIN_WHITELIST
			"Import e-mail addresses to the blacklist",				// 55 IMPORT_EMAIL_BLACKLIST
			"Import domains to the blacklist",				// 56 IMPORT_DOMAIN_BLACKLIST
			"Please choose a file to import",				// 57 INVALID_FILENAME
			"The file could not be uploaded",				// 58 UPLOAD_ERROR
			"Invalid e-mail address",				// 59 INVALID_EMAIL
			"Invalid domain",				// 60 INVALID_DOMAIN
			"The e-mail address is on the whitelist",				// 61 EMAIL_ON_WHITELIST
			"The e-mail address is on the blacklist",				// 62 EMAIL_ON_BLACKLIST
			"The domain is on the whitelist",				// 63 DOMAIN_ON_WHITELIST
			"The domain is on the blacklist",				// 64 DOMAIN_ON_BLACKLIST
			"The e-mail address is already on the list",				// 65 EMAIL_EXISTS
			"The domain is already on the list",				// 66 DOMAIN_EXISTS
			"Error",				// 67 ERRORCAP
			"Please enter a valid e-mail address",				// 68 INVAL_EMLA
			"Invalid sender address",				// 69 INVAL_SAD
			"Please enter a valid domain",				// 70 INVAL_DOM
			"Only mails of whitelisted senders are let through",				// 71 LOCKDOWN_EXPLAIN
			"Ignore internal e-mails",				// 72 LOCKDOWN_INTERNAL
			"Mails between the organization's own addresses are let through in lockdown"				// 73 LOCKDOWN_INTERNAL_EXPLAIN
		};

		/// <summary>
		/// The texts under the names the administration control (SenderFilterAdmin) of another generation gives them, joined
		/// by meaning: its two sections show the white lists and the black lists, each an e-mail list and a domain list.
		/// </summary>
		internal enum T
		{
			/// <summary>
			/// Each value is an index into TEXT, and several names share an index: WHITE and
			/// EMAIL_ADDRESS both read 11 ("e-mail"), BLACK and SADRESS_ADDRESS both read 13
			/// ("domain"). With duplicate values, ToString on such a member may give either name,
			/// so use the numeric value.
			/// </summary>
			SFNAME = 35,
			DESC = 36,
			/// <summary>
			/// SF reads index 2, "Whitelisted senders", and CF reads index 1, "Blacklisted
			/// senders".
			/// </summary>
			SF = 2,
			CF = 1,
			WHITE = 11,
			BLACK = 13,
			EMAIL_ADDRESS = 11,
			SADRESS_ADDRESS = 13,
			LOCKDOWN = 29,
			/// <summary>
			/// From here the values run 38 to 73 in TEXT order, so a new text appended to TEXT
			/// takes the next free index here.
			/// </summary>
			ADD = 38,
			REMOVEB = 39,
			IMPORT = 40,
			EXPORT = 41,
			IMPORTB = 42,
			CANCELB = 43,
			IMP_FILE = 44,
			IMP_SEPERATORS = 45,
			IMP_LF = 46,
			IMP_SEMICOLON = 47,
			IMP_COMMA = 48,
			IMP_TYPE = 49,
			IMP_APPEND = 50,
			IMP_OVERWRITE = 51,
			IMP_ERROR = 52,
			IMPORT_EMAIL_WHITELIST = 53,
			IMPORT_DOMAIN_WHITELIST = 54,
			IMPORT_EMAIL_BLACKLIST = 55,
			IMPORT_DOMAIN_BLACKLIST = 56,
			INVALID_FILENAME = 57,
			UPLOAD_ERROR = 58,
			INVALID_EMAIL = 59,
			INVALID_DOMAIN = 60,
			EMAIL_ON_WHITELIST = 61,
			EMAIL_ON_BLACKLIST = 62,
			DOMAIN_ON_WHITELIST = 63,
			DOMAIN_ON_BLACKLIST = 64,
			EMAIL_EXISTS = 65,
			DOMAIN_EXISTS = 66,
			ERRORCAP = 67,
			INVAL_EMLA = 68,
			INVAL_SAD = 69,
			INVAL_DOM = 70,
			LOCKDOWN_EXPLAIN = 71,
			LOCKDOWN_INTERNAL = 72,
			LOCKDOWN_INTERNAL_EXPLAIN = 73,
		}

		/// <summary>
		/// The texts under the names the user view (SenderFilterUserAdmin) gives them.
		/// </summary>
		internal enum FILTERTEXT
		{
			/// <summary>
			/// Indices 35 and 36 are the same entries that ModuleFullName and ModuleDescription
			/// read.
			/// </summary>
			MODULE_FULL_NAME = 35,
			MODULE_USER_DESCRIPTION = 36,
			WHITE_LIST_NOTE = 2,
			BLACK_LIST_NOTE = 1,
			EMAIL = 11,
			DOMAIN = 13
		}

		/// <summary>
		/// Returned by ModuleGUID and attached to the FilterException published when a lockdown
		/// count fails.
		/// </summary>
		internal static Guid _moduleGuid = new System.Guid ("{6F90B3A8-D3A2-4a69-9ADF-103910EA4B27}");

		/// <summary>
		/// Static, so every instance shares it: LoadSettings raises it only when the loaded
		/// configuration is locked down, and every Dispose lowers it.
		/// </summary>
		private static long _referenceCounter = 0;

		public SenderFilter() : base ()
		{
			LoadSettings ();
		}

		/// <summary>
		/// Reuses the cached configuration for the group and reloads it, or creates a new one and
		/// caches it, all under SyncObject so two loads on this instance cannot interleave.
		/// </summary>
		protected override void LoadSettings (int userGroupID)
		{
			// locking so no settings are loaded twice
			lock (SyncObject)
			{
				// A null result means no configuration is cached for this group yet.
				SenderFilterConfiguration senderFilterConfig = SenderFilterConfiguration.GetFilterConfiguration (userGroupID);

				// create a new config if one is not in cache
				if (senderFilterConfig == null)
				{
					senderFilterConfig = new SenderFilterConfiguration(userGroupID);
					// Stored so that later GetFilterConfiguration calls for this group return this
					// object.
					SenderFilterConfiguration.SetFilterConfiguration (senderFilterConfig);
				}
				else
				{
					// The cached object is kept and told to reload, so code already holding it
					// keeps the same reference.
					senderFilterConfig.LoadSettings();
				}
				

				// Only loads that find lockdown on are counted.
				if (senderFilterConfig.IsLockedDowned)
				{
					try
					{
						Interlocked.Increment(ref _referenceCounter);
					}
					catch(Exception ao)
					{
						// A failure is reported both to the exception log and as a notification,
						// and the load still completes.
						ExceptionManager.Publish(new FilterException(ModuleGUID, "SenderFilter object failed", ao));
						NotificationManager.PublishMessage("SenderFilter object failed: " + ao.Message);
					}
				}
			}
		}

		/// <summary>
		/// Reverse lookup: finds the first TEXT index whose default-language text equals the
		/// argument exactly, then returns that index's text in toLangID. "Import" occurs at 40, 42
		/// and 49, so it always resolves through 40. Text that matches no entry comes back
		/// unchanged, after up to one lookup per TEXT entry.
		/// </summary>
		public override string Translate (string text, int toLangID)
		{
			for (int i=0, n = TEXT.Length; i<n; i++)
			{
				if (TextResourceBase.GetText(TextResourceBase.DEFAULT_LANGUAGE, TEXT_SECTION, i, TEXT[i]) == text)
				{
					return TextResourceBase.GetText (toLangID, TEXT_SECTION, i, TEXT[i]);
				}
			}

			return text;
		}

		public override void FilterMessage (ref IMailMessage message,
			ref StringDictionary filterProperties, ref IFilterConfiguration filterConfig, ref IFilterResult filterResult)
		{
			// Progress marker raised as the method advances; it is logged as "MethodIndex" with
			// any exception, e.g. 6 for a failure in the global list lookups.
			ushort methodIndex = 0;
			// The cast sits outside the try block, so a configuration of another type throws to
			// the caller instead of being logged.
			SenderFilterConfiguration config = (SenderFilterConfiguration)filterConfig;
				
			try
			{
				methodIndex = 1;

				if (message == null || message.SenderEmail == null)
				{
					filterResult.Result = FILTER_RESPONSE.NOT_APPLIED;
					return;
				}

				// Adds up the lengths of all sender entries; a total of zero (no entries, or only
				// empty ones) marks the message as spam, while an entry of just spaces has length
				// 1 and passes this check.
				int ccLen = 0;
				StringCollection sc = message.SenderEmailCollection;
				for (int i = 0; i != sc.Count; i++)
				{
					ccLen += sc[i].Length;
				}
				if (ccLen == 0)
				{
					filterResult.Result = FILTER_RESPONSE.SPAM;
					return;
				}

				methodIndex = 2;

				string senderAddress = string.Empty;
				string senderDomain = string.Empty;

				methodIndex = 3;

				string[] emailUserBlackList, senderDomainUserBlackList, emailUserWhiteList, senderDomainUserWhitelist;
				
				// Array.BinarySearch finds entries only in arrays sorted by the default comparer,
				// so the four user lists must come back sorted.
				SenderFilterConfiguration.SortUserFilterProperties (filterProperties, 
					out emailUserWhiteList, out senderDomainUserWhitelist, out emailUserBlackList, out senderDomainUserBlackList);

				// filter all sender addresses
				int ccCount = sc.Count;
				// Senders are checked in order, and the first rule that fires returns, so a later
				// sender is examined only when earlier ones fired nothing.
				for (int i = 0; i != ccCount; i++)
				{
					senderAddress = sc[i].Trim();
					senderDomain = senderAddress.Substring(senderAddress.IndexOf("@") + 1).Trim();

					// Empty parts become null, and a null search value matches no non-null list
					// entry.
					if (senderAddress.Length == 0) 
						senderAddress = null;
					if (senderDomain.Length == 0)
						senderDomain = null;


					methodIndex = 4;

					bool userWl_emailFound = (Array.BinarySearch (emailUserWhiteList, senderAddress) > -1);
					bool userWl_domainFound = (Array.BinarySearch (senderDomainUserWhitelist, senderDomain) > -1);

					bool userBl_emailFound = (Array.BinarySearch (emailUserBlackList, senderAddress) > -1);
					bool userBl_domianFound = (Array.BinarySearch (senderDomainUserBlackList, senderDomain) > -1);


					// user: whitelist
					if (userWl_emailFound)
					{
						// A user-whitelisted address wins over every other rule, including the
						// user blacklist.
						filterResult.SetHeader("X-SEM-SENDERFILTER", "UserWhiteListEmailFound", true);
						filterResult.Result = FILTER_RESPONSE.MUST_NOT_BE_SPAM;
						return;
					}
					else
					{
						if ((config.IsLockedDowned && userWl_domainFound) ||
							(!config.IsLockedDowned && userWl_domainFound && !userBl_emailFound))
						{
							filterResult.SetHeader("X-SEM-SENDERFILTER", "UserWhiteListDomainFound", true);
							filterResult.Result = FILTER_RESPONSE.MUST_NOT_BE_SPAM;
							return;
						}
					}

					methodIndex = 5;

					// user: blacklist
					if (!config.IsLockedDowned)
					{
						// Blacklists act only without lockdown; when both the address and the
						// domain match, the header names the address match.
						if (userBl_emailFound || userBl_domianFound)
						{
							filterResult.SetHeader("X-SEM-SENDERFILTER", ((userBl_emailFound) ? "UserBlackListEmailFound" : "UserBlackListDomainFound"), true);
							filterResult.Result = FILTER_RESPONSE.SPAM;
							return;
						}
					}

					methodIndex = 6;

					// Each global list uses WildcardMatch when its configuration flag reports
					// wildcard entries, and a binary search on the sorted array otherwise.
					bool gblWl_emailFound = (config.GlobalWhiteListEmail_HasWildcard) ? 
						CommonFunc.WildcardMatch(config.GlobalWhiteListEmail, senderAddress, false) :
						(Array.BinarySearch (config.GlobalWhiteListEmail, senderAddress) > -1);
					bool gblWl_domainFound = (config.GlobalWhiteListDomain_HasWildcard) ?
						CommonFunc.WildcardMatch(config.GlobalWhiteListDomain, senderDomain, false) :
						(Array.BinarySearch (config.GlobalWhiteListDomain, senderDomain) > -1);

					bool gblBl_emailFound = (config.GlobalBlackListEmail_HasWildcard) ?
						CommonFunc.WildcardMatch(config.GlobalBlackListEmail, senderAddress, false) :
						(Array.BinarySearch (config.GlobalBlackListEmail, senderAddress) > -1);
					bool gblBl_domianFound = (config.GlobalBlackListDomain_HasWildcard) ?
						CommonFunc.WildcardMatch(config.GlobalBlackListDomain, senderDomain, false) :
						(Array.BinarySearch (config.GlobalBlackListDomain, senderDomain) > -1);

					// global: whitelist
					if (gblWl_emailFound)
					{
						filterResult.SetHeader("X-SEM-SENDERFILTER", "GlobalWhiteListEmailFound", true);
						filterResult.Result = FILTER_RESPONSE.MUST_NOT_BE_SPAM;
						return;
					}
					else
					{
						// Same domain rule as for the user whitelist, using the global blacklist.
						if ((config.IsLockedDowned && gblWl_domainFound) ||
							(!config.IsLockedDowned && gblWl_domainFound && !gblBl_emailFound))
						{
							filterResult.SetHeader("X-SEM-SENDERFILTER", "GlobalWhiteListDomainFound", true);
							filterResult.Result = FILTER_RESPONSE.MUST_NOT_BE_SPAM;
							return;
						}
					}

					methodIndex = 7;

					// global: blacklist
					if (!config.IsLockedDowned)
					{
						// Global blacklist, again only without lockdown, and checked only after
						// both whitelists have missed.
						if (gblBl_emailFound || gblBl_domianFound)
						{
							filterResult.SetHeader("X-SEM-SENDERFILTER", ((gblBl_emailFound) ? "GlobalBlackListEmailFound" : "GlobalBlackListDomainFound"), true);
							filterResult.Result = FILTER_RESPONSE.SPAM;
							return;
						}
					}

					// ignore all internal emails
					if (config.IgnoreInternalEmails && message.IsInternalEmail)
					{
						// Internal mail is checked after all lists, so an internal sender on a
						// blacklist is still spam without lockdown.
						filterResult.SetHeader("X-SEM-SENDERFILTER", "InternalEmail", true);
						filterResult.Result = FILTER_RESPONSE.MUST_NOT_BE_SPAM;
						return;
					}

					// lockdown: no rules fired => SPAM
					if (config.IsLockedDowned && i == ccCount - 1)
					{
						// Lockdown marks spam only after the last sender: with two senders, a
						// first sender matching nothing and a user-whitelisted second one give not
						// spam, and two misses give spam when i is 1.
						filterResult.SetHeader("X-SEM-SENDERFILTER", "LockDownEnabled", true);
						filterResult.Result = FILTER_RESPONSE.SPAM;
						return;
					}

					methodIndex = 8;
				} // loop end

				methodIndex = 9;
			}
			catch (Exception ex)
			{
				// The exception is logged with its step, and control falls through to the
				// not-applied default below.
				NameValueCollection p = new NameValueCollection (1);
				p.Add ("MethodIndex", methodIndex.ToString());

				ExceptionManager.Publish (ex, EXCEPTION_LOG_LEVEL.Error, p);
			}

			// Defaults
			filterResult.Result = FILTER_RESPONSE.NOT_APPLIED;
			// Reached when no rule fired for any sender without lockdown, or after a logged
			// exception.
			return;
		}

		public override void ProcessClientMessages(string message,
			ref IMailMessage messageData, ref StringDictionary filterProperties, out bool SaveProperties)
		{
			// oletuksena false
			SaveProperties = false;

			// Only an "updatecfg" message, trimmed and compared in lower case, changes anything;
			// SaveProperties becomes true only where properties were rewritten.
			if (message.Trim().ToLower() == "updatecfg")
			{
				// This subject prefix selects the name=value line format; every other body is
				// searched for the "<UWLE:" block.
				if (messageData.Subject.StartsWith("SF{542B1694-52FE-457d-AE04-28119274CAB6}"))
				{
					// nollataan
					filterProperties.Clear();

					// Properties were cleared first, so names missing from the body are dropped.
					// The first line is skipped, and any later line without "=" is ignored.
					string[] lines = CommonFunc.Split(messageData.BodyPlainText, "\r\n");
					// skip first line
					for (int i=1; i!=lines.Length; i++)
					{
						int toInd = lines[i].IndexOf("=");
						if (toInd != -1)
						{
							// Each line splits at its first "="; the name is upper-cased and the
							// value lower-cased, so "ubld=A.com,b.com," becomes UBLD with value
							// "a.com,b.com,".
							string p_Name = lines[i].Substring(0, toInd).ToUpper();
							string p_Value = lines[i].Substring(toInd+1).ToLower();

							// UserBlacklist filtterissä (AD)
							if (p_Name == "UBLD")
							{
								// For UBLD, every domain in the mail server's Domains table is
								// removed from the value together with its trailing comma; only
								// the first occurrence of each is examined.
								DataSet sinkRegistrations = EngineBase.Current.MailServer.Integrator.SinkRegistrations;
								DataTable domains = sinkRegistrations.Tables["Domains"];
								string[] rowDomain = new string[domains.Rows.Count];
								int rowDomainCount = 0;
								foreach (DataRow row in domains.Rows)
								{
									rowDomain[rowDomainCount++] = row["Domain"].ToString().ToLower() + ',';
								}

								int rCount = rowDomain.Length;
								for (int ri = 0; ri != rCount; ri++)
								{
									if ((toInd = p_Value.IndexOf(rowDomain[ri])) != -1)
									{
										// The start or a preceding comma is required, so
										// registered "corp.com" removes "corp.com," but leaves
										// "mycorp.com,".
										if (toInd == 0 || p_Value[toInd - 1] == ',')
										{
											p_Value = p_Value.Remove(toInd, rowDomain[ri].Length);
										}
									}
								}
							}

							// A later line with the same name overwrites an earlier one.
							filterProperties[p_Name] = p_Value;
						}
					}

					SaveProperties = true;
				}
			    else
				{
					string mesBody = messageData.BodyPlainText;
					if (mesBody.IndexOf("<UWLE:") > -1)
					{
						// Cutting after "<" makes "UWLE" the first property name. The block ends
						// at "\r\n\r\n------", or else at "||>".
						mesBody = mesBody.Substring(mesBody.IndexOf("<UWLE:") + 1);
						if (mesBody.IndexOf("\r\n\r\n------") > -1)
							mesBody = mesBody.Substring(0, mesBody.IndexOf("\r\n\r\n------"));
						else if (mesBody.IndexOf("||>") > -1)
							mesBody = mesBody.Substring(0, mesBody.IndexOf("||>"));

						mesBody = mesBody.Replace ("\r", "");
						mesBody = mesBody.Replace ("\n", "");
						string[] PropertyLines = mesBody.Split (new char[2] {'|','|'});
						foreach (string row in PropertyLines)
						{
							if (row.Trim() != "")
							{
								string[] Values = row.Split (new char[1] {':'});
								// Names are upper-cased but values keep their case; text after a
								// second ":" is dropped, and a piece with no ":" stores an empty
								// value. Existing properties are not cleared, and the loop stops
								// after the UBLD piece.
								filterProperties[Values[0].ToUpper()] = (Values.Length > 1) ? ((Values[1].StartsWith(",")) ? Values[1].Substring(1) : Values[1]) : "";
								
							    // dirty fix
							    if (Values[0].ToUpper() == "UBLD")
							        break;
							}
						}
						// Set once the marker is found, even when no piece was stored.
						SaveProperties = true;
					}
				}
			}
		}

		#region SPAMfilter Members

		public override System.Guid ModuleGUID
		{
			get
			{
				return _moduleGuid;
			}
		}

		public override string ModuleShortName
		{
			get
			{
				return "SfSf";
			}
		}

		public override string ModuleFullName
		{
			get
			{
				// Always the default-language text at index 35, whatever the user's language.
				return ((TextResourceBase.GetText(TextResourceBase.DEFAULT_LANGUAGE, TEXT_SECTION, 35, TEXT[35])));
			}
		}

		public override string ModuleDescription
		{
			get
			{
				return ((TextResourceBase.GetText(TextResourceBase.DEFAULT_LANGUAGE, TEXT_SECTION, 36, TEXT[36])));
			}
		}

		public override string FilterAdmin
		{
			get
			{
				// Given as a type name followed by an assembly name.
				return "PellaLor.Enterprise.Filters.SenderFilterAdmin,MilaVo";
			}
		}

		public override string FilterUserAdmin
		{
			get
			{
				return "PellaLor.Enterprise.Filters.SenderFilterUserAdmin,MilaVo";
			}
		}

		public override int DefaultFilterOrder
		{
			get
			{
				return DEFAULT_FILTER_ORDER;
			}
		}

		public override bool CacheResult
		{
			get
			{
				return false;
			}
		}

		public override IFilterConfiguration GetFilterConfiguration(int userGroupID)
		{
			// Returns null when no configuration for the group has been cached yet.
			return (IFilterConfiguration)SenderFilterConfiguration.GetFilterConfiguration (userGroupID);
		}
		#endregion

		/// <summary>
		/// Returning null gives a remoting object an unlimited lease, so it is not disconnected for
		/// idleness.
		/// </summary>
		public override Object InitializeLifetimeService () 
		{
			//return empty SponsorshipManager 
			return null; 
		}

		/// <summary>
		/// Runs the release only once: later calls see _disposed set and do nothing.
		/// </summary>
		public override void Dispose()
		{
			if(! _disposed)
			{
				Dispose(true);

				base.Dispose();

				// This object will be cleaned up by the Dispose method.
				// Therefore, you should call GC.SupressFinalize to
				// take this object off the finalization queue
				// and prevent finalization code for this object
				// from executing a second time.
				GC.SuppressFinalize(this);	
			}
		}

		/// <summary>
		/// Lowers the shared counter under the instance lock and marks the object disposed whether
		/// or not disposing is true.
		/// </summary>
		private void Dispose(bool disposing) 
		{
			if (disposing) 
			{
				lock (SyncObject)
				{
					Interlocked.Decrement (ref _referenceCounter);				
				}

			}

			// Note that this is not thread safe.
			// Another thread could start disposing the object
			// after the managed resources are disposed,
			// but before the disposed flag is set to true.
			// If thread safety is necessary, it must be
			// implemented by the client.

			_disposed = true;
		}
	}
}
