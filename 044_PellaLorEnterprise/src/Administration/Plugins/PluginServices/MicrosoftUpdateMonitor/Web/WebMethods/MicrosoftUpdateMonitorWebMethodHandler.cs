/*
 * Routes the update monitor's two administration web calls, "checknow" and "getwindowsupdates", to
 * the plugin service. The GUID given to the base constructor matches the dialog's module GUID.
 * ProcessRequestCallback takes the method name from the request context, checks that the caller is
 * a solution administrator, and then dispatches. CheckNow answers with an empty success, and
 * GetWindowsUpdates writes the service's update list as JSON. Unknown names and callers who are
 * not administrators both get Not_Found.
 */
using System;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Administration;
using PellaLor.Common.Web.Plugins.PluginServices;
using PellaLor.Enterprise.Platform.MicrosoftUpdate;
using PellaLor.Enterprise.Plugin.v1.Client.Service.MicrosoftUpdateMonitor;

namespace PellaLor.Enterprise.Administration.Plugins.PluginServices.MicrosoftUpdateMonitor.Web.WebMethods
{
    /// <summary>
    /// Represents the Microsoft update monitor web method handler.
    /// </summary>
    public sealed class MicrosoftUpdateMonitorWebMethodHandler<TREQUESTCONTEXT, TADMININTERACTION> : PluginServiceWebMethodHandler<TREQUESTCONTEXT, TADMININTERACTION>
		where TREQUESTCONTEXT : RequestHandlerContext
    	where TADMININTERACTION : IAdminInteraction
    {
		private const String METHOD_CHECKNOW = "checknow";
        private const String METHOD_GETWINDOWSUPDATES = "getwindowsupdates";
        
        private HttpErrorCodeEnum CheckNow(TREQUESTCONTEXT handlerContext)
        {
            // The invocation's return value is ignored, so the request always answers No_Content,
            // whatever the service does.
            PluginServiceMethodInvocation("CheckNow", false);

            return HttpErrorCodeEnum.No_Content;
        }
        
        private HttpErrorCodeEnum GetWindowsUpdates(TREQUESTCONTEXT handlerContext)
        {
			// The `as` cast leaves the variable null if the invocation returns anything other than
			// a WindowsUpdateEntryList.
			WindowsUpdateEntryList windowsUpdateEntryList = PluginServiceMethodInvocation("GetWindowsUpdates", true) as WindowsUpdateEntryList;

            return JSONHelper.OutputJSON(handlerContext, windowsUpdateEntryList);
        }
        
        public MicrosoftUpdateMonitorWebMethodHandler() : base(new Guid("{9B5994B5-E561-4740-A738-B9E69D5DD23B}")) {}
        
        public override String[] SupportedWebMethodNames
        {
            get
            {
                return new String[] { METHOD_CHECKNOW, METHOD_GETWINDOWSUPDATES };
            }
        }
        
        protected override HttpErrorCodeEnum ProcessRequestCallback(TREQUESTCONTEXT handlerContext)
        {
        	// The method name is everything after the first 32 characters of ContextName. A
        	// shorter name makes Substring throw ArgumentOutOfRangeException. The switch is
        	// case-sensitive, so "CheckNow" matches neither constant.
        	String moduleSubject = handlerContext.ContextName.Substring(32);
            switch(moduleSubject)
            {
            	case METHOD_CHECKNOW:
                	// A caller who is not an administrator falls through the break and gets
                	// Not_Found, so a refused call looks the same as an unknown method.
                	if(IsSolutionAdministrator(handlerContext)) return CheckNow(handlerContext);
                    break;
            	case METHOD_GETWINDOWSUPDATES:
					if(IsSolutionAdministrator(handlerContext)) return GetWindowsUpdates(handlerContext);
                	break;
            }
            
            return HttpErrorCodeEnum.Not_Found;
        }
        
        private Boolean IsSolutionAdministrator(TREQUESTCONTEXT handlerContext)
        {
            // Only the exact SolutionAdministrator security type passes this check.
            return handlerContext.UserSecurityType == SecurityTypeEnum.SolutionAdministrator;
        }
    }
}
