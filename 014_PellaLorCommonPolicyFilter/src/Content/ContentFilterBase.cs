/*
 * Applies per-policy content rules to each message: whitelisted attachments (matched by length and
 * MD5), whitelisted and blacklisted phrases in the subject and bodies, and forbidden or allowed
 * attachment extensions with optional magic-number heuristics. _LoadSettingsCallback turns the
 * settings into flags, a length table, two Wu-Manber searchers and two validators.
 * _FilterMessageCallback then uses these in a fixed order and stops at the first Whitelist or
 * Deny. A per-message context object caches the subject and body strings, so the blacklist phrase
 * search reuses what the whitelist search already read. Any Deny gets a score of 100.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

using PellaLor.Common.Datatypes;
using PellaLor.Common.Algorithms.WuManber;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Web;

namespace PellaLor.Common.Policy.Filter.Content
{
	public abstract class ContentFilterBase
		: MailFilter
	{
		protected ContentFilterBase(MailFilterInformationProviderBase informationProvider)
			: base()
		{
			// The "as" cast yields null for a provider of any other type, and InformationProvider
			// then returns null.
			this._informationProvider = informationProvider as ContentFilterInformationProvider;
		}

		#region Overrides
		public override Guid PolicyPluginGroupGuid
		{
			get
			{
				return _POLICY_PLUGIN_GROUP_GUID;
			}
		}

		public override MailFilterInformationProviderBase InformationProvider
		{
			get
			{
				return this._informationProvider;
			}
		}

		protected override void FilterMessageCallback(IMailFilterTransaction transaction)
		{
			transaction.CacheFilterResult = MailFilterCacheFilterResultEnum.MustBeProcessed;

			_FilterMessageCallback(transaction);
		}

		protected override void LoadSettingsCallback(IMailFilterSettings settings)
		{
			// Settings of another type become null here, and _LoadSettingsCallback ignores null,
			// so the previously loaded settings stay in effect.
			_LoadSettingsCallback(settings as ContentFilterSettings);
		}

		/// <summary>
		/// Nothing needs clearing, because the only per-message cache is the context object, which
		/// _FilterMessageCallback creates fresh for each message.
		/// </summary>
		public override void ClearCache()
		{ }

		public override Guid UpdateModuleGUID
		{
			get
			{
				return FilterCommonConfiguration.UPDATE_MODULE_GUID;
			}
		}

		public override string GetModuleDescription(int languageID)
		{
			return ContentFilterTextResources.GetText(languageID, 1);
		}

		public override string GetModuleFullName(int languageID)
		{
			return ContentFilterTextResources.GetText(languageID, 0);
		}
		#endregion Overrides

		/// <summary>
		/// Walks the attachments in index order and returns Deny at the first unwanted one,
		/// recording the reason. Otherwise it returns Pass. Inline parts are checked only when
		/// inline filtering is on, and other parts only when attachment filtering is on.
		/// </summary>
		private MailFilterResponseEnum _FilterBlacklistAttachments(IMailFilterTransaction transaction)
		{
			if (this._settings.BlacklistAttachmentEnabled == ContentFilterSettings.FilterTypeEnum.Enabled && (this._filterAttachment || this._filterInline))
			{
				IMail mail = transaction.Mail;
				int attachmentCount = mail.AttachmentCount;

				if (attachmentCount != 0)
				{
					for (int iteration = 0; iteration != attachmentCount; iteration++)
					{
						// Null attachments are skipped rather than treated as unwanted.
						IMailAttachment attachment = mail.GetAttachment(iteration);
						// HINT: There are no information, if attachment is NULL'ish
						if (attachment != null)
						{
							if (attachment.IsInline && this._filterInline || !attachment.IsInline && this._filterAttachment)
							{
								string extension;
								// Validate matches the list against the extension taken from the
								// file name or the content type. On a match, extension is the list
								// entry; otherwise it is the part's own extension.
								bool attachmentAllowed = this._fileExtensionValidator.Validate(attachment, out extension);

								switch (this._settings.ExtensionsAllowed)
								{
									case ContentFilterSettings.ExtensionTypeEnum.Forbidden:
										// In Forbidden mode the list names unwanted types, and a
										// list match denies at once. With no match and heuristics
										// on, DetermineExtension returning true also denies, and
										// its out value is the extension shown in the reason.
										if (attachmentAllowed || this._settings.ExtensionsForbiddenHeuristicsLevel != ContentFilterSettings.HeuristicsLevelEnum.Off && this._magicNumberValidator.DetermineExtension(attachment, out extension))
										{
											transaction.FilterResult.Reason = Functions.StringJoin("\"", "Unwanted attachment ", extension, " found");
											transaction.FilterResult.Result = MailFilterResponseEnum.Deny;

											return transaction.FilterResult.Result;
										}
										break;
									case ContentFilterSettings.ExtensionTypeEnum.Allowed:
										// In Allowed mode the list names permitted types. A list
										// match is re-checked against the content by
										// ValidateExtension when heuristics are on, and any part
										// that is unmatched or fails that check is denied.
										if (attachmentAllowed && this._settings.ExtensionsAllowedHeuristicsLevel != ContentFilterSettings.HeuristicsLevelEnum.Off)
										{
											attachmentAllowed = this._magicNumberValidator.ValidateExtension(attachment, extension);
										}
										if (!attachmentAllowed)
										{
											transaction.FilterResult.Reason = Functions.StringJoin("\"", "Unwanted attachment ", extension, " found");
											transaction.FilterResult.Result = MailFilterResponseEnum.Deny;

											return transaction.FilterResult.Result;
										}
										break;
								}
							}
						}
					}
				}
			}

			return MailFilterResponseEnum.Pass;
		}

		/// <summary>
		/// Returns Whitelist when any whitelist phrase is found; the reported number is
		/// foundPatternIndex + 1. The index counts entries in the searcher's pattern array, not
		/// settings phrases. For example, if phrase 1 has both an original and a plain string,
		/// phrase 2's original string is reported as no. 3.
		/// </summary>
		private MailFilterResponseEnum _FilterWhitelistContent(_ContentFilterContext context, IMailFilterTransaction transaction)
		{
			int foundPatternIndex;

			if (this._wmWhitelistSearcher != null && _FilterContent(context, transaction.Mail, this._wmWhitelistSearcher, this._settings.WhitelistPhraseIncludeSubject, out foundPatternIndex))
			{
				transaction.FilterResult.Reason = Functions.StringJoin(" ", "Whitelisted content phrase no.", Conversion.ToStringLookup(foundPatternIndex + 1), "found");
				transaction.FilterResult.Result = MailFilterResponseEnum.Whitelist;

				return MailFilterResponseEnum.Whitelist;
			}
			else
			{
				return MailFilterResponseEnum.Pass;
			}
		}

		/// <summary>
		/// Sets Deny on the transaction instead of returning it; _FilterMessageCallback reads the
		/// result afterwards.
		/// </summary>
		private void _FilterBlacklistContent(_ContentFilterContext context, IMailFilterTransaction transaction)
		{
			int foundPatternIndex;

			if (this._wmBlacklistSearcher != null && _FilterContent(context, transaction.Mail, this._wmBlacklistSearcher, this._settings.BlacklistPhraseIncludeSubject, out foundPatternIndex))
			{
				transaction.FilterResult.Reason = Functions.StringJoin(" ", "Blacklisted content phrase no.", Conversion.ToStringLookup(foundPatternIndex + 1), "found");
				transaction.FilterResult.Result = MailFilterResponseEnum.Deny;
			}
		}

		/// <summary>
		/// Searches the subject (only if includeSubject is set), then the HTML body, then the text
		/// body, then the sanitized HTML, and returns true at the first phrase match. Each string
		/// is read from the mail only when the context does not already hold a non-empty value for
		/// it.
		/// </summary>
		private static bool _FilterContent(_ContentFilterContext context, IPluginMail mail, WuManberSearcher searcher, bool includeSubject, out int foundPatternIndex)
		{
			// This value is kept only when no search runs; otherwise the last Search call sets it.
			foundPatternIndex = int.MinValue;

			if (includeSubject)
			{
				if (string.IsNullOrEmpty(context.CurrentMailSubject))
				{
					context.CurrentMailSubject = mail.Subject;
				}

				if (!string.IsNullOrEmpty(context.CurrentMailSubject) && _PhraseSearch(searcher, context.CurrentMailSubject, out foundPatternIndex))
				{
					// HINT: Content was found in the subject.
					return true;
				}
			}

			if (string.IsNullOrEmpty(context.CurrentMailHtmlBody))
			{
				context.CurrentMailHtmlBody = mail.HtmlBody;
			}

			if (!string.IsNullOrEmpty(context.CurrentMailHtmlBody) && _PhraseSearch(searcher, context.CurrentMailHtmlBody, out foundPatternIndex))
			{
				// HINT: Content was found in the HTML body.
				return true;
			}

			// Unknown means HasTextBody has not been asked yet. Caching True or False lets the
			// second search skip that call, and TextBody is read only when a text body exists.
			if (context.CurrentMailHasTextBody == TriState.Unknown)
			{
				if (mail.HasTextBody)
				{
					context.CurrentMailHasTextBody = TriState.True;
					context.CurrentMailTextBody = mail.TextBody;
				}
				else
				{
					context.CurrentMailHasTextBody = TriState.False;
				}
			}

			if (context.CurrentMailHasTextBody == TriState.True && !string.IsNullOrEmpty(context.CurrentMailTextBody) && _PhraseSearch(searcher, context.CurrentMailTextBody, out foundPatternIndex))
			{
				// HINT: Content was found in the text body.
				return true;
			}

			// The sanitized form is derived once from the cached HTML body and is searched last.
			if (string.IsNullOrEmpty(context.CurrentMailSanitizedHtmlBody) && !string.IsNullOrEmpty(context.CurrentMailHtmlBody))
			{
				context.CurrentMailSanitizedHtmlBody = Functions.SanitizeHtmlString(context.CurrentMailHtmlBody);
			}

			return !string.IsNullOrEmpty(context.CurrentMailSanitizedHtmlBody) && _PhraseSearch(searcher, context.CurrentMailSanitizedHtmlBody, out foundPatternIndex);
		}

		/// <summary>
		/// Returns true only for a match that is not directly preceded or followed by a letter or
		/// digit. For example, assuming Search reports the earliest match at or after startIndex:
		/// for pattern "cat" in "concat cat", the hit at 3 follows 'n' and is rejected, and the hit
		/// at 7 follows a space and ends at 10, the string length, so it is accepted.
		/// </summary>
		private static bool _PhraseSearch(WuManberSearcher searcher, string body, out int foundPatternIndex)
		{
			int foundIndex;
			int startIndex = 0;

			// Each match is tested for word boundaries. If it fails, the search goes on after
			// that match.
			while (searcher.Search(body, startIndex, out foundIndex, out foundPatternIndex))
			{
				int bodyLength = body.Length;
				int foundEndIndex = foundIndex + searcher.Patterns[foundPatternIndex].Length;

				if ((foundIndex == 0 || !char.IsLetterOrDigit(body[foundIndex - 1])) && (foundEndIndex == bodyLength || !char.IsLetterOrDigit(body[foundEndIndex])))
				{
					// HINT: The phrase stands on word boundaries.
					return true;
				}

				// Restarting one character after the match start, not after its end, lets
				// overlapping occurrences still be found.
				startIndex = foundIndex + 1;
			}

			return false;
		}

		/// <summary>
		/// Returns Whitelist when any attachment matches a whitelist entry in both byte length and
		/// MD5. The MD5 is computed at most once per attachment, and only after a length matches.
		/// An attachment that throws is logged and skipped, and its stream is always disposed.
		/// </summary>
		private MailFilterResponseEnum _FilterWhitelistAttachments(IMailFilterTransaction transaction)
		{
			if (this._filterWhitelistAttachments)
			{
				IMail mail = transaction.Mail;
				int attachmentCount = mail.AttachmentCount;

				if (attachmentCount != 0)
				{
					MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
					for (int iteration = 0; iteration != attachmentCount; iteration++)
					{
						IMailAttachment attachment = mail.GetAttachment(iteration);
						// HINT: There are no information, if attachment is NULL'ish
						if (attachment != null)
						{
							Stream attachmentStream = null;

							try
							{
								attachmentStream = attachment.GetStream();
								if (attachmentStream != null)
								{
									byte[] attachmentByteArray = null;

									long attachmentStreamLength = attachmentStream.Length;

									for (int wlIteration = 0; wlIteration != this._whitelistAttachmentCount; wlIteration++)
									{
										// Entries whose data was null have length int.MinValue,
										// which no stream length can equal, so they never match.
										if (attachmentStreamLength == _whitelistAttachmentLengthArray[wlIteration])
										{
											if (attachmentByteArray == null)
											{
												// The hash reads the stream from its current
												// position; it is kept in attachmentByteArray for
												// the remaining whitelist entries of the same
												// attachment.
												attachmentByteArray = md5.ComputeHash(attachmentStream);
											}

											// wlIteration indexes the settings list directly,
											// because the length table was built in the same
											// order.
											WhitelistAttachmentContentEntry currentWhitelistEntry = this._settings.WhitelistAttachmentList[wlIteration];
											if (Functions.BlockCompare(attachmentByteArray, currentWhitelistEntry.MD5))
											{
												transaction.FilterResult.Reason = Functions.StringJoin("\"", "Whitelisted attachment ", currentWhitelistEntry.AttachmentFilename, " found");
												transaction.FilterResult.Result = MailFilterResponseEnum.Whitelist;

												return transaction.FilterResult.Result;
											}
										}
									}

									// HINT: No need to reset the hash, if the MD5 hasn't been computed
									if (attachmentByteArray != null)
									{
										// Resets the shared MD5 instance so the next attachment
										// starts a new hash.
										md5.Initialize();
									}
								}
							}
							catch (Exception ex)
							{
								base.PluginHost.PublishToErrorLog(this, ex, false);
							}
							finally
							{
								if (attachmentStream != null)
								{
									attachmentStream.Dispose();
									attachmentStream = null;
								}
							}
						}
					}
				}
			}

			return MailFilterResponseEnum.Pass;
		}

		/// <summary>
		/// Order: attachment whitelist, then phrase whitelist, then attachment blacklist, then
		/// phrase blacklist. Each later step runs only when no earlier step whitelisted or denied.
		/// When the filter is disabled, every mail passes.
		/// </summary>
		private void _FilterMessageCallback(IMailFilterTransaction transaction)
		{
			transaction.FilterResult.Result = MailFilterResponseEnum.Pass;

			if (this._filterEnabled)
			{
				if (this._FilterWhitelistAttachments(transaction) != MailFilterResponseEnum.Whitelist)
				{
					_ContentFilterContext context = new _ContentFilterContext();

					if (this._FilterWhitelistContent(context, transaction) != MailFilterResponseEnum.Whitelist && this._FilterBlacklistAttachments(transaction) != MailFilterResponseEnum.Deny)
					{
						this._FilterBlacklistContent(context, transaction);
					}
				}

				if (transaction.FilterResult.Result == MailFilterResponseEnum.Deny)
				{
					// Applies to both attachment and phrase denials, since both leave Deny in the
					// result.
					transaction.FilterResult.Score = 100;
				}
			}
		}

		/// <summary>
		/// Rebuilds all derived state from the settings; null is ignored. _filterEnabled is true
		/// when at least one rule can act: either searcher exists, attachment whitelisting is on,
		/// or extension blacklisting is enabled for inline or attached parts.
		/// </summary>
		private void _LoadSettingsCallback(ContentFilterSettings settings)
		{
			if (settings != null)
			{
				this._settings = settings;

				// part 1
				this._filterInline = (this._settings.AttachmentFilteringType & ContentFilterSettings.AttachmentFilteringTypeEnum.Inline) == ContentFilterSettings.AttachmentFilteringTypeEnum.Inline;
				// AttachmentFilteringType is used as bit flags, so inline and attachment filtering
				// can both be on.
				this._filterAttachment = (this._settings.AttachmentFilteringType & ContentFilterSettings.AttachmentFilteringTypeEnum.Attachment) == ContentFilterSettings.AttachmentFilteringTypeEnum.Attachment;
				this._whitelistAttachmentCount = this._settings.WhitelistAttachmentList.Count;
				// Attachment whitelisting needs both a non-empty list and the enabled flag.
				this._filterWhitelistAttachments = this._whitelistAttachmentCount != 0 && settings.WhitelistAttachmentEnabled;

				// part 2
				int wlIteration;
				if (this._filterWhitelistAttachments)
				{
					// Lengths are taken from the stored attachment data so that
					// _FilterWhitelistAttachments can skip hashing when sizes differ.
					this._whitelistAttachmentLengthArray = new int[this._whitelistAttachmentCount];

					for (wlIteration = 0; wlIteration != this._whitelistAttachmentCount; wlIteration++)
					{
						byte[] data = this._settings.WhitelistAttachmentList[wlIteration].AttachmentData;
						this._whitelistAttachmentLengthArray[wlIteration] = data != null ? data.Length : int.MinValue;
					}
				}
				else
				{
					this._whitelistAttachmentLengthArray = new int[0];
				}

				// part 3
				List<PhraseContentEntry> phrases = this._settings.WhitelistPhraseList;
				if (phrases.Count != 0 && this._settings.WhitelistPhraseEnabled)
				{
					// Capacity is doubled because each phrase adds up to two strings, its original
					// and its plain form; empty strings are left out.
					List<string> entries = new List<string>(phrases.Count * 2);
					phrases.ForEach(delegate(PhraseContentEntry entry)
						{
							if (!string.IsNullOrEmpty(entry.OriginalString))
							{
								entries.Add(entry.OriginalString);
							}
							if (!string.IsNullOrEmpty(entry.PlainString))
							{
								entries.Add(entry.PlainString);
							}
						});

					// The searcher's pattern indices refer to this entries array, which is why
					// reported phrase numbers count entries.
					this._wmWhitelistSearcher = new WuManberSearcher(entries.ToArray(), this._settings.WhitelistPhraseCaseInsesitive);
				}
				else
				{
					this._wmWhitelistSearcher = null;
				}

				phrases = this._settings.BlacklistPhraseList;
				if (phrases.Count != 0 && this._settings.BlacklistPhraseEnabled)
				{
					List<string> entries = new List<string>(phrases.Count * 2);
					phrases.ForEach(delegate(PhraseContentEntry entry)
						{
							if (!string.IsNullOrEmpty(entry.OriginalString))
							{
								entries.Add(entry.OriginalString);
							}
							if (!string.IsNullOrEmpty(entry.PlainString))
							{
								entries.Add(entry.PlainString);
							}
						});

					this._wmBlacklistSearcher = new WuManberSearcher(entries.ToArray(), this._settings.BlacklistPhraseCaseInsesitive);
				}
				else
				{
					this._wmBlacklistSearcher = null;
				}

				// part 4
				this._filterEnabled = this._wmWhitelistSearcher != null || this._wmBlacklistSearcher != null || this._filterWhitelistAttachments || this._settings.BlacklistAttachmentEnabled == ContentFilterSettings.FilterTypeEnum.Enabled && (this._filterInline || this._filterAttachment);

				// part 5
				this._fileExtensionValidator = settings.BlacklistAttachmentEnabled == ContentFilterSettings.FilterTypeEnum.Enabled && (this._filterAttachment || this._filterInline) ? new ContentFilterFileExtensionValidator(this._settings) : null;
				// Both validators exist only when extension blacklisting is enabled for at least
				// one part kind. Otherwise they stay null, and the guard in
				// _FilterBlacklistAttachments keeps them unused.
				this._magicNumberValidator = settings.BlacklistAttachmentEnabled == ContentFilterSettings.FilterTypeEnum.Enabled && (this._filterAttachment || this._filterInline) ? new ContentFilterMagicNumberValidator(this._settings) : null;
			}
		}

		private static readonly Guid _POLICY_PLUGIN_GROUP_GUID = new Guid("{E6C707FC-C76D-4F83-A072-37986C97CB16}");
		private readonly ContentFilterInformationProvider _informationProvider;

		/// <summary>
		/// A default settings object keeps _settings non-null before the first load.
		/// </summary>
		private ContentFilterSettings _settings = new ContentFilterSettings();

		private bool _filterInline;
		private bool _filterAttachment;
		private bool _filterWhitelistAttachments;
		private int _whitelistAttachmentCount;
		/// <summary>
		/// Starts empty so the field is never null, even before settings are loaded.
		/// </summary>
		private int[] _whitelistAttachmentLengthArray = new int[0];
		private WuManberSearcher _wmWhitelistSearcher;
		private WuManberSearcher _wmBlacklistSearcher;
		/// <summary>
		/// Stays false until settings are loaded, so every mail passes until then.
		/// </summary>
		private bool _filterEnabled;
		private ContentFilterFileExtensionValidator _fileExtensionValidator;
		private ContentFilterMagicNumberValidator _magicNumberValidator;

		/// <summary>
		/// Holds one message's subject and body strings, so both phrase searches share a single
		/// read of each.
		/// </summary>
		private sealed class _ContentFilterContext
		{
			internal string CurrentMailSubject;
			internal string CurrentMailHtmlBody;
			internal string CurrentMailTextBody;
			internal TriState CurrentMailHasTextBody;
			internal string CurrentMailSanitizedHtmlBody;

			internal _ContentFilterContext()
			{
				this.CurrentMailSubject = null;
				this.CurrentMailHtmlBody = null;
				this.CurrentMailTextBody = null;
				// Unknown marks that the text body has not been probed yet.
				this.CurrentMailHasTextBody = TriState.Unknown;
				this.CurrentMailSanitizedHtmlBody = null;
			}
		}
	}
}
