/*
 * Shows a cached RSS news feed with a client-side category filter. Page load only sets a flag.
 * CreateChildControls registers the FilterLatestNews script, fills the localized texts and hides
 * the subscribe link. OnPreRender then calls BindData if the flag is set. BindData binds the news
 * items to the repeater, reveals the feed link and builds sidebar HTML with one link per distinct
 * category; each link calls the registered script to show or hide items by CSS class. Both
 * rendering steps are skipped for users without basic general access.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Rss;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Data;
using PellaLor.SMTP.Administration.Controls;
using PellaLor.SMTP.Resources.Text;

namespace PellaLor.SMTP.Administration
{
    public class LatestNews : SMTPBasePage, ISMTPTextSection
    {
        /// <summary>
        /// This is the section key for every text lookup on this page; the TextID constants below
        /// index into it.
        /// </summary>
        private const string TEXT_SECTION = "SMTPLatestNews";

        /// <summary>
        /// Each ID is the index of its English default in TEXT. A new text must be appended to TEXT
        /// and given the next ID.
        /// </summary>
        private const int TextIDPageTitle = 0;
        private const int TextIDPageDescription = 1;
        private const int TextIDRelease = 2;
        private const int TextIDBeta = 3;
        private const int TextIDDevelopment = 4;
        private const int TextIDToolbar = 5;
        private const int TextIDBugs = 6;
        private const int TextIDFilterNews = 7;
        private const int TextIDSubscribe = 8;
        private const int TextIDProductTitleNews = 9;
        private const int TextIDGeneral = 10;
        private static readonly Guid _pageGUID = new Guid("{7B1FC198-4B99-4b9b-8F99-0ADFF07477EE}");


        /// <summary>
        /// These are the fallback texts passed to TextResource.GetText, in TextID order.
        /// </summary>
        private static readonly string[] TEXT = new[]
                                                    {
                                                        "Latest news", 
                                                        "Provides up-to-date information about |SOLUTION NAME| through a RSS feed", 
                                                        "Release", 
                                                        "Beta", 
                                                        "Development",
                                                        "Toolbar",
                                                        "Bugs",
                                                        "Filter news:",
                                                        "Subscribe to this feed:",
                                                        "|SOLUTION NAME| News",
                                                        "General"
                                                    };


        protected ContentContainer SFContainer;
        protected Content MasterContent;
        
        protected ContentTitleControl _lblSectionTitle;
        protected LiteralControl _lblProductTitleNews;
        protected LiteralControl _lblSectionDescription;
        protected LiteralControl _lblRssLink;
        protected HtmlAnchor _lnkRssFeed;
        protected RepeaterLatestNews _rptLatestNews;

        protected Content _filterContent;
        protected LiteralControl _litDisplay;
        protected LiteralControl _showAll;
        protected LiteralControl _litFilterByCategory;
        protected LiteralControl _sortOptions;

        private bool _doDataBind;

        #region Protected Attributes

        // Centralized method to get text resources.
        private string GetText(int textID)
        {
            // The ID also indexes TEXT directly, so an ID outside 0..10 throws
            // IndexOutOfRangeException before any lookup happens.
            return TextResource.GetText(
                LanguageID,
                TEXT_SECTION,
                textID,
                TEXT[textID]);
        }

        private bool DoDataBind
        {
            get { return _doDataBind; }
            set { _doDataBind = value; }
        }

        protected override int HelpID
        {
            // not supported
            get { return 0; }
        }


        public override Guid PageGUID
        {
            get { return _pageGUID; }
        }

        /// <summary>
        /// Only this flag makes OnPreRender call BindData; without it the page renders without
        /// news.
        /// </summary>
        protected override void SFPage_Load(object sender, EventArgs e)
        {
            DoDataBind = true;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Uses the languageID argument instead of the page's LanguageID, so the title and
        /// description can be produced for any language.
        /// </summary>
        public override void GetPageInformation(
            int languageID,
            out string pageTitle,
            out string pageDescription)
        {
            pageTitle =
                TextResource.GetText(
                    languageID,
                    TEXT_SECTION,
                    TextIDPageTitle,
                    TEXT[TextIDPageTitle]);

            // The product name goes in as format argument 0, and arguments 1 and 2 supply line
            // breaks, for translations that use {0}, {1} or {2}.
            pageDescription = string.Format(
                TextResource.GetText(
                    languageID,
                    TEXT_SECTION,
                    TextIDPageDescription,
                    TEXT[TextIDPageDescription]),
                "PellaLor Mail Gateway",
                "<br/><br/>",
                "<br/>"
            );
        }

        /// <summary>
        /// Hands the base page the same TEXT array instance, not a copy.
        /// </summary>
        protected override void GetTextResources(
            out string textSection,
            out string[] textList)
        {
            textSection = TEXT_SECTION;
            textList = TEXT;
        }

        protected override PageAccessListEnum PageAccessList
        {
            get { return PageAccessListEnum.WebProtected; }
        }

        protected override void CreateChildControls()
        {
            // Without basic general access the method returns before base.CreateChildControls, so
            // no script, texts or visibility settings are applied. BindData repeats the same
            // check.
            if (!WebPermission.HasAccessCode(WebPermission.AccessCodeEnum.General_BasicGeneralAccess))
            {
                return;
            }
            base.CreateChildControls();                

            // Client filter: all selected_item marker images are hidden, then the one that also
            // carries typeID as a class is shown. 'All' shows every .rssitem element; any other
            // value hides them all and shows only those carrying that class.
            ASPNetHelper.RegisterClientScriptBlock(Page, 
                          "FilterLatestNews",
                          "<script type=\"text/javascript\">\n" +
                          "<!--\n" +
                          "function FilterLatestNews(typeID)"+
                          "{var all=jQuery('.rssitem');"+
                            "var allImages = jQuery('.selected_item');" +
                            "allImages.css('visibility','hidden');"+
                            "var image=jQuery('.selected_item.'+typeID);"+
                            "image.css('visibility','visible');"+
                            "if(typeID == 'All'){all.css('visibility','visible').css('display','block');}" +
                          "else{all.css('visibility','hidden').css('display','none');var obj=jQuery('.rssitem.'+typeID);obj.css('visibility','visible').css('display','block');}" +
                          "}\n" +
                          "// -->\n" +
                          "</script>");

            // display information
            _lblSectionTitle.Initialize(GetText(TextIDPageTitle), HelpID, LanguageID);
            // The same three format arguments as GetPageInformation are used. A translation that
            // refers to {3} or higher makes string.Format throw FormatException.
            _lblSectionDescription.Text =
                string.Format(
                    GetText(TextIDPageDescription),
                    "PellaLor Mail Gateway",
                    "<br/><br/>",
                    "<br/>");
            // The feed heading text gets the same product name and line-break arguments.
            _lblProductTitleNews.Text =
               string.Format(
                   GetText(TextIDProductTitleNews),
                   "PellaLor Mail Gateway",
                   "<br/><br/>",
                   "<br/>");

            _lblRssLink.Text = GetText(TextIDSubscribe);
            _litDisplay.Text = CommonPhrases.GetText(LanguageID,
                                                     CommonPhrases.TextID.Filter);

            _litFilterByCategory.Text = CommonPhrases.GetText(LanguageID,
                                                              CommonPhrases.TextID.ShowCategories);
            // The link starts hidden; BindData shows it only when cached news exists.
            _lblRssLink.Visible = false;
            _lnkRssFeed.Visible = false;
        }

        private void BindData()
        {
            if (!WebPermission.HasAccessCode(WebPermission.AccessCodeEnum.General_BasicGeneralAccess))
            {
                return;
            }
            // First holds the item list and Second holds the feed URL. A null result means there
            // is no news, and the filter panel is then hidden.
            IPair<IRssItemList, string> latestNews =
            CacheManager.GetLatestNews(true, LanguageID);

            if (latestNews != null)
            {
                // RSS link
                _lnkRssFeed.HRef = latestNews.Second;
                _lnkRssFeed.Visible = true;
                _lblRssLink.Visible = true;

                // get the whole list
                _rptLatestNews.DataSource = latestNews.First;
                _rptLatestNews.DataBind();
                // Collects distinct categories in order of first appearance; for example, Release,
                // Bugs, Release gives [Release, Bugs].
                List<string> categories = new List<string>();
                string category;
                foreach (IRssItem run in latestNews.First)
                {
                    
                    // Checks whether the category is already in the list.
                    category = run.Category;
                    if (!categories.Contains(category))
                    {
                        categories.Add(category);
                    }
                }
            // Renders the filter tool
            if (categories.Count > 0)
            {
                // Every filter link points at the current page plus "#", so clicking stays on the
                // page while the onclick handler runs the filter.
                string uri = HttpUtility.HtmlAttributeEncode(Request.Url.ToString());
                // The "All" marker image has no hidden style, so "All" appears selected when the
                // page first renders.
                _showAll.Text  = "<div class=\"__feedview__sidebaritem\"><img src=\"Images/planet_16x16.png\" class=\"selected_item All\" /><a href=\"" + uri + "#\" onclick=\"FilterLatestNews('All')\"/>&nbsp;&nbsp;" +
                                    CommonPhrases.GetText(LanguageID,
                                     CommonPhrases.TextID.All) + "</a></div>";
                _sortOptions.Text = "<div class=\"__feedview__sidebaritem\">";
                foreach (string cat in categories)
                {
                    // Each category is encoded three ways. As a class name it is
                    // attribute-encoded. As the onclick argument it is JavaScript-escaped first
                    // and then attribute-encoded, because the HTML parser decodes the attribute
                    // before the script sees it. As visible text it is HTML-encoded.
                    string catAttribute = HttpUtility.HtmlAttributeEncode(cat);
                    string catScript = HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(cat));
                    string catText = HttpUtility.HtmlEncode(cat);
                    // Each category's marker image starts hidden, and the script reveals it when
                    // that category is chosen.
                    _sortOptions.Text += "<img src=\"Images/planet_16x16.png\" class=\"selected_item " + catAttribute + "\" style=\"visibility:hidden\"/><a href=\"" + uri + "#\" onclick=\"FilterLatestNews('" + catScript + "')\"/>&nbsp;&nbsp;" + catText + "</a><br/>";
                }

                _sortOptions.Text += "</div>";
                _filterContent.Visible = true;
            }
            }
            else
            {
                // Without news the whole filter panel is hidden.
                _filterContent.Visible = false;
            }
        }

        /// <summary>
        /// Data binding runs after base pre-render, and only on requests where Load set DoDataBind.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (DoDataBind)
            {
                // Binding here means it happens after postback event handling in the page
                // lifecycle.
                BindData();
            }
        }

        #endregion



    }
}
