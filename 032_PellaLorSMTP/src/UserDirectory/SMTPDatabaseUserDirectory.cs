/*
 * A user directory backed by the SMTP database that answers lookups only from inherited caches:
 * _users keyed by unique ID, _userEmails mapping an address to an ID, and _userList. Loading
 * copies every user the data manager knows into those caches and marks the cached values as
 * usable. Login decrypts and trims the supplied credentials, finds a user by name within an
 * optional user group, and checks the password. RegenerateAndSendPassword fills an HTML mail
 * template with a password-reset link and hands it to the plugin host for asynchronous sending.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using PellaLor.Common;
using static PellaLor.Common.Configuration;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Threading;
using PellaLor.Common.UserDirectory;
using PellaLor.SMTP.Data;
using PellaLor.SMTP.Data.Schemas;
using PellaLor.SMTP.Security;
using PellaLor.SMTP.UserDirectory.Resources.Text;

using MailboxData = PellaLor.Common.Net.Mail.MailStrategy.MailboxData;

#endregion

namespace PellaLor.SMTP.UserDirectory
{
	/// <summary>
	/// This module plugin provides functionality for database user directory storage.
	/// </summary>
	public sealed class SMTPDatabaseUserDirectory : UserDirectory, ISMTPDatabaseUserDirectory
	{
		#region Constructors

		/// <summary>
		/// Standard constructor
		/// </summary>
		public SMTPDatabaseUserDirectory()
		{
			// Fills the caches at construction; Login calls RetrieveAllUsers again for as long as
			// UseCachedValues is still false.
			RetrieveAllUsers();
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		#endregion

		#region Properties

		public override UserDirectoryTypeEnum UserDirectoryType
		{
			get { return UserDirectoryTypeEnum.DatabaseDirectory; }
		}

		public override Type UserDirectoryAdministrationDialog
		{
			get { return null; }
		}

		protected override bool UseCachedValues
		{
			// Starts false and is set true only by RetrieveAllUsersCallback after a load.
			get { return _useCachedValues; }

			set { _useCachedValues = value; }
		}

		#endregion

		#region Methods

		protected override void RetrieveAllUsersCallback()
		{
			// During shutdown the load is skipped, so UseCachedValues stays false.
			if (!Configuration.ShutdownFlag)
			{
				var distinctIds = SMTPDataManager.Current.GetAllUserUniqueIDs();
				foreach (var id in distinctIds)
				{
					// IDs already cached are skipped, so a repeated load only adds new users and
					// never refreshes or removes existing ones.
					if (!_users.ContainsKey(id))
					{
						ISMTPUser ldu = new DatabaseDirectoryUser();
						// A user whose record cannot be read is left out of the cache without any
						// error.
						if (SMTPDataManager.Current.GetUserByUniqueId(id, ref ldu))
						{
							AddUserToCache(ldu);
						}
					}
				}
				// Set even when no IDs came back, so an empty database does not trigger a reload
				// on every login.
				UseCachedValues = true;
			}
		}

		protected override ISMTPUser GetUserFromUniqueIDCallback(Guid uniqueID, bool searchIfNotknown, bool addToCache)
		{
			// Answers from the cache only: an unknown ID gives null.
			ISMTPUser value = null;
			if (_users.ContainsKey(uniqueID))
			{
				value = _users[uniqueID];
			}
			return value;
		}

		protected override ISMTPUser GetUserFromEmailAddressCallback(string emailAddr)
		{
			ISMTPUser value = null;
			// The lookup takes two steps: the address maps to a unique ID, and that ID indexes
			// _users.
			if (_userEmails.ContainsKey(emailAddr))
			{
				value = _users[_userEmails[emailAddr]];
			}
			return value;
		}

		public override LogonUserInformationEx Login(LogonUserInformationEx loginInfo)
		{
			if (!UseCachedValues)
			{
				RetrieveAllUsers();
			}

			LogonUserInformationEx returnValue = null;
			// Null logon info, a missing table or an empty table all yield null, the same result
			// as a failed login.
			if ((loginInfo != null) && (loginInfo.LogonInfo != null) && (loginInfo.LogonInfo.Rows.Count > 0))
			{
				// Creator elsewhere of logoninformation object has made sure there is just one login row

				LogonUserInformation.LogonInfoRow row = loginInfo.LogonInfo.Rows[0] as LogonUserInformation.LogonInfoRow;
				string username = row.username;
				string password = row.password;

				// decrypt username and password
				if (row.encrypted)
				{
					// Each field is decrypted only when it is non-empty, so an empty value stays
					// empty.
					if (!String.IsNullOrEmpty(username))
					{
						username = Common.Security.Cryptography.PublicKeyDecryptString(username);
					}
					if (!String.IsNullOrEmpty(password))
					{
						password = Common.Security.Cryptography.PublicKeyDecryptString(password);
					}
				}

				// trim the username and password
				username = username.Trim();
				password = password.Trim();

				// A usergroupID of Guid.Empty searches every group.
				DatabaseDirectoryUser user = GetUserFromUsername(username, row.usergroupID);

				// An unknown user and a wrong password both yield null, so the caller cannot tell
				// them apart.
				if ((user != null) && (user.ValidatePassword(password)))
				{
					returnValue = new LogonUserInformationEx();
					// SecurityType goes through Convert.ToByte, so its value must lie within 0 to
					// 255 or the conversion throws.
					returnValue.UserInfo.AddUserInfoRow(user.UniqueID, null, user.Username, (int)Convert.ToByte(user.SecurityType), user.UsergroupID, user.LanguageID);
				}
			}
			return returnValue;
		}

		private DatabaseDirectoryUser GetUserFromUsername(string username, Guid usergroupID)
		{
			// Holds SyncObject while walking _userList so the list is not enumerated during a
			// change.
			using (new ReaderWriterLockManager(SyncObject))
			{
				foreach (ISMTPUser user in _userList)
				{
					// if the user group was defined
					if ((usergroupID == Guid.Empty) || (usergroupID == user.UsergroupID))
					{
						// The first case-insensitive match in list order wins; with no group
						// filter, a name that exists in two groups returns whichever comes first.
						if (PellaLor.Common.Functions.StringCompareIgnoreCase(username, user.Username))
						{
							// A match that is not a DatabaseDirectoryUser returns null and ends
							// the search.
							return user as DatabaseDirectoryUser;
						}
					}
				}
			}
			return null;
		}

		public void RegenerateAndSendPassword(Guid uniqueUserID)
		{
			// The writer lock is held across the lookup and the whole mail build, blocking other
			// users of SyncObject until the send is handed off.
			using (new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Writer))
			{
				IDatabaseDirectoryUser user = GetUserFromUniqueID(uniqueUserID) as IDatabaseDirectoryUser;
				// An unknown ID, or a user that is not a database directory user, is silently
				// ignored.
				if (user != null)
				{
					string mailTemplatePath = Path.Combine(Configuration.ResourcesPath, @"Emails\CleanTemplate.eml");
					string emlTemplate;
					// Without the template nothing is sent, and the failure is logged only when
					// logging is enabled.
					if (!FileHelper.FileLoad(mailTemplatePath, out emlTemplate, false, Encoding.UTF8))
					{
						// the e-mail cannot be sent
						if (ExceptionLog.Enabled)
						{
							ExceptionLog.Publish("Could not load Clean E-mail Template ; path = " + Path.Combine(Configuration.ResourcesPath, @"Emails\CleanTemplate.eml"));
						}
					}
					else
					{
						PellaLor.Common.Plugin.v1.IPluginMail mail = null;
						try
						{
							var UsergroupDirectoryProvider = ObjectContainer.ResolveSingleton<Common.UserDirectory.IUsergroupDirectoryProvider>();
							var usergroup = UsergroupDirectoryProvider.Current.Usergroups.GetUsergroup(user.UsergroupID);

							StringBuilder emailBody = new StringBuilder(512);
							// The body lines use the user's language: the group name, then the
							// username.
							emailBody.AppendFormat("{0}: {1}<br/>", Common.Resources.Text.CommonPhrases.GetText(user.LanguageID, 62), usergroup.Name);
							emailBody.AppendFormat("{0}: {1}<br/><br/>", Common.Resources.Text.CommonPhrases.GetText(user.LanguageID, 178), user.Username);
							// The localized text is a format string whose {0} and {1} receive the
							// opening and closing anchor tags around the reset URL.
							emailBody.AppendFormat(UserDirectoryTextResource.GetText(user.LanguageID, UserDirectoryTextResource.TextIDClickHereToResetYourPasswordAndEnterTheDetailsAbove), "<a href=\"" + SMTPResetPasswordAssistant.GetResetPasswordUrl(user) + "\">", "</a>");

							mail = ObjectContainer.ResolveSingleton<MailFactory>().CreateMail(emlTemplate);
							// The template must contain the {TITLE} and {CONTENT} placeholders;
							// any placeholder that is missing simply stays unfilled.
							mail.HtmlBody = mail.HtmlBody.Replace("{TITLE}", "PellaLor Mail Gateway").Replace("{CONTENT}", emailBody.ToString());
							mail.TextBody = "The content of this e-mail is only available in HTML format";
							mail.Subject = UserDirectoryTextResource.GetText(user.LanguageID, UserDirectoryTextResource.TextIDLoginInformation);
							mail.From = new MailboxData(MailStrategy.ConvertToEmailAddress(usergroup.SystemFromAddress));
							List<MailboxData> tos = new List<MailboxData>(1);
							tos.Add(new MailboxData(MailStrategy.ConvertToEmailAddress(user.PrimarySMTPAddress)));
							mail.To = tos;
							// Asks receiving systems to suppress delivery reports, out-of-office
							// notices and other automatic replies.
							mail.AllHeaders.Add(new MailHeaderItem("X-Auto-Response-Suppress", "DR, OOF, NDR, RN, NRN, AutoReply"));
							mail.AllHeaders.Add(new MailHeaderItem("Return-Path", MailStrategy.ConvertToSMTPAddress(usergroup.SystemFromAddress)));
							// The envelope sender and recipient are passed separately from the
							// From and To headers set above.
							PluginHost.Current.SendMail(PluginHostCallbackProcessingTypeEnum.Asynchronous, usergroup.SystemFromAddress, new string[] { user.PrimarySMTPAddress }, mail, null);
						}
						catch (Exception e)
						{
							// Any failure while building or sending is logged, never rethrown.
							if (ExceptionLog.Enabled)
							{
								ExceptionLog.Publish(e);
							}
						}
						finally
						{
							// The mail is disposed whether or not sending succeeded.
							if (mail != null)
							{
								mail.Dispose();
								mail = null;
							}
						}
					}
				}
			}
		}

		public override string GetModuleDescription(int languageID)
		{
			return UserDirectoryTextResource.GetText(languageID, UserDirectoryTextResource.TextIDDatabaseDirectoryModuleDescription);
		}

		public override string GetModuleFullName(int languageID)
		{
			return UserDirectoryTextResource.GetText(languageID, UserDirectoryTextResource.TextIDDatabaseDirectoryModuleFullName);
		}

		/// <summary>
		/// Hashes the given password.
		/// </summary>
		/// <param name="password">The password to hash.</param>
		/// <returns>Returns the SHA-256 hash of the password.</returns>
		public static string EncryptPassword(string password)
		{
			return Common.Security.Hashing.SHA256Hash(password);
		}

		#endregion

		#region Properties

		public override Guid ModuleGUID
		{
			get { return MODULE_GUID; }
		}

		#endregion

		[Serializable]
		internal abstract class DatabaseDirectorySettings : UserDirectorySettings
		{
			#region Constructors

			public DatabaseDirectorySettings()
			{
			}

			/// <summary>
			/// Passes the serialization info straight to the base class; this class adds no
			/// serialized fields of its own.
			/// </summary>
			public DatabaseDirectorySettings(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
				: base(info, context)
			{
			}

			#endregion

			#region Methods

			public override void DeserializeObjectDataCallback(Common.IO.Serialization.SerializationReaderProxy reader, uint version)
			{
				base.DeserializeObjectDataCallback(reader, version);
			}

			public override void SerializeObjectDataCallback(Common.IO.Serialization.SerializationWriter writer)
			{
				base.SerializeObjectDataCallback(writer);
			}

			internal override void LoadFromDatastore()
			{
			}

			internal override void SaveToDatastore()
			{
			}

			#endregion
		}

		/// <summary>
		/// While false, Login reloads all users before looking one up.
		/// </summary>
		private bool _useCachedValues = false;

		/// <summary>
		/// A fixed identity for this module, returned by ModuleGUID.
		/// </summary>
		private static readonly Guid MODULE_GUID = new Guid("{1FBE1FD4-8DCA-46c7-8304-1649A3563E14}");
	}
}
