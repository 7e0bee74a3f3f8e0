using System;

namespace PellaLor.Common.Net.Mail.Mime.Mapi
{
	/// <summary>
	/// Attach method.
	/// </summary>
	public enum AttachMethodEnum
	{
	    /// <summary>
	    /// This is not an attachment.
	    /// This value is not valid in this implementation.
	    /// </summary>
	    No_Attachment = 0,
	
	    /// <summary>
	    /// The receiving client should take the data supplied
	    /// in the attachment data PropertyTag and save it
	    /// as an attachment on their client.
	    /// </summary>
	    Attach_By_Value,
	
	    /// <summary>
	    /// The receiving client should get a copy of the file referenced by the pathname, 
	    /// and save it as an attachment on the user's local machine.
	    /// 
	    /// Because of platforms, this option can be very problematic.
	    /// However, it can be the most useful, if properly implemented.
	    /// </summary>
	    Attach_By_Reference,
	
	    /// <summary>
	    /// Attach by reference with resolve. The recieving client should 
	    /// try to find the file that is referenced. The recieving client 
	    /// should use the binary data supplied as well as the object type 
	    /// and interface GUID to try and open the file, using CreateFile 
	    /// with the OBJID (object identifier) option.
	    /// 
	    /// The recieving client should ask for the object to be created 
	    /// using the MIME type of the attachment as provided, and write the 
	    /// entire file out using calls to CreateFile and WriteFile.
	    /// </summary>
	    Attach_By_Ref_Resolve,
	
	    /// <summary>
	    /// Attach by reference with no callback to the sender. 
	    /// This is similar to option #3.
	    /// </summary>
	    Attach_By_Ref_Only,
	
	    /// <summary>
	    /// Attach as an embedded message. The recieving client should 
	    /// take the data supplied in the attachment data PropertyTag, 
	    /// and interpret it as a CFB file that is an embedded 
	    /// message (.MSG) and saved as an attachment on their client.
	    /// </summary> 
	    Attach_Embedded_MSG,
	
	    /// <summary>
	    /// Attach as an OLE file. The recieving client should 
	    /// take the data supplied in the attachment data PropertyTag, 
	    /// and interpret it as an OLE Data Object (ODO) file, and save 
	    /// it as an attachment on their client.
	    /// </summary>
	    Attach_OLE
	}
	
	/// <summary>
	/// Bit flags stored in one int, so several can be combined with bitwise OR and tested with AND.
	/// The values skip 0x400, 0x800 and 0x4000, so those bits carry no named meaning here. A
	/// message that is unmodified and read has both MSGFLAG_UNMODIFIED and MSGFLAG_READ set, giving
	/// 0x00000003; tests for a single state must mask rather than compare for equality.
	/// </summary>
	[Flags]
	public enum MsgFlagEnum
	{
		/// <summary>
		/// Indicates the message has been read.
		/// </summary>
		MSGFLAG_READ               = 0x00000001,

		/// <summary>
		/// MSGFLAG_UNMODIFIED indicates whether the message 
		/// is unmodified since first delivery or creation. 
		/// 
		/// The MSGFLAG_READ message flag is the only one allowed to change 
		/// while still having the MSGFLAG_UNMODIFIED flag set.
		/// </summary>
		MSGFLAG_UNMODIFIED         = 0x00000002,

		/// <summary>
		/// Indicates the message is waiting to be sent.
		/// </summary>
		MSGFLAG_SUBMIT             = 0x00000004,

		/// <summary>
		/// The message has not yet been sent. 
		/// 
		/// The MSGFLAG_UNSENT message flag is cleared after the message has been sent.
		/// </summary>
		MSGFLAG_UNSENT             = 0x00000008,
	
		/// <summary>
		/// Indicates the message has attachments.
		/// </summary>
		MSGFLAG_HASATTACH          = 0x00000010,
	
		/// <summary>
		/// The message originated from this message store.
		/// </summary>
		MSGFLAG_FROMME             = 0x00000020,

		/// <summary>
		/// Indicates the message is an associated message.
		/// </summary>
		MSGFLAG_ASSOCIATED         = 0x00000040,
	
		/// <summary>
		/// Indicates the message is marked for resend.
		/// </summary>
		MSGFLAG_RESEND             = 0x00000080,
	
		/// <summary>
		/// Indicates a read report is outstanding and has not yet been sent for this message.
		/// </summary>
		MSGFLAG_RN_PENDING         = 0x00000100,
	
		/// <summary>
		/// Indicates a nonread report is outstanding and has not yet been sent for this message.
		/// </summary>
		MSGFLAG_NRN_PENDING        = 0x00000200,
	
		/// <summary>
		/// The message originated in an X.400 MTA.
		/// </summary>
		MSGFLAG_ORIGIN_X400        = 0x00001000,
	
		/// <summary>
		/// The message originated from the Inernet, 
		/// or the message was converted from a format that is typical on the Internet, 
		/// such as Multipurpose Internet Mail Extensions (MIME) format.
		/// </summary>
		MSGFLAG_ORIGIN_INTERNET    = 0x00002000,
	
		/// <summary>
		/// Specifies that the message was created by a foreign messaging system 
		/// and converted to Exchange (PR_SOURCE_KEY) format. 
		/// 
		/// It will not have PR_CHANGE_KEY or PR_PREDECESSOR_CHANGE_LIST, 
		/// but may have all other Exchange properties. 
		/// 
		/// The origin is not X.400 or Internet unless those message flags are also set.
		/// </summary>
		MSGFLAG_ORIGIN_MISC_EXT    = 0x00008000
	}
}
