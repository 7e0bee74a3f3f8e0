using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PellaLor.Common.Core;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Policy.Filter.Language.Toolbar.Outlook;

namespace PellaLor.Common.Policy.Filter.Language
{
    /// <summary>
    /// Summary description for LanguageFilterInformationProvider.
    /// </summary>
    [Serializable]
    public sealed class LanguageFilterInformationProvider : MailFilterInformationProviderBase
    {
        /// <summary>
        /// This is a process-wide cache, filled lazily by SupportedLanguages.
        /// </summary>
        private static int[] _supportedLanguages;

        #region Construction
        /// <summary>
        /// Default constructor. 
        /// Shall never throw any exception.
        /// </summary>
        public LanguageFilterInformationProvider()
        {
        }


        internal LanguageFilterInformationProvider(MailDirectionEnum mailDirection, Guid filterGuid)
            : base(mailDirection, filterGuid)
        {
        }

        /// <summary>
        /// Used by the runtime deserialization
        /// </summary>
        /// <param name="reader">SerializationReader</param>
        public LanguageFilterInformationProvider(SerializationReader reader)
            :
            base(reader)
        {
        }

        /// <summary>
        /// Used by the binary serialization deserialization
        /// </summary>
        private LanguageFilterInformationProvider(SerializationInfo info, StreamingContext context)
            :
            base(info, context)
        {
        }
        #endregion

      
        #region DistributedPlugin overrides
        /// <summary>
        /// Informs whether the instance pertains to user filter
        /// </summary>
        public override bool IsUserFilter
        {
            get
            {
                // Only the inbound instance offers per-user settings.
                return (this.SupportedMailDirection == MailDirectionEnum.Inbound);
            }
        }

        /// <summary>
        /// Overrides <see cref="DistributedPlugin{TSettings}.OutlookToolbarSettingsAdministration"/>
        /// </summary>
        public override Type OutlookToolbarSettingsAdministration
        {
            get
            {
                return typeof(LanguageFilterOutlookAdministration);
            }
        }

        /// <summary>
        /// Overrides <see cref="MailFilterInformationProviderBase.CreateDefaultGlobalSettings"/>
        /// </summary>
        public override IMailFilterSettings CreateDefaultGlobalSettings()
        {
            LanguageFilterSettings retVal = new LanguageFilterSettings();
            // This reads through SupportedLanguages, which fills the cache on first use.
            retVal.SupportedLanguages = SupportedLanguages;
            return retVal;
        }

        /// <summary>
        /// Overrides <see cref="DistributedPlugin{TSettings}.CreateDefaultUserSettings"/>
        /// </summary>
        public override IMailFilterUserSettings CreateDefaultUserSettings()
        {
            return new LanguageFilterUserSettings();
        }
        #endregion

        #region MailFilterInformationProvider overrides
        /// <summary>
        /// The administration control of the filter's settings in a policy.
        /// </summary>
        public override Type WebGlobalSettingsAdministration
        {
            get { return typeof(PellaLor.Common.Policy.Filter.Language.Web.LanguageFilterAdministration); }
        }

        /// <summary>
        /// The administration control of a mailbox's own languages.
        /// </summary>
        public override Type WebUserSettingsAdministration
        {
            get { return typeof(PellaLor.Common.Policy.Filter.Language.Web.LanguageFilterUserSettingsAdministration); }
        }

        /// <summary>
        /// Overrides <see cref="MailFilterInformationProvider.DefaultFilterOrder"/> 
        /// </summary>
        public override int DefaultFilterOrder
        {
            get
            {
                return 5000;
            }
        }

        /// <summary>
        /// Overrides <see cref="MailFilterInformationProvider.GetMailFilterTitle"/> 
        /// </summary>
        public override string GetMailFilterTitle(int languageID)
        {
            return LanguageFilterTextResource.GetText(languageID, 0);            
        }

        /// <summary>
        /// Overrides <see cref="MailFilterInformationProvider.GetMailFilterDescription"/> 
        /// </summary>
        public override string GetMailFilterDescription(int languageID)
        {
            return LanguageFilterTextResource.GetText(languageID, 1);            
        }

        internal static int[] SupportedLanguages
        {
            get
            {
                // A failed lookup is not cached, so the next call tries again.
                if (_supportedLanguages == null)
                {
                    // Get supported Languages
                    try
                    {
                        List<int> supportedLanguageList = new List<int>(40);
                        // This using block disposes the core after the query.
                        using (LanguageCore langCore = LanguageCore.Current)
                        {
                            uint lcid;
                            uint i = 0;
                            // Enumeration stops at the first failure or at LCID 0, so LCID 0 never
                            // appears in the list.
                            while (langCore.GetSupportedLanguages(i, out lcid) && lcid  != 0)
                            {
                                supportedLanguageList.Add(Convert.ToInt32(lcid));
                                ++i;                            
                            }

                            _supportedLanguages = supportedLanguageList.ToArray();
                        }
                    }
                    catch (Exception )
                    {
                        // An empty array is returned on failure, so callers can loop over the
                        // result without a null check.
                        return new int[0];
                    }
                }

                return _supportedLanguages;
            }
        }


        /// <summary>
        /// Overrides <see cref="MailFilterInformationProvider.ProcessingResultTypes"/> 
        /// </summary>
        public override MailFilterProcessingResultTypeEnum ProcessingResultTypes
        {
            get
            {
                // The language filter only ever allows or critically blocks a message.
                return MailFilterProcessingResultTypeEnum.CriticalBlock |
                    MailFilterProcessingResultTypeEnum.Allow;
            }
        }
        #endregion
    }
}
