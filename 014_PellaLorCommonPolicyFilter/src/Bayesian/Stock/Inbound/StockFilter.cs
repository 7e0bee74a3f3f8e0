/*
 * Inbound stock filter that builds a new provider with MailDirectionEnum.Inbound and this module
 * GUID for each instance and passes it to StockFilterBase.
 */
using System;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Policy.Filter.Bayesian.Stock.Inbound
{
    //=========================================================================
    public sealed class StockFilter : StockFilterBase
    {
        /// <summary>
        /// Kept as a string and parsed into a Guid on every use, in the constructor and in
        /// ModuleGUID.
        /// </summary>
        internal const string MODULE_GUID = "{9D58522F-8F7D-4D04-92D6-5AAA56351A86}";

		public StockFilter()
			: base( new StockFilterInformationProvider( MailDirectionEnum.Inbound, new Guid(MODULE_GUID) ) )
		{
		}

        
        public override Guid ModuleGUID
        {
            get { return new Guid(MODULE_GUID); }
        }
    }
}
