/*
 * Declares the SMTP-stage filter contract, which works on an IMessageInfo and answers with a
 * FILTER_RESPONSE.
 */
using PellaLor.Enterprise;

namespace PellaLor.Enterprise.Filters
{
	/// <summary>
	/// Summary for ISMTPfilter.
	/// </summary>
	public interface ISMTPfilter : IFilter
	{
		/// <summary>
		/// filterConfig is by ref, so the filter may replace the configuration object the caller
		/// holds.
		/// </summary>
		FILTER_RESPONSE FilterMessage(IMessageInfo msgInfo, ref IFilterConfiguration filterConfig);
		FILTER_RESPONSE FilterMessage(IMessageInfo msgInfo, ref IFilterConfiguration filterConfig, out string response);
        bool ShouldFilterMessage(ref string[] emailAddrs);
        IFilterConfiguration GetFilterConfiguration(ref string[] emailAddrs);
    }
}
