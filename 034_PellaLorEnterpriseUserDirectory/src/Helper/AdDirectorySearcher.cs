using System;
using System.DirectoryServices;
using System.Text;
using System.Xml;
using System.IO;
using System.Runtime.InteropServices;
using PellaLor.Enterprise.Tools;

namespace PellaLor.Enterprise.UserDirectory.Helper
{
	/// <summary>
	/// A static-only class. Every query opens its own AdHelper and disposes it before returning.
	/// </summary>
	public sealed class AdDirectorySearcher
	{
		/// <summary>
		/// The values follow the Windows SID_NAME_USE order, starting at 1, so they must not be
		/// renumbered.
		/// </summary>
		enum SID_Types
			{
			SidTypeUser = 1,
			SidTypeGroup,
			SidTypeDomain,
			SidTypeAlias,
			SidTypeWellKnownGroup,
			SidTypeDeletedAccount,
			SidTypeInvalid,
			SidTypeUnknown,
			SidTypeComputer
			}

		// add DLL import for API LookupAccountSid

		[DllImport( "advapi32.dll" ) ] 
			static extern bool LookupAccountSid(
				string lpSystemName, //__in => non-persistent
				byte[] lpSid, //__in => non-persistent
				StringBuilder lpName, //__out => holds returned group name
				ref int cchName, //IN OUT => Contains buffer for name length cch
				StringBuilder lpReferencedDomainName, //__out => holds returned domain name
				ref int cchReferencedDomainName, //__out => Contains buffer for domain length cch
				ref SID_Types peUse); //__in => non-persistent

		private AdDirectorySearcher(){
		}

		/// <summary>
		/// Gets a single group from Active Directory using its sAMAccountName attribute.
		/// </summary>
		/// <param name="groupName">The sAMAccountName to be used for the LDAP search.</param>
		/// <param name="ldapPath">The LDAP path to be used for the extensive search</param>
		/// <returns>Returns a single AdGroup of the group found by the passed in account name.</returns>
		public static AdGroup GetGroupInfo(string groupName, string ldapPath)
		{
			// The name is escaped so that characters such as '*' or ')' cannot change the filter.
			string filter = "(&(objectCategory=group)(sAMAccountName=" + EscapeFilterValue(groupName) + "))";
			AdGroup group = null;

			using (AdHelper helper = new AdHelper(ldapPath))
			{
				helper.PopulateSearchResults(filter);
				if (helper.Count > 0)
				{
					group = new AdGroup(helper[0]);
				}
				return group;
			}
		}

		public static string GetGroupXmlString(string groupName, string ldapPath)
		{
			string filter = "(&(objectCategory=group)(sAMAccountName=" + EscapeFilterValue(groupName) + "))";

			using (AdHelper helper = new AdHelper(ldapPath))
			{
				using (MemoryStream stream = new MemoryStream())
				{
					// The XML is written to memory and read back, so the caller gets a complete
					// document even when nothing matched. In that case the result is an empty
					// Group element.
					XmlTextWriter writer = new XmlTextWriter(stream, Encoding.UTF8);
					writer.WriteStartDocument();
					helper.PopulateSearchResults (filter);
					if (helper.Count > 0)
					{
						CreateGroupXml (helper[0], writer);
					}
					else
					{
						writer.WriteElementString ("Group", "");
					}
					writer.WriteEndDocument ();
					writer.Flush ();
					// The writer is flushed before the position is reset. Otherwise bytes still
					// buffered in the writer would be missing from the string.
					StreamReader reader = new StreamReader (stream);
					stream.Position = 0;
					string xml = reader.ReadToEnd ();
					writer.Close ();
					return xml;
				}
			}
		}

