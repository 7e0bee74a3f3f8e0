/*
 * Serves two web methods to the admin client. "menu" returns the navigation menu as JSON, filtered
 * by the caller's security type and translated into their language, and "changelanguage" switches
 * the session language. The menu is read from MenuDefinition.xml on disk. Built lists are cached
 * per language and security type in an instance dictionary guarded by a reader-writer lock.
 * GetMenuHtml renders the same XML as server-side HTML. Unlike the JSON path, it keeps every
 * entry, hides entries by CSS class, and does not use the cache. Menu texts come from a static
 * text section set by the constructor.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Globalization;
using System.IO;
using System.Web;
using PellaLor.Common;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Common.Web.WebMethods;
using PellaLor.Common.Policy;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.Policy.Filter;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Threading;
using PellaLor.Common.Web.Resources;
using PellaLor.Enterprise.Administration.WebMethods.Menu.JSON;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Administration.Resources.Text;
#pragma warning disable 1591
namespace PellaLor.Enterprise.Administration.WebMethods.Menu
{
    public abstract class EnterpriseMenuWebMethodHandler : EnterpriseWebMethodRequestHandler
    {

        /// <summary>
        /// Handed out as secondsInCache by GetBrowserCacheValues for every request of this handler.
        /// </summary>
        private const Int32 DEFAULT_CACHE_EXPIRATION_SECONDS = Int32.MinValue;

        /// <summary>
        /// Guards _menuCache: readers look up entries concurrently, and only replacement takes the
        /// writer lock.
        /// </summary>
        private readonly IReaderWriterLock SyncObject = new SpinReaderWriterLock();
        /// <summary>
        /// Keyed by "languageID_securityType", so each language and security-type pair has its own
        /// filtered menu list.
        /// </summary>
        private readonly Dictionary<String, List<MenuData>> _menuCache = new Dictionary<String, List<MenuData>>();
        /// <summary>
        /// Static, so all instances share it, and each construction overwrites it for every
        /// handler, including GetMenuHtml, which is static.
        /// </summary>
        private static IMenuDefinitionTextSection _textSection;
        /// <summary>
        /// Numbered from 1 and written as data-type on the user dropdown entries in GetMenuHtml.
        /// </summary>
        private enum MenuUserEntryConstantsEnum { MyAccount = 1, MyPolicy, LogOut }
        private const String METHOD_MENU = "menu";
        private const String METHOD_CHANGE_LANGUAGE = "changelanguage";

        /// <summary>
        /// Serves the cached list or builds and caches a new one, then writes it as JSON. For
        /// example, LanguageID 2057 and security type 4 give the key "2057_4". The build runs
        /// outside any lock, so two requests that miss at the same time may both build, and the
        /// later write wins.
        /// </summary>
        private HttpErrorCodeEnum BuildMenu(EnterpriseWebMethodContext handlerContext)
        {
            List<MenuData> menu = null;

            String cacheKey = String.Concat(handlerContext.LanguageID.ToString(CultureInfo.InvariantCulture), "_", ((Int32)handlerContext.UserSecurityType).ToString(CultureInfo.InvariantCulture));
            using (new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Reader))
            {
                // A miss leaves menu null, which sends control into the rebuild below.
                if (!_menuCache.TryGetValue(cacheKey, out menu))
                {
                    menu = null;
                }

            }
            if (menu == null)
            {
                // Reads and parses the XML file from disk on every cache miss.
                menu = this.BuildMenu(LoadMenu(handlerContext.Context), handlerContext.LanguageID, (Int32)handlerContext.UserSecurityType);
                using (ReaderWriterLockManager lockManager = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.Writer))
                {
                    // Removing first lets the Add succeed even if another thread stored the same
                    // key between releasing the reader lock and taking the writer lock.
                    _menuCache.Remove(cacheKey);
                    _menuCache.Add(cacheKey, menu);
                }
            }

            // HasAccount is false only for the solution administrator GUID.
            return JSONHelper.OutputJSON(handlerContext, new MenuResponseData(menu, handlerContext.LanguageID, handlerContext.UniqueUserID != EnterpriseSecurityManager.SOLUTION_ADMINISTRATOR_GUID));
        }

        /// <summary>
        /// Keeps a section or sub-entry only if its AccessList contains every bit of
        /// userSecurityType. A section is kept even when none of its sub-entries pass. A missing
        /// required child node makes SelectSingleNode return null and the InnerText access throw,
        /// and non-numeric text makes Convert.ToInt32 throw FormatException.
        /// </summary>
        private List<MenuData> BuildMenu(XmlDocument doc, Int32 languageID, Int32 userSecurityType)
        {
            List<MenuData> mainMenuEntries = new List<MenuData>();

            foreach (XmlNode menu in doc.SelectNodes("/MenuDefinition/Menu"))
            {
                Int32 accessListInt = Convert.ToInt32(menu.SelectSingleNode("AccessList").InnerText);

                // Example: AccessList 5 (binary 101) with security type 4 gives 5 & 4 = 4, so the
                // entry is kept. With type 2 it gives 0, so the entry is dropped. A security type
                // of 0 would pass every entry.
                if ((accessListInt & userSecurityType) == userSecurityType)
                {
                    String sectionName = menu.SelectSingleNode("SectionName").InnerText;
                    String title = _textSection.GetText(languageID, Convert.ToInt32(menu.SelectSingleNode("TextID").InnerText));
                    XmlNode iconNode = menu.SelectSingleNode("IconClass");
                    // IconClass is optional, and its absence becomes a null iconClass in the JSON.
                    String iconClass = (iconNode != null) ? iconNode.InnerText : null;
                    MenuData mainMenu = new MenuData(sectionName, title, iconClass);
                    foreach (XmlNode submenu in menu.SelectNodes("SubMenu"))
                    {
                        accessListInt = Convert.ToInt32(submenu.SelectSingleNode("AccessList").InnerText);
                        if ((accessListInt & userSecurityType) == userSecurityType)
                        {
                            String pageName = submenu.SelectSingleNode("PageName").InnerText;
                            title = _textSection.GetText(languageID, Convert.ToInt32(submenu.SelectSingleNode("TextID").InnerText));
                            String url = submenu.SelectSingleNode("Url").InnerText;

                            SubMenuData subMenu = new SubMenuData(pageName, title, url);
                            mainMenu.SubMenues.Add(subMenu);
                        }
                    }

                    mainMenuEntries.Add(mainMenu);
                }
            }
            return mainMenuEntries;
        }

        /// <summary>
        /// Opens the file read-only under the mapped WebResourcesPath. FileMode.Open throws if the
        /// file is absent. Setting XmlResolver to null stops the parser from fetching external DTDs
        /// or entities while loading.
        /// </summary>
        private static XmlDocument LoadMenu(HttpContext context)
        {
            String webPath = context.Server.MapPath(Configuration.WebResourcesPath);

            using (FileStream fs = new FileStream(Path.Combine(webPath, "menu\\MenuDefinition.xml"), FileMode.Open, FileAccess.Read))
            {

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(fs);
                return doc;
            }
        }

        /// <summary>
        /// Builds two HTML strings in one pass: the top bar with one header per section, and a
        /// hidden panel of sub-entries per section. The panels are appended after the bar at the
        /// end. Every entry is emitted, and entries without access get the "hidden" class. The raw
        /// AccessList is kept in data-access. Section and page names are lower-cased so the header
        /// and its panel share the same data-sectionname.
        /// </summary>
        internal static String GetMenuHtml(EnterpriseRequestHandlerContext handlerContext)
        {
            StringBuilder menuBuilder = new StringBuilder();

            StringBuilder subMenuBuilder = new StringBuilder();

            XmlDocument menuXml = LoadMenu(handlerContext.Context);

            menuBuilder.Append("<div class='menu'>");

            foreach (XmlNode menu in menuXml.SelectNodes("/MenuDefinition/Menu"))
            {
                Int32 accessListInt = Convert.ToInt32(menu.SelectSingleNode("AccessList").InnerText);
                String sectionName = menu.SelectSingleNode("SectionName").InnerText.ToLowerInvariant();
                String title = _textSection.GetText(handlerContext.LanguageID, Convert.ToInt32(menu.SelectSingleNode("TextID").InnerText));
                String areaId = menu.SelectSingleNode("AreaID").InnerText;
                // Visible when bit 1 or bit 4 of AccessList is set, whatever the caller's own
                // security type. For example, 6 (binary 110) is visible and 2 is hidden.
                Boolean access = ((accessListInt & 1) == 1 || (accessListInt & 4) == 4);
                XmlNode iconNode = menu.SelectSingleNode("IconClass");
                String iconClass = (iconNode != null) ? iconNode.InnerText : null;
                menuBuilder.Append("<div data-sectionname='").Append(sectionName).Append("' data-access='").Append(Conversion.ToStringLookup(accessListInt)).Append("' data-areaid='").Append(areaId).Append("' class='menu-section pull-left text-center").Append(access ? "'>" : " hidden'>")
                    .Append("<a href='#' class='menu-link menu-right-icon-link'>");
                if (iconClass != null)
                {
                    menuBuilder.Append("<div class='pull-left menu-icon site-icon ")
                        .Append(iconClass).Append("' aria-hidden='true'></div>");
                }
                menuBuilder.Append("<div class='pull-left menu-section-title'>")
                    .Append(title).Append("</div></a></div>");

                // Each section gets its panel even when it has no SubMenu nodes, leaving an empty
                // div.
                subMenuBuilder.Append("<div class='submenu hidden' tabindex='-1' data-sectionname='").Append(sectionName).Append("'>");

                foreach (XmlNode submenu in menu.SelectNodes("SubMenu"))
                {
                    accessListInt = Convert.ToInt32(submenu.SelectSingleNode("AccessList").InnerText);
                    String pageName = submenu.SelectSingleNode("PageName").InnerText.ToLowerInvariant();
                    title = _textSection.GetText(handlerContext.LanguageID, Convert.ToInt32(submenu.SelectSingleNode("TextID").InnerText));
                    String url = submenu.SelectSingleNode("Url").InnerText;
                    areaId = submenu.SelectSingleNode("AreaID").InnerText;
                    access = ((accessListInt & 1) == 1 || (accessListInt & 4) == 4);

                    subMenuBuilder
                        .Append("<div class='submenu-item pull-left").Append(access ? "" : " hidden")
                        .Append("' data-url='").Append(url)
                        .Append("' data-pagename='").Append(pageName)
                        .Append("' data-areaid='").Append(areaId)
                        .Append("' data-access='").Append(Conversion.ToStringLookup(accessListInt))
                        .Append("'>")
                        .Append("<a href='#' class='submenu-link'>")
                        .Append(title).Append("</a></div>");
                }
                subMenuBuilder.Append("</div>");
            }

            // Right-hand panel: product name, an optional video-guide button, the language
            // dropdown and the user dropdown, in that order.
            menuBuilder.Append("<div class='pull-right menu-panel-right'>")
            .Append("<div class='pull-left menu-solution-panel'>")
            .Append("<div class='pull-left menu-icon site-icon site-icon-sfaim'></div>")
            .Append("<div class='pull-left'>").Append(WhitelabelConfiguration.ProductName).Append("</div>")
            .Append("</div>");
            if (WhitelabelConfiguration.HasVideoGuides)
            {
                menuBuilder.Append("<div class='pull-left menu-helpguide-panel'><a href='#' id='menuHelpGuides' class='menu-right-icon-link'><span class='menu-icon site-icon site-icon-video'></span></a></div>");
            }
            menuBuilder.Append("<div class='pull-left dropdown menu-language-panel'>")
            .Append("<a href='#' class='dropdown-toggle menu-right-icon-link' data-toggle='dropdown' id='menuLanguages'><span class='menu-icon site-icon site-icon-globe-nav'></span></a>")
            .Append("<ul class='dropdown-menu dropdown-menu-right menu-dropdown' aria-labelledby='menuLanguages'>");

            // One entry per available language, with its name translated into the caller's current
            // language.
            foreach (Int32 langID in TextResource.AvailableLanguages)
            {
                menuBuilder.Append("<li><a href='#' data-lcid='").Append(Conversion.ToStringLookup(langID)).Append("'><div class='pull-left menu-right-submenu-icon ").Append(FlagResourceHelper.GetFlagCssResource(langID))
                    .Append("'></div>").Append(TextResource.GetLanguageNameTranslated(handlerContext.LanguageID, (TextResource.LCIDEnum)langID)).Append("</a></li>");
            }

            // The user dropdown toggle carries the "disabled" class. Its three entries carry
            // data-type 1, 2 and 3 from MenuUserEntryConstantsEnum and use text IDs 23, 24 and 1.
            menuBuilder.Append("</ul>")
            .Append("</div>")
            .Append("<div class='pull-left dropdown menu-user-panel'>")
            .Append("<a href='#' class='dropdown-toggle menu-right-icon-link disabled' data-toggle='dropdown' id='menuUser'><span class='menu-icon site-icon site-icon-user-nav'></span></a>")
            .Append("<ul class='dropdown-menu dropdown-menu-right menu-dropdown' aria-labelledby='menuUser'>")
            .Append("<li><a href='#' data-type='").Append(Conversion.ToStringLookup((Int32)MenuUserEntryConstantsEnum.MyAccount)).Append("'><span class='site-icon site-icon-user-account menu-right-submenu-icon'></span>")
            .Append(EnterpriseBasePageTextResources.GetText(handlerContext.LanguageID, 23, Guid.Empty)).Append("</a></li>");
            menuBuilder
            .Append("<li><a href='#' data-type='").Append(Conversion.ToStringLookup((Int32)MenuUserEntryConstantsEnum.MyPolicy)).Append("'><span class='site-icon site-icon-user-policy menu-right-submenu-icon'></span>")
            .Append(EnterpriseBasePageTextResources.GetText(handlerContext.LanguageID, 24, Guid.Empty)).Append("</a></li>")

            .Append("<li><a href='#' data-type='").Append(Conversion.ToStringLookup((Int32)MenuUserEntryConstantsEnum.LogOut)).Append("'><span class='site-icon site-icon-user-logout menu-right-submenu-icon'></span>")
            .Append(EnterpriseBasePageTextResources.GetText(handlerContext.LanguageID, 1, Guid.Empty)).Append("</a></li>")
            .Append("</ul>")

            .Append("</div>")
            .Append("</div>")
            .Append("</div>")
            .Append("<div class='clearfix'></div>")
            .Append(subMenuBuilder.ToString());
            return menuBuilder.ToString();
        }

        /// <summary>
        /// Reads "lcid" from the request, falling back to 2057. The language is set only when the
        /// value is one of the available languages, and the method then answers No_Content. Any
        /// other value throws a JSONException with Not_Acceptable and leaves LanguageID unchanged.
        /// </summary>
        private static HttpErrorCodeEnum ChangeLanguage(EnterpriseWebMethodContext handlerContext)
        {
            Int32 handlerLangId = handlerContext.GetRequestValue("lcid", 2057);

            foreach (Int32 langId in TextResource.AvailableLanguages)
            {
                if (handlerLangId == langId)
                {
                    handlerContext.LanguageID = handlerLangId;
                    return HttpErrorCodeEnum.No_Content;
                }
            }
            throw new JSONException("Not supported LCID", HttpErrorCodeEnum.Not_Acceptable, false);
        }

        /// <summary>
        /// Stores the text section in the static field, which replaces it for every instance.
        /// </summary>
        protected EnterpriseMenuWebMethodHandler(IMenuDefinitionTextSection textSection)
        {
            _textSection = textSection;
        }

        public override string[] SupportedWebMethodNames
        {
            get { return new String[] { METHOD_MENU, METHOD_CHANGE_LANGUAGE }; }
        }

        /// <summary>
        /// Both methods, including the language change, are reported as not needing authentication.
        /// </summary>
        public override bool RequiresAuthentication
        {
            get { return false; }
        }

        /// <summary>
        /// Only "menu" opts into context caching. "changelanguage" changes the session language,
        /// and unknown names default to no caching.
        /// </summary>
        protected override Boolean SupportsContextCaching(EnterpriseWebMethodContext handlerContext)
        {
            switch (handlerContext.ContextName)
            {
                case METHOD_MENU:
                    return true;
                case METHOD_CHANGE_LANGUAGE:
                    return false;
            }
            return false;
        }

        protected override void GetBrowserCacheValues(EnterpriseWebMethodContext handlerContext, out String etag, out Int32 secondsInCache)
        {
            // The etag combines user ID, security type and language, so changing any of them
            // produces a new etag.
            etag = new EtagBuilder(handlerContext.UniqueUserID).Append((Int32)handlerContext.UserSecurityType).Append(handlerContext.LanguageID).ToString();
            secondsInCache = DEFAULT_CACHE_EXPIRATION_SECONDS;
        }

        /// <summary>
        /// Routes on ContextName to the two methods, and any other name yields Not_Found.
        /// </summary>
        protected override HttpErrorCodeEnum ProcessRequestCallback(EnterpriseWebMethodContext handlerContext)
        {
            switch (handlerContext.ContextName)
            {
                case METHOD_MENU:
                    return this.BuildMenu(handlerContext);
                case METHOD_CHANGE_LANGUAGE:
                    return ChangeLanguage(handlerContext);
            }
            return HttpErrorCodeEnum.Not_Found;
        }
    }

}
#pragma warning restore 1591
