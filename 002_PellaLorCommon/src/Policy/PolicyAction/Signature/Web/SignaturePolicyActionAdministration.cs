/*
 * Admin form for the signature policy action, with three tabs: an HTML signature edited in a
 * rich-text editor, a plain-text signature, and an about page. Each tab's table rows live in their
 * own container control, and SetVisibleTab shows exactly one container for the selected index,
 * both after a tab click and on initialisation. Reading PluginSettings copies the editor content
 * with its embedded images, the plain text and both apply flags into the settings object, with no
 * validation. The two ConvertHtmlSignature overloads translate between the settings' image list
 * and the editor's image data.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Resources.Text;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace PellaLor.Common.Policy.PolicyAction.Signature.Web
{
    [CoverageExcludeAttribute]
    public sealed class SignaturePolicyActionAdministration : PolicyActionAdministration
    {
        // 550x240 is TinyMCE default size. More width is required for the image button bar
        const int DEFAULT_TEXTBOX_WIDTH_IN_PIXELS = 550;
        const int DEFAULT_TEXTBOX_HEIGHT_IN_PIXELS = 240;

        /// <summary>
        /// These indexes must match the order of the AddTab calls in CreateChildControls, because
        /// SetVisibleTab compares them with the tab control's SelectedIndex.
        /// </summary>
        const int TABID_HTMLSIGNATURE = 0;
        const int TABID_PLAINSIGNATURE = 1;
        const int TABID_ABOUT = 2;
        
        CheckBox _chkApplyHtmlSignature;
        CheckBox _chkApplyPlainSignature;
        ExTinyMCE _txtHtmlSignature;
        TextBox _txtPlainSignature;
        
        TabCtrl _tabCtrl;
        Control _plcHtmlSignature; // Store the HTML table rows from CreateChildControls in this immutable control so that
        Control _plcPlainSignature; // we can decide the visibility of the built controls ourself.
        Control _plcAbout;

        public SignaturePolicyActionAdministration() : base() {}
        public SignaturePolicyActionAdministration(ISettings settings) : base(settings) {}
        protected override void SetControlAdministrationStatusCallback(bool administrationAllowed) {}

        protected override ISettings CreateDefaultSettings() { return SignaturePolicyActionSettings.CreateDefaultSettings(); }
        public override ISettings PluginSettings
        {
            get
            {
                SignaturePolicyActionSettings settings = base.PluginSettings as SignaturePolicyActionSettings;

                // Replaces the settings' image list and HTML with the editor's current content;
                // the same settings instance comes back, so the assignment does not change which
                // object is returned.
                settings = ConvertHtmlSignature(settings, _txtHtmlSignature.Content);
                settings.PlainSignature = _txtPlainSignature.Text;

                // Both flags are copied as they stand; ValidateSettings always returns true, so
                // whatever was entered is accepted.
                settings.ApplyHtmlSignature = _chkApplyHtmlSignature.Checked;
                settings.ApplyPlainSignature = _chkApplyPlainSignature.Checked;

                return settings;
            }
            set
            {
                base.PluginSettings = value;
                // Clearing the settings also frees the images the editor keeps in memory.
                // EnsureChildControls is needed because the editor exists only once
                // CreateChildControls has run.
                if (value == null)
                {
                    this.EnsureChildControls();
                    _txtHtmlSignature.ReleaseImagesFromMemory();
                }
            }
        }

        public override string ModuleDescription { get { return SignaturePolicyActionTextResource.GetText(LanguageID, 1); } }
        public override string ModuleFullName { get { return SignaturePolicyActionTextResource.GetText(LanguageID, 0); } }
        public override string ModuleShortName { get { return ModuleFullName; } }

        protected override void CreateChildControls()
        {
            _plcHtmlSignature = new Control();
            _plcHtmlSignature.ID = "_plcHtmlSignature";
            _plcHtmlSignature.EnableViewState = true;
            _plcPlainSignature = new Control();
            _plcPlainSignature.ID = "_plcPlainSignature";
            _plcPlainSignature.EnableViewState = true;
            _plcAbout = new Control();
            _plcAbout.ID = "_plcAbout";
            _plcAbout.EnableViewState = true;

            _txtHtmlSignature = new ExTinyMCE();
            _txtHtmlSignature.ID = "_txtHtmlSignature";
            _txtHtmlSignature.Width = Unit.Pixel(DEFAULT_TEXTBOX_WIDTH_IN_PIXELS);
            _txtHtmlSignature.Height = Unit.Pixel(DEFAULT_TEXTBOX_HEIGHT_IN_PIXELS);
            // The editor is given the same language as this form.
            _txtHtmlSignature.LanguageID = this.LanguageID;
            _chkApplyHtmlSignature = new CheckBox();
            _chkApplyHtmlSignature.ID = "_chkApplyHtmlSignature";
            _chkApplyHtmlSignature.Text = SignaturePolicyActionTextResource.GetText(LanguageID, 7);

            _txtPlainSignature = new TextBox();
            _txtPlainSignature.ID = "_txtPlainSignature";
            _txtPlainSignature.TextMode = TextBoxMode.MultiLine;
            _txtPlainSignature.Rows = 10;
            _txtPlainSignature.Width = Unit.Percentage(95); // not width=100 as this will cause scrolling problems (wordwrapping) if a user at 1024x768 increase fontsize
            _txtPlainSignature.Height = Unit.Pixel(150);
            _chkApplyPlainSignature = new CheckBox();
            _chkApplyPlainSignature.ID = "_chkApplyPlainSignature";
            // Both apply checkboxes use the same caption text.
            _chkApplyPlainSignature.Text = SignaturePolicyActionTextResource.GetText(LanguageID, 7);

            _tabCtrl = new TabCtrl();
            _tabCtrl.AddTab(SignaturePolicyActionTextResource.GetText(LanguageID, 2));
            _tabCtrl.AddTab(SignaturePolicyActionTextResource.GetText(LanguageID, 6));
            _tabCtrl.AddTab(CommonPhrases.GetText(LanguageID, 31));
            // Tab clicks go through _tabCtrl_Click, which switches the visible container.
            _tabCtrl.Click += new TabCtrl.TabCtrlEventHandler(_tabCtrl_Click);


            // Build puristic HTML to get as close to full control as possible over the output HTML form
            Controls.Add(new LiteralControl("<table cellspacing=\"2\" cellpadding=\"2\" style=\"width:100%;border-width:0px;\">"));            
            Controls.Add(new LiteralControl("<tr><td>"));
            Controls.Add(_tabCtrl);
            Controls.Add(new LiteralControl("</td></tr>"));

            // The containers sit directly between the table tags and hold complete rows, so hiding
            // one drops its rows from the table while the tab row above stays.
            Controls.Add(this._plcHtmlSignature);
            Controls.Add(this._plcPlainSignature);
            Controls.Add(this._plcAbout);

            Controls.Add(new LiteralControl("</table>"));

            _plcHtmlSignature.Controls.Add(new LiteralControl("<tr><td>" + SignaturePolicyActionTextResource.GetText(LanguageID, 4) + "<br/><br/></td></tr>"));
            _plcHtmlSignature.Controls.Add(new LiteralControl("<tr><td>"));
            _plcHtmlSignature.Controls.Add(this._chkApplyHtmlSignature);
            _plcHtmlSignature.Controls.Add(new LiteralControl("</td></tr>"));
            _plcHtmlSignature.Controls.Add(new LiteralControl("<tr><td>"));
            _plcHtmlSignature.Controls.Add(this._txtHtmlSignature);
            _plcHtmlSignature.Controls.Add(new LiteralControl("</td></tr>"));

            _plcPlainSignature.Controls.Add(new LiteralControl("<tr><td>" + SignaturePolicyActionTextResource.GetText(LanguageID, 9) + "<br/><br/></td></tr>"));
            _plcPlainSignature.Controls.Add(new LiteralControl("<tr><td>"));
            _plcPlainSignature.Controls.Add(this._chkApplyPlainSignature);
            _plcPlainSignature.Controls.Add(new LiteralControl("</td></tr>"));
            _plcPlainSignature.Controls.Add(new LiteralControl("<tr><td>"));
            _plcPlainSignature.Controls.Add(this._txtPlainSignature);
            _plcPlainSignature.Controls.Add(new LiteralControl("</td></tr>"));

            _plcAbout.Controls.Add(new LiteralControl("<tr><td>" + SignaturePolicyActionTextResource.GetText(LanguageID, 5) + "</td></tr>"));
            
        }

        private void _tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
        {
            this.SetVisibleTab(_tabCtrl.SelectedIndex);
        }

        private void SetVisibleTab(int idx)
        {
            // Exactly one container is visible for an index from 0 to 2; any other index hides all
            // three.
            this._plcHtmlSignature.Visible = idx == TABID_HTMLSIGNATURE;
            this._plcPlainSignature.Visible = idx == TABID_PLAINSIGNATURE;
            this._plcAbout.Visible = idx == TABID_ABOUT;
        }

        protected override void OnInitializePluginControl()
        {
            SignaturePolicyActionSettings settings = base.PluginSettings as SignaturePolicyActionSettings;
            if (settings != null)
            {
                this._txtHtmlSignature.Content = ConvertHtmlSignature(settings);
                this._txtPlainSignature.Text = settings.PlainSignature;
                this._chkApplyHtmlSignature.Checked = settings.ApplyHtmlSignature;
                this._chkApplyPlainSignature.Checked = settings.ApplyPlainSignature;
            }
            else
            {
                // A new signature starts with empty HTML, no images and both signature types
                // switched on.
                this._txtHtmlSignature.Content = new ExTinyMCE.ContentData(string.Empty, null);
                this._txtPlainSignature.Text = string.Empty;
                this._chkApplyHtmlSignature.Checked = true;
                this._chkApplyPlainSignature.Checked = true;
            }

            // Initialisation always opens on the HTML signature tab.
            this.SetVisibleTab(0);
        }

        public override bool ValidateSettings() { return true; }

        static ExTinyMCE.ContentData ConvertHtmlSignature(SignaturePolicyActionSettings settings) // Settings -> Editor content
        {
            List<ExTinyMCE.ImageData> content = new List<ExTinyMCE.ImageData>();
            foreach (SignaturePolicyActionSettings.EmbeddedImageData img in settings.Images)
            {
                // The stored image name must be a GUID string, since new Guid throws
                // FormatException otherwise. The reverse conversion stores img.ID.ToString(),
                // whose default hyphenated format parses back to the same GUID, so the round trip
                // holds.
                content.Add(new ExTinyMCE.ImageData(new Guid(img.Name), img.ImageData, img.ContentType));
            }
            return new ExTinyMCE.ContentData(settings.HtmlSignature, content.ToArray());
        }
        static SignaturePolicyActionSettings ConvertHtmlSignature(SignaturePolicyActionSettings settings, ExTinyMCE.ContentData content) // Editor content -> Settings
        {
            List<SignaturePolicyActionSettings.EmbeddedImageData> eImgData = new List<SignaturePolicyActionSettings.EmbeddedImageData>();
            foreach (ExTinyMCE.ImageData img in content.Images)
            {
                // The editor's GUID is stored as its default hyphenated string, which the other
                // overload turns back into a Guid.
                eImgData.Add(new SignaturePolicyActionSettings.EmbeddedImageData(img.ID.ToString(), img.Image, img.MimeType));
            }
            // The whole list is replaced, so images removed in the editor drop out of the
            // settings; the caller's settings object is modified rather than copied.
            settings.Images = eImgData;
            settings.HtmlSignature = content.Html;
            return settings;
        }

    }
}
