#region Using directives

using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using PellaLor.Common.Resources.Text;
using PellaLor.Common.Threading;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;

using PellaLor.SMTP.Administration.Resources.Text;
using PellaLor.SMTP.Data.Schemas;
using PellaLor.SMTP.Resources.Text;

#endregion // Using directives

namespace PellaLor.SMTP.Administration.Controls
{
	/// <summary>
	/// Summary for the MailBoxSelectionBox control.
	/// </summary>
	public sealed partial class MailBoxSelectionBox : PellaLor.Common.Web.Controls.BaseControl
	{
		#region Constants

		/// <summary>
		/// Gets how many mailboxes to display per page.
		/// </summary>
		private const Int32 DEFAULT_MAILBOXES_PER_PAGE = 20;

		/// <summary>
		/// Gets the default index of the selection.
		/// </summary>
		private const Int32 DEFAULT_SELECTED_INDEX = 1;

		/// <summary>
		/// Gets the name of the cookie.
		/// </summary>
		private const String DEFAULT_COOKIE_NAME = "MailBoxShowedPagesIndex";

		/// <summary>
		/// Gets the default entry list.
		/// </summary>
		private static readonly String[] DEFAULT_ENTRY_LIST = new String[] { "10", "20", "30", "40", "50" };

		#endregion // Constants


		#region Fields

		private DropDownList	_ddlPages;
		private LiteralControl	_lcText;
		private ExImageButton	_btnUpdate;

		/// <summary>
		/// Holds the value indicating of the OnMailboxSelectionIndexChange event.
		/// </summary>
		private OnMailboxSelectionBoxIndexChange	mOnMailboxSelectionIndexChange;

		#endregion // Fields


		#region Events

		/// <summary>
		/// Event for when the page selection has been changed.
		/// </summary>
		public event OnMailboxSelectionBoxIndexChange OnMailboxSelectionIndexChange
		{
			add { this.mOnMailboxSelectionIndexChange = (OnMailboxSelectionBoxIndexChange)Delegate.Combine(this.mOnMailboxSelectionIndexChange, value); }
			remove { this.mOnMailboxSelectionIndexChange = (OnMailboxSelectionBoxIndexChange)Delegate.Remove(this.mOnMailboxSelectionIndexChange, value); }
		}

		#endregion // Events


		#region Private method implementations

		/// <summary>
		/// Adds the rows to the dropdownlist.
		/// </summary>
		private void FillDropDownList()
		{
			// Maybe it has not been properly initialized during the page lifecyle.
			if (this._ddlPages == null)
			{
				return;
			}

			this._ddlPages.Items.Clear();
			// The list has six entries: the five sizes and a final "show all" entry, so indexes 0
			// to 5 line up with the cases in DisplayMailBoxesPerPage.
			for (Int32 i = 0, nUpperBounds = DEFAULT_ENTRY_LIST.Length; i != nUpperBounds; i++)
			{
				this._ddlPages.Items.Add(new ListItem(DEFAULT_ENTRY_LIST[i]));
			}

			// This last entry is index 5, which DisplayMailBoxesPerPage maps to Int32.MaxValue so
			// every mailbox fits on one page.
			this._ddlPages.Items.Add(new ListItem(CommonPhrases.GetText(this.LanguageID, 74)));

			// The default is index 1, which is "20" and matches DEFAULT_MAILBOXES_PER_PAGE.
			Int32 nSelectedIndex = 1;

			HttpCookie httpCookie = HttpContext.Current.Request.Cookies.Get(DEFAULT_COOKIE_NAME);
			if (httpCookie != null)
			{
				// The cookie comes from the browser, so it is used only if it parses and falls
				// within 0 to Items.Count - 1. Any other value falls back to index 1, so the
				// indexer below never goes out of range.
				if (Int32.TryParse(httpCookie.Value, out nSelectedIndex) &&
					nSelectedIndex >= 0 &&
					nSelectedIndex < this._ddlPages.Items.Count)
				{
					this._ddlPages.SelectedIndex = nSelectedIndex;
				}
				else
				{
					nSelectedIndex = 1;
				}
			}
			// Selected is set on the item as well as SelectedIndex, so the choice holds even
			// though the list was just cleared and refilled.
			this._ddlPages.Items[nSelectedIndex].Selected = true;
		}

