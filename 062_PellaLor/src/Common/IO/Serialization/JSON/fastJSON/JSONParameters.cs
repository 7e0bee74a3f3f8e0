namespace PellaLor.Common.IO.Serialization.JSON.fastJSON
{
	/// <summary>
	/// Settings of <see cref="JSON.ToJSON"/>.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class JSONParameters
	{
		/// <summary>
		/// False leaves out the properties and fields whose value is null.
		/// </summary>
		public bool SerializeNullValues = true;
	}
}
