using PellaLor.Enterprise.Tools.IO.Zip.Core;

namespace PellaLor.Enterprise.Tools.IO.Zip.Compression
{
	#region Enumerations

	/// <summary>
	/// Deflate compression strategies 
	/// </summary>
	public enum DeflateStrategy
	{
		/// <summary>
		/// The default strategy
		/// </summary>
		Default,

		/// <summary>
		/// This strategy will only allow longer string repetition sequences
		/// </summary>
		Filtered,

		/// <summary>
		/// This strategy will not look for string repetitions at all
		/// </summary>
		HuffmanOnly,
	}
	#endregion

}
