/*
 * Shows a waiting page while an update runs and answers that page's status polls. A plain request
 * returns an embedded HTML template, filled with product name, version, localized texts and a
 * script. The script animates a bar and polls this handler with Check=1. The Check branch answers
 * "0" when the update manager reports no update in progress, or when
 * EnterpriseCacheManager.IsUpdateInProgress is already false, and "1" otherwise. On "0" the script
 * loads the Finished=1 URL, which clears cached installation details and redirects to the default
 * page. IsUpdateInProgress is the shared state that the Check branch reads and resets.
 */
using System;
using System.Web;
using PellaLor.Common;
using PellaLor.Common.Update;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Administration;
using PellaLor.Common.Web.Controls.Administration.Client;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Resources;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Common.Platform;

namespace PellaLor.Enterprise.Administration.Controls.HttpHandler
{
    /// <summary>
    /// Shows a progress page while an update is running and reports the update state.
    /// </summary>
    public sealed class UpdateInProgressHttpHandler : System.Web.IHttpHandler
    {
        /// <summary>
        /// Used as the sfh value in the Check and Finished URLs that the script requests;
        /// EnterpriseHandlerFactory matches it to route those requests here.
        /// </summary>
        public const string HANDLER_NAME = "UpdateInProgressHttpHandler";
        public UpdateInProgressHttpHandler()
        {
        }

