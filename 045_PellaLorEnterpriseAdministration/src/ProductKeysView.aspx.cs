using System;
using System.Web.UI.WebControls;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Web.Controls;
using PellaLor.Enterprise.Web.Text;

namespace PellaLor.Enterprise.Administration
{
	/// <summary>
	/// The product keys page that BasePage's licence pop-ups link to ("Click here to review your current
	/// licenses"): it shows the product keys the service holds (DataInterface.GetProductKeys over IAdminInteraction), each
	/// with its key, its product type and its validity, in a grid; with no key stored the grid holds its header only.
	/// </summary>
	public class ProductKeysView : BasePage
	{
		private const DataInterface.PageAccessList PAGEACCESSLIST = DataInterface.PageAccessList.ServerAdministration;
		private readonly string[] TEXT = new string[] {null
				,"Administration - Product keys"
				,"Product key"
				,"Product type"
				,"Valid from"
				,"Valid to"
			};
		private const string TEXT_SECTION = "ProductKeysView";

		protected Label _lblStaticWorkSpaceHeader;
		protected System.Web.UI.WebControls.DataGrid _dgProductKeys;
		protected PellaLor.Common.Web.Controls.Content MasterContent;
		protected PellaLor.Common.Web.Controls.ContentContainer SFContainer;

		protected override void SFPage_Load(object sender, EventArgs e)
		{
			try
			{
				TextResource.GetText(ref _lblStaticWorkSpaceHeader, LanguageID, TEXT_SECTION, 1, TEXT[1]);
				for (int i = 0; i < _dgProductKeys.Columns.Count; i++)
				{
					_dgProductKeys.Columns[i].HeaderText = TextResourceBase.GetText(LanguageID, TEXT_SECTION, i + 2, TEXT[i + 2]);
				}
				_dgProductKeys.DataSource = DataInterface.GetProductKeys().ProductKey;
				_dgProductKeys.DataBind();
			}
			catch (Exception ex)
			{
				AppendErrorMessage(ex);
			}
		}

		protected override void OnInit(EventArgs e)
		{
			this.Load += new System.EventHandler(this.Page_Load);
			base.OnInit(e);
		}

		protected override void GetLanguageText()
		{
			GetLanguageText(TEXT, TEXT_SECTION);
		}

		protected override bool CheckPageAccessList()
		{
			this.PageAccessList = ProductKeysView.PAGEACCESSLIST;
			return base.CheckPageAccessList();
		}
	}
}
