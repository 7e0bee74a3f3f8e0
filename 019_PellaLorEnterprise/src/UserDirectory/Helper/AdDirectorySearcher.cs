/*
 * Looks up Active Directory users and groups by account name or by name prefix, and returns them
 * as AdUser/AdGroup objects or as XML. Each public query escapes its input with EscapeFilterValue,
 * builds an LDAP filter, and runs it through a new AdHelper bound to the given LDAP path. It then
 * reads either the first hit or all hits. User lookups also expand group membership: they read the
 * user's TokenGroups SIDs and run one more group search per SID, each with its own AdHelper. The
 * XML variants write into a memory stream and read it back as a string, and the XmlReader variants
 * wrap that string, so no directory connection outlives the call.
 */
using System;
using System.DirectoryServices;
using System.Text;

using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Xml;
using System.IO;

using PellaLor.Enterprise.Tools;

namespace PellaLor.Enterprise.UserDirectory.Helper
{
    /// <summary>
    /// The AdDirectorySearcher class provides methods for querying a Active Directory for users and groups.
    /// </summary>
    public sealed class AdDirectorySearcher
    {
        #region Native Methods

        /// <summary>
        /// Win32 call that resolves a binary SID to an account name and a domain name. The two ref
        /// int arguments pass the buffer capacities in and receive the written lengths back, and
        /// peUse receives the account type.
        /// </summary>
        [DllImport("advapi32.dll")]
        private static extern bool LookupAccountSid(string lpSystemName,
           byte[] lpSid,
           StringBuilder lpName,
           ref int cchName,
           StringBuilder lpReferencedDomainName,
           ref int cchReferencedDomainName,
           ref SID_Types peUse);

        /// <summary>
        /// Mirrors the Win32 SID_NAME_USE values: SidTypeUser is 1 and each later member is one
        /// more. The order must not change, or LookupAccountSid results would map to the wrong
        /// member.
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

        #endregion

        /// <summary>
        /// Private so that the class, which has only static members, is never instantiated.
        /// </summary>
        private AdDirectorySearcher()
        {
        }

        /// <summary>
        /// Get group information from active directory using group name.
        /// </summary>
        /// <param name="groupName">Group name.</param>
        /// <param name="ldapPath">LDAP path to query.</param>
        /// <returns>Returns an AdGroup instance.</returns>
        public static AdGroup GetGroupInfo(string groupName, string ldapPath)
        {
            // The name is escaped before it goes into the filter, so characters such as * or ( in
            // it match literally instead of widening or breaking the query. sAMAccountName is an
            // exact match here, and only the first hit is used.
            string searchFilter = "(&(objectCategory=group)(sAMAccountName=" + EscapeFilterValue(groupName) + "))";
            AdGroup group = null;
            using (AdHelper helper = new AdHelper(ldapPath))
            {
                helper.PopulateSearchResults(searchFilter);
                // When nothing matches, group stays null, and that null is what the caller gets
                // back.
                if (helper.Count > 0)
                {
                    group = new AdGroup(helper[0]);
                }

                return group;
            } 
        }

        /// <summary>
        /// Get group information from Active Directory in xml string format.
        /// </summary>
        /// <param name="groupName">Group name.</param>
        /// <param name="ldapPath">LDAP path to query.</param>
        /// <returns>Returns an AdGroup instance in xml string format.</returns>
        public static string GetGroupXmlString(string groupName, string ldapPath)
        {
            string searchFilter = "(&(objectCategory=group)(sAMAccountName=" + EscapeFilterValue(groupName) + "))";

            using (AdHelper helper = new AdHelper(ldapPath))
            {
                 using (MemoryStream stream = new MemoryStream())
                    {
                        // The writer targets the stream directly, so everything must be flushed
                        // before the stream is rewound and read.
                        XmlTextWriter writer = new XmlTextWriter(stream, Encoding.UTF8);
                        writer.WriteStartDocument();                      

                        helper.PopulateSearchResults(searchFilter);
                        if (helper.Count > 0)
                        {
                            CreateGroupXml(helper[0], writer);
                        }
                        else
                        {
                            // When no group matches, an empty Group element still gives the
                            // document a root element.
                            writer.WriteElementString("Group", "");                            
                        }

                        writer.WriteEndDocument();
                        // Flush pushes buffered output into the memory stream; without it
                        // ReadToEnd could return a truncated document.
                        writer.Flush();

                        StreamReader sr = new StreamReader(stream);
                        // Rewinding is required because writing left the position at the end. The
                        // reader has not read anything yet, so setting the position after
                        // constructing it still takes effect.
                        stream.Position = 0;
                        string group = sr.ReadToEnd();

                        // Closing the writer also closes the underlying stream, which is why the
                        // string is captured first.
                        writer.Close();
                        return group;
                    }
            }            
        }

