/*
 * Renders a page title row from a table template with two placeholders. When the page implements
 * IGuideProvider, it also collects guide menu lines, each a link to one guide.
 * CreateChildControls, run from OnInit, creates the literal with the template and builds the guide
 * lines. Initialize, called later, stores the title, help id and language and fills the template's
 * placeholders.
 */
namespace PellaLor.Enterprise.Administration.Controls {
  using System;
  using System.Collections.Generic;
  using System.Text;
  using System.Web.UI;
  using System.Web.UI.WebControls;
  using PellaLor.Common.Net.Http;
  using PellaLor.Common.Resources.Text;
  using PellaLor.Common.Web.Controls;

  public sealed class ContentTitleControl
    : Control {

    private const string DEFAULT_TARGET = "_sfhelp";

    private const string GUIDE_IDENTIFIER = "guideguid";

    private const string LINK = "<a href=\"{0}\" class=\"GuideMenuLink\">{1}</a>";

    private const string GUIDE_STARTS_ON_DIFF_PAGE = " (Starts on another page)";

    private const int ADDITIONAL_HELP_MENU_LINES = 5;

    private const bool SHOW_HELP = false;

    #region Private fields

    private bool _showGuideMenu;

    private Literal _litGuideMenu;

    private List<string> _helpLines;

    /// <summary>
    /// Stays int.MinValue until Initialize sets a help id.
    /// </summary>
    private int _helpID = int.MinValue;

    /// <summary>
    /// Used until LanguageID or Initialize sets another value.
    /// </summary>
    private int _languageID = 2057;

    #endregion

    #region Constructors

    public ContentTitleControl() { }

    #endregion

    #region Properties

    public string Title {
      get {
        string title = ViewState["Title"] as string;
        if (title == null) {
          return string.Empty;
        }
        return title;
      }
      set {
        ViewState["Title"] = value;
      }
    }

    public int HelpID {
      get {
        return this._helpID;
      }
    }

    public int LanguageID {
      set {
        this._languageID = value;
      }
    }

    public string Target {
      get {
        return DEFAULT_TARGET;
      }
    }

    public string HelpUrl {
      get {
        return string.Empty;
      }
    }

    #endregion

    #region Methods

    public void Initialize(string title, int helpID, int languageID) {
      this.Initialize(title, helpID, languageID, false);
    }

    public void Initialize(string title, int helpID, int languageID, bool enableViewState) {

      // The three-argument overload passes false, so the Title held in view state is not kept
      // across postbacks unless Initialize runs again.
      this.EnableViewState = enableViewState;
      this.Title = title;
      this._helpID = helpID;
      this._languageID = languageID;
      // Makes sure the literal exists, because its template text is formatted below.
      this.EnsureChildControls();
      string helpUrl = this.HelpUrl;
      string helpMenuScriptElement = "<div onmouseover=\"sfCJSUiGuide.ShowGuideMenu();\" class=\"GuideMenu\">[ Help ]</div><div class=\"GuideMenuExpanded\" onmouseout=\"sfCJSUiGuide.HideGuideMenu();\" onmouseover=\"sfCJSUiGuide.ShowGuideMenu();\">{0}</div>";
      StringBuilder helpMenu = new StringBuilder(512);
      if (helpUrl.Length > 0) {
        if (this._helpLines == null) {
          this._helpLines = new List<string>(2);
        }
        this._helpLines.Add("<hr class=\"GuideMenuHr\"/>");
        this._helpLines.Add("<a href=\"" + helpUrl + "\" target=\"" + this.Target + "\" class=\"GuideMenuLink\">" + CommonPhrases.GetText(this._languageID, (int)CommonPhrase.MoreInformation) + "</a>");
      }
      helpMenuScriptElement = string.Empty;
      // Fills {0} of the template with the title and {1} with the second argument.
      this._litGuideMenu.Text = string.Format(this._litGuideMenu.Text, this.Title, helpMenuScriptElement);
    }

    protected override void OnInit(EventArgs e) {
      base.OnInit(e);
      this.EnsureChildControls();
    }

    protected override void CreateChildControls() {

      base.CreateChildControls();
      this._litGuideMenu = new Literal();

      this._litGuideMenu.Text = @"<table cellspacing=""0"" cellpadding=""0"" style=""border-style:none;width:100%;""><tr><td class=""WorkSpaceHeaderTxt"">{0}</td><td style=""width:300px;"">{1}</td></tr></table>";

      // Guide lines are built only for pages that implement IGuideProvider.
      if (this.Page is IGuideProvider) {

        string url = this.Page.Request.Url.GetLeftPart(UriPartial.Path).Substring(0, this.Page.Request.Url.GetLeftPart(UriPartial.Path).LastIndexOf("/", StringComparison.InvariantCulture));

        IGuideProvider guideProvider = this.Page as IGuideProvider;

        int guideLength = guideProvider.GuideList.Length;

        if (guideLength > 0) {

          QueryString u;

          QueryString zero = new QueryString(this.Page);

          zero.RemoveParameter(GUIDE_IDENTIFIER);

          // The capacity leaves room beyond the guides for the header, the rule and later help
          // lines.
          this._helpLines = new List<string>(guideLength + ADDITIONAL_HELP_MENU_LINES);

          // The header reads Guides for any count other than one.
          if (guideLength != 1) {
            this._helpLines.Add("Guides");
          } else {
            this._helpLines.Add("Guide");
          }

          this._helpLines.Add("<hr class=\"GuideMenuHr\"/>");

          for (int i = 0; i != guideLength; i++) {
            var guideEntry = guideProvider.GuideList[i];
            u = zero;
            // A guide with an empty Third links to url followed by the current page's query, with
            // guideguid removed and then set to the guide's First value.
            if (string.IsNullOrEmpty(guideEntry.Third)) {
              u.SetParameter(GUIDE_IDENTIFIER, guideEntry.First.ToString());
              this._helpLines.Add(string.Format(LINK, url + u.All, guideEntry.Second));
            } else {
              this._helpLines.Add(string.Format(LINK, string.Format("{0}/{1}?{2}={3}", url, guideEntry.Third, GUIDE_IDENTIFIER, guideEntry.First.ToString()), guideEntry.Second + GUIDE_STARTS_ON_DIFF_PAGE));
            }
          }
        }
      }
      this.Controls.Add(this._litGuideMenu);
    }
    #endregion

  }

}
