/*
 * Describes the repair offered when a product license check warns about missing licenses. It
 * always reports a Warning and builds its title, lines and link text from the license test texts
 * in its language. Running the repair opens a browser on the page that GotoPageManager returns for
 * the "BUYNOW" key.
 */
using System;

using PellaLor.Common.Windows.TestCases;
using PellaLor.Common.License;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Platform.Process;

namespace PellaLor.Exchange.License.TestCases
{
    #region Class WarningMissingLicenses

    internal sealed class WarningMissingLicenses : IUnitTestRepairDescription
    {
        private readonly int _languageID;

        internal WarningMissingLicenses(int languageID)
        {
            _languageID = languageID;
        }

        #region Implementation of IUnitTestRepairDescription

        public UnitTestResultEnum Result
        {
            get { return UnitTestResultEnum.Warning; }
        }

        public string Title
        {
            get { return GetText(LicenseManagementTestTextResources.TextIDAllowedFilterEnabledMailboxCountExceeded); }
        }

        public string[] Lines
        {
            // Splits the formatted text on '|' and drops empty pieces, so "A||B" gives two lines,
            // "A" and "B".
            get { return this.GetText(LicenseManagementTestTextResources.TextIDLicenseErrorRepairDescription).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries); }
        }

        public string RepairLinkText
        {
            get
            {
                return GetText(LicenseManagementTestTextResources.TextIDBuyLicenses);
            }
        }

        public bool RequiresDatabase
        {
            get { return false; }
        }

        public bool CanRepair
        {
            get { return true; }
        }

        public bool RepairSuccessfull
        {
            // Returns true no matter how RunRepair went.
            get { return true; }
        }

        public void RunRepair()
        {
            try
            {
                // A failure to resolve the URL or start the browser is logged only when exception
                // logging is enabled, and is never rethrown.
                ProcessHelper.LaunchBrowser(GotoPageManager.GetUrl("BUYNOW", _languageID));
            }
            catch (Exception exception)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(exception);
                }
            }
        }

        #endregion Implementation of IUnitTestRepairDescription

        #region Private methods

        /// <summary>
        /// Returns text from resource.
        /// </summary>
        /// <returns>Text from resource.</returns>
        private string GetText(int textID)
        {
            return LicenseManagementTestTextResources.GetText(_languageID, textID);
        }

        #endregion Private methods
    }

    #endregion Class WarningMissingLicenses
}
