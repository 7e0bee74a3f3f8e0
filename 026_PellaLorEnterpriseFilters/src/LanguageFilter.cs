/*
 * Classifies each mail message by its dominant language and sets a block, pass or neutral result
 * from a list of language IDs (LCIDs) and a block mode. The constructor shares one static language
 * engine among all instances through a reference counter, and disposal releases it when the last
 * counted instance goes away. FilterMessage takes the LCIDs and mode from the group configuration,
 * or from per-user properties when a usable "LCIDS" entry is present. ProcessClientMessages writes
 * those per-user properties from the body of a specially marked client message.
 */
using System;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using PellaLor.Enterprise.MailServer;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.Core;
using PellaLor.Enterprise.Web.Text;
using PellaLor.Enterprise.Tools;

namespace PellaLor.Enterprise.Filters
{
	/// <summary>
	/// This class filters messages by their language. 
	/// </summary>
    public class LanguageFilter : 
		SPAMfilter,IDisposable
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public LanguageFilter()
		{
			LoadSettings();

            // The static engine and counter are shared by all instances, so both the first-time
            // fetch and the increment run under the same static lock that Dispose uses.
            lock (SyncObject)
            {
                try
                {
                    if (_languageCore == null)
                    {
                        // The engine is fetched only once; later instances reuse it and only add
                        // to the counter.
                        if ((_languageCore = LanguageCore.Current) == null)
                        {
                            ExceptionManager.Publish(new FilterException(ModuleGUID, "Language object failed"));
                            NotificationManager.PublishMessage("LanguageFilter object failed");
                        }
                    }
                    // The counter goes up even when the engine could not be obtained, but Dispose
                    // only decrements while the engine is non-null.
                    System.Threading.Interlocked.Increment(ref _referenceCounter);
                }
                catch (Exception ex)
                {
                    ExceptionManager.Publish(new FilterException(ModuleGUID, "Language object failed", ex));
                    NotificationManager.PublishMessage("LanguageFilter object failed: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// The finalizer passes false, so only _disposed is set and the shared engine is never
        /// released from the finalizer thread.
        /// </summary>
        ~LanguageFilter()
        {
            Dispose(false);
        }

		public override string Translate(string text, int toLangID)
		{
			// Reverse lookup: finds which entry of TEXT has the given default-language text and
			// returns that same entry in toLangID. For example, "Language Filter" matches index 1
			// and comes back as index 1 in the target language. Text with no match is returned
			// unchanged.
			for (int i = 0; i != TEXT.Length; i++)
			{
				if (TextResourceBase.GetText(TextResourceBase.DEFAULT_LANGUAGE, TEXT_SECTION, i, TEXT[i]) == text)
				{
					return TextResourceBase.GetText(toLangID, TEXT_SECTION, i , TEXT[i]);
				}
			}
			return text;
		}

		public override string ModuleDescription
		{
			get
			{
                return TextResourceBase.GetText(TextResourceBase.DEFAULT_LANGUAGE, TEXT_SECTION, (int)Texts.Description, TEXT[(int)Texts.Description]);
			}
		}

		public override string ModuleFullName
		{
			get
			{
                return TextResourceBase.GetText(TextResourceBase.DEFAULT_LANGUAGE, TEXT_SECTION, (int)Texts.TextFullName, TEXT[(int)Texts.TextFullName]);
            }
		}

		public override string ModuleShortName
		{
			get
			{
				return "sflngflt";
			}
		}

		public override Guid ModuleGUID
		{
			get
			{
				return _moduleGuid;
			}
		}

		public override string FilterAdmin 
		{
			get
			{
				return @"PellaLor.Enterprise.Filters.LanguageFilterAdmin,RentaTec";
			}
		}

		public override string FilterUserAdmin 
		{
			get
			{
				return @"PellaLor.Enterprise.Filters.LanguageFilterUserAdmin,RentaTec";
			}
		}

		public override int DefaultFilterOrder
		{
			get
			{
				return (int)DEFAULT_FILTER_ORDER;
			}
		}

		public override bool CacheResult
		{
			get
			{
				return true;
			}
		}

		protected override void LoadSettings(int userGroupID)
		{
			LanguageFilterConfiguration _LanguageFilterConfiguration;

            lock (SyncObject)
            {
                // An existing configuration for the group is reloaded in place; otherwise a new
                // one is created and registered so later GetFilterConfiguration calls find it.
                if ((_LanguageFilterConfiguration = LanguageFilterConfiguration.GetFilterConfiguration(userGroupID)) == null)
                {
                    _LanguageFilterConfiguration = new LanguageFilterConfiguration(userGroupID);
                    FilterConfiguration.SetFilterConfiguration(_LanguageFilterConfiguration);
                }
                else
                {
                    _LanguageFilterConfiguration.LoadSettings();
                }
            }
        }

		public override void FilterMessage(ref IMailMessage pMessage, 
			ref StringDictionary pFilterProperties,
			ref IFilterConfiguration filterConfig, 
			ref IFilterResult filterResult)
		{
			if (pMessage == null)
			{
				ExceptionManager.Publish(new FilterException(ModuleGUID, "Message is null"));
				filterResult.Result = FILTER_RESPONSE.NONE;
				return;
			}
			LanguageFilterConfiguration config = (LanguageFilterConfiguration)filterConfig;
			bool privateConfig = false;
			// Group settings are the defaults and are only replaced when the user properties hold
			// a non-empty, parsable "LCIDS" list.
			int[] pLCIDs = config.LCIDs;
			LanguageFilterConfiguration.BLOCKTYPE blocktype = config.Blocktype;
			if (pFilterProperties.ContainsKey("LCIDS"))
			{
				string lcil = pFilterProperties["LCIDS"];
				if (lcil.Length > 0)
				{
					try
					{
						pLCIDs = LanguageFilterConfiguration.ParseLCID(lcil, ',');
						// The user MODE value maps IGNORE_ALL to BLOCK_ALL_BUT and ALLOW_ALL to
						// ALLOW_ALL_BUT; any other value keeps the group block type.
						if ((Int16)LanguageFilterConfiguration.BLOCKTYPE.IGNORE_ALL == Convert.ToInt16(pFilterProperties["MODE"]))
							blocktype = LanguageFilterConfiguration.BLOCKTYPE.BLOCK_ALL_BUT;
						else if ((Int16)LanguageFilterConfiguration.BLOCKTYPE.ALLOW_ALL == Convert.ToInt16(pFilterProperties["MODE"]))
							blocktype = LanguageFilterConfiguration.BLOCKTYPE.ALLOW_ALL_BUT;
						else
							blocktype = config.Blocktype;
						// privateConfig is set only after parsing succeeds. The user flags
						// (USER_BLOCK, USER_PASS, DONT_CONTINUE) then mark results that came from
						// per-user settings.
						privateConfig = true;
					}
					catch (Exception)
					{
						// A list or MODE value that fails to parse falls back to the group
						// settings, and privateConfig stays false.
						pLCIDs = config.LCIDs;
						blocktype = config.Blocktype;
					}
				}
			}
			else
			{
				pLCIDs = config.LCIDs;
				blocktype = config.Blocktype;
			}
			// ALLOW_ALL_BUT with an empty list has nothing to block, so no analysis runs. A user
			// configuration returns DONT_CONTINUE; a group configuration returns NONE.
			if (pLCIDs.Length == 0 && blocktype == LanguageFilterConfiguration.BLOCKTYPE.ALLOW_ALL_BUT)
			{
				if (privateConfig)
					filterResult.Result = FILTER_RESPONSE.DONT_CONTINUE;
				else
					filterResult.Result = FILTER_RESPONSE.NONE;
				return;
			}
			// In PROCESS_ONLY_BELOW mode, messages larger than MailMaxSize are skipped with a
			// neutral result.
			if ((config.MailProcessType == LanguageFilterConfiguration.MAILPROCESSTYPE.PROCESS_ONLY_BELOW) &&
				(pMessage.Size > config.MailMaxSize))
			{
				filterResult.Result = FILTER_RESPONSE.NONE;
                return;
			}
            if (_languageCore == null)
            {
                ExceptionManager.Publish(new FilterException(ModuleGUID, "Language object failed"));
                filterResult.Result = FILTER_RESPONSE.NONE;
                return;
            }
			// NONE is the default, so when no section is reported the method falls out of the loop
			// with this result.
			filterResult.Result = FILTER_RESPONSE.NONE;
			try
			{
				IMessageInfo mi = pMessage.MessageInfo;
                // The message handle and the per-section queries run under the message's own lock.
                lock (mi.SyncRoot)
                {
                    UInt32 handle = mi.GetHandle();
                    UInt32 weighted_lang = 0;
                    UInt32 lang_weight = 0;
                    UInt32 lang_id = 0;
                    UInt32 total_weights = 0;
                    UInt32 section_id = 0;
                    bool found = false;
                    // Sections are queried in order from 0 while the engine returns true, keeping
                    // the language with the highest weight. For example, sections reporting (1033,
                    // 40), (1031, 70), (0, 10) stop at lang_id 0 and leave 1031 with weight 70.
                    while (_languageCore.GetLanguageRelevance(handle, pMessage.MessageID, section_id, out lang_id, out total_weights))
                    {
                        found = true;
                        if (total_weights > lang_weight)
                        {
                            lang_weight = total_weights;
                            weighted_lang = lang_id;
                        }
                        // A section with lang_id 0 ends the scan. Its weight still takes part in
                        // the comparison above, so weighted_lang can end up 0.
                        if (lang_id == 0)	// last section
                            break;
                        section_id++;
                    }
                    if (found)
                    {
                        // Language 0 never matches the list and goes straight to the checks below.
                        if (weighted_lang != 0)
                        {
                            // A match on the dominant language adds the X-SEM-LANGUAGE header. It
                            // blocks in ALLOW_ALL_BUT mode and passes in every other mode.
                            foreach (int i in pLCIDs)
                            {
                                if (i == weighted_lang)
                                {
                                    filterResult.SetHeader("X-SEM-LANGUAGE", string.Format("LCID={0}, WEIGHT={1}", Convert.ToString(weighted_lang), Convert.ToString(lang_weight)), false);
                                    if (blocktype == LanguageFilterConfiguration.BLOCKTYPE.ALLOW_ALL_BUT)
                                    {
                                        if (privateConfig)
                                            filterResult.Result = FILTER_RESPONSE.BLOCK | FILTER_RESPONSE.USER_BLOCK;
                                        else
                                            filterResult.Result = FILTER_RESPONSE.BLOCK;
                                    }
                                    else
                                    {
                                        if (privateConfig)
                                            filterResult.Result = FILTER_RESPONSE.PASS | FILTER_RESPONSE.USER_PASS;
                                        else
                                            filterResult.Result = FILTER_RESPONSE.PASS;
                                    }
                                    return;
                                }
                            }
                        }
                        // No match was found. BLOCK_ALL_BUT blocks a known language that is not on
                        // a non-empty list, without user flags even under a user configuration.
                        if (blocktype == LanguageFilterConfiguration.BLOCKTYPE.BLOCK_ALL_BUT && (weighted_lang != 0) && (pLCIDs.Length > 0))
                        {
                            filterResult.SetHeader("X-SEM-LANGUAGE", string.Format("LCID={0}, WEIGHT={1}", Convert.ToString(weighted_lang), Convert.ToString(lang_weight)), false);
                            filterResult.Result = FILTER_RESPONSE.BLOCK;
                            return;
                        }
                        else
                        {
                            // An unknown dominant language or other modes give a neutral result.
                            filterResult.Result = FILTER_RESPONSE.NONE;
                            return;
                        }
                    }
                }
			}
			catch (Exception ex)
			{
				ExceptionManager.Publish(new FilterException(ModuleGUID, "Language filter failure", ex),
					EXCEPTION_LOG_LEVEL.ERROR);
				filterResult.Result = FILTER_RESPONSE.NONE;
			}
		}

		public override void ProcessClientMessages(string message, ref IMailMessage messageData, ref StringDictionary filterProperties, out bool saveProperties)
		{
			saveProperties = false;
			// Only an "updatecfg" command (trimmed, case-insensitive) whose subject starts with
			// the fixed marker string rewrites the properties. Anything else leaves saveProperties
			// false.
			if ((message.Trim().ToLower() == "updatecfg") && (messageData.Subject.StartsWith("SF{542B1694-52FE-457d-AE04-28119274CAB6}")))
			{
				// The properties are cleared first, so keys missing from the new body no longer
				// apply.
				filterProperties.Clear();
				string[] lines = CommonFunc.Split(messageData.BodyPlainText, "\r\n");
				// Starts at index 1, so the first body line is never parsed as a setting.
				for (int i = 1; i < lines.Length; i++)
				{
					int index = lines[i].IndexOf("=");
					if (index != -1)
					{
						// The text is split at the first "=" only. Keys are stored upper-case to
						// match the "LCIDS" and "MODE" lookups in FilterMessage, and values are
						// stored lower-case. A line without "=" is ignored.
						string key = lines[i].Substring(0, index).ToUpper();
						string val = lines[i].Substring(index + 1).ToLower();
						filterProperties[key] = val;
					}
				}
				saveProperties = true;
			}
		}

		public override IFilterConfiguration GetFilterConfiguration(int userGroupID)
		{
			return LanguageFilterConfiguration.GetFilterConfiguration(userGroupID);
		}

        public override void Dispose()
        {
            // The _disposed guard makes repeated Dispose calls decrement the shared counter only
            // once.
            if (!_disposed)
            {
                Dispose(true);
                base.Dispose();
                GC.SuppressFinalize(this);
            }
        }
        
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (SyncObject)
                {
                    if (_languageCore != null)
                    {
                        // The shared engine is disposed and cleared only when the last counted
                        // instance releases it; a later constructor then fetches it again.
                        if (System.Threading.Interlocked.Decrement(ref _referenceCounter) == 0)
                        {
                            _languageCore.Dispose();

                            _languageCore = null;
                        }
                    }
                }
            }

            // Set on both paths, so a finalized or disposed instance is marked as done.
            _disposed = true;
        }

        internal const string TEXT_SECTION = "LanguageFilter";
        internal const int DEFAULT_FILTER_ORDER = 5;
        /// <summary>
        /// TEXT entries are indexed by the Texts enum and are the fallback strings passed to
        /// TextResourceBase.GetText.
        /// </summary>
        internal readonly static string[] TEXT = { "This filter filters messages by their language.", "Language Filter" };

        internal static Guid _moduleGuid = new Guid("{4dc71038-18b1-4b1d-a656-f5e83bb555ba}");
        /// <summary>
        /// Counts the live constructed instances sharing _languageCore; it is changed only under
        /// SyncObject.
        /// </summary>
        private static long _referenceCounter = 0;
        private bool _disposed = false;
        private static LanguageCore _languageCore = null;
        private static readonly object SyncObject = new object();
    }
}
