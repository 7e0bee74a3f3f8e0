/*
 * Declares the members every filter module adds to IModule identity and ICaching: admin names,
 * visibility, ordering and result caching.
 */
namespace PellaLor.Enterprise.Filters
{
	/// <summary>
	/// Summary for IFilter.
	/// </summary>
	public interface IFilter : IModule, ICaching
	{
		string FilterAdmin { get; }
		string FilterUserAdmin { get; }
		bool FilterHide { get; set; }
        bool Is64BitCompatible { get; set; }
		int DefaultFilterOrder { get; }
		bool CacheResult { get; }
	}
}
