// Stands in for the interfaces of the Windows Update Agent's COM API (WUApiLib, imported under the
// namespace Microsoft.COM.WUA) that the WUA helper's WUAManager (044) calls: the session and its
// searcher, the search result with its updates, and the service manager that registers the
// Microsoft Update service. Only the members the helper calls; the classes that answer them read the
// folder described in UpdateSessionClass.cs.
using System.Collections;

namespace Microsoft.COM.WUA
{
	/// <summary>A session of the agent: the locale of the texts and a searcher for updates.</summary>
	public interface UpdateSession
	{
		uint UserLocale { get; set; }

		IUpdateSearcher CreateUpdateSearcher();
	}

	/// <summary>Searches the updates by a criteria string such as "IsInstalled=0 And IsHidden=0".</summary>
	public interface IUpdateSearcher
	{
		bool Online { get; set; }

		bool IncludePotentiallySupersededUpdates { get; set; }

		ISearchResult Search(string criteria);
	}

	public interface ISearchResult
	{
		UpdateCollection Updates { get; }
	}

	/// <summary>The updates of a search; enumerates <see cref="IUpdate"/>.</summary>
	public interface UpdateCollection : IEnumerable
	{
		int Count { get; }
	}

	public interface IUpdate
	{
		string Title { get; }

		string Description { get; }

		string SupportUrl { get; }

		string MsrcSeverity { get; }
	}

	/// <summary>The update services registered with the agent; enumerates <see cref="IUpdateService"/>.</summary>
	public interface UpdateServiceCollection : IEnumerable
	{
		int Count { get; }
	}

	public interface IUpdateService
	{
		string ServiceID { get; }
	}

	public interface IUpdateServiceManager
	{
		UpdateServiceCollection Services { get; }
	}

	public interface IUpdateServiceManager2 : IUpdateServiceManager
	{
		string ClientApplicationID { get; set; }

		/// <summary>Registers the service of the ID with the agent (the flags say how; see the class).</summary>
		void AddService2(string serviceID, int flags, string authorizationCabPath);
	}
}
