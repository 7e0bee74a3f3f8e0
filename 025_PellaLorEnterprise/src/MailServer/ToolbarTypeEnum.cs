namespace PellaLor.Enterprise.MailServer
{
	/// <summary>
	/// Summary for ToolbarTypeEnum.
	/// </summary>
	public enum ToolbarTypeEnum : byte
	{
		/// <summary>
		/// The numbers are stored together with toolbar credentials, so existing values must keep
		/// their numbers.
		/// </summary>
		SEMToolbar_Old = 0,
		SEMToolbar_New = 1,
		OWAToolbar     = 2,
		SEMEngine      = 3
	}
}
