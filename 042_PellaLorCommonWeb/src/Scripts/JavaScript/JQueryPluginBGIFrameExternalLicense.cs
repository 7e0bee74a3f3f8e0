/*
 * Supplies the fixed attribution text for the bundled jQuery.bgiframe plugin through
 * IExternalLicense; a |BR| marker separates its two sentences.
 */
using PellaLor.Common.Resources;

namespace PellaLor.Common.Web.Scripts.JavaScript
{
	/// <summary>
	/// Summary description for JQueryPluginBGIFrameExternalLicense.
	/// </summary>
	public struct JQueryPluginBGIFrameExternalLicense : IExternalLicense
	{
		public string LicenseText
		{
			get { return "This product uses jQuery.bgiframe|BR|jQuery.BGIFrame is Copyright (c) 2006 Jane Roe and licensed under MIT"; }
		}
	}
}
