/*
 * Decides whether a message's sender addresses pass or fail by checking them against global and
 * per-user white and black lists, then defers to a derived class's trusted-sender check.
 * LoadSettingsCallback turns the configured global lists into exact-match hash sets plus wildcard
 * arrays, which the filtering callback reads later. For each parsed sender address, the settings
 * layers are checked in the order the transaction gives, and the first list hit returns a result
 * and, when a transaction is present, records the reason on it. When no list decides,
 * TrustedSenderFiltering is asked, and any exception is logged and treated as neutral.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;

using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Common.Policy.Filter.Sender
{
	public abstract class SenderFilterBase : MailFilter
	{
		#region Private classes

		/// <summary>
		/// Sorts with invariant-culture string-sort rules, so the order does not depend on the
		/// current thread culture.
		/// </summary>
		private sealed class InvariantCultureStringSortComparer : System.Collections.Generic.IComparer<string>
		{
			private readonly CompareInfo _compareInfo = CultureInfo.InvariantCulture.CompareInfo;
			public int Compare(string x, string y)
			{
				return _compareInfo.Compare(x, y, CompareOptions.StringSort);
			}
		} 
		#endregion Private classes

		/// <summary>
		/// Holds null when the provider passed to the constructor is not a
		/// SenderFilterInformationProvider.
		/// </summary>
		private readonly SenderFilterInformationProvider _informationProvider;
		private readonly MailFilterCacheFilterResultEnum _cacheFilterResult;

		/// <summary>
		/// Each list is held twice, as a hash set of plain entries and an array of entries
		/// containing * or ?; either part is null when the list has no such entries.
		/// </summary>
		private System.Collections.Generic.HashSet<string> _globalWhiteListEmailSet;
		private System.Collections.Generic.HashSet<string> _globalWhiteListDomainSet;
		private System.Collections.Generic.HashSet<string> _globalBlackListEmailSet;
		private System.Collections.Generic.HashSet<string> _globalBlackListDomainSet;
		private string[] _globalWhiteListEmailWildCardList;
		private string[] _globalWhiteListDomainWildCardList;
		private string[] _globalBlackListEmailWildCardList;
		private string[] _globalBlackListDomainWildCardList;

		protected abstract bool TrustedSenderFiltering(IPluginUser user, string fromAddress,
			System.Collections.Generic.IList<string> fromCollection, int collectionCount,
			IMailFilterTransaction transaction);

		protected SenderFilterBase(MailFilterInformationProviderBase informationProvider,
			MailFilterCacheFilterResultEnum cacheFilterResult)
		{
			_informationProvider = informationProvider as SenderFilterInformationProvider;
			_cacheFilterResult = cacheFilterResult;
		}

		public override Guid UpdateModuleGUID
		{
			get
			{
				return FilterCommonConfiguration.UPDATE_MODULE_GUID;
			}
		}

		public override MailFilterInformationProviderBase InformationProvider
		{
			get
			{
				return _informationProvider;
			}
		}

		/// <summary>
		/// A hit in the exact set or any wildcard pattern counts; null parts are skipped, so a list
		/// never loaded matches nothing.
		/// </summary>
		private static bool SearchForEntry(System.Collections.Generic.HashSet<string> set, string[] wildcardList, string searchEntry)
		{
			return set != null && set.Contains(searchEntry) || wildcardList != null && Functions.WildcardMatch(wildcardList, searchEntry, false);
		}

		private static bool SearchForEntry(bool hasWildcard, string[] entries, string searchEntry)
		{
			if (hasWildcard)
			{
				return Functions.WildcardMatch(entries, searchEntry, false);
			}
			else
			{
				// BinarySearch with the default comparer only finds entries reliably when the
				// array is sorted in that comparer's order.
				return Array.BinarySearch(entries, searchEntry) > -1;
			}
		}

		/// <summary>
		/// Presets the transaction to neutral with the configured caching mode before filtering, so
		/// paths that return without touching the transaction leave those values.
		/// </summary>
		protected void FilterMessageCallback(IMailFilterTransaction transaction,
			System.Collections.Generic.IList<string> emailCollection)
		{
			transaction.FilterResult.Result = MailFilterResponseEnum.PassOnAsNeutral;
			transaction.CacheFilterResult = _cacheFilterResult;
			FilterMessageCallback(transaction.User, emailCollection, transaction.MailFilterSettingsOrder,
				transaction.MailFilterUserSettings as SenderFilterUserSettings, transaction);
		}

		protected MailFilterResponseEnum FilterMessageCallback(IPluginUser user,
			System.Collections.Generic.IList<string> emailCollection,
			MailFilterSettingsTypeEnum[] mailFilterSettingsOrder, SenderFilterUserSettings userSettings,
			IMailFilterTransaction transaction = null)
		{
			// Records the stage reached, 1 before address parsing and 2 during it, and is
			// published with any exception.
			int methodIndex = 0;
			try
			{
				methodIndex = 1;
				if (emailCollection == null)
				{
					// Without a sender list there is nothing to judge, so the result is neutral
					// rather than negative.
					return MailFilterResponseEnum.PassOnAsNeutral;
				}

				int length = 0;
				int index;

				for (index = 0; index != emailCollection.Count; index++)
				{
					length += emailCollection[index].Length;
				}

				// Only empty strings, or an empty list, reach here; for example ["", ""] sums to 0
				// and is rejected as having no sender.
				if (length == 0)
				{
					if (transaction != null)
					{
						transaction.FilterResult.Result = MailFilterResponseEnum.PassOnAsNegative;
						transaction.FilterResult.Reason = "No sender given";
					}

					return MailFilterResponseEnum.PassOnAsNegative;
				}

				string emailAddress = String.Empty;
				string emailDomain = String.Empty;
				// From here length holds the address count, which is also passed to
				// TrustedSenderFiltering as collectionCount.
				length = emailCollection.Count;
				for (index = 0; index != length; index++)
				{
					methodIndex = 2;
					Common.Net.Mail.MailStrategy.EmailAddressData addr = Common.Net.Mail.MailStrategy.SplitEmailAddress(
						Common.Net.Mail.MailStrategy.ConvertToEmailAddress(emailCollection[index]).ToLowerInvariant());
					// Addresses that do not split into parts are skipped, and the next address is
					// tried.
					if (addr != Common.Net.Mail.MailStrategy.EmailAddressData.Empty)
					{
						emailAddress = addr.EmailAddress;
						emailDomain = addr.Domain;
						// Layers are tried in the given order, and the first list hit across all
						// addresses ends the method.
						foreach (MailFilterSettingsTypeEnum mailFilterSettings in mailFilterSettingsOrder)
						{
							switch (mailFilterSettings)
							{
								case MailFilterSettingsTypeEnum.GlobalSettings:
									bool globalWhiteListEmailFound = SearchForEntry(_globalWhiteListEmailSet, _globalWhiteListEmailWildCardList, emailAddress);
									// The short-circuit chain gives the precedence white email,
									// black email, white domain, black domain; an address on the
									// black email list whose domain is whitelisted is rejected.
									bool globalBlackListEmailFound = !globalWhiteListEmailFound && SearchForEntry(_globalBlackListEmailSet, _globalBlackListEmailWildCardList, emailAddress);
									bool globalWhiteListDomainFound = !globalWhiteListEmailFound && !globalBlackListEmailFound && SearchForEntry(_globalWhiteListDomainSet, _globalWhiteListDomainWildCardList, emailDomain);
									bool globalBlackListDomainFound = !globalWhiteListEmailFound && !globalBlackListEmailFound && !globalWhiteListDomainFound && SearchForEntry(_globalBlackListDomainSet, _globalBlackListDomainWildCardList, emailDomain);

									if (globalWhiteListEmailFound)
									{
										if (transaction != null)
										{
											transaction.FilterResult.Reason = "Whitelisted: GlobalWhiteListEmailFound <" + emailAddress + ">";
											transaction.FilterResult.Result = MailFilterResponseEnum.PassOnAsPositive;
										}

										return MailFilterResponseEnum.PassOnAsPositive;
									}
									else if (globalWhiteListDomainFound)
									{
										if (transaction != null)
										{
											transaction.FilterResult.Reason = "Whitelisted: GlobalWhiteListDomainFound <" + emailDomain + ">";
											transaction.FilterResult.Result = MailFilterResponseEnum.PassOnAsPositive;
										}

										return MailFilterResponseEnum.PassOnAsPositive;
									}
									else if (globalBlackListEmailFound)
									{
										if (transaction != null)
										{
											transaction.FilterResult.Reason = "Blacklisted: GlobalBlackListEmailFound <" + emailAddress + ">";
											transaction.FilterResult.Result = MailFilterResponseEnum.PassOnAsNegative;
											// Blacklist hits carry a score of 100; whitelist hits
											// leave the score untouched.
											transaction.FilterResult.Score = 100;
										}

										return MailFilterResponseEnum.PassOnAsNegative;
									}
									else if (globalBlackListDomainFound)
									{
										if (transaction != null)
										{
											transaction.FilterResult.Reason = "Blacklisted: GlobalBlackListDomainFound <" + emailDomain + ">";
											transaction.FilterResult.Result = MailFilterResponseEnum.PassOnAsNegative;
											transaction.FilterResult.Score = 100;
										}

										return MailFilterResponseEnum.PassOnAsNegative;
									}
									break;
								case MailFilterSettingsTypeEnum.UserSettings:
									if (userSettings != null)
									{
										bool userWhiteListEmailFound = SearchForEntry(userSettings.UserWhiteListEmailsHasWildcard, userSettings.UserWhiteListEmails, emailAddress);
										bool userBlackListEmailFound = !userWhiteListEmailFound && SearchForEntry(userSettings.UserBlackListEmailsHasWildcard, userSettings.UserBlackListEmails, emailAddress);
										bool userWhiteListDomainFound = !userWhiteListEmailFound && !userBlackListEmailFound && SearchForEntry(userSettings.UserWhiteListDomainsHasWildcard, userSettings.UserWhiteListDomains, emailDomain);
										bool userBlackListDomainFound = !userWhiteListEmailFound && !userBlackListEmailFound && !userWhiteListDomainFound && SearchForEntry(userSettings.UserBlackListDomainsHasWildcard, userSettings.UserBlackListDomains, emailDomain);

										if (userWhiteListEmailFound)
										{
											if (transaction != null)
											{
												transaction.FilterResult.Reason = "Whitelisted: UserWhiteListEmailFound <" + emailAddress + ">";
												transaction.FilterResult.Result = MailFilterResponseEnum.PassOnAsPositive;
												// Verdicts from per-user lists switch off result
												// caching, while global verdicts keep the mode set
												// in FilterMessageCallback.
												transaction.CacheFilterResult = MailFilterCacheFilterResultEnum.NONE;
											}

											return MailFilterResponseEnum.PassOnAsPositive;
										}
										else if (userWhiteListDomainFound)
										{
											if (transaction != null)
											{
												transaction.FilterResult.Reason = "Whitelisted: UserWhiteListDomainFound <" + emailDomain + ">";
												transaction.FilterResult.Result = MailFilterResponseEnum.PassOnAsPositive;
												transaction.CacheFilterResult = MailFilterCacheFilterResultEnum.NONE;
											}

											return MailFilterResponseEnum.PassOnAsPositive;
										}
										else if (userBlackListEmailFound)
										{
											if (transaction != null)
											{
												transaction.FilterResult.Reason = "Blacklisted: UserBlackListEmailFound <" + emailAddress + ">";
												transaction.FilterResult.Result = MailFilterResponseEnum.PassOnAsNegative;
												transaction.FilterResult.Score = 100;
												transaction.CacheFilterResult = MailFilterCacheFilterResultEnum.NONE;
											}

											return MailFilterResponseEnum.PassOnAsNegative;
										}
										else if (userBlackListDomainFound)
										{
											if (transaction != null)
											{
												transaction.FilterResult.Reason = "Blacklisted: UserBlackListDomainFound <" + emailDomain + ">";
												transaction.FilterResult.Result = MailFilterResponseEnum.PassOnAsNegative;
												transaction.FilterResult.Score = 100;
												transaction.CacheFilterResult = MailFilterCacheFilterResultEnum.NONE;
											}

											return MailFilterResponseEnum.PassOnAsNegative;
										}
									}
									break;
							}
						}
					}
				}

				// emailAddress is the last address that parsed, or empty if none did, and is
				// passed with the full list to the derived check.
				if (TrustedSenderFiltering(user, emailAddress, emailCollection, length, transaction))
				{
					return MailFilterResponseEnum.PassOnAsPositive;
				}
			}
			catch (Exception ex1)
			{
				NameValueCollection passOn = new NameValueCollection(1);
				passOn.Add("MethodIndex", methodIndex.ToString(CultureInfo.InvariantCulture));
				if (Diagnostics.ExceptionLog.Enabled)
				{
					Diagnostics.ExceptionLog.Publish(new MailFilterException(ModuleGUID, "SenderFilter error", ex1), Diagnostics.ExceptionLevelEnum.RecoverableErrors, passOn);
				}
			}

			// Reached when the derived check says false or an exception occurred; values already
			// written to the transaction stay as they are.
			return MailFilterResponseEnum.PassOnAsNeutral;
		}

		protected override void LoadSettingsCallback(IMailFilterSettings settings)
		{
			LoadSettingsCallback(settings as SenderFilterSettings);
		}

		/// <summary>
		/// A null settings object, including one that was not SenderFilterSettings, keeps the
		/// previously loaded lists.
		/// </summary>
		protected virtual void LoadSettingsCallback(SenderFilterSettings settings)
		{
			if (settings != null)
			{
				SortSettings(settings.GlobalWhiteListEmails, out _globalWhiteListEmailSet, out _globalWhiteListEmailWildCardList);
				SortSettings(settings.GlobalWhiteListDomains, out _globalWhiteListDomainSet, out _globalWhiteListDomainWildCardList);
				SortSettings(settings.GlobalBlackListEmails, out _globalBlackListEmailSet, out _globalBlackListEmailWildCardList);
				SortSettings(settings.GlobalBlackListDomains, out _globalBlackListDomainSet, out _globalBlackListDomainWildCardList);
			}
		}

		private static void SortSettings(string[] data, out System.Collections.Generic.HashSet<string> set, out string[] wildcardList)
		{
			char[] wildcardChars = new char[] {'*', '?'};
			System.Collections.Generic.List<string> wildcardSet = null;
			set = null;
			for (int row = 0, rowRange = data.Length; row != rowRange; row++)
			{
				string entry = data[row].ToLowerInvariant();
				// Store the lowered version
				data[row] = entry;

				if (entry.IndexOfAny(wildcardChars) != -1)
				{
					if (wildcardSet == null)
					{
						wildcardSet = new System.Collections.Generic.List<string>();
					}
					wildcardSet.Add(entry);
				}
				else
				{
					if (set == null)
					{
						set = new System.Collections.Generic.HashSet<string>();
					}
					set.Add(entry);
				}
			}

			// Sorts the settings array itself; the set and wildcard array built above do not
			// depend on this order.
			Array.Sort(data, new InvariantCultureStringSortComparer());

			wildcardList = wildcardSet != null ? wildcardSet.ToArray() : null;
		}

		/// <summary>
		/// This class keeps nothing to clear beyond the lists, which only LoadSettingsCallback
		/// replaces.
		/// </summary>
		public override void ClearCache()
		{

		}
	}
}
