/*
 * Declares a public class whose only member is a protected HtmlForm field named form1.
 */
using System.Resources;
using Microsoft.Win32;

namespace PellaLor.SMTP.Administration.Build
{
	public class GetTextResource
	{
		protected System.Web.UI.HtmlControls.HtmlForm form1;

	}
}
