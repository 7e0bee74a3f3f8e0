using PellaLor.Common;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Exchange.Administration.Pages.Administration.ProductKeys;

namespace PellaLor.Exchange.Administration.Controls
{
    /// <summary>
    /// Manages availability and rendering of Exchange UI controls on Admin Layer.
    /// </summary>
    public sealed class ExchangeControlManager : EnterpriseControlManager
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExchangeControlManager"/> class.
        /// </summary>
        public ExchangeControlManager()
        {

        }
    }
}
