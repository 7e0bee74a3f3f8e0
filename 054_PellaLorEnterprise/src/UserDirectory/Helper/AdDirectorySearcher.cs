using System;
using System.DirectoryServices;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;

namespace PellaLor.Enterprise.UserDirectory.Helper
{
	/// <summary>
	/// Searches the Active Directory for users and groups.
	/// </summary>
	public sealed class AdDirectorySearcher
	{
		#region Constructors

		/// <summary>
		/// All members are static; the private constructor keeps the class from being instantiated.
		/// </summary>
		private AdDirectorySearcher(){}

		#endregion

		/// <summary>
		/// Get a group via the provided group name
		/// </summary>
		/// <param name="groupName">
		/// The name of the group. Can be the account name or the fully qualified name
		/// </param>
		/// <param name="ldapPath">
		/// The Ldap path to the domain
		/// </param>
		/// <returns>
		/// A new group object
		/// </returns>
		public static AdGroup GetGroupInfo(string groupName, string ldapPath)
		{
			// The filter matches sAMAccountName only. Escaping makes (, ), *, \ and NUL in the
			// name literal.
			string filter = "(&(objectCategory=group)(sAMAccountName=" + EscapeFilterValue(groupName) + "))";
			AdGroup group = null;

			using( AdHelper helper = new AdHelper(ldapPath) )
			{
				helper.PopulateSearchResults(filter);
		
				// Only the first hit is used. With no hit the result is null.
				if( helper.Count > 0)
				{
					group = new AdGroup(helper[0]);
				}

				return group;
			}	
		}

		/// <summary>
		/// Gets the XML representation of the group.
		/// </summary>
		/// <param name="groupName">
		/// The name of the group. Can be the account name or the fully qualified name
		/// </param>
		/// <param name="ldapPath">
		/// The ldap path to the domain
		/// </param>
		/// <returns>
		/// An XML representation of the group, with a Group element holding
		/// the group attributes and a Members element listing its members.
		/// </returns>
		public static string GetGroupXmlString(string groupName, string ldapPath)
		{
			string filter = "(&(objectCategory=group)(sAMAccountName=" + EscapeFilterValue(groupName) + "))";
			
			using( AdHelper helper = new AdHelper(ldapPath) )
			using(System.IO.MemoryStream stream = new System.IO.MemoryStream() )
			{

				// The writer is closed only after the stream has been read back; closing it
				// earlier would close the stream too.
				XmlTextWriter xw = new XmlTextWriter(stream, System.Text.Encoding.UTF8);
				xw.WriteStartDocument();

				helper.PopulateSearchResults(filter);

				if (helper.Count > 0)
				{
					CreateGroupXml(helper[0], xw);
				}
				else
				{
					// With no match an empty Group element is written, so the caller always gets a
					// well-formed document.
					xw.WriteElementString("Group", "");
				}
				
				xw.WriteEndDocument();
				// Flush pushes buffered output into the stream. Without it the read would miss the
				// tail of the document.
				xw.Flush();
				System.IO.StreamReader sr = new System.IO.StreamReader(stream);
				// Rewinding is required because the writer left the position at the end; the
				// reader has not buffered anything yet.
				stream.Position=0;
				string retString = sr.ReadToEnd();
				xw.Close();

				return retString;
			}
		}

		/// <summary>
		/// Gets an XmlReader on a Xml string of the group.
		/// </summary>
		/// <param name="groupName">
		/// The name of the group. Can be the account name or the fully qualified name
		/// </param>
		/// <param name="ldapPath">
		/// The ldap path to the domain
		/// </param>
		/// <returns>
		/// An XmlReader on the Xml of the group.
		/// </returns>
		public static XmlReader GetGroupXml(string groupName, string ldapPath)
		{

			StringReader sr = new StringReader( GetGroupXmlString(groupName, ldapPath));
			return new XmlTextReader(sr);
		}

		/// <summary>
		/// Gets a user by providing their user id
		/// </summary>
		/// <param name="userId">
		/// the user ID of the user to retrieve
		/// </param>
		/// <param name="ldapPath">
		/// the Ldap path that specifies the domain
		/// </param>
		/// <returns>
		/// A new user specified by the id or null
		/// </returns>
		public static AdUser GetUserInfo(string userId, string ldapPath)
		{
			string filter = "(&(objectCategory=user)(objectClass=person)(sAMAccountName=" + EscapeFilterValue(userId) + "))";
			AdUser user = null;

			using( AdHelper helper = new AdHelper(ldapPath) )
			{
				helper.PopulateSearchResults(filter);
		
				if( helper.Count > 0)
				{
					user = new AdUser(helper[0]);
					// Reads helper[0] again, so it must run inside the using block and after
					// PopulateSearchResults.
					GetUserGroups(helper, user);
				}

				return user;
			}	
		}