		/// <summary>
		/// returns an xml reader over the xml representation of a group.
		/// </summary>
		/// <param name="groupName"></param>
		/// <param name="ldapPath"></param>
		/// <returns>returns the group xml for the groupName passed in</returns>
		public static XmlReader GetGroupXml(string groupName, string ldapPath)
		{
			TextReader stringReader = new StringReader (GetGroupXmlString (groupName, ldapPath));
			XmlTextReader xmlReader = new XmlTextReader (stringReader);
			return xmlReader;
		}

		/// <summary>
		/// returns AdUser rep of userId
		/// </summary>
		/// <param name="userId"></param>
		/// <returns>returns AdUser for userId pass in</returns>
		public static AdUser GetUserInfo(string userId, string ldapPath)
		{
			string filter = "(&(objectCategory=user)(objectClass=person)(sAMAccountName=" + EscapeFilterValue(userId) + "))";
			AdUser user = null;

			using (AdHelper helper = new AdHelper(ldapPath))
			{
				helper.PopulateSearchResults (filter);
				if (helper.Count > 0)
				{
					user = new AdUser (helper[0]);
					// Runs one more directory search for every group SID in the token, so users
					// with many groups are slow to load.
					GetUserGroups (helper, user);
				}
				return user;
			}
		}

		public static string GetUserXmlString(string userId, string ldapPath)
		{
			string filter = "(&(objectCategory=user)(objectClass=person)(sAMAccountName=" + EscapeFilterValue(userId) + "))";

			using (AdHelper helper = new AdHelper(ldapPath))
			{
				using (MemoryStream stream = new MemoryStream())
				{
					XmlTextWriter writer = new XmlTextWriter(stream, Encoding.UTF8);
					writer.WriteStartDocument();
					helper.PopulateSearchResults (filter);
					if (helper.Count > 0)
					{
						CreateUserXml (helper, writer);
					}
					else
					{
						writer.WriteElementString ("User", "");
					}
					writer.WriteEndDocument ();
					writer.Flush ();
					StreamReader reader = new StreamReader (stream);
					stream.Position = 0;
					string xml = reader.ReadToEnd ();
					writer.Close ();
					return xml;
				}
			}
		}

		/// <summary>
		/// returns xml representation of a user.
		/// </summary>
		/// <param name="userId"></param>
		/// <returns></returns>
		public static XmlReader GetUserXml(string userId, string ldapPath)
		{
			TextReader stringReader = new StringReader (GetUserXmlString(userId, ldapPath));
			XmlTextReader xmlReader = new XmlTextReader (stringReader);
			return xmlReader;
		}

		/// <summary>
		/// search on user's firstname and lastname. if firstname is empty, search will based on lastname
		/// </summary>
		/// <param name="firstName"></param>
		/// <param name="lastName"></param>
		/// <returns></returns>
		public static AdUserCollection UserSearch(string firstName, string lastName, string ldapPath)
		{
			string filter;

			if (firstName.Trim() == String.Empty && lastName.Trim() != String.Empty)
			{
				// Matches users whose surname starts with the text, who have a mail attribute, and
				// whose account is not disabled. Bit 2 of userAccountControl is tested by the
				// bitwise-AND matching rule.
				filter = "(&(objectCategory=user)(objectClass=person)(mail=*)(sn=" + EscapeFilterValue(lastName.Trim()) + "*)(!userAccountControl:1.2.840.113556.1.4.803:=2))";
			}
			else
			{
				// Used whenever a first name is given, and also when both names are blank. In that
				// case "sn=*" and "givenName=*" match every enabled user with mail.
				filter = "(&(objectCategory=user)(objectClass=person)(mail=*)(sn=" + EscapeFilterValue(lastName.Trim()) + "*)(!userAccountControl:1.2.840.113556.1.4.803:=2)(givenName=" + EscapeFilterValue(firstName.Trim()) + "*))";
			}
			using (AdHelper helper = new AdHelper(ldapPath))
			{
				AdUserCollection users = new AdUserCollection();
				helper.PopulateSearchResults(filter);

				foreach (SearchResult result in helper)
				{
					users.Add(new AdUser(result));
				}
				return users;
			}
		}