        /// <summary>
        /// Get group information from Active Directory in xml format.
        /// </summary>
        /// <param name="groupName">Group name.</param>
        /// <param name="ldapPath">LDAP path to query.</param>
        /// <returns>Returns an AdGroup instance in xml format.</returns>
        public static XmlReader GetGroupXml(string groupName, string ldapPath)
        {
            // The whole XML is built into a string first, so the returned reader works only on
            // memory and the directory connection has already been disposed.
            TextReader tr = new StringReader(GetGroupXmlString(groupName, ldapPath));
            return new XmlTextReader(tr);
        }

        /// <summary>
        /// Get user information from active directory using user name.
        /// </summary>
        /// <param name="userId">LAN ID.</param>
        /// <param name="ldapPath">LDAP path to query.</param>
        /// <returns>Returns an AdUser instance.</returns>
        public static AdUser GetUserInfo(string userId, string ldapPath)
        {
            // Both objectCategory and objectClass are constrained, so only person entries with
            // exactly this sAMAccountName match.
            string searchFilter = "(&(objectCategory=user)(objectClass=person)(sAMAccountName=" + EscapeFilterValue(userId) + "))";
            AdUser user = null;
            using (AdHelper helper = new AdHelper(ldapPath))
            {
                helper.PopulateSearchResults(searchFilter);
                if (helper.Count > 0)
                {
                    user = new AdUser(helper[0]);
                    // Group expansion reads helper[0] again, so it must run while helper is still
                    // open inside this using block.
                    GetUserGroups(helper, user);
                }

                return user;
            }           
        }

