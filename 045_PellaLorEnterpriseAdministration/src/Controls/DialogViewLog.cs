/*
 * Builds the client script that opens a log-view dialog page through the dialog handler factory.
 * The script carries an optional title, a fixed 600 by 400 window and two URL parameters that the
 * client fills in. Settings live in view state and fall back to defaults when unset.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PellaLor.Enterprise.Web.Controls;
using PellaLor.Enterprise.Web.Text;

namespace PellaLor.Enterprise.Administration.Controls
{
	public class DialogViewLog : DialogWindowBase 
	{
		/// <summary>
		/// Postback from the dialog is off by default.
		/// </summary>
		public DialogViewLog()
		{
			ShouldPostback		= false;
		}

		#region Protected Properties
		/// <summary>
		/// Reads back an empty string when unset, so an unset title adds nothing to the URL.
		/// </summary>
		public virtual string Title 
		{
			get 
			{
				Object obj = ViewState["Title"];
				return ( ( obj == null ) ? "" : (string) obj);
			}
			set 
			{
				ViewState["Title"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the height of the dialog window.
		/// </summary>
		[
		BindableAttribute(true),
		CategoryAttribute("Dialog"),
		DefaultValueAttribute(typeof(Unit), ""),
		DescriptionAttribute("Gets or sets the height of the dialog window.")
		]
		public virtual Unit WindowHeight
		{
			get
			{
				// Unit.Empty when nothing has been stored.
				object value = ViewState["WindowHeight"];
				if (value != null)
					return (Unit) value;
				return Unit.Empty;
			}

			set
			{
				ViewState["WindowHeight"] = value;
			}
		}
		/// <summary>
		/// Gets or sets the width of the dialog window.
		/// </summary>
		[
		BindableAttribute(true),
		CategoryAttribute("Dialog"),
		DefaultValueAttribute(typeof(Unit), ""),
		DescriptionAttribute("Gets or sets the width of the dialog window.")
		]
		public virtual Unit WindowWidth
		{
			get
			{
				object value = ViewState["WindowWidth"];
				if (value != null)
					return (Unit) value;
				return Unit.Empty;
			}

			set
			{
				ViewState["WindowWidth"] = value;
			}
		}	
		#endregion

		#region DialogWindowBase Overrides
		public override int LanguageID
		{
			get
			{
				// A stored value of any convertible type is read through Convert.ToInt32; unset
				// falls back to the default language.
				object value = ViewState["LanguageID"];
				if (null != value)
				{
					return Convert.ToInt32(value);
				}
				return TextResourceBase.DEFAULT_LANGUAGE;
			}
			set
			{
				ViewState["LanguageID"] = value;
			}
		}

		public override String HandlerNameValue
		{
			get
			{
				object value = ViewState["HandlerNameValue"];
				if (null != value)
				{
					return (string) value;
				}
				// Default handler value, naming the dialog page to serve.
				return "DialogViewLogPage";
			}
			set
			{
				ViewState["HandlerNameValue"] = value;
			}
		}
		public override String GetDialogOpenScript()
		{
			// The factory is ensured before HandlerName and HandlerNameKey are read.
			DialogHandlerFactory.EnsureHandlerFactory();

			StringBuilder sb = new StringBuilder();
			sb.Append("~/");
			sb.Append(DialogHandlerFactory.HandlerName);
			sb.Append("?");
			sb.Append(DialogHandlerFactory.HandlerNameKey);
			sb.Append("=");
			sb.Append(this.HandlerNameValue);
			// Gives "~/<HandlerName>?<key>=<value>", resolved against the application path.
			string url = this.ResolveUrl(sb.ToString());

			// Add title if not null
			if (null != Title)
				if (Title.Length > 0)
				{
					sb.Append("&title=");
					sb.Append(System.Web.HttpUtility.UrlEncode(Title));
					// Resolved again from the full builder so the encoded title is included.
					url = this.ResolveUrl(sb.ToString());
				}

			// Set window feature
			NameValueCollection features = GetStandardFeatures();
			// Fixed size, 400 high and 600 wide, set as both outer and inner dimensions.
			int winHeight = 400;
			features["height"] = winHeight.ToString();
			features["innerHeight"] = winHeight.ToString();
			features["width"] = "600";
			features["innerWidth"] = "600";
			this.Scrollbars = true;
			url = GetDialogOpenScript(url, features);
			
			// Add variable parameters used by client when filling in the url.
			int endofFeature = url.IndexOf("('") + 2;
			int startofFeature = url.IndexOf("'", endofFeature);
			url = url.Insert(startofFeature, "&logdate=|LOGDATE|&logtype=|LOGTYPE|");

			return url;
		}
		#endregion
	}
}
