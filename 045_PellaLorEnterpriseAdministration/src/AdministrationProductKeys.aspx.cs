/*
 * Builds the product key administration page. It gathers the product keys of every cached license
 * record into one sorted grid and shows, per product, how many mailbox licenses were bought, how
 * many mailboxes are enabled and the difference. The button and dialog handlers only clear caches,
 * open dialogs and set DoDataBind. The binding itself happens once in OnPreRender, which runs
 * after Load and the postback event handlers, so BindData sees every change a handler made. A
 * first request whose EMC query value matches the extend-mailbox-count constant opens the extend
 * dialog at once for the first license key type that qualifies for an upgrade.
 */
using System;
using System.Collections.Generic;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web;
using PellaLor.Common;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Resources;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Administration;
using PellaLor.Common.Web.Controls.Administration.Client;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Common.License;
using PellaLor.Enterprise.Administration.Pages.Administration.ProductKeys;
using PellaLor.Enterprise;
using PellaLor.Enterprise.Administration;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Administration.Controls.Data;
using PellaLor.Enterprise.Administration.Controls.HttpModule;
using PellaLor.Enterprise.Administration.Controls.ModalDialog;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Resources.Text;
using PellaLor.Enterprise.UserDirectory;
using Content = PellaLor.Common.Web.Controls.Content;

namespace PellaLor.Enterprise.Administration
{
  /// <summary>
  /// Page that lists all product keys and compares purchased mailbox licenses with enabled
  /// mailboxes, separately for PellaLor and VIRUSfighter.
  /// </summary>
  public class AdministrationProductKeys : EnterpriseBasePage
  {
    private static readonly Guid _pageGUID = new Guid("{27F4FDE2-B82C-412c-A3BF-3658A424CA28}");

    /// <summary>
    /// Set on the first request and by handlers that change license data. As a plain field it
    /// starts false on every request, so a postback with no such handler skips BindData.
    /// </summary>
    private bool _doDataBind;

    private bool DoDataBind
    {
      get { return _doDataBind; }
      set { _doDataBind = value; }
    }

    /// <summary>
    /// Zero is passed to the title control as its help value in SFPage_Load.
    /// </summary>
    protected override int HelpID
    {
      get { return 0; }
    }

    public override Guid PageGUID
    {
      get { return _pageGUID; }
    }

    /// <summary>
    /// Both strings are looked up for the languageID argument, not for the page's own LanguageID.
    /// </summary>
    public override void GetPageInformation(int languageID, out string pageTitle, out string pageDescription)
    {
      pageTitle = LicenseTextResources.GetText(languageID, LicenseTextResources.TextID.PageTitle);
      pageDescription = LicenseTextResources.GetText(languageID, LicenseTextResources.TextID.PageDescription);
    }

    protected override PageAccessListEnum PageAccessList
    {
      get { return PageAccessListEnum.Administration; }
    }

#region declarations
    protected ContentContainer SFContainer;
    protected Content MasterContent;

    protected ContentTitleControl _ctrlContentTitle;
    protected DataGridProductKeys _dgProductKeys;
    protected Label _lblStatusDescription;
    protected LiteralControl _imgFlagGreen;
    protected LiteralControl _lblStatusKeyInUse;
    protected LiteralControl _imgFlagYellow;
    protected LiteralControl _lblStatusKeyReserved;
    protected LiteralControl _imgFlagRed;
    protected LiteralControl _lblStatusKeyExpired;
    protected ExImageButton _btnAddProductKey;

    protected ModalDialogAddProductKey _dlgAddProductKey;
    protected ModalDialogExtendMailboxCount _dlgExtendMailboxCount;
    protected Label _plcPellaLorMailboxInfo;
    protected Label _plcMailboxInfoSeparator;
    protected Label _plcVIRUSfighterMailboxInfo;
    protected ExImageButton _btnUpdate;
    protected LiteralControl _lblBuyProductKey;
    protected LiteralControl _lblBuyProductKeyDescription;
#endregion

