namespace PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.Web
{
    using PellaLor.Common.Plugin.v1.Client.Web.HttpHandler;
    using PellaLor.Common.Plugin.v1.Client.Web.Controls;
    
    /// <summary>
    /// Move to folder policy action url rewrite configuration.
    /// </summary>
    public struct MoveToFolderPolicyActionUrlRewriteConfig : IUrlRewriteConfig
    {
        #region Constants
        private static readonly string[] URL_REWRITE_LIST;

        static MoveToFolderPolicyActionUrlRewriteConfig()
        {
            // The lazy first group stops at the first "&p=", so a mailbox value containing that
            // text would be split wrongly.
            URL_REWRITE_LIST = new string[] { @"MoveToFolder/Browse.aspx\?u=(.*?)&p=(.*)" };
        }
        #endregion Constants


        #region Properties
        /// <summary>
        /// Gets the urls for rewrite.
        /// </summary>
        /// <value>The urls for rewrite.</value>
        public string[] UrlRewriteList
        {
            get { return URL_REWRITE_LIST; }
        }
        #endregion


        #region Methods
        /// <summary>
        /// Rewrites this url.
        /// </summary>
        /// <param name="rewriteIndex">Index of the rewrite.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns>Returns this url.</returns>
        public string RewriteUrl(int rewriteIndex, params string[] parameters)
        {
            // Only pattern 0 exists, and it has two capture groups (mailbox, rule), so any other
            // index or group count yields an empty string rather than a partial address.
            if (rewriteIndex == 0 && parameters.Length == 2)
            {
                // Captured values are appended as they stand, without encoding; the plugin page
                // address is assumed to already carry a query string, hence "&" rather than "?".
                return PluginPageControl.GetPluginPageUrl(new MoveToFolderPluginPageControl()) + "&u=" + parameters[0] + "&p=" + parameters[1];
            }
            else
            {
                return string.Empty;
            }
        }
        #endregion
    }
}
