/*
 * Returns, through IExternalLicense, a fixed notice for an editor library it uses, with a |BR|
 * marker before where its source is available.
 */
using PellaLor.Common.Resources;

namespace PellaLor.Common.Web.Scripts.JavaScript
{
	public struct TinyMCEExternalLicense : IExternalLicense
	{
		#region IExternalLicense Members

		public string LicenseText
		{
			get
			{
				return "This product uses the TinyMCE library|BR|TinyMCE is is licenced under LGPL ; the source code is available here: http://download.vendor.example/download/enterprise/opensource/PellaLor.Common.OpenSource.zip";
			}
		}

		#endregion
	}
}