		private static void GetUserGroups(AdHelper helper, AdUser user)
		{
			SearchResult result = helper[0];

			using (DirectoryEntry entry = result.GetDirectoryEntry())
			{
				// TokenGroups is a constructed attribute, so it must be requested explicitly
				// through RefreshCache before it can be read. It holds group memberships, nested
				// ones included.
				entry.RefreshCache(new string[] {"TokenGroups"});
				PropertyValueCollection groups = entry.Properties["TokenGroups"];
				AdGroup group;

				foreach (byte[] groupSID in groups)
				{
					// Returns null when no group matches the SID, and such a SID is skipped. The
					// check keeps each group only once by domain\name.
					group = GetGroupInfo(groupSID, helper.LDAPPath);

					if (group != null && !user.MemberOf.Contains(group))
					{
						user.MemberOf.Add(group);
					}
				}
			}
		}

		private static string[] GetUserGroups(AdHelper helper)
		{
			SearchResult result = helper[0];

			using (DirectoryEntry entry = result.GetDirectoryEntry())
			{
				entry.RefreshCache(new string[]{"TokenGroups"});

				PropertyValueCollection groups = entry.Properties["TokenGroups"];
				// Group SIDs with no matching group leave an empty string in their slot.
				string[] groupNames = new string[groups.Count];
				int index =0;

				foreach (byte[] groupSID in groups)
				{
					groupNames[index++] = GetGroupName(groupSID, helper.LDAPPath);
				}
				return groupNames;
			}
		}

		/// <summary>
		/// Converts array of bytes into string for LDAP search by TokenGroups
		/// </summary>
		/// <param name="sid"></param>
		/// <returns></returns>
		public static string SIDToString(byte[] sid)
		{
			// Each byte becomes "\hh", which is the escaped-byte form an LDAP filter accepts for a
			// binary value such as objectSid.
			StringBuilder builder = new StringBuilder((sid.Length * 3));
			for (int i = 0; i < sid.Length; i++)
			{
				builder.AppendFormat("\\{0:x2}",sid[i]);
			}
			return builder.ToString();
		}

		/// <summary>
		/// returns domain\account name for the passed in sid 
		/// </summary>
		/// <param name="SID"></param>
		/// <returns></returns>
		private static string GetNameFromSID(byte[] SID)
		{
			// received to contain the name of the account
			int cchName = 256;
			// received to contain the name of the referenced domain
			int cchReferencedDomainName = 256;

			StringBuilder accountName = new StringBuilder(cchName);
			StringBuilder domainName = new StringBuilder(cchReferencedDomainName);
			SID_Types peUse = SID_Types.SidTypeUnknown;

			// Uses 256-character buffers. If the lookup fails, the return value is ignored and the
			// result is just "\" with empty parts.
			LookupAccountSid(null, SID, accountName, ref cchName, domainName, ref cchReferencedDomainName, ref peUse);

			return domainName.ToString() + "\\" + accountName.ToString();
		}

		private static AdGroup GetGroupInfo(byte[] SID, string ldapPath)
		{
			string filter = string.Format("(&(objectcategory=group)(objectsid={0}))", SIDToString(SID));
			AdGroup group = null;

			using (AdHelper helper = new AdHelper(ldapPath))
			{
				helper.PopulateSearchResults(filter);
				if (helper.Count > 0)
				{
					group = new AdGroup(
							helper[0].Properties["distinguishedName"][0].ToString(),
							CommonFunc.ConvertToOctetString((byte[]) helper[0].Properties["objectGuid"][0]),
							helper[0].Properties["adspath"][0].ToString()
							);
				}
				return group;
			}
		}

