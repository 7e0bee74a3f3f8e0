/*
 * Serves the administration page for the Outlook and OWA toolbars. On first load, SFPage_Load adds
 * three tabs. It shows either the install or the uninstall button, depending on the cached
 * installation details, and hides the tabs that the whitelabel configuration doesn't support.
 * CreateChildControls runs on every request to set texts and attach handlers. Installing takes two
 * steps: the install button opens a Yes/No dialog, and its close handler calls the plugin method
 * "InstallOWAToolbar". Uninstalling calls "UninstallOWAToolbar" straight away. Both paths then
 * clear the installation-details and update-manager caches. Choosing the third tab redirects to
 * the Plugins page instead of showing a panel.
 */
using System;
using System.Security.Principal;

using PellaLor.Common;
using PellaLor.Common.License;
using PellaLor.Common.Plugin.v1;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Administration.Client;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Enterprise.Administration;
using PellaLor.Exchange.Administration.Resources.Text;
using PellaLor.Exchange.Resources.Text;
using PellaLor.Exchange.Data;
using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService;

namespace PellaLor.Exchange.Administration
{
	/// <summary>
	/// Exchange toolbars administration
	/// </summary>
	public class Toolbars : EnterpriseBasePage
	{
		internal const string PARAMETER_USERID = "puid";
		private static readonly Guid _pageGUID = new Guid("{DA5D8396-0194-4F36-B478-54DCB0FEAA25}");
		/// <summary>
		/// These indices must match the order of the AddTab calls in SFPage_Load: Outlook is added
		/// first, OWA second and the configuration tab third, so reordering those calls means
		/// renumbering these constants.
		/// </summary>
		private const int TabID_OutlookToolbar = 0;
		private const int TabID_OWAToolbar = 1;
		private const int TabID_Configuration = 2;

		#region controls

		protected ContentContainer SFContainer;
		protected Content MasterContent;
		protected ContentTitleControl _ctrlContentTitle;
		protected TabCtrl _tabCtrl;
		protected AutocompleteUsergroupSelector _autocompleteUsergroupSelector;
		protected System.Web.UI.Control _plcOutlookToolbar;

		// general
		protected System.Web.UI.LiteralControl _litOutlookDescription;
		protected ExImageButton _btnDownloadOutlookToolbar;
		#endregion

		#region page handlers
		
		/// <summary>
		/// Help Page ID
		/// </summary>
		protected override int HelpID { get { return 0; } }
		/// <summary>
		/// Gains access to SEMOT GUID
		/// </summary>
		/// <value>SEMOT GUID.</value>
		public override Guid PageGUID { get { return _pageGUID; } }
		/// <summary>
		/// Gets texts for page title and page description.
		/// </summary>
		/// <param name="languageID">Language id.</param>
		/// <param name="pageTitle">Title of the page.</param>
		/// <param name="pageDescription">Description of this page.</param>
		public override void GetPageInformation(int languageID, out string pageTitle, out string pageDescription)
		{
			pageTitle = ExchangeToolbarTextResources.GetText(languageID, ExchangeToolbarTextResources.TextIDPageTitle);
			pageDescription = string.Format(ExchangeToolbarTextResources.GetText(languageID, ExchangeToolbarTextResources.TextIDPageDescription), WhitelabelConfiguration.ProductName);
		}
		/// <summary>
		/// OWA Toolbar Controls
		/// </summary>
		protected System.Web.UI.Control _plcOWAToolbar;
		// general
		protected System.Web.UI.LiteralControl _litOWADescription;

		// owa toolbar
		protected System.Web.UI.WebControls.Literal _litOWANotSupported;
		protected ExImageButton _btnInstallOWAToolbar;
		protected ExImageButton _btnUninstallOWAToolbar;
		/// <summary>
		/// Declared in markup and reused across requests, unlike the result boxes, which are
		/// created in code for each action.
		/// </summary>
		protected ModalDialogMessageBox _dlgInstallOWAToolbarMsgBox;
		
