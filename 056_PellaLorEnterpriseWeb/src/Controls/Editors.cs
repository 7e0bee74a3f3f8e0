/*
 * Two parameterless editor classes that differ only in the type each hands to the ControlsEditor
 * base: any System.Web.UI.Control, or PopupWin.
 */
#region Using

using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Web.UI;

using DesignStuff = System.ComponentModel.Design;

#endregion Using

#pragma warning disable 1591

namespace PellaLor.Enterprise.Web.Controls
{
	public class AllControlsEditor : ControlsEditor
	{
		public AllControlsEditor()
			: base(typeof (System.Web.UI.Control))
		{
		}
	}

	public class PopupControlsEditor : ControlsEditor
	{
		public PopupControlsEditor()
			: base(typeof (PopupWin))
		{
		}
	}
}