		private static string GetGroupName(byte[] SID, string ldapPath)
		{
			string filter = string.Format("(&(objectcategory=group)(objectsid={0}))", SIDToString(SID));
			string name = "";

			using (AdHelper helper = new AdHelper(ldapPath))
			{
				helper.PopulateSearchResults(filter);
				if (helper.Count > 0)
				{
					name = helper[0].Properties["distinguishedName"][0].ToString();
				}
				return name;
			}
		}

		private static string GetStringProperty(SearchResult result, string property)
		{
			// A missing attribute yields an empty string, so every XML attribute is always
			// written.
			if (result.Properties[property] != null && result.Properties[property].Count > 0)
			{
				return result.Properties[property][0].ToString();
			}
			return string.Empty;
		}

		/// <summary>
		/// Escapes the characters that have meaning in an LDAP filter, following RFC 4515. A null
		/// input is returned as null.
		/// </summary>
		private static string EscapeFilterValue(string value)
		{
			if (value == null)
			{
				return value;
			}
			StringBuilder builder = new StringBuilder(value.Length);
			foreach (char c in value)
			{
				switch (c)
				{
					case '\\':
						builder.Append("\\5c");
						break;
					case '*':
						builder.Append("\\2a");
						break;
					case '(':
						builder.Append("\\28");
						break;
					case ')':
						builder.Append("\\29");
						break;
					case '\0':
						builder.Append("\\00");
						break;
					default:
						builder.Append(c);
						break;
				}
			}
			return builder.ToString();
		}

		private static void CreateUserXml(AdHelper helper, XmlWriter writer)
		{
			SearchResult result = helper[0];

			// write the user element
			writer.WriteStartElement("User");

			// write the attributes
			writer.WriteAttributeString("LanID", GetStringProperty(result, "sAMAccountName"));
			writer.WriteAttributeString("DisplayName", GetStringProperty(result, "displayName"));
			writer.WriteAttributeString("EmailAddress", GetStringProperty(result, "mail"));
			writer.WriteAttributeString("EmployeeID", GetStringProperty(result, "employeeID"));
			writer.WriteAttributeString("Department", GetStringProperty(result, "department"));
			writer.WriteAttributeString("FirstName", GetStringProperty(result, "givenName"));
			writer.WriteAttributeString("LastName", GetStringProperty(result, "sn"));
			writer.WriteAttributeString("MiddleName", GetStringProperty(result, "initials"));
			writer.WriteAttributeString("JobTitle", GetStringProperty(result, "title"));
			writer.WriteAttributeString("MailStop", GetStringProperty(result, "PhysicalDeliveryOfficeName"));
			writer.WriteAttributeString("TelephoneNumber", GetStringProperty(result, "telephoneNumber"));
			writer.WriteAttributeString("DepartmentDescription", GetStringProperty(result, "description"));
			writer.WriteAttributeString("CostCenter", GetStringProperty(result, "costCenter"));
			writer.WriteAttributeString("CampusCode", GetStringProperty(result, "campusCode"));
			writer.WriteAttributeString("DN", GetStringProperty(result, "distinguishedName"));
			writer.WriteAttributeString("JobCode", GetStringProperty(result, "jobCode"));
			writer.WriteAttributeString("UserPrincipalName", GetStringProperty(result, "userPrincipalName"));

			// get the manager from AD
			string manager = GetStringProperty(result,"manager");
			// With no manager, the empty DN parses to an empty name, so the Manager attribute is
			// written as "".
			string[] mdn = ParseDistinguishedName(manager);
			writer.WriteAttributeString("Manager", mdn[1]);

			// write the sub elements
			// Parse out the member of collection
			string[] groups = GetUserGroups(helper);
			writer.WriteStartElement("MemberOf");
			CreateElementArray(groups, writer, "Group");
			writer.WriteEndElement();
			//Close the root element
			writer.WriteEndElement();
		}

