using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.SMTP.Administration.Controls;
using PellaLor.SMTP.Administration.Controls.Data;
using PellaLor.SMTP.Administration.Controls.ModalDialog;
using PellaLor.SMTP.Administration.Resources.Text;

namespace PellaLor.SMTP.Administration
{
	/// <summary>
	/// Page for configuring product updates.
	/// </summary>
	public class AdministrationUpdate : PellaLor.SMTP.Administration.Controls.SMTPBasePage
	{
		protected PellaLor.Common.Web.Controls.ContentContainer SFContainer;
		protected PellaLor.Common.Web.Controls.Content MasterContent;
		protected PellaLor.SMTP.Administration.Controls.ContentTitleControl _ctrlContentTitle;
		protected System.Web.UI.WebControls.Label _lblStaticWorkSpaceDescriptionHeader;
		protected System.Web.UI.LiteralControl _lblStaticWorkSpaceDescription;
		protected ModalDialogUpdateEngine _dlgUpdateEngine;
		protected ModalDialogConfigureProductUpdate _dlgConfigureProductUpdate;
		protected RepeaterProductUpdateSettings _repProductUpdateSettings;

        private static readonly Guid _pageGUID = new Guid("{ECEDE150-6F4E-4ff4-B6D5-BEF67FBB0ED9}");

		private bool _doDataBind = false;
		private bool DoDataBind
		{
			get
			{
				return this._doDataBind;
			}
			set
			{
				this._doDataBind = value;
			}
		}

		#region Handle Page Override Implementations

		/// <summary>
		/// Gets the HelpID of the page.
		/// </summary>
		protected override int HelpID
		{
			get
			{
				return 0;
			}
		}

		/// <summary>
		/// Retrieves the Page GUID of this page.
		/// </summary>
		public override Guid PageGUID
		{
			get
			{
				return _pageGUID;
			}
		}

		/// <summary>
		/// Retrieves information about this page to the calling module.
		/// </summary>
		/// <param name="languageID">The language to use when retrieving strings.</param>
		/// <param name="pageTitle">The formal page title.</param>
		/// <param name="pageDescription">The description of the page</param>
		public override void GetPageInformation(int languageID, out string pageTitle,
				out string pageDescription)
		{
			pageTitle = AdministrationUpdateTextResources.GetText(languageID, AdministrationUpdateTextResources.TextIDFormatTitle);
			pageDescription = AdministrationUpdateTextResources.GetText(languageID, AdministrationUpdateTextResources.TextIDFormatDescription);
		}

		/// <summary>
		/// Retrieves the TextSection name and list of textIDs used by the inheriting
		/// class.  If not used, it will retrieve the empty string and empty array.
		/// </summary>
		/// <param name="textSection">Will contain the name of the textSection.</param>
		/// <param name="textList">Will contain an array of text ID</param>
		protected override void GetTextResources(out string textSection,
			out string[] textList)
		{
			textSection = "SMTPAdministrationUpdate";
			textList = AdministrationUpdateTextResources.TEXT;
		}

		/// <summary>
		/// Retrieves the page list that is allowed to access
		/// </summary>
		protected override PageAccessListEnum PageAccessList
		{
			get
			{
				return PageAccessListEnum.AdministratorsOnly;
			}
		}

		/// <summary>
		/// Performs the Page_Load Server-Side event.
		/// </summary>
		/// <param name="sender">standard parameter</param>
		/// <param name="e">standard parameter</param>
		protected override void SFPage_Load(object sender,
			System.EventArgs e)
		{
            // The title is rebuilt on every request, postbacks included, as "download text :: page
            // header" in the current language.
            this._ctrlContentTitle.Initialize(AdministrationUpdateTextResources.GetText(this.LanguageID, AdministrationUpdateTextResources.TextIDDownload) + " :: " +
                AdministrationUpdateTextResources.GetText(this.LanguageID, AdministrationUpdateTextResources.TextIDPageHeader), this.HelpID, this.LanguageID);

			// Only the first request binds unconditionally; on postbacks the repeater keeps its
			// rows from view state and is rebound only when a dialog reports changed settings.
			if (!IsPostBack)
			{
				this.DoDataBind = true;
			}
		}

