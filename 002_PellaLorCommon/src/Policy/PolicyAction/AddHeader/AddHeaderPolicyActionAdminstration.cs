/*
 * Builds the admin form for a policy action that adds a header: a header-name box checked by a
 * regular-expression validator, a header-value box, and a checkbox for applying filter headers.
 * OnInitializePluginControl fills these controls from the stored settings, or from defaults when
 * there are none. Reading PluginSettings copies the trimmed control values back into the settings
 * object, but only when the private ValidateSettings accepts them. The validator runs on postback
 * in OnPreRender. Its IsValid result is one of the conditions ValidateSettings checks, together
 * with both boxes being non-empty.
 */
using System;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Web.Controls;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace PellaLor.Common.Policy.PolicyAction.AddHeader
{
    [CoverageExcludeAttribute]
    public sealed class AddHeaderPolicyActionAdminstration : PolicyActionAdministration
    {
        /// <summary>
        /// These widths and length caps are applied to both text boxes in CreateChildControls;
        /// MaxLength limits how much the browser lets the user type.
        /// </summary>
        const int DEFAULT_TEXTBOX_WIDTH_IN_PIXELS = 250;
        const int HEADERNAME_MAXLENGTH = 40;
        const int HEADERVALUE_MAXLENGTH = 70;
        /// <summary>
        /// RegularExpressionValidator requires the pattern to match the whole input, so a name must
        /// start with a letter and go on with letters, digits or hyphens, with optional spaces at
        /// either end; " X-Result " passes, while "1X" or "X_Y" fail. The surrounding spaces are
        /// removed later by Trim.
        /// </summary>
        const string HEADERNAME_VALIDATION_REGEX = "([ ]*[a-zA-Z]+[a-zA-Z0-9-]*[ ]*)";

        ExTextBox _txtHeaderName;
        ExTextBox _txtHeaderValue;
        RegularExpressionValidator _validatorHeaderName;
        CheckBox _chkApplyFilterHeaders;

        public AddHeaderPolicyActionAdminstration() : base() { }
        public AddHeaderPolicyActionAdminstration(ISettings settings) : base(settings) { }

        protected override void SetControlAdministrationStatusCallback(bool administrationAllowed) { }
        protected override ISettings CreateDefaultSettings() { return new AddHeaderPolicyActionSettings(); }
        public override ISettings PluginSettings
        {
            get
            {
                // The settings object held by the base class is changed in place and returned.
                // When validation fails nothing is copied, not even the checkbox state, so the
                // caller gets the previously stored values back.
                AddHeaderPolicyActionSettings settings = base.PluginSettings as AddHeaderPolicyActionSettings;

                string headerName, headerValue;
                bool applyFilterHeaders;
                if (ValidateSettings(out headerName, out headerValue, out applyFilterHeaders))
                {
                    settings.HeaderName = headerName;
                    settings.HeaderValue = headerValue;
                    settings.ApplyFilterHeaders = applyFilterHeaders;
                }

                return settings;
            }
            set { base.PluginSettings = value; }
        }

        public override string ModuleDescription { [CoverageExcludeAttribute] get { return AddHeaderPolicyActionTextResource.GetText(LanguageID, 1); } }
        public override string ModuleFullName { get { return AddHeaderPolicyActionTextResource.GetText(LanguageID, 0); } }
        public override string ModuleShortName { [CoverageExcludeAttribute] get { return ModuleFullName; } }

        protected override void CreateChildControls()
        {
            _txtHeaderName = new ExTextBox();
            _txtHeaderName.ID = "_txtHeaderName";
            _txtHeaderName.WaterMarkText = AddHeaderPolicyActionTextResource.GetText(LanguageID, 2);
            _txtHeaderName.Width = Unit.Pixel(DEFAULT_TEXTBOX_WIDTH_IN_PIXELS);
            _txtHeaderName.MaxLength = HEADERNAME_MAXLENGTH;

            _txtHeaderValue = new ExTextBox();
            _txtHeaderValue.ID = "_txtHeaderValue";
            _txtHeaderValue.WaterMarkText = AddHeaderPolicyActionTextResource.GetText(LanguageID, 3);
            _txtHeaderValue.Width = Unit.Pixel(DEFAULT_TEXTBOX_WIDTH_IN_PIXELS);
            _txtHeaderValue.MaxLength = HEADERVALUE_MAXLENGTH;

            _validatorHeaderName = new RegularExpressionValidator();
            _validatorHeaderName.ID = "_validatorHeaderName";
            // ControlToValidate must name the text box ID assigned above, so that ID has to be set
            // before this line.
            _validatorHeaderName.ControlToValidate = _txtHeaderName.ID;
            // The leading line break puts the error text under the text box; with Dynamic display
            // the message takes no space while the name is valid.
            _validatorHeaderName.ErrorMessage = "<br/>" + AddHeaderPolicyActionTextResource.GetText(LanguageID, 4);
            _validatorHeaderName.ValidationExpression = HEADERNAME_VALIDATION_REGEX;
            _validatorHeaderName.Display = ValidatorDisplay.Dynamic;

            _chkApplyFilterHeaders = new CheckBox();
            _chkApplyFilterHeaders.ID = "_chkApplyFilterHeaders";
            _chkApplyFilterHeaders.Text = AddHeaderPolicyActionTextResource.GetText(LanguageID, 8);

            this.Controls.Add(new LiteralControl("<table cellspacing=\"2\" cellpadding=\"2\" style=\"width:100%;border-width:0px;\">" +
                "<tr><td colspan=\"2\">"));
            // The resource text is a format string whose placeholders receive the bold and
            // line-break markup passed here.
            this.Controls.Add(new LiteralControl(
                string.Format(AddHeaderPolicyActionTextResource.GetText(LanguageID, 5), "<b>", "</b><br/>", "<br/><br/>") + "<br/><br/>" +
                "</td></tr>"));
            this.Controls.Add(new LiteralControl(
                "<tr><td style=\"vertical-align:top;white-space:nowrap;\">" + AddHeaderPolicyActionTextResource.GetText(LanguageID, 6) + ":</td>" +
                "<td style=\"vertical-align:top;\">"));
            this.Controls.Add(_txtHeaderName);
            this.Controls.Add(_validatorHeaderName);
            this.Controls.Add(new LiteralControl("</td></tr>" +
                "<tr><td style=\"vertical-align:top;white-space:nowrap;\">" + AddHeaderPolicyActionTextResource.GetText(LanguageID, 7) + ":</td>" +
                "<td style=\"vertical-align:top\">"));
            this.Controls.Add(_txtHeaderValue);
            this.Controls.Add(new LiteralControl("</td></tr><tr>" +
                "<td>&nbsp;</td>" +
                "<td>"));
            this.Controls.Add(_chkApplyFilterHeaders);
            this.Controls.Add(new LiteralControl("</td></tr>" +
                "</table>"));

            base.CreateChildControls();
        }

        protected override void OnInitializePluginControl()
        {
            // Defaults for a new action; they are overwritten just below whenever settings exist,
            // so the fixed header name only appears when there are none.
            _txtHeaderName.Text = "X-PellaLor-Result";
            _txtHeaderValue.Text = string.Empty;
            _chkApplyFilterHeaders.Checked = true;

            if (base.PluginSettings != null)
            {
                AddHeaderPolicyActionSettings settings = base.PluginSettings as AddHeaderPolicyActionSettings;
                _txtHeaderName.Text = settings.HeaderName;
                _txtHeaderValue.Text = settings.HeaderValue;
                _chkApplyFilterHeaders.Checked = settings.ApplyFilterHeaders;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Running the validator here, on postback only, sets IsValid for the submitted name
            // and lets its error message render; on a first request there is no user input to
            // check.
            if (Page.IsPostBack)
            {
                _validatorHeaderName.Validate();
            }
        }

        /// <summary>
        /// Public check used by the host; it throws away the values the private overload produces.
        /// </summary>
        public override bool ValidateSettings()
        {
            string headerName, headerValue;
            bool applyFilterHeaders;

            return ValidateSettings(out headerName, out headerValue, out applyFilterHeaders);
        }
        private bool ValidateSettings(out string headerName, out string headerValue, out bool applyFilterHeaders)
        {
            bool ret = true;
            applyFilterHeaders = _chkApplyFilterHeaders.Checked;
            // The empty checks are needed because a RegularExpressionValidator reports an empty
            // box as valid, so a blank name would otherwise pass.
            if (!_validatorHeaderName.IsValid || _txtHeaderName.IsEmpty || _txtHeaderValue.IsEmpty)
            {
                headerName = headerValue = null; // not used
                ret = false;
            }
            else
            {
                // Trimming removes the spaces the regular expression allows around the name, so "
                // X-Tag " is stored as "X-Tag".
                headerName = _txtHeaderName.Text.Trim();
                headerValue = _txtHeaderValue.Text.Trim();
                ret = true;
            }

            return ret;
        }
    }
}
