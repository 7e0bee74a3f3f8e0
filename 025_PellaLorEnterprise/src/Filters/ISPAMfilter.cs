/*
 * Declares the mailbox-stage spam filter contract: a filter and a post-filter pass over an
 * IMailMessage, client message handling, and configuration looked up by user group. It is also
 * ITranslatable.
 */
using System.Collections.Specialized;

using PellaLor.Enterprise;
using PellaLor.Enterprise.MailServer;

namespace PellaLor.Enterprise.Filters
{
	/// <summary>
	/// Summary for ISPAMfilter.
	/// </summary>
	public interface ISPAMfilter : IFilter, ITranslatable
	{
        /// <summary>
        /// Every argument is by ref, the result included, so the filter may replace any of the
        /// caller's objects rather than only change them.
        /// </summary>
        void FilterMessage(ref IMailMessage pMessage, ref StringDictionary pFilterProperties, ref IFilterConfiguration filterConfig, ref IFilterResult filterResult);
        /// <summary>
        /// pSaveProperties is out, so it must be assigned before every normal return.
        /// </summary>
        void ProcessClientMessages(string pMessage, ref IMailMessage pMessageData, ref StringDictionary pFilterProperties, out bool pSaveProperties);
		void PostFilterMessage(ref IMailMessage pMessage, ref StringDictionary pFilterProperties, ref IFilterConfiguration filterConfig, ref IFilterResult filterResult);
		bool ShouldProcess(ref IMailMessage pMessage);
        IFilterConfiguration GetFilterConfiguration(int userGroupID);
	}
}
