/*
 * Declares a disposable mail message: addressing, headers, body and attachments, its owner and
 * user group configuration, filter state, and actions that delete, block, unblock or copy it.
 */
using System;
using System.Collections.Specialized;
using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Enterprise.MailServer
{
	/// <summary>
	/// Summary for IMailMessage.
	/// </summary>
	public interface IMailMessage : IDisposable
	{
		bool IsInternalEmail{get;} // This means its from the same domain!!"
		long Size{get;}
		string SenderEmail{get;}
		StringCollection SenderEmailCollection{get;}
		string[] Headers{get;}
		string MessageBody{get;}
		string[] ToEmail{get; }
		string[] BccEmail{get;}
		string[] CcEmail{get;}
		string MessageID{get;}
		string OrginalMessage{get;set;}
		string[] Attachments{get;}
		bool IsSpecifiedOriginalMessage{get;}
		string SMTPProcessed{get;}
		bool IsNDR{get;}
		void SetHeader(string headerName, string headerValue);
		/// <summary>
		/// The two-argument SetHeader leaves the writeEmlHeader choice to the implementation.
		/// </summary>
		void SetHeader(string headerName, string headerValue, bool writeEmlHeader);
		void SetHeaders(IHeader[] headers);
		void WriteHeaders();

		IUser Owner{get;}

        IUserGroupConfiguration UserGroupConfiguration { get; }

		string[] ClientMessages{get;}
		string Subject{get;set;}
		string BlockedByFilterGUID{get;set;}
		string BlockedByFilterName{get;set;}
		string BodyPlainText{get;set;}
		bool IsDeleted{get;}
		bool IsBlocked{get;}
		/// <summary>
		/// These actions report through a bool return, and IsDeleted and IsBlocked are the matching
		/// read-only state.
		/// </summary>
		bool DeleteMessage();
		bool BlockMessage();
		bool UnblockMessage();
		/// <summary>
		/// The copy target is either a user or a path string, and both overloads take markAsRead.
		/// </summary>
		bool CopyMessage(IUser destinationOwner, bool markAsRead);
		bool CopyMessage(string destinationPath, bool markAsRead);

		IMessageInfo MessageInfo{get;}
		string MailType{get;}
        /// <summary>
        /// RescanCount is the only settable int here, so rescans can keep a count on the message.
        /// </summary>
        int RescanCount { get; set; }
	}
}
