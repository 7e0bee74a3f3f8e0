#region Using Directives
using System;
using System.Web.UI;
#endregion

namespace PellaLor.Enterprise.Web.Controls
{
	/// <summary>
	/// Link, with its content as children, that opens the dialog window named by DialogToOpen.
	/// </summary>
	[ParseChildren(false), PersistChildren(true)]
	public class DialogOpenLink : DialogOpenCtrl
	{
		protected override HtmlTextWriterTag TagKey
		{
			get { return HtmlTextWriterTag.A; }
		}

		/// <summary>
		/// The href runs the dialog's open script; a disabled link, or one without a dialog, gets "#".
		/// </summary>
		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			string script = Enabled ? GetDialogOpenScript() : "";
			writer.AddAttribute(HtmlTextWriterAttribute.Href, (script.Length != 0) ? "javascript:" + script + "void(0);" : "#");
			AddAttributesToRenderBase(writer);
		}

		/// <summary>
		/// The web control's own attributes (ID, style, CSS class …), for subclasses that write
		/// the href themselves.
		/// </summary>
		protected void AddAttributesToRenderBase(HtmlTextWriter writer)
		{
			base.AddAttributesToRender(writer);
		}
	}
}
