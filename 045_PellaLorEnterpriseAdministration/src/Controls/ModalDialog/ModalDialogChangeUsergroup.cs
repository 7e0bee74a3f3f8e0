/*
 * A modal dialog that lets the user choose a new usergroup from a list. OnInitializeDialog fills
 * the list with every usergroup except the global one and preselects the entry matching the
 * dialog's UsergroupID. Save closes the dialog, passing back the selected usergroup ID as a
 * string, and Cancel closes it without a value. All texts are looked up through TextResource, with
 * the TEXT array as the fallback.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.UserDirectory;
using PellaLor.Common;
using PellaLor.Enterprise.Resources.Text;

namespace PellaLor.Enterprise.Administration.Controls.ModalDialog
{
	/// <summary>
	/// ModalDialogChangeUsergroup
	/// </summary>
	public sealed class ModalDialogChangeUsergroup : PellaLor.Common.Web.Controls.ModalDialog, IEnterpriseTextSection
	{
		private const int DEFAULT_WIDTH_IN_PIXELS = 500;
		private const int DEFAULT_HEIGHT_IN_PIXELS = 400;

		private const string TEXT_SECTION = "EnterpriseModalDialogChangeUsergroup";

		/// <summary>
		/// These IDs index both the TEXT array and the resource entries in TEXT_SECTION.
		/// </summary>
		private const int TextIDChangeUsergroup		= 0;
		private const int TextIDNewUsergroup		= 1;
		private const int TextIDDescription			= 2;

		private static readonly string[] TEXT =
		{
			"Change usergroup",
			"New usergroup",
			"|SOLUTION NAME| uses a concept named |ITALIC|Usergroups|/ITALIC| to separate different groups of users from each other.|BR|A |ITALIC|Usergroup|/ITALIC| is a individual collection of users, policies, statistics and other types of settings - and can be used to split |SOLUTION NAME| up into separate sub-solutions totally separate from each other.|BR||SOLUTION NAME| handles all the security automatically, thus a member of one |ITALIC|Usergroup|/ITALIC| will be unable to access data from another |ITALIC|Usergroup|/ITALIC|.|BR|This concept can for example be used by organisations to separate different organisational units or by Internet Service Providers (ISP) in a hosted environment.",
		};

		/////////////////////////////////////////////////////////////////
		// fields

		private TabCtrl _tabCtrl;
		private ExImageButton _btnSaveChanges;
		private ExImageButton _btnCancel;
		private SortableListBox _lstUsergroups;

		/////////////////////////////////////////////////////////////////
		// helper functions

		private string GetText(int textID)
		{
			// The TEXT entry for this ID is passed as the default text for the lookup.
			string retVal = TextResource.GetText(base.LanguageID, TEXT_SECTION, textID, TEXT[textID]);
			switch (textID)
			{
				case TextIDDescription:
					// The fourteen arguments follow, in order, the |SOLUTION NAME|, |ITALIC|,
					// |/ITALIC| and |BR| markers of the default description text. Each |SOLUTION
					// NAME| position gets the whitelabel product name and each marker gets the
					// matching HTML tag.
					retVal = string.Format(retVal,
						WhitelabelConfiguration.ProductName,
						"<i>", "</i>", "<br/><br/>",
						"<i>", "</i>",
						WhitelabelConfiguration.ProductName,
							"<br/><br/>",
						WhitelabelConfiguration.ProductName,
							"<i>", "</i>",
							"<i>", "</i>",
							"<br/><br/>");
						break;
			}
			return retVal;
		}
			
		/////////////////////////////////////////////////////////////////
		// constructor

		/// <summary>
		/// ModalDialogChangeUsergroup constructor.
		/// </summary>
		public ModalDialogChangeUsergroup()
		{
			// Sets the dialog's default size of 500 by 400 pixels.
			base.Width = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
			base.Height = Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
		}

		/////////////////////////////////////////////////////////////////
		// event controller

		/// <summary>
		/// Called by ASP.NET to create child controls.
		/// </summary>
		protected override void CreateChildControls()
		{
			// BuildPage copies base.Title into its header cell as text, so the title is set before
			// the base call here.
			base.Title = GetText(TextIDChangeUsergroup);

			base.CreateChildControls();
		}
		
		/// <summary>
		/// Called when its time to create the page.
		/// </summary>
		protected override void BuildPage()
		{
			_tabCtrl = new TabCtrl();
			_tabCtrl.ID = "_tabCtrl";
			_tabCtrl.AddTab(CommonPhrases.GetText(base.LanguageID, 62));

			_btnSaveChanges = new PellaLor.Common.Web.Controls.ExImageButton();
			_btnSaveChanges.ID = "_btnSaveChanges";
			_btnSaveChanges.Text = CommonPhrases.GetText(base.LanguageID, CommonPhrases.Save);
			_btnSaveChanges.Click += new EventHandler(_btnSaveChanges_Click);

			_btnCancel = new PellaLor.Common.Web.Controls.ExImageButton();
			_btnCancel.ID = "_btnCancel";
			_btnCancel.Text = CommonPhrases.GetText(base.LanguageID, CommonPhrases.Cancel);
			_btnCancel.Click += new EventHandler(_btnCancel_Click);

			this._lstUsergroups = new PellaLor.Common.Web.Controls.SortableListBox();
			_lstUsergroups.ID = "_lstUsergroups";

			Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"0\" style=\"width:100%;border-width:0px;\">"));

			// base.Title is inserted as raw markup, not HTML-encoded.
			Controls.Add(new LiteralControl("<tr><td class=\"WorkSpaceHeaderTxt\" style=\"padding:4px;\">" + base.Title + "</td></tr>" + 
											"<tr><td style=\"padding:0px 4px;\">"));
			Controls.Add(_tabCtrl);
			Controls.Add(new LiteralControl("</td></tr><tr><td height=\"9\" style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\"><img height=\"9\" src=\"/img/tdot.gif\" style=\"border-width:0px;\"/></td></tr>"));
			Controls.Add(new LiteralControl("<tr><td>"));
			// The description goes into the markup unencoded, so its italic and line-break tags
			// render as HTML.
			Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\">" +
											"<tr><td colspan=\"2\">" + GetText(TextIDDescription) + "<br/><br/></td></tr>" +
											"<tr><td style=\"white-space:nowrap;vertical-align:top;\">" + GetText(TextIDNewUsergroup) + ":</td><td style=\"width:100%;\">"));
			Controls.Add(_lstUsergroups);
			Controls.Add(new LiteralControl("</td></tr></table>"));
			Controls.Add(new LiteralControl("</td></tr>"));

			// The Save and Cancel buttons are placed in the base dialog's bottom-right cell,
			// outside the table built here.
			base.RightBottomCell.Controls.Add(_btnSaveChanges);
			base.RightBottomCell.Controls.Add(new LiteralControl("&nbsp;"));
			base.RightBottomCell.Controls.Add(_btnCancel);

			Controls.Add(new LiteralControl("</table>"));
		}
		
		/// <summary>
		/// Called when its time to initialize the dialog.
		/// </summary>
		protected override void OnInitializeDialog()
		{
			// The global usergroup is never offered as a choice.
			foreach (IUsergroup usergroup in EnterpriseCacheManager.GetUsergroups(true))
			{
				if (usergroup.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID)
				{
					// The item value is the usergroup ID as text; Save passes this string back
					// through Close.
					ListItem item = new ListItem(usergroup.Name, Convert.ToString(usergroup.UsergroupID));
					// Preselects the usergroup the dialog was opened with.
					if (usergroup.UsergroupID == base.UsergroupID)
					{
						item.Selected = true;
					}
					_lstUsergroups.Items.Add(item);
				}
				_lstUsergroups.Sort();
			}

			_tabCtrl.SelectedIndex = 0;
		}

		private void _btnCancel_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void _btnSaveChanges_Click(object sender, EventArgs e)
		{
			// If no item is selected, Save does nothing and the dialog stays open.
			ListItem item = _lstUsergroups.SelectedItem;
			if (item != null)
			{
				Close(item.Value);
			}
		}
	}
}
