namespace PellaLor.Common.Plugin.v1.Client.Filter
{
	/// <summary>
	/// All the different kind of mail content replace
	/// </summary>
	public enum MailContentReplaceTypeEnum : int
	{
		/// <summary>
		/// No replacement is done
		/// </summary>
		None = 0x00,

		/// <summary>
		/// The mail content is replaced with safe content
		/// </summary>
		ReplaceWithSafeContent = 0x01,

		/// <summary>
		/// The mail content is replaced with safe content, 
		/// and the original mail is attached as a file
		/// </summary>
		ReplaceWithSafeContentAttachOriginal = 0x02,		
	}
}
