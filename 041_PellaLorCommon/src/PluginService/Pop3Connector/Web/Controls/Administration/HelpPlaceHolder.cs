/*
 * Shows a localized help text in a full-width, single-cell table for POP3 connector
 * administration, with the child controls built at init.
 */
namespace PellaLor.Common.PluginService.Pop3Connector.Web.Controls.Administration
{
    using System;
    using System.Web.UI;

    public sealed class HelpPlaceHolder : Pop3ConnectorPlaceHolder
    {
        public HelpPlaceHolder()
        {
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Builds the children during init, before later page stages.
            EnsureChildControls();
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            this.Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\">"));
            this.Controls.Add(new LiteralControl("<tr><td width=\"100%\">"));

            // Text entry 43 for the admin's language is a format string whose first placeholder
            // receives "<br/>".
            this.Controls.Add(new LiteralControl(string.Format(Resources.Text.Pop3TextResource.GetText(this.Pop3Admin.LanguageID, 43), "<br/>")));

            this.Controls.Add(new LiteralControl("</td></tr></table>"));

            ChildControlsCreated = true;
        }

        /// <summary>
        /// Empty, so the admin status leaves this help unchanged.
        /// </summary>
        internal override void SetControlAdministrationStatus(bool adminAllowed)
        {
        }
    }
}
