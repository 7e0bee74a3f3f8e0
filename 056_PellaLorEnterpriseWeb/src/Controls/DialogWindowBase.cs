#region Using Directives
using System;
using System.Collections.Specialized;
using System.Text;
using System.Web.UI;

using PellaLor.Common.Security;
using PellaLor.Enterprise.Web.Text;
#endregion

namespace PellaLor.Enterprise.Web.Controls
{
	/// <summary>
	/// Base of the dialog windows: a control on the calling page that builds the script opening
	/// its dialog page (a DialogPage served through DialogHandlerFactory) in a popup window, and
	/// raises DialogClosed with the results that the dialog page hands back when it closes
	/// (PellaLor_DialogWindow_DoDialogPostBack, called by DialogPage.Close).
	/// </summary>
	public abstract class DialogWindowBase : Control, IPostBackEventHandler
	{
		protected const string scriptKey = "PellaLor.Enterprise.Web.Controls.DialogWindowBase";

		/// <summary>
		/// Default texts of the "DialogWindowBase" text section that the dialogs read: 0 the save
		/// button, 1 the cancel button, 5 the choose button.
		/// </summary>
		public static readonly string[] TEXT = { "Save", "Cancel", null, null, null, "Choose" };

		/// <summary>
		/// Raised on the postback that the closing dialog page causes, with its results.
		/// </summary>
		public event DialogResultEventHandler DialogClosed;

		/// <summary>
		/// The language of the dialog's texts; DEFAULT_LANGUAGE when not set.
		/// </summary>
		public virtual int LanguageID
		{
			get
			{
				object o = ViewState["LanguageID"];
				return (o == null) ? TextResourceBase.DEFAULT_LANGUAGE : Convert.ToInt32(o);
			}
			set
			{
				ViewState["LanguageID"] = value;
			}
		}

		/// <summary>
		/// The value of DialogHandlerFactory.HandlerNameKey in the dialog's URL, which names the
		/// dialog page the handler factory creates.
		/// </summary>
		public virtual string HandlerNameValue
		{
			get
			{
				object o = ViewState["HandlerNameValue"];
				return (o == null) ? "" : (string)o;
			}
			set
			{
				ViewState["HandlerNameValue"] = value;
			}
		}

		/// <summary>
		/// Whether the closing dialog posts this page back (raising DialogClosed); true when not set.
		/// The dialog page can change it (PellaLor_DialogWindow_SetDoPostBack_State).
		/// </summary>
		public virtual bool ShouldPostback
		{
			get
			{
				object o = ViewState["ShouldPostback"];
				return (o == null) ? true : (bool)o;
			}
			set
			{
				ViewState["ShouldPostback"] = value;
			}
		}

		/// <summary>
		/// Whether the popup window has scrollbars.
		/// </summary>
		public virtual bool Scrollbars
		{
			get
			{
				object o = ViewState["Scrollbars"];
				return (o == null) ? false : (bool)o;
			}
			set
			{
				ViewState["Scrollbars"] = value;
			}
		}

		/// <summary>
		/// Whether the popup window can be resized.
		/// </summary>
		public virtual bool Resizable
		{
			get
			{
				object o = ViewState["Resizable"];
				return (o == null) ? false : (bool)o;
			}
			set
			{
				ViewState["Resizable"] = value;
			}
		}

		/// <summary>
		/// Gets the client-side script to open the dialog window. This must be overridden in subclasses.
		/// </summary>
		public abstract string GetDialogOpenScript();

		/// <summary>
		/// The window features every dialog starts from (no browser bars, Scrollbars and Resizable);
		/// subclasses add height and width.
		/// </summary>
		protected virtual NameValueCollection GetStandardFeatures()
		{
			NameValueCollection features = new NameValueCollection();
			features["toolbar"] = "no";
			features["location"] = "no";
			features["directories"] = "no";
			features["status"] = "no";
			features["menubar"] = "no";
			features["scrollbars"] = Scrollbars ? "yes" : "no";
			features["resizable"] = Resizable ? "yes" : "no";
			return features;
		}

		/// <summary>
		/// The script that opens url in a popup with the given features:
		/// PellaLor_DialogWindow_Open('url','target','features',postback). The query of url is
		/// encrypted (the dialog pages read it decrypted, DialogPage.SecureQueryString); url is the
		/// first quoted argument.
		/// </summary>
		protected virtual string GetDialogOpenScript(string url, NameValueCollection features)
		{
			StringBuilder featureList = new StringBuilder();
			foreach (string key in features)
			{
				if (featureList.Length != 0)
					featureList.Append(',');
				featureList.Append(key).Append('=').Append(features[key]);
			}

			return "PellaLor_DialogWindow_Open('" + Cryptography.EncryptUrl(url) + "','" + UniqueID + "','" + featureList.ToString() + "'," + (ShouldPostback ? "true" : "false") + ")";
		}

		protected virtual void OnDialogClosed(DialogResultEventArgs e)
		{
			if (DialogClosed != null)
				DialogClosed(this, e);
		}

		/// <summary>
		/// The dialog page's results arrive as the event argument.
		/// </summary>
		public void RaisePostBackEvent(string eventArgument)
		{
			OnDialogClosed(new DialogResultEventArgs(eventArgument));
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			// the page's __doPostBack, which the closing dialog calls through the script below
			Page.ClientScript.GetPostBackEventReference(this, String.Empty);

			if (!ASPNetHelper.IsClientScriptBlockRegistered(Page, scriptKey))
			{
				ASPNetHelper.RegisterClientScriptBlock(Page, scriptKey,
					"<script language='javascript' type='text/javascript' >\r\n" +
					"<!--\r\n" +
					"var PellaLor_DialogWindow_Target = null;\r\n" +
					"var PellaLor_DialogWindow_DoPostBack_State = true;\r\n" +
					"function PellaLor_DialogWindow_Open(url, target, features, doPostBack) {\r\n" +
					"\tPellaLor_DialogWindow_Target = target;\r\n" +
					"\tPellaLor_DialogWindow_DoPostBack_State = doPostBack;\r\n" +
					"\tvar dialog = window.open(url, '_blank', features);\r\n" +
					"\tif ( dialog != null ) dialog.focus();\r\n" +
					"}\r\n\r\n" +
					"function PellaLor_DialogWindow_SetDoPostBack_State(newState) {\r\n" +
					"\tPellaLor_DialogWindow_DoPostBack_State = newState;\r\n" +
					"}\r\n\r\n" +
					"function PellaLor_DialogWindow_DoDialogPostBack(results) {\r\n" +
					"\tif ( PellaLor_DialogWindow_Target != null && PellaLor_DialogWindow_DoPostBack_State ) {\r\n" +
					"\t\t__doPostBack(PellaLor_DialogWindow_Target, results == null ? '' : results);\r\n" +
					"\t}\r\n" +
					"}\r\n" +
					"// -->\r\n" +
					"</script>");
			}
		}
	}
}