		/// <summary>
		/// Setup page access rules
		/// </summary>
		protected override PageAccessListEnum PageAccessList { get { return PageAccessListEnum.SolutionAdmins; } }
		/// <summary>
		/// Page Load event. Called when the page is initialized.
		/// </summary> 
		protected override void SFPage_Load(object sender, EventArgs e)
		{
			// load page and fill controls the first time
			if (!IsPostBack)
			{
				// send language id to autocomplete control
				_autocompleteUsergroupSelector.LanguageID = LanguageID;
				// get selected usergroup
				_autocompleteUsergroupSelector.UsergroupID = UsergroupID;
				// load the tab
				_tabCtrl.AddTab(ExchangeToolbarTextResources.GetText(LanguageID, ExchangeToolbarTextResources.TextIDOutlookToolbar));
				_tabCtrl.AddTab(ExchangeToolbarTextResources.GetText(LanguageID, ExchangeToolbarTextResources.TextIDOWAToolbar));

                // The third tab has no panel of its own; SetVisibleTab hides both panels for it
                // and redirects.
                _tabCtrl.AddTab(CommonPhrases.GetText(LanguageID, 37));

                _litOWANotSupported.Visible = false; ;

				// hide/display download button
                if ((EnterpriseCacheManager.GetInstallationDetails(true) as InstallationDetailsEx).OWAToolbarVersion == 0)
				{
					// A version of 0 is treated as not installed, so only the install button is
					// offered; any other value offers only uninstall. The two buttons are kept in
					// opposite states here and in both action handlers.
					_btnInstallOWAToolbar.Visible = true;
					_btnUninstallOWAToolbar.Visible = false;
				}
				else
				{
					_btnInstallOWAToolbar.Visible = false;
					_btnUninstallOWAToolbar.Visible = true;
				}

				// Hiding a tab does not change which tab is selected, so the fallback below picks
				// the first supported one. If neither toolbar is supported, SetVisibleTab is not
				// called at all.
				_tabCtrl.TabVisibleState(TabID_OutlookToolbar, WhitelabelConfiguration.ToolbarSupportsOutlook);
				_tabCtrl.TabVisibleState(TabID_OWAToolbar, WhitelabelConfiguration.ToolbarSupportsOWA);

				// setup visible tab
				if (WhitelabelConfiguration.ToolbarSupportsOutlook)
				{
					SetVisibleTab(TabID_OutlookToolbar);
				}
				else if (WhitelabelConfiguration.ToolbarSupportsOWA)
				{
					SetVisibleTab(TabID_OWAToolbar);
				}
			}
		}

		/// <summary>
		/// Fill up controls.
		/// </summary>
		protected override void CreateChildControls()
		{
			// Runs on postbacks as well as the first request, so the Click and dialog-close
			// handlers below are attached again each time, as ASP.NET needs for the events to be
			// raised.
			base.CreateChildControls();

			// hooks
			_tabCtrl.Click += new TabCtrl.TabCtrlEventHandler(_tabCtrl_Click);

			// general
			_litOutlookDescription.Text = ExchangeToolbarTextResources.GetText(LanguageID, ExchangeToolbarTextResources.TextIDOutlookToolbarDescription);
			_litOWADescription.Text = ExchangeToolbarTextResources.GetText(LanguageID, ExchangeToolbarTextResources.TextIDOWAToolbarDescription);

			// setup content title
			_ctrlContentTitle.Initialize(new PellaLor.Exchange.Resources.Text.MenuDefinitionTextResources().GetText(LanguageID, 0) + " :: " + ExchangeToolbarTextResources.GetText(LanguageID, ExchangeToolbarTextResources.TextIDPageTitle), HelpID, LanguageID);

			// outlook toolbar
			_btnDownloadOutlookToolbar.Text = ExchangeToolbarTextResources.GetText(LanguageID, ExchangeToolbarTextResources.TextIDDownloadOutlookToolbar);
			// The download button is a plain link whose URL GotoPageManager resolves from the key
			// "SEMOT" and the current language; no server click handler is involved.
			_btnDownloadOutlookToolbar.Href = GotoPageManager.GetUrl("SEMOT", LanguageID);
		
			// owa toolbar
			_btnInstallOWAToolbar.Text = ExchangeToolbarTextResources.GetText(LanguageID, ExchangeToolbarTextResources.TextIDInstallOWAToolbar);
			_btnInstallOWAToolbar.Click += new EventHandler(_btnInstallOWAToolbar_Click);
			_btnUninstallOWAToolbar.Text = ExchangeToolbarTextResources.GetText(LanguageID, ExchangeToolbarTextResources.TextIDUninstallOWAToolbar);
			_btnUninstallOWAToolbar.Click += new EventHandler(_btnUninstallOWAToolbar_Click);
			_dlgInstallOWAToolbarMsgBox.OnModalDialogClose += new ModalDialogResultEventHandler(_dlgInstallOWAToolbarMsgBox_OnModalDialogClose);
            _litOWANotSupported.Text = "<font color=\"red\">OWA Toolbar is not yet supported for Exchange 2013. PellaLor is working hard to add support for this - and will release an update when ready.</font><br/><br/>";
		}

