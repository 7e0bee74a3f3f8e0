/*
 * Builds a tabbed administration panel for editing four sender lists: whitelisted emails,
 * whitelisted domains, blacklisted emails and blacklisted domains, with an about tab alongside
 * them. The host supplies the language ID, the about text and a settings object, and the four
 * lists are read from and written back to that object by reflection, using property names given to
 * the constructor. OnInitializePluginControl fills the list boxes from the settings, and the add,
 * remove, import and warning-dialog handlers then edit only the list boxes across postbacks. The
 * PluginSettings getter copies the list boxes back into the settings object. An entry already held
 * by the opposite list (white versus black, of the same kind) is refused both when added by hand
 * and when imported.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Reflection;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web;

namespace PellaLor.Common.Policy.Filter.Sender.Web
{
    /// <summary>
    /// Generic over the host's settings type. Implementing INamingContainer gives the child
    /// controls page-unique client IDs, which the generated click scripts depend on when they look
    /// up text boxes by ClientID.
    /// </summary>
    internal sealed class SenderFilterCommonAdministrationCtrl<TSETTINGS> : Control, INamingContainer where TSETTINGS : ISettings
    {
        #region [ Fields ]

        private const string ValidateEmailAllowWildcards = "^([a-zA-Z0-9_*?]+(?:[a-zA-Z0-9-._*?]*[a-zA-Z0-9_*?])?)@([a-zA-Z0-9_*?]+(?:[a-zA-Z0-9-._*?]*[a-zA-Z0-9*?])?)\\.([a-zA-Z0-9_*?]+[a-zA-Z0-9-._*?]*[a-zA-Z0-9])$";
        /// <summary>
        /// Domain counterpart of the email pattern, with the same wildcard characters but no @.
        /// "*.example.org" matches because the first group can take "*.example" and the last group
        /// takes "org". "localhost" fails because the pattern needs at least one literal dot.
        /// </summary>
        private const string ValidateDomainAllowWildcards = "^([a-zA-Z0-9_*?]+(?:[a-zA-Z0-9-._*?]*[a-zA-Z0-9*?])?)\\.([a-zA-Z0-9_*?]+[a-zA-Z0-9-._*?]*[a-zA-Z0-9])$";

        /// <summary>
        /// Routing keys. Each add button, remove button, import link, export link and warning
        /// dialog carries one of these as its CommandArgument. The shared handlers compare against
        /// them to choose the text box and list box they work on, so a control with any other
        /// argument is ignored.
        /// </summary>
        private const string CMDARG_WhiteListEmail = "WhiteListEmail";
        private const string CMDARG_WhiteListDomain = "WhiteListDomain";
        private const string CMDARG_BlackListEmail = "BlackListEmail";
        private const string CMDARG_BlackListDomain = "BlackListDomain";

        /// <summary>
        /// Upper bound on characters in each add text box.
        /// </summary>
        private const int TEXTBOX_ADD_MAXLENGTH = 150;
        private const int LISTBOX_HEIGHT_IN_PIXELS = 150;
        private const int LISTBOX_WIDTH_IN_PIXELS = 200;
        internal const int PLUGIN_HEIGHT_IN_PIXELS = 580;
        private const int WARNING_DIALOG_HEIGHT_IN_PIXELS = 150;

        /// <summary>
        /// Tab indices. These must follow the order of the AddTab calls in CreateChildControls,
        /// because SetVisibleTab and OnPreRender compare the selected index against them.
        /// </summary>
        private const int TabID_WhiteList = 0;
        private const int TabID_BlackList = 1;
        private const int TabID_About = 2;

        /// <summary>
        /// Collects error markup for the current request. SetErrorMessage appends to it, so several
        /// errors raised in one postback are all shown.
        /// </summary>
        private LiteralControl _errorMsg;
        /// <summary>
        /// The four list boxes hold entries as HTML-encoded text. Every lookup with Items.Contains
        /// therefore has to build its ListItem from encoded text to match.
        /// </summary>
        private SortableListBox _lstWhiteListEmails;
        private SortableListBox _lstWhiteListDomains;
        private SortableListBox _lstBlackListEmails;
        private SortableListBox _lstBlackListDomains;
        /// <summary>
        /// Add text boxes, one per list. BtnAdd_Click reads and then empties them.
        /// </summary>
        private ExTextBox _txtAddWhiteListEmail;
        private ExTextBox _txtAddWhiteListDomain;
        private ExTextBox _txtAddBlackListEmail; 
        private ExTextBox _txtAddBlackListDomain;
        /// <summary>
        /// Each add button's CommandArgument names its list. Its OnClickScript is rebuilt on every
        /// OnPreRender for the visible tab.
        /// </summary>
        private ExImageButton _btnAddWhiteListEmail;
        private ExImageButton _btnAddWhiteListDomain;
        private ExImageButton _btnAddBlackListEmail; 
        private ExImageButton _btnAddBlackListDomain;
        private ExImageButton _btnRemoveWhiteListEmail;
        private ExImageButton _btnRemoveWhiteListDomain;
        private ExImageButton _btnRemoveBlackListEmail;
        private ExImageButton _btnRemoveBlackListDomain;
        private TabCtrl _tabCtrl;
        private Control _plcWhiteList;
        private Control _plcBlackList;
        private Control _plcAbout;
        private LinkButton _lnkImportWhiteListEmails;
        private LinkButton _lnkImportWhiteListDomains;
        private LinkButton _lnkImportBlackListEmails;
        private LinkButton _lnkImportBlackListDomains;
        private LinkButton _lnkExportWhiteListEmails;
        private LinkButton _lnkExportWhiteListDomains;
        private LinkButton _lnkExportBlackListEmails;
        private LinkButton _lnkExportBlackListDomains;
        /// <summary>
        /// Yes/no warning dialogs opened on the client when the add text fails the wildcard
        /// pattern. Confirming one replays the matching add on the server.
        /// </summary>
        private ModalDialogMessageBox _dlgAddWhiteListEmailWarningMsgBox;
        private ModalDialogMessageBox _dlgAddWhiteListDomainWarningMsgBox;
        private ModalDialogMessageBox _dlgAddBlackListEmailWarningMsgBox;
        private ModalDialogMessageBox _dlgAddBlackListDomainWarningMsgBox;
        /// <summary>
        /// A single import dialog serves all four lists. ImportLink_Click stores the target list's
        /// key in its CommandArgument before showing it, and the close handler reads that key back.
        /// </summary>
        private ModalDialogImportFile _dlgImport;
        
        /// <summary>
        /// The settings type and four property names are resolved with FastInvoke.GetPropertyInfo
        /// on every load and save. Each named property is read with an as string[] cast and written
        /// with a string[] value.
        /// </summary>
        private readonly Type _settingsType;
        private readonly string _whiteListEmailPropertyName;
        private readonly string _whiteListDomainPropertyName;
        private readonly string _blackListEmailPropertyName;
        private readonly string _blackListDomainPropertyName;
        
        /// <summary>
        /// Supplies the language ID, the about text, the settings object that is read and filled,
        /// and the PluginSettings sink used by the setter.
        /// </summary>
        private readonly ISenderFilterCommonAdministrationHost<TSETTINGS> _host;

        #endregion

        #region [ Ctor ]

        /// <summary>
        /// Hidden parameterless constructor, so every instance gets a host and the settings
        /// property names.
        /// </summary>
        private SenderFilterCommonAdministrationCtrl()
        {

        }

        /// <summary>
        /// Only stores its arguments. Child controls are not built until EnsureChildControls runs,
        /// which OnInit triggers and which each entry method repeats.
        /// </summary>
        internal SenderFilterCommonAdministrationCtrl(ISenderFilterCommonAdministrationHost<TSETTINGS> host, Type settingsType, string whiteListEmailPropertyName, string whiteListDomainPropertyName, string blackListEmailPropertyName, string blackListDomainPropertyName)
        {
            _host = host;
            _settingsType = settingsType;
            _whiteListEmailPropertyName = whiteListEmailPropertyName;
            _whiteListDomainPropertyName = whiteListDomainPropertyName;
            _blackListEmailPropertyName = blackListEmailPropertyName;
            _blackListDomainPropertyName = blackListDomainPropertyName;
        }

        #endregion

        #region [ Properties ]

        /// <summary>
        /// The getter fills the host's CommonAdministrationPluginSettings object in place: each of
        /// the four properties is overwritten with the matching list box contents in display order,
        /// and the same object is returned. The setter passes the value to the host's
        /// PluginSettings property.
        /// </summary>
        internal TSETTINGS PluginSettings
        {
            get
            {
                // Makes sure the list boxes exist, since the getter can be called before the
                // control has gone through its own init.
                EnsureChildControls();

                TSETTINGS pluginSettings = _host.CommonAdministrationPluginSettings;
                List<string> sortedList = new List<string>();

                foreach (ListItem li in _lstWhiteListEmails.Items)
                {
                    sortedList.Add(HttpUtility.HtmlDecode(li.Text.Trim().ToLowerInvariant()));
                }

                PropertyInfo pi = FastInvoke.GetPropertyInfo(_settingsType, _whiteListEmailPropertyName);
                // ToArray makes a new array for the property. That is why the buffer can be
                // cleared and reused for the next list without changing what was just stored.
                pi.SetValue(pluginSettings, sortedList.ToArray(), null);

                // Clearing the buffer keeps the previous list's entries out of the next property.
                sortedList.Clear();

                foreach (ListItem li in _lstWhiteListDomains.Items)
                {
                    sortedList.Add(HttpUtility.HtmlDecode(li.Text.Trim().ToLowerInvariant()));
                }

                pi = FastInvoke.GetPropertyInfo(_settingsType, _whiteListDomainPropertyName);
                pi.SetValue(pluginSettings, sortedList.ToArray(), null);

                sortedList.Clear();

                foreach (ListItem li in _lstBlackListEmails.Items)
                {
                    sortedList.Add(HttpUtility.HtmlDecode(li.Text.Trim().ToLowerInvariant()));
                }

                pi = FastInvoke.GetPropertyInfo(_settingsType, _blackListEmailPropertyName);
                pi.SetValue(pluginSettings, sortedList.ToArray(), null);

                sortedList.Clear();

                foreach (ListItem li in _lstBlackListDomains.Items)
                {
                    sortedList.Add(HttpUtility.HtmlDecode(li.Text.Trim().ToLowerInvariant()));
                }

                pi = FastInvoke.GetPropertyInfo(_settingsType, _blackListDomainPropertyName);
                pi.SetValue(pluginSettings, sortedList.ToArray(), null);

                return pluginSettings;
            }
            set
            {
                _host.PluginSettings = value;
            }
        }
  
        #endregion

        #region [ Methods ]

        /// <summary>
        /// Turns editing on or off for all four lists together: the add and remove buttons, the
        /// import and export links, and the warning dialogs' visibility. OnPreRender later sets the
        /// visible tab's dialogs again from their add buttons' Enabled state, so the outcome is the
        /// same.
        /// </summary>
        internal void SetControlAdministration(bool administrationAllowed)
        {
            EnsureChildControls();    
            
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
        }

        #region > Overrides <

        /// <summary>
        /// Builds every child control once. IDs are fixed, handlers are wired, and texts come from
        /// the language resources. Three panels are assembled from literal table markup around
        /// those controls, and all of them stay in the tree. SetVisibleTab hides all but one panel
        /// rather than removing any, so posted values and events still reach controls on hidden
        /// tabs.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // Setup common child controls

            _errorMsg = new LiteralControl("");

            // Multiple selection lets BtnRemove_Click remove several highlighted entries with one
            // click.
            _lstWhiteListEmails = new SortableListBox();
            _lstWhiteListEmails.ID = "_lstWhiteListEmails";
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
            // The watermark text is also checked in BtnAdd_Click: a trimmed value equal to it is
            // not added.
            _txtAddWhiteListEmail.WaterMarkText = SenderFilterTextResource.GetText(_host.LanguageID, 21);
            _txtAddWhiteListEmail.Width = Unit.Pixel(LISTBOX_WIDTH_IN_PIXELS);
            _txtAddWhiteListEmail.MaxLength = TEXTBOX_ADD_MAXLENGTH;

            _txtAddWhiteListDomain = new ExTextBox();
            _txtAddWhiteListDomain.ID = "_txtAddWhiteListDomain";
            _txtAddWhiteListDomain.WaterMarkText = SenderFilterTextResource.GetText(_host.LanguageID, 22);
            _txtAddWhiteListDomain.Width = Unit.Pixel(LISTBOX_WIDTH_IN_PIXELS);
            _txtAddWhiteListDomain.MaxLength = TEXTBOX_ADD_MAXLENGTH;

            _txtAddBlackListEmail = new ExTextBox();
            _txtAddBlackListEmail.ID = "_txtAddBlackListEmail";
            _txtAddBlackListEmail.WaterMarkText = SenderFilterTextResource.GetText(_host.LanguageID, 21);
            _txtAddBlackListEmail.Width = Unit.Pixel(LISTBOX_WIDTH_IN_PIXELS);
            _txtAddBlackListEmail.MaxLength = TEXTBOX_ADD_MAXLENGTH;

            _txtAddBlackListDomain = new ExTextBox();
            _txtAddBlackListDomain.ID = "_txtAddBlackListDomain";
            _txtAddBlackListDomain.WaterMarkText = SenderFilterTextResource.GetText(_host.LanguageID, 22);
            _txtAddBlackListDomain.Width = Unit.Pixel(LISTBOX_WIDTH_IN_PIXELS);
            _txtAddBlackListDomain.MaxLength = TEXTBOX_ADD_MAXLENGTH;
   
            // Stays hidden until an import link is clicked. Its close event is routed through the
            // dialog's CommandArgument.
            _dlgImport = new ModalDialogImportFile();
            _dlgImport.ID = "_dlgImport";
            _dlgImport.OnModalDialogClose += _dlgImport_OnModalDialogClose;
            _dlgImport.LanguageID = _host.LanguageID;
            _dlgImport.Visible = false;

            _dlgAddWhiteListEmailWarningMsgBox = new ModalDialogMessageBox();
            _dlgAddWhiteListEmailWarningMsgBox.ID = "_dlgAddWhiteListEmailWarningMsgBox";
            // Yes/no buttons. The close handler treats only a result of "OK" as confirmation.
            _dlgAddWhiteListEmailWarningMsgBox.ButtonType = ModalDialogMessageBox.ButtonTypeEnum.YesNo;
            _dlgAddWhiteListEmailWarningMsgBox.MessageBoxType = ModalDialogMessageBox.MessageBoxTypeEnum.Warning;
            // Set to open and close dynamically. The open script comes from
            // GetModalDialogOpenScript inside the add button's OnClickScript.
            _dlgAddWhiteListEmailWarningMsgBox.DynamicShow = ModalDialog.DynamicShowTypeEnum.OpenAndClose;
            _dlgAddWhiteListEmailWarningMsgBox.OnModalDialogClose += _dlgMsgBox_OnModalDialogClose;
            _dlgAddWhiteListEmailWarningMsgBox.LanguageID = _host.LanguageID;

            _dlgAddWhiteListEmailWarningMsgBox.Title = SenderFilterTextResource.GetText(_host.LanguageID, 17);
            _dlgAddWhiteListEmailWarningMsgBox.Message = SenderFilterTextResource.GetText(_host.LanguageID, 24);
            _dlgAddWhiteListEmailWarningMsgBox.Height = Unit.Pixel(WARNING_DIALOG_HEIGHT_IN_PIXELS);

            // Lets the shared close handler find the add button and text box that belong to this
            // dialog.
            _dlgAddWhiteListEmailWarningMsgBox.CommandArgument = CMDARG_WhiteListEmail;
            // The close handler empties the related text box itself, after any replayed add has
            // read it.
            _dlgAddWhiteListEmailWarningMsgBox.ClearControlOnClose = false;

            // Domain warning for the whitelist. It has the same shape as the email dialog, with
            // its own title and message texts.
            _dlgAddWhiteListDomainWarningMsgBox = new ModalDialogMessageBox();
            _dlgAddWhiteListDomainWarningMsgBox.ID = "_dlgAddWhiteListDomainWarningMsgBox";
            _dlgAddWhiteListDomainWarningMsgBox.ButtonType = ModalDialogMessageBox.ButtonTypeEnum.YesNo;
            _dlgAddWhiteListDomainWarningMsgBox.MessageBoxType = ModalDialogMessageBox.MessageBoxTypeEnum.Warning;
            _dlgAddWhiteListDomainWarningMsgBox.DynamicShow = ModalDialog.DynamicShowTypeEnum.OpenAndClose;
            _dlgAddWhiteListDomainWarningMsgBox.OnModalDialogClose += _dlgMsgBox_OnModalDialogClose;
            
            _dlgAddWhiteListDomainWarningMsgBox.Title = SenderFilterTextResource.GetText(_host.LanguageID, 19);
            _dlgAddWhiteListDomainWarningMsgBox.Message = SenderFilterTextResource.GetText(_host.LanguageID, 25);
            _dlgAddWhiteListDomainWarningMsgBox.Height = Unit.Pixel(WARNING_DIALOG_HEIGHT_IN_PIXELS);

            _dlgAddWhiteListDomainWarningMsgBox.CommandArgument = CMDARG_WhiteListDomain;
            _dlgAddWhiteListDomainWarningMsgBox.ClearControlOnClose = false;

            // Blacklist email warning. It reuses the whitelist email dialog's title and message
            // texts.
            _dlgAddBlackListEmailWarningMsgBox = new ModalDialogMessageBox();
            _dlgAddBlackListEmailWarningMsgBox.ID = "_dlgAddBlackListEmailWarningMsgBox";
            _dlgAddBlackListEmailWarningMsgBox.ButtonType = ModalDialogMessageBox.ButtonTypeEnum.YesNo;
            _dlgAddBlackListEmailWarningMsgBox.MessageBoxType = ModalDialogMessageBox.MessageBoxTypeEnum.Warning;
            _dlgAddBlackListEmailWarningMsgBox.DynamicShow = ModalDialog.DynamicShowTypeEnum.OpenAndClose;
            _dlgAddBlackListEmailWarningMsgBox.OnModalDialogClose += _dlgMsgBox_OnModalDialogClose;
            
            _dlgAddBlackListEmailWarningMsgBox.Title = SenderFilterTextResource.GetText(_host.LanguageID, 17);
            _dlgAddBlackListEmailWarningMsgBox.Message = SenderFilterTextResource.GetText(_host.LanguageID, 24);
            _dlgAddBlackListEmailWarningMsgBox.Height = Unit.Pixel(WARNING_DIALOG_HEIGHT_IN_PIXELS);

            _dlgAddBlackListEmailWarningMsgBox.CommandArgument = CMDARG_BlackListEmail;
            _dlgAddBlackListEmailWarningMsgBox.ClearControlOnClose = false;

            // Blacklist domain warning. It reuses the whitelist domain dialog's title and message
            // texts.
            _dlgAddBlackListDomainWarningMsgBox = new ModalDialogMessageBox();
            _dlgAddBlackListDomainWarningMsgBox.ID = "_dlgAddBlackListDomainWarningMsgBox";
            _dlgAddBlackListDomainWarningMsgBox.ButtonType = ModalDialogMessageBox.ButtonTypeEnum.YesNo;
            _dlgAddBlackListDomainWarningMsgBox.MessageBoxType = ModalDialogMessageBox.MessageBoxTypeEnum.Warning;
            _dlgAddBlackListDomainWarningMsgBox.DynamicShow = ModalDialog.DynamicShowTypeEnum.OpenAndClose;
            _dlgAddBlackListDomainWarningMsgBox.OnModalDialogClose += _dlgMsgBox_OnModalDialogClose;
            
            _dlgAddBlackListDomainWarningMsgBox.Title = SenderFilterTextResource.GetText(_host.LanguageID, 19);
            _dlgAddBlackListDomainWarningMsgBox.Message = SenderFilterTextResource.GetText(_host.LanguageID, 25);
            _dlgAddBlackListDomainWarningMsgBox.Height = Unit.Pixel(WARNING_DIALOG_HEIGHT_IN_PIXELS);

            _dlgAddBlackListDomainWarningMsgBox.CommandArgument = CMDARG_BlackListDomain;
            _dlgAddBlackListDomainWarningMsgBox.ClearControlOnClose = false;
            
            // All four add buttons share BtnAdd_Click and are told apart by CommandArgument. The
            // float and margin styles place them under their text boxes.
            _btnAddWhiteListEmail = new ExImageButton();
            _btnAddWhiteListEmail.ID = "_btnAddWhiteListEmail";
            _btnAddWhiteListEmail.CommandArgument = CMDARG_WhiteListEmail;
            _btnAddWhiteListEmail.Click += BtnAdd_Click;
            _btnAddWhiteListEmail.Text = CommonPhrases.GetText(_host.LanguageID, 3);
            _btnAddWhiteListEmail.Style["margin-top"] = "5px";
            _btnAddWhiteListEmail.Style["float"] = "left";

            _btnAddWhiteListDomain = new ExImageButton();
            _btnAddWhiteListDomain.ID = "_btnAddWhiteListDomain";
            _btnAddWhiteListDomain.CommandArgument = CMDARG_WhiteListDomain;
            _btnAddWhiteListDomain.Click += BtnAdd_Click;
            _btnAddWhiteListDomain.Text = CommonPhrases.GetText(_host.LanguageID, 3);
            _btnAddWhiteListDomain.Style["margin-top"] = "5px";
            _btnAddWhiteListDomain.Style["float"] = "left";

            _btnAddBlackListEmail = new ExImageButton();
            _btnAddBlackListEmail.ID = "_btnAddBlackListEmail";
            _btnAddBlackListEmail.CommandArgument = CMDARG_BlackListEmail;
            _btnAddBlackListEmail.Click += BtnAdd_Click;
            _btnAddBlackListEmail.Text = CommonPhrases.GetText(_host.LanguageID, 3);
            _btnAddBlackListEmail.Style["margin-top"] = "5px";
            _btnAddBlackListEmail.Style["float"] = "left";

            _btnAddBlackListDomain = new ExImageButton();
            _btnAddBlackListDomain.ID = "_btnAddBlackListDomain";
            _btnAddBlackListDomain.CommandArgument = CMDARG_BlackListDomain;
            _btnAddBlackListDomain.Click += BtnAdd_Click;
            _btnAddBlackListDomain.Text = CommonPhrases.GetText(_host.LanguageID, 3);
            _btnAddBlackListDomain.Style["margin-top"] = "5px";
            _btnAddBlackListDomain.Style["float"] = "left";

            // All four remove buttons share BtnRemove_Click, which deletes the selected entries of
            // the list named by CommandArgument.
            _btnRemoveWhiteListEmail = new ExImageButton();
            _btnRemoveWhiteListEmail.ID = "_btnRemoveWhiteListEmail";
            _btnRemoveWhiteListEmail.CommandArgument = CMDARG_WhiteListEmail;
            _btnRemoveWhiteListEmail.Click += BtnRemove_Click;
            _btnRemoveWhiteListEmail.Text = CommonPhrases.GetText(_host.LanguageID, 34);
            _btnRemoveWhiteListEmail.Style["margin-top"] = "5px";
            _btnRemoveWhiteListEmail.Style["float"] = "left";

            _btnRemoveWhiteListDomain = new ExImageButton();
            _btnRemoveWhiteListDomain.ID = "_btnRemoveWhiteListDomain";
            _btnRemoveWhiteListDomain.CommandArgument = CMDARG_WhiteListDomain;
            _btnRemoveWhiteListDomain.Click += BtnRemove_Click;
            _btnRemoveWhiteListDomain.Text = CommonPhrases.GetText(_host.LanguageID, 34);
            _btnRemoveWhiteListDomain.Style["margin-top"] = "5px";
            _btnRemoveWhiteListDomain.Style["float"] = "left";

            _btnRemoveBlackListEmail = new ExImageButton();
            _btnRemoveBlackListEmail.ID = "_btnRemoveBlackListEmail";
            _btnRemoveBlackListEmail.CommandArgument = CMDARG_BlackListEmail;
            _btnRemoveBlackListEmail.Click += BtnRemove_Click;
            _btnRemoveBlackListEmail.Text = CommonPhrases.GetText(_host.LanguageID, 34);
            _btnRemoveBlackListEmail.Style["margin-top"] = "5px";
            _btnRemoveBlackListEmail.Style["float"] = "left";

            _btnRemoveBlackListDomain = new ExImageButton();
            _btnRemoveBlackListDomain.ID = "_btnRemoveBlackListDomain";
            _btnRemoveBlackListDomain.CommandArgument = CMDARG_BlackListDomain;
            _btnRemoveBlackListDomain.Click += BtnRemove_Click;
            _btnRemoveBlackListDomain.Text = CommonPhrases.GetText(_host.LanguageID, 34);
            _btnRemoveBlackListDomain.Style["margin-top"] = "5px";
            _btnRemoveBlackListDomain.Style["float"] = "left";

            // The tab order here defines indices 0, 1 and 2, which must match TabID_WhiteList,
            // TabID_BlackList and TabID_About.
            _tabCtrl = new TabCtrl();
            _tabCtrl.ID = "_tabCtrl";
            _tabCtrl.Click += _tabCtrl_Click;
            _tabCtrl.AddTab(SenderFilterTextResource.GetText(_host.LanguageID, 3));
            _tabCtrl.AddTab(SenderFilterTextResource.GetText(_host.LanguageID, 4));
            _tabCtrl.AddTab(CommonPhrases.GetText(_host.LanguageID, 31));

            // Import links share ImportLink_Click. The CommandArgument passed to the dialog
            // decides which list receives the lines.
            _lnkImportWhiteListEmails = new LinkButton();
            _lnkImportWhiteListEmails.ID = "_lnkImportWhiteListEmails";
            _lnkImportWhiteListEmails.CommandArgument = CMDARG_WhiteListEmail;
            _lnkImportWhiteListEmails.Click += ImportLink_Click;
            _lnkImportWhiteListEmails.Text = CommonPhrases.GetText(_host.LanguageID, 32);

            _lnkImportWhiteListDomains = new LinkButton();
            _lnkImportWhiteListDomains.ID = "_lnkImportWhiteListDomains";
            _lnkImportWhiteListDomains.CommandArgument = CMDARG_WhiteListDomain;
            _lnkImportWhiteListDomains.Click += ImportLink_Click;
            _lnkImportWhiteListDomains.Text = CommonPhrases.GetText(_host.LanguageID, 32);

            _lnkImportBlackListEmails = new LinkButton();
            _lnkImportBlackListEmails.ID = "_lnkImportBlackListEmails";
            _lnkImportBlackListEmails.CommandArgument = CMDARG_BlackListEmail;
            _lnkImportBlackListEmails.Click += ImportLink_Click;
            _lnkImportBlackListEmails.Text = CommonPhrases.GetText(_host.LanguageID, 32);

            _lnkImportBlackListDomains = new LinkButton();
            _lnkImportBlackListDomains.ID = "_lnkImportBlackListDomains";
            _lnkImportBlackListDomains.CommandArgument = CMDARG_BlackListDomain;
            _lnkImportBlackListDomains.Click += ImportLink_Click;
            _lnkImportBlackListDomains.Text = CommonPhrases.GetText(_host.LanguageID, 32);

            // Export links share ExportLink_Click. The CommandArgument picks both the list and the
            // download file name.
            _lnkExportWhiteListEmails = new LinkButton();
            _lnkExportWhiteListEmails.ID = "_lnkExportWhiteListEmails";
            _lnkExportWhiteListEmails.CommandArgument = CMDARG_WhiteListEmail;
            _lnkExportWhiteListEmails.Click += ExportLink_Click;
            _lnkExportWhiteListEmails.Text = CommonPhrases.GetText(_host.LanguageID, 33);

            _lnkExportWhiteListDomains = new LinkButton();
            _lnkExportWhiteListDomains.ID = "_lnkExportWhiteListDomains";
            _lnkExportWhiteListDomains.CommandArgument = CMDARG_WhiteListDomain;
            _lnkExportWhiteListDomains.Click += ExportLink_Click;
            _lnkExportWhiteListDomains.Text = CommonPhrases.GetText(_host.LanguageID, 33);

            _lnkExportBlackListEmails = new LinkButton();
            _lnkExportBlackListEmails.ID = "_lnkExportBlackListEmails";
            _lnkExportBlackListEmails.CommandArgument = CMDARG_BlackListEmail;
            _lnkExportBlackListEmails.Click += ExportLink_Click;
            _lnkExportBlackListEmails.Text = CommonPhrases.GetText(_host.LanguageID, 33);

            _lnkExportBlackListDomains = new LinkButton();
            _lnkExportBlackListDomains.ID = "_lnkExportBlackListDomains";
            _lnkExportBlackListDomains.CommandArgument = CMDARG_BlackListDomain;
            _lnkExportBlackListDomains.Click += ExportLink_Click;
            _lnkExportBlackListDomains.Text = CommonPhrases.GetText(_host.LanguageID, 33);

            // Setup WhiteList child controls
            
            _plcWhiteList = new Control();
            // The panel begins with "<tr><td>" and ends with "</table></td></tr>", so it nests as
            // one row of the outer table opened in this method.
            _plcWhiteList.Controls.Add(new LiteralControl("<tr><td>"));
            // The whitelist warning dialogs live inside this panel, so they are rendered only
            // while the whitelist tab is visible. OnPreRender builds their open scripts only for
            // that tab.
            _plcWhiteList.Controls.Add(_dlgAddWhiteListEmailWarningMsgBox);
            _plcWhiteList.Controls.Add(_dlgAddWhiteListDomainWarningMsgBox);
            _plcWhiteList.Controls.Add(new LiteralControl("<table cellspacing=\"2\" cellpadding=\"2\" style=\"width:100%;border-width:0px;\">"));

            _plcWhiteList.Controls.Add(new LiteralControl("<tr style=\"vertical-align:bottom;height:15px;\"><td style=\"font-weight:bold;\">" + SenderFilterTextResource.GetText(_host.LanguageID, 3) + " :: " + SenderFilterTextResource.GetText(_host.LanguageID, 5) + "</td>"));
            // Concatenating the list box Width writes its unit text, for example "200px", so the
            // link column lines up with the list box below it.
            _plcWhiteList.Controls.Add(new LiteralControl("<td style=\"width:" + _lstWhiteListEmails.Width + ";padding-right:20px;white-space:nowrap;text-align:center;\">[&nbsp;"));
            _plcWhiteList.Controls.Add(_lnkImportWhiteListEmails);
            _plcWhiteList.Controls.Add(new LiteralControl("&nbsp;]&nbsp;&nbsp;&nbsp;[&nbsp;"));
            _plcWhiteList.Controls.Add(_lnkExportWhiteListEmails);
            _plcWhiteList.Controls.Add(new LiteralControl("&nbsp;]</td></tr>"));
            
            // Email row: the label, text box and add button sit on the left, and the list box with
            // its remove button sits on the right.
            _plcWhiteList.Controls.Add(new LiteralControl("<tr><td style=\"white-space:nowrap;vertical-align:top;\">" + SenderFilterTextResource.GetText(_host.LanguageID, 7) + "<br/>"));
            _plcWhiteList.Controls.Add(_txtAddWhiteListEmail);
            _plcWhiteList.Controls.Add(new LiteralControl("<br/>"));
            _plcWhiteList.Controls.Add(_btnAddWhiteListEmail);
            _plcWhiteList.Controls.Add(new LiteralControl("</td><td style=\"width:" + _lstWhiteListDomains.Width + ";padding-right:20px;vertical-align:top;text-align:center;\">"));
            _plcWhiteList.Controls.Add(_lstWhiteListEmails);
            _plcWhiteList.Controls.Add(new LiteralControl("<br/>"));
            _plcWhiteList.Controls.Add(_btnRemoveWhiteListEmail);
            _plcWhiteList.Controls.Add(new LiteralControl("</td></tr>"));

            // Dotted separator row between the email and domain sections.
            _plcWhiteList.Controls.Add(new LiteralControl("<tr><td colspan=\"2\" style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\"><img src=\"/img/tdot.gif\" style=\"border-width:0px;height:9px;\"/></td></tr>"));

            _plcWhiteList.Controls.Add(new LiteralControl("<tr style=\"vertical-align:bottom;height:15px;\"><td style=\"font-weight:bold;\">" + SenderFilterTextResource.GetText(_host.LanguageID, 3) + " :: " + SenderFilterTextResource.GetText(_host.LanguageID, 6) + "</td>"));
            _plcWhiteList.Controls.Add(new LiteralControl("<td style=\"width:" + _lstWhiteListDomains.Width + ";padding-right:20px;white-space:nowrap;text-align:center;\">[&nbsp;"));
            _plcWhiteList.Controls.Add(_lnkImportWhiteListDomains);
            _plcWhiteList.Controls.Add(new LiteralControl("&nbsp;]&nbsp;&nbsp;&nbsp;[&nbsp;"));
            _plcWhiteList.Controls.Add(_lnkExportWhiteListDomains);
            _plcWhiteList.Controls.Add(new LiteralControl("&nbsp;]</td></tr>"));

            // Domain row, laid out the same way as the email row.
            _plcWhiteList.Controls.Add(new LiteralControl("<tr><td style=\"white-space:nowrap;vertical-align:top;\">" + SenderFilterTextResource.GetText(_host.LanguageID, 8) + "<br/>"));
            _plcWhiteList.Controls.Add(_txtAddWhiteListDomain);
            _plcWhiteList.Controls.Add(new LiteralControl("<br/>"));
            _plcWhiteList.Controls.Add(_btnAddWhiteListDomain);
            _plcWhiteList.Controls.Add(new LiteralControl("</td><td style=\"width:" + _lstWhiteListDomains.Width + ";padding-right:20px;vertical-align:top;text-align:center;\">"));
            _plcWhiteList.Controls.Add(_lstWhiteListDomains);
            _plcWhiteList.Controls.Add(new LiteralControl("<br/>"));
            _plcWhiteList.Controls.Add(_btnRemoveWhiteListDomain);
            _plcWhiteList.Controls.Add(new LiteralControl("</td></tr>"));
            _plcWhiteList.Controls.Add(new LiteralControl("</table></td></tr>"));

            // Setup BlackList child controls

            _plcBlackList = new Control();
            // Mirrors the whitelist panel, holding the blacklist controls and the blacklist
            // warning dialogs.
            _plcBlackList.Controls.Add(new LiteralControl("<tr><td>"));
            _plcBlackList.Controls.Add(_dlgAddBlackListEmailWarningMsgBox);
            _plcBlackList.Controls.Add(_dlgAddBlackListDomainWarningMsgBox);
            _plcBlackList.Controls.Add(new LiteralControl("<table cellspacing=\"2\" cellpadding=\"2\" style=\"width:100%;border-width:0px;\">"));

            _plcBlackList.Controls.Add(new LiteralControl("<tr style=\"vertical-align:bottom;height:15px;\"><td style=\"font-weight:bold;\">" + SenderFilterTextResource.GetText(_host.LanguageID, 4) + " :: " + SenderFilterTextResource.GetText(_host.LanguageID, 5) + "</td>"));
            _plcBlackList.Controls.Add(new LiteralControl("<td style=\"width:" + _lstBlackListEmails.Width + ";padding-right:20px;white-space:nowrap;text-align:center;\">[&nbsp;"));
            _plcBlackList.Controls.Add(_lnkImportBlackListEmails);
            _plcBlackList.Controls.Add(new LiteralControl("&nbsp;]&nbsp;&nbsp;&nbsp;[&nbsp;"));
            _plcBlackList.Controls.Add(_lnkExportBlackListEmails);
            _plcBlackList.Controls.Add(new LiteralControl("&nbsp;]</td></tr>"));
            
            _plcBlackList.Controls.Add(new LiteralControl("<tr><td style=\"white-space:nowrap;vertical-align:top;\">" + SenderFilterTextResource.GetText(_host.LanguageID, 7) + "<br/>"));
            _plcBlackList.Controls.Add(_txtAddBlackListEmail);
            _plcBlackList.Controls.Add(new LiteralControl("<br/>"));
            _plcBlackList.Controls.Add(_btnAddBlackListEmail);
            _plcBlackList.Controls.Add(new LiteralControl("</td><td style=\"width:" + _lstBlackListDomains.Width + ";padding-right:20px;vertical-align:top;text-align:center;\">"));
            _plcBlackList.Controls.Add(_lstBlackListEmails);
            _plcBlackList.Controls.Add(new LiteralControl("<br/>"));
            _plcBlackList.Controls.Add(_btnRemoveBlackListEmail);
            _plcBlackList.Controls.Add(new LiteralControl("</td></tr>"));

            // Separator between the blacklist email and domain sections.
            _plcBlackList.Controls.Add(new LiteralControl("<tr><td colspan=\"2\" style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\"><img src=\"/img/tdot.gif\" style=\"border-width:0px;height:9px;\"/></td></tr>"));

            _plcBlackList.Controls.Add(new LiteralControl("<tr style=\"vertical-align:bottom;height:15px;\"><td style=\"font-weight:bold;\">" + SenderFilterTextResource.GetText(_host.LanguageID, 4) + " :: " + SenderFilterTextResource.GetText(_host.LanguageID, 6) + "</td>"));
            _plcBlackList.Controls.Add(new LiteralControl("<td style=\"width:" + _lstBlackListDomains.Width + ";padding-right:20px;white-space:nowrap;text-align:center;\">[&nbsp;"));
            _plcBlackList.Controls.Add(_lnkImportBlackListDomains);
            _plcBlackList.Controls.Add(new LiteralControl("&nbsp;]&nbsp;&nbsp;&nbsp;[&nbsp;"));
            _plcBlackList.Controls.Add(_lnkExportBlackListDomains);
            _plcBlackList.Controls.Add(new LiteralControl("&nbsp;]</td></tr>"));

            // Blacklist domain row, laid out the same way as the email row.
            _plcBlackList.Controls.Add(new LiteralControl("<tr><td style=\"white-space:nowrap;vertical-align:top;\">" + SenderFilterTextResource.GetText(_host.LanguageID, 8) + "<br/>"));
            _plcBlackList.Controls.Add(_txtAddBlackListDomain);
            _plcBlackList.Controls.Add(new LiteralControl("<br/>"));
            _plcBlackList.Controls.Add(_btnAddBlackListDomain);
            _plcBlackList.Controls.Add(new LiteralControl("</td><td style=\"width:" + _lstBlackListDomains.Width + ";padding-right:20px;vertical-align:top;text-align:center;\">"));
            _plcBlackList.Controls.Add(_lstBlackListDomains);
            _plcBlackList.Controls.Add(new LiteralControl("<br/>"));
            _plcBlackList.Controls.Add(_btnRemoveBlackListDomain);
            _plcBlackList.Controls.Add(new LiteralControl("</td></tr>"));
            _plcBlackList.Controls.Add(new LiteralControl("</table></td></tr>"));

            // Name About child controls

            _plcAbout = new Control();
            // Single row with a bold heading followed by the host's about text.
            _plcAbout.Controls.Add(new LiteralControl("<tr><td><b>" + SenderFilterTextResource.GetText(_host.LanguageID, 0) + "</b><br/><br/>" + _host.AboutDescriptionText + "</td></tr>"));

            // Name Tab child controls

            Controls.Add(new LiteralControl("<table cellspacing=\"0\" cellpadding=\"0\" style=\"width:100%;border-width:0px;\"><tr><td>"));
            // The import dialog and the error literal sit above the tab strip, so they show
            // whichever tab is active.
            Controls.Add(_dlgImport);
            Controls.Add(_errorMsg);
            Controls.Add(_tabCtrl);
            Controls.Add(new LiteralControl("</td></tr><tr><td colspan=\"2\" style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\"><img src=\"/img/tdot.gif\" style=\"border-width:0px;height:9px;\"/></td></tr>"));
            // All three panels are added every time. SetVisibleTab decides which of them renders.
            Controls.Add(_plcWhiteList);
            Controls.Add(_plcBlackList);
            Controls.Add(_plcAbout);
            Controls.Add(new LiteralControl("</table>"));
        }

        /// <summary>
        /// Builds the child controls during init, so the dynamically created controls exist before
        /// view state and posted data are loaded. Without this, list contents and click events
        /// would be lost on postback.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            EnsureChildControls();
        }
        
        #endregion

        /// <summary>
        /// Reloads the list boxes from the host's settings, replacing whatever they held. The
        /// entries are encoded and sorted, and the view resets to the whitelist tab. When the
        /// settings object is null, all four lists are left empty.
        /// </summary>
        internal void OnInitializePluginControl()
        {
            EnsureChildControls();

            // Clearing first means repeated calls do not stack copies of the same entries.
            _lstBlackListDomains.Items.Clear();
            _lstBlackListEmails.Items.Clear();
            _lstWhiteListDomains.Items.Clear();
            _lstWhiteListEmails.Items.Clear();

            // Property values are read through PropertyInfo rather than typed members, using the
            // property names given to the constructor.
            ISettings pluginSettings = (ISettings)_host.CommonAdministrationPluginSettings;
            if (pluginSettings != null)
            {
                PropertyInfo pi;

                pi = FastInvoke.GetPropertyInfo(_settingsType, _whiteListEmailPropertyName);
                // A property value that is not a string[] makes the as cast yield null, and the
                // foreach over it throws NullReferenceException.
                foreach (string email in pi.GetValue(pluginSettings, null) as string[])
                {
                    // Encoding stores the entry in the same form that BtnAdd_Click and the import
                    // handler build. The PluginSettings getter decodes it back, so "a&b" is kept
                    // as "a&amp;b".
                    _lstWhiteListEmails.Items.Add(HttpUtility.HtmlEncode(email));
                }

                pi = FastInvoke.GetPropertyInfo(_settingsType, _whiteListDomainPropertyName);
                foreach (string domain in pi.GetValue(pluginSettings, null) as string[])
                {
                    _lstWhiteListDomains.Items.Add(HttpUtility.HtmlEncode(domain));
                }

                pi = FastInvoke.GetPropertyInfo(_settingsType, _blackListEmailPropertyName);
                foreach (string email in pi.GetValue(pluginSettings, null) as string[])
                {
                    _lstBlackListEmails.Items.Add(HttpUtility.HtmlEncode(email));
                }

                pi = FastInvoke.GetPropertyInfo(_settingsType, _blackListDomainPropertyName);
                foreach (string domain in pi.GetValue(pluginSettings, null) as string[])
                {
                    _lstBlackListDomains.Items.Add(HttpUtility.HtmlEncode(domain));
                }

                // Lists are sorted after loading so they show in order regardless of the order
                // stored in the settings.
                _lstWhiteListEmails.Sort();
                _lstWhiteListDomains.Sort();
                _lstBlackListEmails.Sort();
                _lstBlackListDomains.Sort();
            }

            // Besides selecting the whitelist tab, this also empties all four add text boxes.
            SetVisibleTab(TabID_WhiteList);
        }
        
        #region > Event Handlers <

        /// <summary>
        /// Runs when a warning dialog closes. On "OK", it replays BtnAdd_Click with the add button
        /// matching the dialog's CommandArgument. Whatever the result, it then empties the matching
        /// text box and sets the dialog visible again.
        /// </summary>
        private void _dlgMsgBox_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
        {
            ModalDialogMessageBox commandArgumentmessage = sender as ModalDialogMessageBox;
            if (commandArgumentmessage != null)
            {
                // The comparison is ordinal and exact. Any other result, including null, skips the
                // add and only clears the input.
                if (e != null && e.Result != null && String.CompareOrdinal(e.Result, "OK") == 0)
                {
                    ExImageButton addButton = null;

                    if (commandArgumentmessage.CommandArgument == CMDARG_WhiteListEmail)
                    {
                        addButton = _btnAddWhiteListEmail;
                    }
                    else if (commandArgumentmessage.CommandArgument == CMDARG_WhiteListDomain)
                    {
                        addButton = _btnAddWhiteListDomain;
                    }
                    else if (commandArgumentmessage.CommandArgument == CMDARG_BlackListEmail)
                    {
                        addButton = _btnAddBlackListEmail;
                    }
                    else if (commandArgumentmessage.CommandArgument == CMDARG_BlackListDomain)
                    {
                        addButton = _btnAddBlackListDomain;
                    }

                    if (addButton != null)
                    {
                        // The button itself is passed as sender, so BtnAdd_Click routes by its
                        // CommandArgument as it would for a real click. The client-side pattern is
                        // not run again here, so text the user confirmed despite the warning is
                        // added.
                        BtnAdd_Click(addButton, EventArgs.Empty);
                    }
                }

                // The text box is cleared only after the replayed add, because BtnAdd_Click reads
                // the text first.
                ExTextBox inputBox = null;

                if (commandArgumentmessage.CommandArgument == CMDARG_WhiteListEmail)
                {
                    inputBox = _txtAddWhiteListEmail;
                }
                else if (commandArgumentmessage.CommandArgument == CMDARG_WhiteListDomain)
                {
                    inputBox = _txtAddWhiteListDomain;
                }
                else if (commandArgumentmessage.CommandArgument == CMDARG_BlackListEmail)
                {
                    inputBox = _txtAddBlackListEmail;
                }
                else if (commandArgumentmessage.CommandArgument == CMDARG_BlackListDomain)
                {
                    inputBox = _txtAddBlackListDomain;
                }

                if (inputBox != null)
                {
                    inputBox.Text = String.Empty;
                }

                // OnPreRender sets this visibility again from the add button's Enabled state when
                // this dialog's tab is active.
                commandArgumentmessage.Visible = true;
            }
        }

        /// <summary>
        /// Handles the import dialog closing with a non-null result. The dialog's CommandArgument
        /// picks the destination list and the opposite list of the same kind. Each imported line is
        /// normalized, checked with MailStrategy, encoded, and added unless the opposite list
        /// already has it. Lines already in the destination are not compared, so appending the same
        /// file twice leaves duplicate entries.
        /// </summary>
        private void _dlgImport_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
        {
            if (sender == _dlgImport && e != null && e.Result != null)
            {
                SortableListBox destinationListBox = null;
                // The cleanup list is always the other colour of the same kind, for example
                // blacklist emails when importing whitelist emails.
                SortableListBox cleanupListBox = null; // Items already present in the opposite list are not imported

                // Exactly one of these flags becomes true for a known key, and it selects email or
                // domain validation for every line.
                bool emailBox = false;
                bool domainBox = false;

                if (_dlgImport.CommandArgument == CMDARG_WhiteListEmail)
                {
                    emailBox = true;

                    destinationListBox = _lstWhiteListEmails;
                    cleanupListBox = _lstBlackListEmails;
                }
                else if (_dlgImport.CommandArgument == CMDARG_WhiteListDomain)
                {
                    domainBox = true;

                    destinationListBox = _lstWhiteListDomains;
                    cleanupListBox = _lstBlackListDomains;
                }
                else if (_dlgImport.CommandArgument == CMDARG_BlackListEmail)
                {
                    emailBox = true;

                    destinationListBox = _lstBlackListEmails;
                    cleanupListBox = _lstWhiteListEmails;
                }
                else if (_dlgImport.CommandArgument == CMDARG_BlackListDomain)
                {
                    domainBox = true;

                    destinationListBox = _lstBlackListDomains;
                    cleanupListBox = _lstWhiteListDomains;
                }

                // Nothing happens when the key matched no list or the dialog returned no lines.
                if (destinationListBox != null && _dlgImport.ImportedLines != null)
                {
                    // A result of exactly "OVERWRITE" replaces the list. Any other non-null result
                    // appends to it.
                    if (String.CompareOrdinal(e.Result, "OVERWRITE") == 0)
                    {
                        // Import and overwrite
                        destinationListBox.Items.Clear();
                    }

                    // Append
                    foreach (string line in _dlgImport.ImportedLines)
                    {
                        // Same normalization as a manual add, so imported and typed entries
                        // compare equal.
                        string importedLine = line.Trim().ToLowerInvariant();
                        bool isValid = false;

                        // Server-side validation comes from MailStrategy, not from the wildcard
                        // patterns used in the browser. Lines that fail it are dropped without any
                        // message.
                        if (emailBox && MailStrategy.ValidateEmail(importedLine))
                        {
                            isValid = true;
                        }
                        else if (domainBox && MailStrategy.ValidateDomain(importedLine))
                        {
                            isValid = true;
                        }

                        if (isValid)
                        {
                            // Skip items that are in the opposite list
                            ListItem lstItemToAdd = new ListItem(HttpUtility.HtmlEncode(importedLine));
                            // ListItem equality compares Text and Value, and a ListItem built from
                            // text alone uses that text as its Value. The lookup therefore matches
                            // on the encoded, lowercased entry.
                            if (!cleanupListBox.Items.Contains(lstItemToAdd))
                            {
                                destinationListBox.Items.Add(lstItemToAdd);
                            }
                        }
                    }

                    // Sorted once after all lines are added, rather than after each line.
                    destinationListBox.Sort();
                }
            }
        }

        /// <summary>
        /// Remembers which list the import is for and shows the dialog. The chained assignment sets
        /// both Visible and InitializeDialog to true.
        /// </summary>
        private void ImportLink_Click(object sender, EventArgs e)
        {
            LinkButton sendingLink = sender as LinkButton;
            if (sendingLink != null)
            {
                _dlgImport.CommandArgument = sendingLink.CommandArgument;
                _dlgImport.Visible = _dlgImport.InitializeDialog = true;
            }
        }

        private void ExportLink_Click(object sender, EventArgs e)
        {
            LinkButton sendingLink = sender as LinkButton;
            if (sendingLink != null)
            {
                ListBox lstClientInfo = null;
                string filename = null;

                if (sendingLink.CommandArgument == CMDARG_WhiteListEmail)
                {
                    lstClientInfo = _lstWhiteListEmails;
                    filename = "SenderFilter_Email_Whitelist.txt";
                }
                else if (sendingLink.CommandArgument == CMDARG_WhiteListDomain)
                {
                    lstClientInfo = _lstWhiteListDomains;
                    filename = "SenderFilter_Domain_Whitelist.txt";
                }
                else if (sendingLink.CommandArgument == CMDARG_BlackListEmail)
                {
                    lstClientInfo = _lstBlackListEmails;
                    filename = "SenderFilter_Email_Blacklist.txt";
                }
                else if (sendingLink.CommandArgument == CMDARG_BlackListDomain)
                {
                    lstClientInfo = _lstBlackListDomains;
                    filename = "SenderFilter_Domain_Blacklist.txt";
                }

                if (lstClientInfo != null)
                {
                    // The capacity is only a starting size. StringBuilder grows as needed for
                    // longer lists.
                    StringBuilder sb = new StringBuilder(1024);
                    foreach (ListItem li in lstClientInfo.Items)
                    {
                        // A separator goes before every entry except the first, so there is no
                        // trailing ';'.
                        if (sb.Length != 0) sb.Append(';');

                        // Decoding writes the raw entry rather than HTML entities into the file.
                        sb.Append(HttpUtility.HtmlDecode(li.Text));
                    }

                    if (sb.Length != 0)
                    {
                        // Clearing and buffering make the response contain only the file, without
                        // page markup. Content-Length and size use the builder's character count.
                        this.Page.Response.Clear();
                        this.Page.Response.Buffer = true;
                        this.Page.Response.BufferOutput = true;
                        this.Page.Response.ContentEncoding = new UTF8Encoding();
                        this.Page.Response.AddHeader("Content-Type", "text/plain");
                        this.Page.Response.AddHeader("Content-Length", Common.Conversion.ToStringLookup(sb.Length));
                        this.Page.Response.AddHeader("Content-Disposition", "attachment; filename=" + filename + "; size=" + Common.Conversion.ToStringLookup(sb.Length));
                        this.Page.Response.Write(sb.ToString());
                        this.Page.Response.Flush();
                        // In ASP.NET, Response.End raises ThreadAbortException, so no later
                        // handler or rendering step runs for this request.
                        this.Page.Response.End(); // halts page processing
                    }
                }
            }
        }

        /// <summary>
        /// Uses the tab control's own SelectedIndex, which it has already updated when this event
        /// fires.
        /// </summary>
        private void _tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
        {
            SetVisibleTab(_tabCtrl.SelectedIndex);
        }

        #endregion

        /// <summary>
        /// Selects the tab and shows only the matching panel. An index outside 0 to 2 hides all
        /// three. All four add text boxes are emptied, so a tab switch drops any half-typed entry.
        /// </summary>
        private void SetVisibleTab(int idx)
        {
            _tabCtrl.SelectedIndex = idx;

            _plcWhiteList.Visible = idx == TabID_WhiteList;
            _plcBlackList.Visible = idx == TabID_BlackList;
            _plcAbout.Visible = idx == TabID_About;

            _txtAddBlackListDomain.Text = String.Empty;
            _txtAddBlackListEmail.Text = String.Empty;
            _txtAddWhiteListDomain.Text = String.Empty;
            _txtAddWhiteListEmail.Text = String.Empty;
        }
        
        /// <summary>
        /// Adds the text from the add box named by the sender's CommandArgument to its list. The
        /// text is trimmed, ignored if it equals the watermark, and lowercased and encoded before
        /// comparison. If the opposite list already holds it, an error is shown. If the same list
        /// already holds it, nothing is added. The list is then sorted and the text box emptied.
        /// </summary>
        private void BtnAdd_Click(object sender, EventArgs e)
        {
            ExImageButton btn = sender as ExImageButton;
            if (btn != null)
            {
                string cmdArg = btn.CommandArgument;
                
                ExTextBox txtBox = null;
                SortableListBox lstBox = null;
                SortableListBox lstInvertedBox = null;

                // Holds the resource ID of the error text for the opposite-list case. It is read
                // only after one of the branches below has set it.
                int errorformatid = Int32.MinValue;

                if (cmdArg == CMDARG_WhiteListEmail)
                {
                    txtBox = _txtAddWhiteListEmail;
                    lstBox = _lstWhiteListEmails;
                    lstInvertedBox = _lstBlackListEmails;

                    errorformatid = 11;
                }
                else if (cmdArg == CMDARG_WhiteListDomain)
                {
                    txtBox = _txtAddWhiteListDomain;
                    lstBox = _lstWhiteListDomains;
                    lstInvertedBox = _lstBlackListDomains;

                    errorformatid = 13;
                }
                else if (cmdArg == CMDARG_BlackListEmail)
                {
                    txtBox = _txtAddBlackListEmail;
                    lstBox = _lstBlackListEmails;
                    lstInvertedBox = _lstWhiteListEmails;

                    errorformatid = 12;
                }
                else if (cmdArg == CMDARG_BlackListDomain)
                {
                    txtBox = _txtAddBlackListDomain;
                    lstBox = _lstBlackListDomains;
                    lstInvertedBox = _lstWhiteListDomains;

                    errorformatid = 14;
                }

                if (txtBox != null)
                {
                    if (lstBox != null)
                    {
                        string s = txtBox.Text.Trim();
                        // A postback carrying the watermark text adds nothing, but the text box is
                        // still cleared further down.
                        if (s != txtBox.WaterMarkText)
                        {
                            // Lowercasing before encoding gives the same form as imported entries,
                            // so Contains finds matches regardless of case.
                            ListItem li = new ListItem(HttpUtility.HtmlEncode(s.ToLowerInvariant()));
                            // The opposite-list check comes first, which keeps manually added
                            // entries from appearing in both the white and the black list of one
                            // kind.
                            if (lstInvertedBox.Items.Contains(li))
                            {
                                // The error text is looked up by the ID chosen for this list, one
                                // of 11 to 14.
                                SetErrorMessage(SenderFilterTextResource.GetText(_host.LanguageID, errorformatid));
                            }
                            else if (!lstBox.Items.Contains(li))
                            {
                                lstBox.Items.Add(li);
                            }
                        }

                        // Sorted even when nothing was added, which is harmless because the list
                        // is already in order.
                        lstBox.Sort();
                    }

                    // Clear textbox
                    txtBox.Text = String.Empty;
                }
            }
        }

        /// <summary>
        /// Removes every selected entry from the list named by the sender's CommandArgument, then
        /// sorts the list. With no selection, the list is unchanged.
        /// </summary>
        private void BtnRemove_Click(object sender, EventArgs e)
        {
            ExImageButton btn = sender as ExImageButton;
            if (btn != null)
            {
                string cmdArg = btn.CommandArgument;

                SortableListBox lstBox = null;

                if (cmdArg == CMDARG_WhiteListEmail)
                {
                    lstBox = _lstWhiteListEmails;
                }
                else if (cmdArg == CMDARG_WhiteListDomain)
                {
                    lstBox = _lstWhiteListDomains;
                }
                else if (cmdArg == CMDARG_BlackListEmail)
                {
                    lstBox = _lstBlackListEmails;
                }
                else if (cmdArg == CMDARG_BlackListDomain)
                {
                    lstBox = _lstBlackListDomains;
                }

                if (lstBox != null)
                {
                    // Selected items are collected first, because removing items while enumerating
                    // the same collection would invalidate the enumerator.
                    List<ListItem> itemsToRemove = new List<ListItem>();
                    foreach (ListItem li in lstBox.Items)
                    {
                        if (li.Selected) itemsToRemove.Add(li);
                    }
                    foreach (ListItem li in itemsToRemove)
                    {
                        lstBox.Items.Remove(li);
                    }
                    lstBox.Sort();
                }
            }
        }

        /// <summary>
        /// Appends a red div each time, so errors accumulate within a request. The text is inserted
        /// into the markup as given.
        /// </summary>
        private void SetErrorMessage(string txt)
        {
            _errorMsg.Text += "<div style=\"color:#ff0000;\">" + txt + "</div>";
        }
        
        #region > OnPreRender <

        /// <summary>
        /// Prepares client-side behaviour for the visible tab only. It registers the Enter-key
        /// default buttons and builds each add button's click script. The script tests the text box
        /// against the wildcard pattern: on a match it calls SfCJS.OnButtonClickWaitDialog and
        /// posts back to the button, and otherwise it opens the warning dialog. Both branches
        /// return false, so the normal submit never fires.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            if (_tabCtrl.SelectedIndex == TabID_WhiteList)
            {
                // Pairs each whitelist text box with its add button as the default button.
                ASPNetHelper.RegisterDefaultButton(_txtAddWhiteListEmail, _btnAddWhiteListEmail);
                ASPNetHelper.RegisterDefaultButton(_txtAddWhiteListDomain, _btnAddWhiteListDomain);
                
                // Backslashes are doubled because the pattern is placed inside a JavaScript string
                // literal. For example, the C# text \. becomes \\. in the script, and the JS
                // string turns it back into \. before RegExp sees it, so the dot stays literal.
                // The postback reference carries the button's CommandArgument, so the server
                // routes it like a normal click.
                _btnAddWhiteListEmail.OnClickScript = "var re=new RegExp('" + ValidateEmailAllowWildcards.Replace("\\", "\\\\") + "');if(document.getElementById('" + _txtAddWhiteListEmail.ClientID + "').value.match(re)){SfCJS.OnButtonClickWaitDialog();" + ASPNetHelper.GetPostBackEventReference(Page, _btnAddWhiteListEmail, _btnAddWhiteListEmail.CommandArgument) + ";return false;}else{" + _dlgAddWhiteListEmailWarningMsgBox.GetModalDialogOpenScript() + ";return false;}";
                _btnAddWhiteListDomain.OnClickScript = "var re=new RegExp('" + ValidateDomainAllowWildcards.Replace("\\", "\\\\") + "');if(document.getElementById('" + _txtAddWhiteListDomain.ClientID + "').value.match(re)){SfCJS.OnButtonClickWaitDialog();" + ASPNetHelper.GetPostBackEventReference(Page, _btnAddWhiteListDomain, _btnAddWhiteListDomain.CommandArgument) + ";return false;}else{" + _dlgAddWhiteListDomainWarningMsgBox.GetModalDialogOpenScript() + ";return false;}";

                // The warning dialogs must be visible to be rendered, so the open script built
                // above has a target on the client; they stay hidden when adding is not allowed.
                _dlgAddWhiteListEmailWarningMsgBox.Visible = _btnAddWhiteListEmail.Enabled;
                _dlgAddWhiteListDomainWarningMsgBox.Visible = _btnAddWhiteListDomain.Enabled;
            }
            else if (_tabCtrl.SelectedIndex == TabID_BlackList)
            {
                // Blacklist counterpart of the whitelist branch, using the same patterns and the
                // blacklist text boxes and dialogs.
                ASPNetHelper.RegisterDefaultButton(_txtAddBlackListEmail, _btnAddBlackListEmail);
                ASPNetHelper.RegisterDefaultButton(_txtAddBlackListDomain, _btnAddBlackListDomain);
                
                // Built the same way as the whitelist scripts, with the same backslash doubling.
                _btnAddBlackListEmail.OnClickScript = "var re=new RegExp('" + ValidateEmailAllowWildcards.Replace("\\", "\\\\") + "');if(document.getElementById('" + _txtAddBlackListEmail.ClientID + "').value.match(re)){SfCJS.OnButtonClickWaitDialog();" + ASPNetHelper.GetPostBackEventReference(Page, _btnAddBlackListEmail, _btnAddBlackListEmail.CommandArgument) + ";return false;}else{" + _dlgAddBlackListEmailWarningMsgBox.GetModalDialogOpenScript() + ";return false;}";
                _btnAddBlackListDomain.OnClickScript = "var re=new RegExp('" + ValidateDomainAllowWildcards.Replace("\\", "\\\\") + "');if(document.getElementById('" + _txtAddBlackListDomain.ClientID + "').value.match(re)){SfCJS.OnButtonClickWaitDialog();" + ASPNetHelper.GetPostBackEventReference(Page, _btnAddBlackListDomain, _btnAddBlackListDomain.CommandArgument) + ";return false;}else{" + _dlgAddBlackListDomainWarningMsgBox.GetModalDialogOpenScript() + ";return false;}";
                // As on the whitelist tab, the dialogs render only when their add buttons are
                // enabled.
                _dlgAddBlackListEmailWarningMsgBox.Visible = _btnAddBlackListEmail.Enabled;
                _dlgAddBlackListDomainWarningMsgBox.Visible = _btnAddBlackListDomain.Enabled;
            }
        }

        #endregion
        #endregion
    }
}
