namespace PellaLor.Common.Plugin.v1.Client.Filter
{
	/// <summary>
	/// The different kind of response the plug-in returns when
	/// analyzing an mail
	/// </summary>
	public enum MailFilterResponseEnum : byte
	{
		/// <summary>
		/// The plug-in has encountered some unknown error
		/// </summary>
		Unknown = 0x00,

		/// <summary>
		/// The plug-in has returned an unspecified value
		/// </summary>
		Unspecified = 0x01,

		/// <summary>
		/// The plug-in allows the mail to be delivered
		/// </summary>
		Ignore = 0x02,

		/// <summary>
		/// The plug-in doesn't allow the mail to be delivered
		/// from a security view
		/// </summary>
		Block = 0x03,

		/// <summary>
		/// The plug-in doesn't allow the mail to be delivered
		/// because of infected content in the mail
		/// </summary>
		Delete = 0x04,

		/// <summary>
		/// The plug-in has stopped analyzing the mail
		/// with the request to try again after a while
		/// </summary>
		Retry = 0x05,

		/// <summary>
		/// The plug-in analyzis of the email failed
		/// </summary>
		Failed = 0x06
	}
}
