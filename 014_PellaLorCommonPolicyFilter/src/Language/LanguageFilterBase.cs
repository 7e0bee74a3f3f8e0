/*
 * Finds the most relevant language of a message through LanguageCore and then allows or critically
 * blocks the mail against a global language list and, when present, a per-user list. The
 * constructor takes the current LanguageCore, LoadSettingsCallback replaces the global settings,
 * and FilterMessageCallback walks the core's relevance entries, picks the LCID with the highest
 * relevance, writes it to a header and runs PerformFiltering for each settings type in the order
 * the transaction gives. The first settings that reach a decision end the processing. Dispose
 * releases the core held by the instance.
 */
using System;
using System.Globalization;
using PellaLor.Common.Core;
using PellaLor.Common.Core.Mail;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.Common.Policy.Filter.Language
{
    /// <summary>
    /// Summary description for LanguageFilter.
    /// </summary>
    public abstract class LanguageFilterBase : MailFilter
    {
        #region Private instance variables
        /// <summary>
        /// Set through an as cast in the constructor, so a provider of another type leaves this
        /// null and InformationProvider then returns null.
        /// </summary>
        private readonly LanguageFilterInformationProvider _informationProvider;

        /// <summary>
        /// LanguageCore instance, used for accessing core fast
        /// </summary>
        private LanguageCore _languageCore = null;

        /// <summary>
        /// Filter settings
        /// </summary>
        private LanguageFilterSettings _settings = new LanguageFilterSettings();

        /// <summary>
        /// Plugin group guid for policy items
        /// </summary>
        private readonly static Guid POLICY_PLUGIN_GROUP_GUID = new Guid("{51A5E0B8-7B18-4351-BA51-337ECBE9C5B3}");
        #endregion

        #region Construction
        /// <summary>
        /// Initializes a new instance of the <see cref="LanguageFilterBase"/> class.
        /// </summary>
        /// <param name="informationProvider">LanguageFilterInformationProvider</param>
        protected LanguageFilterBase(MailFilterInformationProviderBase informationProvider)
        {
            // This filter disposes the core it reads here in Dispose and sets the field to null.
            _languageCore = LanguageCore.Current;           
            _informationProvider = informationProvider as LanguageFilterInformationProvider;
        }
        #endregion
   
        #region DistributedPlugin overrides

        #region PolicyPluginGroupGuid - Groups policy plugins together
        /// <summary>
        /// Overrides virtual property PolicyPluginGroupGuid
        /// </summary>
        public override Guid PolicyPluginGroupGuid
        {
            get
            {
                // The same group GUID is returned by every subclass, so all directions of the
                // language filter fall in one policy group.
                return POLICY_PLUGIN_GROUP_GUID;
            }
        }
        #endregion

        #region UpdateModuleGUID - Groups policy plugins together
        /// <summary>
        /// Overrides virtual property UpdateModuleGUID
        /// </summary>
        public override Guid UpdateModuleGUID
        {
            get
            {
                return FilterCommonConfiguration.UPDATE_MODULE_GUID;
            }
        }
        #endregion
        #endregion

        #region IMailFilter overrides

        /// <summary>
        /// Overrides <see cref="IMailFilter.InformationProvider"/> 
        /// </summary>
        public override MailFilterInformationProviderBase InformationProvider
        {
            get
            {
                return _informationProvider;
            }
        }

        /// <summary>
        /// Overrides <see cref="MailFilter.FilterMessageCallback"/>
        /// </summary>
        protected override void FilterMessageCallback(IMailFilterTransaction transaction)
        {
            // Results are not cached, and Allow is set first so that every early return below
            // leaves the mail allowed.
            transaction.CacheFilterResult = MailFilterCacheFilterResultEnum.No;
            transaction.FilterResult.Result = MailFilterResponseEnum.Allow;

            // Null when the transaction carries no user settings or settings of another type.
            LanguageFilterUserSettings userSettings = transaction.MailFilterUserSettings as LanguageFilterUserSettings;

            // Disabled
            if (_settings.FilterState == 1 && _settings.LanguageIDs.Length == 0)
            {
                // Skipped only when the global settings block an empty list and the user settings
                // are absent or also block an empty list: a block list with no languages can never
                // match.
                if (userSettings == null || (userSettings.FilterState == 1 && userSettings.LanguageIDs.Length == 0))
                {
                    return;
                }
            }

            // Checked after the skip above, so a filter with nothing to block returns before a
            // missing core matters.
            if (_languageCore == null)
            {
                throw new MailFilterException(ModuleGUID, "Language Core not initialized");
            }

            ICoreMail coreMail = transaction.Mail as ICoreMail;

            if (!coreMail.ScanningEngineHandleValid)
            {
                throw new MailFilterException(ModuleGUID, "Handle is invalid");
            }

            // lcid and lcidRel hold the best entry so far; starting both at zero lets the first
            // entry with relevance above zero win.
            uint lcid = 0, lcidRel = 0, lcidLast, lcidLastRel;
            uint startIndex = 0;

            bool valueReturned = false;

            // Walks the entries by index until the core returns false or an LCID of 0. Example:
            // entries (1033, 40), (1031, 70), (0, 0) give lcid 1033 after the first, 1031 after
            // the second, and the third ends the loop with lcid 1031.
            while (_languageCore.GetLanguageRelevance(coreMail.ScanningEngineHandle, coreMail.MessageID,
                                                startIndex, out lcidLast, out lcidLastRel))
            {
                valueReturned = true;

                // Strictly greater, so on a tie the earlier entry is kept.
                if (lcidLastRel > lcidRel)
                {
                    lcidRel = lcidLastRel;
                    lcid = lcidLast;
                }

                // The zero entry has already been compared above before it ends the walk.
                if (lcidLast == 0)
                {
                    break;
                }

                ++startIndex;
             }


            // No entry or no language found leaves the Allow set at the start.
            if (valueReturned && lcid != 0)
            {
                // The chosen LCID is written in invariant-culture decimal, e.g. 1031.
                transaction.FilterResult.MailHeaders.Add(new MailHeaderItem("X-PellaLor-LanguageFilter-LCID", lcid.ToString(CultureInfo.InvariantCulture)));

                // A false from PerformFiltering means a final result was set, so later settings
                // types are not consulted.
                foreach (MailFilterSettingsTypeEnum settingsEnum in transaction.MailFilterSettingsOrder)
                {
                    switch (settingsEnum)
                    {
                        case MailFilterSettingsTypeEnum.Global:
                            if (!PerformFiltering(transaction, lcid, "Global", _settings))
                            {
                                return;
                            }

                            break;
                        case MailFilterSettingsTypeEnum.User:
                            // The user step is skipped when there are no user settings.
                            if (userSettings != null && !PerformFiltering(transaction, lcid, "User", userSettings))
                            {
                                return;
                            }
                            break;
                    }
                }
            }
        }

        #region Private static method PerformFiltering - Performs the actual checking
        /// <summary>
        /// FilterState 1 blocks listed languages and FilterState 0 only accepts listed ones.
        /// Returns false when a decision was made (listed in either mode, or unlisted in mode 0)
        /// and true when the next settings may still decide; any other FilterState never decides.
        /// </summary>
        private static bool PerformFiltering(IMailFilterTransaction transaction,
            uint lcid, string configurationType, LanguageFilterSettings settings)
        {
            bool retVal = true;
            // BinarySearch needs LanguageIDs in ascending order; a non-negative index means the
            // LCID is listed.
            if (Array.BinarySearch(settings.LanguageIDs, lcid) > -1)
            {
                if (settings.FilterState == 1)
                {
                    transaction.FilterResult.Result = MailFilterResponseEnum.CriticalBlock;
                    transaction.FilterResult.Reason = "Language Not Accepted (" + lcid.ToString(CultureInfo.InvariantCulture) + "): " + configurationType + "Configuration";
                    transaction.FilterResult.Score = 100;
                    retVal = false;
                }
                else if (settings.FilterState == 0) // Only Receive
                {
                    // Returning false here stops later settings from blocking a language that this
                    // configuration accepts.
                    transaction.FilterResult.Result = MailFilterResponseEnum.Allow;
                    transaction.FilterResult.Reason = "Language Accepted (" + lcid.ToString(CultureInfo.InvariantCulture) + "): " + configurationType + "Configuration";

                    retVal = false;
                }
            }
            else if (settings.FilterState == 0)
            {
                // Only-receive mode blocks every language not in the list, with full score 100.
                transaction.FilterResult.Result = MailFilterResponseEnum.CriticalBlock;
                transaction.FilterResult.Reason = "Language Not Accepted (" + lcid.ToString(CultureInfo.InvariantCulture) + "): " + configurationType + "Configuration";
                transaction.FilterResult.Score = 100;

                retVal = false;
            }

            return retVal;
        }
#endregion



        /// <summary>
        /// Overrided <see cref="IMailFilter.GetModuleDescription"/>
        /// </summary>
        public override string GetModuleDescription(int languageID)
        {
            return LanguageFilterTextResource.GetText(languageID, 1);            
        }

        /// <summary>
        /// Overrides <see cref="IMailFilter.GetModuleFullName"/>
        /// </summary>
        public override string GetModuleFullName(int languageID)
        {
            return LanguageFilterTextResource.GetText(languageID, 0);
        }      

        /// <summary>
        /// Overrides <see cref="MailFilter.LoadSettingsCallback"/>
        /// </summary>
        protected override void LoadSettingsCallback(IMailFilterSettings settings)
        {
           // The as cast gives the argument the static type LanguageFilterSettings, so this calls
           // the private overload below rather than itself; a wrong type arrives there as null.
           LoadSettingsCallback(settings as LanguageFilterSettings);
        }

        private void LoadSettingsCallback(LanguageFilterSettings settings)
        {
            // A null argument keeps the settings already loaded.
            if (settings != null)
            {
                _settings = settings;
            }

        }

        /// <summary>
        /// Overrides <see cref="MailFilter.GetSettingsCallback"/>
        /// </summary>
        protected override IMailFilterSettings GetSettingsCallback(IMailFilterSettings settings)
        {
            (settings as LanguageFilterSettings).SupportedLanguages = LanguageFilterInformationProvider.SupportedLanguages;
            // The same settings object is returned after its SupportedLanguages was filled from
            // the provider's list.
            return settings;
        }

        /// <summary>
        /// Overrides <see cref="MailFilter.ClearCache"/>
        /// </summary>
        public override void ClearCache()
        {
        }
        #endregion

        /// <summary>
        /// Overrided <see cref="MailFilter.Dispose"/>
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Setting the field to null keeps a second Dispose from releasing the core again;
            // afterwards FilterMessageCallback throws unless it returns at the skip check.
            if (_languageCore != null)
            {
                _languageCore.Dispose();
                _languageCore = null;
            }
            base.Dispose(disposing);
        }

    }
}
