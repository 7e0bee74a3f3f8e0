using System;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1.Client;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Platform;

namespace PellaLor.Common.Policy.Filter.Bayesian.Stock
{
    /// <summary>
    /// Stock mail filter.
    /// </summary>
    [Serializable]
    public sealed class StockFilterInformationProvider :
        MailFilterInformationProviderBase
    {
        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public StockFilterInformationProvider()
        {
        }

        /// <summary>
        /// Direction and GUID are set only through this constructor. The public parameterless
        /// constructor leaves them to the base class defaults.
        /// </summary>
        internal StockFilterInformationProvider(MailDirectionEnum mailDirection, Guid filterGuid)
            : base(mailDirection, filterGuid)
        {
        }

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="reader">Serialization reader.</param>
        public StockFilterInformationProvider(SerializationReader reader)
            : base(reader)
        {
        }

        private StockFilterInformationProvider(SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Deviated.
        /// </summary>
        /// <returns>The default settings.</returns>
        public override IMailFilterSettings CreateDefaultGlobalSettings()
        {
            return new StockFilterSettings();
        }

        /// <summary>
        /// The administration control of the filter's settings in a policy.
        /// </summary>
        public override Type WebGlobalSettingsAdministration
        {
            get { return typeof(PellaLor.Common.Policy.Filter.Bayesian.Stock.Web.StockFilterAdministration); }
        }

        /// <summary>
        /// Deviated.
        /// </summary>
        public override int DefaultFilterOrder
        {
            get
            {
                // Default position of this filter in the filter order relative to the other
                // filters.
                return 3100;
            }
        }

        /// <summary>
        /// Deviated.
        /// </summary>
        /// <param name="languageID">Language id.</param>
        /// <returns>A string.</returns>
        public override string GetMailFilterTitle(int languageID)
        {
            return StockFilterTextResource.GetText(languageID, StockFilterTextResource.TextIDModuleFullName);
        }

        /// <summary>
        /// Deviated.
        /// </summary>
        /// <param name="languageID">Language id.</param>
        /// <returns>A string.</returns>
        public override string GetMailFilterDescription(int languageID)
        {
            return StockFilterTextResource.GetText(languageID, StockFilterTextResource.TextIDModuleDescription);
        }
    }

    /// <summary>
    /// Settings for the Stock mail filter.
    /// </summary>
    [Serializable]
    public sealed class StockFilterSettings :
        BayesianFilterSettingsBase
    {
        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public StockFilterSettings()
        {
        }

        private StockFilterSettings(SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Deviates from base which requires an overrided version.
        /// </summary>
        protected override uint InternalVersion
        {
            get
            {
                return VERSION;
            }
        }

        /// <summary>
        /// Default filter threshold.
        /// </summary>
        protected override double DefaultFilterThreshold
        {
            get
            {
                // The threshold lies just below 1, so a message is classified only when the score
                // is almost certain.
                return 0.999999999999999;
            }
        }

        /// <summary>
        /// Clone this settings object.
        /// </summary>
        /// <returns>A new instance of settings object, equal in value of this instance.</returns>
        public override IMailFilterSettings Clone()
        {
            // Returns a new default instance rather than copying values. That is enough only while
            // the class holds no state of its own.
            return new StockFilterSettings();
        }

        /// <summary>
        /// Deviated.
        /// </summary>
        /// <returns>True if the settings are valid.</returns>
        public override bool Validate()
        {
            // Always valid, since the filter has no user parameters.
            return (true);
        }

        /// <summary>
        /// Returned through InternalVersion, which the base class requires an override for. Change
        /// it when the serialized shape changes.
        /// </summary>
        private const uint VERSION = 1;
    }

    internal static class StockFilterTextResource
    {
        internal static string GetText(int languageID, int textID)
        {
            // The built-in TEXT entry is the fallback, so textID must be within the bounds of TEXT
            // or indexing throws before the lookup.
            string text = PellaLor.Common.Resources.Text.TextResource.GetText(
                languageID, TEXT_SECTION, textID, TEXT[textID]);

            // The about text is a format string, so a stored translation must keep the
            // placeholders {0} to {7} and must escape any literal braces.
            if (textID == TextIDAboutDescription)
            {  // Special handling for this text to make's it easier to edit parts of it.
                text = string.Format(text,
                    GetText(languageID, TextIDModuleFullName),
                    "<br/><br/>",                           // {1}
                    "<a href=\"http://en.wikipedia.org/wiki/Pump_and_dump\" target=\"_blank\">",    // {2}
                    "</a>",                                 // {3}
                    "<br/><br/>",                           // {4}
                    "<b>",                                  // {5}
                    "</b><br/>",                            // {6}
                    "<br/><br/>"                            // {7}
                    );
            }

            return text;
        }

        /// <summary>
        /// Entries are indexed by the TextID constants below. Order and count must match them.
        /// </summary>
        private static readonly string[] TEXT = new string[] {
            "PellaLor Stock E-mail Filter",
            "Filters e-mails based upon stock e-mail classification heuristics.",
            "|FILTERNAME| categorizes e-mails and if the result is that the e-mails looks like a Stock e-mail it will be blocked." +
                "|BR|A Stock e-mail is an e-mail that attempts to fraud users through the scheme known as |LINK|Pump and dump|/LINK|. " +
                "Here scammers tries to fool the recipient into buying a stock and thereby artificially inflating the price of an owned stock through false misleading positive statements." +
                "|BR|No parameters are available for this filter.",
            "Stock E-mail Filter engine update",
            "Handles incremental update of PellaLor Stock E-mail Filter engine"
        };

        private const string TEXT_SECTION = "CommonMailFilterStockFilter";

        /// <summary>
        /// These IDs index TEXT directly and must remain 0 to 4.
        /// </summary>
        internal const int TextIDModuleFullName = 0;
        internal const int TextIDModuleDescription = 1;
        internal const int TextIDAboutDescription = 2;
        internal const int TextIDUpdateModuleFullName = 3;
        internal const int TextIDUpdateModuleDescription = 4;
    }
}
