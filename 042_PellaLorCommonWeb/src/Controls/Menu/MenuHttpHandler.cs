/*
 * Serves the menu as a cacheable JavaScript response. ProcessRequest reads the language and
 * security type from the query string and returns 304 when the browser's copy matches the ETag.
 * Otherwise it writes the script from the caching BuildMenu overload. That overload looks up a
 * string per language and security type in a dictionary guarded by a reader/writer lock. On a miss
 * it loads MenuDefinition.xml from disk and builds the script with the XML overload. IsReusable is
 * true, so concurrent requests may share one instance's cache and lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Xml;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Resources.Text;
using System.Threading;
using System.Globalization;

namespace PellaLor.Common.Web.Controls.Menu
{

    /// <summary>
    /// Serves the menu as JavaScript that assigns the menu HTML and the ids of the initially
    /// expanded menus to the namespace PellaLor.Common.JavaScript.Controls.Menu.Data. The output
    /// differs for each language and security type.
    /// </summary>
    public sealed class MenuHttpHandler : IHttpHandler
    {
        public const string HANDLER_NAME = "MenuHttpHandler";
        const string TEXT_SECTION = "MenuCtrl";
        const string CACHEKEY = "MenuCtrl";
        /// <summary>
        /// Supplies menu texts by language and text ID; its TextSection name must match the one in
        /// the XML layout.
        /// </summary>
        readonly IMenuDefinitionTextSection _textSection;
        readonly Threading.IReaderWriterLock SyncObject = new Threading.SpinReaderWriterLock();
        /// <summary>
        /// Maps the language ID plus security type name to the finished script; entries are only
        /// added or replaced, never evicted.
        /// </summary>
        readonly Dictionary<string, string> _menuCache = new Dictionary<string, string>();
        /// <summary>
        /// Generated once when the type is first used in the application domain, so ETags issued
        /// before a restart stop matching and browsers fetch the script again.
        /// </summary>
        static readonly string _etag = Guid.NewGuid().ToString("D");

        public MenuHttpHandler(IMenuDefinitionTextSection textSection)
        {
            _textSection = textSection;
        }

        /// <summary>
        /// The width defaults to 150 pixels when there is no Layout node or no Width entry for
        /// languageID. For example, Width languageID='3' pixels='180' gives 180 for language 3.
        /// </summary>
        void GetLayoutInformation(XmlDocument doc, int languageID, out int menuWidth)
        {
            menuWidth = 150;

            XmlNode layoutNode = doc.SelectSingleNode("/MenuDefinition/Layout");

            if (layoutNode != null)
            {
                XmlNode layoutWidthNode = layoutNode.SelectSingleNode("Widths/Width[@languageID='" + languageID + "']");

                if (layoutWidthNode != null)
                    menuWidth = Convert.ToInt32(layoutWidthNode.Attributes["pixels"].Value);

                // A Layout node must name a TextSection equal to the injected one, otherwise an
                // ArgumentException stops the build.
                string textSection = layoutNode.SelectSingleNode("TextSection").InnerText;
                if (!_textSection.TextSection.Equals(textSection))
                {
                    throw new ArgumentException("Text section in MenuDefinition.xml does not match that of IMenuDefinitionTextSection");
                }
            }
        }

        /// <summary>
        /// Reads the definition from disk on every call; only the built script is cached.
        /// </summary>
        static XmlDocument LoadMenu(HttpContext context)
        {
            var webResourcePath = ASPNetHelper.PhysicalWebResourcePath;
            var menuDefinitionXmlPath = Path.Combine(webResourcePath, @"Web\Menu\MenuDefinition.xml");
            using (FileStream xmlFile = new FileStream(menuDefinitionXmlPath, FileMode.Open, FileAccess.Read))
            {
                XmlDocument doc = new XmlDocument();
                // A null resolver keeps external DTDs and entities referenced by the file from
                // being fetched.
                doc.XmlResolver = null;
                doc.Load(xmlFile);
                return doc;
            }
        }

        /// <summary>
        /// Produces
        /// CreateNamespace('PellaLor.Common.JavaScript.Controls.Menu.Data',{_menu:'html',_defaultExpanded:['menu0',...]}).
        /// The HTML sits inside a single-quoted JavaScript string, so attributes use double quotes
        /// and texts pass through SafeJavaScriptString.
        /// </summary>
        string BuildMenu(XmlDocument doc, int languageID, SecurityTypeEnum userSecurityType)
        {
            List<string> expandedMenus = new List<string>(30);

            StringBuilder sb = new StringBuilder(16384);
            sb.Append("CreateNamespace('PellaLor.Common.JavaScript.Controls.Menu.Data',");
            sb.Append("{_menu:'");
            // Counts only the menus that are shown, giving the ids menu0, menu1 and so on that
            // _defaultExpanded refers to.
            byte menuCounter = 0;

            int menuWidth;
            GetLayoutInformation(doc, languageID, out menuWidth);

            foreach (XmlNode menu in doc.SelectNodes("/MenuDefinition/Menu"))
            {
                int accessList = System.Convert.ToInt32(menu.SelectSingleNode("AccessList").InnerText);
                // A menu is shown only if its AccessList has every bit of the user's security
                // type. With AccessList 6, type value 2 passes (6 & 2 = 2) but type value 1 fails
                // (6 & 1 = 0).
                if ((accessList & (int)userSecurityType) == (int)userSecurityType)
                {
                    int menuTextID = Convert.ToInt32(menu.SelectSingleNode("TextID").InnerText);
                    bool defaultExpanded = menu.SelectSingleNode("DefaultExpanded").InnerText.ToLowerInvariant().Equals("true");
                    sb.AppendFormat("<table class=\"menu\" id=\"menu{0}\" style=\"width:{1}px;height:28px;border-style:none;border-collapse:collapse;background-image:url({2});background-repeat:no-repeat;color:#ffffff\">", menuCounter, menuWidth, MenuImageStreamer.BuildMenuTopHandlerUrl(menuWidth));
                    sb.AppendFormat("<tr><td style=\"white-space:nowrap;\">&nbsp;&nbsp;{1}&nbsp;</td><td><img class=\"menuImgToggle\" src=\"" + Configuration.WebResourcesPath +
                        "Web/Menu/menuexpandedicon.gif\" border=\"0\" align=\"right\" valign=\"middle\" hspace=\"6\"/></td></tr>",
                         menuCounter, ASPNetHelper.SafeJavaScriptString(_textSection.GetText(languageID, menuTextID)));
                    sb.Append("</table>");
                    sb.AppendFormat("<table class=\"submenu\" cellspacing=\"0\" cellpadding=\"0\" border=\"0\" style=\"border-style:none;width:{0}px;background-image:url({1});background-repeat:repeat;\">", menuWidth, MenuImageStreamer.BuildMenuBodyHandlerUrl(menuWidth));
                    int subMenuCounter = 0;

                    foreach (XmlNode subMenu in menu.SelectNodes("SubMenu"))
                    {
                        accessList = System.Convert.ToInt32(subMenu.SelectSingleNode("AccessList").InnerText);

                        if ((accessList & (int)userSecurityType) == (int)userSecurityType)
                        {
                            string menuId = subMenu.SelectSingleNode("ID").InnerText;

                            // Submenus hidden by the white-label configuration are skipped without
                            // using up a counter value.
                            if (WhitelabelConfiguration.ShouldHideSubMenuID(menuId))
                                continue;

                            int subMenuTextID = Convert.ToInt32(subMenu.SelectSingleNode("TextID").InnerText);
                            string url = subMenu.SelectSingleNode("Url").InnerText;
                            string target = string.Empty;
                            // Row ids join the two counters as text; for example, menu 2 with
                            // submenu 3 gives submenu23.
                            sb.AppendFormat(
                                "<tr id=\"submenu{0}\"><td style=\"padding-left:10px;padding-top:5px;padding-bottom:3px;\"><a href=\"{1}\" onclick=\"sfCJSMenu.MenuClicked({2});return true;\"{3}>{4}</a></td></tr>",
                                                                menuCounter + "" + subMenuCounter,
                                                                url,
                                                                string.IsNullOrEmpty(target) ? "false" : "true",
                                                                string.IsNullOrEmpty(target) ? " target=\"" + target + "\"" : "null",
                                                                ASPNetHelper.SafeJavaScriptString(_textSection.GetText(languageID, subMenuTextID)));
                            subMenuCounter++;
                        }
                    }

                    // Closes the submenu table and adds a 10-pixel bottom strip that uses the
                    // bottom image for this width.
                    sb.AppendFormat("</table><table class=\"submenu\" cellspacing=\"0\" cellpadding=\"0\" border=\"0\" style=\"border-style:none;width:{0}px;height:10px;background-image:url({1});background-repeat:no-repeat;\"><tr><td><img src=\"/img/tdot.gif\" border=\"0\"/></td></tr></table>", menuWidth, MenuImageStreamer.BuildMenuBottomHandlerUrl(menuWidth));

                    // Records the id as "menu" plus the counter, matching the id attribute of the
                    // header table.
                    if (defaultExpanded)
                        expandedMenus.Add("menu" + menuCounter);

                    menuCounter++;
                }
            }
            sb.Append("',_defaultExpanded:[");

            // Items are separated by commas with none before the first, for example
            // ['menu0','menu2'].
            for (int i = 0, iCount = expandedMenus.Count; i != iCount; i++)
                sb.AppendFormat("{0}'{1}'", i != 0 ? "," : "", expandedMenus[i]);
            sb.Append("]});");

            return sb.ToString();
        }

        /// <summary>
        /// Returns the script for a language and security type. It comes from the cache when
        /// UseHttpCacheMenu is on and an entry exists, and is built otherwise.
        /// </summary>
        string BuildMenu(int languageID, SecurityTypeEnum userSecurityType, HttpContext context)
        {
            string result = null;

            bool useCacheMenu = Common.Configuration.UseHttpCacheMenu;

            // The key is the decimal language ID followed by the enum name; for example, 1033 with
            // RegularUser gives "1033RegularUser".
            var cacheKey = languageID.ToString(CultureInfo.InvariantCulture) + userSecurityType.ToString();

            if (useCacheMenu)
            {
                using (var rwLock = new Threading.ReaderWriterLockManager(SyncObject, Threading.ReaderWriterLockTypeEnum.Read, Timeout.Infinite))
                {
                    if (_menuCache.ContainsKey(cacheKey))
                    {
                        result = _menuCache[cacheKey];
                    }

                }
            }

            // The build runs outside any lock, so two requests that miss at the same time may both
            // build the same script.
            if (result == null)
            {
                result = BuildMenu(LoadMenu(context), languageID, userSecurityType);

                // Only defined security types and available languages are stored, so the number
                // of cached menus stays bounded.
                if (useCacheMenu &&
                    Enum.IsDefined(typeof(SecurityTypeEnum), userSecurityType) &&
                    TextResource.AvailableLanguages != null &&
                    Array.IndexOf(TextResource.AvailableLanguages, languageID) != -1)
                {
                    using (var rwLock = new Threading.ReaderWriterLockManager(SyncObject, Threading.ReaderWriterLockTypeEnum.Write, Timeout.Infinite))
                    {
                        // Removing first lets a second builder of the same key replace the entry,
                        // instead of Dictionary.Add throwing on the duplicate key.
                        _menuCache.Remove(cacheKey);
                        _menuCache.Add(cacheKey, result);
                    }
                }
            }
            return result;

        }

        /// <summary>
        /// The s value is the enum cast to byte, which ProcessRequest turns back with
        /// Convert.ToByte. The fixed ver parameter is part of the URL and therefore of the
        /// browser's cache key.
        /// </summary>
        public static string BuildHandlerUrl(int languageID, SecurityTypeEnum userSecurityType)
        {
            return "PellaLor.axd?sfh=" + HANDLER_NAME + "&l=" + languageID + "&s=" + (byte)userSecurityType + "&ver=5.2.1.6";
        }

        /// <summary>
        /// Returning true lets ASP.NET reuse the instance, so the cache and lock are shared across
        /// requests.
        /// </summary>
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            var languageIDString = context.Request.QueryString["l"];
            var userSecurityTypeString = context.Request.QueryString["s"];

            // If either l or s is missing, the request is completed with no body.
            if (!string.IsNullOrEmpty(languageIDString) &&
                !string.IsNullOrEmpty(userSecurityTypeString))
            {

                // The ETag joins the application-domain GUID with the raw query values, so it
                // differs per language, per security type and per application start.
                string eTag = "\"" +
                    _etag + ":" +
                    languageIDString + ":" +
                    userSecurityTypeString + "\"";

                if (HttpStrategy.UseBrowserCachedResource(context.Request, eTag))
                {
                    context.Response.StatusCode = 304;
                }
                else
                {
                    // 2592000 seconds is 30 days of public caching; the ETag still allows a 304 on
                    // revalidation.
                    context.Response.Cache.SetExpires(DateTime.Now.AddSeconds(2592000));
                    context.Response.Cache.SetCacheability(HttpCacheability.Public);
                    context.Response.Cache.SetValidUntilExpires(true);
                    context.Response.Cache.SetLastModified(DateTime.Now);
                    context.Response.Cache.SetETag(eTag);
                    context.Response.ContentType = "text/javascript";
                    // Convert.ToInt32 and Convert.ToByte throw FormatException on non-numeric
                    // values and OverflowException on out-of-range ones, such as s=300.
                    context.Response.Write(BuildMenu(Convert.ToInt32(languageIDString), (SecurityTypeEnum)Convert.ToByte(userSecurityTypeString), context));
                }
            }
            // Ends the ASP.NET pipeline early, skipping the remaining application events.
            context.ApplicationInstance.CompleteRequest();
        }
    }
}
