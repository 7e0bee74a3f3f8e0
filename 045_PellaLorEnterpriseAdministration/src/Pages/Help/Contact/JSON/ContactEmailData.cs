/*
 * Holds a contact request read from JSON, with a field for each of FromEmail, ContactType,
 * Subject, Body and SendCopy, and decides through IsValid whether it may be sent.
 */
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Resources;
using PellaLor.Common.Web.Administration;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Common.Net.Mail;

namespace PellaLor.Enterprise.Administration.Pages.Help.Contact.JSON
{
	public sealed class ContactEmailData : IJSONReadableObject, IJSONReadableObjectWithSurrogate
	{
		public ContactEmailData()
		{}

		public void JsonDeserialize(JsonReader reader)
		{
			// The contact type defaults to zero, which IsValid rejects, so a request without it is
			// refused.
			reader.Deserialize
				(
					reader.CreateAttributeDeserializer("FromEmail", v => _fromEmail = v, null, true),
                    reader.CreateAttributeDeserializer("ContactType", v => _contactType = (SupportContactTypeEnum)v, (byte)0, true),
					reader.CreateAttributeDeserializer("Subject", v => _subject = v, null, true),
					reader.CreateAttributeDeserializer("Body", v => _body = v, null, true),
					reader.CreateAttributeDeserializer("SendCopy", v => _sendCopy = v, false, true)
				);
		}

		private string _fromEmail, _subject, _body;
		private bool _sendCopy;
	    private SupportContactTypeEnum _contactType;

		internal bool IsValid
		{
			get
			{
				// Valid only with a non-empty sender address that MailStrategy accepts, a non-zero
				// contact type and a non-empty subject and body; SendCopy is not checked. Example:
				// subject "Hi" with an empty body is invalid.
				return string.IsNullOrEmpty(_fromEmail) == false && MailStrategy.ValidateEmail(_fromEmail) &&
					   _contactType != 0 && string.IsNullOrEmpty(_subject) == false && string.IsNullOrEmpty(_body) == false;
			}
		}

		internal string FromEmail
		{
			get
			{
				return _fromEmail;
			}
		}

		internal string Subject
		{
			get
			{
				return _subject;
			}
		}

		internal string Body
		{
			get
			{
				return _body;
			}
		}

		internal bool SendCopy
		{
			get
			{
				return _sendCopy;
			}
		}

		internal SupportContactTypeEnum ContactType
		{
			get
			{
				return _contactType;
			}
		}
	}
}
