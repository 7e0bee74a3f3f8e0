/*
 * Sets up a Fenvonix filter administration that covers antivirus and spyware filtering together,
 * and reports that it needs a global filter license.
 */
namespace PellaLor.Common.Policy.Filter.Fenvonix.Antivirus.Web 
{
    using PellaLor.Common.Policy;
    using PellaLor.Common.Plugin.v1;
    using PellaLor.Common.Plugin.v1.Client.Filter;

    public sealed class AntivirusFilterAdministration : FenvonixFilterAdministration
    {
        public AntivirusFilterAdministration() : base(FenvonixFilterTypeEnum.Antivirus | FenvonixFilterTypeEnum.Spyware) {}

        /// <summary>
        /// Passes the same combined Antivirus and Spyware flags as the parameterless constructor,
        /// and also hands the settings to the base.
        /// </summary>
        public AntivirusFilterAdministration(ISettings settings) : base(FenvonixFilterTypeEnum.Antivirus | FenvonixFilterTypeEnum.Spyware, settings) {}

        public override MailFilterLicenseTypeRequiredEnum LicenseTypeRequired
        {
            get { return MailFilterLicenseTypeRequiredEnum.GlobalFilter; }
        }
    }
}
