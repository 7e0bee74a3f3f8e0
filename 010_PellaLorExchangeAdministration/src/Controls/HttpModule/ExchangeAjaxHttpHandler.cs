namespace PellaLor.Exchange.Administration.Controls.HttpModule
{
    using System;
    using PellaLor.Common.Web.Controls.Administration;
    using PellaLor.Common.Web.Controls.Administration.Client;
    using PellaLor.Common.Web.Administration.Client;
    using PellaLor.Enterprise.Administration;
    using PellaLor.Enterprise.Administration.Controls;
    using PellaLor.Enterprise.Administration.Controls.HttpModule;

    /// <summary>
    /// Handles the Ajax calls in a background thread.
    /// </summary>
    public sealed class ExchangeAjaxHttpHandler : EnterpriseAjaxHttpHandler
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExchangeAjaxHttpHandler"/> class.
        /// </summary>
        public ExchangeAjaxHttpHandler()
            : base()
        {
        }

        /// <summary>
        /// Keeps the alive objects alive.
        /// </summary>
        /// <param name="firstCall">if set to <c>true</c> [first call].</param>
        protected override void KeepAlive(bool firstCall)
        {
            // Any failure here is swallowed, so a keep-alive tick never breaks the request; a
            // failing step also skips the steps after it.
            try
            {
                // Passing false appears to let cached data answer; only the license data below is
                // requested with true.
                EnterpriseCacheManager.GetInstallationDetails(false);
                EnterpriseCacheManager.GetUserList(false);
                EnterpriseCacheManager.GetUsergroups(false);
                // Called with true, unlike the three calls above it.
                EnterpriseCacheManager.GetLicenseData(true);
                
                ((IEnterpriseAdminInteraction)ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current).GetPeriodPeriodStatistics(DateTime.MinValue, DateTime.MaxValue, Guid.Empty, Guid.Empty, Guid.Empty, PellaLor.Common.Plugin.v1.MailDirectionEnum.Undefined);
            }
            catch (Exception)
            {
            }
        }
    }
}
