using System;
using System.DirectoryServices;
using System.Text;
using System.Xml.Serialization;

namespace PellaLor.Enterprise.UserDirectory.Helper
{
	/// <summary>
	/// Stores some common properties of an ActiveDirectory object
	/// </summary>
	public class AdObject : IComparable
	{
		/// <summary>
		/// Represents the collection of additional properties of this ActiveDirectory object
		/// </summary>
		[XmlArray]
		[XmlArrayItem("Property", typeof(AdProperty))]
		public AdPropertyCollection Properties
		{
			get { return this.properties; }
			set { this.properties = value; }
		}
		/// <summary>
		/// Domain of this AdObject.
		/// </summary>
		[XmlAttribute]
		public virtual string Domain
		{
			get
			{
				return (this.domain);
			}
			set
			{
				this.domain = value;
				// The unique name drives CompareTo, so it is rebuilt whenever domain or name
				// changes.
				this.uniqueName = this.domain + @"\" + this.name;
			}
		}
		/// <summary>
		/// FODN of the domain of this AdObject
		/// </summary>
		[XmlAttribute]
		public string Fqdn
		{
			get
			{
				return (this.fqdn);
			}
			set
			{
				this.fqdn = value;
			}
		}
		/// <summary>
		/// Name of the AdObject.
		/// </summary>
		[XmlAttribute]
		public string Name
		{
			get
			{
				return (this.name);
			}
			set
			{
				this.name = value;
				this.uniqueName = this.domain + @"\" + this.name;
			}
		}


		/// <summary>
		/// The domain of this AdObject.
		/// </summary>
		protected string domain = string.Empty;
		/// <summary>
		/// FQDN of the domain.
		/// </summary>
		protected string fqdn = string.Empty;
		/// <summary>
		/// Name of this AdObject.
		/// </summary>
		protected string name = string.Empty;
		/// <summary>
		/// Unique name of this object. It's used during comparison.
		/// </summary>
		protected string uniqueName = string.Empty;
		/// <summary>
		/// Additional properties of this AdObject.
		/// </summary>
		protected AdPropertyCollection properties = new AdPropertyCollection();


		/// <summary>
		/// simple constructor
		/// </summary>
		public AdObject()
		{
		}

		/// <summary>
		/// Creates the AdObject from a distinguished name
		/// </summary>
		/// <param name="distinguishedName">The distinguished name.</param>
		public AdObject(string distinguishedName)
		{
			this.ParseDistinguishedName(distinguishedName);
		}

		/// <summary>
		/// Creates the AdObject from a SearchResult object
		/// </summary>
		/// <param name="obj">The search result.</param>
		public AdObject(SearchResult obj)
		{
			if (obj != null)
			{
				foreach (string pN in obj.Properties.PropertyNames)
				{
					// Only single-valued string attributes are kept; multi-valued and binary
					// attributes such as objectGuid are skipped.
					if ((obj.Properties[pN].Count == 1) && (obj.Properties[pN][0] is string))
					{
						try
						{
							// Values with control characters are dropped, and a failure on one
							// attribute is ignored so the others are still read.
							if (!this.HasNonPrintCharacters(obj.Properties[pN][0].ToString()))
							{
								// Keys are lower-cased, so lookups through GetProperty must use
								// lower-case names.
								this.properties.Add(new AdProperty(pN.ToLower(), obj.Properties[pN][0].ToString()));
							}
						}
						catch
						{
						}
					}
				}
				// Throws if the entry has no distinguishedName attribute.
				this.ParseDistinguishedName(obj.Properties["distinguishedName"][0].ToString());
			}
		}


		/// <summary>
		/// Returns the value of a given property.
		/// </summary>
		/// <param name="key">The key to search.</param>
		/// <returns>The value assigned to the given key.</returns>
		public bool GetProperty(string key, out string propertyValue)
		{
			int index = Properties.IndexOf(key);
			if (index > -1)
			{
				propertyValue = Properties[index].Value;
				return true;
			}
			else
			{
				propertyValue = string.Empty;
				return false;
			}
		}

