/*
 * Builds the web administration panel for a mail sender filter plugin. The panel has four editable
 * lists (whitelisted and blacklisted addresses and domains), a trusted-sender options tab and an
 * about tab, all shown as tabs of one control. CreateChildControls has to run first, and callers
 * reach it through EnsureChildControls. InitializeComponent then fills the lists from the stored
 * settings, and the PluginSettings getter reads the lists and trusted-sender controls back into a
 * SenderFilterSettings object. Add, remove, import and export actions are routed through shared
 * command-argument strings that tie each button, link or dialog to one list, and an entry already
 * in the opposite list is not added. OnPreRender wires client checks so that add text not matching
 * a wildcard pattern first opens a confirmation dialog, and that dialog's OK result replays the
 * add on the server.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web;

namespace PellaLor.Common.Policy.Filter.Sender.Web
{
	/// <summary>
	/// Panel control whose state lives in its child controls: the four SortableListBox fields are
	/// the working copy of the lists between postbacks, and settings are only rebuilt from them
	/// when PluginSettings is read.
	/// </summary>
	public class SenderFilterAdministration : MailFilterAdministration
	{
		#region Field

		private const string ValidateEmailAllowWildcards = "^([a-zA-Z0-9_*?]+(?:[a-zA-Z0-9-._*?]*[a-zA-Z0-9_*?])?)@([a-zA-Z0-9_*?]+(?:[a-zA-Z0-9-._*?]*[a-zA-Z0-9*?])?)\\.([a-zA-Z0-9_*?]+[a-zA-Z0-9-._*?]*[a-zA-Z0-9])$";
		/// <summary>
		/// Client-side pattern for a domain with optional * and ? wildcards: at least one dot is
		/// needed, and the last label must end in a letter or digit. So *.example.com and
		/// example.com match, while localhost does not.
		/// </summary>
		private const string ValidateDomainAllowWildcards = "^([a-zA-Z0-9_*?]+(?:[a-zA-Z0-9-._*?]*[a-zA-Z0-9*?])?)\\.([a-zA-Z0-9_*?]+[a-zA-Z0-9-._*?]*[a-zA-Z0-9])$";
		/// <summary>
		/// These four command arguments tie each Add and Remove button, import and export link and
		/// warning dialog, as well as the shared import dialog, to one list. Every handler compares
		/// against these strings to choose its list, so a new list needs a new key handled in each
		/// of those branches.
		/// </summary>
		private const string CMDARG_WhiteListEmail = "WhiteListEmail";
		private const string CMDARG_WhiteListDomain = "WhiteListDomain";
		private const string CMDARG_BlackListEmail = "BlackListEmail";
		private const string CMDARG_BlackListDomain = "BlackListDomain";
		/// <summary>
		/// Maximum number of characters the four add text boxes accept.
		/// </summary>
		private const int TEXTBOX_ADD_MAXLENGTH = 150;
		private const int LISTBOX_HEIGHT_IN_PIXELS = 150;
		/// <summary>
		/// Width is shared by the list boxes, the add text boxes and the width of the table cells
		/// holding them, so changing it resizes all of them together.
		/// </summary>
		private const int LISTBOX_WIDTH_IN_PIXELS = 200;
		/// <summary>
		/// Fixed height for the whole panel, set in CreateChildControls.
		/// </summary>
		private const int PLUGIN_HEIGHT_IN_PIXELS = 580;
		private const int WARNING_DIALOG_HEIGHT_IN_PIXELS = 150;
		/// <summary>
		/// Tab indexes must match the order of the AddTab calls in CreateChildControls: 0
		/// whitelist, 1 blacklist, 2 trusted sender, 3 about. SetVisibleTab and OnPreRender compare
		/// the selected index against these values.
		/// </summary>
		private const int TabID_WhiteList = 0;
		private const int TabID_BlackList = 1;
		private const int TabID_TrustedSender = 2;
		private const int TabID_About = 3;

		/// <summary>
		/// Collects the red error blocks appended by SetErrorMessage. It is created empty in
		/// CreateChildControls and rendered above the tab strip.
		/// </summary>
		private LiteralControl _errorMsg = null;
		private CheckBox _chkWhitelistOutboundEmailAddresses = null;
		/// <summary>
		/// Offers a fixed set of day counts; its selected value becomes TrustSenderDays when
		/// settings are read back.
		/// </summary>
		private DropDownList _ddlWhitelistOutboundEmailAddressesDays = null;
		private ExImageButton _btnClearTrustedSenderList = null;
		/// <summary>
		/// Holds the trusted-sender description text inside the about tab; InitializeComponent
		/// hides it whenever settings are loaded.
		/// </summary>
		private Control _plcWhitelistOutboundEmailAddressesDescription = null;
		/// <summary>
		/// The four list boxes hold HTML-encoded entries, and they are read back into the settings
		/// arrays by the PluginSettings getter.
		/// </summary>
		private SortableListBox _lstWhiteListEmails = null;
		private SortableListBox _lstWhiteListDomains = null;
		private SortableListBox _lstBlackListEmails = null;
		private SortableListBox _lstBlackListDomains = null;
		/// <summary>
		/// Entry boxes for the Add buttons. BtnAdd_Click treats text equal to the watermark as no
		/// input.
		/// </summary>
		private ExTextBox _txtAddWhiteListEmail = null;
		private ExTextBox _txtAddWhiteListDomain = null;
		private ExTextBox _txtAddBlackListEmail = null;
		private ExTextBox _txtAddBlackListDomain = null;
		private ExImageButton _btnAddWhiteListEmail = null;
		private ExImageButton _btnAddWhiteListDomain = null;
		private ExImageButton _btnAddBlackListEmail = null;
		private ExImageButton _btnAddBlackListDomain = null;
		private ExImageButton _btnRemoveWhiteListEmail = null;
		private ExImageButton _btnRemoveWhiteListDomain = null;
		private ExImageButton _btnRemoveBlackListEmail = null;
		private ExImageButton _btnRemoveBlackListDomain = null;
		/// <summary>
		/// Tab strip that switches which of the four placeholders is shown.
		/// </summary>
		private TabCtrl _tabCtrl = null;
		/// <summary>
		/// Each placeholder holds the table rows of one tab; SetVisibleTab makes exactly one of
		/// them visible.
		/// </summary>
		private Control _plcWhiteList = null;
		private Control _plcBlackList = null;
		private Control _plcWhitelistOutboundEmailAddresses = null;
		private Control _plcAbout = null;
		private LinkButton _lnkImportWhiteListEmails = null;
		private LinkButton _lnkImportWhiteListDomains = null;
		private LinkButton _lnkImportBlackListEmails = null;
		private LinkButton _lnkImportBlackListDomains = null;
		private LinkButton _lnkExportWhiteListEmails = null;
		private LinkButton _lnkExportWhiteListDomains = null;
		private LinkButton _lnkExportBlackListEmails = null;
		private LinkButton _lnkExportBlackListDomains = null;
		/// <summary>
		/// Confirmation dialogs opened by client script when add text fails the wildcard pattern.
		/// Each one carries the command argument of its list, so the close handler knows which Add
		/// to replay.
		/// </summary>
		private ModalDialogMessageBox _dlgAddWhiteListEmailWarningMsgBox = null;
		private ModalDialogMessageBox _dlgAddWhiteListDomainWarningMsgBox = null;
		private ModalDialogMessageBox _dlgAddBlackListEmailWarningMsgBox = null;
		private ModalDialogMessageBox _dlgAddBlackListDomainWarningMsgBox = null;
		/// <summary>
		/// A single import dialog serves all four lists; ImportLink_Click stamps it with the
		/// command argument of the link that opened it.
		/// </summary>
		private ModalDialogImportFile _dlgImport = null;

		#endregion

		#region Constructor

		public SenderFilterAdministration()
			: base()
		{
		}

		public SenderFilterAdministration(ISettings settings)
			: base(settings)
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// Declares that the sender filter license type is needed to use this panel.
		/// </summary>
		public override MailFilterLicenseTypeRequiredEnum LicenseTypeRequired
		{
			get
			{
				return MailFilterLicenseTypeRequiredEnum.SenderFilter;
			}
		}

		/// <summary>
		/// Description text is looked up in the sender filter resources for the current LanguageID.
		/// </summary>
		public override string ModuleDescription
		{
			get
			{
				return SenderFilterTextResource.GetText(LanguageID, (int)SenderFilterTextResource.TextIndex.PluginModuleDescription);
			}
		}

		public override string ModuleFullName
		{
			get
			{
				return SenderFilterTextResource.GetText(LanguageID, (int)SenderFilterTextResource.TextIndex.FilterFullName);
			}
		}

		/// <summary>
		/// The short name is the same localized string as the full name.
		/// </summary>
		public override string ModuleShortName
		{
			get
			{
				return this.ModuleFullName;
			}
		}

		/// <summary>
		/// The getter first calls EnsureChildControls so the list fields exist even before the page
		/// has built them. It then overwrites the four list arrays and the two trusted-sender
		/// values on the settings object held by the base class and returns that same object. Each
		/// list item is trimmed, lowercased and HTML-decoded, so an item shown as "
		/// A&amp;amp;B.com" becomes "a&amp;b.com".
		/// </summary>
		public override ISettings PluginSettings
		{
			get
			{
				EnsureChildControls();
				// The cast relies on the stored settings being a SenderFilterSettings, which is
				// the type CreateDefaultSettings returns.
				SenderFilterSettings settings = base.PluginSettings as SenderFilterSettings;
				List<string> emailList = new List<string>();
				foreach (ListItem item in _lstWhiteListEmails.Items)
				{
					// Lowercasing runs before decoding, which leaves encoded entities such as
					// &amp; intact for HtmlDecode, since their names are already lowercase.
					emailList.Add(HttpUtility.HtmlDecode(item.Text.Trim().ToLowerInvariant()));
				}
				settings.GlobalWhiteListEmails = emailList.ToArray();
				// One list is reused for all four arrays; ToArray has already copied the entries,
				// so clearing here does not empty the array just assigned.
				emailList.Clear();
				foreach (ListItem item in _lstWhiteListDomains.Items)
				{
					emailList.Add(HttpUtility.HtmlDecode(item.Text.Trim().ToLowerInvariant()));
				}
				settings.GlobalWhiteListDomains = emailList.ToArray();
				emailList.Clear();
				foreach (ListItem item in _lstBlackListEmails.Items)
				{
					emailList.Add(HttpUtility.HtmlDecode(item.Text.Trim().ToLowerInvariant()));
				}
				settings.GlobalBlackListEmails = emailList.ToArray();
				emailList.Clear();
				foreach (ListItem item in _lstBlackListDomains.Items)
				{
					emailList.Add(HttpUtility.HtmlDecode(item.Text.Trim().ToLowerInvariant()));
				}
				settings.GlobalBlackListDomains = emailList.ToArray();
				settings.WhitelistOutboundEmailAddresses = _chkWhitelistOutboundEmailAddresses.Checked;
				// Every dropdown item has its number as its value, so this parses back to one of
				// 1, 2, 3, 4, 5, 7, 10, 20 or 30. When no item was explicitly selected, a
				// DropDownList reports its first item, giving 1.
				settings.TrustSenderDays = Convert.ToInt32(_ddlWhitelistOutboundEmailAddressesDays.SelectedValue);
				return settings;
			}
			set
			{
				// Only the base property is updated; the list boxes change when
				// InitializeComponent reloads them.
				base.PluginSettings = value;
			}
		}

		/// <summary>
		/// Localized about text, formatted with the full module name as its first argument.
		/// </summary>
		private string AboutDescriptionText
		{
			get
			{
				return String.Format(SenderFilterTextResource.GetText(LanguageID, (int)SenderFilterTextResource.TextIndex.AboutDescription),
					this.ModuleFullName);
			}
		}
		#endregion

		#region Protected methods

		/// <summary>
		/// Defaults must be a SenderFilterSettings because both the PluginSettings getter and
		/// InitializeComponent cast to that type.
		/// </summary>
		protected override ISettings CreateDefaultSettings()
		{
			return new SenderFilterSettings();
		}

		/// <summary>
		/// Enables or disables every control that edits a list or the trusted-sender options, and
		/// hides the four warning dialogs when editing is not allowed. The fields are used
		/// directly, so child controls must already exist when this is called. OnPreRender later
		/// sets the dialogs of the selected tab to match their Add button's Enabled state.
		/// </summary>
		protected override void SetControlAdministrationStatusCallback(Boolean administrationAllowed)
		{
			_btnAddBlackListDomain.Enabled = administrationAllowed;
			_btnAddBlackListEmail.Enabled = administrationAllowed;
			_btnAddWhiteListDomain.Enabled = administrationAllowed;
			_btnAddWhiteListEmail.Enabled = administrationAllowed;
			_btnRemoveBlackListDomain.Enabled = administrationAllowed;
			_btnRemoveBlackListEmail.Enabled = administrationAllowed;
			_btnRemoveWhiteListDomain.Enabled = administrationAllowed;
			_btnRemoveWhiteListEmail.Enabled = administrationAllowed;
			_lnkImportBlackListDomains.Enabled = administrationAllowed;
			_lnkImportBlackListEmails.Enabled = administrationAllowed;
			_lnkImportWhiteListDomains.Enabled = administrationAllowed;
			_lnkImportWhiteListEmails.Enabled = administrationAllowed;
			_lnkExportBlackListDomains.Enabled = administrationAllowed;
			_lnkExportBlackListEmails.Enabled = administrationAllowed;
			_lnkExportWhiteListDomains.Enabled = administrationAllowed;
			_lnkExportWhiteListEmails.Enabled = administrationAllowed;

			_dlgAddBlackListEmailWarningMsgBox.Visible = administrationAllowed;
			_dlgAddBlackListDomainWarningMsgBox.Visible = administrationAllowed;
			_dlgAddWhiteListEmailWarningMsgBox.Visible = administrationAllowed;
			_dlgAddWhiteListDomainWarningMsgBox.Visible = administrationAllowed;

			_chkWhitelistOutboundEmailAddresses.Enabled = administrationAllowed;
			_ddlWhitelistOutboundEmailAddressesDays.Enabled = administrationAllowed;
			_btnClearTrustedSenderList.Enabled = administrationAllowed;
		}

		protected override void CreateChildControls()
		{
			// The base controls are created before anything is added here.
			base.CreateChildControls();

			//Fix height.
			this.Height = Unit.Pixel(PLUGIN_HEIGHT_IN_PIXELS);

			// Starts empty each time the controls are built; SetErrorMessage appends to it.
			_errorMsg = new LiteralControl(String.Empty);

			_chkWhitelistOutboundEmailAddresses = new CheckBox();
			_chkWhitelistOutboundEmailAddresses.ID = "_chkWhitelistOutboundEmailAddresses";
			_plcWhitelistOutboundEmailAddressesDescription = new Control();

			_ddlWhitelistOutboundEmailAddressesDays = new DropDownList();
			_ddlWhitelistOutboundEmailAddressesDays.ID = "_ddlWhitelistOutboundEmailAddressesDays";
			// Allowed trusted-sender periods in days. A stored TrustSenderDays outside this set
			// selects no item in InitializeComponent.
			foreach (Int32 value in new Int32[] {1, 2, 3, 4, 5, 7, 10, 20, 30})
			{
				// The same string is used as text and value, so Convert.ToInt32 on SelectedValue
				// gets the number back.
				_ddlWhitelistOutboundEmailAddressesDays.Items.Add(new ListItem(Conversion.ToStringLookup(value),
					Conversion.ToStringLookup(value)));
			}

			_btnClearTrustedSenderList = new ExImageButton();
			_btnClearTrustedSenderList.ID = "_btnClearTrustedSenderList";
			_btnClearTrustedSenderList.Text = SenderFilterTextResource.GetText(LanguageID, (int)SenderFilterTextResource.TextIndex.ClearTrustedSenderList);
			// The button calls a method on the filter through the base class instead of changing
			// any list here.
			_btnClearTrustedSenderList.Click += new EventHandler(_btnClearTrustedSenderList_Click);

			_lstWhiteListEmails = new SortableListBox();
			_lstWhiteListEmails.ID = "_lstWhiteListEmails";
			// Multiple selection lets BtnRemove_Click delete several entries at once.
			_lstWhiteListEmails.SelectionMode = ListSelectionMode.Multiple;
			_lstWhiteListEmails.Width = Unit.Pixel(LISTBOX_WIDTH_IN_PIXELS);
			_lstWhiteListEmails.Height = Unit.Pixel(LISTBOX_HEIGHT_IN_PIXELS);

			_lstWhiteListDomains = new SortableListBox();
			_lstWhiteListDomains.ID = "_lstWhiteListDomains";
			_lstWhiteListDomains.SelectionMode = ListSelectionMode.Multiple;
			_lstWhiteListDomains.Width = Unit.Pixel(LISTBOX_WIDTH_IN_PIXELS);
			_lstWhiteListDomains.Height = Unit.Pixel(LISTBOX_HEIGHT_IN_PIXELS);

			_lstBlackListEmails = new SortableListBox();
			_lstBlackListEmails.ID = "_lstBlackListEmails";
			_lstBlackListEmails.SelectionMode = ListSelectionMode.Multiple;
			_lstBlackListEmails.Width = Unit.Pixel(LISTBOX_WIDTH_IN_PIXELS);
			_lstBlackListEmails.Height = Unit.Pixel(LISTBOX_HEIGHT_IN_PIXELS);

			_lstBlackListDomains = new SortableListBox();
			_lstBlackListDomains.ID = "_lstBlackListDomains";
			_lstBlackListDomains.SelectionMode = ListSelectionMode.Multiple;
			_lstBlackListDomains.Width = Unit.Pixel(LISTBOX_WIDTH_IN_PIXELS);
			_lstBlackListDomains.Height = Unit.Pixel(LISTBOX_HEIGHT_IN_PIXELS);

			_txtAddWhiteListEmail = new ExTextBox();
			_txtAddWhiteListEmail.ID = "_txtAddWhiteListEmail";
			// The watermark is also the sentinel BtnAdd_Click compares against to skip an
			// empty-looking box.
			_txtAddWhiteListEmail.WaterMarkText = SenderFilterTextResource.GetText(LanguageID, (int)SenderFilterTextResource.TextIndex.AddWhiteListEmail);
			_txtAddWhiteListEmail.Width = Unit.Pixel(LISTBOX_WIDTH_IN_PIXELS);
			_txtAddWhiteListEmail.MaxLength = TEXTBOX_ADD_MAXLENGTH;

			_txtAddWhiteListDomain = new ExTextBox();
			_txtAddWhiteListDomain.ID = "_txtAddWhiteListDomain";
			_txtAddWhiteListDomain.WaterMarkText = SenderFilterTextResource.GetText(LanguageID, (int)SenderFilterTextResource.TextIndex.AddWhiteListDomain);
			_txtAddWhiteListDomain.Width = Unit.Pixel(LISTBOX_WIDTH_IN_PIXELS);
			_txtAddWhiteListDomain.MaxLength = TEXTBOX_ADD_MAXLENGTH;

			_txtAddBlackListEmail = new ExTextBox();
			_txtAddBlackListEmail.ID = "_txtAddBlackListEmail";
			_txtAddBlackListEmail.WaterMarkText = SenderFilterTextResource.GetText(LanguageID, (int)SenderFilterTextResource.TextIndex.AddWhiteListEmail);
			_txtAddBlackListEmail.Width = Unit.Pixel(LISTBOX_WIDTH_IN_PIXELS);
			_txtAddBlackListEmail.MaxLength = TEXTBOX_ADD_MAXLENGTH;

			_txtAddBlackListDomain = new ExTextBox();
			_txtAddBlackListDomain.ID = "_txtAddBlackListDomain";
			_txtAddBlackListDomain.WaterMarkText = SenderFilterTextResource.GetText(LanguageID, (int)SenderFilterTextResource.TextIndex.AddWhiteListDomain);
			_txtAddBlackListDomain.Width = Unit.Pixel(LISTBOX_WIDTH_IN_PIXELS);
			_txtAddBlackListDomain.MaxLength = TEXTBOX_ADD_MAXLENGTH;

			// Hidden until an import link is clicked; its close event carries the user's choice
			// back to _dlgImport_OnModalDialogClose.
			_dlgImport = new ModalDialogImportFile();
			_dlgImport.ID = "_dlgImport";
			_dlgImport.OnModalDialogClose += new ModalDialogResultEventHandler(_dlgImport_OnModalDialogClose);
			_dlgImport.LanguageID = LanguageID;
			_dlgImport.Visible = false;
		
			// Yes/No question dialog shown on load when opened. ClearControlOnClose is off so that
			// the add text box keeps its text, which BtnAdd_Click reads when the answer is OK.
			_dlgAddWhiteListEmailWarningMsgBox = new ModalDialogMessageBox();
			_dlgAddWhiteListEmailWarningMsgBox.ID = "_dlgAddWhiteListEmailWarningMsgBox";
			_dlgAddWhiteListEmailWarningMsgBox.ButtonType = ModalDialogMessageBox.ButtonTypeEnum.YesNo;
			_dlgAddWhiteListEmailWarningMsgBox.MessageBoxType = ModalDialogMessageBox.MessageBoxTypeEnum.Question;
			_dlgAddWhiteListEmailWarningMsgBox.DynamicShow = ModalDialog.DynamicShowTypeEnum.ShowOnLoad;
			// All four warning dialogs share one close handler, which tells them apart by
			// CommandArgument.
			_dlgAddWhiteListEmailWarningMsgBox.OnModalDialogClose += new ModalDialogResultEventHandler(_dlgMsgBox_OnModalDialogClose);
			_dlgAddWhiteListEmailWarningMsgBox.LanguageID = LanguageID;
			_dlgAddWhiteListEmailWarningMsgBox.Title = SenderFilterTextResource.GetText(LanguageID, (int)SenderFilterTextResource.TextIndex.ConfirmAddingWhiteList);
			_dlgAddWhiteListEmailWarningMsgBox.Message = SenderFilterTextResource.GetText(LanguageID, (int)SenderFilterTextResource.TextIndex.ConfirmAddingWhiteListEmailWarningText);
			_dlgAddWhiteListEmailWarningMsgBox.Height = Unit.Pixel(WARNING_DIALOG_HEIGHT_IN_PIXELS);
			// This key must match the one on _btnAddWhiteListEmail so the close handler replays
			// the right button.
			_dlgAddWhiteListEmailWarningMsgBox.CommandArgument = CMDARG_WhiteListEmail;
			_dlgAddWhiteListEmailWarningMsgBox.ClearControlOnClose = false;

			_dlgAddWhiteListDomainWarningMsgBox = new ModalDialogMessageBox();
			_dlgAddWhiteListDomainWarningMsgBox.ID = "_dlgAddWhiteListDomainWarningMsgBox";
			_dlgAddWhiteListDomainWarningMsgBox.ButtonType = ModalDialogMessageBox.ButtonTypeEnum.YesNo;
			_dlgAddWhiteListDomainWarningMsgBox.MessageBoxType = ModalDialogMessageBox.MessageBoxTypeEnum.Question;
			_dlgAddWhiteListDomainWarningMsgBox.DynamicShow = ModalDialog.DynamicShowTypeEnum.ShowOnLoad;
			_dlgAddWhiteListDomainWarningMsgBox.OnModalDialogClose += new ModalDialogResultEventHandler(_dlgMsgBox_OnModalDialogClose);
			_dlgAddWhiteListDomainWarningMsgBox.Title = SenderFilterTextResource.GetText(LanguageID, (int)SenderFilterTextResource.TextIndex.ConfirmAddingWhiteListDomain);
			_dlgAddWhiteListDomainWarningMsgBox.Message = SenderFilterTextResource.GetText(LanguageID, (int)SenderFilterTextResource.TextIndex.ConfirmAddingWhiteListDomainWarningText);
			_dlgAddWhiteListDomainWarningMsgBox.Height = Unit.Pixel(WARNING_DIALOG_HEIGHT_IN_PIXELS);
			_dlgAddWhiteListDomainWarningMsgBox.CommandArgument = CMDARG_WhiteListDomain;
			_dlgAddWhiteListDomainWarningMsgBox.ClearControlOnClose = false;

			_dlgAddBlackListEmailWarningMsgBox = new ModalDialogMessageBox();
			_dlgAddBlackListEmailWarningMsgBox.ID = "_dlgAddBlackListEmailWarningMsgBox";
			_dlgAddBlackListEmailWarningMsgBox.ButtonType = ModalDialogMessageBox.ButtonTypeEnum.YesNo;
			_dlgAddBlackListEmailWarningMsgBox.MessageBoxType = ModalDialogMessageBox.MessageBoxTypeEnum.Question;
			_dlgAddBlackListEmailWarningMsgBox.DynamicShow = ModalDialog.DynamicShowTypeEnum.ShowOnLoad;
			_dlgAddBlackListEmailWarningMsgBox.OnModalDialogClose += new ModalDialogResultEventHandler(_dlgMsgBox_OnModalDialogClose);
			_dlgAddBlackListEmailWarningMsgBox.Title = SenderFilterTextResource.GetText(LanguageID, (int)SenderFilterTextResource.TextIndex.ConfirmAddingWhiteList);
			_dlgAddBlackListEmailWarningMsgBox.Message = SenderFilterTextResource.GetText(LanguageID, (int)SenderFilterTextResource.TextIndex.ConfirmAddingWhiteListEmailWarningText);
			_dlgAddBlackListEmailWarningMsgBox.Height = Unit.Pixel(WARNING_DIALOG_HEIGHT_IN_PIXELS);
			_dlgAddBlackListEmailWarningMsgBox.CommandArgument = CMDARG_BlackListEmail;
			_dlgAddBlackListEmailWarningMsgBox.ClearControlOnClose = false;

			_dlgAddBlackListDomainWarningMsgBox = new ModalDialogMessageBox();
			_dlgAddBlackListDomainWarningMsgBox.ID = "_dlgAddBlackListDomainWarningMsgBox";
			_dlgAddBlackListDomainWarningMsgBox.ButtonType = ModalDialogMessageBox.ButtonTypeEnum.YesNo;
			_dlgAddBlackListDomainWarningMsgBox.MessageBoxType = ModalDialogMessageBox.MessageBoxTypeEnum.Question;
			_dlgAddBlackListDomainWarningMsgBox.DynamicShow = ModalDialog.DynamicShowTypeEnum.ShowOnLoad;
			_dlgAddBlackListDomainWarningMsgBox.OnModalDialogClose += new ModalDialogResultEventHandler(_dlgMsgBox_OnModalDialogClose);
			_dlgAddBlackListDomainWarningMsgBox.Title = SenderFilterTextResource.GetText(LanguageID, (int)SenderFilterTextResource.TextIndex.ConfirmAddingWhiteListDomain);
			_dlgAddBlackListDomainWarningMsgBox.Message = SenderFilterTextResource.GetText(LanguageID, (int)SenderFilterTextResource.TextIndex.ConfirmAddingWhiteListDomainWarningText);
			_dlgAddBlackListDomainWarningMsgBox.Height = Unit.Pixel(WARNING_DIALOG_HEIGHT_IN_PIXELS);
			_dlgAddBlackListDomainWarningMsgBox.CommandArgument = CMDARG_BlackListDomain;
			_dlgAddBlackListDomainWarningMsgBox.ClearControlOnClose = false;

			// All four Add buttons share BtnAdd_Click. The command argument is the only thing
			// telling the handler which text box and list to use, and it is also passed in the
			// client postback built in OnPreRender.
			_btnAddWhiteListEmail = new ExImageButton();
			_btnAddWhiteListEmail.ID = "_btnAddWhiteListEmail";
			_btnAddWhiteListEmail.CommandArgument = CMDARG_WhiteListEmail;
			_btnAddWhiteListEmail.Click += new EventHandler(this.BtnAdd_Click);
			_btnAddWhiteListEmail.Text = CommonPhrases.GetText(LanguageID, (int)CommonPhrases.GenericPhrasesEnum.btnAdd);
			_btnAddWhiteListEmail.Style["margin-top"] = "5px";
			_btnAddWhiteListEmail.Style["float"] = "left";

			_btnAddWhiteListDomain = new ExImageButton();
			_btnAddWhiteListDomain.ID = "_btnAddWhiteListDomain";
			_btnAddWhiteListDomain.CommandArgument = CMDARG_WhiteListDomain;
			_btnAddWhiteListDomain.Click += new EventHandler(this.BtnAdd_Click);
			_btnAddWhiteListDomain.Text = CommonPhrases.GetText(LanguageID, (int)CommonPhrases.GenericPhrasesEnum.btnAdd);
			_btnAddWhiteListDomain.Style["margin-top"] = "5px";
			_btnAddWhiteListDomain.Style["float"] = "left";

			_btnAddBlackListEmail = new ExImageButton();
			_btnAddBlackListEmail.ID = "_btnAddBlackListEmail";
			_btnAddBlackListEmail.CommandArgument = CMDARG_BlackListEmail;
			_btnAddBlackListEmail.Click += new EventHandler(this.BtnAdd_Click);
			_btnAddBlackListEmail.Text = CommonPhrases.GetText(LanguageID, (int)CommonPhrases.GenericPhrasesEnum.btnAdd);
			_btnAddBlackListEmail.Style["margin-top"] = "5px";
			_btnAddBlackListEmail.Style["float"] = "left";

			_btnAddBlackListDomain = new ExImageButton();
			_btnAddBlackListDomain.ID = "_btnAddBlackListDomain";
			_btnAddBlackListDomain.CommandArgument = CMDARG_BlackListDomain;
			_btnAddBlackListDomain.Click += new EventHandler(this.BtnAdd_Click);
			_btnAddBlackListDomain.Text = CommonPhrases.GetText(LanguageID, (int)CommonPhrases.GenericPhrasesEnum.btnAdd);
			_btnAddBlackListDomain.Style["margin-top"] = "5px";
			_btnAddBlackListDomain.Style["float"] = "left";

			// Remove buttons share BtnRemove_Click and pick their list by command argument.
			_btnRemoveWhiteListEmail = new ExImageButton();
			_btnRemoveWhiteListEmail.ID = "_btnRemoveWhiteListEmail";
			_btnRemoveWhiteListEmail.CommandArgument = CMDARG_WhiteListEmail;
			_btnRemoveWhiteListEmail.Click += new EventHandler(this.BtnRemove_Click);
			_btnRemoveWhiteListEmail.Text = CommonPhrases.GetText(LanguageID, (int)CommonPhrases.GenericPhrasesEnum.btnRemove);
			_btnRemoveWhiteListEmail.Style["margin-top"] = "5px";
			_btnRemoveWhiteListEmail.Style["float"] = "left";

			_btnRemoveWhiteListDomain = new ExImageButton();
			_btnRemoveWhiteListDomain.ID = "_btnRemoveWhiteListDomain";
			_btnRemoveWhiteListDomain.CommandArgument = CMDARG_WhiteListDomain;
			_btnRemoveWhiteListDomain.Click += new EventHandler(this.BtnRemove_Click);
			_btnRemoveWhiteListDomain.Text = CommonPhrases.GetText(LanguageID, (int)CommonPhrases.GenericPhrasesEnum.btnRemove);
			_btnRemoveWhiteListDomain.Style["margin-top"] = "5px";
			_btnRemoveWhiteListDomain.Style["float"] = "left";

			_btnRemoveBlackListEmail = new ExImageButton();
			_btnRemoveBlackListEmail.ID = "_btnRemoveBlackListEmail";
			_btnRemoveBlackListEmail.CommandArgument = CMDARG_BlackListEmail;
			_btnRemoveBlackListEmail.Click += new EventHandler(this.BtnRemove_Click);
			_btnRemoveBlackListEmail.Text = CommonPhrases.GetText(LanguageID, (int)CommonPhrases.GenericPhrasesEnum.btnRemove);
			_btnRemoveBlackListEmail.Style["margin-top"] = "5px";
			_btnRemoveBlackListEmail.Style["float"] = "left";

			_btnRemoveBlackListDomain = new ExImageButton();
			_btnRemoveBlackListDomain.ID = "_btnRemoveBlackListDomain";
			_btnRemoveBlackListDomain.CommandArgument = CMDARG_BlackListDomain;
			_btnRemoveBlackListDomain.Click += new EventHandler(this.BtnRemove_Click);
			_btnRemoveBlackListDomain.Text = CommonPhrases.GetText(LanguageID, (int)CommonPhrases.GenericPhrasesEnum.btnRemove);
			_btnRemoveBlackListDomain.Style["margin-top"] = "5px";
			_btnRemoveBlackListDomain.Style["float"] = "left";

			// The AddTab order fixes the tab indexes used by the TabID constants.
			_tabCtrl = new TabCtrl();
			_tabCtrl.ID = "_tabCtrl";
			_tabCtrl.Click += new TabCtrl.TabCtrlEventHandler(_tabCtrl_Click);
			_tabCtrl.AddTab(SenderFilterTextResource.GetText(LanguageID, (int)SenderFilterTextResource.TextIndex.FilterWhiteList));
			_tabCtrl.AddTab(SenderFilterTextResource.GetText(LanguageID, (int)SenderFilterTextResource.TextIndex.FilterBlackList));
			_tabCtrl.AddTab(SenderFilterTextResource.GetText(LanguageID, (int)SenderFilterTextResource.TextIndex.TabTrustedSender));
			_tabCtrl.AddTab(CommonPhrases.GetText(LanguageID, (int)CommonPhrases.GenericPhrasesEnum.tabAbout));

			// Import links only open the shared import dialog; the list is chosen when that dialog
			// closes.
			_lnkImportWhiteListEmails = new LinkButton();
			_lnkImportWhiteListEmails.ID = "_lnkImportWhiteListEmails";
			_lnkImportWhiteListEmails.CommandArgument = CMDARG_WhiteListEmail;
			_lnkImportWhiteListEmails.Click += new EventHandler(ImportLink_Click);
			_lnkImportWhiteListEmails.Text = CommonPhrases.GetText(LanguageID, (int)CommonPhrases.GenericPhrasesEnum.btnImport);

			_lnkImportWhiteListDomains = new LinkButton();
			_lnkImportWhiteListDomains.ID = "_lnkImportWhiteListDomains";
			_lnkImportWhiteListDomains.CommandArgument = CMDARG_WhiteListDomain;
			_lnkImportWhiteListDomains.Click += new EventHandler(ImportLink_Click);
			_lnkImportWhiteListDomains.Text = CommonPhrases.GetText(LanguageID, (int)CommonPhrases.GenericPhrasesEnum.btnImport);

			_lnkImportBlackListEmails = new LinkButton();
			_lnkImportBlackListEmails.ID = "_lnkImportBlackListEmails";
			_lnkImportBlackListEmails.CommandArgument = CMDARG_BlackListEmail;
			_lnkImportBlackListEmails.Click += new EventHandler(ImportLink_Click);
			_lnkImportBlackListEmails.Text = CommonPhrases.GetText(LanguageID, (int)CommonPhrases.GenericPhrasesEnum.btnImport);

			_lnkImportBlackListDomains = new LinkButton();
			_lnkImportBlackListDomains.ID = "_lnkImportBlackListDomains";
			_lnkImportBlackListDomains.CommandArgument = CMDARG_BlackListDomain;
			_lnkImportBlackListDomains.Click += new EventHandler(ImportLink_Click);
			_lnkImportBlackListDomains.Text = CommonPhrases.GetText(LanguageID, (int)CommonPhrases.GenericPhrasesEnum.btnImport);

			// Export links stream the chosen list as a text download from ExportLink_Click.
			_lnkExportWhiteListEmails = new LinkButton();
			_lnkExportWhiteListEmails.ID = "_lnkExportWhiteListEmails";
			_lnkExportWhiteListEmails.CommandArgument = CMDARG_WhiteListEmail;
			_lnkExportWhiteListEmails.Click += new EventHandler(ExportLink_Click);
			_lnkExportWhiteListEmails.Text = CommonPhrases.GetText(LanguageID, (int)CommonPhrases.GenericPhrasesEnum.btnExport);

			_lnkExportWhiteListDomains = new LinkButton();
			_lnkExportWhiteListDomains.ID = "_lnkExportWhiteListDomains";
			_lnkExportWhiteListDomains.CommandArgument = CMDARG_WhiteListDomain;
			_lnkExportWhiteListDomains.Click += new EventHandler(ExportLink_Click);
			_lnkExportWhiteListDomains.Text = CommonPhrases.GetText(LanguageID, (int)CommonPhrases.GenericPhrasesEnum.btnExport);

			_lnkExportBlackListEmails = new LinkButton();
			_lnkExportBlackListEmails.ID = "_lnkExportBlackListEmails";
			_lnkExportBlackListEmails.CommandArgument = CMDARG_BlackListEmail;
			_lnkExportBlackListEmails.Click += new EventHandler(ExportLink_Click);
			_lnkExportBlackListEmails.Text = CommonPhrases.GetText(LanguageID, (int)CommonPhrases.GenericPhrasesEnum.btnExport);

			_lnkExportBlackListDomains = new LinkButton();
			_lnkExportBlackListDomains.ID = "_lnkExportBlackListDomains";
			_lnkExportBlackListDomains.CommandArgument = CMDARG_BlackListDomain;
			_lnkExportBlackListDomains.Click += new EventHandler(ExportLink_Click);
			_lnkExportBlackListDomains.Text = CommonPhrases.GetText(LanguageID, (int)CommonPhrases.GenericPhrasesEnum.btnExport);

			// The whitelist tab is built from raw table markup fragments interleaved with
			// controls. It opens a row and cell of the outer table and then a nested table, so the
			// fragments must stay balanced with the closing tags added at the end.
			_plcWhiteList = new Control();
			_plcWhiteList.Controls.Add(new LiteralControl("<tr><td>"));
			// The warning dialogs sit inside the tab's placeholder, so they render only while this
			// tab is visible.
			_plcWhiteList.Controls.Add(_dlgAddWhiteListEmailWarningMsgBox);
			_plcWhiteList.Controls.Add(_dlgAddWhiteListDomainWarningMsgBox);
			_plcWhiteList.Controls.Add(new LiteralControl("<table cellspacing=\"2\" cellpadding=\"2\" style=\"width:100%;border-width:0px;\">"));
			_plcWhiteList.Controls.Add(new LiteralControl("<tr style=\"vertical-align:bottom;height:15px;\"><td style=\"font-weight:bold;\">" + SenderFilterTextResource.GetText(LanguageID, (int)SenderFilterTextResource.TextIndex.FilterWhiteList) + " :: " + SenderFilterTextResource.GetText(LanguageID, (int)SenderFilterTextResource.TextIndex.WhitelistEmailPlural) + "</td>"));
			// The header cell takes the list width (200px), so the import and export links line up
			// over the list box.
			_plcWhiteList.Controls.Add(new LiteralControl("<td style=\"width:" + _lstWhiteListEmails.Width.ToString() +";padding-right:20px;white-space:nowrap;text-align:center;\">[&nbsp;"));
			_plcWhiteList.Controls.Add(_lnkImportWhiteListEmails);
			_plcWhiteList.Controls.Add(new LiteralControl("&nbsp;]&nbsp;&nbsp;&nbsp;[&nbsp;"));
			_plcWhiteList.Controls.Add(_lnkExportWhiteListEmails);
			_plcWhiteList.Controls.Add(new LiteralControl("&nbsp;]</td></tr>"));

			_plcWhiteList.Controls.Add(new LiteralControl("<tr><td style=\"white-space:nowrap;vertical-align:top;\">" + SenderFilterTextResource.GetText(LanguageID, (int)SenderFilterTextResource.TextIndex.WhitelistEmail) + "<br/>"));
			_plcWhiteList.Controls.Add(_txtAddWhiteListEmail);
			_plcWhiteList.Controls.Add(new LiteralControl("<br/>"));
			_plcWhiteList.Controls.Add(_btnAddWhiteListEmail);
			_plcWhiteList.Controls.Add(new LiteralControl("</td><td style=\"width:" + _lstWhiteListDomains.Width.ToString() + ";padding-right:20px;vertical-align:top;text-align:center;\">"));
			_plcWhiteList.Controls.Add(_lstWhiteListEmails);
			_plcWhiteList.Controls.Add(new LiteralControl("<br/>"));
			_plcWhiteList.Controls.Add(_btnRemoveWhiteListEmail);
			_plcWhiteList.Controls.Add(new LiteralControl("</td></tr>"));

			// Dotted separator row between the address section and the domain section.
			_plcWhiteList.Controls.Add(new LiteralControl("<tr><td colspan=\"2\" style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\"><img src=\"/img/tdot.gif\" style=\"border-width:0px;height:9px;\"/></td></tr>"));
			_plcWhiteList.Controls.Add(new LiteralControl("<tr style=\"vertical-align:bottom;height:15px;\"><td style=\"font-weight:bold;\">" + SenderFilterTextResource.GetText(LanguageID, (int)SenderFilterTextResource.TextIndex.FilterWhiteList) + " :: " + SenderFilterTextResource.GetText(LanguageID, (int)SenderFilterTextResource.TextIndex.WhitelistDomainPlural) + "</td>"));
			_plcWhiteList.Controls.Add(new LiteralControl("<td style=\"width:" + _lstWhiteListDomains.Width.ToString() + ";padding-right:20px;white-space:nowrap;text-align:center;\">[&nbsp;"));
			_plcWhiteList.Controls.Add(_lnkImportWhiteListDomains);
			_plcWhiteList.Controls.Add(new LiteralControl("&nbsp;]&nbsp;&nbsp;&nbsp;[&nbsp;"));
			_plcWhiteList.Controls.Add(_lnkExportWhiteListDomains);
			_plcWhiteList.Controls.Add(new LiteralControl("&nbsp;]</td></tr>"));

			_plcWhiteList.Controls.Add(new LiteralControl("<tr><td style=\"white-space:nowrap;vertical-align:top;\">" + SenderFilterTextResource.GetText(LanguageID, (int)SenderFilterTextResource.TextIndex.WhitelistDomain) + "<br/>"));
			_plcWhiteList.Controls.Add(_txtAddWhiteListDomain);
			_plcWhiteList.Controls.Add(new LiteralControl("<br/>"));
			_plcWhiteList.Controls.Add(_btnAddWhiteListDomain);
			_plcWhiteList.Controls.Add(new LiteralControl("</td><td style=\"width:" + _lstWhiteListDomains.Width.ToString() + ";padding-right:20px;vertical-align:top;text-align:center;\">"));
			_plcWhiteList.Controls.Add(_lstWhiteListDomains);
			_plcWhiteList.Controls.Add(new LiteralControl("<br/>"));
			_plcWhiteList.Controls.Add(_btnRemoveWhiteListDomain);
			_plcWhiteList.Controls.Add(new LiteralControl("</td></tr>"));
			// Closes the nested table and the outer row opened at the start of this placeholder.
			_plcWhiteList.Controls.Add(new LiteralControl("</table></td></tr>"));

			// The blacklist tab mirrors the whitelist layout, with its own controls and dialogs.
			_plcBlackList = new Control();
			_plcBlackList.Controls.Add(new LiteralControl("<tr><td>"));
			_plcBlackList.Controls.Add(_dlgAddBlackListEmailWarningMsgBox);
			_plcBlackList.Controls.Add(_dlgAddBlackListDomainWarningMsgBox);
			_plcBlackList.Controls.Add(new LiteralControl("<table cellspacing=\"2\" cellpadding=\"2\" style=\"width:100%;border-width:0px;\">"));
			_plcBlackList.Controls.Add(new LiteralControl("<tr style=\"vertical-align:bottom;height:15px;\"><td style=\"font-weight:bold;\">" + SenderFilterTextResource.GetText(LanguageID, (int)SenderFilterTextResource.TextIndex.FilterBlackList) + " :: " + SenderFilterTextResource.GetText(LanguageID, (int)SenderFilterTextResource.TextIndex.WhitelistEmailPlural) + "</td>"));
			_plcBlackList.Controls.Add(new LiteralControl("<td style=\"width:" + _lstBlackListEmails.Width.ToString() + ";padding-right:20px;white-space:nowrap;text-align:center;\">[&nbsp;"));
			_plcBlackList.Controls.Add(_lnkImportBlackListEmails);
			_plcBlackList.Controls.Add(new LiteralControl("&nbsp;]&nbsp;&nbsp;&nbsp;[&nbsp;"));
			_plcBlackList.Controls.Add(_lnkExportBlackListEmails);
			_plcBlackList.Controls.Add(new LiteralControl("&nbsp;]</td></tr>"));

			_plcBlackList.Controls.Add(new LiteralControl("<tr><td style=\"white-space:nowrap;vertical-align:top;\">" + SenderFilterTextResource.GetText(LanguageID, (int)SenderFilterTextResource.TextIndex.WhitelistEmail) + "<br/>"));
			_plcBlackList.Controls.Add(_txtAddBlackListEmail);
			_plcBlackList.Controls.Add(new LiteralControl("<br/>"));
			_plcBlackList.Controls.Add(_btnAddBlackListEmail);
			_plcBlackList.Controls.Add(new LiteralControl("</td><td style=\"width:" + _lstBlackListDomains.Width.ToString() + ";padding-right:20px;vertical-align:top;text-align:center;\">"));
			_plcBlackList.Controls.Add(_lstBlackListEmails);
			_plcBlackList.Controls.Add(new LiteralControl("<br/>"));
			_plcBlackList.Controls.Add(_btnRemoveBlackListEmail);
			_plcBlackList.Controls.Add(new LiteralControl("</td></tr>"));

			_plcBlackList.Controls.Add(new LiteralControl("<tr><td colspan=\"2\" style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\"><img src=\"/img/tdot.gif\" style=\"border-width:0px;height:9px;\"/></td></tr>"));
			_plcBlackList.Controls.Add(new LiteralControl("<tr style=\"vertical-align:bottom;height:15px;\"><td style=\"font-weight:bold;\">" + SenderFilterTextResource.GetText(LanguageID, (int)SenderFilterTextResource.TextIndex.FilterBlackList) + " :: " + SenderFilterTextResource.GetText(LanguageID, (int)SenderFilterTextResource.TextIndex.WhitelistDomainPlural) + "</td>"));
			_plcBlackList.Controls.Add(new LiteralControl("<td style=\"width:" + _lstBlackListDomains.Width.ToString() + ";padding-right:20px;white-space:nowrap;text-align:center;\">[&nbsp;"));
			_plcBlackList.Controls.Add(_lnkImportBlackListDomains);
			_plcBlackList.Controls.Add(new LiteralControl("&nbsp;]&nbsp;&nbsp;&nbsp;[&nbsp;"));
			_plcBlackList.Controls.Add(_lnkExportBlackListDomains);
			_plcBlackList.Controls.Add(new LiteralControl("&nbsp;]</td></tr>"));

			_plcBlackList.Controls.Add(new LiteralControl("<tr><td style=\"white-space:nowrap;vertical-align:top;\">" + SenderFilterTextResource.GetText(LanguageID, (int)SenderFilterTextResource.TextIndex.WhitelistDomain) + "<br/>"));
			_plcBlackList.Controls.Add(_txtAddBlackListDomain);
			_plcBlackList.Controls.Add(new LiteralControl("<br/>"));
			_plcBlackList.Controls.Add(_btnAddBlackListDomain);
			_plcBlackList.Controls.Add(new LiteralControl("</td><td style=\"width:" + _lstBlackListDomains.Width.ToString() + ";padding-right:20px;vertical-align:top;text-align:center;\">"));
			_plcBlackList.Controls.Add(_lstBlackListDomains);
			_plcBlackList.Controls.Add(new LiteralControl("<br/>"));
			_plcBlackList.Controls.Add(_btnRemoveBlackListDomain);
			_plcBlackList.Controls.Add(new LiteralControl("</td></tr>"));
			_plcBlackList.Controls.Add(new LiteralControl("</table></td></tr>"));

			// Trusted-sender tab: a description row, the on/off check box, the day count and the
			// clear button.
			_plcWhitelistOutboundEmailAddresses = new Control();
			_plcWhitelistOutboundEmailAddresses.Controls.Add(new LiteralControl("<tr><td colspan=\"2\" style=\"padding-bottom:15px;\">" + SenderFilterTextResource.GetText(LanguageID, (int)SenderFilterTextResource.TextIndex.WhitelistOutboundEmailAddressesDescription) + "</tr></td>"));
			_plcWhitelistOutboundEmailAddresses.Controls.Add(new LiteralControl("<tr><td style=\"white-space:nowrap;vertical-align:top;\">" + SenderFilterTextResource.GetText(LanguageID, (int)SenderFilterTextResource.TextIndex.WhitelistOutboundEmailAddresses) + "</td><td style=\"white-space:nowrap;vertical-align:top;width:100%;\">"));
			_plcWhitelistOutboundEmailAddresses.Controls.Add(_chkWhitelistOutboundEmailAddresses);
			_plcWhitelistOutboundEmailAddresses.Controls.Add(new LiteralControl("</td></tr><tr><td style=\"white-space:nowrap;vertical-align:top;\">" + SenderFilterTextResource.GetText(LanguageID, (int)SenderFilterTextResource.TextIndex.WhitelistOutboundEmailAddressesDays) + "</td><td style=\"white-space:nowrap;vertical-align:top;width:100%;\">"));
			_plcWhitelistOutboundEmailAddresses.Controls.Add(_ddlWhitelistOutboundEmailAddressesDays);
			_plcWhitelistOutboundEmailAddresses.Controls.Add(new LiteralControl("</td></tr>"));
			_plcWhitelistOutboundEmailAddresses.Controls.Add(new LiteralControl("<tr><td>&nbsp;</td><td>"));
			_plcWhitelistOutboundEmailAddresses.Controls.Add(_btnClearTrustedSenderList);
			_plcWhitelistOutboundEmailAddresses.Controls.Add(new LiteralControl("</td></tr>"));

			// The about content is rebuilt from resource text whenever the controls are built, so
			// view state is switched off for it.
			_plcAbout = new Control();
			_plcAbout.EnableViewState = false;
			_plcAbout.Controls.Add(new LiteralControl("<tr><td><b>" + this.ModuleFullName + "</b><br/><br/>" + this.AboutDescriptionText));
			// The description is added as its own control so InitializeComponent can hide it
			// separately from the rest of the about text.
			_plcWhitelistOutboundEmailAddressesDescription.Controls.Add(new LiteralControl("<br/><br/>" + SenderFilterTextResource.GetText(LanguageID, (int)SenderFilterTextResource.TextIndex.WhitelistOutboundEmailAddressesDescription)));
			_plcAbout.Controls.Add(_plcWhitelistOutboundEmailAddressesDescription);
			_plcAbout.Controls.Add(new LiteralControl("</td></tr>"));

			// Controls.Add order sets the rendered HTML: outer table, import dialog, error text,
			// tab strip, separator, then the four tab placeholders inside the same table.
			Controls.Add(new LiteralControl("<table cellspacing=\"0\" cellpadding=\"0\" style=\"width:100%;border-width:0px;\"><tr><td>"));
			// The import dialog sits outside the tab placeholders, so it stays available whichever
			// list tab opened it.
			Controls.Add(_dlgImport);
			Controls.Add(_errorMsg);
			Controls.Add(_tabCtrl);
			Controls.Add(new LiteralControl("</td></tr><tr><td colspan=\"2\" style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\"><img src=\"/img/tdot.gif\" style=\"border-width:0px;height:9px;\"/></td></tr>"));
			Controls.Add(_plcWhiteList);
			Controls.Add(_plcBlackList);
			Controls.Add(_plcWhitelistOutboundEmailAddresses);
			Controls.Add(_plcAbout);
			Controls.Add(new LiteralControl("</table>"));
		}

		/// <summary>
		/// Passes the name ClearTrustList, with no argument, to the base invocation call; the lists
		/// on this panel are not touched.
		/// </summary>
		private void _btnClearTrustedSenderList_Click(object sender, EventArgs e)
		{
			MailFilterMethodInvocation("ClearTrustList", null);
		}

		/// <summary>
		/// Handles the close of any warning dialog. On an OK result it replays the matching Add
		/// button, so the text that failed the client pattern is still added. Whatever the answer,
		/// it then clears that list's text box.
		/// </summary>
		private void _dlgMsgBox_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
		{
			ModalDialogMessageBox dlgMsgBox = sender as ModalDialogMessageBox;
			if (dlgMsgBox != null)
			{
				// Any result other than the exact string OK leaves the lists unchanged.
				if (e != null &&
					e.Result != null &&
					e.Result == "OK")
				{
					ExImageButton confirmOKButton = null;
					if (dlgMsgBox.CommandArgument == CMDARG_WhiteListEmail)
						confirmOKButton = _btnAddWhiteListEmail;
					else if (dlgMsgBox.CommandArgument == CMDARG_WhiteListDomain)
						confirmOKButton = _btnAddWhiteListDomain;
					else if (dlgMsgBox.CommandArgument == CMDARG_BlackListEmail)
						confirmOKButton = _btnAddBlackListEmail;
					else if (dlgMsgBox.CommandArgument == CMDARG_BlackListDomain)
						confirmOKButton = _btnAddBlackListDomain;
					if (confirmOKButton != null)
					{
						// Calls the Add handler directly with the button as sender, because
						// BtnAdd_Click picks its list from the sender's CommandArgument.
						BtnAdd_Click(confirmOKButton, EventArgs.Empty);
					}
				}
				
				// The text box is cleared for every answer; after OK it is already empty, since
				// BtnAdd_Click clears it.
				ExTextBox txt = null;
				if (dlgMsgBox.CommandArgument == CMDARG_WhiteListEmail)
					txt = _txtAddWhiteListEmail;
				else if (dlgMsgBox.CommandArgument == CMDARG_WhiteListDomain)
					txt = _txtAddWhiteListDomain;
				else if (dlgMsgBox.CommandArgument == CMDARG_BlackListEmail)
					txt = _txtAddBlackListEmail;
				else if (dlgMsgBox.CommandArgument == CMDARG_BlackListDomain)
					txt = _txtAddBlackListDomain;
				if (txt != null) txt.Text = String.Empty;

				// The dialog is left visible here; OnPreRender then sets it from its Add button's
				// Enabled state when its tab is shown.
				dlgMsgBox.Visible = true;
			}
		}

		/// <summary>
		/// Reloads the four list boxes from base.PluginSettings, HTML-encoding each entry and
		/// sorting each list; with no settings the lists end up empty. When settings exist it also
		/// hides the trusted-sender tab and the description in the about tab, sets the check box
		/// and selects the matching day count. The whitelist tab is always shown first afterwards,
		/// which also clears all add boxes.
		/// </summary>
		protected override void InitializeComponent()
		{
			EnsureChildControls();

			_lstBlackListDomains.Items.Clear();
			_lstBlackListEmails.Items.Clear();
			_lstWhiteListDomains.Items.Clear();
			_lstWhiteListEmails.Items.Clear();
			if (base.PluginSettings != null)
			{
				SenderFilterSettings settings = base.PluginSettings as SenderFilterSettings;
				foreach (String s in settings.GlobalWhiteListEmails)
					_lstWhiteListEmails.Items.Add(HttpUtility.HtmlEncode(s));
				foreach (String s in settings.GlobalWhiteListDomains)
					_lstWhiteListDomains.Items.Add(HttpUtility.HtmlEncode(s));
				foreach (String s in settings.GlobalBlackListEmails)
					_lstBlackListEmails.Items.Add(HttpUtility.HtmlEncode(s));
				foreach (String s in settings.GlobalBlackListDomains)
					_lstBlackListDomains.Items.Add(HttpUtility.HtmlEncode(s));
				_lstWhiteListEmails.Sort();
				_lstWhiteListDomains.Sort();
				_lstBlackListEmails.Sort();
				_lstBlackListDomains.Sort();

				_tabCtrl.TabVisibleState(TabID_TrustedSender, false);
				_plcWhitelistOutboundEmailAddressesDescription.Visible = false;
				_chkWhitelistOutboundEmailAddresses.Checked = settings.WhitelistOutboundEmailAddresses;
				foreach (ListItem item in _ddlWhitelistOutboundEmailAddressesDays.Items)
				{
					if (Convert.ToInt32(item.Value) == settings.TrustSenderDays)
					{
						item.Selected = true;
						break;
					}
				}
			}

			SetVisibleTab(0);
		}

		/// <summary>
		/// Merges the lines of an import file into the list chosen by the dialog's command
		/// argument. Any non-null result is processed: OVERWRITE empties the target list first, and
		/// any other result appends. Each line is trimmed and lowercased, then kept only if it
		/// passes the address or domain check and is not already in the opposite list. The target
		/// list is sorted at the end.
		/// </summary>
		private void _dlgImport_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
		{
			if (sender == _dlgImport && e != null && e.Result != null)
			{
				//Get the relevant listbox that we should use.
				SortableListBox lstWhiteOrBlackList = null;
				// The opposite list for the same kind of entry, used to keep an entry out of both
				// the whitelist and the blacklist.
				SortableListBox lstBlackOrWhiteList = null;

				// Exactly one flag is set by the branches below; with an unknown command argument
				// both stay false and the list stays null, so nothing is imported.
				Boolean isEmail = false;
				Boolean isDomain = false;

				if (_dlgImport.CommandArgument == CMDARG_WhiteListEmail)
				{
					isEmail = true;
					lstWhiteOrBlackList = _lstWhiteListEmails;
					lstBlackOrWhiteList = _lstBlackListEmails;
				}
				else if (_dlgImport.CommandArgument == CMDARG_WhiteListDomain)
				{
					isDomain = true;
					lstWhiteOrBlackList = _lstWhiteListDomains;
					lstBlackOrWhiteList = _lstBlackListDomains;
				}
				else if (_dlgImport.CommandArgument == CMDARG_BlackListEmail)
				{
					isEmail = true;
					lstWhiteOrBlackList = _lstBlackListEmails;
					lstBlackOrWhiteList = _lstWhiteListEmails;
				}
				else if (_dlgImport.CommandArgument == CMDARG_BlackListDomain)
				{
					isDomain = true;
					lstWhiteOrBlackList = _lstBlackListDomains;
					lstBlackOrWhiteList = _lstWhiteListDomains;
				}

				// An import with no lines leaves the list untouched, even when overwrite was
				// chosen.
				if (lstWhiteOrBlackList != null && _dlgImport.ImportedLines != null)
				{
					if (e.Result == "OVERWRITE")
					{
						lstWhiteOrBlackList.Items.Clear();
					}

					//Begin the content validation.
					foreach (String s in _dlgImport.ImportedLines)
					{
						string txt = s.Trim().ToLowerInvariant();
						Boolean valid = false;

						// Imported addresses are checked with ValidateEmail only, while domains
						// also accept the wildcard form below.
						if (isEmail && MailStrategy.ValidateEmail(txt))
						{
							valid = true;
						}
						else if (isDomain)
						{
							if (MailStrategy.ValidateDomain(txt) ||
								MailStrategy.ValidateWildcardDomain(txt))
							{
								valid = true;
							}
						}
						if (valid)
						{
							// The new item is built the way list items are stored, HTML-encoded,
							// so the Contains check compares like with like.
							ListItem item = new ListItem(HttpUtility.HtmlEncode(txt));
							// Contains compares by text and value, and an item built from text
							// alone uses that text as its value, so this is an exact match on the
							// encoded lowercase string. Only the opposite list is checked here.
							if (!lstBlackOrWhiteList.Items.Contains(item))		//do not save the item if it exists in the opposite list.
							{
								lstWhiteOrBlackList.Items.Add(item);
							}
						}
					}

					lstWhiteOrBlackList.Sort();
				}
			}
		}

		/// <summary>
		/// Stamps the shared import dialog with the link's list key and opens it; the actual import
		/// happens in the dialog's close handler.
		/// </summary>
		private void ImportLink_Click(Object sender, EventArgs e)
		{
			LinkButton lnk = sender as LinkButton;
			if (lnk != null)
			{
				_dlgImport.CommandArgument = lnk.CommandArgument;
				// The chained assignment sets InitializeDialog to true first and then Visible to
				// the same value.
				_dlgImport.Visible = _dlgImport.InitializeDialog = true;
			}
		}

		/// <summary>
		/// Sends the chosen list as a plain-text download. Entries are HTML-decoded and joined with
		/// semicolons. An empty list sends nothing, and the page renders normally.
		/// </summary>
		private void ExportLink_Click(Object sender, EventArgs e)
		{
			LinkButton lnk = sender as LinkButton;
			if (lnk != null)
			{
				ListBox lst = null;
				String filename = null;
				if (lnk.CommandArgument == CMDARG_WhiteListEmail)
				{
					lst = _lstWhiteListEmails;
					filename = "SenderFilter_Email_Whitelist.txt";
				}
				else if (lnk.CommandArgument == CMDARG_WhiteListDomain)
				{
					lst = _lstWhiteListDomains;
					filename = "SenderFilter_Domain_Whitelist.txt";
				}
				else if (lnk.CommandArgument == CMDARG_BlackListEmail)
				{
					lst = _lstBlackListEmails;
					filename = "SenderFilter_Email_Blacklist.txt";
				}
				else if (lnk.CommandArgument == CMDARG_BlackListDomain)
				{
					lst = _lstBlackListDomains;
					filename = "SenderFilter_Domain_Blacklist.txt";
				}
				if (lst != null)
				{
					StringBuilder buff = new StringBuilder(1024);
					foreach (ListItem i in lst.Items)
					{
						// A separator goes before every entry except the first, so "a.com" and
						// "b.com" become "a.com;b.com" (11 characters).
						if (buff.Length != 0) buff.Append(';');
						buff.Append(HttpUtility.HtmlDecode(i.Text));
					}

					if (buff.Length != 0)
					{
						// The page output so far is discarded so that only the list text reaches
						// the client.
						Page.Response.Clear();
						Page.Response.Buffer = true;
						Page.Response.BufferOutput = true;
						Page.Response.ContentEncoding = new UTF8Encoding();
						Page.Response.AddHeader("Content-Type", "text/plain");
						Page.Response.AddHeader("Content-Length", Conversion.ToStringLookup(buff.Length));
						// The file name is fixed per list, and size repeats the character count
						// used for Content-Length.
						Page.Response.AddHeader("Content-Disposition", "attachment; filename=" + filename + "; size=" + buff.Length);
						Page.Response.Write(buff.ToString());
						Page.Response.Flush();
						// Ending the response stops the rest of the page from being rendered into
						// the download.
						Page.Response.End();
					}
				}
			}
		}

		/// <summary>
		/// The tab strip has already updated SelectedIndex; this applies it to the placeholders.
		/// </summary>
		private void _tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
		{
			SetVisibleTab(_tabCtrl.SelectedIndex);
		}

		/// <summary>
		/// Shows only the placeholder whose TabID matches idx; an idx outside 0 to 3 hides all
		/// four. All add text boxes are emptied, so unsent text is lost on every tab switch.
		/// </summary>
		private void SetVisibleTab(int idx)
		{
			_tabCtrl.SelectedIndex = idx;
			_plcWhiteList.Visible = (idx == TabID_WhiteList);
			_plcBlackList.Visible = (idx == TabID_BlackList);
			_plcWhitelistOutboundEmailAddresses.Visible = (idx == TabID_TrustedSender);
			_plcAbout.Visible = (idx == TabID_About);

			_txtAddBlackListDomain.Text = String.Empty;
			_txtAddBlackListEmail.Text = String.Empty;
			_txtAddWhiteListDomain.Text = String.Empty;
			_txtAddWhiteListEmail.Text = String.Empty;
		}

		/// <summary>
		/// Adds the text of the button's text box to the button's list. The text is lowercased and
		/// HTML-encoded first. An entry already in the opposite list gives a localized error
		/// instead, and an entry already in the same list is silently skipped. The list is
		/// re-sorted and the text box emptied afterwards.
		/// </summary>
		private void BtnAdd_Click(Object sender, EventArgs e)
		{
			ExImageButton clickedBtn = sender as ExImageButton;
			if (clickedBtn != null)
			{
				String cmdArg = clickedBtn.CommandArgument;
				ExTextBox txtAdd = null;
				SortableListBox lstAdd = null;
				SortableListBox lstCheckExisting = null;
				// Every branch that sets txtAdd also sets this index, so the sentinel is never
				// passed to the resource lookup.
				Int32 msgErrorIndex = Int32.MinValue;

				if (cmdArg == CMDARG_WhiteListEmail)
				{
					txtAdd = _txtAddWhiteListEmail;
					lstAdd = _lstWhiteListEmails;
					lstCheckExisting = _lstBlackListEmails;
					msgErrorIndex = (Int32)SenderFilterTextResource.TextIndex.WhitelistEmailIsBlacklistedAlready;
				}
				else if (cmdArg == CMDARG_WhiteListDomain)
				{
					txtAdd = _txtAddWhiteListDomain;
					lstAdd = _lstWhiteListDomains;
					lstCheckExisting = _lstBlackListDomains;
					msgErrorIndex = (Int32)SenderFilterTextResource.TextIndex.WhitelistDomainIsBlacklistedAlready;
				}
				else if (cmdArg == CMDARG_BlackListEmail)
				{
					txtAdd = _txtAddBlackListEmail;
					lstAdd = _lstBlackListEmails;
					lstCheckExisting = _lstWhiteListEmails;
					msgErrorIndex = (Int32)SenderFilterTextResource.TextIndex.BlacklistEmailIsWhitelistedAlready;
				}
				else if (cmdArg == CMDARG_BlackListDomain)
				{
					txtAdd = _txtAddBlackListDomain;
					lstAdd = _lstBlackListDomains;
					lstCheckExisting = _lstWhiteListDomains;
					msgErrorIndex = (Int32)SenderFilterTextResource.TextIndex.BlacklistDomainIsWhitelistedAlready;
				}

				if (txtAdd != null)
				{
					if (lstAdd != null)
					{
						String txt = txtAdd.Text.Trim();
						// Text equal to the watermark is treated as no input and is not added.
						if (txt != txtAdd.WaterMarkText)
						{
							ListItem newItem = new ListItem(HttpUtility.HtmlEncode(txt.ToLowerInvariant()));
							// Blocks putting one entry on both the whitelist and the blacklist of
							// the same kind.
							if (lstCheckExisting.Items.Contains(newItem))
							{
								SetErrorMessage(SenderFilterTextResource.GetText(LanguageID, msgErrorIndex));
							}
							else
							{
								if (!lstAdd.Items.Contains(newItem)) lstAdd.Items.Add(newItem);
							}
						}
						// Sorting runs even when nothing was added.
						lstAdd.Sort();
					}
					// The text box is cleared whether or not the entry was accepted.
					txtAdd.Text = String.Empty;
				}
			}
		}

		/// <summary>
		/// Removes every selected item from the list chosen by the button's command argument and
		/// re-sorts it; with nothing selected the list is only sorted.
		/// </summary>
		private void BtnRemove_Click(Object sender, EventArgs e)
		{
			ExImageButton clickedBtn = sender as ExImageButton;
			if (clickedBtn != null)
			{
				String cmdArg = clickedBtn.CommandArgument;
				SortableListBox lstRemove = null;
				if (cmdArg == CMDARG_WhiteListEmail)
				{
					lstRemove = _lstWhiteListEmails;
				}
				else if (cmdArg == CMDARG_WhiteListDomain)
				{
					lstRemove = _lstWhiteListDomains;
				}
				else if (cmdArg == CMDARG_BlackListEmail)
				{
					lstRemove = _lstBlackListEmails;
				}
				else if (cmdArg == CMDARG_BlackListDomain)
				{
					lstRemove = _lstBlackListDomains;
				}

				if (lstRemove != null)
				{
					// Selected items are collected first, because removing items while enumerating
					// the same collection would throw.
					List<ListItem> remove = new List<ListItem>();
					foreach (ListItem item in lstRemove.Items)
					{
						if (item.Selected) remove.Add(item);
					}
					foreach (ListItem item in remove)
					{
						lstRemove.Items.Remove(item);
					}
					lstRemove.Sort();
				}
			}
		}

		/// <summary>
		/// Appends rather than replaces, so several errors in one request stack up; the text is
		/// inserted as raw HTML.
		/// </summary>
		private void SetErrorMessage(String txt)
		{
			_errorMsg.Text += "<div style=\"color:#ff0000;\">" + txt + "</div>";
		}

		/// <summary>
		/// No server-side check is done here; entries are screened in the add and import paths
		/// instead.
		/// </summary>
		public override Boolean ValidateSettings()
		{
			return true;
		}

		/// <summary>
		/// Runs on every request after the event handlers, so the client scripts and dialog
		/// visibility follow the tab selected in this request. Only the visible list tab gets its
		/// scripts.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			if (_tabCtrl.SelectedIndex == TabID_WhiteList)
			{
				// Registers each Add button as the default button of its text box.
				ASPNetHelper.RegisterDefaultButton(_txtAddWhiteListEmail, _btnAddWhiteListEmail);
				ASPNetHelper.RegisterDefaultButton(_txtAddWhiteListDomain, _btnAddWhiteListDomain);

				// The click script tests the box against the pattern. On a match it shows the wait
				// dialog and posts back with the button's command argument; otherwise it opens the
				// warning dialog, and both paths return false to cancel the normal click.
				// Backslashes are doubled for the JavaScript string literal: the \. in the pattern
				// is written as \\. in the script and read back as \. by RegExp.
				_btnAddWhiteListEmail.OnClickScript =
					"var re=new RegExp('" + ValidateEmailAllowWildcards.Replace("\\", "\\\\") + "');" +
                    "if(document.getElementById('" + _txtAddWhiteListEmail.ClientID + "').value.match(re)){SfCJS.OnButtonClickWaitDialog();" + ASPNetHelper.GetPostBackEventReference(Page, _btnAddWhiteListEmail, _btnAddWhiteListEmail.CommandArgument) + ";return false;}" +
					"else{" + _dlgAddWhiteListEmailWarningMsgBox.GetModalDialogOpenScript() + ";return false;}";				
				// Same flow for domains, using the domain pattern and the domain warning dialog.
				_btnAddWhiteListDomain.OnClickScript =
					"var re=new RegExp('" + ValidateDomainAllowWildcards.Replace("\\", "\\\\") + "');" +
					"if(document.getElementById('" + _txtAddWhiteListDomain.ClientID + "').value.match(re)){SfCJS.OnButtonClickWaitDialog();" + ASPNetHelper.GetPostBackEventReference(Page, _btnAddWhiteListDomain, _btnAddWhiteListDomain.CommandArgument) + ";return false;}" +
					"else{" + _dlgAddWhiteListDomainWarningMsgBox.GetModalDialogOpenScript() + ";return false;}";

				// Set visible again here only when adding is allowed, because the client script
				// needs the dialogs on the page to open them.
				_dlgAddWhiteListEmailWarningMsgBox.Visible = _btnAddWhiteListEmail.Enabled;
				_dlgAddWhiteListDomainWarningMsgBox.Visible = _btnAddWhiteListDomain.Enabled;
			}
			else if (_tabCtrl.SelectedIndex == TabID_BlackList)
			{
				// The blacklist tab gets the same default-button wiring as the whitelist tab.
				ASPNetHelper.RegisterDefaultButton(_txtAddBlackListEmail, _btnAddBlackListEmail);
				ASPNetHelper.RegisterDefaultButton(_txtAddBlackListDomain, _btnAddBlackListDomain);

				// Same client check as the whitelist, opening the blacklist dialogs when the text
				// does not match.
				_btnAddBlackListEmail.OnClickScript =
					"var re=new RegExp('" + ValidateEmailAllowWildcards.Replace("\\", "\\\\") + "');" +
					"if(document.getElementById('" + _txtAddBlackListEmail.ClientID + "').value.match(re)){SfCJS.OnButtonClickWaitDialog();" + ASPNetHelper.GetPostBackEventReference(Page, _btnAddBlackListEmail, _btnAddBlackListEmail.CommandArgument) + ";return false;}" +
					"else{" + _dlgAddBlackListEmailWarningMsgBox.GetModalDialogOpenScript() + ";return false;}";
				_btnAddBlackListDomain.OnClickScript =
					"var re=new RegExp('" + ValidateDomainAllowWildcards.Replace("\\", "\\\\") + "');" +
					"if(document.getElementById('" + _txtAddBlackListDomain.ClientID + "').value.match(re)){SfCJS.OnButtonClickWaitDialog();" + ASPNetHelper.GetPostBackEventReference(Page, _btnAddBlackListDomain, _btnAddBlackListDomain.CommandArgument) + ";return false;}" +
					"else{" + _dlgAddBlackListDomainWarningMsgBox.GetModalDialogOpenScript() + ";return false;}";

				// As on the whitelist tab, the dialogs stay on the page only while their Add
				// buttons are enabled, since the click scripts open them.
				_dlgAddBlackListEmailWarningMsgBox.Visible = _btnAddBlackListEmail.Enabled;
				_dlgAddBlackListDomainWarningMsgBox.Visible = _btnAddBlackListDomain.Enabled;
			}
		}
		#endregion
	}
}