		/// <summary>
		/// Gets the xml representation of the provided user.
		/// </summary>
		/// <param name="userId">
		/// the user ID of the user to retrieve
		/// </param>
		/// <param name="ldapPath">
		/// the Ldap path that specifies the domain
		/// </param>
		/// <returns>
		/// A string that is the XML representation of the provided user, with a User
		/// element holding the user attributes and a MemberOf element listing its groups.
		/// </returns>
		public static string GetUserXmlString(string userId, string ldapPath)
		{
			string filter = "(&(objectCategory=user)(objectClass=person)(sAMAccountName=" + EscapeFilterValue(userId) + "))";

			using( AdHelper helper = new AdHelper(ldapPath) )
			using(System.IO.MemoryStream stream = new System.IO.MemoryStream() )
			{

				XmlTextWriter xw = new XmlTextWriter(stream, System.Text.Encoding.UTF8);
				xw.WriteStartDocument();

				helper.PopulateSearchResults(filter);

				if (helper.Count > 0)
				{
					CreateUserXml(helper, xw);
				}
				else
				{
					xw.WriteElementString("User", "");
				}
				
				xw.WriteEndDocument();
				xw.Flush();
				System.IO.StreamReader sr = new System.IO.StreamReader(stream);
				stream.Position=0;
				string retString = sr.ReadToEnd();
				xw.Close();

				return retString;
			}
		}


		/// <summary>
		/// Gets the XmlReaer on the provided user
		/// </summary>
		/// <param name="userId">
		/// the user ID of the user to retrieve
		/// </param>
		/// <param name="ldapPath">
		/// the Ldap path that specifies the domain
		/// </param>
		/// <returns>
		/// An XmlReader on the provided user
		/// </returns>
		public static XmlReader GetUserXml(string userId, string ldapPath)
		{
			StringReader sr = new StringReader( GetUserXmlString(userId, ldapPath));
			return new XmlTextReader(sr);
		}

		/// <summary>
		/// Gets the a collection of users via a search on the provided first a last name
		/// </summary>
		/// <param name="firstName">
		/// The first name of the user(s) to retrieve
		/// </param>
		/// <param name="lastName">
		/// The last name of the user(s) to retrieve
		/// </param>
		/// <param name="ldapPath">
		/// the Ldap path that specifies the domain
		/// </param>
		/// <returns>
		/// An AdUserCollection of the users represented by the name search.
		/// </returns>
		public static AdUserCollection UserSearch(string firstName, string lastName, string ldapPath)
		{
			string filter;
			
			// With no first name only the surname prefix is matched; e.g. "", "Smi" gives sn=Smi*.
			// If both are blank, sn=* and givenName=* match every enabled user with mail. A null
			// argument throws at Trim.
			if( (firstName.Trim() == string.Empty) && (lastName.Trim() != string.Empty) )
			{
				// The bitwise-AND match on userAccountControl flag 2 leaves out disabled accounts.
				filter = "(&(objectCategory=user)(objectClass=person)(mail=*)(sn=" + EscapeFilterValue(lastName.Trim())  + "*)(!userAccountControl:1.2.840.113556.1.4.803:=2))";
			}
			else
			{
				filter = "(&(objectCategory=user)(objectClass=person)(mail=*)(sn=" + EscapeFilterValue(lastName.Trim()) + "*)(!userAccountControl:1.2.840.113556.1.4.803:=2)(givenName=" + EscapeFilterValue(firstName.Trim()) + "*))";
			}


			using( AdHelper helper = new AdHelper(ldapPath) )
			{
				AdUserCollection users = new AdUserCollection();

				helper.PopulateSearchResults(filter);

				foreach(SearchResult result in helper)
				{
					users.Add(new AdUser(result));
				}

				return users;
			}		}


