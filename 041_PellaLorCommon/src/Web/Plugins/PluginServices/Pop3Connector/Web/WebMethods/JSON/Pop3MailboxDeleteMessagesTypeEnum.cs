using PellaLor.Common.Resources;

namespace PellaLor.Common.Web.Plugins.PluginServices.Pop3Connector.Web.WebMethods.JSON
{
	/// <summary>
	/// Types of action to take with filtered mail messages
	/// </summary>
	enum Pop3MailboxDeleteMessagesTypeEnum
	{
		/// <summary>
		/// Never delete the message from Pop3 server
		/// </summary>
		NeverDelete = -1,
        /// <summary>
		/// Delete the message from Pop3 server immediately
		/// </summary>
        DeleteImmediately = 0,
		/// <summary>
		/// Delete the message after 1 day
		/// </summary>
        DeleteAfter1Day = 1,
		/// <summary>
		/// Delete the message after 2 days
		/// </summary>
		DeleteAfter2Days = 2,
		/// <summary>
		/// Delete the message after 5 days
		/// </summary>
		DeleteAfter5Days = 5,
		/// <summary>
		/// Delete the message after 7 days
		/// </summary>
		DeleteAfter7Days = 7,
		/// <summary>
		/// Delete the message after 14 day
		/// </summary>
		DeleteAfter14Days = 14,
		/// <summary>
		/// Delete the message after 30 days
		/// </summary>
		DeleteAfter30Days = 30
	}
}
