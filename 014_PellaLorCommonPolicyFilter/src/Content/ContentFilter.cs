using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Algorithms;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Policy.Filter.Content
{
	/// <summary>
	/// Filters mail content matching defined phrases.
	/// </summary>
	public sealed class ContentFilter : MailFilter
	{
		/// <summary>
		/// Fixed identity of this filter module; ModuleGUID returns it, so changing it makes the
		/// filter a different module.
		/// </summary>
		internal static readonly Guid MODULE_GUID = new Guid("{11E5FDC8-B33A-4f60-B06C-A3046551BEA2}");
		private static readonly ContentFilterInformationProvider _informationProvider = new ContentFilterInformationProvider();

		private bool _filterInline;
		private bool _filterAttachment;
		private bool _filterWhitelistAttachments;
		private int _whitelistAttachmentCount;
		/// <summary>
		/// Each searcher is null when its phrase list is empty or disabled, and every caller checks
		/// for null before searching.
		/// </summary>
		private WuManberSearcher _wmWhitelistSearcher;
		private WuManberSearcher _wmBlacklistSearcher;
		private bool _filterEnabled;
		private ContentFilterSettings _settings = new ContentFilterSettings();
		/// <summary>
		/// Runs parallel to WhitelistAttachmentList: entry j holds the byte length of list item j.
		/// Items with no data get int.MinValue, which no stream length can equal, so they never
		/// match.
		/// </summary>
		private int[] _whitelistAttachmentLengthArray = new int[0];

		/// <summary>
		/// Initializes new instance of the <see cref="ContentFilter"/> class.
		/// </summary>
		public ContentFilter()
		{
		}

		/// <summary>
		/// The <see cref="IMailFilterInformationProvider"/> interface that should be
		/// used to access informational properties of the filter.
		/// </summary>
		public override IMailFilterInformationProvider InformationProvider
		{
			get { return _informationProvider; }
		}

		/// <summary>
		/// Filter attachments for blacklist.
		/// </summary>
		/// <param name="transaction">
		/// MailFilter transaction associated with the message.
		/// </param>
		/// <exception cref="MailFilterException">
		/// An error has occured while filtering data.
		/// </exception>
		private MailFilterResponseEnum FilterBlacklistAttachments(IMailFilterTransaction transaction)
		{
			// This is the same condition as the last term of _filterEnabled in
			// LoadSettingsCallback, so change both together.
			if (_settings.BlacklistAttachmentEnabled == false && (_filterAttachment || _filterInline))
			{
				IPluginMail mail = transaction.Mail;
				int attachmentCount = mail.AttachmentCount;
				if (attachmentCount != 0)
				{
					for (int i = 0; i != attachmentCount; ++i)
					{
						IMailAttachment attachment = mail.GetAttachment(i);
						if (attachment != null)
						{
							// Inline parts are checked only when inline filtering is selected, and
							// other attachments only when attachment filtering is selected.
							if ((_filterInline && attachment.IsInline) || (_filterAttachment && attachment.IsInline == false))
							{
								// Names are lowercased before the EndsWith tests, so list entries
								// must be lowercase to match.
								string filename = attachment.Name.ToLower();
								string contentType = attachment.ContentType.ToLower();
								string extension = null;

								if (_settings.ExtensionsAllowed ==
									ContentFilterSettings.ExtensionTypeEnum.Forbidden)
								{
									for (int j = 0, count = _settings.ExtensionList.Count; j != count; ++j)
									{
										extension = _settings.ExtensionList[j];
										// Either the file name or the content type may match. For
										// example, "report.pdf" and "application/pdf" both end
										// with "pdf".
										if (filename.EndsWith(extension) || contentType.EndsWith(extension))
										{
											transaction.FilterResult.Reason =
												"Unwanted attachment \"" + extension + "\" found";
											transaction.FilterResult.Result = MailFilterResponseEnum.Rejected;

											return MailFilterResponseEnum.Rejected;
										}
									}
								}
								else if (_settings.ExtensionsAllowed ==
									ContentFilterSettings.ExtensionTypeEnum.Allowed)
								{
									// In Allowed mode a checked attachment is rejected unless some
									// entry matches. With an empty list every checked attachment
									// is rejected, and the reason then quotes no extension.
									bool found = false;
									for (int j = 0, count = _settings.ExtensionList.Count; j != count; ++j)
									{
										extension = _settings.ExtensionList[j];
										if (filename.EndsWith(extension) || contentType.EndsWith(extension))
										{
											found = true;
											break;
										}
									}

									if (found == false)
									{
										// Here extension holds the last list entry tried, not
										// anything taken from the attachment.
										transaction.FilterResult.Reason =
											"Unwanted attachment \"" + extension + "\" found";
										transaction.FilterResult.Result = MailFilterResponseEnum.Rejected;

										return MailFilterResponseEnum.Rejected;
									}
								}
							}
						}
					}
				}
			}

			return MailFilterResponseEnum.Continue;
		}

		/// <summary>
		/// Filter for whitelist.
		/// </summary>
		/// <param name="context">
		/// Filter context.
		/// </param>
		/// <param name="transaction">
		/// MailFilter transaction associated with the message.
		/// </param>
		/// <exception cref="MailFilterException">
		/// An error has occured while filtering data.
		/// </exception>
		private MailFilterResponseEnum FilterWhitelistContent(ContentFilterContext context,
			IMailFilterTransaction transaction)
		{
			int foundPatternIndex;
			if (_wmWhitelistSearcher != null &&
				FilterContent(context, transaction.Mail, _wmWhitelistSearcher,
					_settings.WhitelistPhraseIncludeSubject, out foundPatternIndex))
			{
				transaction.FilterResult.Reason =
					"Whitelisted content phrase no. " + (foundPatternIndex + 1).ToString() + " found";
				transaction.FilterResult.Result = MailFilterResponseEnum.Accepted;

				return MailFilterResponseEnum.Accepted;
			}

			return MailFilterResponseEnum.Continue;
		}

		/// <summary>
		/// Filter for blacklist.
		/// </summary>
		/// <param name="context">
		/// Filter context.
		/// </param>
		/// <param name="transaction">
		/// MailFilter transaction associated with the message.
		/// </param>
		/// <exception cref="MailFilterException">
		/// An error has occured while filtering data.
		/// </exception>
		private MailFilterResponseEnum FilterBlacklistContent(ContentFilterContext context,
			IMailFilterTransaction transaction)
		{
			int foundPatternIndex;
			if (_wmBlacklistSearcher != null &&
				FilterContent(context, transaction.Mail, _wmBlacklistSearcher,
					_settings.BlacklistPhraseIncludeSubject, out foundPatternIndex))
			{
				transaction.FilterResult.Reason =
					"Blacklisted content phrase no. " + (foundPatternIndex + 1).ToString() + " found";
				transaction.FilterResult.Result = MailFilterResponseEnum.Rejected;

				return MailFilterResponseEnum.Rejected;
			}

			return MailFilterResponseEnum.Continue;
		}

		/// <summary>
		/// Filter content
		/// </summary>
		/// <param name="context">
		/// Filter context.
		/// </param>
		/// <param name="mail">
		/// Mail event's data.
		/// </param>
		/// <param name="searcher">
		/// Phrase searcher.
		/// </param>
		/// <param name="foundPatternIndex">
		/// Index of a pattern with first match.
		/// </param>
		/// <param name="includeSubject">
		/// Include subject in the filtering.
		/// </param>
		private static bool FilterContent(ContentFilterContext context, IPluginMail mail,
			WuManberSearcher searcher, bool includeSubject, out int foundPatternIndex)
		{
			// Stays int.MinValue unless a search succeeds.
			foundPatternIndex = int.MinValue;
			if (includeSubject)
			{
				if (string.IsNullOrEmpty(context.CurrentMailSubject))
				{
					context.CurrentMailSubject = mail.Subject;
				}

				if (string.IsNullOrEmpty(context.CurrentMailSubject) == false &&
					PhraseSearch(searcher, context.CurrentMailSubject, out foundPatternIndex))
				{
					return true;
				}
			}

			// Search order is subject, HTML body, text body, then sanitized HTML. The first hit
			// wins and its index is reported.
			if (string.IsNullOrEmpty(context.CurrentMailHtmlBody))
			{
				context.CurrentMailHtmlBody = mail.HtmlBody;
			}

			if (string.IsNullOrEmpty(context.CurrentMailHtmlBody) == false &&
				PhraseSearch(searcher, context.CurrentMailHtmlBody, out foundPatternIndex))
			{
				return true;
			}

			// TriState records "no text body" as well as "not yet asked", so HasTextBody is
			// queried at most once per message.
			if (context.CurrentMailHasTextBody == TriState.Unset)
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

			if (context.CurrentMailHasTextBody == TriState.True &&
				string.IsNullOrEmpty(context.CurrentMailTextBody) == false &&
				PhraseSearch(searcher, context.CurrentMailTextBody, out foundPatternIndex))
			{
				return true;
			}

			// The sanitized form is derived only from the HTML body, and only after the raw
			// searches have failed.
			if (string.IsNullOrEmpty(context.CurrentMailSanitizedHtmlBody) &&
				string.IsNullOrEmpty(context.CurrentMailHtmlBody) == false)
			{
				context.CurrentMailSanitizedHtmlBody = Functions.SanitizeHtmlString(context.CurrentMailHtmlBody);
			}

			return string.IsNullOrEmpty(context.CurrentMailSanitizedHtmlBody) == false &&
				PhraseSearch(searcher, context.CurrentMailSanitizedHtmlBody, out foundPatternIndex);
		}

		/// <summary>
		/// Every hit is examined in turn. A hit that sits inside a word is skipped and the search
		/// goes on after it, so a later whole-word hit is still found.
		/// </summary>
		private static bool PhraseSearch(WuManberSearcher searcher, string body,
			out int foundPatternIndex)
		{
			int foundIndex;
			int startIndex = 0;
			while (searcher.Search(body, startIndex, out foundIndex, out foundPatternIndex))
			{
				int bodyLength = body.Length;
				// A hit counts only when bounded by non-alphanumerics or the ends of the body.
				// Example: in "buy now" the pattern "now" is found at 4 and ends at 7, which
				// equals the length, so it matches. In "buy nowhere" the next character is 'h', so
				// it does not.
				int endIndex = foundIndex + searcher.Patterns[foundPatternIndex].Length;
				if ((foundIndex == 0 || char.IsLetterOrDigit(body[foundIndex - 1]) == false) &&
					(endIndex == bodyLength || char.IsLetterOrDigit(body[endIndex]) == false))
				{
					return true;
				}

				startIndex = foundIndex + 1;
			}

			return false;
		}

		/// <summary>
		/// Filter attachments for whitelist.
		/// </summary>
		/// <param name="transaction">
		/// MailFilter transaction associated with the message.
		/// </param>
		/// <exception cref="MailFilterException">
		/// An error has occured while filtering data.
		/// </exception>
		private MailFilterResponseEnum FilterWhitelistAttachments(IMailFilterTransaction transaction)
		{
			if (_filterWhitelistAttachments)
			{
				IPluginMail mail = transaction.Mail;
				int attachmentCount = mail.AttachmentCount;
				if (attachmentCount != 0)
				{
					// One provider serves all attachments. A hash is computed only when an
					// attachment's length equals some whitelisted length, and at most once per
					// attachment.
					MD5CryptoServiceProvider md5Provider = new MD5CryptoServiceProvider();
					for (int i = 0; i != attachmentCount; ++i)
					{
						IMailAttachment attachment = mail.GetAttachment(i);
						if (attachment != null)
						{
							Stream attachmentStream = null;
							try
							{
								attachmentStream = attachment.Stream;
								if (attachmentStream != null)
								{
									byte[] hash = null;
									// Reading Length requires a seekable stream. A failure here is
									// caught below and only skips this attachment.
									long attachmentLength = attachmentStream.Length;
									for (int j = 0; j != _whitelistAttachmentCount; ++j)
									{
										if (attachmentLength == _whitelistAttachmentLengthArray[j])
										{
											if (hash == null)
											{
												// Hashing reads the stream to its end. The hash is
												// kept and reused for any later entry with the same
												// length.
												hash = md5Provider.ComputeHash(attachmentStream);
											}

											WhitelistAttachmentContentEntry entry = _settings.WhitelistAttachmentList[j];
											if (Functions.ByteArrayCompare(hash, entry.MD5))
											{
												transaction.FilterResult.Reason =
													"Whitelisted attachment \"" + entry.AttachmentFilename + "\" found";
												transaction.FilterResult.Result = MailFilterResponseEnum.Accepted;

												return MailFilterResponseEnum.Accepted;
											}
										}
									}

									if (hash != null)
									{
										// Resets the provider's state before hashing the next
										// attachment.
										md5Provider.Initialize();
									}
								}
							}
							catch (Exception ex)
							{
								// An error on one attachment is logged and the loop goes on with
								// the next one. It never rejects the message.
								PluginHost.PublishToErrorLog(this, ex, false);
							}
							finally
							{
								if (attachmentStream != null)
								{
									// Each attachment's stream is disposed before the next one is
									// fetched, including after an accept or an error.
									attachmentStream.Dispose();
									attachmentStream = null;
								}
							}
						}
					}
				}
			}

			return MailFilterResponseEnum.Continue;
		}

		/// <summary>
		/// Filters a message.
		/// </summary>
		/// <param name="transaction">
		/// MailFilter transaction associated with the message.
		/// </param>
		/// <exception cref="MailFilterException">
		/// An error has occured while filtering data.
		/// </exception>
		protected override void FilterMessageCallback(IMailFilterTransaction transaction)
		{
			// The result depends only on the message and the current settings, so all results may
			// be cached.
			transaction.CacheFilterResult = MailFilterCacheFilterResultEnum.CacheAllResult;
			transaction.FilterResult.Result = MailFilterResponseEnum.Continue;

			if (_filterEnabled)
			{
				// Order of checks: attachment whitelist, content whitelist, attachment blacklist,
				// content blacklist. The first accept or reject stops the chain, so a whitelist
				// hit always overrides blacklists.
				if (FilterWhitelistAttachments(transaction) != MailFilterResponseEnum.Accepted)
				{
					// A fresh context per message. The content whitelist and blacklist share it so
					// extracted texts are reused.
					ContentFilterContext context = new ContentFilterContext();

					if (FilterWhitelistContent(context, transaction) != MailFilterResponseEnum.Accepted &&
						FilterBlacklistAttachments(transaction) != MailFilterResponseEnum.Rejected)
					{
						FilterBlacklistContent(context, transaction);
					}
				}

				if (transaction.FilterResult.Result == MailFilterResponseEnum.Rejected)
				{
					// Every rejection from this filter carries the maximum score of 100.
					transaction.FilterResult.Score = 100;
				}
			}
		}

		/// <summary>
		/// Override this method if the class uses some of the settings
		/// stored in the configuration file.
		/// </summary>
		/// <param name="settings">
		/// Settings loaded form the configuration file.
		/// </param>
		protected override void LoadSettingsCallback(ISettings settings)
		{
			// The "as" cast turns settings of another type into null, which the overload ignores,
			// so the previous settings stay in force.
			LoadSettingsCallback(settings as ContentFilterSettings);
		}

		/// <summary>
		/// Override this method if the class uses some of the settings
		/// stored in the configuration file.
		/// </summary>
		/// <param name="settings">
		/// Settings loaded form the configuration file.
		/// </param>
		private void LoadSettingsCallback(ContentFilterSettings settings)
		{
			if (settings != null)
			{
				_settings = settings;

				_filterInline = (_settings.AttachmentFilteringType & ContentFilterSettings.AttachmentFilteringTypeEnum.Inline) ==
					ContentFilterSettings.AttachmentFilteringTypeEnum.Inline;
				_filterAttachment = (_settings.AttachmentFilteringType & ContentFilterSettings.AttachmentFilteringTypeEnum.Attachment) ==
					ContentFilterSettings.AttachmentFilteringTypeEnum.Attachment;

				_whitelistAttachmentCount = _settings.WhitelistAttachmentList.Count;
				// Whitelisting attachments needs both a non-empty list and the enabled flag.
				_filterWhitelistAttachments = (_whitelistAttachmentCount != 0) && settings.WhitelistAttachmentEnabled;
				if (_filterWhitelistAttachments)
				{
					_whitelistAttachmentLengthArray = new int[_whitelistAttachmentCount];
					for (int i = 0; i != _whitelistAttachmentCount; ++i)
					{
						byte[] attachmentData = _settings.WhitelistAttachmentList[i].AttachmentData;
						_whitelistAttachmentLengthArray[i] = (attachmentData == null) ? int.MinValue :
							attachmentData.Length;
					}
				}
				else
				{
					_whitelistAttachmentLengthArray = new int[0];
				}

				List<PhraseContentEntry> phraseList = _settings.WhitelistPhraseList;
				if (phraseList.Count != 0 && _settings.WhitelistPhraseEnabled)
				{
					// Capacity is twice the phrase count because each entry may add both its
					// original and its plain string.
					List<string> entries = new List<string>(phraseList.Count * 2);
					phraseList.ForEach(delegate(PhraseContentEntry entry) {
						if (string.IsNullOrEmpty(entry.OriginalString) == false)
						{
							entries.Add(entry.OriginalString);
						}

						if (string.IsNullOrEmpty(entry.PlainString) == false)
						{
							entries.Add(entry.PlainString);
						}
					});

					_wmWhitelistSearcher = new WuManberSearcher(entries.ToArray(),
						_settings.WhitelistPhraseCaseInsesitive);
				}
				else
				{
					_wmWhitelistSearcher = null;
				}

				phraseList = _settings.BlacklistPhraseList;
				if (phraseList.Count != 0 && _settings.BlacklistPhraseEnabled)
				{
					List<string> entries = new List<string>(phraseList.Count * 2);
					phraseList.ForEach(delegate(PhraseContentEntry entry) {
						if (string.IsNullOrEmpty(entry.OriginalString) == false)
						{
							entries.Add(entry.OriginalString);
						}

						if (string.IsNullOrEmpty(entry.PlainString) == false)
						{
							entries.Add(entry.PlainString);
						}
					});

					_wmBlacklistSearcher = new WuManberSearcher(entries.ToArray(),
						_settings.BlacklistPhraseCaseInsesitive);
				}
				else
				{
					_wmBlacklistSearcher = null;
				}

				// The filter runs only if at least one of the four checks can act. Otherwise
				// FilterMessageCallback leaves the result at Continue.
				_filterEnabled = _wmWhitelistSearcher != null || _wmBlacklistSearcher != null ||
					_filterWhitelistAttachments ||
					(_settings.BlacklistAttachmentEnabled == false && (_filterInline || _filterAttachment));
			}
		}

		/// <summary>
		/// Clears cache.
		/// </summary>
		public override void ClearCache()
		{
		}

		/// <summary>
		/// Gets the GUID of the update module for this filter.
		/// </summary>
		public override Guid UpdateModuleGUID
		{
			get { return FilterCommonConfiguration.UPDATE_MODULE_GUID; }
		}

		/// <summary>
		/// Gets the description of the filter.
		/// </summary>
		public override string GetModuleDescription(int languageID)
		{
			return ContentFilterTextResources.GetText(languageID, 1);
		}

		/// <summary>
		/// Gets the name of the filter.
		/// </summary>
		public override string GetModuleFullName(int languageID)
		{
			return ContentFilterTextResources.GetText(languageID, 0);
		}

		/// <summary>
		/// Gets the unique Id of the filter.
		/// </summary>
		/// <remarks>
		/// <para>The <see cref="ModuleGUID"/> property gets
		/// the unique Id of the filter (module).</para>
		/// </remarks>
		public override Guid ModuleGUID
		{
			get	 { return MODULE_GUID; }
		}

		/// <summary>
		/// Initializes a new instance of the ContentFilterContext structure.
		/// </summary>
		private sealed class ContentFilterContext
		{
			internal string CurrentMailSubject;
			internal string CurrentMailHtmlBody;
			internal string CurrentMailTextBody;
			internal TriState CurrentMailHasTextBody;
			internal string CurrentMailSanitizedHtmlBody;

			internal ContentFilterContext()
			{
				CurrentMailSubject = null;
				CurrentMailHtmlBody = null;
				CurrentMailTextBody = null;
				CurrentMailHasTextBody = TriState.Unset;
				CurrentMailSanitizedHtmlBody = null;
			}
		}
	}
}
