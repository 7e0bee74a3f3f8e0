using System;
using System.Text;
using System.DirectoryServices;
using System.Xml.Serialization;

namespace PellaLor.Enterprise.UserDirectory.Helper
{
	/// <summary>
	/// Ordering and equality rest only on uniqueName, which is domain + "\" + name compared without
	/// regard to case. Fqdn and properties play no part.
	/// </summary>
	public class AdObject : IComparable
	{
		protected string			domain = string.Empty;
		protected string			fqdn = string.Empty;
		protected string			name = string.Empty;
		protected string			uniqueName = string.Empty;
		protected AdPropertyCollection	properties = new AdPropertyCollection();

		#region constructors

		public AdObject()
		{
		}

		public AdObject(string distinguishedName)
		{
			ParseDistinguishedName(distinguishedName);
		}

		/// <summary>
		/// Only single-valued string attributes with no control characters are kept. Multi-valued
		/// and binary attributes are dropped, and keys are lower-cased so lookups ignore case.
		/// </summary>
		public AdObject(SearchResult obj)
		{
			if (obj != null)
			{
				foreach (string propertyName in obj.Properties.PropertyNames)
				{
					// add all the properties that are non binary
					if (obj.Properties[propertyName].Count == 1 && obj.Properties[propertyName][0] is string)
					{
						try
						{
							if (!HasNonPrintCharacters(obj.Properties[propertyName][0].ToString()))
							{
								properties.Add(new AdProperty(propertyName.ToLower(), obj.Properties[propertyName][0].ToString()));
							}
						}
						catch
						{
						}
					}
				}
				// The distinguishedName attribute is read unconditionally here. A result without
				// it throws, whereas a null result leaves every field empty.
				ParseDistinguishedName(obj.Properties["distinguishedName"][0].ToString());
			}
		}

		#endregion
		#region properties

		[XmlArrayItem("Property", typeof(AdProperty))]
		[XmlArray()]
		public AdPropertyCollection Properties
		{
			get
			{
				return properties;
			}
			set
			{
				properties = value;
			}
		}

		[XmlAttribute()]
		public virtual string Domain
		{
			get
			{
				return domain;
			}
			set
			{
				// Both setters rebuild uniqueName, so changing the domain or the name re-keys the
				// object for sorting and lookup.
				domain = value;
				uniqueName = domain + "\\" + name;
			}
		}

		[XmlAttribute()]
		public string Fqdn
		{
			get
			{
				return fqdn;
			}
			set
			{
				fqdn = value;
			}
		}

		[XmlAttribute()]
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
				uniqueName = domain + "\\" + name;
			}
		}

		#endregion

		#region public methods

		public bool GetProperty(string key, out string propertyValue)
		{
			int index = Properties.IndexOf(key);

			if (index > -1)
			{
				// set the out reference and retun true
				propertyValue = Properties[index].Value;
				return true;
			}
			// set the out reference and return false
			propertyValue = string.Empty;
			return false;
		}

		/// <summary>
		/// A non-AdObject argument throws instead of returning false. The hash code is that of
		/// uniqueName without case, so it follows this equality.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is AdObject))
			{
				throw new ArgumentException("Incorrect object type.");
			}
			AdObject adObject = (AdObject)obj;
			return CompareTo(adObject) == 0;
		}

		public override int GetHashCode()
		{
			return StringComparer.CurrentCultureIgnoreCase.GetHashCode(uniqueName);
		}
		#endregion

		#region protected methods

		/// <summary>
		/// This method strips out all the unusable information in the Common Name (CN) 
		/// to get at the LDAP User ID. This implementation does nothing to handle multidomain forests.
		/// </summary>
		/// <param name="distinguishedName"></param>
		protected void ParseDistinguishedName(string distinguishedName)
		{
			// An escaped comma is parked as "||" so the split only breaks on RDN separators, and
			// it is restored in the name afterwards.
			string[] items = distinguishedName.Replace("\\,","||").Split(',');
			char[] splitter = {'='};
            char[] backSplitter = { '\\' };

			// the first element of the array should have the user's name and account name
			if (items.Length > 0)
			{
				// try to split it on the equals sign
				string[] userObjectCn = items[0].Split(splitter);
                // try to split it on the back slash;
                if (userObjectCn.Length == 1)
                {
                    // Falls back to the "domain\name" form when the first item has no '='. For
                    // example, "corp\jdoe" gives domain "corp" and name "jdoe".
                    userObjectCn = items[0].Split(backSplitter);
                }

				if (userObjectCn.Length == 2)
				{
					domain = userObjectCn[0].Trim();
					name = userObjectCn[1].Replace("||",",").Trim();
				}
				else
				{
					name = userObjectCn[0].Replace("||",",").Trim();
				}
			}

			// first check to see if it has a domain at the end
			if (items.Length > 1)
			{
				int index = items.Length - 1;
				string[] dc = items[index].Split(splitter);
				StringBuilder builder = new StringBuilder(64);
				// Walks the trailing DC= parts from the right. For
				// "CN=Ann,OU=X,DC=corp,DC=example,DC=com" the loop ends with domain "corp" and
				// fqdn "corp.example.com".
				while (index > -1 && string.Compare(dc[0],"DC",true) == 0)
				{
					// this has a domain at the end
					domain = dc[1].Trim();

					// get the fqdn
					builder.Insert(0, domain);
					builder.Insert(0, ".");

					index--;
					if (index > -1)
					{
						dc = items[index].Split(splitter);
					}
				}
				// remove the first dot
				if (builder.Length > 0)
				{
					fqdn = builder.ToString(1,builder.Length - 1);
				}
			}
			// Kept in step with domain and name, because CompareTo reads this field directly.
			uniqueName = domain + "\\" + name;
		}

		private bool HasNonPrintCharacters(string stringToTest)
		{
			char[] chars = stringToTest.ToCharArray();
			for (int i = 0; i < chars.Length; i++)
			{
				// Any char below 0x20, tab and newline included, counts as non-printing.
				if (chars[i] < 0x20)
				{
					return true;
				}
			}
			return false;
		}

		#endregion
		#region IComparable Members

		/// <summary>
		/// Compares case-insensitively, so "CORP\Ann" equals "corp\ann".
		/// </summary>
		public int CompareTo(object obj)
		{
			if (!(obj is AdObject))
			{
				throw new ArgumentException("Incorrect object type.");
			}
			AdObject adObject = (AdObject)obj;
			return string.Compare(uniqueName, adObject.uniqueName, true);
		}

		#endregion
	}
}
