/*
 * Describes a mail filter to the plugin host: it supplies fresh default settings, the web control
 * type for editing them, a fixed default order value, and a localized title and description. Every
 * constructor only forwards to the base class, covering direct creation with a mail direction and
 * filter GUID, reading from a SerializationReader, and runtime deserialization.
 */
using System;
using System.Runtime.Serialization;

using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.Common.Policy.Filter.CombinedSpamScore
{
    [Serializable]
    public sealed class CombinedSpamScoreFilterInformationProvider : MailFilterInformationProviderBase
    {
        public CombinedSpamScoreFilterInformationProvider() { }

        internal CombinedSpamScoreFilterInformationProvider(MailDirectionEnum mailDirection, Guid filterGuid)
            :
            base(mailDirection, filterGuid) { }

        public CombinedSpamScoreFilterInformationProvider(SerializationReader reader)
            :
            base(reader) { }

        /// <summary>
        /// Deserialization constructor used by the runtime formatter for this [Serializable] type;
        /// it adds no state of its own.
        /// </summary>
        private CombinedSpamScoreFilterInformationProvider(SerializationInfo info, StreamingContext context)
            :
            base(info, context) { }

        public override IMailFilterSettings CreateDefaultGlobalSettings()
        {
            // Each call builds a new settings object, so callers never share one default instance.
            return new CombinedSpamScoreFilterSettings();
        }

        /// <summary>
        /// The administration control of the filter's settings in a policy.
        /// </summary>
        public override Type WebGlobalSettingsAdministration
        {
            get { return typeof(PellaLor.Common.Policy.Filter.CombinedSpamScore.Web.CombinedSpamScoreFilterAdministration); }
        }

        public override int DefaultFilterOrder
        {
            get
            {
                return 9000;
            }
        }

        public override string GetMailFilterTitle(int languageID)
        {
            // Text resource index 0 is the title and index 1 the description, both looked up by
            // language ID.
            return CombinedSpamScoreFilterTextResource.GetText(
                languageID,
                0);
        }

        public override string GetMailFilterDescription(int languageID)
        {
            return CombinedSpamScoreFilterTextResource.GetText(
                languageID,
                1);
        }
    }
}
