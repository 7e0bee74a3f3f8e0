/*
 * Detects the dominant language of a mail through a language core, then accepts it, rejects it or
 * passes it on according to global and per-user language lists. FilterMessageCallback reads
 * relevance pairs from the core for the mail's scanning handle and picks the language with the
 * highest relevance. It tags the mail with a header, then applies the global and user settings in
 * the order the transaction gives. PerformFiltering decides for one list and tells the loop
 * whether to go on. Settings installed by LoadSettingsCallback are used by every later call, and
 * Dispose releases the language core.
 */
using System;

using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Core;
using PellaLor.Common.Core.Mail;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Policy.Filter.Language
{
    public sealed class LanguageFilter : MailFilter
    {
        #region Constants

        // GUID for LanguageFilter: "{C3F1998C-982F-40ca-8B31-3EC3289939C4}";
        internal static readonly Guid MODULE_GUID = FilterCommonConfiguration.LANGUAGEFILTER_MODULE_GUID;

        #endregion Constants		
		
        #region Variables

        private LanguageCore _languageCore;

        /// <summary>
        /// Starts as a default instance so filtering has settings before any load;
        /// LoadSettingsCallback replaces it only with a non-null LanguageFilterSettings.
        /// </summary>
        private LanguageFilterSettings _settings = new LanguageFilterSettings();

        private static readonly LanguageFilterInformationProvider _informationProvider = new LanguageFilterInformationProvider();		

        #endregion Variables
		
		#region Constructors
		
        public LanguageFilter()		
		{
            _languageCore = LanguageCore.Current;            
        }
		
        #endregion Constructors	

        #region Properties                

		public override Guid UpdateModuleGUID
		{
			get { return FilterCommonConfiguration.UPDATE_MODULE_GUID; }
		}

		public override IMailFilterInformationProvider InformationProvider
		{
            get { return _informationProvider; }
		}

        #endregion Properties	
		 
        #region Methods

        protected override void FilterMessageCallback(IMailFilterTransaction transaction)
		{
            // The result starts as FilterNext and is changed only by PerformFiltering, so an early
            // return or a mail with no detected language passes on to the next filter.
            transaction.CacheFilterResult = MailFilterCacheFilterResultEnum.DontCacheFilterResult;
            transaction.FilterResult.Result = MailFilterResponseEnum.FilterNext;

            LanguageFilterUserSettings userSettings = transaction.MailFilterUserSettings as LanguageFilterUserSettings;

            // A blacklist with no languages can never match. When the global list is such an empty
            // blacklist and the user list is missing or also an empty blacklist, the filter
            // returns before asking the language core.
            if (_settings.FilterState == (int)LanguageFilterSettings.LanguageFilterStateEnum.BlackListed && _settings.LanguageIDs.Length == 0)
            {
                if ((userSettings == null) || (userSettings.FilterState == (int)LanguageFilterSettings.LanguageFilterStateEnum.BlackListed && userSettings.LanguageIDs.Length == 0))
                {
                    return;
                }
            }

            if (_languageCore == null)
            {
                throw new MailFilterException(ModuleGUID, "Language Core not initialized");
            }

            ICoreMail coreMail = transaction.Mail as ICoreMail;
            
            // The scanning handle and message ID identify the analysed message to the language
            // core; an invalid handle aborts with a MailFilterException.
            if (!coreMail.ScanningEngineHandleValid)
            {
                throw new MailFilterException(ModuleGUID, "Handle is invalid");
            }

            uint detectedLanguageID = 0;

            uint maxRelevance = 0;

            uint lcid;
            uint relevance;

            uint relevanceListPositionerID = 0;

            bool relevanceFound = false;

            // Positions are read from 0 upward until the core reports no more entries. Only a
            // strictly higher relevance replaces the pick, so on ties the earlier language wins;
            // for example (1033, 40), (1031, 70), (1036, 70) gives 1031.
            while (_languageCore.GetLanguageRelevance(coreMail.ScanningEngineHandle, coreMail.MessageID, relevanceListPositionerID, out lcid, out relevance))
            {
                relevanceFound = true;

                if (relevance > maxRelevance)
                {
                    maxRelevance = relevance;
                    detectedLanguageID = lcid;
                }

                // An lcid of 0 ends the walk after its relevance has been compared; because 0
                // counts as no detection below, a top-ranked 0 leaves the mail unfiltered.
                if (lcid == 0)
                {
                    break;
                }

                relevanceListPositionerID++;
            }

            if (relevanceFound && detectedLanguageID != 0)
            {
                // The header carries the detected LCID in decimal, for example "1031".
                transaction.FilterResult.MailHeaders.Add(new MailHeaderItem("X-PellaLor-LanguageFilter-LCID", Convert.ToString(detectedLanguageID)));

                // Global settings continue the loop only when PerformFiltering leaves the decision
                // open, and user settings are skipped when the transaction has none. A decision
                // from either list stops the loop, so the first list to decide wins.
                foreach (MailFilterSettingsTypeEnum mailFilterSettingsType in transaction.MailFilterSettingsOrder)
                {
                    if (mailFilterSettingsType == MailFilterSettingsTypeEnum.Global)
                    {
                        if (PerformFiltering(transaction, detectedLanguageID, "Global", _settings))
                        {
                            continue;
                        }

                        break;
                    }

                    if (mailFilterSettingsType == MailFilterSettingsTypeEnum.User && userSettings != null)
                    {
                        if (!PerformFiltering(transaction, detectedLanguageID, "User", userSettings))
                        {
                            break;
                        }
                    }
                }
            }
		}

        /// <summary>
        /// Returns false once this list decides the mail. A match on a blacklist rejects with score
        /// 100, a match on a whitelist accepts, and a miss on a whitelist rejects with score 100.
        /// </summary>
        private static bool PerformFiltering(IMailFilterTransaction transaction, uint lcid, string configurationType, LanguageFilterSettings settings)
        {
            bool performNextFiltering = true;

            // Array.BinarySearch assumes LanguageIDs is sorted ascending; a non-negative index
            // means the detected language is in the list.
            if (Array.BinarySearch(settings.LanguageIDs, lcid) > -1)
            {
                // Match

                if (settings.FilterState == (int)LanguageFilterSettings.LanguageFilterStateEnum.BlackListed)
                {
                    transaction.FilterResult.Result = MailFilterResponseEnum.FilterBadMail;
                    transaction.FilterResult.Reason = "Language Not Accepted (" + Convert.ToString(lcid) + "): " + configurationType + "Configuration";
                    transaction.FilterResult.Score = 100;

                    performNextFiltering = false;
                }
                else if (settings.FilterState == (int)LanguageFilterSettings.LanguageFilterStateEnum.WhiteListed)
                {
                    transaction.FilterResult.Result = MailFilterResponseEnum.AcceptMail;
                    transaction.FilterResult.Reason = "Language Accepted (" + Convert.ToString(lcid) + "): " + configurationType + "Configuration";

                    performNextFiltering = false;
                }
            }
            else
            {
                // A miss on a blacklist, or any other filter state, leaves the result untouched
                // and returns true, so the next settings are consulted.
                if (settings.FilterState == (int)LanguageFilterSettings.LanguageFilterStateEnum.WhiteListed)
                {
                    transaction.FilterResult.Result = MailFilterResponseEnum.FilterBadMail;
                    transaction.FilterResult.Reason = "Language Not Accepted (" + Convert.ToString(lcid) + "): " + configurationType + "Configuration";
                    transaction.FilterResult.Score = 100;

                    performNextFiltering = false;
                }
            }

            return performNextFiltering;
        }

        public override string GetModuleDescription(int languageID)
		{
            return LanguageFilterTextResource.GetText(languageID, LanguageFilterTextResource.Key_LanguageFilter_m_desc);	
		}
		
		public override string GetModuleFullName(int languageID)
		{
            return LanguageFilterTextResource.GetText(languageID, LanguageFilterTextResource.Key_LanguageFilter);	
		}
		
		public override Guid ModuleGUID
		{
			get
			{
				return MODULE_GUID;
			}
		}		

		/// <summary>
		/// Settings of any other type arrive as null in the typed overload and are ignored, keeping
		/// the previous settings.
		/// </summary>
		protected override void LoadSettingsCallback(ISettings settings)
		{
            LoadSettingsCallback(settings as LanguageFilterSettings);
		}

        private void LoadSettingsCallback(LanguageFilterSettings settings)
        {
            if (settings != null)
            {
                _settings = settings;
            }
        }
		
		/// <summary>
		/// Fills in the supported language list from the information provider before the settings
		/// are handed back.
		/// </summary>
		protected override ISettings GetSettingsCallback(ISettings settings)
		{
            (settings as LanguageFilterSettings).SupportedLanguages = LanguageFilterInformationProvider.SupportedLanguages;

			return settings;
		}
		
		public override void ClearCache()
		{
            //  Empty - Not supported
        }
		
        /// <summary>
        /// Nulling the core after disposing it makes a repeated Dispose skip it. A later filter
        /// call that gets past the empty-list check then throws "Language Core not initialized"
        /// rather than reaching a disposed object.
        /// </summary>
        protected override void Dispose(bool disposing)
		{
            if (_languageCore != null)
            {
                _languageCore.Dispose();
                _languageCore = null;
            }

			base.Dispose(disposing);
        }
		
        #endregion Methods
    }
}
