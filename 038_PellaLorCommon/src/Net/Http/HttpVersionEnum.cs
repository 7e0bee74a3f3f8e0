namespace PellaLor.Common.Net.Http
{
	/// <summary>
	/// The HTTP version of a request
	/// </summary>
	public enum HttpVersionEnum : byte
	{
		Version_10 = 0,
		Version_11 = 1
	}
}
