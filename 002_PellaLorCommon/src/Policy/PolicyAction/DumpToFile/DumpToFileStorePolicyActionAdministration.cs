/*
 * Admin form for the dump-to-file-store policy action, made of one directory-path text box and a
 * hidden red error line. OnInitializePluginControl fills the box from the stored DumpPath. Reading
 * PluginSettings writes the trimmed path back only when it passes the private path check. The
 * public ValidateSettings runs the same check and also shows or hides the error line, which exists
 * only after CreateChildControls has run.
 */
using System;
using System.IO;

using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Web.Controls;

using System.Web.UI.HtmlControls;
using System.Web.UI;

namespace PellaLor.Common.Policy.PolicyAction.DumpToFile
{
    [CoverageExcludeAttribute]
    public sealed class DumpToFileStorePolicyActionAdministration : PolicyActionAdministration
    {
        /// <summary>
        /// Caps how long a path the browser lets the user type.
        /// </summary>
        const int TEXTBOX_MAX_LENGTH = 255;
        
        ExTextBox _txtDirectoryPath;
        LiteralControl _errorMessage;
        
        public DumpToFileStorePolicyActionAdministration() : base() { }
        public DumpToFileStorePolicyActionAdministration(ISettings settings) : base(settings) { }

        protected override ISettings CreateDefaultSettings() { return new DumpToFileStorePolicyActionSettings(); }
        public override ISettings PluginSettings
        {
            get
            {
                DumpToFileStorePolicyActionSettings settings = base.PluginSettings as DumpToFileStorePolicyActionSettings;
                string path;
                // This overload leaves the error line untouched; when the path fails, the stored
                // DumpPath keeps its previous value.
                if (ValidateSettings(out path))
                {
                    settings.DumpPath = path;
                }
                return settings;
            }
            set { base.PluginSettings = value; }
        }
        protected override void SetControlAdministrationStatusCallback(bool administrationAllowed) { }

        public override string ModuleDescription { [CoverageExcludeAttribute] get { return DumpToFileStoreTextResource.GetText(LanguageID, 1); } }
        public override string ModuleFullName { [CoverageExcludeAttribute] get { return DumpToFileStoreTextResource.GetText(LanguageID, 0); } }
        public override string ModuleShortName { [CoverageExcludeAttribute] get { return this.ModuleFullName; } }
        
        public override bool ValidateSettings()
        {
            string path;
            bool ret = ValidateSettings(out path);
            // Visible is set on every call, so the error shows exactly when the path is rejected
            // and disappears again once a later check succeeds.
            _errorMessage.Visible = !ret;
            return ret;
        }
        /// <summary>
        /// Checks the settings entered in the textboxes
        /// </summary>
        private bool ValidateSettings(out string path)
        {           
            // Only the syntax is checked: after trimming the path must be non-empty and free of
            // the characters Path.GetInvalidPathChars returns. So "   " and "C:\out<1" are
            // rejected, while a directory that does not exist is accepted.
            path = _txtDirectoryPath.Text.Trim();
            return path.Length > 0 && path.IndexOfAny(Path.GetInvalidPathChars()) == -1;
        }

        protected override void CreateChildControls()
        {
            
            _errorMessage = new LiteralControl("<br/><font color=\"red\">" +
                DumpToFileStoreTextResource.GetText(LanguageID, 5) + "</font>");
            // Stays hidden until the public ValidateSettings rejects the path.
            _errorMessage.Visible = false;

            _txtDirectoryPath = new ExTextBox();
            _txtDirectoryPath.ID = "_txtDirectoryPath";
            _txtDirectoryPath.WaterMarkText = DumpToFileStoreTextResource.GetText(LanguageID, 3);
            _txtDirectoryPath.Width = new System.Web.UI.WebControls.Unit("100%");
            _txtDirectoryPath.MaxLength = TEXTBOX_MAX_LENGTH;
            _txtDirectoryPath.Text = string.Empty;

            Controls.Add(new LiteralControl("<table cellpadding=\"2\" cellspacing=\"2\" style=\"border-width:0px;width:100%;\"><tr><td>"));
        
            // The resource text is a format string that receives the bold and line-break markup as
            // its arguments.
            Controls.Add(new LiteralControl(string.Format(DumpToFileStoreTextResource.GetText(LanguageID, 2),"<b>","</b><br/>") + "<br/><br/>"));

           

            Controls.Add(new LiteralControl("</td></tr><tr><td style=\"white-space:nowrap;\">"));
            Controls.Add(new LiteralControl(DumpToFileStoreTextResource.GetText(LanguageID, 4)));

            Controls.Add(new LiteralControl("</td></tr><tr><td style=\"vertical-align:top;\">"));
            Controls.Add(this._txtDirectoryPath);
            // Placed right after the text box so the message appears under the path it refers to.
            Controls.Add(this._errorMessage);
            Controls.Add(new LiteralControl("</td></tr></table>"));                      

            base.CreateChildControls();
        }


        protected override void OnInitializePluginControl()
        {
            // Clearing first means a form without stored settings starts empty instead of keeping
            // text from an earlier state.
            _txtDirectoryPath.Text = string.Empty;
            if (base.PluginSettings != null)
            {
                DumpToFileStorePolicyActionSettings settings = base.PluginSettings as DumpToFileStorePolicyActionSettings;
                _txtDirectoryPath.Text = settings.DumpPath;
            }
        }
        
    }
}