    /// <summary>
    /// Runs on every request. The title control is initialized each time, while the button
    /// captions, the EMC check and the first bind happen only on the initial, non-postback request.
    /// </summary>
    protected override void SFPage_Load(object sender, EventArgs e)
    {
      _ctrlContentTitle.Initialize(LicenseTextResources.GetText(LanguageID, LicenseTextResources.TextID.WorkspacePageTitle)
                                         , HelpID
                                         , LanguageID);

      if(!Page.IsPostBack)
      {
        _btnAddProductKey.Text = LicenseTextResources.GetText(LanguageID, LicenseTextResources.TextID.ButtonAddProductKey);
        _btnUpdate.Text = CommonPhrases.GetText(LanguageID, CommonPhrases.PhraseID.Update);
        // Compared with the constant from EnterpriseExtendMailboxCountUrlRewriter; any other or
        // missing value leaves the extend dialog hidden.
        if(Page.Request.QueryString["EMC"] == EnterpriseExtendMailboxCountUrlRewriter.EXTEND_MAILBOX_COUNT_QUERYSTRING_PARAMETER_VALUE)
        {
          EnterpriseLicenseHelper licenseHelper = EnterpriseTypeProvider.CreateObject(EnterpriseTypeProvider.ClassID.LICENSEHELPER) as EnterpriseLicenseHelper;
          // TRIAL serves as the "nothing found" marker: if no key type qualifies it stays TRIAL
          // and the dialog is not shown.
          LicenseKeyTypeEnum defaultLicenseKeyType = LicenseKeyTypeEnum.TRIAL;
          LicenseDataList licenseDataList = EnterpriseCacheManager.GetLicenseData(true);
          Guid installationID = Guid.Empty;
          // Key types are tried in the order GetLicenseKeyTypes returns them, and the first one
          // for which IsCandidateForMailboxCountUpgrade returns true wins. The out values are not
          // used here.
          foreach(LicenseKeyTypeEnum licenseKeyType in licenseHelper.GetLicenseKeyTypes())
          {
            uint validNumberOfSPAMMailboxLicenses;
            uint unlimitedNoOfMailboxes;
            uint validNumberOfVIRUSMailboxLicenses;
            uint packageMailboxLicenses;

            // Passes Guid.Empty as the installation ID and 1 as the count argument.
            if(licenseDataList.IsCandidateForMailboxCountUpgrade(
              licenseKeyType,
              installationID,
              1,
              out packageMailboxLicenses,
              out unlimitedNoOfMailboxes,
              out validNumberOfSPAMMailboxLicenses,
              out validNumberOfVIRUSMailboxLicenses)
              && defaultLicenseKeyType == LicenseKeyTypeEnum.TRIAL)
            {
              defaultLicenseKeyType = licenseKeyType;
              break;
            }
          }

          if(defaultLicenseKeyType != LicenseKeyTypeEnum.TRIAL)
          {
            _dlgExtendMailboxCount.LanguageID = LanguageID;
            _dlgExtendMailboxCount.LicenseKeyType = defaultLicenseKeyType;
            _dlgExtendMailboxCount.ShowLicenseKeyTypeSelection = true;
            _dlgExtendMailboxCount.MinimumNumberOfLicensesRequired = 1;
            // The chained assignment sets InitializeDialog to true and then Visible to the same
            // value, so the dialog is both shown and initialized.
            _dlgExtendMailboxCount.Visible = _dlgExtendMailboxCount.InitializeDialog = true;
          }
        }

        DoDataBind = true;
      }
    }

    

    /// <summary>
    /// Handlers are wired on every request, before base.OnInit, so that postback events from the
    /// buttons and both dialogs reach this page.
    /// </summary>
    protected override void OnInit(EventArgs e)
    {
      _btnAddProductKey.Click += new EventHandler(_btnAddProductKey_Click);
      _dlgAddProductKey.OnModalDialogClose += new ModalDialogResultEventHandler(_dlgAddProductKey_OnModalDialogClose);

      _dlgExtendMailboxCount.OnModalDialogClose += new ModalDialogResultEventHandler(_dlgExtendMailboxCount_OnModalDialogClose);
      _btnUpdate.Click += new EventHandler(_btnUpdate_Click);

      base.OnInit(e);
    }

    /// <summary>
    /// Forces a login with an empty GUID, then drops the cached installation details, license data
    /// and user list, so BindData in OnPreRender does not reuse the cleared entries.
    /// </summary>
    void _btnUpdate_Click(object sender, EventArgs e)
    {
      ((IEnterpriseAdminInteraction)ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current).ForceLogin(Guid.Empty);
      EnterpriseCacheManager.ClearInstallationDetails();
      EnterpriseCacheManager.ClearLicenseData();
      EnterpriseCacheManager.ClearUserList();
      DoDataBind = true; 
    }

