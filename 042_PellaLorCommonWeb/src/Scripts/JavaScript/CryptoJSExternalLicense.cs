/*
 * Supplies the fixed attribution text for the bundled Crypto-JS script through IExternalLicense; a
 * |BR| marker separates its two sentences.
 */
using PellaLor.Common.Resources;

namespace PellaLor.Common.Web.Scripts.JavaScript
{
	/// <summary>
	/// Summary description for CryptoJSExternalLicense.
	/// </summary>
	public struct CryptoJSExternalLicense : IExternalLicense
	{
		public string LicenseText
		{
			get { return "This product uses parts of Crypto-JS|BR|Crypto-JS is Copyright (c) 2009, John Doe. All rights reserved"; }
		}
	}
}
