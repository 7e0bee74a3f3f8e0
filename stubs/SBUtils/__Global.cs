// Stands in for SecureBlackbox's SBUtils unit: the licence key the library is given before it is used.
namespace SBUtils
{
	/// <summary>
	/// The library's global functions: only the one the product calls.
	/// </summary>
	public static class __Global
	{
		private static string _licenseKey;

		/// <summary>
		/// Takes the licence key the library runs under; the library's functions are not in this stand-in, so the key
		/// is only kept.
		/// </summary>
		public static void SetLicenseKey(string key)
		{
			_licenseKey = key;
		}
	}
}
