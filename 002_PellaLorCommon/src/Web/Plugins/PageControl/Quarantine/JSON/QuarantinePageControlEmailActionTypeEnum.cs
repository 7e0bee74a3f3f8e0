/*
 * Quarantine page email actions numbered 1 to 4; the default 0 names none.
 */
using System.Web;


namespace PellaLor.Common.Web.Plugins.PageControl.Quarantine.JSON
{
	internal enum QuarantinePageControlEmailActionTypeEnum
	{
		View = 1,
		Delete = 2,
		Unlock = 3,
		Download = 4
	}
}