		/// <summary>
		/// Called when dialog closed
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event arguments.</param>
		private void _dlgInstallOWAToolbarMsgBox_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
		{
			// The confirmation dialog is hidden whatever the answer. Only the exact result "YES"
			// starts the installation; any other value just closes it.
			_dlgInstallOWAToolbarMsgBox.Visible = false;
			if (e.Result == "YES")
			{
				ModalDialogMessageBox resultMsg = new ModalDialogMessageBox();
				resultMsg.LanguageID = LanguageID;
				resultMsg.UsergroupID = UsergroupID;
				resultMsg.Title = ExchangeToolbarTextResources.GetText(LanguageID, ExchangeToolbarTextResources.TextIDInstallOWAToolbar);
				resultMsg.ButtonType = ModalDialogMessageBox.ButtonTypeEnum.Ok;
				resultMsg.Visible = true;
				resultMsg.InitializeDialog = true;

				// The install runs through the plugin remoting interface of the current admin
				// client, addressed by the toolbar service module GUID. A null result counts as
				// failure. Otherwise Convert.ToBoolean decides, e.g. true or the string "True"
				// means success and 0 means failure.
				object result = ((IPluginRemoting)ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current).PluginMethodInvocation(ToolbarServiceConstants.MODULE_GUID, "InstallOWAToolbar", null, true);
				if (result == null || !Convert.ToBoolean(result))
				{
					resultMsg.Message = ExchangeToolbarTextResources.GetText(LanguageID, ExchangeToolbarTextResources.TextIDAnErrorOccurredDuringInstallation);
					resultMsg.MessageBoxType = ModalDialogMessageBox.MessageBoxTypeEnum.Error;
				}
				else
				{
					resultMsg.Message = ExchangeToolbarTextResources.GetText(LanguageID, ExchangeToolbarTextResources.TextIDOWAToolbarHasBeenSuccessfullyInstalled);
					resultMsg.MessageBoxType = ModalDialogMessageBox.MessageBoxTypeEnum.Info;
					// The buttons are swapped only on success, so after a failure the install
					// button stays available for a retry.
					_btnInstallOWAToolbar.Visible = false;
					_btnUninstallOWAToolbar.Visible = true;
				}

				// The result box is created in code and added to the master form during this
				// request. With Visible and InitializeDialog set, it is included in the response
				// that this postback renders.
				ASPNetHelper.GetMasterForm(this).Controls.Add(resultMsg);

				// clear cache for installation details
				EnterpriseCacheManager.ClearInstallationDetails();
				// Both caches are cleared whether or not the call succeeded, so the next
				// GetInstallationDetails call in SFPage_Load does not rely on the cached version
				// value.
				EnterpriseCacheManager.ClearUpdateManagerSettings();
			}
		}

		/// <summary>
		/// Uninstall owa toolbar
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event arguments.</param>
		private void _btnUninstallOWAToolbar_Click(object sender, EventArgs e)
		{
			// Unlike installing, uninstalling asks for no confirmation: the click goes straight to
			// the plugin call and a result box.
			ModalDialogMessageBox resultMsg = new ModalDialogMessageBox();
			resultMsg.LanguageID = LanguageID;
			resultMsg.UsergroupID = UsergroupID;
			resultMsg.Title = ExchangeToolbarTextResources.GetText(LanguageID, ExchangeToolbarTextResources.TextIDUninstallOWAToolbar);
			resultMsg.ButtonType = ModalDialogMessageBox.ButtonTypeEnum.Ok;
			resultMsg.Visible = true;
			resultMsg.InitializeDialog = true;

			// Same success test as the install path: a null result fails, and otherwise
			// Convert.ToBoolean decides.
			object result = ((IPluginRemoting)ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current).PluginMethodInvocation(ToolbarServiceConstants.MODULE_GUID, "UninstallOWAToolbar", null, true);
			if (result == null || !Convert.ToBoolean(result))
			{
				resultMsg.Message = ExchangeToolbarTextResources.GetText(LanguageID, ExchangeToolbarTextResources.TextIDAnErrorOccurredDuringUninstallation);
				resultMsg.MessageBoxType = ModalDialogMessageBox.MessageBoxTypeEnum.Error;
			}
			else
			{
				resultMsg.Message = ExchangeToolbarTextResources.GetText(LanguageID, ExchangeToolbarTextResources.TextIDOWAToolbarHasBeenRemovedSuccessfully);
				resultMsg.MessageBoxType = ModalDialogMessageBox.MessageBoxTypeEnum.Info;
				// On success the buttons go back to the not-installed state, matching what
				// SFPage_Load shows when OWAToolbarVersion is 0.
				_btnInstallOWAToolbar.Visible = true;
				_btnUninstallOWAToolbar.Visible = false;
			}

			ASPNetHelper.GetMasterForm(this).Controls.Add(resultMsg);

			// clear cache for installation details
			EnterpriseCacheManager.ClearInstallationDetails();
			EnterpriseCacheManager.ClearUpdateManagerSettings();
		}

