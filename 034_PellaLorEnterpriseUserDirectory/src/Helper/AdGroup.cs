using System;
using System.DirectoryServices;
using System.Xml.Serialization;
using PellaLor.Enterprise.Tools;

namespace PellaLor.Enterprise.UserDirectory.Helper
{
	/// <summary>
	/// Summary description for AdGroup.
	/// </summary>
	public class AdGroup : AdObject
	{
		protected AdGroupCollection	members = new AdGroupCollection();
		protected string _sid		= "";
		protected string _group		= "";
		protected string _domain	= "";
			
		#region constructors

		public AdGroup() : base()
		{
		}

		public AdGroup(string distinguishedName) : base(distinguishedName)
		{
		}

		/// <summary>
		/// The adspath is expected to hold at least three comma parts. The second and third, minus
		/// their first three characters (the "XX=" prefix), become Group and Domain.
		/// </summary>
		public AdGroup(string distinguishedName, string uniqueID, string adspath) : base(distinguishedName)
		{
			this._sid = uniqueID;
			string[] adsPath = adspath.Split(new char[]{','});
			_group = adsPath[1].Substring(3);
			_domain = adsPath[2].Substring(3);
		}

		public AdGroup(SearchResult obj) : base(obj)
		{
			if (obj != null)
			{
				if (obj.Properties.Contains("member"))
				{
					foreach (string groupDn in obj.Properties["member"])
					{
						// just as a note here. the AddGroup should not have the Add method so we can enforce a sort on the members.
						members.Add(new AdGroup(groupDn));
					}
				}
				if (obj.Properties.Contains("objectGuid"))
				{
					// The objectGuid bytes are stored as the group's UniqueID despite the _sid
					// field name.
					this._sid = CommonFunc.ConvertToOctetString((byte[]) obj.Properties["objectGuid"][0]);
				}
				if (obj.Properties.Contains("adspath"))
				{
					string[] adsPath = obj.Properties["adspath"][0].ToString().Split(new char[]{','});
					// Unlike the other constructor, the "XX=" prefix is kept here, so Group and
					// Domain look like "OU=..." and "DC=...".
					_group = adsPath[1];
					_domain = adsPath[2];
				}
			}
		}

		#endregion

		public string UniqueID
		{
			get
			{
				return _sid;
			}
		}

		public string Group
		{
			get
			{
				return _group;
			}
		}

		/// <summary>
		/// Overrides only the getter, returning the value taken from adspath, or the domain parsed
		/// from the distinguished name when there is none. Assigning Domain still runs the base setter.
		/// </summary>
		public override string Domain
		{
			get
			{
				return string.IsNullOrEmpty(_domain) ? base.Domain : _domain;
			}
		}

		[XmlArrayItem("Group", typeof(AdGroup))]
		[XmlArray()]
		public AdGroupCollection Members
		{
			get
			{
				return this.members;
			}
			set
			{
				members = value;
			}
		}
	}
}
