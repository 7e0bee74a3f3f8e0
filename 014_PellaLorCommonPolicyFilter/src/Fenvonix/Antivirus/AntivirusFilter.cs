/*
 * Defines the Fenvonix-based mail filter module that scans for viruses and spyware together. It
 * supplies localized name and description texts, its module identifier and one information
 * provider shared by every instance.
 */
using System;

namespace PellaLor.Common.Policy.Filter.Fenvonix.Antivirus
{
    /// <summary>
    /// Scans for both viruses and spyware through the shared Fenvonix base filter.
    /// </summary>
    public sealed class AntivirusFilter : FenvonixFilter
    {
        #region Constants

        // GUID for module: "{A2239AA9-A649-482f-BA0D-E982C02B606F}" 
        internal static readonly Guid MODULE_GUID = new Guid(SW_MODULE_GUID);

        /// <summary>
        /// Being a compile-time constant, this value is already available when the static
        /// MODULE_GUID above is initialized, even though it is declared after it.
        /// </summary>
        internal const string SW_MODULE_GUID = "{A2239AA9-A649-482f-BA0D-E982C02B606F}";
        #endregion Constants

        #region Variables

        /// <summary>
        /// Static, so all AntivirusFilter instances return the same provider object.
        /// </summary>
        private static readonly Common.Policy.Filter.Fenvonix.Antivirus.AntivirusFilterInformationProvider _informationProvider = new AntivirusFilterInformationProvider();

        #endregion Variables

        #region Constructors

        /// <summary>
        /// Passes both scan flags combined with bitwise OR, so the base filter receives Antivirus
        /// and Spyware as one value.
        /// </summary>
        public AntivirusFilter()
            : base(FenvonixFilterTypeEnum.Antivirus | FenvonixFilterTypeEnum.Spyware)
        {
            // Empty
        }

        #endregion Constructors

        #region Methods

        public override string GetModuleDescription(int languageID)
		{
            return FenvonixFilterTextResource.GetText(languageID, FenvonixFilterTextResource.Key_AntivirusFilterDesc);	
		}

        public override string GetModuleFullName(int languageID)
		{
            return FenvonixFilterTextResource.GetText(languageID, FenvonixFilterTextResource.Key_AntivirusFilter);	
		}

        public override Plugin.v1.Client.Filter.IMailFilterInformationProvider InformationProvider
        {
            get { return _informationProvider; }
        }

        public override Guid ModuleGUID
		{
			get
			{
				return MODULE_GUID;
			}
		}

        #endregion Methods
    }
}
