using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Caching;
using System.Web.UI;

using PellaLor.Common.Datatypes;
using PellaLor.Common.Platform.IPC.Client;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Resources;

using System.Web.UI.WebControls;
using System.Configuration;
using System.Collections.Specialized;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace PellaLor.Common.Web.Controls
{

    /// <summary>
    /// This class is a utility class for the ASP.Net functionality. The class
    /// provides support for inserting controls and other basic operations to
    /// manipulate the ASP.Net pages.
    /// </summary>
    public static class ASPNetHelper
    {
        private static string _physicalWebResourcePath = null;

        public const string JS_SCRIPT_BEGIN = "<script type=\"text/javascript\">\n<!--\n";
        public const string JS_SCRIPT_END = "\n// -->\n</script>";
        public const string CSS_SCRIPT_BEGIN = "<script type=\"text/css\">\n<!--\n";
        public const string CSS_SCRIPT_END = "\n// -->\n</script>";

        /// <summary>
        /// Replaces the strings which can not occour in a control ID such as: "-", " "
        /// </summary>
        private static readonly Pair<string, string>[] ControlID_ReplaceStrings = 
			new Pair<string, string>[] {  new Pair<string, string>(" ", "_"), 
										  new Pair<string, string>("-", "_"), 
										  new Pair<string, string>(".", "_")};

        private static readonly Pair<string, string>[] XHTML_ReplaceStrings = 
			new Pair<string, string>[] {  new Pair<string, string>("&", "&amp;"), 
										  new Pair<string, string>("\"", "&quot;"), 
										  new Pair<string, string>("<", "&lt;"), 
										  new Pair<string, string>(">", "&gt;"), 
										  new Pair<string, string>(" ", "%20"), 
										  new Pair<string, string>("\\", "\\\\"), };

        /// <summary>
        /// Reaches non-public runtime members by reflection to stop ASP.NET watching subdirectories
        /// for changes. Any step that fails, including a member that is absent on this runtime,
        /// throws and is swallowed, so the call then does nothing.
        /// </summary>
        internal static void StopMonitorFolderChange()
        {
            try
            {
                PropertyInfo fileMonitorProperty = typeof(HttpRuntime).GetProperty("FileChangesMonitor", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public);
                object fileMonitorInstance = fileMonitorProperty.GetValue(null, null);
                FieldInfo dirSubMonitorInstanceField = fileMonitorInstance.GetType().GetField("_dirMonSubdirs", BindingFlags.NonPublic | BindingFlags.IgnoreCase | BindingFlags.Instance);
                object dirSubMonitorInstance = dirSubMonitorInstanceField.GetValue(fileMonitorInstance);
                MethodInfo stopMonitorMethod = dirSubMonitorInstance.GetType().GetMethod("StopMonitoring", BindingFlags.Instance | BindingFlags.NonPublic);
                stopMonitorMethod.Invoke(dirSubMonitorInstance, new object[] { });
            }
            catch
            {

            }
        }



        #region Resource path and URL functions

        /// <summary>
        /// Gets the full physical path of the web resources folder.
        /// </summary>
        public static string PhysicalWebResourcePath
        {
            get
            {
                // Resolved once with the first request's context and kept for the life of the
                // process; later calls do not need HttpContext.Current, but the first one does.
                if (_physicalWebResourcePath == null)
                {
                    _physicalWebResourcePath = HttpContext.Current.Server.MapPath(Configuration.WebResourcesPath);
                }

                return _physicalWebResourcePath;
            }
        }

        /// <summary>
        /// Returns the path to an image in the "img" directory of the
        /// shared web part resources.
        /// </summary>
        /// <param name="imageName">Name of the image file</param>
        /// <returns>Relative path</returns>
        public static string GetSolutionWebImage(string imageName)
        {
            return Configuration.WebResourcesPath + "web/img/" + imageName;
        }

        /// <summary>
        /// Normalizes a control ID string by replacing non-valid characters
        /// with valid replacements.
        /// </summary>
        /// <param name="id">Control ID</param>
        /// <returns>Normalized ID</returns>
        public static string NormalizeControlID(string id)
        {
            return Functions.Replace(id, ControlID_ReplaceStrings);
        }

        /// <summary>
        /// Encodes the query part of a url to comply with the XHTML standard. Replaces '&' with
        /// '&amp;', '"' with '&quot;', '<' with '&lt;', '>' with '&gt;', ' ' with '%20'
        /// and '\' with '\\'.
        /// </summary>
        /// <param name="url">URL which should be encoded.</param>
        /// <returns>An encoded URL to comply with XHTML.</returns>
        public static string XHTML_UrlEncode(string url)
        {
            // Only the part after the first '?' is encoded; the path and the '?' itself are copied
            // unchanged. A URL with no '?' is returned as is.
            int qIndex = url.IndexOf('?');
            if (qIndex != -1)
            {
                // Capacity is only a guess; replacements such as "&" to "&amp;" can grow the
                // string past it, and the builder then grows.
                StringBuilder sb = new StringBuilder(url.Length * 2);
                return sb.Append(url, 0, qIndex + 1).Append(Functions.Replace(url.Substring(qIndex + 1), XHTML_ReplaceStrings)).ToString();
            }
            return url;
        }

        #endregion

        public static string BuildJavaScriptTag(string script)
        {
            return JS_SCRIPT_BEGIN + script + JS_SCRIPT_END;
        }

        /// <summary>
        /// Gets the page segment use by browser to navigate to a web site.
        /// </summary>
        /// <param name="page">A requested page.</param>
        /// <returns>A URL prefix which is typically used by the brower to access PellaLor web site. Note this url prefix is valid by default web site only.</returns>
        public static string GetPagePrefixSegment(Page page)
        {
            Uri uri = page.Request.Url;
            string[] segments = uri.Segments;
            StringBuilder b = new StringBuilder(uri.AbsoluteUri.Length);
            b.Append(uri.Scheme);
            b.Append("://");
            b.Append(uri.Host);
            if (!uri.IsDefaultPort)
            {
                b.Append(':');
                b.Append(uri.Port);
            }
            // collect all segments except the last one
            for (int i = 0, l = segments.Length - 1; i != l; i++)
            {
                b.Append(segments[i]);
            }
            return b.ToString();
        }

        /// <summary>
        /// Searches for the desired language ID in query string. If not found
        /// search in cookies. If that is not found, search in the browser
        /// settings and translate them to the best matching language supported
        /// by PellaLor. If all else fail, return the default value English -
        /// United Kingdom.
        /// </summary>
        /// <param name="page">A web page instance.</param>
        /// <param name="usergroupID"></param>
        /// <returns>The current language ID supported by PellaLor.</returns>
        public static int GetCurrentLanguage(Page page, Guid usergroupID)
        {
            return GetCurrentLanguage(HttpContext.Current, usergroupID);
        }

        /// <summary>
        /// Checks query string "langid", then cookie "SFLanguageID", then the browser's first
        /// language, and falls back to 2057. The usergroupID argument is not read.
        /// </summary>
        public static int GetCurrentLanguage(HttpContext context, Guid usergroupID)
        {
            object value = null;
            {
                // Search the query string.
                value = context.Request.QueryString["langid"];
                // A non-numeric "langid" or cookie value throws FormatException here; it is not
                // caught.
                if (value != null)
                    return Convert.ToInt32(value);

                // Search the cookies
                if (context.Request.Cookies["SFLanguageID"] != null)
                    return Convert.ToInt32(context.Request.Cookies["SFLanguageID"].Value);

                // Search the user settings.
                string[] userLanguages = context.Request.UserLanguages;
                if (userLanguages != null && userLanguages.Length != 0)
                {
                    // Note! User language is formatted in RFC 1766/3066. i.e. "en-US,q=0.7;de;..." for all languages prioritized.
                    // Pick only the first one with higest priority -> "en-US".
                    string tag = userLanguages[0];
                    // Some browsers leave the quality suffix on the entry ("en-US;q=0.8"), so
                    // everything from ';' on is cut off before building the culture.
                    int scIndex = tag.IndexOf(';');
                    if (scIndex != -1)
                    {
                        tag = tag.Substring(0, scIndex).Trim();
                    }
                    try
                    {
                        CultureInfo info = new CultureInfo(tag);
                        // An exact LCID match is tried over all supported languages first; only
                        // when none matches is KeyboardLayoutId compared.
                        foreach (int supportedLanguageID in TextResource.AvailableLanguages)
                        {
                            if (info.LCID == supportedLanguageID)
                                return supportedLanguageID;
                        }
                        foreach (int supportedLanguageID in TextResource.AvailableLanguages)
                        {
                            if (info.KeyboardLayoutId == supportedLanguageID)
                                return supportedLanguageID;
                        }
                    }
                    catch (Exception)
                    {
                        // If the LCID is not valid => Exception!
                    }
                }

                // Best match fallback is English - United Kingdom.
                return 2057;
            }
        }

        /// <summary>
        /// On the first visit the cookie is added to the response, and its new value is returned
        /// for that request too.
        /// </summary>
        public static string SessionID
        {
            get
            {
                string userID = null;
                if (HttpContext.Current.Request.Cookies["sfuid"] == null)
                {
                    HttpCookie cookie = new HttpCookie("sfuid", System.Guid.NewGuid().ToString("D"));
                    HttpContext.Current.Response.Cookies.Add(cookie);
                    userID = cookie.Value;
                }
                else
                {
                    userID = HttpContext.Current.Request.Cookies["sfuid"].Value;
                }

                return userID;
            }
        }

        public static string GenerateEtag(params string[] parameter)
        {
            return GenerateEtag(true, parameter);
        }

        /// <summary>
        /// Generates an eTag.
        /// </summary>
        /// <param name="includeVersion">
        /// A <see cref="System.Boolean"/> indicating whether to include the version in the tag.
        /// </param>
        /// <param name="parameter">
        /// The parameter to use for generating an eTag.
        /// </param>
        /// <returns>
        /// A <see cref="System.String"/> representing the generated eTag.
        /// </returns>
        public static string GenerateEtag(bool includeVersion, params string[] parameter)
        {
            StringBuilder sb = new StringBuilder(64);
            if (includeVersion)
            {
                // Adding the version makes every tag change when the version string changes, so
                // cached copies from other builds are not reused.
                sb.Append("5.2.1.6");
            }
            foreach (string param in parameter)
            {
                sb.Append(param);
                sb.Append(':');
            }
            // String.GetHashCode is not stable across .NET versions or 32/64-bit processes, so
            // tags can differ between servers or after an upgrade. Different inputs can also hash
            // to the same tag.
            return '\"' + sb.ToString().GetHashCode().ToString(CultureInfo.InvariantCulture) + '\"';
        }

        /// <summary>
        /// Set the tab index on a control or uses a .Net script block if control is outside a table.
        /// </summary>
        /// <param name="ctrl">The control.</param>
        /// <param name="index">The index of the control</param>
        public static void SetControlTabIndex(Control ctrl, uint index)
        {
            // The shared init script is registered once per page at Int32.MaxValue - 1, so it
            // sorts just before focus scripts registered at Int32.MaxValue.
            if (!ASPNetHelper.IsClientScriptBlockRegistered(ctrl.Page, "SFTabIndexInitialize"))
            {
                RegisterClientScriptBlock(ctrl.Page, "SFTabIndexInitialize", JS_SCRIPT_BEGIN + "jQuery(document).ready(function(){" + "SfCJS.InitializeTabIndex();" + "});" + JS_SCRIPT_END, Int32.MaxValue - 1);
            }

            // For an ExSecureTextBox the inner text box is targeted, because that is the element
            // in the browser that takes input.
            string singleTagWithID = ctrl is ExSecureTextBox ? (ctrl as ExSecureTextBox).InnerTextbox.ClientID : ctrl.ClientID;
            string setTabScriptName = "SFTabIndexSet" + singleTagWithID;
            if (!ASPNetHelper.IsClientScriptBlockRegistered(ctrl.Page, setTabScriptName))
            {
                // This control succeeds the corresponding HTML from the XmlControlCreator. This will work even if control is in a table.
                ASPNetHelper.RegisterClientScriptBlock(ctrl.Page, setTabScriptName, JS_SCRIPT_BEGIN + "jQuery(document).ready(function(){" + "SfCJS.SetTabIndex('" + singleTagWithID + "'," + index + ");" + "});" + JS_SCRIPT_END);
            }
        }

        /// <summary>
        /// Set focus on a control or uses a .Net script block if the control is outside a table.
        /// </summary>
        /// <param name="ctrl">The control.</param>
        public static void FocusControl(Control ctrl)
        {
            string singleTagWithID = ctrl is ExSecureTextBox ? (ctrl as ExSecureTextBox).InnerTextbox.ClientID : ctrl.ClientID;
            string focusScriptName = "SFCtrlFocus" + singleTagWithID;
            if (!ASPNetHelper.IsClientScriptBlockRegistered(ctrl.Page, focusScriptName))
            {
                // This control succeeds the corresponding HTML from the XmlControlCreator. This will work even if control is in a table.
                ASPNetHelper.RegisterClientScriptBlock(ctrl.Page, focusScriptName, JS_SCRIPT_BEGIN + "jQuery(document).ready(function(){" + "SfCJS.FocusCtrl('" + singleTagWithID + "');" + "});" + JS_SCRIPT_END, Int32.MaxValue);
            }
        }

        #region Page registration helper methods

        public static bool IsStartupScriptRegistered(Page page, string key)
        {
            return page.ClientScript.IsStartupScriptRegistered(key);
        }

        public static void RegisterStartupScript(Page page, string key, string script)
        {
            page.ClientScript.RegisterStartupScript(page.GetType(), key, script);
        }

        public static void RegisterArrayDeclaration(Page page, string arrayName, string arrayValue)
        {
            page.ClientScript.RegisterArrayDeclaration(arrayName, arrayValue);
        }

        /// <summary>
        /// Get a control on the master page before it is accesible.
        /// </summary>
        /// <param name="ctrlID">The ID of the control.</param>
        /// <param name="page">Current page.</param>
        /// <returns>The control inside the master page.</returns>
        public static Control GetControlOnMasterPage(string ctrlID, Page page)
        {
            // Relies on the master page being inside a control with ID "SFContainer" and on its
            // first child being the naming container searched. A null return means "SFContainer"
            // was not found; a missing control also gives null.
            Control ctrl = page.FindControl("SFContainer");
            if (ctrl != null)
            {
                ctrl = ctrl.Controls[0];
                ctrl = ctrl.FindControl(ctrlID);
                return ctrl;
            }

            return null;
        }

        public static PopUpBoxManager GetPopUpManager(Page page)
        {
            return GetControlOnMasterPage("_popUpManager", page) as PopUpBoxManager;
        }

        public static Control GetMasterForm(Page page)
        {
            return GetControlOnMasterPage("Nobugform1", page);
        }

        /// <summary>
        /// Gets the contentbox control on the master page.
        /// </summary>
        /// <param name="page">The page of interest.</param>
        /// <returns>The control if found.</returns>
        public static Control GetMasterContent(Page page)
        {
            Control container = GetMasterForm(page);
            if (container != null)
            {
                container = container.FindControl("MasterContent");
            }
            return container;
        }

        /// <summary>
        /// Gets a control on the master page. Note that master pages may have nested master pages so the control may reside on another page than the content page.
        /// </summary>
        /// <param name="ctrlID">ID of control.</param>
        /// <param name="page">The page that the control is going to be searched in.</param>
        /// <returns>The control.</returns>
        public static Control GetControlOnPage(string ctrlID, Page page)
        {
            Control container = GetMasterContent(page);
            if (container != null)
            {
                container = container.FindControl(ctrlID);
            }
            return container;
        }

        /// <summary>
        /// Registers a page field.
        /// </summary>
        /// <param name="page">Page to register hidden field in.</param>
        /// <param name="hiddenFieldName">Navn på felt.</param>
        /// <param name="hiddenFieldInitialValue">Initial værdi i felt.</param>
        public static void RegisterHiddenField(Page page, string hiddenFieldName, string hiddenFieldInitialValue)
        {
            page.ClientScript.RegisterHiddenField(hiddenFieldName, hiddenFieldInitialValue);
        }

        public static string GetPostBackEventReference(Page page, Control ctrl, string argument)
        {
            return page.ClientScript.GetPostBackEventReference(ctrl, argument);
        }

        public static string GetPostBackEventReference(Page page, Control ctrl)
        {
            // The control's ID is used as the postback argument.
            return GetPostBackEventReference(page, ctrl, ctrl.ID);
        }

        public static string GetPostBackEventReference(Page page, PostBackOptions options)
        {
            return page.ClientScript.GetPostBackEventReference(options);
        }

        #region Client script blocks

        public static bool IsClientScriptBlockRegistered(Page page, string key)
        {
            // When the master page has a header control, registrations go there and ClientScript
            // is not consulted, so both calls must find the same header control or duplicates are
            // possible.
            BaseHeaderCtrl headerCtrl = GetHeaderControl(page);
            if (headerCtrl != null)
            {
                return headerCtrl.IsScriptBlockRegistered(key);
            }
            return page.ClientScript.IsClientScriptBlockRegistered(page.GetType(), key);
        }

        public static void RegisterClientScriptBlock(Page page, string key, string script)
        {
            // int.MinValue places blocks with no explicit order ahead of those registered with an
            // index.
            RegisterClientScriptBlock(page, key, script, int.MinValue);
        }

        public static void RegisterClientScriptBlock(Page page, string key, string script, int index)
        {
            // A null page is silently ignored here, but IsClientScriptBlockRegistered dereferences
            // it.
            if (page == null)
                return;

            BaseHeaderCtrl headerCtrl = GetHeaderControl(page);
            if (headerCtrl != null)
            {
                headerCtrl.AddScriptBlock(key, script, index);
                return;
            }
            page.ClientScript.RegisterClientScriptBlock(page.GetType(), key, script);
        }

        #endregion

        public static void RegisterDefaultButton(Control ctrl, Control defaultButton)
        {
            RegisterDefaultButton(ctrl, defaultButton.ClientID);
        }

        public static void RegisterDefaultButton(Control ctrl, string defaultButtonID)
        {
            string script = "<script type=\"text/javascript\">\n<!--\njQuery(document).ready(function(){" + "SfCJSUi.defaultButton('" + ctrl.ClientID + "','" + defaultButtonID + "');" + "});\n// -->\n</script>";

            RegisterClientScriptBlock(ctrl.Page, "DEFAULTBUTTON" + ctrl.ClientID, script);
        }

        public static void AddJavaScriptSource(Page page, string key, string url)
        {
            // Without a header control the source is dropped silently; there is no ClientScript
            // fallback.
            BaseHeaderCtrl headerCtrl = GetHeaderControl(page);
            if (headerCtrl != null)
            {
                headerCtrl.AddJavaScriptSource(key, url);
            }
        }

        public static void AddCSSScriptSource(Page page, string key, string url)
        {
            BaseHeaderCtrl headerCtrl = GetHeaderControl(page);
            if (headerCtrl != null)
            {
                headerCtrl.AddCssSource(key, url);
            }
        }

        public static BaseHeaderCtrl GetHeaderControl(Page page)
        {
            BaseHeaderCtrl headerCtrl = GetControlOnMasterPage("_headerCtrl", page) as BaseHeaderCtrl;
            if (headerCtrl == null)
            {
                // Fallback for pages without the master container: looks in the page's <head>.
                // Only the first HtmlHead is searched.
                foreach (Control c in page.Controls)
                {
                    if (c is System.Web.UI.HtmlControls.HtmlHead)
                    {
                        headerCtrl = c.FindControl("_headerCtrl") as BaseHeaderCtrl;
                        break;
                    }
                }
            }
            return headerCtrl;
        }

        #endregion

        /// <summary>
        /// Gets a configuration section.
        /// </summary>
        /// <param name="sectionName">The section to retrieve.</param>
        /// <returns>Returns the section.</returns>
        public static object GetWebConfigSection(string sectionName)
        {
            return ConfigurationManager.GetSection(sectionName);
        }

        public static NameValueCollection AppSettings
        {
            get
            {
                return ConfigurationManager.AppSettings;
            }
        }

        /// <summary>
        /// render a control to a string
        /// </summary>
        /// <param name="ctrl">A <see cref="System.Web.UI.Control"/> to render.</param>
        /// <returns>The rendered content.</returns>
        public static string RenderToString(Control ctrl)
        {
            StringBuilder sb = new StringBuilder(1024);
            // Disposing the writers before reading is fine, since the text stays in the
            // StringBuilder.
            using (StringWriter sw = new StringWriter(sb))
            using (HtmlTextWriter writer = new HtmlTextWriter(sw))
            {
                ctrl.RenderControl(writer);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Safe a string for use in script. This function will encode " and '.
        /// </summary>
        /// <param name="str">the unsafe string.</param>
        /// <returns>the safe string.</returns>
        public static string SafeJavaScriptString(string str)
        {
            // Uses hex escapes, so the result is only valid inside a JavaScript string literal;
            // backslashes and line breaks are not escaped.
            Pair<string, string>[] replaceStrings = new Pair<string, string>[] { 
															   new Pair<string, string>("'", @"\x27"), 
															   new Pair<string, string>("\"", @"\x22")
														   };
            return Functions.Replace(str, replaceStrings);
        }

        public static void AddCacheItem(string cacheKey, object data, DateTime timeout)
        {
            PluginCacheManager.AddToCache(cacheKey, data, timeout);
        }

        public static object GetCacheItem(string cacheKey)
        {
            return PluginCacheManager.GetFromCache(cacheKey);
        }

        public static void ClearCacheKey(string cacheKey)
        {
            PluginCacheManager.ClearCacheKey(cacheKey);
        }

        public static List<Guid> DeserializeGuidList(byte[] viewStateData)
        {
            if (viewStateData != null && viewStateData.Length != 0)
            {
                // Each Guid takes 16 bytes; trailing bytes beyond a multiple of 16 are ignored, so
                // 40 bytes give 2 Guids.
                int cnt = viewStateData.Length / 16;
                List<Guid> list = new List<Guid>(cnt);
                using (MemoryStream ms = new MemoryStream(viewStateData))
                {
                    byte[] tmp = new byte[16];
                    for (int i = 0; i != cnt; i++)
                    {
                        ms.Read(tmp, 0, 16);
                        list.Add(new Guid(tmp));
                    }
                }
                return list;
            }
            else
            {
                // An empty or null input gives an empty list, which is the reverse of
                // SerializeGuidList returning null for an empty list.
                return new List<Guid>(0);
            }
        }

        public static byte[] SerializeGuidList(List<Guid> list)
        {
            // A null or empty list serializes to null, not to an empty array.
            int count = list != null ? list.Count : 0;
            if (count != 0)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    for (int i = 0; i != count; i++)
                    {
                        byte[] tmp = list[i].ToByteArray();
                        ms.Write(tmp, 0, tmp.Length);
                    }
                    return ms.ToArray();
                }
            }
            else
            {
                return null;
            }
        }

        public static System.Guid GetQueryStringValue(HttpContext context, string name, System.Guid defaultValue)
        {
            string value = context.Request.QueryString[name];
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }
            else
            {
                // A value that is not in a Guid format throws FormatException; only a missing or
                // empty value falls back to the default.
                return new System.Guid(value);
            }
        }

        public static string GetQueryStringValue(HttpContext context, string name, string defaultValue)
        {
            string value = context.Request.QueryString[name];
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }
            else
            {
                return value;
            }
        }

        public static int GetQueryStringValue(HttpContext context, string name, int defaultValue)
        {
            string value = context.Request.QueryString[name];
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }
            else
            {
                return Convert.ToInt32(value);
            }
        }

        public static bool GetQueryStringValue(HttpContext context, string name, bool defaultValue)
        {
            string value = context.Request.QueryString[name];
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }
            else
            {
                // "1" and "0" are accepted along with "true"/"false" (any case); any other text
                // throws FormatException.
                if (value == "1")
                {
                    return true;
                }
                else if (value == "0")
                {
                    return false;
                }
                else
                {
                    return Convert.ToBoolean(value);
                }
            }
        }

        /// <summary>
        /// The places of a script block among the header's blocks, by what the block needs.
        /// </summary>
        public static class RegisterClientScriptHint
        {
            /// <summary>
            /// A block that calls jQuery: after the blocks registered without a place (the quarantine dialog gives its own this one).
            /// </summary>
            public const int JQuery = int.MaxValue - 10;
        }
    }
}