		/// <summary>
		/// Handles CreateChildControls event of the base class.
		/// </summary>
		protected override void CreateChildControls()
		{
			// Texts and event wiring are set here rather than in load so they exist before
			// postback events are raised; a handler attached later would miss the click that
			// caused the postback.
			this._lblStaticWorkSpaceDescriptionHeader.Text = AdministrationUpdateTextResources.GetText(this.LanguageID, AdministrationUpdateTextResources.TextIDStaticWorkSpaceDescriptionHeader);
			this._lblStaticWorkSpaceDescription.Text = AdministrationUpdateTextResources.GetText(this.LanguageID, AdministrationUpdateTextResources.TextIDStaticWorkSpaceDescription);

			this._repProductUpdateSettings.LanguageID = this.LanguageID;

			// These handlers must be attached on every request, because event subscriptions are
			// not kept across postbacks.
			this._repProductUpdateSettings.ProductUpdateSettingClick += new System.EventHandler(this._repProductUpdateSettings_ProductUpdateSettingClick);
			this._repProductUpdateSettings.ProductUpdateSettingCheckUpdateClick += new EventHandler(this._repProductUpdateSettings_ProductUpdateSettingCheckUpdateClick);

			this._dlgConfigureProductUpdate.OnModalDialogClose += new ModalDialogResultEventHandler(this._dlgConfigureProductUpdate_OnModalDialogClose);
		}

		/// <summary>
		/// Opens the update engine dialog for the product update whose GUID the clicked button
		/// carries in its CommandArgument. Clicks from other senders or with an empty argument are
		/// ignored, while a non-GUID argument throws.
		/// </summary>
		private void _repProductUpdateSettings_ProductUpdateSettingCheckUpdateClick(object sender, EventArgs e)
		{
			ExImageButton ctrlImageButton = sender as ExImageButton;

			if (ctrlImageButton != null &&
				!string.IsNullOrEmpty(ctrlImageButton.CommandArgument))
			{
				this._dlgUpdateEngine.ProductUpdateGUID = new Guid(ctrlImageButton.CommandArgument);
				this._dlgUpdateEngine.LanguageID = this.LanguageID;
				this._dlgUpdateEngine.SecurityType = this.SecurityType;
				this._dlgUpdateEngine.InitializeDialog = true;
				this._dlgUpdateEngine.Visible = true;
			}
		}

		/// <summary>
		/// Only the settings-updated result triggers a rebind; any other close result leaves the
		/// list as it is.
		/// </summary>
		private void _dlgConfigureProductUpdate_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
		{
			if (e.Result == "UPDATE_UPDATESETTINGS")
			{
				this.DoDataBind = true;
			}
		}

		/// <summary>
		/// Opens the configuration dialog for the product update named by the clicked button's
		/// CommandArgument, with the same sender and argument checks as the update check handler.
		/// </summary>
		private void _repProductUpdateSettings_ProductUpdateSettingClick(object sender, EventArgs e)
		{
			ExImageButton ctrlImageButton = sender as ExImageButton;

			if (ctrlImageButton != null && 
				!string.IsNullOrEmpty(ctrlImageButton.CommandArgument))
			{
				this._dlgConfigureProductUpdate.ProductUpdateGUID = new Guid(ctrlImageButton.CommandArgument);
				this._dlgConfigureProductUpdate.LanguageID = this.LanguageID;
				this._dlgConfigureProductUpdate.SecurityType = this.SecurityType;
				this._dlgConfigureProductUpdate.InitializeDialog = true;
				this._dlgConfigureProductUpdate.Visible = true;
			}
		}

		/// <summary>
		/// Handles the DataBinding of the grid with new data
		/// </summary>
		private void BindData()
		{
			// The settings come from the cache manager on each bind, so a rebind after the dialog
			// closes shows the saved values.
			this._repProductUpdateSettings.DataSource = CacheManager.GetUpdateManagerSettings(true);
			this._repProductUpdateSettings.DataBind();
		}

		/// <summary>
		/// Handles PreRender event of the base class.
		/// </summary>
		/// <param name="e">event arguments</param>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			
			if (this.DoDataBind) this.BindData();
		}

		#endregion
	}
}