        public void ProcessRequest(HttpContext context)
        {
            // Turns off caching so that every poll reaches the server; a cached "1" would keep the
            // page polling even after the update ends.
            context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            string check = context.Request.QueryString[context.Server.UrlEncode("Check")];
            if (check == "1")
            {
                // Starts as "1" (still running), so any path that does not prove completion keeps
                // the client waiting and polling.
                string retVal = "1";
                try
                {
                    // A manager state of NoUpdateInProgress also resets the cache flag. A flag
                    // that is already false gives "0" whatever state the manager reports.
                    if (ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.GetUpdateManagerState() == UpdateManagerStateEnum.NoUpdateInProgress)
                    {
                        retVal = "0";
                        EnterpriseCacheManager.IsUpdateInProgress = false;
                    }
                    else if (EnterpriseCacheManager.IsUpdateInProgress == false)
                    {
                        retVal = "0";
                    }
                }
                catch
                {
                    // Any exception while querying the manager is reported as "1", so the page
                    // keeps polling every 1.5 seconds instead of leaving.
                    retVal = "1";
                }
                // The body is exactly "0" or "1", which the script's DoUpdateCheck compares
                // against '0'.
                context.Response.Write(retVal);
            }
            else
            {
                string finished = context.Request.QueryString[context.Server.UrlEncode("Finished")];
                if (finished == "1")
                {
                    EnterpriseCacheManager.ClearInstallationDetails();
                    // Redirect(url) ends the response by aborting the thread, so CompleteRequest
                    // below is not reached on this path.
                    context.Response.Buffer = true;
                    context.Response.Redirect("/default.aspx");
                }
                else
                {
                    // Lng is parsed as an integer language ID; a missing or non-numeric value such
                    // as "abc" falls back to 2057.
                    string language = context.Request.QueryString["Lng"];
                    int languageID;
                    if (string.IsNullOrEmpty(language) || !int.TryParse(language, out languageID))
                    {
                        languageID = 2057;
                    }

                    string page;
                    // If the template resource cannot be extracted, nothing is written and the
                    // response body stays empty.
                    if (PellaLor.Common.Resources.ResourceExtractor.ExtractAssemblyResource("PellaLor.Common.Resources.Web.Pages.SimplePageTemplate.htm", out page, ResourceInfo.ResourceAssembly))
                    {
                        // Named placeholders are filled first and then |PROGRESSBAR| is replaced
                        // by the script. {CALLBACKURL} is substituted inside the script before it
                        // is inserted, and {FINISHURL} afterwards on the whole page. In the
                        // script, a 40px bar moves 2px every 25ms and reverses once left exceeds
                        // 359 (360 becomes 358) or drops below 0. The first DoUpdateCheck runs
                        // after 75ms with no response, so it simply schedules a poll. A non-200
                        // status or a request error retries after 1500ms.
                        page = Functions.Replace(page, new IPair<string, string>[] {
                            new Pair<string, string>("{PRODUCT_NAME}", PellaLor.Common.WhitelabelConfiguration.ProductName),
                            new Pair<string, string>("{VERSION}", EnvironmentEx.ProductVersion),
                            new Pair<string, string>("{TITLE}", PellaLor.Enterprise.Administration.Resources.Text.EnterpriseAdministrationUpdateTextResources.GetText(languageID, 16)),
                            new Pair<string, string>("{CONTENT}", "<br/>" + PellaLor.Enterprise.Administration.Resources.Text.EnterpriseAdministrationUpdateTextResources.GetText(languageID, 17)),
                            new Pair<string, string>("{PELLALOR_HEADER_LOGO}", ASPNetHelper.GetSolutionWebImage("PellaLorHeaderLogo.jpg")),
                            new Pair<string, string>("{PELLALOR_HEADER_CURVES}", string.Empty),
                            new Pair<string, string>("{PELLALOR_HEADER_BACKGROUND}", ASPNetHelper.GetSolutionWebImage("HeaderBackground.jpg"))
                        }).Replace("|PROGRESSBAR|", "<br/><br/><br/><br/>" + (
                            "<script type=\"text/javascript\">\n" +
                            "<!--\n" +
                            "var inc=2;" +
                            "function ProgressBarUpdate(){" +
                            "e=document.getElementById('progress');" +
                            "var pos=parseInt(e.style.left,10);" +
                            "if(pos<0 || pos>359){" +
                            "inc=-inc;}" +
                            "e.style.left=(pos+inc)+'px';" +
                            "setTimeout(ProgressBarUpdate,25);}" +
                            "document.write(\"<div style='border:1px solid black;width:400px;height:10px;position:relative;'><div id='progress' style='position:relative;width:40px;height:10px;overflow:hidden;background-color:#369;left:0px;'></div></div>\");" +
                            "ProgressBarUpdate();" +
                            "function GetXmlHttp(){" +
                            "var xmlhttp=false;" +
                            "if(window.XMLHttpRequest){" +
                            "xmlhttp=new XMLHttpRequest();" +
                            "} else if(window.ActiveXObject){" +
                            "try{" +
                            "xmlhttp=new ActiveXObject(\"Msxml2.XMLHTTP\");" +
                            "}catch(e){" +
                            "try{" +
                            "xmlhttp=new ActiveXObject(\"Microsoft.XMLHTTP\");" +
                            "}catch(E){" +
                            "xmlhttp=false;" +
                            "}" +
                            "}" +
                            "}" +
                            "return xmlhttp;" +
                            "}" +
                            "function PassAjaxResponseToFunction(url,callbackFunction,params){\n" +
                            "var xmlhttp=new GetXmlHttp();\n" +
                            "if(xmlhttp){\n" +
                            "try{\n" +
                            "xmlhttp.onreadystatechange=function(){\n" +
                            "if(xmlhttp && xmlhttp.readyState==4){\n" +
                            "if(xmlhttp.status==200){\n" +
                            "var response=xmlhttp.responseText;\n" +
                            "var functionToCall=callbackFunction+'(response,'+params+')';\n" +
                            "eval(functionToCall);\n" +
                            "} else {\n" +
                            "setTimeout(\"PassAjaxResponseToFunction('{CALLBACKURL}','DoUpdateCheck')\",1500);\n" +
                            "}\n" +
                            "}\n" +
                            "}\n" +
                            "xmlhttp.open('GET',url,true);\n" +
                            "xmlhttp.send(null);\n" +
                            "}catch(err){setTimeout(\"PassAjaxResponseToFunction('{CALLBACKURL}','DoUpdateCheck')\",1500);}\n" +
                            "}\n" +
                            "}" +
                            "function DoUpdateCheck(response){" +
                            "if(response=='0'){" +
                            "window.location.href='{FINISHURL}';" +
                            "} else {" +
                            "setTimeout(\"PassAjaxResponseToFunction('{CALLBACKURL}','DoUpdateCheck')\",1500);}}" +
                            "setTimeout(DoUpdateCheck, 75);\n" +
                            "// -->\n" +
                            "</script>").Replace("{CALLBACKURL}", "PellaLor.axd?sfh=" + UpdateInProgressHttpHandler.HANDLER_NAME + "&Check=1"))
                          .Replace("{FINISHURL}", "PellaLor.axd?sfh=" + UpdateInProgressHttpHandler.HANDLER_NAME + "&Finished=1");
                        context.Response.Write(page);
                    }
                }
            }
            // Skips the remaining pipeline events once the page or status text has been written.
            context.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// The handler keeps no per-request fields, so one instance may serve many requests.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return true;
            }
        }

    }
}
