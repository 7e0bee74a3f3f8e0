/*
 * Holds one filter's main and post FILTER_RESPONSE verdicts, plus the headers it sets, each with
 * its own write flag.
 */
using PellaLor.Enterprise.MailServer;

namespace PellaLor.Enterprise.Filters
{
	/// <summary>
	/// Summary for IFilterResult.
	/// </summary>
	public interface IFilterResult
	{
		FILTER_RESPONSE Result{get;set;}
		FILTER_RESPONSE PostResult{get;set;}
		void SetHeader(string key, string value, bool writeEml);
		IHeader[] GetHeaders();
	}
}
