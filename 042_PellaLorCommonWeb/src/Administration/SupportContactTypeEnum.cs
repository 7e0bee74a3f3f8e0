namespace PellaLor.Common.Web.Administration
{
	/// <summary>
	/// Which team a contact email goes to. The values are stored as a byte.
	/// </summary>
	public enum SupportContactTypeEnum : byte
	{
		Unknown,

		Sales,

		Support,
	}
}
