using PellaLor.Enterprise.Administration.Dialogs;

namespace PellaLor.Exchange.Administration.Dialogs
{
    /// <summary>
    /// Manages availability and rendering of Exchange UI dialogs on Admin Layer.
    /// </summary>
    public sealed class ExchangeDialogManager : EnterpriseDialogManager
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExchangeDialogManager"/> class.
        /// </summary>
        public ExchangeDialogManager()
        {

        }
    }
}