		/// <summary>
		/// Compares two AdObject instances.
		/// </summary>
		/// <param name="obj">The reference object.</param>
		/// <returns>True if references match.</returns>
		public override bool Equals(object obj)
		{
			// Comparing with null or any non-AdObject throws instead of returning false.
			if (!(obj is AdObject))
				throw new ArgumentException("Incorrect object type.");

			AdObject toCompare = (AdObject)obj;

			return (this.CompareTo(toCompare) == 0);
		}

		/// <summary>
		/// Returns the hashcode of this instance. It's overriden since we used Equals method.
		/// </summary>
		/// <returns>The case insensitive hashcode of the unique name.</returns>
		public override int GetHashCode()
		{
			return StringComparer.CurrentCultureIgnoreCase.GetHashCode(this.uniqueName);
		}

		/// <summary>
		/// Parses the distinguished name string to extract
		/// Domain and cn information.
		/// </summary>
		/// <param name="distinguishedName">Name to parse.</param>
		protected void ParseDistinguishedName(string distinguishedName)
		{
			// Escaped commas are masked so splitting on ',' keeps them in the name; they are
			// restored below.
			string distName = distinguishedName.Replace ("\\,", "||");

			string[] tokens = distName.Split(',');
			char[] keyValueSeparator = new char[]{'='};

			if (tokens.Length > 0)
			{
				string[] nameDomain = tokens[0].Split (keyValueSeparator);
				// Without '=' the first token is read as "DOMAIN\name".
				if (nameDomain.Length == 1)
					nameDomain = tokens [0].Split (new char[]{'\\'});
				if (nameDomain.Length == 2)
				{
					this.domain = nameDomain[0].Trim();
					// Example: "CN=Smith\, John,OU=Staff" gives name "Smith, John" and a temporary
					// domain "CN", which the DC loop below replaces when DC parts exist.
					this.name = nameDomain[1].Replace("||", ",").Trim();
				}
				else
				{
					this.name = nameDomain[0].Replace("||", ",").Trim();
				}
			}
			if (tokens.Length > 1)
			{
				int i = tokens.Length - 1;
				string[] dc = tokens[i].Split (keyValueSeparator);
				StringBuilder sb = new StringBuilder(64);

				// Walks DC parts from the end; "...,DC=corp,DC=example,DC=com" leaves domain
				// "corp" and FQDN "corp.example.com".
				while ((i > -1) && (string.Compare(dc[0], "DC", true) == 0))
				{
					this.domain = dc[1].Trim();
					sb.Insert(0,this.domain);
					sb.Insert(0,".");

					i--;
					if (i > -1)
						dc = tokens[i].Split (keyValueSeparator);
				}
				if (sb.Length > 0)
					this.fqdn = sb.ToString(1, sb.Length - 1);
			}
			this.uniqueName = this.domain + @"\" + this.name;
		}

		/// <summary>
		/// Tests the specified string to see if it contains any non
		/// printable characters
		/// </summary>
		/// <param name="stringToTest">this string will be tested</param>
		/// <returns>false, if it doesn't contain, true if contains</returns>
		private bool HasNonPrintCharacters(string stringToTest)
		{
			char[] charArray = stringToTest.ToCharArray();
			foreach (char c in charArray)
			{
				// Any character below space, including tab and newline, counts as non-printable.
				if (c < 32)
				{
					return true;
				}
			}
			return false;
		}

		#region IComparable Members

		/// <summary>
		/// Compares this instance with the specified reference.
		/// Pperform a case insensitive comparison.
		/// </summary>
		/// <param name="obj">The compare reference.</param>
		/// <returns>0 if this instance == reference.</returns>
		public int CompareTo(object obj)
		{
			if (!(obj is AdObject))
				throw new ArgumentException("Incorrect object type.");

			AdObject toCompare = (AdObject)obj;

			// Ordering ignores case, so "CORP\Admins" equals "corp\admins".
			return string.Compare(this.uniqueName,
				toCompare.uniqueName,
				true);
		}

		#endregion
	}
}
