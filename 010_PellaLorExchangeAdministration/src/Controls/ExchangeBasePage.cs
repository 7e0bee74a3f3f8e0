/*
 * Abstract page base that adds two per-page switches, both on by default, which
 * ExchangeBasePagePreRenderChecker reads before showing its Exchange version and Windows update
 * warning pop-ups.
 */
namespace PellaLor.Exchange.Administration.Controls
{
    using PellaLor.Enterprise.Administration.Controls;


    public abstract class ExchangeBasePage : EnterpriseBasePage
    {
        #region internal properties

        internal bool CheckForExchangeVersionUpdate
        {
            get
            {
                return _checkForExchangeVersionUpdate;
            }
            set
            {
                _checkForExchangeVersionUpdate = value;
            }
        }

        internal bool CheckForWindowsUpdateEntries
        {
            get
            {
                return _checkForWindowsUpdateEntries;
            }
            set
            {
                _checkForWindowsUpdateEntries = value;
            }
        }

        #endregion

        #region private fields

        /// <summary>
        /// Both start true, so a derived page must set a property to false before pre-render checks
        /// run to suppress that pop-up.
        /// </summary>
        private bool _checkForExchangeVersionUpdate = true;
        private bool _checkForWindowsUpdateEntries = true;

        #endregion
    }
}
