namespace PellaLor.Common.Web.Http.Compress
{
	/// <summary>
	/// Enumerates the supported compression algorithms
	/// </summary>
	public enum Algorithms
	{
		/// <summary>
		/// Default is -1 and listed after GZip; GZip still takes 1, following Deflate.
		/// </summary>
		Deflate = 0,
		GZip
		,Default = -1
	}

	/// <summary>
	/// Enumerates the possible compression levels.
	/// </summary>
	public enum CompressionLevels
	{
		/// <summary>
		/// Levels 0 to 9 follow the zlib scale, where -1 also stands for the library default.
		/// </summary>
		Default = -1,
		Highest = 9,
		Higher = 8,
		High = 7,
		More = 6,
		Normal = 5,
		Less = 4,
		Low = 3,
		Lower = 2,
		Lowest = 1,
		None = 0
	}
}
