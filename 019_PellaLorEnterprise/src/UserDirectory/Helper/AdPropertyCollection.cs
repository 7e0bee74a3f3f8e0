namespace PellaLor.Enterprise.UserDirectory.Helper
{
	using System;
	using System.Xml.Serialization;

	/// <summary>
	/// Sortable collection of AdProperty objects.
	/// </summary>
	public class AdPropertyCollection : SortableCollection
	{
		/// <summary>
		///	Indexer for the AdPropertyCollection method
		/// </summary>
		public AdProperty this[int index]
		{
			get
			{
				// An entry that is not an AdProperty throws InvalidCastException.
				return (AdProperty) InnerList[index];
			}
		}

		// ----------------------------------------------------------------------

		/// <summary>
		/// Add method for the AdPropertyCollection class
		/// </summary>
		public int Add(AdProperty value)
		{
			return base.Add(value);
		}

		/// <summary>
		/// IndexOf method for the AdPropertyCollection class
		/// </summary>
		public int IndexOf(AdProperty value)
		{
			return base.IndexOf(value);
		}

		/// <summary>
		/// Finds a property by key alone; the probe has an empty value, because matching compares
		/// keys without regard to case.
		/// </summary>
		public int IndexOf(string value)
		{
			return this.IndexOf(new AdProperty(value, string.Empty));
		}

		/// <summary>
		/// Remove method for the AdPropertyCollection class
		/// </summary>
		public void Remove(AdProperty value)
		{
			base.Remove(value);
		}

		/// <summary>
		/// Contains method for the AdPropertyCollection class
		/// </summary>
		public bool Contains(AdProperty value)
		{
			return base.Contains(value);
		}

		/// <summary>
		/// True if any property has this key, ignoring case; the value is not compared.
		/// </summary>
		public bool Contains(string value)
		{
			return this.Contains(new AdProperty(value, string.Empty));
		}
	}
}
