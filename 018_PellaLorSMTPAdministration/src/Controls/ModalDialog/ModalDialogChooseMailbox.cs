/*
 * Shows a paged grid of the users in the dialog's UsergroupID, each with a radio button, and
 * closes with the chosen user's ID as a string. The selection is kept in ViewState as a string so
 * that it survives postbacks and paging. The pager and choose-button handlers copy the grid's
 * radio choice into ViewState before they act. Rebinding is not done in those handlers: they, or
 * the first open, set a flag that OnPreRender reads, so the grid binds once per request after all
 * events have run.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Data;
using PellaLor.Common.Resources.Text;
using PellaLor.SMTP.Resources.Text;
using PellaLor.SMTP.Administration.Controls.Data;

namespace PellaLor.SMTP.Administration.Controls.ModalDialog
{
	public sealed class ModalDialogChooseMailbox : SecureModalDialog, ISMTPTextSection
	{
		private const int DEFAULT_WIDTH_IN_PIXELS				= 720;
		private const int DEFAULT_HEIGHT_IN_PIXELS				= 455;
		private const string TEXT_SECTION						= "SMTPModalDialogSelectMailbox";
		private const int TextIDChooseMailbox					= 0;

		/// <summary>
		/// Count of entries on a page (size of a page) in the datagrid
		/// </summary>
		private const int _pageSize								= 10;

		/// <summary>
		/// Fallback text, indexed by TextIDChooseMailbox, passed to TextResource.GetText for both
		/// the button label and the title.
		/// </summary>
		private static readonly string[] TEXT					= {
																	"Choose mailbox"
																};
		private DataGridChooseMailbox _dgMailboxes;
		private DataPager _pagerMailboxes;
		private ExImageButton _btnChooseUser;
		private ExImageButton _btnCancel;
		/// <summary>
		/// Starts false on every request and becomes true only when the first open, a page change
		/// or an empty choice asks for a rebind.
		/// </summary>
		private bool _doDataBind								= false;

		public ModalDialogChooseMailbox()
		{
			Width												= Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
			Height												= Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
		}

		private bool DoDataBind
		{
			get
			{
				return _doDataBind;
			}
			set
			{
				_doDataBind										= value;
			}
		}

		protected override void BuildPage()
		{
			_dgMailboxes										= new DataGridChooseMailbox();
			_dgMailboxes.ID										= "_dgMailboxes";
			_pagerMailboxes										= new DataPager();
			_pagerMailboxes.ID									= "_pagerMailboxes";
			_pagerMailboxes.PageInfoText						= CommonPhrases.GetText(LanguageID, 59);
			_pagerMailboxes.Command								+= PagerMailboxes_PageChanged;

			_btnChooseUser										= new ExImageButton();
			_btnChooseUser.ID									= "_btnChooseUser";
			_btnChooseUser.Text									= TextResource.GetText(LanguageID, TEXT_SECTION, TextIDChooseMailbox, TEXT[TextIDChooseMailbox]);
			_btnChooseUser.Click								+= _btnChooseUser_Click;

			_btnCancel											= new ExImageButton();
			_btnCancel.ID										= "_btnCancel";
			_btnCancel.Text										= CommonPhrases.GetText(LanguageID, 1);
			_btnCancel.Click									+= _btnCancel_Click;

			// Only the first open binds automatically. Ordinary postbacks keep the grid as it was
			// unless a handler sets DoDataBind.
			if (InitializeDialog)
			{
				DoDataBind										= true;
			}

			Title												= TextResource.GetText(LanguageID, TEXT_SECTION, TextIDChooseMailbox, TEXT[TextIDChooseMailbox]);

			// Building the page
			Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\">"));
			// Title is set just above, and this header markup uses it, so the two steps must stay
			// in this order.
			Controls.Add(new LiteralControl("<tr><td class=\"WorkSpaceHeaderTxt\" style=\"padding:4px;\">" + Title + "</td></tr>"));
			Controls.Add(new LiteralControl("<tr><td height=\"9\" style=\"height:9px;background-image:url('/images/hdot.gif');background-repeat:repeat-x;\"><img height=\"9\" src=\"/images/tdot.gif\" style=\"border-width:0px;\"/></td></tr>"));
			Controls.Add(new LiteralControl("<tr><td>"));
			Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\">"));
			Controls.Add(new LiteralControl("<tr><td style=\"white-space:nowrap;\">"));
			Controls.Add(_dgMailboxes);
			Controls.Add(new LiteralControl("</td></tr><tr><td style=\"white-space:nowrap;\">"));
			Controls.Add(_pagerMailboxes);

			Controls.Add(new LiteralControl("</td></tr>"));
			Controls.Add(new LiteralControl("</table></td></tr>"));

			// Bottom buttons
			RightBottomCell.Controls.Add(_btnChooseUser);
			RightBottomCell.Controls.Add(new LiteralControl("&nbsp;"));
			RightBottomCell.Controls.Add(_btnCancel);
			// Closes the outer table opened first. The buttons go into the base dialog's
			// RightBottomCell rather than into this markup.
			Controls.Add(new LiteralControl("</table>"));
		}

		private void _btnCancel_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void _btnChooseUser_Click(object sender, EventArgs e)
		{
			// This must run first so that a radio chosen on the current page is stored before
			// SelectedMailbox is read.
			UpdateSelectedMailbox();
			// An unselected or unparsable choice gives Guid.Empty and so an empty string. The
			// dialog then stays open and rebinds instead of closing.
			string uniqueUserID									= SelectedMailbox == Guid.Empty ? string.Empty : SelectedMailbox.ToString();
			if (uniqueUserID != null && uniqueUserID.Length != 0)
			{
				// This calls the base Close directly, so this class's override, which clears
				// Controls, is not used on this path.
				base.Close(uniqueUserID);
			}
			else
			{
				DoDataBind										= true;
			}
		}

		private void PagerMailboxes_PageChanged(object sender, CommandEventArgs e)
		{
			UpdateSelectedMailbox();
			// The pager argument is a 1-based page number and the grid index is 0-based. For
			// example, argument "3" gives grid page 2 and pager index 3.
			int newPageIndex									= Convert.ToInt32(e.CommandArgument);
			_dgMailboxes.CurrentPageIndex						= newPageIndex - 1;
			_pagerMailboxes.CurrentIndex						= newPageIndex;
			DoDataBind											= true;
		}

		private void BindData()
		{
			// Paging is set up only while the grid's PageSize differs from 10, which in practice
			// is the first bind. That bind also resets to page 0, and later binds keep the page
			// index set by the pager.
			if (_dgMailboxes.PageSize != _pageSize)
			{
				_dgMailboxes.AllowPaging						= true;
				_dgMailboxes.PagerStyle.PageButtonCount			= _pageSize;
				_dgMailboxes.PageSize							= _pageSize;
				_dgMailboxes.CurrentPageIndex					= 0;
			}
			// The user list is fetched again from CacheManager on every bind and filtered to this
			// dialog's usergroup.
			_dgMailboxes.DataSource								= CacheManager.GetUserList(true).GetUsergroupUsers(UsergroupID);
			_dgMailboxes.DataBind();
			// This is copied after DataBind because the grid's PageCount is only known once the
			// data has been bound.
			_pagerMailboxes.PageCount							= _dgMailboxes.PageCount;
			// Writes the remembered choice back into the grid so that a selection made on another
			// page is still shown after paging.
			_dgMailboxes.RadioButtonEnabled						= SelectedMailbox.ToString();
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			// Binding is done here rather than in the handlers because click and command events
			// fire before PreRender, so the flag and page index are final by now.
			if (DoDataBind)
			{
				BindData();
			}
		}

		public override void Close(string result)
		{
			// Removes the dialog's child controls before the base class handles closing.
			Controls.Clear();
			base.Close(result);
		}


		private Guid SelectedMailbox
		{
			get
			{
				// A missing, empty or malformed value yields Guid.Empty. The parse exception is
				// swallowed, so the getter never throws.
				String str										= ViewState["SelectedMailbox"] as string;
				Guid id											= Guid.Empty;
				if (!string.IsNullOrEmpty(str))
				{
					try
					{
						id										= new Guid(str);
					}
					catch
					{ }
				}
				return id;
			}
			set
			{
				ViewState["SelectedMailbox"]					= value.ToString();
			}
		}

		private void UpdateSelectedMailbox()
		{
			// An empty grid selection leaves the stored value untouched, so a choice made on an
			// earlier page is kept while paging. Malformed IDs are ignored.
			string sid											= _dgMailboxes.RadioButtonEnabled;
			if (!string.IsNullOrEmpty(sid))
			{
				try
				{
					SelectedMailbox								= new Guid(sid);
				}
				catch
				{
				}
			}
		}
	}
}
