namespace PellaLor.Enterprise.UserDirectory.Helper
{
	using System;
	using System.Xml.Serialization;

	/// <summary>
	/// Contains a key/value pair of a directory property.
	/// </summary>
	public class AdProperty : IComparable
	{
		// ------------------------------------------------------------------------

		/// <summary>
		/// The key Property.
		/// </summary>
		private string key;

		/// <summary>
		/// The value Property.
		/// </summary>
		private string value;

		// ------------------------------------------------------------------------

		/// <summary>
		/// Property for the Key attribute
		/// </summary>
		[XmlAttribute]
		public string Key
		{
			set { key = value; }
			get { return key; }
		}

		/// <summary>
		/// Property for the Value attribute
		/// </summary>
		[XmlAttribute]
		public string Value
		{
			set { this.value = value; }
			get { return this.value; }
		}

		// ----------------------------------------------------------------------------
		// METHODS
		// ----------------------------------------------------------------------------

		/// <summary>
		/// Constructor of the AdProperty class.
		/// </summary>
		public AdProperty()
		{
			this.key = string.Empty;
			this.value = string.Empty;
		}

		/// <summary>
		/// Constructor of the AdProperty class.
		/// </summary>
		/// <param name="key">Property key</param>
		/// <param name="value">Property value</param>
		public AdProperty(string key, string value)
		{
			this.key = key;
			this.value = value;
		}

		/// <summary>
		/// Checks whether this object equals object obj.
		/// </summary>
		public override bool Equals(object obj)
		{
			// A non-AdProperty argument, including null, throws rather than returning false.
			if (!(obj is AdProperty))
			{
				throw new ArgumentException("Incorrect object type.");
			}

			// Equal means same key ignoring case; values are not compared.
			return CompareTo(obj) == 0;
		}

		/// <summary>
		/// Returns the hash code of the object.
		/// </summary>
		public override int GetHashCode()
		{
			// This hash is per instance, so two properties that are equal by key usually hash
			// differently; hashed lookups will not find them by key.
			return base.GetHashCode();
		}

		/// <summary>
		/// Compares this object to object obj.
		/// </summary>
		/// <returns>Comparison value showing the relations.</returns>
		public int CompareTo(object obj)
		{
			if (!(obj is AdProperty))
			{
				throw new ArgumentException("Incorrect object type.");
			}

			// Case-insensitive key order gives the sort order and the equality used by Contains,
			// IndexOf and Remove in the collection.
			return String.Compare(key, ((AdProperty) obj).key, true);
		}
	}
}
