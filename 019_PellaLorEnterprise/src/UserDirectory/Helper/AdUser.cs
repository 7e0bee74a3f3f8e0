namespace PellaLor.Enterprise.UserDirectory.Helper
{
    using System;
	using System.DirectoryServices;
	using System.Security.Principal;
	using System.Xml.Serialization;

	using PellaLor.Enterprise.Tools;

    /// <summary>
    /// Represents an Active Directory user account
    /// </summary>
    public class AdUser : AdObject
	{		
		/// <summary>
		/// Holds the groups the user is a member of
		/// </summary>
        private AdGroupCollection groups = new AdGroupCollection();

		/// <summary>
		/// Gets the groups the user is a member of
		/// 
		/// Sets the groups the user is a member of
		/// </summary>
        [XmlArray]
		[XmlArrayItem("Group", typeof(AdGroup))]
		public AdGroupCollection MemberOf
		{
			// Setting this replaces the whole collection; it may be set to null, for example by
			// the XML serializer.
			get{ return groups; }
            set { groups = value; }
		}

        /// <summary>
        /// Holds the account name for this user.
        /// 
        /// The Account Name can be empty.
        /// </summary>
        private string accountName = String.Empty;

        /// <summary>
        /// Holds the email address for this user.
        /// 
        /// Emails can be empty if this user do not have any email adresses
        /// non is reconized as a valid e-mail address 
        /// </summary>
        private string email = String.Empty;

        /// <summary>
        /// Holds the first name for this user.
        /// </summary>
        private string firstName = String.Empty;

        /// <summary>
        /// Holds the last name for this user.
        /// </summary>
        private string lastName = String.Empty;

        /// <summary>
        /// Holds the initials for this user.
        /// </summary>
        private string middleName = String.Empty;

        /// <summary>
        /// Holds the unique id for this user.
        /// 
        /// UniqueID can be empty if this user do not have any unique ids.
        /// </summary>
        private string uniqueID = String.Empty;

		/// <summary>
		/// Gets the AccountName for this user
		/// 
		/// Sets the AccountName for this user
		/// </summary>
		[XmlAttribute]
		public string AccountName
		{
			get
			{
                return this.accountName;
			}

			set
			{
				this.accountName = value;
			}
		}

        /// <summary>
        /// Gets the email address for this user
        /// 
        /// Sets the email address for this user
        /// </summary>
		[XmlAttribute]
		public string Email
		{
			get
			{
                return this.email;
			}

			set
			{
                this.email = value;
			}
		}

        /// <summary>
        /// Gets the first name for this user
        /// 
        /// Sets the first name for this user
        /// </summary>
        [XmlAttribute]
        public string FirstName
        {
            get
            {
                return this.firstName;
            }

            set
            {
                this.firstName = value;
            }
        }

        /// <summary>
        /// Gets the last name for this user
        /// 
        /// Sets the last name for this user
        /// </summary>
        [XmlAttribute]
        public string LastName
        {
            get
            {
                return this.lastName;
            }

            set
            {
                this.lastName = value;
            }
        }

        /// <summary>
        /// Gets the initials for this user
        /// 
        /// Sets the initials for this user
        /// </summary>
        [XmlAttribute]
        public string MiddleName
        {
            get
            {
                return this.middleName;
            }

            set
            {
                this.middleName = value;
            }
        }

        /// <summary>
        /// Gets the UniqueID for this user.
        /// </summary>
        [XmlAttribute]
        public string UniqueID
        {
            get
            {
                return this.uniqueID;
            }

            set
            {
                this.uniqueID = value;
            }
        }

		/// <summary>
		/// A constructor that does not take any parameters
		/// </summary>
		public AdUser()
		{			
		}

		/// <summary>
		/// A constructor that takes a distinguished name as a parameter
		/// </summary>
		/// <param name="distinguishedName">The distinguished name</param>
		public AdUser(string distinguishedName)
            :base(distinguishedName)
		{            
		}

		/// <summary>
        /// A constructor that takes an AD search result as a parameter
		/// </summary>
		/// <param name="obj">The AD search result describing the user</param>
		public AdUser(SearchResult obj)
			: base(obj)
        {
            // A null search result leaves every field at its empty default rather than throwing.
            if (obj != null)
            {
                // Each attribute is optional; absent ones keep an empty string, and only the first
                // value of a multi-valued attribute is taken.
                if (obj.Properties.Contains("sAMAccountName"))
                {
                    accountName = obj.Properties["sAMAccountName"][0].ToString();
                }

                if (obj.Properties.Contains("mail"))
                {
                    email = obj.Properties["mail"][0].ToString();
                }

                if (obj.Properties.Contains("givenname"))
                {
                    firstName = obj.Properties["givenname"][0].ToString();
                }

                if (obj.Properties.Contains("sn"))
                {
                    lastName = obj.Properties["sn"][0].ToString();
                }

                if (obj.Properties.Contains("initials"))
                {
                    // The directory initials attribute is stored as the middle name.
                    middleName = obj.Properties["initials"][0].ToString();
                }

                if (obj.Properties.Contains("objectGuid"))
                {
                    // The GUID bytes are converted with CommonFunc.ConvertToOctetString, so
                    // UniqueID holds that string form rather than the raw bytes.
                    uniqueID = CommonFunc.ConvertToOctetString((byte[])obj.Properties["objectGuid"][0]);
                }
            }
        }
	}
}
