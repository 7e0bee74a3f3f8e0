/*
 * Rewrites requests for ExtendMailboxCount.aspx to the product keys administration page, adding a
 * query-string parameter whose value is generated when the type is first initialized.
 */
using System;
using PellaLor.Common.Plugin.v1.Client.Web.HttpHandler;

namespace PellaLor.Enterprise.Administration.Controls.HttpModule
{
    public sealed class EnterpriseExtendMailboxCountUrlRewriter : IUrlRewriteConfig
    {
        internal const string EXTEND_MAILBOX_COUNT_QUERYSTRING_PARAMETER_NAME = "EMC";
        /// <summary>
        /// A new GUID each time the type is initialized, so the value differs between application
        /// domains and across restarts.
        /// </summary>
        internal static readonly string EXTEND_MAILBOX_COUNT_QUERYSTRING_PARAMETER_VALUE = Guid.NewGuid().ToString("D");

        readonly string[] URL_REWRITE_LIST = new[]
                                                     {
                                                         "ExtendMailboxCount.aspx"
                                                     };

        #region Implementation of IUrlRewriteConfig
        public string[] UrlRewriteList
        {
            get { return URL_REWRITE_LIST; }
        }

        /// <summary>
        /// Ignores rewriteIndex and parameters, so every listed entry rewrites to the same URL.
        /// </summary>
        public string RewriteUrl(int rewriteIndex, params string[] parameters)
        {
            return "AdministrationProductKeys.aspx?" + 
                EXTEND_MAILBOX_COUNT_QUERYSTRING_PARAMETER_NAME + "=" +
                EXTEND_MAILBOX_COUNT_QUERYSTRING_PARAMETER_VALUE;
        }
        #endregion
    }
}
