namespace PellaLor.Common.Datatypes
{
	/// <summary>
	/// The sizes of the product's socket and string buffers
	/// </summary>
	public static class BufferPool
	{
		/// <summary>
		/// The bytes a buffer keeps for its own bookkeeping; a buffer meant to fill a power of two asks for that much less
		/// </summary>
		public const int BUFFER_ALIGNMENT = 16;
	}
}
