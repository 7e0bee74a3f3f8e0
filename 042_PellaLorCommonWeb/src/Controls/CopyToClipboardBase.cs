using System;
using System.Linq;
using System.Web.UI;

using PellaLor.Common.Plugin.v1.Client.Web.HttpHandler;
using PellaLor.Common.Resources;

namespace PellaLor.Common.Web.Controls
{
    /// <summary>
    /// Provides a generic base class for controls that copy value to the clipboard.
    /// </summary>
    /// <typeparam name="TControl">Type of control that acts as the copy button.</typeparam>
    public abstract class CopyToClipboardBase<TControl> : BaseControl
    {
        /// <summary>
        /// Null until ControlToCopyFrom is set; OnPreRender reads its ClientID, so the property
        /// must be assigned before prerender.
        /// </summary>
        private Control _controlToCopyFrom;

        /// <summary>
        /// Gets the client ID of the copy button.
        /// </summary>
        protected abstract string CopyButtonClientID
        {
            get;
        }

        /// <summary>
        /// Sets the control from which the value is copied.
        /// </summary>
        public Control ControlToCopyFrom
        {
            set { this._controlToCopyFrom = value; }
        }

        /// <inherit />
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            BaseHeaderCtrl header = ASPNetHelper.GetHeaderControl(this.Page);

            // Keyed by a fixed identifier, so several copy controls on one page add the script
            // source only once.
            header.AddJavaScriptSource(
                key: "ZeroClipboardJS",
                url: ResourceExtractionHttpHandler.BuildResourceUrl("PellaLor.Common.Resources.Web.Scripts.JavaScript.ZeroClipboard.ZeroClipboard.min.js", "text/javascript", ResourceInfo.ResourceAssembly));

            // The button stays hidden until the clipboard client reports ready, so it is never
            // shown unusable; for ExImageButton the parent element is hidden instead of the button
            // itself.
            string script = "<script type=\"text/javascript\">\n<!--\njQuery(document).ready(function(){" +
    (typeof(TControl) == typeof(ExImageButton) ? "jQuery(\'#" + this.CopyButtonClientID + "\').parent().hide();" : "jQuery(\'#" + this.CopyButtonClientID + "\').hide();") +
"ZeroClipboard.config({swfPath:'/" + ResourceExtractionHttpHandler.BuildResourceUrl("PellaLor.Common.Resources.Web.Scripts.JavaScript.ZeroClipboard.ZeroClipboard.swf", "application/x-shockwave-flash", ResourceInfo.ResourceAssembly) + "',debug:false,forceHandCursor:true});" +
"var zcClient = new ZeroClipboard(jQuery('#" + this.CopyButtonClientID + "'));" +
"zcClient.on('ready',function(client){" +
    (typeof(TControl) == typeof(ExImageButton) ? "jQuery(\'#" + this.CopyButtonClientID + "\').parent().show();" : "jQuery(\'#" + this.CopyButtonClientID + "\').show();") +
"});" +
"zcClient.on('copy', function(e){var clipboard=e.clipboardData;clipboard.setData('text/plain',jQuery('#" + this._controlToCopyFrom.ClientID + "').val());});});\n// -->\n</script>";
            // Key includes this control's ClientID so each instance registers its own block rather
            // than the first one winning.
            ASPNetHelper.RegisterClientScriptBlock(this.Page, "ZeroClipboardJS" + this.ClientID, script);
        }
    }
}
