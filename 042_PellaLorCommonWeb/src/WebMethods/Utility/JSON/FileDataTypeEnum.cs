namespace PellaLor.Common.Web.WebMethods.Utility.JSON
{
	/// <summary>
	/// Tells the receiver how to read the transferred file data. The values start at 1, so 0 is not
	/// a defined type.
	/// </summary>
	public enum FileDataTypeEnum
	{
		/// <summary>
		/// Binary data, for example zip- or exucutable-files.
		/// </summary>
		Binary = 1,

		/// <summary>
		/// Textfiles, re.g. configuration or simple textfiles.
		/// The data is transfered as UTF8-Encodedstream.
		/// </summary>
		Text = 2,

		/// <summary>
		/// Exchanges Ip-addresses (v4 or v6) as list.
		/// </summary>
		IPAddressList = 3,

		/// <summary>
		/// No fixed data type. PellaLor solution doen't know the data type, the client application must know how to handle.
		/// </summary>
		Custom = 4,

		/// <summary>
		/// The name the Mail Gateway's site gives <see cref="Binary"/>: an uploaded certificate or signed certificate
		/// file, read as it is.
		/// </summary>
		File = Binary,
	}
}
