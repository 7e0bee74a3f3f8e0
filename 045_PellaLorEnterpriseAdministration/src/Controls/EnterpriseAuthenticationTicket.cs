/*
 * Keeps a signed-in user's unique ID, security type, usergroup ID, language ID and username in the
 * client cookie value "a". Serialize packs these fields into a binary stream and Base64-encodes it
 * as the user data of a forms authentication ticket. It then writes the encrypted ticket to the
 * cookie. TryDeserialize decrypts the ticket and reads the same fields back, so the read and write
 * field order must stay identical.
 */
using System;
using System.Web;
using System.Web.Security;
using PellaLor.Common;
using PellaLor.Common.IO;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Security;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web.Controls.ClientCookieData;

namespace PellaLor.Enterprise.Administration.Controls
{
	public sealed class EnterpriseAuthenticationTicket : IClientCookieSerializableData
	{
		private Guid _uniqueID;
		private SecurityTypeEnum _userSecurityType;
		private Guid _usergroupID;
		private int _languageID;
		private string _username;

		public EnterpriseAuthenticationTicket()
		{ }

		public EnterpriseAuthenticationTicket(Guid uniqueID, SecurityTypeEnum userSecurityType, Guid usergroupID, int languageID, string username)
		{
			_uniqueID = uniqueID;
			_userSecurityType = userSecurityType;
			_usergroupID = usergroupID;
			_languageID = languageID;
			_username = username;
		}

		public Guid UniqueID
		{
			get { return _uniqueID; }
			set { _uniqueID = value; }
		}

		public SecurityTypeEnum SecurityType
		{
			get { return _userSecurityType; }
			set { _userSecurityType = value; }
		}

		public Guid UsergroupID
		{
			get { return _usergroupID; }
			set { _usergroupID = value; }
		}

		public int LanguageID
		{
			get { return _languageID; }
			set { _languageID = value; }
		}

		public string Username
		{
			get { return _username; }
			set { _username = value; }
		}

		/// <summary>
		/// Delete and Remove both clear only the "a" cookie value; Delete is static so callers
		/// without a ticket instance can use it.
		/// </summary>
		public static void Delete(ClientCookieDataManager dataManager)
		{ dataManager.RemoveValue("a"); }

		public void Remove(ClientCookieDataManager dataManager)
		{ Delete(dataManager); }

		public bool TryDeserialize(ClientCookieDataManager dataManager)
		{
			string data;
			if (dataManager.TryGetString("a", out data))
			{
				try
				{
					// The cookie holds the text Encrypt gave (hexadecimal on Windows, Base64 under
					// Mono), which Decrypt reads back in the same form.
					FormsAuthenticationTicket ticket = System.Web.Security.FormsAuthentication.Decrypt(data);
					// A missing ticket or empty user data leaves every field untouched and returns
					// false.
					if (ticket != null)
					{
						string userData = ticket.UserData;

						if (!string.IsNullOrEmpty(userData))
						{
							using (System.IO.MemoryStream s = new System.IO.MemoryStream(Convert.FromBase64String(userData)))
							{
								_uniqueID = StreamHelper.ReadGuid(s);
								// The value is written as an Int32 but narrowed through byte here,
								// so only its low eight bits reach the enum.
								_userSecurityType = (SecurityTypeEnum)(byte)StreamHelper.ReadInt32(s);
								_usergroupID = StreamHelper.ReadGuid(s);
								_languageID = StreamHelper.ReadInt32(s);
								_username = StreamHelper.ReadString(s);
								return true;
							}
						}
					}
				}
				catch
				{
					// Any failure (bad ticket, bad Base64, short stream) clears both IDs. The
					// fields read before the failure keep their new values.
					_uniqueID = Guid.Empty;
					_usergroupID = Guid.Empty;
				}
			}
			return false;
		}

		public void Serialize(ClientCookieDataManager dataManager)
		{ dataManager.WriteString("a", EncryptAuthenticationTicket(_uniqueID, _userSecurityType, _usergroupID, _languageID, _username), false); }

		public static string EncryptAuthenticationTicket(Guid uniqueID, SecurityTypeEnum userSecurityType, Guid usergroupID, int languageID, string username)
		{
			var ticket = CreateAuthenticationTicket(uniqueID, userSecurityType, usergroupID, languageID, username);
			System.Web.Security.FormsAuthentication.Encrypt(ticket);
			return System.Web.Security.FormsAuthentication.Encrypt(ticket);
		}

		/// <summary>
		/// User data layout: GUID, Int32 security type, GUID, Int32 language, string username, read
		/// back in this order by TryDeserialize.
		/// </summary>
		public static FormsAuthenticationTicket CreateAuthenticationTicket(Guid uniqueID, SecurityTypeEnum userSecurityType, Guid usergroupID, int languageID, string username)
		{
			using (System.IO.MemoryStream s = new System.IO.MemoryStream())
			{
				StreamHelper.WriteGuid(s, uniqueID);
				StreamHelper.WriteInt32(s, (int)userSecurityType);
				StreamHelper.WriteGuid(s, usergroupID);
				StreamHelper.WriteInt32(s, languageID);
				StreamHelper.WriteString(s, username, true);
				s.Position = 0;

				string userData = Convert.ToBase64String(s.ToArray());
				// Version 1 ticket, issued now and expiring ten minutes later, not persistent.
				return new FormsAuthenticationTicket(1, username, DateTime.Now, DateTime.Now.AddMinutes(10), false, userData);
			}
		}
	}
}