		#endregion // Private method implementations


		#region Method implementations

		/// <summary>
		/// Holds the createchildControls method.
		/// </summary>
		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			this._ddlPages						= new DropDownList();
			this._ddlPages.ID					= "_ddlPages";
			// This is set before any items exist. FillDropDownList sets the selection again once
			// the list is filled.
			this._ddlPages.SelectedIndex		= DEFAULT_SELECTED_INDEX;

			this._lcText						= new LiteralControl();
			this._lcText.ID						= "_lcText";
			this._lcText.Text					= CommonPhrases.GetText(this.LanguageID, 174) + ":";

			this._btnUpdate						= new ExImageButton();
			this._btnUpdate.ID					= "_btnUpdate";
			this._btnUpdate.Click				+= new EventHandler(this._btnUpdate_Click);
			this._btnUpdate.Text				= CommonPhrases.GetText(this.LanguageID, 5);

			this.Controls.Add(new LiteralControl("<table cellspacing=\"0\" cellpadding=\"0\" style=\"border-width:0px;\">"));
			this.Controls.Add(new LiteralControl("<tr><td style=\"white-space:nowrap;vertical-align:middle;\">"));
			this.Controls.Add(this._lcText);
			this.Controls.Add(new LiteralControl("</td><td style=\"white-space:nowrap;vertical-align:middle;\">&nbsp;"));
			this.Controls.Add(this._ddlPages);
			this.Controls.Add(new LiteralControl("</td><td>&nbsp;"));
			this.Controls.Add(this._btnUpdate);
			this.Controls.Add(new LiteralControl("</td></tr>"));
			this.Controls.Add(new LiteralControl("</table>"));

			// The list is filled only after the dropdown is in the Controls tree, so the cookie
			// value is applied to the control that posts back.
			this.FillDropDownList();
		}

		/// <summary>
		/// Occurs when the user click
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">Event arguments.</param>
		private void _btnUpdate_Click(object sender, EventArgs e)
		{
			try
			{
				// Update the cookie so we will remember how many rows to display on a page.
				HttpCookie httpCookie = new HttpCookie(
					DEFAULT_COOKIE_NAME,
					this._ddlPages.SelectedIndex.ToString());
				// The cookie lasts 30 days, so the choice survives between sessions until it
				// expires.
				httpCookie.Expires = DateTime.Now.AddDays(30);
				HttpContext.Current.Response.Cookies.Add(httpCookie);

				// And fire the event.
				if (this.mOnMailboxSelectionIndexChange != null)
				{
					// Handlers receive the page size, not the index. For example, index 5 gives
					// Int32.MaxValue.
					this.mOnMailboxSelectionIndexChange(this, this.DisplayMailBoxesPerPage);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Gets how many mailboxes to display per page.
		/// </summary>
		public Int32	DisplayMailBoxesPerPage
		{
			get
			{
				// This builds the child controls first if needed, so reading the property before
				// CreateChildControls has run does not find _ddlPages null.
				this.EnsureChildControls();

				switch (_ddlPages.SelectedIndex)
				{
					case 0:
						return 10;
					case 1:
						return DEFAULT_MAILBOXES_PER_PAGE;
					case 2:
						return 30;
					case 3:
						return 40;
					case 4:
						return 50;
					case 5:
						return Int32.MaxValue;
					default:
						// Any index outside 0 to 5, including -1 for no selection, gives 20.
						return DEFAULT_MAILBOXES_PER_PAGE;
				}
			}
		}
		#endregion // Method implementations
	}
}