		/// <summary>
		/// Gets all the groups that a user is a member of
		/// </summary>
		/// <param name="helper">
		/// The helper that contains the SearchResults of the users search
		/// </param>
		/// <param name="user">
		/// The user that we wish to retrieve the groups that they are a member of
		/// </param>
		private static void GetUserGroups(AdHelper helper, AdUser user)
		{

			SearchResult result = helper[0];
			using (DirectoryEntry de = result.GetDirectoryEntry())
			{
				// TokenGroups is a constructed attribute; it is only loaded when requested
				// explicitly through RefreshCache. Each value is a binary SID.
				de.RefreshCache(new string[] {"TokenGroups"});
				PropertyValueCollection col = de.Properties["TokenGroups"];

				foreach (byte[] entry in col)
				{
					// One directory search per SID. GetGroupInfo returns null for a SID with no
					// matching group under ldapPath.
					AdGroup entryGroup = GetGroupInfo(entry, helper.LDAPPath);
					// A SID with no group is skipped, and Contains keeps a group from being listed twice.
					if (entryGroup != null && !user.MemberOf.Contains(entryGroup))
					{
						user.MemberOf.Add(entryGroup);
					}
				}
			}
		}

		/// <summary>
		/// Gets all the groups that a user is a member of
		/// </summary>
		/// <param name="helper">
		/// The helper that contains teh SearchResults of the users search
		/// </param>
		/// <returns>
		/// A string array of the groups that the user is a member of
		/// </returns>
		private static string[] GetUserGroups(AdHelper helper)
		{
			SearchResult result = helper[0];
			using (DirectoryEntry de = result.GetDirectoryEntry())
			{
				de.RefreshCache(new string[] {"TokenGroups"});
				PropertyValueCollection col = de.Properties["TokenGroups"];
				// Sized by the SID count; a SID with no matching group leaves an empty string.
				string[] strRet = new string[col.Count];
				int i = 0;
				foreach (byte[] entry in col)
				{
					strRet[i++] = GetGroupName(entry, helper.LDAPPath);
				}	

				return strRet;
			}
		}

		/// <summary>
		/// Coverts a SID to an escaped string usable in an LDAP filter
		/// </summary>
		/// <param name="sid">
		/// The SID to be converted
		/// </param>
		/// <returns>
		/// The escaped hexadecimal string of the SID
		/// </returns>
		public static string SIDToString(byte[] sid)
		{
			// Each byte becomes a backslash plus two hex digits; e.g. bytes 0x01 0x05 give
			// "\01\05", three characters per byte.
			StringBuilder rawsid = new StringBuilder(sid.Length * 3);
			for (int i = 0; i < sid.Length; i++)
				rawsid.AppendFormat("\\{0:x2}", sid[i]);

			return rawsid.ToString();	
		}

		/// <summary>
		/// Escapes the special characters of a value placed in an LDAP filter
		/// </summary>
		/// <param name="value">
		/// The value to escape
		/// </param>
		/// <returns>
		/// The escaped value
		/// </returns>
		private static string EscapeFilterValue(string value)
		{
			// null is returned unchanged.
			if (value == null)
				return value;

			StringBuilder escaped = new StringBuilder(value.Length);
			foreach (char c in value)
			{
				switch (c)
				{
					// Each character is handled once, so order does not matter; e.g. "a*b" becomes
					// "a\2ab".
					case '\\': escaped.Append("\\5c"); break;
					case '*': escaped.Append("\\2a"); break;
					case '(': escaped.Append("\\28"); break;
					case ')': escaped.Append("\\29"); break;
					case '\0': escaped.Append("\\00"); break;
					default: escaped.Append(c); break;
				}
			}
			return escaped.ToString();
		}

		#region Group Retrievel
		/// <summary>
		/// Retrieves the fully qualified name of a user or group
		/// </summary>
		/// <param name="SID">
		/// A byte array that represents the user or group
		/// </param>
		/// <returns>
		/// A human readable string of the fully qualified name of the user or group
		/// </returns>
		private static string GetNameFromSID(byte[] SID)
		{
			// Sizes are in characters and are updated by the call. The result has the form
			// domain\name.
			int vdnLengthA = 256;
			int vdnLengthB = 256;
			StringBuilder vdnA = new StringBuilder(vdnLengthA);
			StringBuilder vdnB = new StringBuilder(vdnLengthB);
			SID_Types snu = SID_Types.SidTypeUnknown;

			LookupAccountSid(null, SID, vdnA, ref vdnLengthA, vdnB, ref vdnLengthB, ref snu);
			return vdnB.ToString()+"\\"+vdnA.ToString();
		}
	
		[DllImport("advapi32.dll")]
		static extern bool LookupAccountSid(string lpSystemName, byte[] lpSid, StringBuilder lpName,ref int cchName, StringBuilder lpReferencedDomainName, ref int cchReferencedDomainName, ref SID_Types peUse);

		/// <summary>
		/// Numbered from 1 in the order the native call reports them.
		/// </summary>
		private enum SID_Types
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


