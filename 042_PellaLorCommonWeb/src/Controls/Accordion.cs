/*
 * Renders a collapsible list of titled HTML sections as one literal block and hands it to the
 * jQuery UI accordion widget on the client. Callers queue sections with AddHTMLContent.
 * CreateChildControls adds an empty literal. OnPreRender fills that literal with a wrapping div
 * holding an h3/div pair per queued entry, then passes a document-ready script to
 * ASPNetHelper.RegisterClientScriptBlock, keyed by the outer client id. Sections are held only in
 * a field, not in view state, so they must be added on every request, and before pre-render, to
 * appear.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace PellaLor.Common.Web.Controls
{
	public class Accordion : JQueryUIControl
	{
		#region Constants

		/// <summary>
		/// Width used when none is stored in view state; Unit.Percentage(100) renders as 100%.
		/// </summary>
		private const double DEFAULT_WIDTH_IN_PERCENT = 100;

		#endregion

		#region Data Structures (Fields)

		private LiteralControl _litDiv;
		/// <summary>
		/// Sections in the order they were added, which is also the order they are emitted.
		/// </summary>
		private readonly List<ContentEntry> _contentList = new List<ContentEntry>();

		#endregion

		#region Nested Classes

		private struct ContentEntry
		{
			#region Public Constructors

			internal ContentEntry(string title, string content, bool expand)
			{
				Title = title;
				Content = content;
				Expand = expand;
			}

			#endregion

			#region Data Fields

			internal readonly string Title;
			internal readonly string Content;
			internal readonly bool Expand;
			#endregion
		}

		#endregion

		#region Properties

		public Unit Width
		{
			get
			{
				// Reading from view state keeps a width set in markup or code across postbacks.
				object obj = ViewState["width"];
				if (obj == null)
				{
					return Unit.Percentage(DEFAULT_WIDTH_IN_PERCENT);
				}
				return (Unit)obj;
			}
			set
			{
				ViewState["width"] = value;
			}
		}

		#endregion

		#region Methods (Functions)

		public void AddHTMLContent(string title, string htmlContent)
		{
			AddHTMLContent(title, htmlContent, false);
		}

		public void AddHTMLContent(string title, string htmlContent, bool expand)
		{
			_contentList.Add(new ContentEntry(title, htmlContent, expand));
		}

		protected override void CreateChildControls()
		{
			_litDiv = new LiteralControl();
			Controls.Add(_litDiv);

			base.CreateChildControls();
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			StringBuilder sb = new StringBuilder(1024 * 16);
			// Title and content are appended as given, without encoding, so both may carry markup.
			sb.AppendFormat("<div id=\"{0}\" style=\"width:{1};\">", OuterClientID, Width);
			foreach (ContentEntry contentEntry in _contentList)
			{
				sb.Append("<h3");
				if (contentEntry.Expand)
				{
					// The marker class is read by TogglePanelsCtrl's script, which clicks these
					// headers so their sections start open.
					sb.Append(" class=\"togglePanelExpand\"");
				}
				sb.Append("><a href=\"#\">");
				sb.Append(contentEntry.Title);
				sb.Append("</a></h3>");
				sb.Append("<div>");
				sb.Append(contentEntry.Content);
				sb.Append("</div>");
			}
			sb.Append("</div>");

			_litDiv.Text = sb.ToString();	

			ApplyJQueryUI();
		}

		/// <summary>
		/// Overridable so a subclass can give its wrapper its own id; the same id names the div,
		/// the jQuery selector and the script key.
		/// </summary>
		protected virtual string OuterClientID { get { return ClientID + "_accordion"; } }

		protected virtual void ApplyJQueryUI()
		{
			string script = "<script type=\"text/javascript\">"
				+ "\n<!--"
				+ "\njQuery(document).ready(function(){jQuery('#" + OuterClientID + "').accordion({heightStyle:'content'});});"
				+ "\n// -->"
				+ "\n</script>";

			ASPNetHelper.RegisterClientScriptBlock(Page, OuterClientID, script);
		}
		#endregion
	}
}
