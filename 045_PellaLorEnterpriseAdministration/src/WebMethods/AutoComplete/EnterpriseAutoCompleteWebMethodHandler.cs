/*
 * Answers the mailbox auto-complete web method with every user of the request's usergroup as a
 * JSON array. The user list is fetched once per HTTP request and kept in the context items, so the
 * ETag computed in GetBrowserCacheValues and the body written by AutoCompleteMailbox come from the
 * same cache entry. Requests whose context name is not the supported method get Not_Found.
 */
namespace PellaLor.Enterprise.Administration.WebMethods.AutoComplete
{
    #region Namespace using directives

    using PellaLor.Common.Net.Http;
    using PellaLor.Common.Plugin.v1.UserDirectory;
    using PellaLor.Common.Web;
    using PellaLor.Enterprise.Administration.Controls;
    using PellaLor.Enterprise.Administration.WebMethods.AutoComplete.JSON;

    #endregion


    /// <summary>
    /// Request handler for the mailbox auto-complete web method.
    /// </summary>
    internal sealed class EnterpriseAutoCompleteWebMethodHandler : EnterpriseWebMethodRequestHandler
    {
        #region Constants
        private const int BROWSER_CACHE_TIME_SECONDS = int.MinValue;

        private const string METHOD_AUTOCOMPLETE_MAILBOX = "autocompletemailbox";
        #endregion Constants

        #region Private Members

        private static HttpErrorCodeEnum AutoCompleteMailbox(EnterpriseWebMethodContext handlerContext)
        {
            // No request value narrows the list, so all users of the context's usergroup are
            // serialized.
            PluginUserList list = GetUserList(handlerContext).Data.GetUsergroupUsers(handlerContext.UsergroupID);
            return JSONHelper.OutputJSON(handlerContext, ConvertPluginUserList(list));
        }

        private static AutoCompleteMailboxResult[] ConvertPluginUserList(PluginUserList list)
        {
            int count = list.Count;
            AutoCompleteMailboxResult[] results = new AutoCompleteMailboxResult[count];
            // Produces one result per user in list order, and an empty list yields an empty array.
            for(int i = 0; i != count; i++)
            {
                results[i] = new AutoCompleteMailboxResult(list[i]);
            }
            return results;
        }

        #endregion Private Members

        #region EnterpriseWebMethodRequestHandler overrides

        public override string[] SupportedWebMethodNames
        {
            get
            {
                return new string[]
                {
                    METHOD_AUTOCOMPLETE_MAILBOX
                };
            }
        }

        protected override bool SupportsCaching
        {
            get
            {
                return true;
            }
        }

        protected override void GetBrowserCacheValues(EnterpriseWebMethodContext handlerContext, out string etag, out int secondsInCache)
        {
            secondsInCache = BROWSER_CACHE_TIME_SECONDS;

            // The ETag combines the cache entry's version number, the cid request value (or [NONE]
            // when it is absent) and the usergroup id, so a change in any of them produces a new
            // tag.
            etag
               = new EtagBuilder(GetUserList(handlerContext).VersionNumber)
               .Append(handlerContext.GetRequestValue("cid", "[NONE]"))
               .Append(handlerContext.UsergroupID)
               .ToString();
        }

        private static EnterpriseCacheManager.VersionNumberedCacheEntry<PluginUserList> GetUserList(EnterpriseWebMethodContext handlerContext)
        {
            // Items lives for one request only, so a later request fetches the versioned list
            // again. The key must stay identical at both places it is used here.
            EnterpriseCacheManager.VersionNumberedCacheEntry<PluginUserList> list = handlerContext.Context.Items["UsergroupUserList"] as EnterpriseCacheManager.VersionNumberedCacheEntry<PluginUserList>;
            if (list == null)
            {
                list = EnterpriseCacheManager.GetVersionedUserList(true);
                handlerContext.Context.Items["UsergroupUserList"] = list;
            }
            return list;
        }

        protected override HttpErrorCodeEnum ProcessRequestCallback(EnterpriseWebMethodContext handlerContext)
        {
            switch(handlerContext.ContextName)
            {
                // DetermineMethodName lowercases the URL segment, which is why this lowercase
                // constant also matches mixed-case URLs.
                case METHOD_AUTOCOMPLETE_MAILBOX:
                    return AutoCompleteMailbox(handlerContext);
            }
            return HttpErrorCodeEnum.Not_Found;
        }

        #endregion EnterpriseWebMethodRequestHandler overrides
    }
}
