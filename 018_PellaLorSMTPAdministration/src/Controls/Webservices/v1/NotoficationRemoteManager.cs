/*
 * A web service whose single web method adds an email address to the cached notification list for
 * a user group. It checks, in order, the caller's security attributes, the trimmed email address
 * and whether the group exists in the cached usergroup list. Each failed check throws an Exception
 * carrying localized text. On success it appends a row with a new GUID and the notification event
 * type, then writes the list back to the cache.
 */
#region Using directives

using System;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;

using PellaLor.Common.Net.Mail;
using PellaLor.Common.Web.Controls.WebServices;

using PellaLor.SMTP.Administration;
using PellaLor.SMTP.Administration.Resources.Text;
using PellaLor.SMTP.Data.Schemas;

#endregion

namespace PellaLor.SMTP.Administration.Controls.Webservices.v1
{
	/// <summary>
	/// Summary description for NotoficationRemoteManager.
	/// </summary>
	[
	WebService(Namespace = "PellaLor.SMTP.Administration"),
	WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)
	]
	public sealed class NotoficationRemoteManager : WebService, IWebService
	{
		#region Constants

		/// <summary>
		/// Also passed to NotificationAttributes' base constructor, so the security attributes are
		/// created with this service name.
		/// </summary>
		private const String	WEB_SERVICE_NAME			= "NotificationManager";
		private const String	WEB_SERVICE_DESCRIPTION		= "A web service for managing notification emails";

		#endregion // Constants


		#region Public web methods

		/// <summary>
		/// Adds the specified EmailAddress to the notification list.
		/// </summary>
		[WebMethod, WebServiceMethodAttribute(WebServiceMethodAttributesEnum.OtherUpdate)]
		public void AddEmailAddressToNotificationList(NotificationAttributes attributes, String emailAddress, Guid usergroupID)
		{
			// Security is checked before any argument is inspected.
			if (attributes.ValidateSecurity() == false)
			{
				throw new Exception(WebserviceCommonPhrases.GetText(0));
			}

			// The trimmed copy is what gets validated and stored, while the error message shows
			// the value as received.
			String tmp									= emailAddress.Trim();
			if (ValidateEmailAddress(tmp) == false)
			{
				throw new Exception(WebserviceCommonPhrases.GetTextWithParamater(1, emailAddress));
			}

			if (ValidateUsergroupID(usergroupID) == false)
			{
				throw new Exception(WebserviceCommonPhrases.GetText(2));
			}
			
			// Read-modify-write on the cached list. There is no duplicate check, so adding the
			// same address twice yields two rows.
			NotificationListEx notificationList			= PellaLor.SMTP.Administration.CacheManager.GetNotificationList(true);
			// The event type is cast to UInt16 to match the row's column argument.
			notificationList.Notification.AddNotificationRow(Guid.NewGuid(), tmp, (UInt16) WebServiceEventsEnum.NotificationEvent, usergroupID);
			PellaLor.SMTP.Administration.CacheManager.SetNotificationList(notificationList);
		}

		#endregion // Public web methods


		#region Private/internal methods

		private static Boolean ValidateEmailAddress(String emailAddress)
		{
			return MailStrategy.ValidateEmail(emailAddress);
		}

		private static Boolean ValidateUsergroupID(Guid usergroupID)
		{
			// Stays false unless a group with an equal ID is found, so an empty list rejects every
			// ID; the loop stops at the first match.
			Boolean usergroupIDValid                    = false;
			PellaLor.Common.UserDirectory.IUsergroupList usergroupList		
														= PellaLor.SMTP.Administration.CacheManager.GetUsergroups(true);
			foreach(PellaLor.Common.UserDirectory.IUsergroup usergroup in usergroupList)
			{
				if (usergroup.UsergroupID == usergroupID)
				{
					usergroupIDValid					= true;
					break;
				}
			}
			return usergroupIDValid;
		}
		#endregion // Private/internal methods


		#region IWebService Members

		/// <summary>
		/// Gets the name of the webserivce module.
		/// </summary>
		public String	Name
		{
			get	{ return WEB_SERVICE_NAME; }
		}


		/// <summary>
		/// Gets a short description of the module.
		/// </summary>
		public String	Description
		{
			get	{ return WEB_SERVICE_DESCRIPTION; }
		}

		#endregion // IWebService Members


		#region Implementations of class NotificationAttributes

		/// <summary>
		/// Summary description for NotificationAttributes.
		/// </summary>
		public sealed class NotificationAttributes : SMTPWebServiceSecurityAttributes
		{
			/// <summary>
			/// Initializes a new instance of the class.
			/// </summary>
			public NotificationAttributes()
				:
				base(WEB_SERVICE_NAME)
			{
			}
		}

		#endregion // Implementations of class NotificationAttributes
	}
}
