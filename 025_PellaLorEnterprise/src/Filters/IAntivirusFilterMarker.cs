namespace PellaLor.Enterprise.Filters
{
	/// <summary>
	/// Summary for IAntivirusFilterMarker.
	/// </summary>
	public interface IAntivirusFilterMarker
	{
        /// <summary>
        /// Gets or sets a value indicating whether the filter has a valid license.
        /// </summary>
        /// <value>
        /// <c>true</c> if the filter has a valid license; otherwise <c>false</c>.
        /// </value>
        bool HasValidLicense { get; set;  }
	}
}
