namespace PellaLor.Common.IO.Serialization.QueryString
{
	/// <summary>
	/// A type that fills itself from the query string of a web request.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public interface IQueryStringReadableObject
	{
		/// <summary>
		/// Reads the values of the query string.
		/// </summary>
		/// <param name="reader">Query string reader.</param>
		void QueryStringDeserialize(QueryStringReader reader);
	}
}
