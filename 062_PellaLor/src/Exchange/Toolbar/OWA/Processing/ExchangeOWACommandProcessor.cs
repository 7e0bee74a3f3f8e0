/*
 * Dispatches toolbar requests by the integer in the "cmd" query parameter. Three commands return
 * plain-text status strings built from calls to the toolbar service client. The others stream
 * embedded images, a usergroup logo or the toolbar script with browser-cache validation, and one
 * writes an HTML diagnostic page. All request and response access goes through ExHttpContext, so
 * the same code serves both hosts. The static _useNewCommandVersion flag is shared by every
 * request: CheckShouldIntegrate sets it from the service's reported version, and block and unblock
 * read it to decide whether to downgrade their commands. Until an integration check succeeds, the
 * older command format is sent.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Web;
using PellaLor.Common;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Resources;
using PellaLor.Common.Security;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC;
using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC.Client;
using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC.Commands.v1;
using PellaLor.Exchange.Toolbar.OWA.ISAPI.Interop;
using PellaLor.Exchange.Toolbar.OWA.Processing.Microsoft_Exchange_Security_Authorization;
using PellaLor.Exchange.Toolbar.OWA.Resources;
using ResourcePathDefinitions = PellaLor.Exchange.Toolbar.OWA.Resources.ResourcePathDefinitions;

namespace PellaLor.Exchange.Toolbar.OWA.Processing
{
    [ComVisible(false)]
    static class ExchangeOWACommandProcessor
    {
        internal const bool MINIFY_JAVASCRIPT = true;
        internal const string COMMAND_QUERY_PARAMETER_NAME = "cmd";
        internal const string EXCHANGE_VERSION_QUERY_PARAMETER = "exver";

        /// <summary>
        /// 1800 seconds; used for the logo's Expires header and as the validation window when logos
        /// and icons are checked against the browser's copy.
        /// </summary>
        const int DEFAULT_LOGO_BROWSER_CACHING_SECONDS = 60 * 30; // 30 min
        /// <summary>
        /// 2,592,000 seconds; icons get this in their Expires header.
        /// </summary>
        const int DEFAULT_ICON_BROWSER_CACHING_SECONDS = 60 * 60 * 24 * 30; // 30 days
        const int DEFAULT_JQUERY_BROWSER_CACHING_SECONDS = 60 * 60 * 24; // 24 hours 
        /// <summary>
        /// 86,400 seconds, used both as the validation window and for the Expires header of the
        /// toolbar script.
        /// </summary>
        internal const int DEFAULT_TOOLBARSCRIPT_BROWSER_CACHING_SECONDS = 60 * 60 * 24; // 24 hours 

        /// <summary>
        /// Shared by all requests without locking. It starts false, and once true it stops
        /// CheckShouldIntegrate from asking the service for its version again.
        /// </summary>
        static bool _useNewCommandVersion;

        /// <summary>
        /// The numeric values are the values sent in "cmd". 11 has no member, so cmd=11 matches no
        /// case and writes nothing.
        /// </summary>
        [ComVisible(false)]
        internal enum OWACommands
        {
            IsUserFiltered = 1,
            BlockMessages = 2,
            UnblockMessages = 3,
            StreamLogo = 4,
            StreamBlockIcon = 5,
            StreamUnblockIcon = 6,
            StreamTBDVPR = 7,
            StreamTDOT = 8,
            StreamWait = 9,
            StreamWaitBkg = 10,
            StreamToolbarScript = 12,
            TestToolbar = 13
        }

        /// <summary>
        /// Runs the bootstrapper once, before first use of any member, so configuration and the
        /// service client are set up before ProcessRequest runs.
        /// </summary>
        static ExchangeOWACommandProcessor()
        {
            OWAToolbarBootstrapper.EnsureBootstrapperRun();
        }

        /// <summary>
        /// Returns true whenever no exception escapes. This includes a missing, non-numeric or
        /// unknown "cmd", which writes nothing at all. An exception from any handler is caught
        /// here: the response is marked no-cache, the error is logged if logging is enabled, and
        /// false is returned so the host decides what to send.
        /// </summary>
        internal static bool ProcessRequest(ExHttpContext context)
        {
            try
            {
                int commandNumber;
                // TryParse fails on a null value, so a request without "cmd" skips the switch.
                if (int.TryParse(context.QueryString[COMMAND_QUERY_PARAMETER_NAME], out commandNumber))
                {
                    if (OWAToolbarConfiguration.LogEnabled)
                    {
                        ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Information, "OWACommandProcessor :: cmd=" + commandNumber.ToString(CultureInfo.InvariantCulture));
                    }

                    // The cast accepts any integer, and values without a case fall out of the
                    // switch.
                    switch ((OWACommands)commandNumber)
                    {
                        case OWACommands.IsUserFiltered:
                        {
                            context.ResponseContentType = "text/plain";
                            context.ResponseWrite(CheckShouldIntegrate(context));
                            // Status replies vary per user and per call, so browsers are told not
                            // to reuse them.
                            context.ResponseSetCacheability(HttpCacheability.NoCache);
                            break;
                        }
                        case OWACommands.BlockMessages:
                        {
                            context.ResponseContentType = "text/plain";
                            context.ResponseWrite(BlockMessages(context));
                            context.ResponseSetCacheability(HttpCacheability.NoCache);
                            break;
                        }
                        case OWACommands.UnblockMessages:
                        {
                            context.ResponseContentType = "text/plain";
                            context.ResponseWrite(UnblockMessages(context));
                            context.ResponseSetCacheability(HttpCacheability.NoCache);
                            break;
                        }
                        case OWACommands.StreamLogo:
                        {
                            StreamLogo(context);
                            break;
                        }
                        case OWACommands.StreamBlockIcon:
                        {
                            StreamIcon(context, ResourcePathDefinitions.GetSolutionSpecificResourcePath("Web.Images.Toolbar.OWA.icoBlock.jpg"));
                            break;
                        }
                        case OWACommands.StreamUnblockIcon:
                        {
                            StreamIcon(context, ResourcePathDefinitions.GetSolutionSpecificResourcePath("Web.Images.Toolbar.OWA.icoUnblock.jpg"));
                            break;
                        }
                        case OWACommands.StreamTBDVPR:
                        {
                            StreamIcon(context, "PellaLor.Exchange.Toolbar.OWA.Resources.Common.Web.Images.Toolbar.OWA.tbdvpr.gif");
                            break;
                        }
                        case OWACommands.StreamTDOT:
                        {
                            StreamIcon(context, "PellaLor.Exchange.Toolbar.OWA.Resources.Common.Web.Images.Toolbar.OWA.tdot.gif");
                            break;
                        }
                        case OWACommands.StreamWait:
                        {
                            StreamIcon(context, "PellaLor.Exchange.Toolbar.OWA.Resources.Common.Web.Images.Toolbar.OWA.wait.gif");
                            break;
                        }
                        case OWACommands.StreamWaitBkg:
                        {
                            StreamIcon(context, "PellaLor.Exchange.Toolbar.OWA.Resources.Common.Web.Images.Toolbar.OWA.waitbg.gif");
                            break;
                        }
                        case OWACommands.StreamToolbarScript:
                        {
                            StreamToolbarScript(context);
                            break;
                        }
                        case OWACommands.TestToolbar: 
                        {
                            TestToolbar(context);
                            context.ResponseSetCacheability(HttpCacheability.NoCache);
                            break;
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                context.ResponseSetCacheability(HttpCacheability.NoCache);

                if (OWAToolbarConfiguration.LogEnabled)
                {
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Important, false);
                }

                return false;
            }
        }

        #region Private methods

        /// <summary>
        /// Returns false when the SID is null or empty; callers then skip the service call and
        /// answer "0".
        /// </summary>
        static bool GetUserDetails(ExHttpContext context, out string sid)
        {
            sid = context.UserSID;
            return !string.IsNullOrEmpty(sid);
        }

        /// <summary>
        /// Returns "0" when the user cannot be resolved, has no usergroup, or any service step
        /// fails. Otherwise it returns "1:sid:usergroupId:logo:messageUrl:message". Colons inside
        /// the three settings strings become "~#~" so the client can split on ":". For example, the
        /// message "Note: hi" with empty URLs gives "1:&lt;sid&gt;:&lt;guid&gt;:::Note~#~ hi".
        /// </summary>
        static string CheckShouldIntegrate(ExHttpContext context)
        {
            string returnValue = "0";

            // The probe repeats on every call until a service newer than the threshold is seen. A
            // failure or an older service leaves the flag false.
            if (!_useNewCommandVersion)
            {
                try
                {
                    string SEMVersion = ClientAdministrationFactory<IOWAToolbarPluginRemotingInteraction>.Current.OWAGetSEMVersion();
                    _useNewCommandVersion = Conversion.ConvertVersionNumberToLong("4.3.0.6") < Conversion.ConvertVersionNumberToLong(SEMVersion);
                }
                catch (Exception)
                {
                }
            }

            string sid;
            if (GetUserDetails(context, out sid))
            {
                // A null response and any response version other than 1 are logged when enabled
                // and leave the answer at "0".
                IOWAIsFilteredCommandResponse cmdResponse = ClientAdministrationFactory<IOWAToolbarPluginRemotingInteraction>.Current.OWAToolbarIsFiltered(new OWAIsFilteredCommand(sid));
                if (cmdResponse != null)
                {
                    if (cmdResponse.CommandVersion == 1)
                    {
                        OWAIsFilteredCommandResponse response = cmdResponse as OWAIsFilteredCommandResponse;

                        // An empty usergroup id means the service found no usergroup for this
                        // user. This is logged as a warning rather than an error.
                        if (response.UsergroupID != Guid.Empty)
                        {

                            // Goes through the 10-second context cache, so repeated checks for one
                            // usergroup within that window reuse the same settings.
                            IOWAGetUsergroupSettingsCommandResponse settingsResponse = GetToolbarServiceOWAUsergroupSettings(context, response.UsergroupID);
                            if (settingsResponse != null)
                            {
                                if (settingsResponse.CommandVersion == 1)
                                {
                                    var usergroupSettings = settingsResponse as OWAGetUsergroupSettingsCommandResponse;

                                    // Null settings become empty fields, so the last three parts
                                    // may be blank but are still present.
                                    returnValue = new StringBuilder()
                                        .Append("1:")
                                        .Append(sid)
                                        .Append(":")
                                        .Append(response.UsergroupID.ToString())
                                        .Append(":")
                                        .Append(usergroupSettings.LogoUrl != null ? (usergroupSettings.LogoUrl.Replace(":", "~#~")) : string.Empty)
                                        .Append(":")
                                        .Append(usergroupSettings.MessageUrl != null ? (usergroupSettings.MessageUrl.Replace(":", "~#~")) : string.Empty)
                                        .Append(":")
                                        .Append(usergroupSettings.Message != null ? (usergroupSettings.Message.Replace(":", "~#~")) : string.Empty)
                                        .ToString();

                                    // build version: 1:windowsUserSID:usergroupID:logoAddress:messageAddress:messageText

                                    if (OWAToolbarConfiguration.LogEnabled)
                                    {
                                        ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Ok, "User enabled for filtering");
                                    }
                                }
                                else
                                {
                                    if (OWAToolbarConfiguration.LogEnabled)
                                    {
                                        ExceptionLog.Publish(new Exception("CheckShouldIntegrate :: settingsResponse.CommandVersion invalid (" + settingsResponse.CommandVersion + ")"), ExceptionLevelEnum.Medium, false);
                                    }
                                }
                            }
                            else
                            {
                                if (OWAToolbarConfiguration.LogEnabled)
                                {
                                    ExceptionLog.Publish(new Exception("CheckShouldIntegrate :: Failed to acquire a settingsResponse"), ExceptionLevelEnum.Medium, false);
                                }
                            }
                        }
                        else
                        {
                            if (OWAToolbarConfiguration.LogEnabled)
                            {
                                ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Warning, "CheckShouldIntegrate :: No usergroupID returned ; user is most likely not enabled for filtering");
                            }
                        }
                    }
                    else
                    {
                        if (OWAToolbarConfiguration.LogEnabled)
                        {
                            ExceptionLog.Publish(new Exception("CheckShouldIntegrate :: cmdResponse.CommandVersion invalid (" + cmdResponse.CommandVersion + ")"), ExceptionLevelEnum.Medium, false);
                        }
                    }
                }
                else
                {
                    if (OWAToolbarConfiguration.LogEnabled)
                    {
                        ExceptionLog.Publish(new Exception("CheckShouldIntegrate :: Failed to acquire a cmdResponse"), ExceptionLevelEnum.Medium, false);
                    }
                }
            }
            else
            {
                if (OWAToolbarConfiguration.LogEnabled)
                {
                    ExceptionLog.Publish(new Exception("CheckShouldIntegrate :: Failed to acquire user SID"), ExceptionLevelEnum.Medium, false);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Accepts only POST. It reads the source folder id from "fid", one or more message ids
        /// from repeated "id" fields, and a conversation flag that is true only when "isc" is
        /// exactly "1". Each id is Base64-decoded and read as ASCII before sending. It returns
        /// "1:&lt;folder id&gt;:" using the folder id from the response, or "0" if the method,
        /// user, inputs or response version do not fit.
        /// </summary>
        static string BlockMessages(ExHttpContext context)
        {
            string returnValue = "0";
            string sid;

            if (context.HttpMethod == "POST")
            {
                if (GetUserDetails(context, out sid))
                {
                    string sourceFolderEntryIDBase64 = context.Form["fid"];
                    // GetValues returns null when no "id" field was posted, and the check below
                    // then treats the request as having nothing to do.
                    string[] messageEntryIDsBase64 = context.Form.GetValues("id");
                    bool isConversation = context.Form["isc"] == "1";

                    if (!string.IsNullOrEmpty(sourceFolderEntryIDBase64) && messageEntryIDsBase64 != null && messageEntryIDsBase64.Length > 0)
                    {
                        // Invalid Base64 throws FormatException, which is not caught here and
                        // makes ProcessRequest return false.
                        string sourceFolderEntryID = Encoding.ASCII.GetString(Convert.FromBase64String(sourceFolderEntryIDBase64));

                        for (int i = 0, iMax = messageEntryIDsBase64.Length; i != iMax; i++)
                        {
                            // Decodes in place, overwriting the posted array. After this loop the
                            // variable holds plain ids.
                            messageEntryIDsBase64[i] = Encoding.ASCII.GetString(Convert.FromBase64String(messageEntryIDsBase64[i]));
                        }

                        OWABlockMessageCommand command = new OWABlockMessageCommand(sid, sourceFolderEntryID, messageEntryIDsBase64, isConversation);
                        // Until CheckShouldIntegrate has seen a newer service, the command is
                        // converted to version 1 before sending.
                        if (!_useNewCommandVersion)
                        {
                            ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Information, "BlockMessages 5");
                            command = command.ConvertVersion(1) as OWABlockMessageCommand;
                        }

                        IOWABlockMessageCommandResponse cmdResponse = ClientAdministrationFactory<IOWAToolbarPluginRemotingInteraction>.Current.OWAToolbarBlockMessages(command);
                        if (cmdResponse != null)
                        {
                            // Only a version 1 response produces output; a null or other-version
                            // response leaves "0" without logging.
                            if (cmdResponse.CommandVersion == 1)
                            {
                                OWABlockMessageCommandResponse response = cmdResponse as OWABlockMessageCommandResponse;

                                // build return value

                                returnValue = new StringBuilder().Append("1:")
                                    .Append(response.MoveFromFolderID)
                                    .Append(":")
                                    .ToString();
                            }
                        }
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Uses the same inputs, decoding and version downgrade as BlockMessages. On success it
        /// returns "1:&lt;inbox id&gt;:&lt;move-to folder id&gt;:", otherwise "0".
        /// </summary>
        static string UnblockMessages(ExHttpContext context)
        {
            string returnValue = "0";
            string sid;

            if (context.HttpMethod == "POST")
            {
                if (GetUserDetails(context, out sid))
                {
                    string sourceFolderEntryID64 = context.Form["fid"];
                    string[] messageEntryIDsBase64 = context.Form.GetValues("id");
                    bool isConversation = context.Form["isc"] == "1";

                    if (!string.IsNullOrEmpty(sourceFolderEntryID64) && messageEntryIDsBase64 != null && messageEntryIDsBase64.Length > 0)
                    {
                        string sourceFolderEntryID = Encoding.ASCII.GetString(Convert.FromBase64String(sourceFolderEntryID64));

                        for (int i = 0, iMax = messageEntryIDsBase64.Length; i != iMax; i++)
                        {
                            messageEntryIDsBase64[i] = Encoding.ASCII.GetString(Convert.FromBase64String(messageEntryIDsBase64[i]));
                        }

                        OWAUnblockMessageCommand command = new OWAUnblockMessageCommand(sid, sourceFolderEntryID, messageEntryIDsBase64, isConversation);
                        if (!_useNewCommandVersion)
                        {
                            command = command.ConvertVersion(1) as OWAUnblockMessageCommand;
                        }

                        IOWAUnblockMessageCommandResponse cmdResponse = ClientAdministrationFactory<IOWAToolbarPluginRemotingInteraction>.Current.OWAToolbarUnblockMessages(command);
                        if (cmdResponse != null)
                        {
                            if (cmdResponse.CommandVersion == 1)
                            {
                                OWAUnblockMessageCommandResponse response = cmdResponse as OWAUnblockMessageCommandResponse;

                                // build return value

                                returnValue = new StringBuilder().Append("1:")
                                    .Append(response.InboxFolderID)
                                    .Append(":")
                                    .Append(response.MoveToFolderID)
                                    .Append(":")
                                    .ToString();
                            }
                        }
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Serves the logo of the usergroup named by the "ug" query value. Unlike the icon
        /// handlers, missing input, a null settings reply or an unknown response version throws,
        /// which ProcessRequest turns into a false return.
        /// </summary>
        static void StreamLogo(ExHttpContext context)
        {
            string usergroupID = context.QueryString["ug"];
            if (!string.IsNullOrEmpty(usergroupID))
            {
                // The ETag depends only on the usergroup id text, not on the logo bytes.
                string etag = "\"" + usergroupID.GetHashCode().ToString(CultureInfo.InvariantCulture) + "\"";

                // On a validation match the handler answers 304 with no body and skips the service
                // call.
                if (UseBrowserCachedResource(context, etag, DEFAULT_LOGO_BROWSER_CACHING_SECONDS))
                {
                    context.ResponseStatusCode = HttpErrorCodeEnum.NotModified;
                    return;
                }

                // new Guid throws FormatException when "ug" is not a valid GUID.
                IOWAGetUsergroupSettingsCommandResponse cmdResponse = GetToolbarServiceOWAUsergroupSettings(context, new Guid(usergroupID));
                if (cmdResponse != null)
                {
                    if (cmdResponse.CommandVersion == 1)
                    {
                        byte[] data = (cmdResponse as OWAGetUsergroupSettingsCommandResponse).Logo;

                        // stream registry logo

                        context.ResponseSetExpires(DateTime.UtcNow.AddSeconds(DEFAULT_LOGO_BROWSER_CACHING_SECONDS));
                        context.ResponseSetCacheability(HttpCacheability.Public);
                        context.ResponseSetLastModified(DateTime.UtcNow);
                        context.ResponseSetETag(etag);
                        context.ResponseContentType = "image/jpeg";
                        context.ResponseWrite(data, 0, data.Length);
                    }
                    else
                    {
                        throw new Exception("usergroupSettings.CommandVersion invalid (" + cmdResponse.CommandVersion.ToString(CultureInfo.InvariantCulture) + ")");
                    }
                }
                else
                {
                    throw new Exception("usergroupSettings missing");
                }
            }
            else
            {
                throw new Exception("usergroupID missing");
            }
        }

        /// <summary>
        /// Streams an embedded resource whose ETag is the MD5 hash of its resource path, so the tag
        /// is fixed for each path. If extraction fails, nothing is written and no error is raised.
        /// </summary>
        static void StreamIcon(ExHttpContext context, string resourcePath)
        {
            string etag = "\"" + Hashing.MD5Hash(resourcePath) + "\"";

            // Validation uses the 30-minute logo window, while the Expires header below uses the
            // 30-day icon window.
            if (UseBrowserCachedResource(context, etag, DEFAULT_LOGO_BROWSER_CACHING_SECONDS))
            {
                context.ResponseStatusCode = HttpErrorCodeEnum.NotModified;
                return;
            }

            byte[] data = null;
            if (ResourceExtractor.ExtractAssemblyResource(resourcePath, ref data, Assembly.GetExecutingAssembly()))
            {
                // stream icon

                context.ResponseSetExpires(DateTime.UtcNow.AddSeconds(DEFAULT_ICON_BROWSER_CACHING_SECONDS));
                context.ResponseSetCacheability(HttpCacheability.Public);
                context.ResponseSetLastModified(DateTime.UtcNow);
                context.ResponseSetETag(etag);

                // The content type follows the text after the last dot, compared in lower case.
                // For example, "...tdot.gif" yields "gif" and image/gif. Any other extension, or
                // no dot, leaves the content type unset.
                int dotPosit = resourcePath.LastIndexOf('.');
                if (dotPosit != -1)
                {
                    switch (resourcePath.Substring(dotPosit + 1).ToLowerInvariant())
                    {
                        case "jpg":
                            context.ResponseContentType = "image/jpeg";
                            break;
                        case "png":
                            context.ResponseContentType = "image/png";
                            break;
                        case "gif":
                            context.ResponseContentType = "image/gif";
                            break;
                        case "js":
                            context.ResponseContentType = "text/javascript";
                            break;
                    }
                }

                context.ResponseWrite(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Streams the toolbar script for the Exchange version in "exver". Its ETag is the MD5 of
        /// the product version, so a cached script is replaced only after the product version
        /// changes.
        /// </summary>
        static void StreamToolbarScript(ExHttpContext context)
        {
            string etag = "\"" + Hashing.MD5Hash(AssemblyInfo.ProductVersion) + "\"";

            // The cache check runs before "exver" is read, so a 304 can be sent even for an
            // unsupported version.
            if (UseBrowserCachedResource(context, etag, DEFAULT_TOOLBARSCRIPT_BROWSER_CACHING_SECONDS))
            {
                context.ResponseStatusCode = HttpErrorCodeEnum.NotModified;
                return;
            }

            string resourcePath;
            // Convert.ToInt32 returns 0 for a null value, which hits the default case, and throws
            // on non-numeric text. For example, exver=2010 selects the jQuery-based script, while
            // 2013, 2016 and 2019 share the other one.
            switch (Convert.ToInt32(context.QueryString[EXCHANGE_VERSION_QUERY_PARAMETER]))
            {
                case 2019:
                    resourcePath = "PellaLor.Exchange.Toolbar.OWA.Resources.Common.Web.Scripts.JavaScript.Toolbar.OWA.semowa.js";
                    break;
                case 2016:
                    resourcePath = "PellaLor.Exchange.Toolbar.OWA.Resources.Common.Web.Scripts.JavaScript.Toolbar.OWA.semowa.js";
                    break;
                case 2013:
                    resourcePath = "PellaLor.Exchange.Toolbar.OWA.Resources.Common.Web.Scripts.JavaScript.Toolbar.OWA.semowa.js";
                    break;
                case 2010:
                    resourcePath = "PellaLor.Exchange.Toolbar.OWA.Resources.Common.Web.Scripts.JavaScript.Toolbar.OWA.semowa.jquery.js";
                    break;
                case 2007:
                    resourcePath = "PellaLor.Exchange.Toolbar.OWA.Resources.Common.Web.Scripts.JavaScript.Toolbar.OWA.semowa.jquery.js";
                    break;
                case 2003:
                    resourcePath = "PellaLor.Exchange.Toolbar.OWA.Resources.Common.Web.Scripts.JavaScript.Toolbar.OWA.semowa.jquery.js";
                    break;
                default:
                    resourcePath = string.Empty;
                    break;
            }

            // An unknown version or a failed extraction writes nothing and leaves the default
            // status.
            if (!string.IsNullOrEmpty(resourcePath))
            {
                Assembly assembly = Assembly.GetExecutingAssembly();

                byte[] data = null;
                if (ResourceExtractor.ExtractAssemblyResource(resourcePath, ref data, assembly))
                {
                    context.ResponseSetExpires(DateTime.UtcNow.AddSeconds(DEFAULT_TOOLBARSCRIPT_BROWSER_CACHING_SECONDS));
                    context.ResponseSetCacheability(HttpCacheability.Public);
                    context.ResponseSetLastModified(DateTime.UtcNow);
                    context.ResponseSetETag(etag);
                    context.ResponseContentType = "text/javascript";
                    context.ResponseWrite(data, 0, data.Length);
                }
            }
        }

        /// <summary>
        /// Passes the request's If-Modified-Since and If-None-Match headers, either of which may be
        /// null, to the shared HTTP helper together with the expected ETag and freshness window. A
        /// true result means the caller should answer 304.
        /// </summary>
        static bool UseBrowserCachedResource(ExHttpContext context, string etag, int secondsInCache)
        {
            return HttpStrategy.UseBrowserCachedResource(context.RequestHeaders["If-Modified-Since"], context.RequestHeaders["If-None-Match"], etag, secondsInCache);
        }

        #endregion

        #region Toolbar service interface methods

        /// <summary>
        /// Looks up settings in the context cache under the usergroup GUID string. On a miss it
        /// asks the service and stores any non-null reply. Null replies are not cached, so each
        /// later call asks the service again.
        /// </summary>
        static IOWAGetUsergroupSettingsCommandResponse GetToolbarServiceOWAUsergroupSettings(ExHttpContext context, Guid usergroupID)
        {
            IOWAGetUsergroupSettingsCommandResponse cmdResponse = context.GetCacheObject(usergroupID.ToString()) as IOWAGetUsergroupSettingsCommandResponse;

            if (cmdResponse == null)
            {
                cmdResponse = ClientAdministrationFactory<IOWAToolbarPluginRemotingInteraction>.Current.OWAToolbarGetUsergroupSettings(new OWAGetUsergroupSettingsCommand(usergroupID));
                if (cmdResponse != null)
                {
                    context.SetCacheObject(usergroupID.ToString(), cmdResponse);
                }
            }

            return cmdResponse;
        }

        /// <summary>
        /// Writes an HTML page with the product version, the IPC server address, port and
        /// compression type, then the raw CheckShouldIntegrate result. Each section catches and
        /// prints its own exceptions, so a configuration failure does not stop the integration
        /// test. The finally blocks keep the separators in place either way.
        /// </summary>
        static void TestToolbar(ExHttpContext context)
        {
            context.ResponseContentType = "text/html";
            context.ResponseWrite("<html><body>Version: " + AssemblyInfo.ProductVersion + "<br/><br/>");
            try
            {
                try
                {
                    context.ResponseWrite("Server address: " + OWAToolbarConfiguration.GetOWAIpcTcpServerAddress() + ":" + OWAToolbarConfiguration.GetOWAIpcTcpPortNumber() + "<br/>CompressionType: " + OWAToolbarConfiguration.GetOWAIpcTcpCompressionType());
                }
                catch (Exception ex)
                {
                    PrintException(context, ex);
                }
            }
            finally
            {
                context.ResponseWrite("<br/><br/>");
            }

            try
            {
                try
                {
                    context.ResponseWrite("Testing integration status:<br/>");
                    // This also runs the version probe and may set the shared flag, which affects
                    // later block and unblock requests.
                    string result = CheckShouldIntegrate(context);
                    // A result starting with "0" counts as failure, and any "1:..." result counts
                    // as success.
                    context.ResponseWrite(result + "<br/><br/>" + (result.StartsWith("0") ? "Integration test failed" : "Integration test successfull"));

                }
                catch (Exception ex)
                {
                    PrintException(context, ex);
                }
            }
            finally
            {
                context.ResponseWrite("<br/><br/>");
            }

            context.ResponseWrite("End of test</body></html>");
        }

        /// <summary>
        /// Writes the top message, then each inner exception's full text on its own line, indented
        /// three more spaces per level. For example, two nested inner exceptions get 3 and then 6
        /// spaces.
        /// </summary>
        static void PrintException(ExHttpContext context, Exception ex)
        {
            context.ResponseWrite("Error occurred: " + ex.Message);

            int spaces = 0;
            Exception currentEx = ex;
            while (currentEx.InnerException != null)
            {
                context.ResponseWrite("<br/>" + new string(' ', ++spaces * 3) + currentEx.InnerException);
                currentEx = currentEx.InnerException;
            }
        }

        #endregion
    }
}
