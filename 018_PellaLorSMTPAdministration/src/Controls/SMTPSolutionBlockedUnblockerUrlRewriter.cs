/*
 * Maps the public UnblockSolution.aspx address to the internal URL of the unblocker plugin page,
 * for the plugin URL-rewrite framework. The index passed to RewriteUrl is a position in
 * UrlRewriteList.
 */
using System;
using System.Web;
using System.Web.UI;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1.Client.Web.HttpHandler;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;

namespace PellaLor.SMTP.Administration.Controls
{
    /// <summary>
    /// PellaLor Mail Gateway administration plugin URL rewritter
    /// </summary>
    public sealed class SMTPSolutionBlockedUnblockerUrlRewriter : IUrlRewriteConfig
    {
        #region Members
                    
        /// <summary>
        /// List of URLs that should be rewritten.
        /// </summary>
        private static readonly string[] URL_REWRITE_LIST = new string[] { "UnblockSolution.aspx" };

        /// <summary>
        /// Gets the list of URLs this plugin wants to rewrite to an internal page.
        /// </summary>
        /// <value>The url rewrite list.</value>
        public string[] UrlRewriteList
        {
            // Returns the same static array every time, so changing an element changes the list
            // for every caller.
            get { return URL_REWRITE_LIST; }
        }
        #endregion

        #region Public Methods
       
        /// <summary>
        /// URL rewriting utility function for PellaLor Managed Plugins. The function rewrites
        /// incoming requested URL to an internal page in the specified manner
        /// </summary>
        /// <param name="rewriteIndex">Index of the rewrite.</param>
        /// <param name="parameters">The parameters to use in the redirection</param>
        /// <returns>The URL to redirect to, empty string if an error occurred.</returns>
        public string RewriteUrl(int rewriteIndex, params string[] parameters)
        {            
            // Index 0 corresponds to "UnblockSolution.aspx" in URL_REWRITE_LIST. The parameters
            // are not used.
            switch (rewriteIndex)
            {                
                //UnblockSolution.aspx
                case 0:
                    // A fresh control instance is created only so that its plugin URL can be
                    // computed.
                    return PluginPageControl.GetPluginPageUrl(new SMTPSolutionBlockedUnblockerPluginPageControl());                    
            }

            // Any index other than 0 yields an empty string.
            return String.Empty;
        }
        #endregion
    }
}
