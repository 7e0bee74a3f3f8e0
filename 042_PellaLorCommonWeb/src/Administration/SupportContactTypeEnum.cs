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

		/// <summary>
		/// The name the Mail Gateway's administration gives <see cref="Support"/>.
		/// </summary>
		Technical = Support,
	}
}
