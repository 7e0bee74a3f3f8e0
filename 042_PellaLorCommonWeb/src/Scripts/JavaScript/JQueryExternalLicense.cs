/*
 * Supplies the attribution text for the bundled jQuery library through IExternalLicense. The
 * property always returns the same fixed string.
 */
#region Imports

using PellaLor.Common.Resources;
using PellaLor.Common.IO.Serialization;

#endregion

namespace PellaLor.Common.Web.Scripts.JavaScript {
	/// <summary>
	/// jQuery external license.
	/// </summary>
	public struct JQueryExternalLicense: IExternalLicense {
		#region IExternalLicense Members

		/// <summary>
		/// Gets the license text of the external JavaScript.
		/// </summary>
		public string LicenseText {
			get {
				return "This product uses jQuery|BR|jQuery is Copyright (c) 2008 John Resig and licensed under MIT";
			}
		}
		#endregion
	}
}
