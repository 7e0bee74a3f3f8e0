namespace PellaLor.Enterprise.Administration
{
	/// <summary>
	/// Common values.
	/// </summary>
	public class CommonValues
	{
		/// <summary>
		/// The current count of users.
		/// </summary>
		public const string USERCOUNT = "7,330,000";


		/// <summary>
		/// The current count of countries.
		/// </summary>
		public const string COUNTRYCOUNT = "227";


		/// <summary>
		/// The current count of companies the product is selling to.
		/// </summary>
		public const string COMPANYCOUNT = "23.000+";

		/// <summary>
		/// The private constructor stops instances from being made; the class only holds constants.
		/// </summary>
		private CommonValues()
		{
		}
	}
}
