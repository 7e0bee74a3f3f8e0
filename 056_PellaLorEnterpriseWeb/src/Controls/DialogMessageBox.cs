using System;
using System.Web;

namespace PellaLor.Enterprise.Web.Controls
{
	/// <summary>
	/// A dialog that shows a message (Title, Prompt) and reports its closing through DialogClosed, like the other
	/// dialog windows (the sender filter's administration opens it when an entered address is invalid). It needs no
	/// dialog page: the browser's own message box shows the text, and closing it posts back to this control.
	/// </summary>
	public class DialogMessageBox : DialogWindowBase
	{
		/// <summary>
		/// Gets or sets the title of the message.
		/// </summary>
		public virtual string Title
		{
			get
			{
				object value = ViewState["Title"];
				return value != null ? (string)value : "";
			}
			set { ViewState["Title"] = value; }
		}

		/// <summary>
		/// Gets or sets the message shown.
		/// </summary>
		public virtual string Prompt
		{
			get
			{
				object value = ViewState["Prompt"];
				return value != null ? (string)value : "";
			}
			set { ViewState["Prompt"] = value; }
		}

		/// <summary>
		/// The script that shows the message and then hands its closing to the page
		/// (PellaLor_DialogWindow_DoDialogPostBack, as a closing dialog page does).
		/// </summary>
		public override string GetDialogOpenScript()
		{
			string text = Title.Length > 0 ? Title + "\n\n" + Prompt : Prompt;
			return "PellaLor_DialogWindow_Target='" + UniqueID + "';PellaLor_DialogWindow_DoPostBack_State=" + (ShouldPostback ? "true" : "false")
				+ ";alert('" + HttpUtility.JavaScriptStringEncode(text) + "');PellaLor_DialogWindow_DoDialogPostBack('')";
		}
	}
}
