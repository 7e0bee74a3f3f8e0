using System;
using System.IO; 
using System.Data;
using System.Text;
using System.Web;
using System.Web.UI.WebControls; 
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.Diagnostics;
using static PellaLor.Enterprise.Configuration;
using PellaLor.Enterprise.Web.Controls;
using PellaLor.Enterprise.Web.Text;
using PellaLor.Enterprise.Web.Tools;

namespace PellaLor.Enterprise.Filters
{
  #region Senderfilter
  [System.Web.UI.ToolboxData("<{0}:FilterAdmin runat=server></{0}:FilterAdmin>")]
  [System.ComponentModel.DefaultProperty("Text")]
  public class SenderFilterAdmin: SPAMfilterAdmin
  {
    // #################################################
    // 
    // Windows Web Designer generated code follows here.
    // 
    // #################################################
#region Windows Web Designer generated code
    internal const string  TEXT_SECTION = "SenderFilter";

    #region DECLARATIONS
    internal static readonly string[] TEXT = SenderFilter.TEXT;

    /// <summary>
    /// Same shape as a normal address, but '*' and '?' are allowed in name and domain parts as
    /// wildcards. It is used only for the client-side check in OnPreRender.
    /// </summary>
    private const string ValidateEmailAllowWildcards =
        @"^([a-zA-Z0-9_*?]+(?:[a-zA-Z0-9-._*?]*[a-zA-Z0-9_*?])?)" +
        @"@" +
        @"([a-zA-Z0-9_*?]+(?:[a-zA-Z0-9-._*?]*[a-zA-Z0-9*?])?)\.([a-zA-Z0-9_*?]+[a-zA-Z0-9-._*?]*[a-zA-Z0-9])$";

    /// <summary>
    /// A domain with at least one dot. Wildcards are allowed, and the last character must be a
    /// letter or digit.
    /// </summary>
    private const string ValidateDomainAllowWildcards =
        @"^([a-zA-Z0-9_*?]+(?:[a-zA-Z0-9-._*?]*[a-zA-Z0-9*?])?)" +
        @"\.([a-zA-Z0-9_*?]+[a-zA-Z0-9-._*?]*[a-zA-Z0-9])$";

    private System.Web.UI.WebControls.Table TblMain;
    private System.Web.UI.WebControls.CheckBox _chkLockDown;
    private System.Web.UI.WebControls.Label _lblLockDown;
    private System.Web.UI.WebControls.CheckBox _chkIgnoreInternalEmails;
    private System.Web.UI.WebControls.Label _lblIgnoreInternalEmails;
    private DialogMessageBox _dlgMsgBoxInvalidWhitelistEmailAdd;
    private DialogMessageBox _dlgMsgBoxInvalidWhitelistDomainAdd;
    private DialogMessageBox _dlgMsgBoxInvalidBlacklistEmailAdd;
    private DialogMessageBox _dlgMsgBoxInvalidBlacklistDomainAdd;

    private System.Web.UI.WebControls.ListBox We;
    private System.Web.UI.WebControls.ListBox Wd;
    private System.Web.UI.WebControls.ListBox Be;
    private System.Web.UI.WebControls.ListBox Bd;

    private System.Web.UI.WebControls.TextBox txtWeAdd;
    private System.Web.UI.WebControls.TextBox txtWdAdd;
    private System.Web.UI.WebControls.TextBox txtBeAdd;
    private System.Web.UI.WebControls.TextBox txtBdAdd;

    private DialogOpenButtonJSValidator btnWeAdd;
    private DialogOpenButtonJSValidator btnWdAdd;
    private ExImageButton btnWeRemove;
    private ExImageButton btnWdRemove;
    private DialogOpenButtonJSValidator btnBeAdd;
    private DialogOpenButtonJSValidator btnBdAdd;
    private ExImageButton btnBeRemove;
    private ExImageButton btnBdRemove;

    private System.Web.UI.WebControls.Label _lblWeErrorMsg;
    private System.Web.UI.WebControls.Label _lblWdErrorMsg;
    private System.Web.UI.WebControls.Label _lblBeErrorMsg;
    private System.Web.UI.WebControls.Label _lblBdErrorMsg;

    private ExImageButton _btnImportWe;
    private ExImageButton _btnImportWd;
    private ExImageButton _btnImportBe;
    private ExImageButton _btnImportBd;
    private ExImageButton _btnExportWe;
    private ExImageButton _btnExportWd;
    private ExImageButton _btnExportBe;
    private ExImageButton _btnExportBd;

    private Panel _pnlListPanel;
    private Panel _pnlImportPanel;
    private System.Web.UI.HtmlControls.HtmlInputFile _inpImportFile;
    private System.Web.UI.WebControls.Label _lblImportHeader;
    private System.Web.UI.WebControls.Label _lblImportError;
    private ExImageButton _btnDoImport;
    private ExImageButton _btnImportCancel;
    private RadioButton _rdoSeparatorNewline;
    private RadioButton _rdoSeparatorSemicolon;
    private RadioButton _rdoSeparatorComma;
    private RadioButton _rdoImportTypeAppend;
    private RadioButton _rdoImportTypeOverwrite;

    private IMPORT _import = IMPORT.EMAIL_WHITELIST;
    /// <summary>
    /// Stored in ViewState as its ushort value, so the numbers must stay stable across requests.
    /// </summary>
    private enum IMPORT : ushort
    {
        EMAIL_WHITELIST = 0,
        DOMAIN_WHITELIST,
        EMAIL_BLACKLIST,
        DOMAIN_BLACKLIST
    }
    private enum IMPORT_TYPE : ushort
    {
        APPEND = 0,
        OVERWRITE
    }
    private enum SEPARATOR_TYPE : ushort
    {
        CRLF = 0,
        SEMICOLON,
        COMMA
    }
    #endregion

    #region Constructor
    public SenderFilterAdmin(System.Data.DataSet filterSettings) : base(filterSettings)
		{
		}
    #endregion

    #region PROPERTIES
    public override string ModuleDescription
    {
      get
      {
        return TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.DESC, TEXT[(int)SenderFilter.T.DESC]);
      }
    }

