using System;
using System.DirectoryServices;
using System.Xml.Serialization;

using PellaLor.Enterprise.Tools;

namespace PellaLor.Enterprise.UserDirectory.Helper
{
	/// <summary>
	/// Stores information regarding one ADDS Group object.
	/// </summary>
	public class AdGroup : AdObject
	{
		/// <summary>
		/// A collection of AdGroup objects if this instance refers to a group.
		/// </summary>
		[XmlArray]
		[XmlArrayItem("Group", typeof(AdGroup))]
		public AdGroupCollection Members
		{
			get { return this.members; }
			set { this.members = value; }
		}
		/// <summary>
		/// Gets the SecurityID of the object.
		/// </summary>
		public string UniqueID
		{
			get
			{
				return _sid;
			}
		}

		/// <summary>
		/// Container Group of the object.
		/// </summary>
		public string Group
		{
			get
			{
				return _group;
			}
		}
		/// <summary>
		/// Domain of the object.
		/// </summary>
		public override string Domain
		{
			get
			{
				// Returns the value from the ADS path when present; otherwise the domain
				// parsed from the distinguished name.
				return string.IsNullOrEmpty(_domain) ? base.Domain : _domain;
			}
		}

		/// <summary>
		/// A colletion of AdGroup objects if this instance refers to a group.
		/// </summary>
		protected AdGroupCollection members = new AdGroupCollection();
		/// <summary>
		/// The SecurityID of the object.
		/// </summary>
		protected string _sid                = "";
		/// <summary>
		/// Container Group of the object.
		/// </summary>
		protected string _group             = "";
		/// <summary>
		/// Domain of the object.
		/// </summary>
		protected string _domain            = "";

		public AdGroup ( ) : base ( ) {}
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="distinguishedName">Distinguished name of the object</param>
		public AdGroup(string distinguishedName) : base(distinguishedName) { }

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="distinguishedName">Distinguished name of the object</param>
		/// <param name="uniqueID">Unique ID of the object</param>
		/// <param name="adspath">Active Directory path of the object</param>
		public AdGroup(string distinguishedName,string uniqueID,string adspath) : base(distinguishedName)
		{
			this._sid = uniqueID;
			string temp = adspath;
			string[] tempArray = temp.Split(new char[]{','});
			// Expects at least three comma-separated parts; the first three characters of each
			// part, such as "CN=", are dropped.
			_group = tempArray[1].Substring(3);
			_domain = tempArray[2].Substring(3);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="obj">Search result describing the object</param>
		public AdGroup(SearchResult obj) : base(obj)
		{
			if (obj != null)
			{

				if (obj.Properties.Contains("member"))
				{
					// Members are built from their distinguished names alone, so they carry only
					// name, domain and FQDN.
					foreach (string str in obj.Properties["member"])
					{
						this.members.Add(new AdGroup(str));
					}
				}
				if (obj.Properties.Contains("objectGuid"))
				{
					// The GUID, not a security ID, is stored as the unique ID.
					_sid = CommonFunc.ConvertToOctetString((byte[])(obj.Properties["objectGuid"][0]));
				}
				{
					if (obj.Properties.Contains("adspath"))
					{
						string temp = obj.Properties["adspath"][0].ToString();
						string[] tempArray = temp.Split(new char[]{','});
						// Unlike the string constructor, these parts keep their "CN="-style
						// prefix.
						_group = tempArray[1];
						_domain = tempArray[2];
					}
				}
			}
		}
	}
}