		/// <summary>
		/// Gets the group with the specified SID
		/// </summary>
		/// <param name="SID">
		/// The byte array representation of the group
		/// </param>
		/// <param name="ldapPath">
		/// The Ldap path of the domain
		/// </param>
		/// <returns>
		/// A new group
		/// </returns>
		private static AdGroup GetGroupInfo(byte[] SID, string ldapPath)
		{
			// Attribute names in LDAP filters are case-insensitive, so objectsid matches
			// objectSid.
			string filter = String.Format("(&(objectcategory=group)(objectsid={0}))", SIDToString(SID));
			AdGroup group = null;

			using( AdHelper helper = new AdHelper(ldapPath) )
			{
				helper.PopulateSearchResults(filter);
		
				if( helper.Count > 0)
				{
					// Each of the three properties is indexed at [0], so all must be present on
					// the result.
					group = new AdGroup(helper[0].Properties["distinguishedName"][0].ToString(), Enterprise.Tools.CommonFunc.ConvertToOctetString( (byte[])helper[0].Properties["objectGuid"][0] ), helper[0].Properties["adspath"][0].ToString());
				}

				return group;
			}	
		}

		/// <summary>
		/// Gets the group name of the group that has the provided SID
		/// </summary>
		/// <param name="SID">
		/// the byte array representation of the group
		/// </param>
		/// <param name="ldapPath">
		/// the Ldap path that specifies the doamin
		/// </param>
		/// <returns>
		/// A human readable string of the group
		/// </returns>
		private static string GetGroupName(byte[] SID, string ldapPath)
		{
			string filter = String.Format("(&(objectcategory=group)(objectsid={0}))", SIDToString(SID));
			string strRet = "";

			using( AdHelper helper = new AdHelper(ldapPath) )
			{
				helper.PopulateSearchResults(filter);
		
				if( helper.Count > 0)
				{
					strRet = helper[0].Properties["distinguishedName"][0].ToString();				}

				return strRet;
			}	
		}
		#endregion

		/// <summary>
		/// Gets the string value of the requested property in a search result.
		/// </summary>
		/// <param name="result">
		/// The search result to pull the requested value from
		/// </param>
		/// <param name="property">
		/// The property that is to be returned
		/// </param>
		/// <returns>
		/// A string value of the requested property
		/// </returns>
		private static string GetStringProperty(SearchResult result, string property)
		{
			// A missing or empty property yields an empty string, so every attribute is always
			// written.
			if( result.Properties[property] != null && result.Properties[property].Count > 0)
			{
				return result.Properties[property][0].ToString();
			}
			else
			{
				return string.Empty;
			}
		}
		
		/// <summary>
		/// Creates the Xml represenation of a user
		/// </summary>
		/// <param name="helper">
		/// The AdHelper that contains the search result of the user desired
		/// </param>
		/// <param name="writer">
		/// An XmlWriter that writes the user Xml to
		/// </param>
		private static void CreateUserXml(AdHelper helper, XmlWriter writer)
		{
			SearchResult result = helper[0];
            writer.WriteStartElement("User");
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
			writer.WriteAttributeString("UserPrincipalName", GetStringProperty(result,"userPrincipalName"));
            
			// Only the first RDN value is kept; e.g. "CN=Sales\, East,OU=Staff,DC=example,DC=com"
			// gives "Sales, East". An empty manager gives "".
			string manager = GetStringProperty(result, "manager");
			string[] arrManager = ParseDistinguishedName(manager);
			writer.WriteAttributeString("Manager", arrManager[1]);

			// A second TokenGroups lookup, so it must also run while helper is open.
			string[] groups = GetUserGroups(helper);
			writer.WriteStartElement("MemberOf");
			CreateElementArray(groups, writer, "Group");
			writer.WriteEndElement(); //Groups

			writer.WriteEndElement();  //User
		}

		/// <summary>
		/// Creates the Xml represenation of a group
		/// </summary>
		/// <param name="result">
		/// The result of the group
		/// </param>
		/// <param name="writer">
		/// An XmlWriter that writes the group Xml to
		/// </param>
		private static void CreateGroupXml(SearchResult result, XmlWriter writer)
		{
            writer.WriteStartElement("Group");
			writer.WriteAttributeString("AccountName", GetStringProperty(result, "sAMAccountName"));
			writer.WriteAttributeString("Name", GetStringProperty(result, "name"));
			writer.WriteAttributeString("Cn", GetStringProperty(result, "cn"));
			writer.WriteAttributeString("Description", GetStringProperty(result, "description"));
			writer.WriteAttributeString("DN", GetStringProperty(result, "distinguishedName"));

			writer.WriteStartElement("Members");
			// Member DNs are written unsorted as lowercase domain\name under the element name
			// Group, whatever the member's type.
			CreateElementArray(result.Properties["member"], writer, "Group", true);
			writer.WriteEndElement(); //Members
			writer.WriteEndElement();  //Group
			
		}