    public override string ModuleFullName
    {
      get
      {
        return TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.SFNAME, TEXT[(int)SenderFilter.T.SFNAME]);
      }
    }

    /// <summary>
    /// Get the filter Settings (DataSet) set by this admin control.
    /// </summary>
    public override System.Data.DataSet FilterSettings
    {
      // The getter has side effects. It builds the single settings table and row if they are
      // missing, overwrites the row from the current list boxes and check boxes, and clears the
      // four error labels.
      get
      {
        // Create settings-table if none exists already.
        if (base.FilterSettings.Tables.Count == 0)
        {
          DataTable lTable = new DataTable();
          lTable.BeginInit();
          lTable.Columns.Add(new DataColumn("GWLE",typeof(string)));
          lTable.Columns.Add(new DataColumn("GWLD",typeof(string)));
          lTable.Columns.Add(new DataColumn("GBLE",typeof(string)));
          lTable.Columns.Add(new DataColumn("GBLD",typeof(string)));
          lTable.Columns.Add(new DataColumn("LockDown",typeof(bool)));
          lTable.Columns.Add(new DataColumn("IgnoreInternalEmails",typeof(bool)));
          lTable.EndInit();
          base.FilterSettings.Tables.Add(lTable);
        }

        // Create one (and only one!) settings row.
        DataRow lRow = null;
        // Only Rows[0] is ever read or written. The load handler reads the same row, so a second
        // row would be ignored.
        if (base.FilterSettings.Tables[0].Rows.Count == 0)
        {
          lRow = base.FilterSettings.Tables[0].NewRow();
          lRow["GWLE"] = lRow["GWLD"] = lRow["GBLE"] = lRow["GBLD"] = "";
          lRow["LockDown"] = false;
          base.FilterSettings.Tables[0].BeginLoadData();
          base.FilterSettings.Tables[0].Rows.Add(lRow);
          base.FilterSettings.Tables[0].EndLoadData();
          // AcceptChanges makes the new default row count as unchanged. Only the values set below
          // show up as modifications.
          base.FilterSettings.Tables[0].AcceptChanges();
				}
        else
        {
          lRow = base.FilterSettings.Tables[0].Rows[0];
				}

        // Save values
        string lStr = "";
        string lItem = "";
        // Each list is stored as one comma-joined string, and SenderFilterAdmin_Load splits it on
        // ',' again. An entry containing a comma would therefore come back as two entries.
        foreach (ListItem lLISTItem in We.Items)
        {
          lItem = lLISTItem.Text.Trim();
          if (lItem.Length > 0)
          {
           	lStr += lItem + ",";
					}
				}
        if (lStr.EndsWith(","))
        {
          lStr = lStr.Substring(0, lStr.Length-1);
				}
        lRow["GWLE"] = lStr;

        lStr = "";
        int lPos=0;
        foreach (ListItem lLISTItem in Wd.Items)
        {
          lItem = lLISTItem.Text.Trim();
          lPos = 0;
          if ((lPos = lItem.IndexOf('@')) != -1)
          {
            lItem = (lItem.Length != 1) ? lItem.Substring(lPos+1) : "";
					}
          if (lItem.Length > 0)
          {
           	lStr += lItem + ",";
					}
				}
        if (lStr.EndsWith(","))
        {
          lStr = lStr.Substring(0, lStr.Length-1);
				}
        lRow["GWLD"] = lStr;

        lStr = "";
        foreach (ListItem lLISTItem in Be.Items)
        {
          lItem = lLISTItem.Text.Trim();
          if (lItem.Length > 0)
          {
           	lStr += lItem + ",";
					}
				}
        if (lStr.EndsWith(","))
        {
          lStr = lStr.Substring(0, lStr.Length-1);
				}
        lRow["GBLE"] = lStr;

        lStr = "";
        foreach (ListItem lLISTItem in Bd.Items)
        {
          lItem = lLISTItem.Text.Trim();
          lPos = 0;
          if ((lPos = lItem.IndexOf('@')) != -1)
          {
            lItem = (lItem.Length != 1) ? lItem.Substring(lPos+1) : "";
					}
          if (lItem.Length > 0)
          {
           	lStr += lItem + ",";
					}
				}
        if (lStr.EndsWith(","))
        {
          lStr = lStr.Substring(0, lStr.Length-1);
				}
        lRow["GBLD"] = lStr;

        lRow["IgnoreInternalEmails"] = _chkIgnoreInternalEmails.Checked;
        lRow["LockDown"] = _chkLockDown.Checked;

				// Clear any error messages.
        _lblBeErrorMsg.Text = 
        _lblBdErrorMsg.Text = 
        _lblWeErrorMsg.Text = 
        _lblWdErrorMsg.Text = "";

        return base.FilterSettings;
      }
    }
    #endregion
    /// <summary>
    /// Called once at the end of InitializeComponent. _chkLockDown_CheckedChanged can later disable
    /// the blacklist controls again.
    /// </summary>
    protected override void SetControlAdministrationStatus()
    {
      btnWeAdd.Enabled = AdministrationAllowed;
      btnWdAdd.Enabled = AdministrationAllowed;
      btnWeRemove.Enabled = AdministrationAllowed;
      btnWdRemove.Enabled = AdministrationAllowed;
      btnBeAdd.Enabled = AdministrationAllowed;
      btnBdAdd.Enabled = AdministrationAllowed;
      btnBeRemove.Enabled = AdministrationAllowed;
      btnBdRemove.Enabled = AdministrationAllowed;
      _btnImportWe.Enabled = AdministrationAllowed;
      _btnImportWd.Enabled = AdministrationAllowed;
      _btnImportBe.Enabled = AdministrationAllowed;
      _btnImportBd.Enabled = AdministrationAllowed;
      _btnExportWe.Enabled = AdministrationAllowed;
      _btnExportWd.Enabled = AdministrationAllowed;
      _btnExportBe.Enabled = AdministrationAllowed;
      _btnExportBd.Enabled = AdministrationAllowed;
      _btnDoImport.Enabled = AdministrationAllowed;
      _btnImportCancel.Enabled = AdministrationAllowed;
      _chkLockDown.Enabled = AdministrationAllowed;
      _chkIgnoreInternalEmails.Enabled = AdministrationAllowed;
    }

    /// <summary>
    /// Renders the child controls directly, so no wrapping tag of this control appears in the
    /// output.
    /// </summary>
    protected override void Render(System.Web.UI.HtmlTextWriter output)
    {
      foreach (System.Web.UI.Control lControl in Controls)
      {
        lControl.RenderControl(output);
      }
    }
    #endregion

    #region Infrastructural stuff
    protected override void OnInit(EventArgs e)
    {
      InitializeComponent();
      base.OnInit(e);
    }

    // #################################################
    // 
    // Windows Web Designer generated code follows here.
    // 
    // #################################################

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    protected void InitializeComponent() 
    {  
      this.Load += new System.EventHandler(this.SenderFilterAdmin_Load);

      _pnlListPanel = new Panel();
      _pnlListPanel.Visible = true;

      _pnlImportPanel = new Panel();
      _pnlImportPanel.Visible = false;
      
      TblMain = new System.Web.UI.WebControls.Table();

      _chkLockDown = new CheckBox();
      _chkLockDown.Text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.LOCKDOWN, TEXT[(int)SenderFilter.T.LOCKDOWN]);
      _chkLockDown.AutoPostBack = true;
      _chkLockDown.CheckedChanged += new System.EventHandler(this._chkLockDown_CheckedChanged);
      _lblLockDown = new Label();
      _lblLockDown.Text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.LOCKDOWN_EXPLAIN, TEXT[(int)SenderFilter.T.LOCKDOWN_EXPLAIN]);
      _chkIgnoreInternalEmails = new CheckBox();
      _chkIgnoreInternalEmails.Text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.LOCKDOWN_INTERNAL, TEXT[(int)SenderFilter.T.LOCKDOWN_INTERNAL]);
      _lblIgnoreInternalEmails = new Label();
      _lblIgnoreInternalEmails.Text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.LOCKDOWN_INTERNAL_EXPLAIN, TEXT[(int)SenderFilter.T.LOCKDOWN_INTERNAL_EXPLAIN]);
    
      // White-list's Sender-addresses.
      _dlgMsgBoxInvalidWhitelistEmailAdd = new DialogMessageBox();
      _dlgMsgBoxInvalidWhitelistEmailAdd.LanguageID = LanguageID;
      _dlgMsgBoxInvalidWhitelistEmailAdd.Prompt = TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.INVAL_EMLA, TEXT[(int)SenderFilter.T.INVAL_EMLA]);
      _dlgMsgBoxInvalidWhitelistEmailAdd.Title  = TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.ERRORCAP, TEXT[(int)SenderFilter.T.ERRORCAP]);
      _dlgMsgBoxInvalidWhitelistEmailAdd.ID = "_dlgMsgBoxInvalidWhitelistEmailAdd";
      this._dlgMsgBoxInvalidWhitelistEmailAdd.DialogClosed += new PellaLor.Enterprise.Web.Controls.DialogResultEventHandler(this._dlgMsgBox_DialogClosed);
      _dlgMsgBoxInvalidWhitelistEmailAdd.Resizable = false;

      // White-list's Sender-domains.
      _dlgMsgBoxInvalidWhitelistDomainAdd = new DialogMessageBox();
      _dlgMsgBoxInvalidWhitelistDomainAdd.LanguageID = LanguageID;
      _dlgMsgBoxInvalidWhitelistDomainAdd.Title  = TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.INVAL_SAD, TEXT[(int)SenderFilter.T.INVAL_SAD]);
      _dlgMsgBoxInvalidWhitelistDomainAdd.Prompt = TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.INVAL_DOM, TEXT[(int)SenderFilter.T.INVAL_DOM]);
      _dlgMsgBoxInvalidWhitelistDomainAdd.ID = "_dlgMsgBoxInvalidWhitelistDomainAdd";
      this._dlgMsgBoxInvalidWhitelistDomainAdd.DialogClosed += new PellaLor.Enterprise.Web.Controls.DialogResultEventHandler(this._dlgMsgBox_DialogClosed);
      _dlgMsgBoxInvalidWhitelistDomainAdd.Resizable = false;

      // Black-list'ed Sender-addresses.
      _dlgMsgBoxInvalidBlacklistEmailAdd = new DialogMessageBox();
      _dlgMsgBoxInvalidBlacklistEmailAdd.LanguageID = LanguageID;
      _dlgMsgBoxInvalidBlacklistEmailAdd.Prompt = TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.INVAL_EMLA, TEXT[(int)SenderFilter.T.INVAL_EMLA]);
      _dlgMsgBoxInvalidBlacklistEmailAdd.Title  = TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.ERRORCAP, TEXT[(int)SenderFilter.T.ERRORCAP]);
      _dlgMsgBoxInvalidBlacklistEmailAdd.ID = "_dlgMsgBoxInvalidBlacklistEmailAdd";
      this._dlgMsgBoxInvalidBlacklistEmailAdd.DialogClosed += new PellaLor.Enterprise.Web.Controls.DialogResultEventHandler(this._dlgMsgBox_DialogClosed);
      _dlgMsgBoxInvalidBlacklistEmailAdd.Resizable = false;

      // Black-list'ed Sender-address domains
      _dlgMsgBoxInvalidBlacklistDomainAdd = new DialogMessageBox();
      _dlgMsgBoxInvalidBlacklistDomainAdd.LanguageID = LanguageID;
      _dlgMsgBoxInvalidBlacklistDomainAdd.Title  = TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.INVAL_SAD, TEXT[(int)SenderFilter.T.INVAL_SAD]);
      _dlgMsgBoxInvalidBlacklistDomainAdd.Prompt = TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.INVAL_DOM, TEXT[(int)SenderFilter.T.INVAL_DOM]);
      _dlgMsgBoxInvalidBlacklistDomainAdd.ID = "_dlgMsgBoxInvalidBlacklistDomainAdd";
      this._dlgMsgBoxInvalidBlacklistDomainAdd.DialogClosed += new PellaLor.Enterprise.Web.Controls.DialogResultEventHandler(this._dlgMsgBox_DialogClosed);
      _dlgMsgBoxInvalidBlacklistDomainAdd.Resizable = false;

      // White-listed Sender-addresses
      We = new System.Web.UI.WebControls.ListBox();
      We.EnableViewState = true;
      We.Width = new Unit(150);
      We.SelectionMode = System.Web.UI.WebControls.ListSelectionMode.Single;

      // White-listed Sender-address-domains
      Wd = new System.Web.UI.WebControls.ListBox();
      Wd.EnableViewState = true;
      Wd.Width = new Unit(150);
      Wd.SelectionMode = System.Web.UI.WebControls.ListSelectionMode.Single;

      // Black-listed Sender-addresses
      Be = new System.Web.UI.WebControls.ListBox();
      Be.EnableViewState = true;
      Be.Width = new Unit(150);
      Be.SelectionMode = System.Web.UI.WebControls.ListSelectionMode.Single;

      // Black-listed Sender-address-domains
      Bd = new System.Web.UI.WebControls.ListBox();
      Bd.EnableViewState = true;
      Bd.Width = new Unit(150);
      Bd.SelectionMode = System.Web.UI.WebControls.ListSelectionMode.Single;

      // Textbox for adding white-listed Sender-address.
      txtWeAdd= new System.Web.UI.WebControls.TextBox();
      txtWeAdd.ID = "txtWeAdd";
      txtWeAdd.Width = new Unit(150);

      // Textbox for adding white-listed Sender-address-domain.
      txtWdAdd= new System.Web.UI.WebControls.TextBox();
      txtWdAdd.ID = "txtWdAdd";
      txtWdAdd.Width = new Unit(150);

      // Textbox for adding black-listed Sender-address.
      txtBeAdd= new System.Web.UI.WebControls.TextBox();
      txtBeAdd.ID = "txtBeAdd";
      txtBeAdd.Width = new Unit(150);

      // Textbox for adding black-listed Sender-address-domain.
      txtBdAdd= new System.Web.UI.WebControls.TextBox();
      txtBdAdd.ID = "txtBdAdd";
      txtBdAdd.Width = new Unit(150);

      // Buttons
      btnWeAdd = new DialogOpenButtonJSValidator();
      btnWeAdd.DialogToOpen = this._dlgMsgBoxInvalidWhitelistEmailAdd.ID;
      btnWeAdd.Text = " "+TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.ADD, TEXT[(int)SenderFilter.T.ADD])+" ";
      btnWeAdd.ID = "btnWeAdd";
      btnWeAdd.CommandArgument = "WEA";

      btnWeRemove = new ExImageButton();
      btnWeRemove.Text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.REMOVEB, TEXT[(int)SenderFilter.T.REMOVEB]);
      btnWeRemove.ID = "btnWeRemove";
      btnWeRemove.CommandArgument = "WER";

      btnWdAdd = new DialogOpenButtonJSValidator();
      btnWdAdd.DialogToOpen = this._dlgMsgBoxInvalidWhitelistDomainAdd.ID;
      btnWdAdd.Text = " "+TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.ADD, TEXT[(int)SenderFilter.T.ADD])+" ";
      btnWdAdd.ID = "btnWdAdd";
      btnWdAdd.CommandArgument = "WDA";

      btnWdRemove = new ExImageButton();
      btnWdRemove.Text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.REMOVEB, TEXT[(int)SenderFilter.T.REMOVEB]);
      btnWdRemove.ID = "btnWdRemove";
      btnWdRemove.CommandArgument = "WDR";

      btnBeAdd = new DialogOpenButtonJSValidator();
      btnBeAdd.DialogToOpen = this._dlgMsgBoxInvalidBlacklistEmailAdd.ID;
      btnBeAdd.Text = " "+TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.ADD, TEXT[(int)SenderFilter.T.ADD])+" ";
      btnBeAdd.ID = "btnBeAdd";
      btnBeAdd.CommandArgument = "BEA";

      btnBeRemove = new ExImageButton();
      btnBeRemove.Text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.REMOVEB, TEXT[(int)SenderFilter.T.REMOVEB]);
      btnBeRemove.ID = "btnBeRemove";
      btnBeRemove.CommandArgument = "BER";

      btnBdAdd = new DialogOpenButtonJSValidator();
      btnBdAdd.DialogToOpen = this._dlgMsgBoxInvalidBlacklistDomainAdd.ID;
      btnBdAdd.Text = " "+TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.ADD, TEXT[(int)SenderFilter.T.ADD])+" ";
      btnBdAdd.ID = "btnBdAdd";
      btnBdAdd.CommandArgument = "BDA";

      btnBdRemove = new ExImageButton();
      btnBdRemove.Text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.REMOVEB, TEXT[(int)SenderFilter.T.REMOVEB]);
      btnBdRemove.ID = "btnBdRemove";
      btnBdRemove.CommandArgument = "BDR";

      // CommandButtons Import buttons
      _btnImportWe = new ExImageButton();
      _btnImportWe.Text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.IMPORT, TEXT[(int)SenderFilter.T.IMPORT]);
      _btnImportWe.ID = "_btnImportWe";
      _btnImportWe.CommandArgument = "IMPORTWE";

      _btnImportWd = new ExImageButton();
      _btnImportWd.Text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.IMPORT, TEXT[(int)SenderFilter.T.IMPORT]);
      _btnImportWd.ID = "_btnImportWd";
      _btnImportWd.CommandArgument = "IMPORTWD";

      _btnImportBe = new ExImageButton();
      _btnImportBe.Text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.IMPORT, TEXT[(int)SenderFilter.T.IMPORT]);
      _btnImportBe.ID = "_btnImportBe";
      _btnImportBe.CommandArgument = "IMPORTBE";

      _btnImportBd = new ExImageButton();
      _btnImportBd.Text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.IMPORT, TEXT[(int)SenderFilter.T.IMPORT]);
      _btnImportBd.ID = "_btnImportBd";
      _btnImportBd.CommandArgument = "IMPORTBD";

      // CommandButtons Export buttons
      _btnExportWe = new ExImageButton();
      _btnExportWe.ShowWaitDialog = false;
      _btnExportWe.Text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.EXPORT, TEXT[(int)SenderFilter.T.EXPORT]);
      _btnExportWe.ID = "_btnExportWe";
      _btnExportWe.CommandArgument = "EXPORTWE";

      _btnExportWd = new ExImageButton();
      _btnExportWd.ShowWaitDialog = false;
      _btnExportWd.Text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.EXPORT, TEXT[(int)SenderFilter.T.EXPORT]);
      _btnExportWd.ID = "_btnExportWd";
      _btnExportWd.CommandArgument = "EXPORTWD";

      _btnExportBe = new ExImageButton();
      _btnExportBe.ShowWaitDialog = false;
      _btnExportBe.Text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.EXPORT, TEXT[(int)SenderFilter.T.EXPORT]);
      _btnExportBe.ID = "_btnExportBe";
      _btnExportBe.CommandArgument = "EXPORTBE";

      _btnExportBd = new ExImageButton();
      _btnExportBd.ShowWaitDialog = false;
      _btnExportBd.Text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.EXPORT, TEXT[(int)SenderFilter.T.EXPORT]);
      _btnExportBd.ID = "_btnExportBd";
      _btnExportBd.CommandArgument = "EXPORTBD";

      // Events
      btnWeAdd.Click += new System.EventHandler(this.btn_Click);
      btnWeRemove.Click += new System.EventHandler(this.btn_Click);
      btnWdAdd.Click += new System.EventHandler(this.btn_Click);
      btnWdRemove.Click += new System.EventHandler(this.btn_Click);
      btnBeAdd.Click += new System.EventHandler(this.btn_Click);
      btnBeRemove.Click += new System.EventHandler(this.btn_Click);
      btnBdAdd.Click += new System.EventHandler(this.btn_Click);
      btnBdRemove.Click += new System.EventHandler(this.btn_Click);
      
      _btnImportBd.Click += new System.EventHandler(this.btnImport_Click);
      _btnImportBe.Click += new System.EventHandler(this.btnImport_Click);
      _btnImportWd.Click += new System.EventHandler(this.btnImport_Click);
      _btnImportWe.Click += new System.EventHandler(this.btnImport_Click);

      _btnExportBe.Click += new System.EventHandler(this.btnExport_Click);
      _btnExportBd.Click += new System.EventHandler(this.btnExport_Click);
      _btnExportWd.Click += new System.EventHandler(this.btnExport_Click);
      _btnExportWe.Click += new System.EventHandler(this.btnExport_Click);

      _lblWeErrorMsg = new Label();
      _lblWdErrorMsg = new Label();
      _lblBeErrorMsg = new Label();
      _lblBdErrorMsg = new Label();
    
      _lblImportError = new Label();
      _lblImportHeader = new Label();
      _inpImportFile = new System.Web.UI.HtmlControls.HtmlInputFile();
      _inpImportFile.Size = 40;
      _btnDoImport = new ExImageButton();
      _btnDoImport.Text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.IMPORTB, TEXT[(int)SenderFilter.T.IMPORTB]);
      _btnDoImport.ID = "_btnDoImport";
      _btnDoImport.Click += new System.EventHandler(this.btnDoImport_Click);
      _btnImportCancel = new ExImageButton();
      _btnImportCancel.Text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.CANCELB, TEXT[(int)SenderFilter.T.CANCELB]);
      _btnImportCancel.ID = "_btnImportCancel";
      _btnImportCancel.Click += new System.EventHandler(this.btnImportCancel_Click);

      _rdoSeparatorNewline = new RadioButton();
      _rdoSeparatorNewline.Text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.IMP_LF, TEXT[(int)SenderFilter.T.IMP_LF]);
      _rdoSeparatorNewline.GroupName = "SeparatorGroup";
      _rdoSeparatorSemicolon = new RadioButton();
      _rdoSeparatorSemicolon.Checked = true;
      _rdoSeparatorSemicolon.Text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.IMP_SEMICOLON, TEXT[(int)SenderFilter.T.IMP_SEMICOLON]);
      _rdoSeparatorSemicolon.GroupName = "SeparatorGroup";
      _rdoSeparatorComma = new RadioButton();
      _rdoSeparatorComma.Text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.IMP_COMMA, TEXT[(int)SenderFilter.T.IMP_COMMA]);
      _rdoSeparatorComma.GroupName = "SeparatorGroup";

      _rdoImportTypeAppend = new RadioButton();
      _rdoImportTypeAppend.Checked = true;
      _rdoImportTypeAppend.Text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.IMP_APPEND, TEXT[(int)SenderFilter.T.IMP_APPEND]);
      _rdoImportTypeAppend.GroupName = "ImportTypeGroup";
      _rdoImportTypeOverwrite = new RadioButton();
      _rdoImportTypeOverwrite.Text = TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.IMP_OVERWRITE, TEXT[(int)SenderFilter.T.IMP_OVERWRITE]);
      _rdoImportTypeOverwrite.GroupName = "ImportTypeGroup";

      // Layout stuff
      TblMain.CellPadding = 2;
      TblMain.CellSpacing = 2;
      TblMain.BorderWidth = Unit.Pixel(0);

      System.Web.UI.WebControls.TableRow lTableRow = new System.Web.UI.WebControls.TableRow();

      System.Web.UI.WebControls.TableCell lTableCell = new System.Web.UI.WebControls.TableCell();
      lTableCell.ColumnSpan = 5;
      lTableCell.Controls.Add( new System.Web.UI.LiteralControl("<b>"
        +TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.SF, TEXT[(int)SenderFilter.T.SF])
        +"</b>"));
      lTableRow.Cells.Add(lTableCell);
      TblMain.Rows.Add(lTableRow);

      lTableRow = new System.Web.UI.WebControls.TableRow();
      lTableCell = new System.Web.UI.WebControls.TableCell();
      lTableCell.ColumnSpan = 2;
      lTableCell.Controls.Add( new System.Web.UI.LiteralControl(TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.WHITE, TEXT[(int)SenderFilter.T.WHITE])));
      lTableRow.Controls.Add(lTableCell);
      lTableCell = new System.Web.UI.WebControls.TableCell();
      lTableCell.RowSpan = 11;
      lTableCell.Width = Unit.Pixel(100);
      lTableCell.Controls.Add( new System.Web.UI.LiteralControl("&nbsp;&nbsp;&nbsp;"));
      lTableRow.Controls.Add(lTableCell);
      lTableCell = new System.Web.UI.WebControls.TableCell();
      lTableCell.ColumnSpan = 2;
      lTableCell.Controls.Add( new System.Web.UI.LiteralControl(TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.BLACK, TEXT[(int)SenderFilter.T.BLACK])));
      lTableRow.Controls.Add(lTableCell);
      TblMain.Controls.Add(lTableRow);

      lTableRow = new System.Web.UI.WebControls.TableRow();
      lTableCell = new System.Web.UI.WebControls.TableCell();
      lTableCell.Width = Unit.Pixel(100);
      lTableCell.Controls.Add(We);
      lTableRow.Controls.Add(lTableCell);
      lTableCell = new System.Web.UI.WebControls.TableCell();
      lTableCell.Width = Unit.Pixel(100);
      lTableCell.VerticalAlign = VerticalAlign.Bottom;
      lTableCell.Controls.Add(btnWeRemove);
      lTableCell.Controls.Add(new System.Web.UI.LiteralControl("<br/>"));
      lTableCell.Controls.Add(_btnImportWe);
      lTableCell.Controls.Add(new System.Web.UI.LiteralControl("<br/>"));
      lTableCell.Controls.Add(_btnExportWe);
      lTableRow.Controls.Add(lTableCell);
      lTableCell = new System.Web.UI.WebControls.TableCell();
      lTableCell.Width = Unit.Pixel(100);
      lTableCell.Controls.Add(Wd);
      lTableRow.Controls.Add(lTableCell);
      lTableCell = new System.Web.UI.WebControls.TableCell();
      lTableCell.VerticalAlign = VerticalAlign.Bottom;
      lTableCell.Width = Unit.Pixel(100);
      lTableCell.Controls.Add(btnWdRemove);
      lTableCell.Controls.Add(new System.Web.UI.LiteralControl("<br/>"));
      lTableCell.Controls.Add(_btnImportWd);
      lTableCell.Controls.Add(new System.Web.UI.LiteralControl("<br/>"));
      lTableCell.Controls.Add(_btnExportWd);
      lTableRow.Controls.Add(lTableCell);
      TblMain.Controls.Add(lTableRow);

      lTableRow = new System.Web.UI.WebControls.TableRow();
      lTableCell = new System.Web.UI.WebControls.TableCell();
      lTableCell.Width = Unit.Pixel(100);
      lTableCell.Controls.Add(new System.Web.UI.LiteralControl(
        TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.EMAIL_ADDRESS, TEXT[(int)SenderFilter.T.EMAIL_ADDRESS]  )
        +"<br/>"));
      lTableCell.Controls.Add(txtWeAdd);
      lTableRow.Controls.Add(lTableCell);
      lTableCell = new System.Web.UI.WebControls.TableCell();
      lTableCell.Width = Unit.Pixel(100);
      lTableCell.VerticalAlign = VerticalAlign.Bottom;
      lTableCell.Controls.Add(btnWeAdd);
      lTableRow.Controls.Add(lTableCell);
      lTableCell = new System.Web.UI.WebControls.TableCell();
      lTableCell.Width = Unit.Pixel(100);
      lTableCell.Controls.Add(new System.Web.UI.LiteralControl(
        TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.SADRESS_ADDRESS, TEXT[(int)SenderFilter.T.SADRESS_ADDRESS]    )
        +"<br/>"));
      lTableCell.Controls.Add(txtWdAdd);
      lTableRow.Controls.Add(lTableCell);
      lTableCell = new System.Web.UI.WebControls.TableCell();
      lTableCell.Width = Unit.Pixel(100);
      lTableCell.VerticalAlign = VerticalAlign.Bottom;
      lTableCell.Controls.Add(btnWdAdd);
      lTableRow.Controls.Add(lTableCell);
      TblMain.Controls.Add(lTableRow);

      lTableRow = new System.Web.UI.WebControls.TableRow();
      lTableCell = new System.Web.UI.WebControls.TableCell();
      lTableCell.Width = Unit.Pixel(100);
      lTableCell.ColumnSpan = 2;
      lTableCell.Controls.Add(_lblWeErrorMsg);
      lTableRow.Controls.Add(lTableCell);
      lTableCell = new System.Web.UI.WebControls.TableCell();
      lTableCell.Width = Unit.Pixel(100);
      lTableCell.ColumnSpan = 2;
      lTableCell.Controls.Add(_lblWdErrorMsg);
      lTableRow.Controls.Add(lTableCell);
      TblMain.Controls.Add(lTableRow);

      lTableRow = new System.Web.UI.WebControls.TableRow();
      lTableCell = new System.Web.UI.WebControls.TableCell();
      lTableCell.ColumnSpan = 5;
      lTableCell.Controls.Add( new System.Web.UI.LiteralControl("<hr width=\"100%\" size=1 noshade />"));
      lTableRow.Cells.Add(lTableCell);
      TblMain.Rows.Add(lTableRow);

      lTableRow = new System.Web.UI.WebControls.TableRow();
      lTableCell = new System.Web.UI.WebControls.TableCell();
      lTableCell.ColumnSpan = 5;
      lTableCell.Controls.Add( new System.Web.UI.LiteralControl("<b>"
        +TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.CF, TEXT[(int)SenderFilter.T.CF])
        +"</b>"));
      lTableRow.Cells.Add(lTableCell);
      TblMain.Rows.Add(lTableRow);

      lTableRow = new System.Web.UI.WebControls.TableRow();
      lTableCell = new System.Web.UI.WebControls.TableCell();
      lTableCell.ColumnSpan = 2;
      lTableCell.Controls.Add( new System.Web.UI.LiteralControl(TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.WHITE, TEXT[(int)SenderFilter.T.WHITE])));
      lTableRow.Controls.Add(lTableCell);
      lTableCell = new System.Web.UI.WebControls.TableCell();
      lTableCell.ColumnSpan = 2;
      lTableCell.Controls.Add( new System.Web.UI.LiteralControl(TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.BLACK, TEXT[(int)SenderFilter.T.BLACK])));
      lTableRow.Controls.Add(lTableCell);
      TblMain.Controls.Add(lTableRow);

      lTableRow = new System.Web.UI.WebControls.TableRow();
      lTableCell = new System.Web.UI.WebControls.TableCell();
      lTableCell.Width = Unit.Pixel(100);
      lTableCell.Controls.Add(Be);
      lTableRow.Controls.Add(lTableCell);
      lTableCell = new System.Web.UI.WebControls.TableCell();
      lTableCell.Width = Unit.Pixel(100);
      lTableCell.VerticalAlign = VerticalAlign.Bottom;
      lTableCell.Controls.Add(btnBeRemove);
      lTableCell.Controls.Add(new System.Web.UI.LiteralControl("<br/>"));
      lTableCell.Controls.Add(_btnImportBe);
      lTableCell.Controls.Add(new System.Web.UI.LiteralControl("<br/>"));
      lTableCell.Controls.Add(_btnExportBe);
      lTableRow.Controls.Add(lTableCell);
      lTableCell = new System.Web.UI.WebControls.TableCell();
      lTableCell.Width = Unit.Pixel(100);
      lTableCell.Controls.Add(Bd);
      lTableRow.Controls.Add(lTableCell);
      lTableCell = new System.Web.UI.WebControls.TableCell();
      lTableCell.Width = Unit.Pixel(100);
      lTableCell.VerticalAlign = VerticalAlign.Bottom;
      lTableCell.Controls.Add(btnBdRemove);
      lTableCell.Controls.Add(new System.Web.UI.LiteralControl("<br/>"));
      lTableCell.Controls.Add(_btnImportBd);
      lTableCell.Controls.Add(new System.Web.UI.LiteralControl("<br/>"));
      lTableCell.Controls.Add(_btnExportBd);
      lTableRow.Controls.Add(lTableCell);
      TblMain.Controls.Add(lTableRow);

      lTableRow = new System.Web.UI.WebControls.TableRow();
      lTableCell = new System.Web.UI.WebControls.TableCell();
      lTableCell.Width = Unit.Pixel(100);
      lTableCell.Controls.Add(new System.Web.UI.LiteralControl(
        TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.EMAIL_ADDRESS, TEXT[(int)SenderFilter.T.EMAIL_ADDRESS]  )
        +"<br/>"));
      lTableCell.Controls.Add(txtBeAdd);
      lTableRow.Controls.Add(lTableCell);
      lTableCell = new System.Web.UI.WebControls.TableCell();
      lTableCell.Width = Unit.Pixel(100);
      lTableCell.VerticalAlign = VerticalAlign.Bottom;
      lTableCell.Controls.Add(btnBeAdd);
      lTableRow.Controls.Add(lTableCell);
      lTableCell = new System.Web.UI.WebControls.TableCell();
      lTableCell.Width = Unit.Pixel(100);
      lTableCell.Controls.Add(new System.Web.UI.LiteralControl(
        TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.SADRESS_ADDRESS, TEXT[(int)SenderFilter.T.SADRESS_ADDRESS]    )
        +"<br/>"));
      lTableCell.Controls.Add(txtBdAdd);
      lTableRow.Controls.Add(lTableCell);
      lTableCell = new System.Web.UI.WebControls.TableCell();
      lTableCell.Width = Unit.Pixel(100);
      lTableCell.VerticalAlign = VerticalAlign.Bottom;
      lTableCell.Controls.Add(btnBdAdd);
      lTableRow.Controls.Add(lTableCell);
      TblMain.Controls.Add(lTableRow);

      lTableRow = new System.Web.UI.WebControls.TableRow();
      lTableCell = new System.Web.UI.WebControls.TableCell();
      lTableCell.Width = Unit.Pixel(100);
      lTableCell.Controls.Add(_lblBeErrorMsg);
      lTableRow.Controls.Add(lTableCell);
      lTableCell = new System.Web.UI.WebControls.TableCell();
      lTableCell.Width = Unit.Pixel(100);
      lTableCell.Controls.Add(_lblBdErrorMsg);
      lTableRow.Controls.Add(lTableCell);
      TblMain.Controls.Add(lTableRow);

      lTableRow = new System.Web.UI.WebControls.TableRow();
      lTableCell = new System.Web.UI.WebControls.TableCell();
      lTableCell.ColumnSpan = 5;
      lTableCell.Controls.Add(new System.Web.UI.LiteralControl("<br/><br/>"));
      lTableCell.Controls.Add(new System.Web.UI.LiteralControl("<b>" + _chkIgnoreInternalEmails.Text + "</b><br/>"));
      lTableCell.Controls.Add(_lblIgnoreInternalEmails);
      lTableCell.Controls.Add(new System.Web.UI.LiteralControl("<br/>"));
      lTableCell.Controls.Add(_chkIgnoreInternalEmails);
      lTableCell.Controls.Add(new System.Web.UI.LiteralControl("<br/><br/>"));
      lTableRow.Cells.Add(lTableCell);
      TblMain.Rows.Add(lTableRow);

      lTableRow = new System.Web.UI.WebControls.TableRow();
      lTableCell = new System.Web.UI.WebControls.TableCell();
      lTableCell.ColumnSpan = 5;
      lTableCell.Controls.Add(new System.Web.UI.LiteralControl("<b>" + _chkLockDown.Text + "</b><br/>"));
      lTableCell.Controls.Add(_lblLockDown);
      lTableCell.Controls.Add(new System.Web.UI.LiteralControl("<br/>"));
      lTableCell.Controls.Add(_chkLockDown);
      lTableCell.Controls.Add(new System.Web.UI.LiteralControl("<br/><br/>"));
      lTableRow.Cells.Add(lTableCell);
      TblMain.Rows.Add(lTableRow);
      
      _pnlListPanel.Controls.Add(_dlgMsgBoxInvalidBlacklistDomainAdd);
      _pnlListPanel.Controls.Add(_dlgMsgBoxInvalidBlacklistEmailAdd);
      _pnlListPanel.Controls.Add(_dlgMsgBoxInvalidWhitelistEmailAdd);
      _pnlListPanel.Controls.Add(_dlgMsgBoxInvalidWhitelistDomainAdd);
      _pnlListPanel.Controls.Add(TblMain);
      
      // #########################  IMPORT SECTION #########################
      TblMain = new System.Web.UI.WebControls.Table();
      TblMain.CellPadding = 2;
      TblMain.CellSpacing = 2;
      TblMain.BorderWidth = Unit.Pixel(0);
      
      lTableRow = new System.Web.UI.WebControls.TableRow();
      lTableCell = new System.Web.UI.WebControls.TableCell();
      lTableCell.ColumnSpan = 2;
      lTableCell.Controls.Add(_lblImportHeader);
      lTableCell.Controls.Add(new System.Web.UI.LiteralControl("<br/>"));
      lTableRow.Cells.Add(lTableCell);
      TblMain.Rows.Add(lTableRow);

      // File selection.
      lTableRow = new System.Web.UI.WebControls.TableRow();
      lTableCell = new System.Web.UI.WebControls.TableCell();
      lTableCell.ColumnSpan = 2;
      lTableCell.Controls.Add(new System.Web.UI.LiteralControl("<br/>" + TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.IMP_FILE, TEXT[(int)SenderFilter.T.IMP_FILE]) + 
        "<br/>"));
      lTableCell.Controls.Add(_inpImportFile);
      lTableRow.Cells.Add(lTableCell);
      TblMain.Rows.Add(lTableRow);

      // Button for cancelling. & doing the import :/
      lTableRow = new System.Web.UI.WebControls.TableRow();
      lTableCell = new System.Web.UI.WebControls.TableCell();
      lTableCell.ColumnSpan = 2;
      lTableCell.HorizontalAlign = HorizontalAlign.Right;
      lTableCell.Controls.Add(_btnImportCancel);
      lTableCell.Controls.Add(new System.Web.UI.LiteralControl("&nbsp;" + "&nbsp;"+ "&nbsp;" +
        "&nbsp;"+ "&nbsp;"+ "&nbsp;"));
      lTableCell.Controls.Add(_btnDoImport);
      lTableRow.Cells.Add(lTableCell);
      TblMain.Rows.Add(lTableRow);

      // Seperator options
      lTableRow = new System.Web.UI.WebControls.TableRow();
      lTableCell = new System.Web.UI.WebControls.TableCell();
      lTableCell.VerticalAlign = VerticalAlign.Top;
      lTableCell.HorizontalAlign = HorizontalAlign.Left;
      lTableCell.Controls.Add(new System.Web.UI.LiteralControl(
        "<br/>" +
        TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.IMP_SEPERATORS, TEXT[(int)SenderFilter.T.IMP_SEPERATORS] )
        +"<br/>"));
      lTableCell.Controls.Add(_rdoSeparatorNewline);
      lTableCell.Controls.Add(new System.Web.UI.LiteralControl("<br/>"));
      lTableCell.Controls.Add(_rdoSeparatorSemicolon);
      lTableCell.Controls.Add(new System.Web.UI.LiteralControl("<br/>"));
      lTableCell.Controls.Add(_rdoSeparatorComma);
      lTableRow.Cells.Add(lTableCell);
      lTableCell = new System.Web.UI.WebControls.TableCell();
      lTableCell.VerticalAlign = VerticalAlign.Top;
      lTableCell.HorizontalAlign = HorizontalAlign.Left;
      lTableCell.Controls.Add(new System.Web.UI.LiteralControl(
        "<br/>"+
        TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.IMP_TYPE, TEXT[(int)SenderFilter.T.IMP_TYPE] )
        + "<br/>"));
      lTableCell.Controls.Add(_rdoImportTypeAppend);
      lTableCell.Controls.Add(new System.Web.UI.LiteralControl("<br/>"));
      lTableCell.Controls.Add(_rdoImportTypeOverwrite);
      lTableRow.Cells.Add(lTableCell);
      TblMain.Rows.Add(lTableRow);

      lTableRow = new System.Web.UI.WebControls.TableRow();
      lTableCell = new System.Web.UI.WebControls.TableCell();
      lTableCell.Controls.Add(_lblImportError);
      lTableRow.Cells.Add(lTableCell);
      TblMain.Rows.Add(lTableRow);

      _pnlImportPanel.Controls.Add(new System.Web.UI.LiteralControl("<center>"));
      _pnlImportPanel.Controls.Add(TblMain);
      _pnlImportPanel.Controls.Add(new System.Web.UI.LiteralControl("</center>"));
      
      // General layout stuff
      this.Controls.Add( new System.Web.UI.LiteralControl("<p>"));
      this.Controls.Add(_pnlListPanel);
      this.Controls.Add(_pnlImportPanel);
      this.Controls.Add( new System.Web.UI.LiteralControl("</p>"));

      // Register default default buttons for each Text Box.
      ASPNetHelper.RegisterDefaultButton(this.txtWeAdd, this.btnWeAdd.ID);
      ASPNetHelper.RegisterDefaultButton(this.txtWdAdd, this.btnWdAdd.ID);
      ASPNetHelper.RegisterDefaultButton(this.txtBeAdd, this.btnBeAdd.ID);
      ASPNetHelper.RegisterDefaultButton(this.txtBdAdd, this.btnBdAdd.ID);
      SetControlAdministrationStatus();
    }

    protected override void OnPreRender(EventArgs e)
    {
      // ClientID is only final once the control tree is built, so the script is composed here and
      // not in InitializeComponent. Backslashes are doubled because the pattern sits inside a
      // JavaScript string literal, which would otherwise swallow them.
      this.btnWeAdd.ClientSideJSValidator = "var re=new RegExp('" + ValidateEmailAllowWildcards.Replace("\\", "\\\\") + "');var val=document.getElementById('" + this.txtWeAdd.ClientID + "');return val.value.match(re);";
      this.btnWdAdd.ClientSideJSValidator = "var re=new RegExp('" + ValidateDomainAllowWildcards.Replace("\\", "\\\\") + "');var val=document.getElementById('" + this.txtWdAdd.ClientID + "');return val.value.match(re);";
      this.btnBeAdd.ClientSideJSValidator = "var re=new RegExp('" + ValidateEmailAllowWildcards.Replace("\\", "\\\\") + "');var val=document.getElementById('" + this.txtBeAdd.ClientID + "');return val.value.match(re);";
      this.btnBdAdd.ClientSideJSValidator = "var re=new RegExp('" + ValidateDomainAllowWildcards.Replace("\\", "\\\\") + "');var val=document.getElementById('" + this.txtBdAdd.ClientID + "');return val.value.match(re);";
      
      base.OnPreRender(e);
		}

    private void SenderFilterAdmin_Load(object sender, System.EventArgs e)
    {
      // The lists are only repopulated when InitializeFilterAdmin is set and a settings row
      // exists. Otherwise the list boxes keep their ViewState contents across postbacks.
      if (InitializeFilterAdmin && base.FilterSettings != null && base.FilterSettings.Tables.Count != 0 && base.FilterSettings.Tables[0].Rows.Count != 0)
      {
        //Whitelist stuff. Cleanup first.
        We.Items.Clear();
        // Populating listboxes with server-side items.
        DataRow lRow = base.FilterSettings.Tables[0].Rows[0];

        if (!lRow.IsNull("GWLE"))
        {
          string[] lWLE = lRow["GWLE"].ToString().Split(',');
          foreach (string lWLEItem in lWLE) 
          {
            if (lWLEItem.Trim()!="")
            {
              We.Items.Add( lWLEItem.Trim() );
            }
          }
        }
        Wd.Items.Clear();
        {
          if (!lRow.IsNull("GWLD"))
          {
            string[] lWLD = lRow["GWLD"].ToString().Split(',');
            foreach (string lWLDItem in lWLD) 
            {
              if (lWLDItem.Trim()!="")
              {
                Wd.Items.Add( lWLDItem.Trim() );
              }
            }
          }

          //Blacklist stuff.
          Be.Items.Clear();
          {
            if (!lRow.IsNull("GBLE"))
            {
              string[] lBLE = lRow["GBLE"].ToString().Split(',');
              foreach (string lBLEItem in lBLE) 
              {
                if (lBLEItem.Trim()!="")
                {
                  Be.Items.Add( lBLEItem.Trim() );
                }
              }
            }
            Bd.Items.Clear();
            {
              if (!lRow.IsNull("GBLD"))
              {
                string[] lBLD = lRow["GBLD"].ToString().Split(',');
                foreach (string lBLDItem in lBLD) 
                {
                  if (lBLDItem.Trim()!="")
                  {
                    Bd.Items.Add( lBLDItem.Trim() );
                  }
                }
              }

              if (!lRow.IsNull("LockDown"))
              {
                _chkLockDown.Checked = Convert.ToBoolean(lRow["LockDown"]);
                // The handler is called directly because setting Checked in code raises no event.
                // The blacklist controls are then disabled to match the stored lock-down state.
                _chkLockDown_CheckedChanged(_chkLockDown, EventArgs.Empty);
              }
              if (!lRow.IsNull("IgnoreInternalEmails"))
              {
                _chkIgnoreInternalEmails.Checked = Convert.ToBoolean(lRow["IgnoreInternalEmails"]);
              }
            }
					}
				}
			}
		}

    /// <summary>
    /// Handles all add and remove buttons, and _dlgMsgBox_DialogClosed calls it directly too.
    /// Dispatch is by CommandArgument, so the four codes set in InitializeComponent must stay in
    /// step with the cases here.
    /// </summary>
    private void btn_Click(object sender, EventArgs e)
    {
      _lblBdErrorMsg.Text = _lblBeErrorMsg.Text = _lblWdErrorMsg.Text = _lblWeErrorMsg.Text = "";
      ExImageButton lBtn = sender as ExImageButton;
      if (lBtn == null)
      {
        return;
      }
      // Every CommandArgument handled here has at least three characters, so shorter ones are
      // ignored.
      if (lBtn.CommandArgument.Length < 3)
      {
        return;
      }

      switch (lBtn.CommandArgument)
      {
        case "WEA":
          ProcessadminInput(txtWeAdd, We, Be, _lblWeErrorMsg, txtWeAdd.Text.ToLower().Trim(), true);
          break;
        case "WDA":
          string wdAdd = txtWdAdd.Text.ToLower().Trim();
          int pos = 0;
          if ((pos = wdAdd.IndexOf("@")) != -1)
          {
            wdAdd = (wdAdd.Length != 1) ? wdAdd.Substring(pos + 1) : "";
          }
          ProcessadminInput(txtWdAdd, Wd, Bd, _lblWdErrorMsg, wdAdd, true);
          break;
        case "BEA":
          ProcessadminInput(txtBeAdd, Be, We, _lblBeErrorMsg, txtBeAdd.Text.ToLower().Trim(), true);
          break;
        case "BDA":
          string bdAdd = txtBdAdd.Text.ToLower().Trim();
          int pos2 = 0;
          if ((pos2 = bdAdd.IndexOf("@")) != -1)
          {
            bdAdd = (bdAdd.Length != 1) ? bdAdd.Substring(pos2 + 1) : "";
          }
          ProcessadminInput(txtBdAdd, Bd, Wd, _lblBdErrorMsg, bdAdd, true);
          break;
        case "WER":
          RemoveItemFromList(We);
          break;
        case "WDR":
          RemoveItemFromList(Wd);
          break;
        case "BER":
          RemoveItemFromList(Be);
          break;
        case "BDR":
          RemoveItemFromList(Bd);
          break;
      }
    }      

    /// <summary>
    /// An entry may sit in only one of the paired white and black lists. Duplicates and entries
    /// already in the opposite list get an error message instead of being added. An empty value is
    /// silently ignored, and the text box is always cleared.
    /// </summary>
    private void ProcessadminInput(TextBox textBox, ListBox list, ListBox otherList, Label errorLabel, string value, bool valid)
    {
      string lFormat = "<span style=\"color:Red\">{0}</span>";
      bool lIsEmail = (list == We || list == Be);
      bool lIsWhite = (list == We || list == Wd);

      if (!valid)
      {
        if (lIsEmail)
        {
          errorLabel.Text = string.Format(lFormat, TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.INVALID_EMAIL, TEXT[(int)SenderFilter.T.INVALID_EMAIL]));
        }
        else
        {
          errorLabel.Text = string.Format(lFormat, TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.INVALID_DOMAIN, TEXT[(int)SenderFilter.T.INVALID_DOMAIN]));
        }
      }
      else if (list.Items.FindByValue(value) == null)
      {
        if (otherList.Items.FindByValue(value) != null)
        {
          if (lIsEmail && lIsWhite)
          {
            errorLabel.Text = string.Format(lFormat, TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.EMAIL_ON_BLACKLIST, TEXT[(int)SenderFilter.T.EMAIL_ON_BLACKLIST]));
          }
          else if (lIsEmail)
          {
            errorLabel.Text = string.Format(lFormat, TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.EMAIL_ON_WHITELIST, TEXT[(int)SenderFilter.T.EMAIL_ON_WHITELIST]));
          }
          else if (lIsWhite)
          {
            errorLabel.Text = string.Format(lFormat, TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.DOMAIN_ON_BLACKLIST, TEXT[(int)SenderFilter.T.DOMAIN_ON_BLACKLIST]));
          }
          else
          {
            errorLabel.Text = string.Format(lFormat, TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.DOMAIN_ON_WHITELIST, TEXT[(int)SenderFilter.T.DOMAIN_ON_WHITELIST]));
          }
        }
        else if (value.Length != 0)
        {
          list.Items.Add(value);
        }
      }
      else
      {
        if (lIsEmail)
        {
          errorLabel.Text = string.Format(lFormat, TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.EMAIL_EXISTS, TEXT[(int)SenderFilter.T.EMAIL_EXISTS]));
        }
        else
        {
          errorLabel.Text = string.Format(lFormat, TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.DOMAIN_EXISTS, TEXT[(int)SenderFilter.T.DOMAIN_EXISTS]));
        }
      }
      textBox.Text = "";
    }

    private void RemoveItemFromList(ListBox list)
    {
      // Nothing happens when no item is selected (SelectedIndex is -1).
      if (list.SelectedIndex < list.Items.Count && list.SelectedIndex > -1)
      {
        list.Items.Remove(list.Items[list.SelectedIndex]);
      }
    }

    private void btnExport_Click(object sender, EventArgs e)
    {
      ExImageButton lBtn = sender as ExImageButton;
      if (lBtn == null)
      {
        return;
      }
      
      ListBox lListBox = null;
      string lFilename = "";
      switch (lBtn.CommandArgument)
      {
        case "EXPORTWE":
          lListBox = We;
          lFilename = "email_whitelist_export.txt";
          break;
        case "EXPORTWD":
          lListBox = Wd;
          lFilename = "domain_whitelist_export.txt";
          break;
        case "EXPORTBE":
          lListBox = Be;
          lFilename = "email_blacklist_export.txt";
          break;
        case "EXPORTBD":
          lListBox = Bd;
          lFilename = "domain_blacklist_export.txt";
          break;
      }
      
      // Entries are joined with ';', matching the import dialog's default separator, so an export
      // can be imported back unchanged.
      StringBuilder lContent = new StringBuilder(4096);
      foreach (ListItem lItem in lListBox.Items)
      {
        lContent.Append(lItem.Value);
        lContent.Append(';');
      }

      // For an empty list nothing is sent and the page simply re-renders.
      if (lContent.Length != 0)
      {
        Page.Response.Clear();
        Page.Response.Buffer = true;
        Page.Response.BufferOutput = true;
        // ASCII encoding keeps one byte per character, so Content-Length can use the character
        // count. Any non-ASCII character would be written as '?'.
        Page.Response.ContentEncoding = new System.Text.ASCIIEncoding();
        Page.Response.AddHeader("Content-Type", "text/plain");
        Page.Response.AddHeader("Content-Length", lContent.Length.ToString());
        Page.Response.AddHeader("Content-Disposition", "attachment; filename=" + lFilename + "; size=" + lContent.Length.ToString());
        Page.Response.Write(lContent.ToString());
        Page.Response.Flush();
        // End stops the request here, so no page markup is appended to the file.
        Page.Response.End();
      }
    }
    
    private void btnImport_Click(object sender, System.EventArgs e)
    {
      ExImageButton lBtn = sender as ExImageButton;
      if (lBtn != null)
      {
        switch (lBtn.CommandArgument)
        {
          case "IMPORTWE":
            _lblImportHeader.Text = "<b>" + TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.IMPORT_EMAIL_WHITELIST, TEXT[(int)SenderFilter.T.IMPORT_EMAIL_WHITELIST]) + "</b>";
            _import = IMPORT.EMAIL_WHITELIST;
            break;
          case "IMPORTWD":
            _lblImportHeader.Text = "<b>" +TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.IMPORT_DOMAIN_WHITELIST, TEXT[(int)SenderFilter.T.IMPORT_DOMAIN_WHITELIST]) + "</b>";
            _import = IMPORT.DOMAIN_WHITELIST;
            break;
          case "IMPORTBE":
            _lblImportHeader.Text = "<b>" +TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.IMPORT_EMAIL_BLACKLIST, TEXT[(int)SenderFilter.T.IMPORT_EMAIL_BLACKLIST])+"</b>";
            _import = IMPORT.EMAIL_BLACKLIST;
            break;
          case "IMPORTBD":
            _lblImportHeader.Text = "<b>" +TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.IMPORT_DOMAIN_BLACKLIST, TEXT[(int)SenderFilter.T.IMPORT_DOMAIN_BLACKLIST])+"</b>";
            _import = IMPORT.DOMAIN_BLACKLIST;
            break;
        }
        // The target list is kept in ViewState as UInt16, because the enum field does not survive
        // the postback from the import panel.
        ViewState["IMPORT"] = (UInt16)_import;
        _pnlListPanel.Visible = false;
        _pnlImportPanel.Visible = true;
      }
    }

    /// <summary>
    /// Runs the upload for the list chosen in btnImport_Click. Entries go through the same two-list
    /// exclusion as a manual add. On any exception the import panel stays open with the message,
    /// and the lists keep whatever was added before the failure.
    /// </summary>
    private void btnDoImport_Click(object sender, EventArgs e)
    {
      if (sender == _btnDoImport)
      {
        if (_inpImportFile == null)
        {
          _lblImportError.Text = "<span style=\"color:Red\">" +TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.INVALID_FILENAME, TEXT[(int)SenderFilter.T.INVALID_FILENAME]) + "</span>";
          return;
        }
        if (_inpImportFile.PostedFile.ContentLength == 0)
        {
          _lblImportError.Text = "<span style=\"color:Red\">"+TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.UPLOAD_ERROR, TEXT[(int)SenderFilter.T.UPLOAD_ERROR])+"</span>";
          return;
        }
        try
        {
          // The target list comes from ViewState, because _import falls back to EMAIL_WHITELIST on
          // every new request. Without a stored value nothing is imported, but the panel still
          // closes.
          if (ViewState["IMPORT"] != null)
          {
            _import = (IMPORT)Convert.ToUInt16(ViewState["IMPORT"].ToString());

            //Read the file and convert it to Text
            string lData = null;
            // The second argument lets the reader detect a byte order mark. Without one it reads
            // as UTF-8.
            using (StreamReader sr = new StreamReader(_inpImportFile.PostedFile.InputStream, true))
            {
              lData = sr.ReadToEnd();
              sr.Close();
            }

            // Determine import type
            IMPORT_TYPE lImportType = (_rdoImportTypeAppend.Checked) ? IMPORT_TYPE.APPEND : IMPORT_TYPE.OVERWRITE;

            // Determine seperators
            SEPARATOR_TYPE lSeparatorType =
              (_rdoSeparatorNewline.Checked) ? SEPARATOR_TYPE.CRLF :
              (_rdoSeparatorSemicolon.Checked) ? SEPARATOR_TYPE.SEMICOLON :
              SEPARATOR_TYPE.COMMA;

            //Parse the import-file...
            string[] lLines = null;
            string lSeparator = "";

            ParseImportFile(ref lData, lSeparatorType, out lLines, out lSeparator);

            ListBox lList1 = null;
            ListBox lList2 = null;
            bool lIsEmail = true;

            switch (_import)
            {
              case IMPORT.EMAIL_WHITELIST:
                lList1 = We;
                lList2 = Be;
                lIsEmail = true;
                break;
              case IMPORT.DOMAIN_WHITELIST:
                lList1 = Wd;
                lList2 = Bd;
                lIsEmail = false;
                break;
              case IMPORT.EMAIL_BLACKLIST:
                lList1 = Be;
                lList2 = We;
                lIsEmail = true;
                break;
              case IMPORT.DOMAIN_BLACKLIST:
                lList1 = Bd;
                lList2 = Wd;
                lIsEmail = false;
                break;
            }

            // Process import
            if (lList1 != null)
            {
              // Overwrite clears only the target list. The opposite list keeps its entries and
              // still blocks matching lines below.
              if (lImportType == IMPORT_TYPE.OVERWRITE)
              {
                lList1.Items.Clear();
              }
              foreach (string lLine in lLines) 
              {
                // Each line is checked against the target list as it grows, so a line repeated in
                // the file is added only once. A line already in the opposite list is skipped
                // without a message. Empty pieces are dropped, such as those from two adjacent
                // separators.
                if (lList1.Items.FindByValue(lLine) == null &&
                  lList2.Items.FindByValue(lLine) == null &&
                  lLine != lSeparator &&
                  lLine.Length != 0)
                {
                  // Entries are added exactly as read. They are neither lower-cased nor trimmed,
                  // unlike manual adds.
                  if ((lIsEmail) ? CommonFunc.ValidateEmail(lLine) : CommonFunc.ValidateDomain(lLine))
                    lList1.Items.Add(lLine);
                }
						  }
						}
					}

          _pnlImportPanel.Visible = false;
          _pnlListPanel.Visible = true;
				}
        catch (Exception lEx)
        {
          _lblImportError.Text = "<span style=\"color:Red\">"+TextResourceBase.GetText(LanguageID, TEXT_SECTION, (int)SenderFilter.T.IMP_ERROR, TEXT[(int)SenderFilter.T.IMP_ERROR]) + lEx.Message + "</span>";
        }
      }
    }

    private void btnImportCancel_Click(object sender, EventArgs e)
    {
      if (sender == _btnImportCancel)
      {
        _pnlImportPanel.Visible = false;
        _pnlListPanel.Visible = true;
      }
    }

    /// <summary>
    /// Splits on every character of the separator. With CRLF, "a\r\nb" gives "a", "", "b", and the
    /// empty middle piece is dropped by the caller's length check.
    /// </summary>
    private void ParseImportFile(ref string data, SEPARATOR_TYPE separatorType, out string[] lines, out string separator)
    {
      separator = "";
      switch (separatorType)
      {
        case SEPARATOR_TYPE.CRLF:
          separator = new string(new char[] { '\r', '\n'});
          break;
        case SEPARATOR_TYPE.SEMICOLON:
          separator = ";";
          break;
        case SEPARATOR_TYPE.COMMA:
          separator = ",";
          break;
			}

      // With no separator character, Split cuts on whitespace instead.
      lines = data.Split(separator.ToCharArray());
		}
    
    private void _chkLockDown_CheckedChanged(object sender, EventArgs e)
    {
      // Only runs while administration is allowed. Otherwise the controls stay disabled by
      // SetControlAdministrationStatus and are not re-enabled here.
      if (sender == _chkLockDown && AdministrationAllowed)
      {
        // In lock-down only allowed senders are accepted, so every blacklist control is disabled
        // while it is on.
        btnBeAdd.Enabled = 
        btnBdAdd.Enabled = 
        txtBdAdd.Enabled = 
        txtBeAdd.Enabled =
        Be.Enabled =
        Bd.Enabled = 
        btnBdRemove.Enabled = 
        btnBeRemove.Enabled =
        _btnExportBd.Enabled =
        _btnExportBe.Enabled =
        _btnImportBd.Enabled =
        _btnImportBe.Enabled = 
				!_chkLockDown.Checked;
			}
		}

    private void _dlgMsgBox_DialogClosed(object sender, PellaLor.Enterprise.Web.Controls.DialogResultEventArgs e)
    {
      ExImageButton lButton = null;

      if (sender == _dlgMsgBoxInvalidWhitelistEmailAdd)
      {
        lButton = btnWeAdd;
      }
      else if (sender ==_dlgMsgBoxInvalidWhitelistDomainAdd)
      {
        lButton = btnWdAdd;
      }
      else if (sender == _dlgMsgBoxInvalidBlacklistEmailAdd)
      {
        lButton = btnBeAdd;
      }
      else if (sender == _dlgMsgBoxInvalidBlacklistDomainAdd)
      {
        lButton = btnBdAdd;
      }

      // Only an "OK" result adds the value. It re-runs btn_Click with the add button that belongs
      // to the closing dialog.
      if (e.Results == "OK")
      {
        // The user approved the value, so add it.
        btn_Click(lButton, EventArgs.Empty);
      }
    }
    #endregion
  }
	#endregion
}
