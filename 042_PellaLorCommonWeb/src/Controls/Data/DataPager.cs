using System;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace PellaLor.Common.Web.Controls.Data
{
	/// <summary>
	/// The page links under a <see cref="DataGrid"/> or <see cref="ExDataGrid"/> whose own pager is hidden: "PageInfoText 1 2 [3] 4 ..."
	/// with pages counted from 1. A click raises <see cref="Command"/> with the chosen page number as CommandArgument; the page
	/// then sets the grid's CurrentPageIndex (number - 1) and <see cref="CurrentIndex"/>, and after binding copies the grid's
	/// PageCount into <see cref="PageCount"/>.
	/// </summary>
	public class DataPager : WebControl, IPostBackEventHandler
	{
		/// <summary>The CommandName of the <see cref="Command"/> event.</summary>
		public const string COMMAND_NAME = "Page";

		/// <summary>The most page links shown at once; the pages beyond are reached through the first/last links and "...".</summary>
		public const int MAX_PAGE_LINKS = 10;

		/// <summary>Raised when a page link is clicked; CommandArgument is the page number (from 1) as a string.</summary>
		public event CommandEventHandler Command;

		/// <summary>
		/// Creates a pager rendered as a span.
		/// </summary>
		public DataPager()
			: base(HtmlTextWriterTag.Span)
		{
		}

		/// <summary>
		/// Gets or sets the current page, counted from 1 (kept in the view state; 1 by default).
		/// </summary>
		public int CurrentIndex
		{
			get
			{
				object value = ViewState["CurrentIndex"];
				return value != null ? (int)value : 1;
			}
			set { ViewState["CurrentIndex"] = value; }
		}

		/// <summary>
		/// Gets or sets the number of pages (kept in the view state; 0 by default).
		/// </summary>
		public int PageCount
		{
			get
			{
				object value = ViewState["PageCount"];
				return value != null ? (int)value : 0;
			}
			set { ViewState["PageCount"] = value; }
		}

		/// <summary>
		/// Gets or sets the text in front of the page links, e.g. "Page".
		/// </summary>
		public string PageInfoText
		{
			get
			{
				object value = ViewState["PageInfoText"];
				return value != null ? (string)value : String.Empty;
			}
			set { ViewState["PageInfoText"] = value; }
		}

		/// <summary>
		/// The first and last page number of the links shown: at most <see cref="MAX_PAGE_LINKS"/> pages, the current page
		/// (clamped to 1..pageCount) in the middle of them where the ends allow. first &gt; last when there are no pages.
		/// </summary>
		internal static void GetPageRange(int currentIndex, int pageCount, out int first, out int last)
		{
			if (pageCount <= 0)
			{
				first = 1;
				last = 0;
				return;
			}
			int current = Math.Max(1, Math.Min(currentIndex, pageCount));
			first = Math.Max(1, current - MAX_PAGE_LINKS / 2);
			last = Math.Min(pageCount, first + MAX_PAGE_LINKS - 1);
			first = Math.Max(1, last - MAX_PAGE_LINKS + 1);
		}

		#region IPostBackEventHandler Members

		/// <summary>
		/// A page link was clicked: raises <see cref="Command"/> with the page number. Arguments that are no page
		/// number between 1 and <see cref="PageCount"/> are ignored.
		/// </summary>
		public void RaisePostBackEvent(string eventArgument)
		{
			int page;
			if (!Int32.TryParse(eventArgument, NumberStyles.Integer, CultureInfo.InvariantCulture, out page) || page < 1 || page > PageCount)
				return;
			OnCommand(new CommandEventArgs(COMMAND_NAME, page.ToString(CultureInfo.InvariantCulture)));
		}

		#endregion

		/// <summary>
		/// Raises <see cref="Command"/>.
		/// </summary>
		protected virtual void OnCommand(CommandEventArgs e)
		{
			if (Command != null)
				Command(this, e);
		}

		/// <summary>
		/// Renders the info text and the page links; nothing when there is at most one page.
		/// </summary>
		protected override void RenderContents(HtmlTextWriter writer)
		{
			int pageCount = PageCount;
			if (pageCount <= 1)
				return;

			int current = Math.Max(1, Math.Min(CurrentIndex, pageCount));
			int first;
			int last;
			GetPageRange(current, pageCount, out first, out last);

			if (PageInfoText.Length > 0)
			{
				writer.WriteEncodedText(PageInfoText);
				writer.Write("&nbsp;");
			}
			if (first > 1)
			{
				RenderPageLink(writer, 1, "1");
				if (first > 2)
					RenderPageLink(writer, first - 1, "...");
			}
			for (int page = first; page <= last; page++)
			{
				if (page == current)
				{
					writer.RenderBeginTag(HtmlTextWriterTag.B);
					writer.Write(page.ToString(CultureInfo.InvariantCulture));
					writer.RenderEndTag();
					writer.Write(" ");
				}
				else
				{
					RenderPageLink(writer, page, page.ToString(CultureInfo.InvariantCulture));
				}
			}
			if (last < pageCount)
			{
				if (last < pageCount - 1)
					RenderPageLink(writer, last + 1, "...");
				RenderPageLink(writer, pageCount, pageCount.ToString(CultureInfo.InvariantCulture));
			}
		}

		private void RenderPageLink(HtmlTextWriter writer, int page, string text)
		{
			string argument = page.ToString(CultureInfo.InvariantCulture);
			string href = Page != null
				? Page.ClientScript.GetPostBackClientHyperlink(this, argument)
				: "javascript:__doPostBack('" + UniqueID + "','" + argument + "')";
			writer.AddAttribute(HtmlTextWriterAttribute.Href, href);
			writer.RenderBeginTag(HtmlTextWriterTag.A);
			writer.WriteEncodedText(text);
			writer.RenderEndTag();
			writer.Write(" ");
		}
	}
}
