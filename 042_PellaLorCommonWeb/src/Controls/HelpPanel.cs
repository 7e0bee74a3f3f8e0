using System;
using System.Globalization;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;

namespace PellaLor.Common.Web.Controls
{
    /// <summary>
    /// Represents a help panel that can be displayed.
    /// </summary>
    public sealed class HelpPanel : Control
    {
        /// <summary>
        /// Used to mark the help button as not visible.
        /// </summary>
        public const int INVALID_HELP_PAGE_ID = int.MinValue;

        private int _helpPageID = INVALID_HELP_PAGE_ID;
        /// <summary>
        /// Default language used when none is set; the handler falls back to the same value when
        /// langID is absent.
        /// </summary>
        private int _languageID = 2057;

        /// <summary>
        /// Initializes a new instance of the HelpPanel class.
        /// </summary>
        public HelpPanel()
        {

        }

        /// <summary>
        /// Gets or sets the ID of the help page.
        /// </summary>
        public int HelpPageID
        {
            get { return this._helpPageID; }
            set { this._helpPageID = value; }
        }

        /// <summary>
        /// Gets or sets the language ID of the help text to display.
        /// </summary>
        public int LanguageID
        {
            get { return this._languageID; }
            set { this._languageID = value; }
        }

        /// <inherit />
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Only registers the client script when visible and a real help page is set; Render
            // checks just the page ID.
            if (this.Visible)
            {
                int helpPageID = this.HelpPageID;
                if(helpPageID != INVALID_HELP_PAGE_ID)
                {
                    string url = "PellaLor.axd?sfh=Ajax&func=gethelpdata"
                        + "&pid=" + helpPageID.ToString(CultureInfo.InvariantCulture) + "&langID=" + this.LanguageID.ToString(CultureInfo.InvariantCulture);

                    // Help text is fetched once on first open; later clicks see non-empty panel
                    // HTML and only toggle it. The panel height is at least 300 pixels.
                    string script = "jQuery(document).ready(function(){jQuery('.helptrigger').click(function(){var html=jQuery('.helppanel').html();if (html==null || html.length==0){jQuery.ajax({url: '"
                        + url + "',success: function(data){if (data != null && data.length != 0){var pnl=jQuery('.helppanel').html(data);var height=pnl.height();pnl.height(Math.max(300, height));}pnl.css('top', (jQuery('.helptrigger').offset().top + 10) + 'px');}});}jQuery('.helppanel').toggle('fast');jQuery(this).toggleClass('active');return false;});}).mouseup(function(e){var pnl=jQuery('.helppanel');if (pnl.css('display')=='block' && !pnl.is(e.target) && pnl.has(e.target).length == 0){var trigger=jQuery('.helptrigger');if (!trigger.is(e.target) && trigger.has(e.target).length == 0){pnl.toggle('fast');trigger.toggleClass('active');}}});";

                    // Fixed key, so only one help panel script is registered per page even with
                    // several panels.
                    ASPNetHelper.RegisterClientScriptBlock(this.Page, "JSHELPPANEL", script);
                }
            }
        }

        /// <inherit />
        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);

            if(this.HelpPageID != INVALID_HELP_PAGE_ID)
            {
                // Trigger and panel are matched by CSS class, not ID, which is why the shared
                // script serves every panel on the page.
                writer.Write(@"<div class=""helppanel""></div><a class=""helptrigger"
                            + @""" href=""#""><img src=""" + ASPNetHelper.XHTML_UrlEncode(HelpPanelButtonHttpHandler.GetUrl(this.LanguageID)) + @"""></a>");
            }
        }
    }
}