    /// <summary>
    /// Localized labels, purchase links and flag images are assigned on every request, postback or
    /// not.
    /// </summary>
    protected override void CreateChildControls()
    {
      _lblStatusDescription.Text = LicenseTextResources.GetText(LanguageID, LicenseTextResources.TextID.StatusDescription);
      _lblStatusKeyInUse.Text = LicenseTextResources.GetText(LanguageID, LicenseTextResources.TextID.StatusKeyInUse);
      _lblStatusKeyReserved.Text = LicenseTextResources.GetText(LanguageID, LicenseTextResources.TextID.StatusKeyReserved);
      _lblStatusKeyExpired.Text = LicenseTextResources.GetText(LanguageID, LicenseTextResources.TextID.StatusKeyExpired);

      _lblBuyProductKey.Text = LicenseTextResources.GetText(LanguageID, LicenseTextResources.TextID.BuyProductKey);
      // The description text gets six values as three anchor pairs. {0}/{1} wrap the BUYNOW link,
      // {2}/{3} wrap the BUYNOW link built with VFEXSRV, and {4}/{5} wrap the contact-sales help
      // page. The first two links open in a window named _new.
      _lblBuyProductKeyDescription.Text = string.Format(LicenseTextResources.GetText(LanguageID, LicenseTextResources.TextID.BuyProductKeyDescription)
        , "<a href=\"" + GotoPageManager.GetUrl("BUYNOW", LanguageID) + "\" target=\"_new\">"
        , "</a>"
        , "<a href=\"" + GotoPageManager.GetUrl("BUYNOW", LanguageID, "VFEXSRV") + "\" target=\"_new\">"
        , "</a>"
        , "<a href=\"HelpSupport.aspx?contactsales=1\">"
        , "</a>"
        );

      _imgFlagGreen.Text = "<img src=\"" + ASPNetHelper.GetSolutionWebImage("flag_green.png") + "\" border=\"0\" align=\"absbottom\"/>";
      _imgFlagYellow.Text = "<img src=\"" + ASPNetHelper.GetSolutionWebImage("flag_yellow.png") + "\" border=\"0\" align=\"absbottom\"/>";
      _imgFlagRed.Text = "<img src=\"" + ASPNetHelper.GetSolutionWebImage("flag_red.png") + "\" border=\"0\" align=\"absbottom\"/>";
      
      base.CreateChildControls();
    }

    /// <summary>
    /// A REFRESH result clears the license and installation caches and rebinds. A result starting
    /// with EXTENDMAILBOXCOUNT opens the extend dialog for the key type number appended to it. A
    /// null or empty result does nothing.
    /// </summary>
    private void _dlgAddProductKey_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
    {
      if(!ReferenceEquals(e, null) && !string.IsNullOrEmpty(e.Result))
      {
        if(e.Result == "REFRESH")
        {
          EnterpriseCacheManager.ClearInstallationDetails();
          EnterpriseCacheManager.ClearLicenseData();
          DoDataBind = true;
        }
        else if(e.Result.StartsWith("EXTENDMAILBOXCOUNT"))
        {
          _dlgExtendMailboxCount.LanguageID = LanguageID;
          // For example, EXTENDMAILBOXCOUNT3 leaves the suffix "3", which Convert.ToByte turns
          // into 3 and the cast maps to the enum member with that value. A non-numeric or empty
          // suffix makes Convert.ToByte throw a FormatException.
          _dlgExtendMailboxCount.LicenseKeyType = (LicenseKeyTypeEnum)Convert.ToByte(e.Result.Substring("EXTENDMAILBOXCOUNT".Length));
          // Unlike the EMC path in SFPage_Load, the key type is fixed here so it cannot be
          // changed, and at least two licenses are required.
          _dlgExtendMailboxCount.ShowLicenseKeyTypeSelection = false;
          _dlgExtendMailboxCount.MinimumNumberOfLicensesRequired = 2;
          _dlgExtendMailboxCount.Visible = _dlgExtendMailboxCount.InitializeDialog = true;
        } 
      }
    }

    /// <summary>
    /// Only REFRESH is acted on. It clears the same two caches as the add dialog does, but not the
    /// user list.
    /// </summary>
    private void _dlgExtendMailboxCount_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
    {
      if(!ReferenceEquals(e, null) && !string.IsNullOrEmpty(e.Result))
      {
        if(e.Result == "REFRESH")
        {
          EnterpriseCacheManager.ClearInstallationDetails();
          EnterpriseCacheManager.ClearLicenseData();
          DoDataBind = true;
        }
      }
    }