        /// <summary>
        /// Get user information from Active Directory in xml string format.
        /// </summary>
        /// <param name="userId">User id.</param>
        /// <param name="ldapPath">LDAP path to query.</param>
        /// <returns>Returns an AdUser instance in xml string format.</returns>
        public static string GetUserXmlString(string userId, string ldapPath)
        {
            string searchFilter = "(&(objectCategory=user)(objectClass=person)(sAMAccountName=" + EscapeFilterValue(userId) + "))";

            using (AdHelper helper = new AdHelper(ldapPath))
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    XmlTextWriter writer = new XmlTextWriter(stream, Encoding.UTF8);
                    writer.WriteStartDocument();                

                    helper.PopulateSearchResults(searchFilter);
                    if (helper.Count > 0)
                    {
                        // CreateUserXml reads helper[0] and also runs further group searches
                        // against helper's LDAP path.
                        CreateUserXml(helper, writer);
                    }
                    else
                    {
                        // An empty User element keeps the document's root in place when no user
                        // matches.
                        writer.WriteElementString("User", "");                        
                    }

                    writer.WriteEndDocument();
                    writer.Flush();

                    StreamReader sr = new StreamReader(stream);
                    stream.Position = 0;
                    string user = sr.ReadToEnd();

                    writer.Close();
                    return user;
                }                    
            }            
        }

        /// <summary>
        /// Get user information from Active Directory in xml format.
        /// </summary>
        /// <param name="userId">User id.</param>
        /// <param name="ldapPath">LDAP path to query.</param>
        /// <returns>Returns an AdUser instance in xml format.</returns>
        public static XmlReader GetUserXml(string userId, string ldapPath)
        {
            // The XML is fully materialized as a string before the reader is created, as in
            // GetGroupXml.
            TextReader tr = new StringReader(GetUserXmlString(userId, ldapPath));
            return new XmlTextReader(tr);
        }

        /// <summary>
        /// Returns every enabled person entry with a mail attribute whose surname starts with
        /// lastName. Unless firstName is blank while lastName is not, the given name must also
        /// start with firstName. Both arguments must be non-null because Trim is called on them.
        /// </summary>
        public static AdUserCollection UserSearch(string firstName, string lastName, string ldapPath)
        {
            string searchFilter;
            // Example: firstName "  " with lastName "Sm" takes the first branch and filters on
            // sn=Sm* only. If both are blank, the second branch runs with sn=* and givenName=*,
            // matching every enabled person with a surname, a given name and a mail address.
            if (firstName.Trim() == string.Empty && lastName.Trim() != string.Empty)
            {
                // The trailing * is appended after escaping, so it is the only wildcard. The
                // userAccountControl clause uses the bitwise-AND matching rule to drop accounts
                // that have the disabled flag (value 2) set.
                searchFilter = "(&(objectCategory=user)(objectClass=person)(mail=*)(sn=" + EscapeFilterValue(lastName.Trim()) + "*)(!userAccountControl:1.2.840.113556.1.4.803:=2))";
            }
            else
            {
                searchFilter = "(&(objectCategory=user)(objectClass=person)(mail=*)(sn=" + EscapeFilterValue(lastName.Trim()) +"*)(!userAccountControl:1.2.840.113556.1.4.803:=2)(givenName=" + EscapeFilterValue(firstName.Trim()) + "*))";
            }
            using (AdHelper helper = new AdHelper(ldapPath))
            {
                AdUserCollection users = new AdUserCollection();
                helper.PopulateSearchResults(searchFilter);
                // Each search result becomes an AdUser; unlike GetUserInfo, no group expansion is
                // done here.
                foreach (SearchResult result in helper)
                {
                    users.Add(new AdUser(result));
                }

                return users;
            }            

            
        }

        #region Helper Methods
        
        /// <summary>
        /// Get group information from Active Directory for a specified user.
        /// </summary>
        /// <param name="helper">An AdHelper instance.</param>
        /// <param name="user">An AdUser instance.</param>
        private static void GetUserGroups(AdHelper helper, AdUser user)
        {
            // Load the TokenGroups
            SearchResult result = helper[0];
            // TokenGroups is a constructed attribute that AD returns only when it is requested
            // explicitly, hence the RefreshCache call with just that name. It lists the SIDs of
            // the user's groups, nested ones included.
            using (DirectoryEntry userEntry = result.GetDirectoryEntry())
            {
                userEntry.RefreshCache(new string[]{"TokenGroups"});

                PropertyValueCollection propertyValueCollection = userEntry.Properties["TokenGroups"];
 
                foreach (byte[] sidBytes in propertyValueCollection)
                {
                    // Each SID costs one more directory search on a new AdHelper. SIDs that match
                    // no group under this LDAP path give null and are skipped.
                    AdGroup group = GetGroupInfo(sidBytes, helper.LDAPPath);
                    // only add group if it does not already exist.
                    if (group != null && !user.MemberOf.Contains(group))
                    {
                        user.MemberOf.Add(group);
                    }
                }              
            }
        }

        /// <summary>
        /// Get group information from Active Directory for a specified user.
        /// </summary>
        /// <param name="helper">An AdHelper instance.</param>
        /// <returns>Returns group membership information in a string array.</returns>
        private static string[] GetUserGroups(AdHelper helper)
        {
            SearchResult result = helper[0];

            using (DirectoryEntry userEntry = result.GetDirectoryEntry())
            {
                userEntry.RefreshCache(new string[] { "TokenGroups" });

                PropertyValueCollection propertyValueCollection = userEntry.Properties["TokenGroups"];
                // The array is sized to the SID count. An unresolved SID stays in it as an empty
                // string, because GetGroupName returns "" when nothing matches.
                string[] groups = new string[propertyValueCollection.Count];

                int i = 0;
                foreach (byte[] sidBytes in propertyValueCollection)
                {
                    // Stores the group's distinguished name in the slot for this SID.
                    groups[i++] = GetGroupName(sidBytes, helper.LDAPPath);
                }
                return groups;
            }            
        }

        /// <summary>
        /// Convert a byte array to a string representation.
        /// </summary>
        /// <param name="sid">Security Identifier.</param>
        /// <returns>String representation of sid.</returns>
        public static string SIDToString(byte[] sid)
        {
            // Each byte becomes exactly three characters, so the initial capacity equals the final
            // length.
            StringBuilder sb = new StringBuilder(sid.Length * 3);
            for (int i = 0; i < sid.Length; i++)
            {
                // Writes a backslash plus two lowercase hex digits, the LDAP filter form for
                // binary values, so objectSid can be matched in a search filter. For example,
                // bytes 0x01 0x05 give \01\05.
                sb.AppendFormat("\\{0:x2}", sid[i]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Escape the special characters of a value used in an LDAP search filter.
        /// </summary>
        /// <param name="value">Value to escape.</param>
        /// <returns>Escaped value.</returns>
        private static string EscapeFilterValue(string value)
        {
            // Null and empty input both yield an empty string, which leaves the attribute value
            // empty in the filter.
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder(value.Length);
            // Replaces each character with special meaning in LDAP filters by a backslash and its
            // two-digit hex code, so it is matched literally. For example, a*b(1) becomes
            // a\2ab\281\29.
            foreach (char c in value)
            {
                switch (c)
                {
                    // The backslash must itself be escaped, otherwise it would be read as the
                    // start of a hex escape.
                    case '\\':
                        sb.Append("\\5c");
                        break;
                    case '*':
                        sb.Append("\\2a");
                        break;
                    case '(':
                        sb.Append("\\28");
                        break;
                    case ')':
                        sb.Append("\\29");
                        break;
                    case '\0':
                        sb.Append("\\00");
                        break;
                    default:
                        sb.Append(c);
                        break;
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Resolves a SID to DOMAIN\name text through the Win32 API. A null system name makes the
        /// lookup run on the local computer, and each buffer holds up to 256 characters.
        /// </summary>
        private static string GetNameFromSID(byte[] SID)
        {
            int sidNameLength = 256;
            int domainNameLength = 256;

            StringBuilder sidName = new StringBuilder(sidNameLength);
            StringBuilder domainName = new StringBuilder(domainNameLength);

            SID_Types sidType = SID_Types.SidTypeUnknown;

            LookupAccountSid (null, SID, sidName, ref sidNameLength, domainName,
                  ref domainNameLength, ref sidType);
            return domainName.ToString() + "\\" + sidName.ToString(); 
        }

        private static AdGroup GetGroupInfo(byte[] SID, string ldapPath)
        {
            // The SID bytes are converted with SIDToString so the binary objectSid can be compared
            // in the filter. LDAP attribute names are case-insensitive, so the lowercase spellings
            // still match.
            string searchFilter = string.Format("(&(objectcategory=group)(objectsid={0}))", SIDToString(SID));

            AdGroup group = null;
            using (AdHelper helper = new AdHelper(ldapPath))
            {
                helper.PopulateSearchResults(searchFilter);
                if (helper.Count > 0)
                {
                    // The group is built from the first hit's distinguished name, its objectGuid
                    // converted by CommonFunc.ConvertToOctetString, and its ADsPath; each
                    // attribute is read at index 0.
                    group = new AdGroup(helper[0].Properties["distinguishedName"][0].ToString(),
                        CommonFunc.ConvertToOctetString((byte[])helper[0].Properties["objectGuid"][0]), helper[0].Properties["adspath"][0].ToString());
                }

                return group;
            }            
        }


        private static string GetGroupName(byte[] SID, string ldapPath)
        {
            // Uses the same SID filter as the byte[] overload of GetGroupInfo.
            string searchFilter = string.Format("(&(objectcategory=group)(objectsid={0}))", SIDToString(SID));
            // Stays empty when no group has this SID.
            string group = "";
            using (AdHelper helper = new AdHelper(ldapPath))
            {
                helper.PopulateSearchResults(searchFilter);
                if (helper.Count > 0)
                {
                    group = helper[0].Properties["distinguishedName"][0].ToString();
                }

                return group;
            }
        }

        private static string GetStringProperty(SearchResult result, string property)
        {
            // A missing or valueless attribute becomes an empty string, so every XML attribute
            // written from this helper is non-null. A multi-valued attribute contributes only its
            // first value.
            if (result.Properties[property] != null && result.Properties[property].Count > 0)
            {
                return result.Properties[property][0].ToString();
            }

            return string.Empty;
        }

        private static void CreateUserXml(AdHelper helper, XmlWriter writer)
        {
            // Only the first hit is serialized.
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
            writer.WriteAttributeString("UserPrincipalName", GetStringProperty(result, "userPrincipalName"));
            string manager = GetStringProperty(result, "manager");
            // The manager attribute holds a distinguished name, and element 1 of the parsed result
            // is its first component's value. An empty manager gives an empty string.
            string[] values = ParseDistinguishedName(manager);
            writer.WriteAttributeString("Manager", values[1]);

            // Runs one group search per TokenGroups SID before the MemberOf element is written.
            string[] groups = GetUserGroups(helper);
            writer.WriteStartElement("MemberOf");
            // Each entry is a group distinguished name, written in sorted order.
            CreateElementArray(groups, writer, "Group");
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        private static void CreateGroupXml(SearchResult result, XmlWriter writer)
        {           
            writer.WriteStartElement("Group");
            writer.WriteAttributeString("AccountName", GetStringProperty(result, "sAMAccountName"));
            writer.WriteAttributeString("Name", GetStringProperty(result, "name"));
            writer.WriteAttributeString("Cn", GetStringProperty(result, "cn"));
            writer.WriteAttributeString("Description", GetStringProperty(result, "description"));
            writer.WriteAttributeString("DN", GetStringProperty(result, "distinguishedName"));
            writer.WriteStartElement("Members");
            // The member values are distinguished names. With useDomain set, each becomes a
            // lowercase domain\name pair, and the pairs are written as Group elements in directory
            // order without sorting.
            CreateElementArray(result.Properties["member"], writer, "Group", true);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        private static void CreateElementArray(string[] collection, XmlWriter writer, string elementName)
        {
            if (collection == null)
            {
                return;
            }

            // Make a copy of the collection.
            string[] list = new string[collection.Length];
            // Sorting a copy leaves the caller's array in its original order.
            Array.Copy(collection, list, collection.Length);

            // Sort the list
            Array.Sort(list);

            // Create element for each item in the list.
            foreach (string i in list)
            {
                writer.WriteStartElement(elementName);
                writer.WriteAttributeString("Name", i);
                writer.WriteEndElement();
            }
        }

        private static void CreateElementArray(ResultPropertyValueCollection collection, XmlWriter writer, string elementName, bool useDomain)
        {
            if (collection == null)
            {
                return;
            }

            int listLength = collection.Count;
            string[][] list = new string[listLength][];

            for (int j = 0; j < listLength; j++)
            {
                string[] values = ParseDistinguishedName(collection[j].ToString());
                list[j] = values;
            }

            foreach (string[] i in list)
            {
                writer.WriteStartElement(elementName);
                string id;
                if (useDomain)
                {
                    // Example: CN=Smith\, John,OU=Users,DC=corp,DC=example,DC=com parses to corp
                    // and Smith, John, which gives corp\smith, john.
                    id = i[0].ToLower() + "\\" + i[1].ToLower();
                }
                else
                {
                    id = i[1];
                }

                writer.WriteAttributeString("Name", id);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Splits a distinguished name, or DOMAIN\name text, into a two-element array. Index 1
        /// holds the first component's value. Index 0 holds the first DC value, or the text before
        /// the backslash, or otherwise the first component's attribute name.
        /// </summary>
        private static string[] ParseDistinguishedName(string distinguishedName)
        {
            string[] parts = new string[2];
            // Escaped commas are swapped for || so they survive the split on ',' and are restored
            // in the value afterwards.
            string newDn = distinguishedName.Replace("\\,", "||");

            // Split the Distinguinshed Name using ',' as the delimiter
            string[] nameParts = newDn.Split(',');
            char[] equalChar = { '=' };

            if (nameParts.Length > 0)
            {
                // Split the CN using '=' as the delimiter
                string[] cn = nameParts[0].Split(equalChar);

                // No '=' in the first part means it is not a DN component; splitting on backslash
                // handles DOMAIN\name input, giving DOMAIN and name.
                if (cn.Length == 1)
                {
                    cn = nameParts[0].Split('\\');
                }

                if (cn.Length == 2)
                {
                    parts[0] = cn[0].Trim();
                    parts[1] = cn[1].Replace("||", ",").Trim();
                }
                else
                {
                    // With no separator, the whole first part becomes the value and the prefix is
                    // empty; an empty input therefore yields empty strings at both indexes.
                    parts[0] = "";  
                    parts[1] = cn[0].Replace("||", ",").Trim();             
                }
            }

            if (nameParts.Length > 1)
            {
                // Walks backwards from the last component while it is a DC entry, overwriting
                // parts[0] each time. The value left is that of the leftmost DC in the trailing
                // run, so DC=corp,DC=example,DC=com leaves corp.
                int j = nameParts.Length - 1;
                // If this is "dn" case, then split the last DC using '=' as the delimiter
                string[] dc = nameParts[j].Split(equalChar);  
                              

                // Search for all DC valus. We only need the first one.
                while (j > -1 && String.Compare(dc[0],"DC",true) == 0)
                {
                    parts[0] = dc[1].Trim();
                    j--;
                    dc = nameParts[j].Split(equalChar);  
                }
            }
           
            return parts;
        }
        #endregion
    }
}
