/*
 * Serves the page shown while an update runs, and also answers the polling that this page sends. A
 * plain request renders an embedded HTML template with localized title and text, plus an inline
 * script that animates a bar and polls this same handler with Check=1 every 1.5 seconds. A "0"
 * reply sends the browser to the Finished=1 URL, which clears cached installation details and
 * redirects to the site root. Update state is read from SMTPAdministrationFactory.Current and the
 * shared CacheManager.IsUpdateInProgress flag. No per-request data is kept on the instance.
 */
using System;
using System.Web;
using System.Web.SessionState;

using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Platform;
using PellaLor.Common.Resources;
using PellaLor.SMTP.Administration.Resources.Text;

namespace PellaLor.SMTP.Administration.Controls.HttpHandler
{
    /// <summary>
    /// Handles a request for the update in progress web page.
    /// </summary>
    public sealed class UpdateInProgressHttpHandler : IHttpHandler
    {
        /// <summary>
        /// Handler name of the update in progress HTTP handler
        /// </summary>
        public const string HANDLER_NAME = "UpdateInProgressHttpHandler";

        /// <summary>
        /// Processes the request.
        /// </summary>
        /// <param name="context">The context.</param>
        public void ProcessRequest(HttpContext context)
        {
            // Handler not to be cached
            context.Response.Cache.SetCacheability(HttpCacheability.NoCache);

            // Check whether to check for finished status
            string check = context.Request.QueryString["Check"];

            // Polling branch. The body is a single character: "0" means the update is over
            // (finished or failed) and the page should move on, and "1" means keep waiting. The
            // page script compares the response text with '0'.
            if (check == "1")
            {
                // Starts as "1" so that any path not proven finished keeps the client polling.
                string output = "1";
                // Any exception while reading the update state is swallowed and answered with "1",
                // so the page retries on its next cycle instead of seeing an error.
                try
                {
                    // A failed update also ends the wait. The shared flag is reset here so that
                    // later checks and other code see no update in progress.
                    if (SMTPAdministrationFactory.Current.GetUpdateManagerState() == PellaLor.Common.Update.UpdateManagerStateEnum.FinishedFailed)
                    {
                        output = "0";
                        CacheManager.IsUpdateInProgress = false;
                    }
                    else
                    {
                        // When the update manager has not failed, the shared cache flag decides;
                        // once it is false the client is told to stop polling.
                        if (!CacheManager.IsUpdateInProgress)
                        {
                            output = "0";
                        }
                    }
                }
                catch { output = "1"; }

                context.Response.Write(output);
            }
            else if ((check = context.Request.QueryString["Finished"]) == "1")
            {
                // Reached from the page script after a "0" reply. Cached installation details are
                // dropped before the browser is sent to /default.aspx.
                CacheManager.ClearInstallationDetails();
                // Buffering keeps output unsent so the redirect headers can still be written.
                context.Response.Buffer = true;
                // Redirect with a single argument ends the response, so CompleteRequest at the end
                // of the method is not reached on this path.
                context.Response.Redirect("/default.aspx");
            }
            else
            {
                // Display branch. Lng selects the text language. A missing, empty or non-numeric
                // value falls back to 2057: for Lng=abc, TryParse fails and writes 0, and the next
                // check restores 2057.
                string LanguageIDString = context.Request.QueryString["Lng"];
                int LanguageID = 2057;
                if (String.IsNullOrEmpty(LanguageIDString) == false)
                {
                    // TryParse sets its out value to 0 on failure, which is why the default has to
                    // be assigned again.
                    if (Int32.TryParse(LanguageIDString, out LanguageID) == false)
                    {
                        LanguageID = 2057;
                    }
                }

                string template;
                // If the embedded template cannot be extracted, nothing is written and the
                // response body stays empty.
                if (ResourceExtractor.ExtractAssemblyResource("PellaLor.Common.Resources.Web.Pages.SimplePageTemplate.htm", out template, ResourceInfo.ResourceAssembly))
                {
                    // Both URLs are relative to the current page and reach this handler through
                    // the sfh parameter, which carries HANDLER_NAME.
                    string redirectUrl = "PellaLor.axd?sfh=" + UpdateInProgressHttpHandler.HANDLER_NAME + "&Finished=1";
                    string callbackUrl = "PellaLor.axd?sfh=" + UpdateInProgressHttpHandler.HANDLER_NAME + "&Check=1";

                    // Fills the brace placeholders: product name, version, localized title,
                    // description with a leading line break, and header image paths under the
                    // configured web resource path.
                    template = Functions.Replace(template, new IPair<string, string>[]
                    {
                        new Pair<string, string>("{PRODUCT_NAME}", "PellaLor Mail Gateway"),
                        new Pair<string, string>("{VERSION}", EnvironmentEx.ProductVersion),
                        new Pair<string, string>("{TITLE}", AdministrationUpdateTextResources.GetText(LanguageID, AdministrationUpdateTextResources.TextIDUpdateInProgress)),
                        new Pair<string, string>("{CONTENT}", "<br/>" + AdministrationUpdateTextResources.GetText(LanguageID, AdministrationUpdateTextResources.TextIDUpdateInProgressDescription)),
                        new Pair<string, string>("{PELLALOR_HEADER_LOGO}", PellaLor.Common.Configuration.WebResourcesPath + "Web/images/PellaLorHeaderLogo.jpg"),
                        new Pair<string, string>("{PELLALOR_HEADER_CURVES}", PellaLor.Common.Configuration.WebResourcesPath + "Web/images/PellaLorHeaderCurves.jpg"),
                        new Pair<string, string>("{PELLALOR_HEADER_BACKGROUND}", PellaLor.Common.Configuration.WebResourcesPath + "Web/images/HeaderBackground.jpg")
                    });


                    // Inserts the script at |PROGRESSBAR|. The 40px block moves 2px every 25ms
                    // inside a 400px box and reverses when its left edge goes below 0 or past 359.
                    // The first check runs after 75ms with no response, which is not '0', so it
                    // schedules a GET after 1500ms. Every non-"0" reply, non-200 status or
                    // exception reschedules another GET 1500ms later. {CALLBACKURL} is replaced
                    // inside the script text, while {FINISHURL} is replaced across the whole
                    // template afterwards.
                    template = template.Replace("|PROGRESSBAR|", @"<br/><br/><br/><br/>" + @"<script type=""text/javascript"">
<!--
var inc=2;function ProgressBarUpdate(){e=document.getElementById('progress');var pos=parseInt(e.style.left,10);if(pos<0 || pos>359){inc=-inc;}e.style.left=(pos+inc)+'px';setTimeout(ProgressBarUpdate,25);}document.write(""<div style='border:1px solid black;width:400px;height:10px;position:relative;'><div id='progress' style='position:relative;width:40px;height:10px;overflow:hidden;background-color:#369;left:0px;'></div></div>"");ProgressBarUpdate();function GetXmlHttp(){var xmlhttp=false;if(window.XMLHttpRequest){xmlhttp=new XMLHttpRequest();} else if(window.ActiveXObject){try{xmlhttp=new ActiveXObject(""Msxml2.XMLHTTP"");}catch(e){try{xmlhttp=new ActiveXObject(""Microsoft.XMLHTTP"");}catch(E){xmlhttp=false;}}}return xmlhttp;}function PassAjaxResponseToFunction(url,callbackFunction,params){
var xmlhttp=new GetXmlHttp();
if(xmlhttp){
try{
xmlhttp.onreadystatechange=function(){
if(xmlhttp && xmlhttp.readyState==4){
if(xmlhttp.status==200){
var response=xmlhttp.responseText;
var functionToCall=callbackFunction+'(response,'+params+')';
eval(functionToCall);
} else {
setTimeout(""PassAjaxResponseToFunction('{CALLBACKURL}','DoUpdateCheck')"",1500);
}
}
}
xmlhttp.open('GET',url,true);
xmlhttp.send(null);
}catch(err){setTimeout(""PassAjaxResponseToFunction('{CALLBACKURL}','DoUpdateCheck')"",1500);}
}
}function DoUpdateCheck(response){if(response=='0'){window.location.href='{FINISHURL}';} else {setTimeout(""PassAjaxResponseToFunction('{CALLBACKURL}','DoUpdateCheck')"",1500);}}setTimeout(DoUpdateCheck, 75);
// -->
</script>".Replace("{CALLBACKURL}", callbackUrl)).Replace("{FINISHURL}", redirectUrl);

                    context.Response.Write(template);
                }
            }

            // Skips the remaining pipeline events and goes straight to EndRequest once the output
            // is written.
            context.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Gets a value indicating whether another request can use the <see cref="T:System.Web.IHttpHandler"></see> instance.
        /// </summary>
        /// <value></value>
        /// <returns>true if the <see cref="T:System.Web.IHttpHandler"></see> instance is reusable; otherwise, false.</returns>
        public bool IsReusable
        {
            get
            {
                // The class has no instance fields, so one instance can serve every request.
                return true;
            }
        }

    }
}