    private void _btnAddProductKey_Click(object sender, EventArgs e)
    {
      ExImageButton btn = sender as ExImageButton;

      // Clicks whose sender is not this page's add button are ignored.
      if(!ReferenceEquals(btn, _btnAddProductKey))
        return;

      _dlgAddProductKey.LanguageID = LanguageID;
      _dlgAddProductKey.Visible = _dlgAddProductKey.InitializeDialog = true;
    }

    /// <summary>
    /// Without administration rights the page still renders, but the add dialog cannot be opened.
    /// </summary>
    protected override void SetPageAdministrationState(bool adminAllowed)
    {
      base.SetPageAdministrationState(adminAllowed);

      _btnAddProductKey.Enabled = adminAllowed;
    }

    /// <summary>
    /// Collects the keys from every cached license record, sorts them and binds the grid. It then
    /// counts licenses and enabled mailboxes per product and renders one summary block for
    /// PellaLor, plus a second block only when a VIRUSfighter version is present.
    /// </summary>
    private void BindData()
    {
      List<LicenseData.ProductKeyData> allProductKeys = new List<LicenseData.ProductKeyData>();
      foreach(LicenseData licData in EnterpriseCacheManager.GetLicenseData(true))
      {
        allProductKeys.AddRange(licData.ProductKeys);
      }
      
      // The comparison first separates reserved keys from expired ones, then puts in-use keys
      // ahead of others, then orders by key type value and, within one type, by ascending ValidTo.
      // For example, two in-use keys of the same type come out with the earlier ValidTo first.
      allProductKeys.Sort(
        new Comparison<LicenseData.ProductKeyData>
        (
          delegate(LicenseData.ProductKeyData p1, LicenseData.ProductKeyData p2)
          {
            // 1) Expired at the end
            if(p1.IsReserved && p2.IsExpired)
              return -1;

            if(p1.IsExpired && p2.IsReserved)
              return 1;

            // 2) Active on top
            if(p1.InUse && !p2.InUse)
              return -1;

            if(!p1.InUse && p2.InUse)
              return 1;

            // 3) Sorted by license type
            if(p1.KeyType == p2.KeyType)
              return p1.ValidTo.CompareTo(p2.ValidTo);

            if(p1.KeyType.Value >= p2.KeyType.Value)
              return 1;

            return -1;
          }
          )
        );

      _dgProductKeys.DataSource = allProductKeys;
      _dgProductKeys.DataBind();

      InstallationDetails installDetails = EnterpriseCacheManager.GetInstallationDetails(true);
      // A null or empty VIRUSfighter version hides that product's summary block and its separator.
      bool includeVIRUSfighter = !string.IsNullOrEmpty(installDetails.VIRUSfighterVersion);
      EnterpriseLicenseHelper licenseHelper = EnterpriseTypeProvider.CreateObject(EnterpriseTypeProvider.ClassID.LICENSEHELPER) as EnterpriseLicenseHelper;

      // Index 0 holds the PellaLor mailbox license count, index 1 the VIRUSfighter count.
      long[] mailboxLicenseCounts;
      licenseHelper.GetProductMailboxCount(allProductKeys, out mailboxLicenseCounts);
      long numberOfMailboxLicenses = mailboxLicenseCounts[0];
      long numberOfMailboxLicensesVIRUSfighter = mailboxLicenseCounts[1];

      long numberOfEnabledMailboxes = 0;
      long numberOfEnabledMailboxesVIRUSfighter = 0;

      // Each user is tested against both state flags independently, so a user enabled for both
      // products counts once in each total.
      foreach(IEnterpriseUser user in EnterpriseCacheManager.GetUserList(true))
      {        
        UserStateEnum state = user.UserState;

        if((state & UserStateEnum.Enabled) == UserStateEnum.Enabled)
        {
          numberOfEnabledMailboxes++;
        }

        if((state & UserStateEnum.EnabledForVIRUSfighter) == UserStateEnum.EnabledForVIRUSfighter)
        {
          numberOfEnabledMailboxesVIRUSfighter++;
        }
      }

      // Available space is purchased licenses minus enabled mailboxes; for example, 50 licenses
      // and 53 enabled mailboxes give -3.
      long numberOfLicences = numberOfMailboxLicenses - numberOfEnabledMailboxes;
      long numberOfLicencesVIRUSfighter = numberOfMailboxLicensesVIRUSfighter - numberOfEnabledMailboxesVIRUSfighter;

      // Negative space is shown red, exactly zero black and positive blue, so the -3 above appears
      // in red.
      string licenseColor = numberOfLicences < 0 ? "red" : numberOfLicences == 0 ? "black" : "blue";

      // This is a two-stage template. The first string.Format fills {0}-{4} with the three row
      // labels, the icon file name and the product title. The doubled braces {{0}}-{{2}} survive
      // that call as {0}-{2} for the second Format, which inserts the numbers.
      string infoRowHtml = "<td><table cellpadding=\"0\" cellspacing=\"2\" style=\"border-width:0px;\"><tr><td colspan=\"2\" style=\"white-space:nowrap;\"><img src=\"img/{3}\" style=\"border-width:0px;\"/>&nbsp;&nbsp;<b>{4}</b></td></tr><tr><td style=\"white-space:nowrap;\">{0}:</td><td align=\"right\" style=\"white-space:nowrap;\"><b>&nbsp;{{0}}</b></td></tr><tr><td style=\"white-space:nowrap;\">{1}:</td><td align=\"right\" style=\"white-space:nowrap;\"><b>&nbsp;{{1}}</b></td></tr><tr><td colspan=\"2\" style=\"white-space:nowrap;\"><hr width=\"100%\" noshade size=\"1\"></td></tr><tr><td style=\"white-space:nowrap;\">{2}:</td><td align=\"right\" style=\"white-space:nowrap;\"><b>&nbsp;{{2}}</b></td></tr></table></td>";

      string mailboxInfoFormat = string.Format(
        infoRowHtml
        , LicenseTextResources.GetText(LanguageID, LicenseTextResources.TextID.MailboxInformationLicensesUsed)
        , LicenseTextResources.GetText(LanguageID, LicenseTextResources.TextID.MailboxInformationLicensesPurchased)
        , LicenseTextResources.GetText(LanguageID, LicenseTextResources.TextID.MailboxInformationSpaceAvailable)
        , "pellalorIcon.gif"
        , LicenseTextResources.GetText(LanguageID, LicenseTextResources.TextID.MailboxInformationPellaLor)
        );

      // The second Format puts the license count, the enabled mailbox count and the coloured
      // difference into the three number cells, in that order.
      _plcPellaLorMailboxInfo.Text = string.Format(mailboxInfoFormat,
        numberOfMailboxLicenses,
        numberOfEnabledMailboxes,
        "<font color=\"" + licenseColor + "\">" + numberOfLicences + "</font>");

      if(includeVIRUSfighter)
      {
        _plcMailboxInfoSeparator.Visible = true;
        _plcVIRUSfighterMailboxInfo.Visible = true;

        // The separator cell holds only a 100-pixel spacer image between the two summary blocks.
        _plcMailboxInfoSeparator.Text = "<td><img src=\"/img/tdot.gif\" style=\"width:100px;border-width:0px;\"/></td>";
        licenseColor = numberOfLicencesVIRUSfighter < 0 ? "red" : numberOfLicencesVIRUSfighter == 0 ? "black" : "blue";
        string virusMailboxInfoFormat = string.Format(
          infoRowHtml
          , LicenseTextResources.GetText(LanguageID, LicenseTextResources.TextID.MailboxInformationLicensesUsed)
          , LicenseTextResources.GetText(LanguageID, LicenseTextResources.TextID.MailboxInformationLicensesPurchased)
          , LicenseTextResources.GetText(LanguageID, LicenseTextResources.TextID.MailboxInformationSpaceAvailable)
          , "virusfighterIcon.gif"
          , LicenseTextResources.GetText(LanguageID, LicenseTextResources.TextID.MailboxInformationVirusFighter)
          );

        _plcVIRUSfighterMailboxInfo.Text = string.Format(
          virusMailboxInfoFormat,
          numberOfMailboxLicensesVIRUSfighter,
          numberOfEnabledMailboxesVIRUSfighter,
          "<font color=\"" + licenseColor + "\">" + numberOfLicencesVIRUSfighter + "</font>");
      }
      else
      {
        // Hidden so that only the PellaLor block is rendered.
        _plcMailboxInfoSeparator.Visible = false;
        _plcVIRUSfighterMailboxInfo.Visible = false;
      }
    }

    /// <summary>
    /// Binding after base.OnPreRender and after all event handlers means the grid and summaries
    /// reflect any cache clears made during this request.
    /// </summary>
    protected override void OnPreRender(EventArgs e)
    {
      base.OnPreRender(e);

      if(DoDataBind)
        BindData(); 
    }
  }
}