		private static void CreateGroupXml(SearchResult result, XmlWriter writer)
		{
			// write the group element
			writer.WriteStartElement("Group");

			// write the attributes
			writer.WriteAttributeString("AccountName", GetStringProperty(result, "sAMAccountName"));
			writer.WriteAttributeString("Name", GetStringProperty(result, "name"));
			writer.WriteAttributeString("Cn", GetStringProperty(result, "cn"));
			writer.WriteAttributeString("Description", GetStringProperty(result, "description"));
			writer.WriteAttributeString("DN", GetStringProperty(result, "distinguishedName"));

			// write the sub elements
			// Parse out the member of collection
			writer.WriteStartElement("Members");
			CreateElementArray(result.Properties["member"], writer, "Group", true);
			writer.WriteEndElement();
			//Close the root element
			writer.WriteEndElement();
		}

		private static void CreateElementArray(string[] collection, XmlWriter writer, string elementName)
		{
			if (collection == null)
			{
				return;
			}
			// Sorts a copy so the caller's array order is not changed.
			string[] collectionCopy =  new string[collection.Length];
			// make a copy so we don't mess with the original collection.
			Array.Copy(collection,collectionCopy, collection.Length);

			// sort the copy version.
			Array.Sort(collectionCopy);
			foreach (string e in collectionCopy)
			{
				writer.WriteStartElement(elementName);
				writer.WriteAttributeString("Name", e);
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// With useDomain set, each member is written as a lower-case "domain\name". The domain is
		/// the leftmost DC part, or the part before the '=' when there is none.
		/// </summary>
		private static void CreateElementArray(ResultPropertyValueCollection collection, XmlWriter writer, string elementName, bool useDomain)
		{
			if (collection == null)
			{
				return;
			}
			int count = collection.Count;
			string[][] keys = new string[count][];
			for (int i = 0; i < count; i++)
			{
				string[] userName = ParseDistinguishedName(collection[i].ToString());
				keys[i] = userName;
			}
			string name;
			foreach (string[] key in keys)
			{
				writer.WriteStartElement(elementName);
				if (useDomain)
				{
					name = key[0].ToLower() + "\\" + key[1].ToLower();
				}
				else
				{
					name = key[1];
				}
				writer.WriteAttributeString("Name", name);
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Splits a distinguished name into its domain and common name.
		/// </summary>
		/// <param name="distinguishedName"></param>
		/// <returns></returns>
		private static string[] ParseDistinguishedName(string distinguishedName)
		{
			// Returns {domain, name}. Unlike the AdObject version, the domain keeps the first DC
			// value reached from the left, not a full FQDN.
			string[] userName = new string[2];
			// this method strips out all the unusable information in the Common Name (CN) to get at the LDAP User ID.
			// This implementation does nothing to handle multidomain forests.

			string[] items = distinguishedName.Replace("\\,","||").Split(new char[]{','});
			char[] splitter = {'='};
			// the first element of the array should have the user's name and account name
			if (items.Length > 0)
			{
				// try to split it on the equals sign
				string[] userObjectCn = items[0].Split(splitter);

                if (userObjectCn.Length == 1)
                {
                    userObjectCn = items[0].Split(new char[] { '\\' });
                }

				if (userObjectCn.Length == 2)
				{
					userName[0] = userObjectCn[0].Trim();
					userName[1] = userObjectCn[1].Replace("||",",").Trim();
				}
				else
				{
					userName[0]="";
					userName[1]= userObjectCn[0].Replace("||",",").Trim();
				}
			}

			// first check to see if it has a domain at the end
			if (items.Length > 1)
			{
				int index = items.Length - 1;
				string[] dc = items[index].Split(splitter);
				// The index check runs before each read, so a name made only of DC parts still
				// reads items[-1] once index reaches -1.
				while (index > -1 && string.Compare(dc[0],"DC",true) == 0)
				{
					// this has a domain at the end
					userName[0] = dc[1].Trim();
					index--;
					dc = items[index].Split(splitter);
				}
			}
			return userName;
		}
	}
}
