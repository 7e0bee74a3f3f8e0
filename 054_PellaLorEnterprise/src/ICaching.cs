namespace PellaLor.Enterprise
{	
	/// <summary>
	/// The common base for all objects that cache data.
	/// </summary>
	public interface ICaching
	{						
		/// <summary>
		/// Clear the cache of this objet.
		/// </summary>
		void ClearCache();
	}
}
