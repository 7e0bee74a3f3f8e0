/*
 * Static helpers that pages and controls call for a per-visitor ID cookie, browser cache checks,
 * client script, control lookup and configuration. Most methods pass straight through to the
 * page's ClientScriptManager or to ConfigurationManager. FocusControl builds on
 * IsStartupScriptRegistered and RegisterStartupScript, and GetControlOnPage builds on
 * GetControlOnMasterPage. The only state comes from the current request and response.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Specialized;
using System.Configuration;
namespace PellaLor.Enterprise.Web.Controls
{
    /// <summary>capabilities for asp.net </summary>
    public class ASPNetHelper
    {
        /// <summary>private constructor</summary>
        private ASPNetHelper()
        {
        }

        /// <summary>get Session ID
        /// </summary>
        public static string SessionID
        {
            get
            {
                string rtn = null;
                // On a first visit the sfuid cookie is absent, so a new 36-character GUID in
                // format D is added to the response and returned. The browser sends it back on
                // later requests. No Expires is set, so the cookie lasts only for the browser
                // session.
                if( HttpContext.Current.Request.Cookies["sfuid"]==null )
                {
                    HttpCookie cki = new HttpCookie("sfuid",Guid.NewGuid().ToString("D"));
                    HttpContext.Current.Response.Cookies.Add(cki);
                    rtn = cki.Value;
                }
                else
                {
                    rtn = HttpContext.Current.Request.Cookies["sfuid"].Value;
                }
                return rtn;
            }
        }

        /// <summary>check if the client browser cached something already
        /// </summary>
        public static bool UseBrowserCachedResource(HttpContext context, string etag, int secondsInCache)
        {
            bool rtn = false;
            string modifyDate = context.Request.Headers["If-Modified-Since"];
            // A missing or empty If-Modified-Since header always gives false.
            if( modifyDate!=null && !String.Equals(modifyDate,"") )
            {
                // ParseExact with the 'r' pattern needs the RFC 1123 form and throws
                // FormatException on anything else. For a header of 10:00:00 GMT and
                // secondsInCache 600, the time test holds until 10:10:00 UTC. If-None-Match must
                // also equal etag exactly.
                rtn = DateTime.ParseExact(modifyDate,"r",null).AddSeconds(secondsInCache)>DateTime.UtcNow && String.Equals(context.Request.Headers["If-None-Match"],etag);
            }
            return rtn;
        }
        
        /// <summary>set focus
        /// </summary>
        public static void FocusControl( Control ctrl )
        {
            // The script runs at the end of the form and focuses the element whose id is the
            // control's ClientID, if that element exists. Because the key is fixed, the first
            // control passed for a page keeps the focus.
            if( !ASPNetHelper.IsStartupScriptRegistered(ctrl.Page,"SFCtrlFocus") )
            {
                ASPNetHelper.RegisterStartupScript(ctrl.Page,"SFCtrlFocus",@"<script language='javascript' type='text/javascript' >
<!--
function SFFocusCtrl(ctrlID) 
{
	var obj = document.getElementById(ctrlID);
	if( obj!=null )
		obj.focus();
}
SFFocusCtrl('" + ctrl.ClientID + @"');
// -->
</script>" );
            }
        }

        /// <summary>check if the startup script has been registered
        /// </summary>
        public static bool IsStartupScriptRegistered( Page page, string key )
        {
            return page.ClientScript.IsStartupScriptRegistered(key);
        }
        
        /// <summary>register startup script
        /// </summary>
        public static void RegisterStartupScript( Page page, string key, string script )
        {
            // ClientScriptManager ignores a second script registered with the same type and key.
            page.ClientScript.RegisterStartupScript(page.GetType(),key,script);
        }

        /// <summary>get a control on page with master page
        /// </summary>
        public static Control GetControlOnMasterPage( string ctrlID, Page page )
        {
            // Searches for ctrlID inside the first child of SFContainer. Controls[0] throws if
            // SFContainer has no children, and null comes back when SFContainer or ctrlID is not
            // found.
            Control ContainerCtrl = page.FindControl("SFContainer");
            if( ContainerCtrl!=null )
            {
                 ContainerCtrl = ContainerCtrl.Controls[0];
                 ContainerCtrl = ContainerCtrl.FindControl(ctrlID);
                 return ContainerCtrl;
            }
            return null;
        }

        /// <summary>get a control on page with master page
        /// </summary>
        public static Control GetControlOnPage( string ctrlID, Page page )
        {
            // Walks from SFContainer to its first child, then to Nobugform1 and MasterContent, and
            // finally looks for ctrlID. It returns null as soon as any step is missing.
            Control ContainerCtrl = GetControlOnMasterPage("Nobugform1",page);
            if( ContainerCtrl!=null )
            {
                 ContainerCtrl = ContainerCtrl.FindControl("MasterContent");
                 if( ContainerCtrl!=null )
                 {
                     return ContainerCtrl.FindControl(ctrlID);
                 }
            }
            return null;
        }
        
        /// <summary>register a hidden field    
        /// </summary>
        public static void RegisterHiddenField( Page page, string hiddenFieldName, string hiddenFieldInitialValue )
        {
            page.ClientScript.RegisterHiddenField(hiddenFieldName,hiddenFieldInitialValue);
        }
        
        /// <summary>register post back event fire on client-side
        /// </summary>
        public static string GetPostBackEventReference( Page page, Control ctrl, string argument )
        {
            return page.ClientScript.GetPostBackEventReference(ctrl,argument);
        }
        
        /// <summary>get PostBackEventReference
        /// </summary>
        public static string GetPostBackEventReference( Page page, Control ctrl )
        {
            // The control's own ID becomes the postback argument, so a control with a null ID
            // throws NullReferenceException.
            return GetPostBackEventReference(page,ctrl,ctrl.ID.ToString());
        }

        /// <summary>check if the client script has been registered
        /// </summary>
        public static bool IsClientScriptBlockRegistered( Page page, string key )
        {
            return page.ClientScript.IsClientScriptBlockRegistered(key);
        }

        /// <summary>register client script and submit to client-side
        /// </summary>
        public static void RegisterClientScriptBlock( Page page, string key, string script )
        {
            page.ClientScript.RegisterClientScriptBlock(page.GetType(),key,script);
        }
        
        /// <summary>register default button when user press enter key
        /// </summary>
        public static void RegisterDefaultButton(WebControl ctrl,string defaultButtonID)
        {
            // On Enter (key code 13, read from event.which or event.keyCode) the handler looks up
            // defaultButtonID. If that element has no click method and sits inside an A element, a
            // href containing javascript: is run after its first 11 characters are dropped, and
            // any other href is navigated to. Otherwise click() is called. Returning false cancels
            // the Enter key's own action, while other keys or a missing element return true.
            ctrl.Attributes.Add("onkeydown","if(event.which || event.keyCode){if(event.which==13 || event.keyCode==13){var obj=document.getElementById('" + defaultButtonID + "');if( obj!=null ){if(obj.click==null && obj.parentNode.nodeName=='A'){var code=obj.parentNode.href;if(code.toLowerCase().indexOf('javascript:')!=-1) eval(code.slice(11)); else location.href=code;} else obj.click();return false;}}}return true;");
        }

        /// <summary>get web config section
        /// </summary>
        public static object GetWebConfigSection( String sectionName )
        {
            // Returns null when the section is not declared in configuration.
            return ConfigurationManager.GetSection(sectionName);
        }

        /// <summary>get appSettings on web config
        /// </summary>
        public static NameValueCollection AppSettings
        {
            get
            {
                return ConfigurationManager.AppSettings;
            }
        }
    }
}
