using System;
using System.Collections.Generic;
using System.Text;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Plugins.PluginServices;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Administration.WebMethods;
using PellaLor.Exchange.Administration.Plugins.PluginServices.ExtendedSMTPFiltering.Web.JSON;
using PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService;
using CatchAllGridDataRequest=PellaLor.Exchange.Administration.Plugins.PluginServices.ExtendedSMTPFiltering.Web.JSON.CatchAllGridDataRequest;
// the request of the dynamic addressing grid, under the name the handler gives it
using ExtendedSMTPFilteringDynamicAddressingGridDataRequest=PellaLor.Exchange.Administration.Plugins.PluginServices.ExtendedSMTPFiltering.Web.JSON.DynamicAddressingGridDataRequest;
using PellaLor.Common.Web.Administration;

namespace PellaLor.Exchange.Administration.Plugins.PluginServices.ExtendedSMTPFiltering.Web.WebMethods
{
    /// <summary>
    /// Defines the web methods of the administration console.
    /// </summary>
    /// <remarks>
    /// Failures within web methods are handled with exceptions. The callsite of a web method (i.e.: the Ajax
    /// server handler) must handle such exceptions as an error occured during the invocation of a web method
    /// and the returned information may be invalid or incomplete. So when an exception is caught, it should
    /// be checked first and changes based upon its result should be applied after that. The exception also
    /// carries a error descirptor string as well that may contain a plausible error message. If such a message
    /// is specified, it is recommended to show to the user as it may contain the reason of the error.
    /// </remarks>
    public sealed class ExtendedSMTPFilteringPluginServiceWebMethodHandler<TREQUESTCONTEXT, TADMININTERACTION> : PluginServiceWebMethodHandler<TREQUESTCONTEXT, TADMININTERACTION>
	    where TREQUESTCONTEXT : EnterpriseWebMethodContext
	    where TADMININTERACTION : IAdminInteraction
	{
		#region CONSTANTS

		/// <summary>
		/// The three method name constants are the wire names that clients send; they must match
		/// the entries returned by SupportedWebMethodNames exactly.
		/// </summary>
		private const string METHOD_GET_DYNAMIC_ADDRESSING_DATA = "getdynamicaddressingdata";
		private const string METHOD_GET_CATCH_ALL_DATA = "getcatchalldata";
		private const string METHOD_VALIDATE_REGEX = "validateregex";

		#endregion CONSTANTS

		#region CONSTRUCTORS

		/// <summary>
		/// Initializes a new instance of the <see cref="ExtendedSMTPFilteringPluginServiceWebMethodHandler{TREQUESTCONTEXT, TADMININTERACTION}"/> class.
		/// </summary>
		public ExtendedSMTPFilteringPluginServiceWebMethodHandler()
			: base(ExtendedSMTPFilteringServiceConstants.MODULE_GUID)
		{
		}

		#endregion CONSTRUCTORS

		#region PROPERTIES

		/// <summary>
		/// Gets the names of the web methods handled by this instance.
		/// </summary>
		public override string[] SupportedWebMethodNames
		{
			get { return new[] { METHOD_GET_DYNAMIC_ADDRESSING_DATA, METHOD_GET_CATCH_ALL_DATA, METHOD_VALIDATE_REGEX }; }
		}

		/// <summary>
		/// Gets a value indicating whether the web methods require an authenticated user.
		/// </summary>
		public override bool RequiresAuthentication
		{
			get { return true; }
		}

		#endregion PROPERTIES

		#region METHODS

		/// <summary>
		/// Handles the <see cref="METHOD_GET_DYNAMIC_ADDRESSING_DATA"/> web method.
		/// </summary>
		private HttpErrorCodeEnum GetDynamicAddressingData(TREQUESTCONTEXT handlerContext)
		{
            ExtendedSMTPFilteringDynamicAddressingGridDataRequest gridDataRequest = DynamicAddressingGridDataRequest.Create<ExtendedSMTPFilteringDynamicAddressingGridDataRequest>(handlerContext);

            // ForceRefresh inverts into the cache flag, so a request that does not ask for a
            // refresh reads the cached user list.
            bool useCachedUserList = !gridDataRequest.ForceRefresh;

            // Collects the unique user IDs so the user directory is queried once for the whole
            // request rather than once per row.
            var list = new List<Guid>(gridDataRequest.WildcardAddressInfoList.Count);

            foreach (var item in gridDataRequest.WildcardAddressInfoList)
            {
                list.Add(item.UniqueUserID);
            }

            List<DynamicAddressingGridData> dynamicAddressingGridData = new List<DynamicAddressingGridData>();
            // Only users that the directory still resolves produce a row; an ID with no matching
            // user is dropped silently, so the grid can hold fewer rows than the request listed.
            foreach (var pluginUser in EnterpriseCacheManager.GetUserList(useCachedUserList).GetUniqueIDUsers(list))
            {
                // The inner scan stops at the first entry with a matching ID, so if the request
                // repeats an ID, only its first entry's settings are paired with the user.
                foreach (var item in gridDataRequest.WildcardAddressInfoList)
                {
                    if (item.UniqueUserID == pluginUser.UniqueID)
                    {
                        dynamicAddressingGridData.Add(new DynamicAddressingGridData(pluginUser, item));
                        break;
                    }
                }
            }

            return JSONHelper.OutputJSON(handlerContext, DynamicAddressingGridDataResponse.Create(dynamicAddressingGridData, gridDataRequest));
		}

        /// <summary>
        /// Handles the catch-all data method the same way as the wildcard grid: it resolves the
        /// listed mailboxes against the user list and drops any ID that no longer resolves.
        /// </summary>
        private HttpErrorCodeEnum GetCatchAllData(TREQUESTCONTEXT handlerContext)
        {
            CatchAllGridDataRequest gridDataRequest = CatchAllGridDataRequest.Create<CatchAllGridDataRequest>(handlerContext);

            bool useCachedUserList = !gridDataRequest.ForceRefresh;

            var list = new List<Guid>(gridDataRequest.CatchAllMailboxInfoList.Count);

            foreach (var item in gridDataRequest.CatchAllMailboxInfoList)
            {
                list.Add(item.UniqueUserID);
            }

            List<CatchAllGridData> catchAllGridData = new List<CatchAllGridData>();
            foreach (var pluginUser in EnterpriseCacheManager.GetUserList(useCachedUserList).GetUniqueIDUsers(list))
            {
                foreach (var item in gridDataRequest.CatchAllMailboxInfoList)
                {
                    if (item.UniqueUserID == pluginUser.UniqueID)
                    {
                        // The break keeps one row per resolved user even when the request lists
                        // the same mailbox twice.
                        catchAllGridData.Add(new CatchAllGridData(pluginUser, item));
                        break;
                    }
                }
            }

            return JSONHelper.OutputJSON(handlerContext, CatchAllGridDataResponse.Create(catchAllGridData, gridDataRequest));
        }

        /// <summary>
        /// Converts the specified wildcard address to lower case while leaving the content of bracketed sections unchanged.
        /// </summary>
        private static string LowerCaseWildcardAddress(string wildcardAddress)
        {
            // Lower-cases everything outside square brackets and copies bracketed text verbatim,
            // so "A[B]C" becomes "a[B]c". An unclosed '[' leaves the rest of the string unchanged.
            StringBuilder result = new StringBuilder(wildcardAddress.Length);
            bool withinBrackets = false;

            foreach (char character in wildcardAddress)
            {
                if (withinBrackets)
                {
                    // The closing ']' is appended while the flag is still being cleared, so the
                    // bracket itself is copied and the characters after it are lower-cased again.
                    withinBrackets = character != ']';
                    result.Append(character);
                }
                else if (character == '[')
                {
                    withinBrackets = true;
                    result.Append(character);
                }
                else
                {
                    result.Append(char.ToLowerInvariant(character));
                }
            }

            return result.ToString();
        }
        /// <summary>
        /// Dispatches the web method named by the request to its handler.
        /// </summary>
        protected override HttpErrorCodeEnum ProcessRequestCallback(TREQUESTCONTEXT handlerContext)
        {
            switch (handlerContext.ContextName)
            {
                case METHOD_GET_DYNAMIC_ADDRESSING_DATA:
                    return GetDynamicAddressingData(handlerContext);
                case METHOD_GET_CATCH_ALL_DATA:
                    return GetCatchAllData(handlerContext);
            }
            return HttpErrorCodeEnum.Not_Found;
        }

        #endregion METHODS
    }
}
