/*
 * Declares a disposable directory user: identity, mailbox location, feature enable flags, mailbox
 * and user types, user group, and toolbar credentials.
 */
using System;
using PellaLor.Enterprise.MailServer;

namespace PellaLor.Enterprise.UserDirectory
{
	/// <summary>
	/// Summary for IUser.
	/// </summary>
	public interface IUser : IDisposable
	{
		bool IncludeUser{get;}
		string ADSPath{get;}
		string UniqueID{get;}
		string Username{get;}
		string MailboxUsername{get;}
		string MailboxDomainName{get;}
		string Fullname{get;}
		string DisplayName{get;}
		bool FilterEnabled{get;set;}
        bool ToolbarEnabled { get;set;}
        bool AntivirusEnabled { get; set; }
		/// <summary>
		/// Sets all three flags in one call, and the overload with reloadUserCache lets the caller
		/// decide on a cache reload.
		/// </summary>
		void SetEnabledStatus(bool filterEnabled, bool antiviruEnabled, bool toolbarEnabled);
		void SetEnabledStatus(bool filterEnabled, bool antiviruEnabled, bool toolbarEnabled, bool reloadUserCache);
		MAILBOX_TYPE MailboxType{get;set;}
		string[] SMTPAdddresses{get;}
		USER_TYPE UserType{get;}
		bool HideFromAddressList{get;}
		bool AccountDisabled{get;}
		string MailboxPrefixPath{get;set;}
        int UserGroupID { get; set; }
		string InboxPath{get;set;}
		string MailboxServer{get;set;}
		/// <summary>
		/// TriState allows Unknown (-1) besides False and True, so it cannot be treated as a bool.
		/// </summary>
		TriState MailboxServerIsLocalServer{get;}
		/// <summary>
		/// accountID and lastDayUsed are out, so they are assigned on every normal return.
		/// </summary>
		bool GetToolbarUserCredentials(ToolbarTypeEnum toolbarType, out int accountID, out DateTime lastDayUsed);
        bool SetToolbarUserCredentials(ToolbarTypeEnum toolbarType, int accountID);
	}
}
