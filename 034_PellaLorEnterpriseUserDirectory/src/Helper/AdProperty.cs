using System;
using System.Xml.Serialization;

namespace PellaLor.Enterprise.UserDirectory.Helper
{
	/// <summary>
	/// strongly-typed Ad Property.
	/// </summary>
	public class AdProperty : IComparable
	{
		/// <summary>
		/// The key is the identity: CompareTo and Equals ignore the value entirely.
		/// </summary>
		private string key;
		private string value;

		#region properties

		/// <summary>
		/// Gets and sets the Key of AdProperty.
		/// </summary>
		[XmlAttribute()]
		public string Key
		{
			get
			{
				return key;
			}
			set
			{
				key = value;
			}
		}

		/// <summary>
		/// Gets and sets the Value of AdProperty.
		/// </summary>
		[XmlAttribute()]
		public string Value
		{
			get
			{
				return value;
			}
			set
			{
				this.value = value;
			}
		}

		#endregion

		#region constructor

		public AdProperty()
		{
			this.key = string.Empty;
			this.value = string.Empty;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public AdProperty(string key, string value)
		{
			this.key = key;
			this.value = value;
		}

		#endregion
		#region public methods

		/// <summary>
		/// Determines whether two object instances are equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			// Throws on a foreign type instead of returning false. Two properties with the same
			// key and different values count as equal.
			if (!(obj is AdProperty))
			{
				throw new ArgumentException("Incorrect object type.");
			}
			return CompareTo(obj) == 0;
		}

		/// <summary>
		/// Returns the hashcode for this instance.
		/// </summary>
		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}

		#endregion

		#region IComparable Members

		public int CompareTo(object obj)
		{
			if (!(obj is AdProperty))
			{
				throw new ArgumentException("Incorrect object type.");
			}
			return string.Compare(key, ((AdProperty)obj).key, true);
		}

		#endregion
	}
}
