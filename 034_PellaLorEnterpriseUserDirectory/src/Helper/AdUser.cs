/*
 * Represents one directory user. The base class keeps its single string attributes and derives
 * domain, name and the case-insensitive equality key from the distinguished name, while this class
 * copies a fixed set of attributes into typed properties. MemberOf starts empty and is filled by
 * the searcher's group lookup, which uses Contains so each group is added once.
 */
using System;
using System.DirectoryServices;
using System.Xml.Serialization;
using PellaLor.Enterprise.Tools;

namespace PellaLor.Enterprise.UserDirectory.Helper
{
	public class AdUser : AdObject
	{
		private AdGroupCollection	groups = new AdGroupCollection();
		private string accountName = string.Empty;
		private string email = string.Empty;
		private string firstName = string.Empty;
		private string lastName = string.Empty;
		private string middleName = string.Empty;
		private string uniqueID = string.Empty;

		#region constructors

		public AdUser() : base()
		{
		}

		/// <summary>
		/// Parses only the name, as AdUserCollection lookups do, and every typed field stays empty;
		/// for example CORP\jdoe gives domain CORP and name jdoe.
		/// </summary>
		public AdUser(string distinguishedName) : base(distinguishedName)
		{
		}

		public AdUser(SearchResult obj) : base(obj)
		{
			if (obj != null)
			{
				// Each attribute takes only its first value, and any attribute that is absent
				// leaves its field as string.Empty.
				if (obj.Properties.Contains("sAMAccountName"))
				{
					this.accountName = obj.Properties["sAMAccountName"][0].ToString();
				}
				if (obj.Properties.Contains("mail"))
				{
					this.email = obj.Properties["mail"][0].ToString();
				}
				if (obj.Properties.Contains("givenname"))
				{
					this.firstName = obj.Properties["givenname"][0].ToString();
				}
				if (obj.Properties.Contains("sn"))
				{
					this.lastName = obj.Properties["sn"][0].ToString();
				}
				if (obj.Properties.Contains("initials"))
				{
					this.middleName = obj.Properties["initials"][0].ToString();
				}
				if (obj.Properties.Contains("objectGuid"))
				{
					this.uniqueID = CommonFunc.ConvertToOctetString((byte []) obj.Properties["objectGuid"][0]);
				}
			}
		}
		#endregion

		[XmlArrayItem("Group", typeof(AdGroup))]
		[XmlArray()]
		public AdGroupCollection MemberOf
		{
			get
			{
				return groups;
			}
			// Assigning swaps in the whole collection rather than merging groups into the current
			// one.
			set
			{
				this.groups = value;
			}
		}

		[XmlAttribute()]
		public string AccountName
		{
			get
			{
				return accountName;
			}
			set
			{
				this.accountName = value;
			}
		}

		[XmlAttribute()]
		public string Email
		{
			get
			{
				return email;
			}
			set
			{
				this.email = value;
			}
		}

		[XmlAttribute()]
		public string FirstName
		{
			get
			{
				return firstName;
			}
			set
			{
				this.firstName = value;
			}
		}

		[XmlAttribute()]
		public string LastName
		{
			get
			{
				return lastName;
			}
			set
			{
				this.lastName = value;
			}
		}

		[XmlAttribute()]
		public string MiddleName
		{
			get
			{
				return middleName;
			}
			set
			{
				this.middleName = value;
			}
		}

		[XmlAttribute()]
		public string UniqueID
		{
			get
			{
				return uniqueID;
			}
			set
			{
				this.uniqueID = value;
			}
		}

	}
}