		/// <summary>
		/// Creates an element array of elements via provided array and writes them to a writer
		/// </summary>
		/// <param name="collection">
		/// The string array of elements
		/// </param>
		/// <param name="writer">
		/// An XmlWriter that writes the user Xml to
		/// </param>
		/// <param name="elementName">
		/// The name of the elements
		/// </param>
		private static void CreateElementArray(string[] collection, XmlWriter writer, string elementName)
		{
			if( null == collection)
				return;

			// Create a new array that can be sorted, so we don't need to return a sorted list!
			string[] tmp = new String[collection.Length];
			Array.Copy(collection, tmp, collection.Length);
			Array.Sort(tmp);

			foreach(string element in tmp)
			{
				writer.WriteStartElement(elementName);
				writer.WriteAttributeString("Name", element);
				writer.WriteEndElement();	
			}		
		}

		/// <summary>
		/// Creates an element array of elements via provided array and writes them to a writer
		/// </summary>
		/// <param name="collection">
		/// The result collection of elements
		/// </param>
		/// <param name="writer">
		/// An XmlWriter that writes the user Xml to
		/// </param>
		/// <param name="elementName">
		/// The name of the elements
		/// </param>
		/// <param name="useDomain">
		/// A bool which specifies whether the domain should have the element name prepended to the name
		/// </param>
		private static void CreateElementArray(ResultPropertyValueCollection collection, XmlWriter writer, string elementName, bool useDomain)
		{
			if( null == collection)
				return;
	
			int count = collection.Count;
			string[][] tmpArr = new string[count][];

			for(int i = 0; i < count; i++)
			{
				string[] item = ParseDistinguishedName(collection[i].ToString());
				tmpArr[i] = item;
			}

			foreach(string[] element in tmpArr)
			{
				writer.WriteStartElement(elementName);
				string name;
				if(useDomain)
				{
					// "CN=Sales,OU=Groups,DC=example,DC=com" gives "example\sales", because the
					// domain is the leftmost DC value.
					name = element[0].ToLower() + "\\" + element[1].ToLower();
				}
				else
				{
					name = element[1];
				}
				writer.WriteAttributeString("Name", name);
				writer.WriteEndElement();	
			}		
		}

		/// <summary>
		/// Takes a distinguished name and returns an array with the name as the second item and the domain as the first
		/// </summary>
		/// <param name="distinguishedName">
		/// The distinguished name to parse
		/// </param>
		/// <returns>
		/// A string array with the name as the second item and the domain as the first
		/// </returns>
		private static string[] ParseDistinguishedName(string distinguishedName)
		{
			string[] strRet = new String[2];
			
			//fix for bug ANDR-179 which was caused because stuff like \, was replaced too with ,
			string tempString = distinguishedName.Replace(@"\,","||");
			string[] tmpArr = tempString.Split(',');

			char[] seperator = {'='};

			if (tmpArr.Length > 0) 
			{
				string[] nameArr = tmpArr[0].Split(seperator);
				//fixes bug ANDR-2502
				if(nameArr.Length==1)
				{
					// Without '=' the part is tried as domain\name; e.g. "example\sales" gives
					// "example" and "sales".
					nameArr = tmpArr[0].Split('\\');
				}
				if (nameArr.Length == 2) 
				{
					strRet[0] = nameArr[0].Trim();
					strRet[1] = nameArr[1].Replace("||",",").Trim();
				}
				else
				{
					// If neither form applies, the domain is empty and the whole part is the name.
					strRet[0] = "";
					strRet[1] = nameArr[0].Replace("||",",").Trim();
				}
			}
			
			if (tmpArr.Length > 1) 
			{
				int i = tmpArr.Length-1;
				string[] domainArr = tmpArr[i].Split(seperator);

				// Walks DC parts from the right, so strRet[0] ends as the leftmost DC of the
				// trailing run.
				while (i > -1 && String.Compare(domainArr[0], "DC", true) == 0 ) 
				{	
					strRet[0] = domainArr[1].Trim();
					i--;
					domainArr = tmpArr[i].Split(seperator);
				}
			}
			
			return strRet;
		}
	}
}