		/// <summary>
		/// Handles btnInstallOWAToolbar.Click event.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event data.</param>
		private void _btnInstallOWAToolbar_Click(object sender, EventArgs e)
		{
			_dlgInstallOWAToolbarMsgBox.LanguageID = LanguageID;
			_dlgInstallOWAToolbarMsgBox.UsergroupID = UsergroupID;
			_dlgInstallOWAToolbarMsgBox.Title = ExchangeToolbarTextResources.GetText(LanguageID, ExchangeToolbarTextResources.TextIDInstallOWAToolbar);
			_dlgInstallOWAToolbarMsgBox.Message = ExchangeToolbarTextResources.GetText(LanguageID, ExchangeToolbarTextResources.TextIDInstallOWAToolbarMessageBoxText);
			// The prompt uses the Error icon with Yes/No buttons. The answer is handled in
			// _dlgInstallOWAToolbarMsgBox_OnModalDialogClose, which receives the result string.
			_dlgInstallOWAToolbarMsgBox.MessageBoxType = ModalDialogMessageBox.MessageBoxTypeEnum.Error;
			_dlgInstallOWAToolbarMsgBox.ButtonType = ModalDialogMessageBox.ButtonTypeEnum.YesNo;
			_dlgInstallOWAToolbarMsgBox.Visible = true;
			_dlgInstallOWAToolbarMsgBox.InitializeDialog = true;
		}

		/// <summary>
		/// _tabCtrl_Click
		/// </summary>
		/// <param name="sender">sender.</param>
		/// <param name="e">TabCtrlEventArgs.</param>
		private void _tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
		{
			// The event arguments are not used; the tab control's own SelectedIndex decides which
			// tab is shown.
			SetVisibleTab(_tabCtrl.SelectedIndex);
		}

		/// <summary>
		/// Sets the visible tab index.
		/// </summary>
		/// <param name="index">Index.</param>
		private void SetVisibleTab(int index)
		{
			// Each panel is visible only when its index matches, so any other index hides both.
			// For example, index 2 hides both panels and then redirects.
			_tabCtrl.SelectedIndex = index;
			_plcOutlookToolbar.Visible = (index == TabID_OutlookToolbar);
			_plcOWAToolbar.Visible = (index == TabID_OWAToolbar);
            if (index == TabID_Configuration)
			{
                // Passing true to Response.Redirect ends the response, so nothing after this call
                // runs for the configuration tab. The target is Plugins.aspx with pguid set to the
                // toolbar service module GUID.
                Response.Redirect("Plugins.aspx?pguid=" + ToolbarServiceConstants.MODULE_GUID, true);
			}
		}

		/// <summary>
		/// Page pre render event. 
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			// Runs after postback event handlers, so the selector's visibility is decided on every
			// request, not only the first. It is shown only to solution administrators, and only
			// when the usergroup list from GetUsergroups(true) does not hold exactly 2 entries.
			base.OnPreRender(e);

			// the usergroup selector will first be visible after a number of overrule usergroups have been added
			_autocompleteUsergroupSelector.Visible = (EnterpriseSecurityManager.IsSolutionAdministrator && (EnterpriseCacheManager.GetUsergroups(true).Count != 2));
		}
		#endregion
	}
}
