#define DEBUG_TRACE
#define TRACE
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace PellaLor.Enterprise.Web.Controls
{
	#region Description
	/// <summary>
	/// Contains some wrapped methodes for accessing ASP.Net objects
	/// </summary>
	#endregion
	public class ASPNetHelper
	{

		#region Constructor
		/// <summary>
		/// Private so the class is used only through its static members.
		/// </summary>
		private ASPNetHelper()
		{}
		#endregion
		
		#region Properties

		#region Description
		/// <summary>
		/// gets the session ID
		/// </summary>
		#endregion
		public static String SessionID
		{
			// Throws when the current request has no session state.
			get { return HttpContext.Current.Session.SessionID; }
		}

		#endregion
		
		#region Methodes

		#region Description
		/// <summary>
		/// Determines whether the browser cached version of the resource should be used, or if the rescource should be served from the server. 
		/// </summary>
		/// <param name="context">HTTPContext object</param>
		/// <param name="etag">The Uniqe ID from a previous version of this resource</param>
		/// <param name="secondsInCache">The number of seconds that stuff is in cache <br>This means that if we have A browser Cached response we dont have to check every resource Request</param>
		/// <returns>true if the browser cached version of the page should be used</returns>
		#endregion
		public static bool UseBrowserCachedResource(HttpContext context, string etag, int secondsInCache)
		{
			bool useCachedResource = false;  
			
			string ifModifiedSince = context.Request.Headers["If-Modified-Since"]; 
			
			// A missing or empty If-Modified-Since never reaches the parse and always means "serve
			// from server".
			if ((ifModifiedSince != null) && (!String.Equals(ifModifiedSince, "")))
			{
				// The header must parse as an RFC1123 date ("r"); otherwise the resource is
				// served from server. Both must hold: the header time plus secondsInCache is later
				// than UtcNow, and If-None-Match equals etag exactly (ordinal, case-sensitive).
				// For example, a header of 10:00:00 GMT with secondsInCache 300 stays cached until
				// 10:05:00 UTC.
				try
				{
					useCachedResource = DateTime.ParseExact(ifModifiedSince, "r", null).AddSeconds(secondsInCache) > DateTime.UtcNow && String.Equals(context.Request.Headers["If-None-Match"], etag); 
				}
				catch (FormatException)
				{
					useCachedResource = false;
				}
			}
			return useCachedResource;
		}

		#region Description
		/// <summary>
		/// Focus a web control 
		/// </summary>
		/// <param name="ctrl">web control</param>
		#endregion
		public static void FocusControl(Control ctrl)
		{
			// The key is fixed, so only the first control focused in a request gets focus; later
			// calls do nothing.
			if(!ASPNetHelper.IsStartupScriptRegistered(ctrl.Page,"SFCtrlFocus"))
			{
				// The startup script runs after the form's elements are rendered, and it checks
				// for null, so a missing element is ignored.
				RegisterStartupScript(ctrl.Page,"SFCtrlFocus","<script language='javascript' type='text/javascript' >\r\n<!--\r\nfunction SFFocusCtrl(ctrlID) \r\n{\r\n\tvar obj = document.getElementById(ctrlID);\r\n\tif( obj!=null )\r\n\t\tobj.focus();\r\n}\r\nSFFocusCtrl('" + ctrl.ClientID + "');\r\n// -->\r\n</script>");
			}			
		}

		#region Description
		/// <summary>
		/// IsStartupScriptRegistered method of page object
		/// </summary>
		/// <param name="page">Page object</param>
		/// <param name="key">unique startup script key</param>
		/// <returns>true, if script is registered</returns>
		#endregion
		public static bool IsStartupScriptRegistered(Page page, string key)
		{
			return page.IsStartupScriptRegistered(key);
		}

		#region Description
		/// <summary>
		/// RegisterStartupScript method of page object
		/// </summary>
		/// <param name="page">Page object</param>
		/// <param name="key">key of the startup script</param>
		/// <param name="script">script body</param>
		#endregion
		public static void RegisterStartupScript(Page page, string key,string script)
		{
			page.RegisterStartupScript(key,script);
		}

		#region Description
		/// <summary>
		/// Method for getting a web control on master petag
		/// </summary>
		/// <param name="ctrlID">web control id</param>
		/// <param name="page">Page object</param>
		/// <returns>Web control</returns>
		#endregion
		public static Control GetControlOnMasterPage(string ctrlID, Page page)
		{
			Control ctrl = page.FindControl("SFContainer");
			
			// A page without an SFContainer control yields null rather than throwing.
			if(ctrl != null)
			{
				// Throws ArgumentOutOfRangeException if SFContainer has no children; only its
				// first child is searched.
				ctrl = ctrl.Controls[0]; // the client's first control should be the from.
				ctrl = ctrl.FindControl(ctrlID);
				return ctrl;
			}
			return null;
		}

		#region Description
		/// <summary>
		/// Method for getting a web control on page
		/// </summary>
		/// <param name="ctrlID">web control id</param>
		/// <param name="page">Page object</param>
		/// <returns>Web control</returns>
		#endregion
		public static Control GetControlOnPage(string ctrlID, Page page)
		{
			// First find the form,
			// then find the mastercontenttag
			// in this finally find the actual control

			Control ctrl = GetControlOnMasterPage("Nobugform1", page);
			if (ctrl !=null)
			{
				ctrl = ctrl.FindControl("MasterContent");
				if (ctrl !=null)
				{
					return ctrl.FindControl(ctrlID);
				}
			}

			return null;
		}
	
		#region Description
		/// <summary>
		/// RegisterHiddenField method of page object
		/// </summary>
		/// <param name="page">Page object</param>
		/// <param name="hiddenFieldName">hidden field name (id)</param>
		/// <param name="hiddenFieldInitialValue">inital value</param>
		#endregion
		public static void RegisterHiddenField(Page page, string hiddenFieldName, string hiddenFieldInitialValue)		
		{
			page.RegisterHiddenField(hiddenFieldName,hiddenFieldInitialValue);
		}

		#region Description
		/// <summary>
		/// GetPostBackEventReference method of page object
		/// </summary>
		/// <param name="page">Page object</param>
		/// <param name="ctrl">control</param>
		/// <param name="argument">event argument</param>
		/// <returns>post back script</returns>
		#endregion
		public static string GetPostBackEventReference(Page page, System.Web.UI.Control ctrl, string argument)
		{
			return page.GetPostBackEventReference(ctrl,argument);
		}

		#region Description
		/// <summary>
		/// GetPostBackEventReference method of page object
		/// </summary>
		/// <param name="page">Page object</param>
		/// <param name="ctrl">control</param>
		/// <returns>post back script</returns>
		#endregion
		public static string GetPostBackEventReference(Page page, System.Web.UI.Control ctrl)
		{
			return page.GetPostBackEventReference(ctrl);
		}

		#region Description
		/// <summary>
		/// IsClientScriptBlockRegistered method of page object
		/// </summary>
		/// <param name="page">Page object</param>
		/// <param name="key">unique script key</param>
		/// <returns>true, if script is registered</returns>
		#endregion
		public static bool IsClientScriptBlockRegistered(Page page, string key)
		{
			return page.IsClientScriptBlockRegistered(key);
		}

		#region Description
		/// <summary>
		/// RegisterClientScriptBlock method of page object
		/// </summary>
		/// <param name="page">Page object</param>
		/// <param name="key">key of the startup script</param>
		/// <param name="script">script body</param>
		#endregion
		public static void RegisterClientScriptBlock(Page page, string key, string script)
		{
			page.RegisterClientScriptBlock(key,script);
		}

		#region Description
		/// <summary>
		/// Registers a button as a default button on a client script block for a web control <br />
		/// This means that if a user presses the key of the control a click on the specified button id will be performed
		/// </summary>
		/// <param name="ctrl">The web control which gets the client script block</param>
		/// <param name="defaultButtonID">The id of the button to be pressed when enter is pressing inside the control</param>
		#endregion
		public static void RegisterDefaultButton(WebControl ctrl, string defaultButtonID)
		{
			// Runs only on key code 13 (Enter); "which" and "keyCode" cover both browser event
			// models. If the button has no click method but sits inside an anchor, the anchor's
			// href is run instead: the text after the 11-character "javascript:" prefix is
			// evaluated, otherwise the browser navigates to it. Returning false stops Enter's
			// default form submit. defaultButtonID must be the client-side ID, and it ends up
			// inside a single-quoted script literal.
			ctrl.Attributes.Add("onkeydown","if(event.which || event.keyCode){if(event.which==13 || event.keyCode==13){var obj=document.getElementById('" + defaultButtonID  + "');if( obj!=null ){if(obj.click==null && obj.parentNode.nodeName=='A'){var code=obj.parentNode.href;if(code.toLowerCase().indexOf('javascript:')!=-1) eval(code.slice(11)); else location.href=code;} else obj.click();return false;}}}return true;");
		}

		#region Description
		/// <summary>
		/// Loads a section from the web config file. 
		/// The section name specified the XML element name inside the configuration element
		/// </summary>
		/// <param name="sectionName">Name of section to get</param>
		/// <returns>The configuration for the specified section</returns>
		#endregion
		public static object GetWebConfigSection(string sectionName)
		{
			return ConfigurationSettings.GetConfig(sectionName);
		}

		#region Description
		/// <summary>
		/// Gets the application settings collection
		/// </summary>
		#endregion
		public static NameValueCollection AppSettings
		{
			get	{return ConfigurationSettings.AppSettings;}
		}
		
		#endregion
	}
}
