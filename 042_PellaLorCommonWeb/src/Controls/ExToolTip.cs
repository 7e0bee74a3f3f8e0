using System;
using System.Security.Permissions;
using PellaLor.Common.Plugin.v1.Client.Web.HttpHandler;
using PellaLor.Common.Resources;
using PellaLor.Common.Web;
using PellaLor.Common;

namespace PellaLor.Common.Web.Controls
{
    /// <summary>
    /// Custom web control. Implements the jQuery Cluetip tooltip.
    /// </summary>
    public sealed class ExToolTip : System.Web.UI.Control
    {
        #region Constants
        /// <summary>
        /// Despite the name, this value is used as milliseconds by DelayMilliseconds and the
        /// hoverIntent interval.
        /// </summary>
        const int DEFAULT_DELAY_SECONDS = 50;
        #endregion

        #region Data members
        string _toolTip;
        string _title;
        string _toolTipCtrlClientID;
        #endregion

        #region Constructor
        public ExToolTip()
        {
        }
        #endregion

        #region Properties
        #region Config
        /// <summary>
        /// Resolved on every access; it is placed inside the shared init script as the close-button
        /// image.
        /// </summary>
        private static string IMAGE_CLOSE_URL
        {
            get { return ASPNetHelper.GetSolutionWebImage("modalclose.png"); }
        }
        #endregion
        /// <summary>
        /// Defaults to false, if sticky=true, then you also get the ‘close’ button
        /// next to the tooltip title and the cluetip will remain open for as long 
        /// as the cursor is over it (rather than disappearing when you hover out). 
        /// This allows mouse access to any links in the cluetip, and requires a 
        /// separate semi-transparent close button image to be included in the correct
        /// directory.
        /// </summary>
        public bool Sticky
        {
            get 
            {
                object tmpValue = ViewState["Sticky"];
                // A missing ViewState entry reads as false.
                return (tmpValue != null && Convert.ToBoolean(tmpValue));
            }
            set
            {
                ViewState["Sticky"] = value;
            }
        }

        /// <summary>
        /// The actual tooltip text. This text will popup after a user
        /// does a rollover event on the controller specified in 
        /// ToolTipControlClientID property.
        /// </summary>
        public string ToolTip
        {
            get
            {
                // The field caches the ViewState value; assigning null makes the next read go back
                // to ViewState.
                if (_toolTip == null)
                {
                    _toolTip = ViewState["ToolTip"] as string;
                }
                return _toolTip;
            }
            set
            {
                ViewState["ToolTip"] = _toolTip = value;
            }
        }

        /// <summary>
        /// Is the description in tooltip in the top header. Please note this can also
        /// be used as a dynamic string in the case of displaying states of a check
        /// in the text.
        /// </summary>
        public string Title
        {
            get
            {
                if (_title == null)
                {
                    _title = ViewState["Title"] as string;
                }
                return _title;
            }
            set 
            {
                ViewState["Title"] = _title = value; 
            }
        }

        /// <summary>
        /// Convenience shorthand for obtaining ToolTipControlClientID.
        /// </summary>
        public System.Web.UI.Control ToolTipControl
        {
            // Write-only; it copies ClientID at the moment of assignment, so set it after the
            // target control has its final place in the control tree.
            set { this.ToolTipControlClientID = value.ClientID; }
        }

        /// <summary>
        /// Client ID of the control the tooltip is attached to. 
        /// </summary>
        public string ToolTipControlClientID
        {
            get
            {
                if (_toolTipCtrlClientID == null)
                {
                    _toolTipCtrlClientID = ViewState["ToolTipControlClientID"] as string;
                }
                return _toolTipCtrlClientID;
            }
            set
            {
                ViewState["ToolTipControlClientID"] = _toolTipCtrlClientID = value;
            }
        }

        /// <summary>
        /// Initialization delay. it is the time (delay) during which the mouse must stay still over an element in order to display a cluetip.
        /// This delay before displaying a tooltip is to give more time for the user to position 
        /// the mouse at the text targetted at display. Default is 50 millisecond.
        /// </summary>
        public int DelayMilliseconds
        {
            get
            {
                object tmpValue = ViewState["DelayMilliseconds"];
                if (tmpValue == null)
                    return DEFAULT_DELAY_SECONDS;
                return Convert.ToInt32(tmpValue);
            }
            set
            {
                ViewState["DelayMilliseconds"] = value;
            }
        }
        #endregion

        /// <summary>
        /// Adds javascript into the page and configure them.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // No script is emitted unless both ToolTip and ToolTipControlClientID are set, so a
            // tooltip with only a Title renders nothing.
            if (Visible)
            {
                if (ToolTip != null && ToolTipControlClientID != null)
                {
                    ASPNetHelper.AddJavaScriptSource(Page, "PellaLor.Common.Resources.Web.Scripts.JavaScript.jquery.hoverIntent.minified.js",
                        ResourceExtractionHttpHandler.BuildResourceUrl("PellaLor.Common.Resources.Web.Scripts.JavaScript.jquery.hoverIntent.minified.js", "text/javascript", ResourceInfo.ResourceAssembly));
                    ASPNetHelper.AddJavaScriptSource(Page, "PellaLor.Common.Resources.Web.Scripts.JavaScript.jquery.cluetip-0.9.4.pack.js",
                        ResourceExtractionHttpHandler.BuildResourceUrl("PellaLor.Common.Resources.Web.Scripts.JavaScript.jquery.cluetip-0.9.4.pack.js", "text/javascript", ResourceInfo.ResourceAssembly));

                    // The title and text travel as one string that cluetip splits on '|'
                    // (splitTitle), so a '|' inside Title or ToolTip also acts as a split.
                    string InitializeCluetipJavaScriptFunction =
                        @"<script type=""text/javascript"">
<!--
function InitializeExToolTip(id,title,showHeader,isSticky,delayMilliSeconds){jQuery('#'+id).attr('clueTipTitle',title);jQuery('#'+id).cluetip({splitTitle:'|',showTitle:showHeader,sticky:(isSticky && showHeader),closePosition:'title',closeText:'<img src=""" + IMAGE_CLOSE_URL +
@"""/>',hoverIntent:{interval:delayMilliSeconds},titleAttribute:'clueTipTitle'});}
// -->
</script>";

                    // The shared function is registered once per page, whatever the number of
                    // ExToolTip instances.
                    if (!ASPNetHelper.IsClientScriptBlockRegistered(Page, "JS_ExToolTip"))
                    {
                        ASPNetHelper.RegisterClientScriptBlock(Page, "JS_ExToolTip", InitializeCluetipJavaScriptFunction);
                    }

                    // Only double quotes are escaped; the Title is empty when null. A header is
                    // shown when there is a Title or when Sticky is set, so a sticky tooltip
                    // always has a close button.
                    string InitializeCluetipControlCallJavaScriptFunction =
                        @"<script type=""text/javascript"">
<!--
jQuery(document).ready(function(){InitializeExToolTip(""" + ToolTipControlClientID + @""",""" +
        ((Title != null)? Title.Replace("\"","\\\"") : "") + @"|" + ToolTip.Replace("\"", "\\\"") + @""","
                        + ((Title != null || Sticky)? "true" : "false") + @"," + ((Sticky)? "true" : "false") + @"," + DelayMilliseconds + @");});
// -->
</script>";
                    // The key includes the target ID, so a second tooltip on the same target
                    // replaces the first tooltip's script.
                    ASPNetHelper.RegisterClientScriptBlock(Page, "JS_ExToolTip" + ToolTipControlClientID, InitializeCluetipControlCallJavaScriptFunction);
                }
            }
        }
    }
}
