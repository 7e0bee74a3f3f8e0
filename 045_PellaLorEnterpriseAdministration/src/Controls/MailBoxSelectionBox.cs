/*
 * Renders a label, a dropdown of page sizes and an OK button in a one-row table, and keeps the
 * chosen row index in a browser cookie. FillDropDownList runs at the end of CreateChildControls,
 * so each build of the children refills the list and restores the index from the cookie. Clicking
 * OK writes the current index back to the cookie and passes subscribers the page size that
 * DisplayMailBoxesPerPage maps from that index.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Resources.Text;
using System.Globalization;

namespace PellaLor.Enterprise.Administration.Controls
{
	/// <summary>
	/// Defines a selection box to chose how many mailboxes there can be shown per page in the mailbox selection list
	/// </summary>
	public sealed class MailBoxSelectionBox : BaseControl
	{
		/// <summary>
		/// These five values become dropdown rows 0 to 4; the switch in DisplayMailBoxesPerPage
		/// repeats them by index, so both must change together.
		/// </summary>
		private static readonly string[] DEFAULT_ENTRY_LIST = {"10", "20", "30", "40", "50" };
		/// <summary>
		/// Returned for row 1 and as the fallback for any index the switch does not list.
		/// </summary>
		private const int DEFAULT_MAILBOXES_PER_PAGE = 20;	// DEFAULT_ENTRY_LIST[1]
		private const int DEFAULT_SELECTED_INDEX = 1;
		/// <summary>
		/// The cookie stores the dropdown row index, not the page size.
		/// </summary>
		private const string DEFAULT_COOKIE_NAME = "MailBoxShowedPagesIndex";

		private DropDownList _ddlPages;
		private LiteralControl _lcText;
		private ExImageButton _btnUpdate;

		/// <summary>
		/// Delegate defines the delegate used for the eventhandler triggered when the entries per page (index) was changed
		/// </summary>
		public delegate void OnMailboxSelectionBoxIndexChange(object sender, int entriesPerPage);
		/// <summary>
		/// Backing delegate for the event; the click handler below reads it directly to raise the
		/// event.
		/// </summary>
		private OnMailboxSelectionBoxIndexChange OnMailboxSelectionIndexChangeHandler;
		/// <summary>
		/// Delegate definition of the event containing the OnMailboxSelectionBoxIndexChange handler
		/// </summary>
		public event OnMailboxSelectionBoxIndexChange OnMailboxSelectionIndexChange
		{
			// Lock-free add: read the current delegate, combine, and swap it in only if the field
			// still holds the value that was read. If another thread changed it in between,
			// CompareExchange returns that newer value and the loop retries with it.
			add
			{
				OnMailboxSelectionBoxIndexChange handler = OnMailboxSelectionIndexChangeHandler;
				OnMailboxSelectionBoxIndexChange newHandler;
				do
				{
					newHandler = handler;
					OnMailboxSelectionBoxIndexChange desired = (OnMailboxSelectionBoxIndexChange)Delegate.Combine(newHandler, value);
					handler = System.Threading.Interlocked.CompareExchange<OnMailboxSelectionBoxIndexChange>(ref OnMailboxSelectionIndexChangeHandler, desired, handler);
				}
				while (handler != newHandler);
			}
			// Same compare-and-retry loop as add, using Delegate.Remove instead of Combine.
			remove
			{
				OnMailboxSelectionBoxIndexChange handler = OnMailboxSelectionIndexChangeHandler;
				OnMailboxSelectionBoxIndexChange newHandler;
				do
				{
					newHandler = handler;
					OnMailboxSelectionBoxIndexChange desired = (OnMailboxSelectionBoxIndexChange)Delegate.Remove(newHandler, value);
					handler = System.Threading.Interlocked.CompareExchange<OnMailboxSelectionBoxIndexChange>(ref OnMailboxSelectionIndexChangeHandler, desired, handler);
				}
				while (handler != newHandler);
			}
		}

		/// <summary>
		/// Fills out the dropdownlist with within the DEFAULT_ENTRY_LIST[] specified amounts
		/// </summary>
		private void FillDropDownList()
		{
			if (_ddlPages != null)
			{
				_ddlPages.Items.Clear();
				for (int i = 0, j = DEFAULT_ENTRY_LIST.Length; i != j; i++)
				{
					_ddlPages.Items.Add(new ListItem(DEFAULT_ENTRY_LIST[i]));
				}
				// Sixth row after the five numbers; as index 5 it maps to int.MaxValue in
				// DisplayMailBoxesPerPage.
				_ddlPages.Items.Add(new ListItem(CommonPhrases.GetText(base.LanguageID, 74)));
				int SelectedIndex = DEFAULT_SELECTED_INDEX;
				// Example: cookie "3" selects row 3 (40 per page). Cookie "9" or "abc" fails the
				// checks and falls back to row 1. With no cookie the index stays at its default of
				// 1.
				HttpCookie cookie = HttpContext.Current.Request.Cookies.Get(DEFAULT_COOKIE_NAME);
				if (cookie != null)
				{
					// TryParse overwrites SelectedIndex even when it fails, so the else branch
					// must put the default back.
					if(Int32.TryParse(cookie.Value, out SelectedIndex) && SelectedIndex >= 0 && SelectedIndex < _ddlPages.Items.Count)
					{
						_ddlPages.SelectedIndex = SelectedIndex;
					}
					else
					{
						SelectedIndex = 1;
					}
				}
				// Marks the chosen row as selected in every path, including when no cookie exists.
				_ddlPages.Items[SelectedIndex].Selected = true;
			}
		}
		
		/// <summary>
		/// Called by the ASP.NET framework to create the needed controls in this control.
		/// </summary>
		protected override void CreateChildControls()
		{
			base.CreateChildControls();
			_ddlPages = new DropDownList();
			_ddlPages.ID = "_ddlPages";
			_ddlPages.SelectedIndex = DEFAULT_SELECTED_INDEX;
			_lcText = new LiteralControl();
			_lcText.ID = "_lcText";
			_lcText.Text = CommonPhrases.GetText(base.LanguageID, 174) + ":";
			_btnUpdate = new ExImageButton();
			_btnUpdate.ID = "_btnUpdate";
			_btnUpdate.Click += new EventHandler(this._btnUpdate_Click);
			_btnUpdate.Text = CommonPhrases.GetText(base.LanguageID, CommonPhrases.OK);
			
			Controls.Add(new LiteralControl("<table cellspacing=\"0\" cellpadding=\"0\" style=\"border-width:0px;\">"));
			Controls.Add(new LiteralControl("<tr><td style=\"white-space:nowrap;vertical-align:middle;\">"));
			Controls.Add(_lcText);
			Controls.Add(new LiteralControl("</td><td style=\"white-space:nowrap;vertical-align:middle;\">&nbsp;"));
			Controls.Add(_ddlPages);
			Controls.Add(new LiteralControl("</td><td>&nbsp;"));
			Controls.Add(_btnUpdate);
			Controls.Add(new LiteralControl("</td></tr>"));
			Controls.Add(new LiteralControl("</table>"));
			FillDropDownList();
		}
		
		private void _btnUpdate_Click(object sender, EventArgs e)
		{
			try
			{
				// Invariant culture keeps the stored index a plain integer that the Int32.TryParse
				// in FillDropDownList can read back.
				HttpCookie cookie = new HttpCookie(DEFAULT_COOKIE_NAME, _ddlPages.SelectedIndex.ToString(CultureInfo.InvariantCulture));
				cookie.Expires = System.DateTime.Now.AddDays(30);
				HttpContext.Current.Response.Cookies.Add(cookie);
				// Any exception from writing the cookie or from a subscriber is caught below and
				// ignored.
				if (OnMailboxSelectionIndexChangeHandler != null)
					OnMailboxSelectionIndexChangeHandler(this, DisplayMailBoxesPerPage);
			}
			catch
			{
			}
		}
		/// <summary>
		/// Returns the value selected in the dropdownlist
		/// </summary>
		public int DisplayMailBoxesPerPage
		{
			get
			{
				// Ensures the dropdown exists before it is read; otherwise _ddlPages could be null
				// if the property is read before the children are built.
				EnsureChildControls();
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
					// Row 5 is the phrase row appended after the numbers.
					case 5:
						return int.MaxValue;
				}
				// Reached for any other index, such as -1 when nothing is selected.
				return DEFAULT_MAILBOXES_PER_PAGE;
			}
		}
	}
}
