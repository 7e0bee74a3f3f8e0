/*
 * Decides whether a message's sender passes or is marked spam. Each parsed sender address and its
 * domain are checked against global and per-user allow and block lists, in the order the
 * transaction gives; then an optional trusted-sender list is checked, and finally a lock-down rule
 * applies. Loading settings stores, sorts and scans the global lists so that lookups use binary
 * search unless a list holds a wildcard. Loading settings also starts or stops the trusted sender
 * manager and its event subscription when that setting changes. A static tri-state, shared by all
 * instances, decides whether trusted senders may be used at all, and filtering errors are logged
 * with a step marker instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net.Mail.MailStrategy;
using PellaLor.Common.Platform;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Policy.Filter.Sender.Data;
using PellaLor.Common.Threading;


namespace PellaLor.Common.Policy.Filter.Sender
{
	/// <summary>
	/// Implements a filter that checks the sender of the e-mail message
	/// by the global and the user's white and block lists.
	/// </summary>
	public sealed partial class SenderFilter : MailFilter
	{
		internal static readonly Guid MODULE_GUID = FilterCommonConfiguration.SENDERFILTER_MODULE_GUID;
		private static readonly SenderFilterInformationProvider
			_informationProvider = new SenderFilterInformationProvider();

		/// <summary>
		/// Static, so shared by every instance; it stays NotSet until LoadSettingsCallback or
		/// GetSettingsCallback resolves it, and nothing here sets it back to NotSet.
		/// </summary>
		private static TriState
			_allowWhitelistOutboundEmailAddressesOption = TriState.NotSet;

		/// <summary>
		/// When true, a user domain whitelist hit passes even if the address is on the user email
		/// blacklist, and any sender that no list or trusted check decided ends as spam with score
		/// 100.
		/// </summary>
		private bool _lockedDown;
		/// <summary>
		/// Empty until settings load, so lookups before then find nothing; each global list is
		/// sorted on load, and its paired flag is true when any entry contains '*' or '?'.
		/// </summary>
		private string[] _globalWhiteListEmails = new string[0];
		private bool _globalWhiteListEmails_HasWildcard;

		private string[] _globalWhiteListDomains = new string[0];
		private bool _globalWhiteListDomains_HasWildcard;

		private string[] _globalBlackListEmails = new string[0];
		private bool _globalBlackListEmails_HasWildcard;

		private string[] _globalBlackListDomains = new string[0];
		private bool _globalBlackListDomains_HasWildcard;

		/// <summary>
		/// Holds the previously loaded setting, which LoadSettingsCallback compares with the new
		/// one to decide whether to subscribe or unsubscribe.
		/// </summary>
		private bool _whitelistOutboundEmailAddresses;
		/// <summary>
		/// Non-null only while trusted senders are active; taken from
		/// SenderFilterTrustedSenderManager.Current on activation and set back to null on teardown.
		/// </summary>
		private SenderFilterTrustedSenderManager _trustedSenderManager;


		/// <summary>
		/// Constructs and initializes the module instance.
		/// </summary>
		public SenderFilter()
			: base()
		{
		}

		protected override void UninitializeMailFilterCallback()
		{
			// The flag stays true after teardown while the manager becomes null, so a repeated
			// call skips this block.
			if (_whitelistOutboundEmailAddresses && (_trustedSenderManager != null))
			{
				SolutionEventPool.Current.Unsubscribe("ADDTRUSTSENDER", AddTrustSender);
				_trustedSenderManager.UnRegister(PolicyGUID);
				_trustedSenderManager.Dispose();
				_trustedSenderManager = null;
			}
		}

		/// <summary>
		/// Gets the GUID of the Update Module that handles the downloading.
		/// </summary>
		/// <value>The GUID of the Update Module</value>
		public override Guid UpdateModuleGUID
		{
			get { return FilterCommonConfiguration.UPDATE_MODULE_GUID; }
		}

		/// <summary>
		/// Gets a value indicating whether the filter wants to be notified when settings are removed from the registry.
		/// </summary>
		/// <value><c>true</c> when the filter is to be notified when settings are removed from the registry; otherwise, <c>false</c>.</value>
		public override bool NotifyOnDeletedUsers
		{
			get { return true; }
		}

		/// <summary>
		/// The object that can provide information about the filter.
		/// </summary>
		public override IMailFilterInformationProvider InformationProvider
		{
			get { return _informationProvider; }
		}

		/// <summary>
		/// Without wildcards the list is searched with Array.BinarySearch, which returns a negative
		/// value when the entry is absent and is correct only on a list sorted with the default
		/// comparer; the global lists are sorted on load, while the user lists are searched as
		/// supplied. With a wildcard anywhere in the list, every entry goes through
		/// Functions.WildcardMatch instead.
		/// </summary>
		private static bool SearchForEntry(bool hasWildcard, string[] entries, string searchEntry)
		{
			if (!hasWildcard)
			{
				return (Array.BinarySearch(entries, searchEntry)) > -1;
			}

			return Functions.WildcardMatch(entries, searchEntry, false);
		}

		/// <summary>
		/// Filters a mail message.
		/// </summary>
		protected override void FilterMessageCallback(IMailFilterTransaction transaction)
		{
			// These defaults remain whenever the method returns before any list decides, or when
			// an exception is caught.
			transaction.FilterResult.Result =
				MailFilterResponseEnum.NotFiltered;

			//set cache variables
			transaction.CacheFilterResult =
				MailFilterCacheFilterResultEnum.FilterResultAllowed;

			// Test sender
			IPluginMail mail = transaction.Mail;
			// Step marker written to the exception log: 0 before the body runs, 1 while reading
			// senders, 2 once address parsing starts; it is never lowered again.
			byte methodIndex = 0;
			try
			{
				methodIndex = 1;
				List<string> fromAddress = mail.SenderEmailAddressCollection;
				if (fromAddress != null)
				{
					// Summing the lengths treats an empty collection and one holding only empty
					// strings the same, e.g. [""] gives 0 and the message is spam with no score
					// set.
					int length = 0;
					for (int i = 0; i != fromAddress.Count; i++)
						length += fromAddress[i].Length;

					if (length == 0)
					{
						transaction.FilterResult.Result = MailFilterResponseEnum.Spam;
						transaction.FilterResult.Reason =
							"No sender given";
						return;
					}

					string emailAddress = string.Empty;
					string senderDomain = string.Empty;
					// From here on the variable holds the address count, reused by both loops
					// below.
					length = fromAddress.Count;

					for (int i = 0; i != length; i++)
					{
						methodIndex = 2;
						// Addresses that cannot be parsed come back as Empty and are skipped; both
						// parts are lowercased, so exact lookups match only lowercase list
						// entries.
						EmailAddressData data = MailStrategy.SplitEmailAddress(MailStrategy.ConvertToEmailAddress(fromAddress[i]));
						if (data != EmailAddressData.Empty)
						{
							emailAddress = data.EmailAddress.ToLowerInvariant();
							senderDomain = data.Domain.ToLower();

							// The first list hit in any settings type returns, so the type that
							// comes earlier in this order wins; types other than Global and User
							// are ignored.
							foreach (MailFilterSettingsTypeEnum mfsType in transaction.MailFilterSettingsOrder)
							{
								// global lists
								if (mfsType == MailFilterSettingsTypeEnum.Global)
								{
									bool globalWhiteListEmailFound = false;
									bool globalWhiteListDomainFound = false;
									bool globalBlackListEmailFound = false;
									bool globalBlackListDomainFound = false;

									globalWhiteListEmailFound = SearchForEntry(_globalWhiteListEmails_HasWildcard,
										_globalWhiteListEmails, emailAddress);
									globalWhiteListDomainFound = SearchForEntry(_globalWhiteListDomains_HasWildcard,
										_globalWhiteListDomains, senderDomain);
									globalBlackListEmailFound = SearchForEntry(_globalBlackListEmails_HasWildcard,
										_globalBlackListEmails, emailAddress);
									globalBlackListDomainFound = SearchForEntry(_globalBlackListDomains_HasWildcard,
										_globalBlackListDomains, senderDomain);

									if (globalWhiteListEmailFound)
									{
										transaction.FilterResult.Reason =
											"Whitelisted: GlobalWhiteListEmailFound <" + emailAddress + ">";
										transaction.FilterResult.Result =
											MailFilterResponseEnum.Pass;
										return;
									}
									if (globalWhiteListDomainFound && (!globalBlackListEmailFound))
									{
										transaction.FilterResult.Reason =
											"Whitelisted: GlobalWhiteListDomainFound <" + senderDomain + ">";
										transaction.FilterResult.Result =
											MailFilterResponseEnum.Pass;
										return;
									}
									if (globalBlackListEmailFound)
									{
										transaction.FilterResult.Reason =
											"Blacklisted: GlobalBlackListEmailFound <"
											+ emailAddress + ">";
										transaction.FilterResult.Result =
											MailFilterResponseEnum.Spam;
										transaction.FilterResult.Score = 100;
										return;
									}
									if (globalBlackListDomainFound)
									{
										transaction.FilterResult.Reason =
											"Blacklisted: GlobalBlackListDomainFound <"
											+ senderDomain + ">";
										transaction.FilterResult.Result =
											MailFilterResponseEnum.Spam;
										transaction.FilterResult.Score = 100;
										return;
									}
									// No global hit for this address, so the next settings type is
									// checked.
									continue;
								}

								// user setting lists
								if (mfsType == MailFilterSettingsTypeEnum.User)
								{
									// If the transaction carries no user settings or settings of
									// another type, the user step does nothing.
									SenderFilterUserSettings userSettings = transaction.MailFilterUserSettings as SenderFilterUserSettings;
									if (userSettings != null)
									{
										bool userWhiteListEmailFound = false;
										bool userWhiteListDomainFound = false;
										bool userBlackListEmailFound = false;
										bool userBlackListDomainFound = false;
										userWhiteListEmailFound = SearchForEntry(userSettings.UserWhiteListEmailsHasWildcard, userSettings.UserWhiteListEmails, emailAddress);
										userWhiteListDomainFound = SearchForEntry(userSettings.UserWhiteListDomainsHasWildcard, userSettings.UserWhiteListDomains, senderDomain);
										userBlackListEmailFound = SearchForEntry(userSettings.UserBlackListEmailsHasWildcard, userSettings.UserBlackListEmails, emailAddress);
										userBlackListDomainFound = SearchForEntry(userSettings.UserBlackListDomainsHasWildcard, userSettings.UserBlackListDomains, senderDomain);
										if (userWhiteListEmailFound)
										{
											transaction.FilterResult.Reason =
												"Whitelisted: UserWhiteListEmailFound <" + emailAddress + ">";
											transaction.FilterResult.Result =
												MailFilterResponseEnum.Pass;
											return;
										}
										// Unlike the global rule, lock-down lets a user domain
										// whitelist hit pass even when the address is also on the
										// user email blacklist.
										if ((_lockedDown && userWhiteListDomainFound)
											|| ((!_lockedDown) && userWhiteListDomainFound && (!userBlackListEmailFound)))
										{
											transaction.FilterResult.Reason =
												"Whitelisted: UserWhiteListDomainFound <" + senderDomain + ">";
											transaction.FilterResult.Result =
												MailFilterResponseEnum.Pass;
											return;
										}
										if (userBlackListEmailFound)
										{
											transaction.FilterResult.Reason =
												"Blacklisted: UserBlackListEmailFound <" + emailAddress + ">";
											transaction.FilterResult.Result =
												MailFilterResponseEnum.Spam;
											transaction.FilterResult.Score = 100;
											return;
										}
										if (userBlackListDomainFound)
										{
											transaction.FilterResult.Reason =
												"Blacklisted: UserBlackListDomainFound <" + senderDomain + ">";
											transaction.FilterResult.Result =
												MailFilterResponseEnum.Spam;
											transaction.FilterResult.Score = 100;
											return;
										}
									}
								}
							}
						}
					}

					// Check for trusted senders
					if (_whitelistOutboundEmailAddresses &&
						(_trustedSenderManager != null))
					{
						// Reached only when no list decided for any address; each address is
						// parsed again and checked by address alone, not by domain, against the
						// transaction user's trusted list, and the first trusted one passes.
						for (int i = 0; i != length; i++)
						{
							EmailAddressData data = MailStrategy.SplitEmailAddress(MailStrategy.ConvertToEmailAddress(fromAddress[i]));
							if (data != EmailAddressData.Empty)
							{
								emailAddress = data.EmailAddress.ToLowerInvariant();

								if (_trustedSenderManager.IsSenderTrusted(
									transaction.User.UniqueID,
									emailAddress))
								{
									transaction.FilterResult.Reason =
										"Whitelisted: Trusted sender <" + emailAddress + ">";
									transaction.FilterResult.Result =
										MailFilterResponseEnum.Pass;
									return;
								}
							}
						}
					}
				}
				else
				{
					// With no sender collection the result stays NotFiltered and the lock-down
					// rule is not applied.
					return;
				}

				// Every sender that reached this point was neither passed nor blocked; under
				// lock-down that makes the message spam with score 100, otherwise it stays
				// NotFiltered.
				if (_lockedDown)
				{
					transaction.FilterResult.Reason =
						"Blacklisted: LockDownEnabled";
					transaction.FilterResult.Result =
						MailFilterResponseEnum.Spam;
					transaction.FilterResult.Score = 100;
				}
			}
			catch (Exception ex)
			{
				// The exception is swallowed, so the result keeps whatever was set before the
				// throw, and the step marker is published only when exception logging is enabled.
				NameValueCollection nv = new NameValueCollection(1);
				nv.Add("MethodIndex", methodIndex.ToString());
				//filter error
				if (ExceptionLog.Enabled)
					ExceptionLog.Publish(
						new MailFilterException(
							ModuleGUID,
							"SenderFilter error",
							ex),
							ExceptionLevelEnum.UnhandledTrustedApplicationFault,
							nv);
			}
		}

		public override string GetModuleDescription(int languageID)
		{
			return SenderFilterTextResource.GetText(languageID, 1);
		}
		public override string GetModuleFullName(int languageID)
		{
			return SenderFilterTextResource.GetText(languageID, 0);
		}

		public override Guid ModuleGUID
		{
			get { return MODULE_GUID; }
		}

		#region PellaLor Policy ISettingsProcessor

		/// <summary>
		/// The cast yields null for any other settings type, and the overload below then does
		/// nothing.
		/// </summary>
		protected override void LoadSettingsCallback(ISettings settings)
		{
			LoadSettingsCallback(settings as SenderFilterSettings);
		}

		private void LoadSettingsCallback(SenderFilterSettings settings)
		{
			if (settings != null)
			{
				// The first load fixes the option for all later loads and instances: only the
				// three Outlook COM host types allow trusted senders; every other host disallows
				// them.
				if (_allowWhitelistOutboundEmailAddressesOption == TriState.NotSet)
				{
					switch (ObjectContainer.ResolveSingleton<ProductHostTypeResolver>().ProductHostType)
					{
					case ProductHostTypeEnum.OutlookCOMThin:
					case ProductHostTypeEnum.OutlookCOMOR:
					case ProductHostTypeEnum.OutlookCOMRDLL:
						// Outlook plugins have full access to the trusted sender list.
						_allowWhitelistOutboundEmailAddressesOption = TriState.True;
						break;

					default:
						_allowWhitelistOutboundEmailAddressesOption = TriState.False;
						break;
					}
				}

				if (_allowWhitelistOutboundEmailAddressesOption == TriState.True)
				{
					// Only a change of the setting acts: true to false tears down the manager,
					// false to true subscribes and registers this policy with TrustSenderDays; an
					// unchanged value leaves the manager as it is.
					if ((_whitelistOutboundEmailAddresses == true)
						&& (settings.WhitelistOutboundEmailAddresses == false))
					{
						// deactivate and inform the datastore
						SolutionEventPool.Current.Unsubscribe("ADDTRUSTSENDER", AddTrustSender);
						_trustedSenderManager.UnRegister(PolicyGUID);
						_trustedSenderManager.Dispose();
						_trustedSenderManager = null;
					}
					else if ((_whitelistOutboundEmailAddresses == false)
						&& (settings.WhitelistOutboundEmailAddresses == true))
					{
						// activate and inform the datastore.
						SolutionEventPool.Current.Subscribe("ADDTRUSTSENDER", AddTrustSender);
						_trustedSenderManager = SenderFilterTrustedSenderManager.Current;
						_trustedSenderManager.Register(
							PolicyGUID, settings.TrustSenderDays);
					}
					// Reports back on the settings object whether trusted-sender whitelisting is
					// available.
					settings.AllowWhitelistOutboundEmailAddressesOption =
						true;
				}
				else
				{
					settings.AllowWhitelistOutboundEmailAddressesOption =
						false;
				}

				// Assigned after the comparison above, which needs the old value; when the option
				// is disallowed the flag may still become true, but the manager stays null and
				// filtering skips the trusted check.
				_whitelistOutboundEmailAddresses =
					settings.WhitelistOutboundEmailAddresses;

				// Replacing the lists and then sorting them must finish before filtering searches
				// them, since binary search needs sorted input.
				_globalWhiteListDomains = settings.GlobalWhiteListDomains;
				_globalWhiteListEmails = settings.GlobalWhiteListEmails;
				_globalBlackListEmails = settings.GlobalBlackListEmails;
				_globalBlackListDomains = settings.GlobalBlackListDomains;
				_lockedDown = settings.LockDown;

				// Presort the entries for faster searching
				Array.Sort(_globalWhiteListEmails);
				Array.Sort(_globalWhiteListDomains);
				Array.Sort(_globalBlackListEmails);
				Array.Sort(_globalBlackListDomains);

				// Handles the four global lists by index: each flag is reset, then set true at the
				// first entry containing '*' or '?', e.g. ["*.x.com", "y.com"] sets it, so the
				// whole list is matched by wildcard.
				for (int i = 0; i != 4; i++)
				{
					string[] group;
					switch (i)
					{
						case 0:
							group = _globalWhiteListEmails;
							_globalWhiteListEmails_HasWildcard = false;
							break;
						case 1:
							group = _globalWhiteListDomains;
							_globalWhiteListDomains_HasWildcard = false;
							break;
						case 2:
							group = _globalBlackListEmails;
							_globalBlackListEmails_HasWildcard = false;
							break;
						case 3:
							group = _globalBlackListDomains;
							_globalBlackListDomains_HasWildcard = false;
							break;
						default:
							group = null;
							break;
					}

					for (int j = 0; j != group.Length; j++)
					{
						if (group[j].IndexOfAny(new char[] {'*', '?'}) != -1)
						{
							switch (i)
							{
								case 0:
									_globalWhiteListEmails_HasWildcard = true;
									break;
								case 1:
									_globalWhiteListDomains_HasWildcard = true;
									break;
								case 2:
									_globalBlackListEmails_HasWildcard = true;
									break;
								case 3:
									_globalBlackListDomains_HasWildcard = true;
									break;
							}
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// If this runs before any settings load, the option is fixed from
		/// IsTrustedSenderSupportedBySolution rather than from the host type, and that value then
		/// holds for later loads too.
		/// </summary>
		protected override ISettings GetSettingsCallback(ISettings settings)
		{
			if (_allowWhitelistOutboundEmailAddressesOption == TriState.NotSet)
			{
				// Keep with level configuration (disabled by default)
				_allowWhitelistOutboundEmailAddressesOption =
					SenderFilterInformationProvider.IsTrustedSenderSupportedBySolution ?
						TriState.True : TriState.False;
			}

			(settings as SenderFilterSettings).AllowWhitelistOutboundEmailAddressesOption
				= _allowWhitelistOutboundEmailAddressesOption == TriState.True;

			return settings;
		}

		#endregion

		/// <summary>
		/// Nothing to clear here; the lists change only when settings load.
		/// </summary>
		public override void ClearCache()
		{
		}

		/// <summary>
		/// Stored trusted senders exist only while the manager is active, so there is nothing to
		/// prune otherwise.
		/// </summary>
		protected override void UsersDeleteCallback(Guid[] uniqueUserIDs)
		{
			if (_trustedSenderManager != null)
			{
				_trustedSenderManager.DeleteUsers(uniqueUserIDs);
			}
		}

		/// <summary>
		/// Called by the scheduler; clears this policy's trusted-sender list only while the feature
		/// is active.
		/// </summary>
		[PluginMethodInvokeType(PluginInvokeTypeEnum.Scheduler)]
		public void ClearTrustList()
		{
			if ((_trustedSenderManager != null)
				&& (_whitelistOutboundEmailAddresses))
			{
				_trustedSenderManager.ClearTrustedSenderList(PolicyGUID);
			}
		}
	}
}
