/*
 * The using directive names the enumeration's own namespace. Each header maps to a byte value,
 * contiguous from 0 to 29, with UNKNOWN last; byte values above 29 can still be cast to this type
 * but match no named member.
 */
using PellaLor.Enterprise.Web.Mail;

namespace PellaLor.Enterprise.Web.Mail
{
	#region MailHeaderTypeEnum
	/// <summary>
	/// Enumerator for different mail headers.
	/// </summary>
	public enum MailHeaderTypeEnum:byte
	{
		FROM=0,
		SENDER=1,
		REPLY_TO=2,
		Date=3,
		TO=4,
		CC=5,
		BCC=6,
		MESSAGE_ID=7,
		IN_REPLY_TO=8,
		REFERENCES=9,
		SUBJECT=10,
		COMMENTS=11,
		KEYWORDS=12,
		RESENT_DATE=13,
		RESENT_FROM=14,
		RESENT_SENDER=15,
		RESENT_TO=16,
		RESENT_CC=17,
		RESENT_BCC=18,
		RESENT_MESSAGE_ID=19,
		RETURN_PATH=20,
		RECEIVED=21,
		MIME_VERSION=22,
		CONTENT_TYPE=23,
		CONTENT_TRANSFER_ENCODING=24,
		TREAD_INDEX=25,
		
		PRIORITY=26,
		CONTENT_CLASS=27,
		IMPORTANCE=28,

		UNKNOWN=29
	}
	#endregion MailHeaderTypeEnum
}
