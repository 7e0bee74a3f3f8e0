/*
 * Builds the advanced POP3 connector settings panel: a checkbox with name and value boxes for an
 * added header, a poll-interval list, a force-retrieve-all button, and save and cancel buttons.
 * All of these are built in CreateChildControls and laid out as a two-column HTML table. BindData
 * fills the controls from the plugin's "GetSettings" call. Save validates the inputs, writes them
 * into the object from Pop3Admin.GetSettings and passes it back through SetSettings. Because
 * BindData and SetControlAdministrationStatus touch the controls directly, both call
 * EnsureChildControls first.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.PluginService.Pop3Connector.Resources.Text;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.PluginService.Pop3Connector.Data;

namespace PellaLor.Common.PluginService.Pop3Connector.Web.Controls.Administration
{
    internal sealed class AdvancedPlaceHolder : Pop3ConnectorPlaceHolder
    {
        #region Variables

        private ExImageButton _btnSaveChanges;
        private ExImageButton _btnCancelChanges;
        private ExTextBox _txtHeaderName;
        private ExTextBox _txtHeaderValue;
        private CheckBox _ckhAddHeader;
        private DropDownList _ddlPollInterval;
        private ExImageButton _btnForceRetrievalAll;

        #endregion

        #region Constructors

        public AdvancedPlaceHolder()
        {
        }

        #endregion

        #region Protected methods

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // The controls are created during Init so they exist before view state and posted
            // values are loaded; otherwise the button Click handlers would not fire on postback.
            EnsureChildControls();
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            _btnSaveChanges = new ExImageButton();
            _btnSaveChanges.ID = "_btnSaveChanges";
            _btnSaveChanges.Text = Pop3TextResource.GetText(Pop3Admin.LanguageID, 24);
            _btnSaveChanges.Click += new EventHandler(btnSaveChanges_Click);

            _btnCancelChanges = new ExImageButton();
            _btnCancelChanges.ID = "_btnCancelChanges";
            _btnCancelChanges.Text = Pop3TextResource.GetText(Pop3Admin.LanguageID, 26);
            _btnCancelChanges.Click += new EventHandler(btnCancelChanges_Click);

            _ddlPollInterval = new DropDownList();
            _ddlPollInterval.ID = "_ddlPollInterval";
            // val and txt are paired by index, so the third resource entry labels value "10". The
            // loop runs over txt, so the resource text must have no more than eleven
            // comma-separated entries, or val[i] throws. With fewer entries, the trailing values
            // are left out.
            int[] val = new int[] { 1, 5, 10, 15, 30, 60, 120, 300, 600, 1440, 0 };
            string[] txt = Functions.Split(Pop3TextResource.GetText(Pop3Admin.LanguageID, 33), ",");
            for (int i = 0, n = txt.Length; i != n; i++)
                _ddlPollInterval.Items.Add(new ListItem(txt[i].Trim(), Convert.ToString(val[i])));

            _ckhAddHeader = new CheckBox();
            _ckhAddHeader.ID = "_ckhAddHeader";
            _txtHeaderName = new ExTextBox();
            _txtHeaderName.ID = "_txtHeaderName";
            _txtHeaderName.WaterMarkText = Pop3TextResource.GetText(Pop3Admin.LanguageID, 36);
            _txtHeaderName.Width = new Unit("100%");
            _txtHeaderValue = new ExTextBox();
            _txtHeaderValue.ID = "_txtHeaderValue";
            _txtHeaderValue.WaterMarkText = Pop3TextResource.GetText(Pop3Admin.LanguageID, 38);
            _txtHeaderValue.Width = new Unit("100%");
            _btnForceRetrievalAll = new ExImageButton();
            _btnForceRetrievalAll.ID = "_btnForceRetrievalAll";
            _btnForceRetrievalAll.Text = Pop3TextResource.GetText(Pop3Admin.LanguageID, 32);
            _btnForceRetrievalAll.Click += new EventHandler(btnForceRetrievalAll_Click);

            Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\">"));
            Controls.Add(new LiteralControl("<tr><td nowrap>"));
            Controls.Add(new LiteralControl(Pop3TextResource.GetText(Pop3Admin.LanguageID, 34) + ":"));
            Controls.Add(new LiteralControl("</td><td width=\"100%\">"));
            Controls.Add(_ckhAddHeader);
            Controls.Add(new LiteralControl("</td></tr>"));
            Controls.Add(new LiteralControl("<tr><td nowrap>"));
            Controls.Add(new LiteralControl(Pop3TextResource.GetText(Pop3Admin.LanguageID, 35) + ":"));
            Controls.Add(new LiteralControl("</td><td width=\"100%\">"));
            Controls.Add(_txtHeaderName);
            Controls.Add(new LiteralControl("</td></tr>"));
            Controls.Add(new LiteralControl("<tr><td nowrap>"));
            Controls.Add(new LiteralControl(Pop3TextResource.GetText(Pop3Admin.LanguageID, 37) + ":"));
            Controls.Add(new LiteralControl("</td><td width=\"100%\">"));
            Controls.Add(_txtHeaderValue);
            // Resource 41 is formatted with {0} as a line break and {1} as the literal token
            // "%pop3username%", which is shown to the user as hint text below the header value
            // box.
            Controls.Add(new LiteralControl("<br/>" + string.Format(Pop3TextResource.GetText(Pop3Admin.LanguageID, 41), "<br/>", "%pop3username%")));
            Controls.Add(new LiteralControl("</td></tr>"));
            Controls.Add(new LiteralControl("<tr><td nowrap>"));
            Controls.Add(new LiteralControl(Pop3TextResource.GetText(Pop3Admin.LanguageID, 40) + ":"));
            Controls.Add(new LiteralControl("</td><td width=\"100%\">"));
            Controls.Add(_ddlPollInterval);
            Controls.Add(new LiteralControl("</td></tr>"));
            Controls.Add(new LiteralControl("<tr><td nowrap>"));
            Controls.Add(new LiteralControl(Pop3TextResource.GetText(Pop3Admin.LanguageID, 39) + ":"));
            Controls.Add(new LiteralControl("</td><td width=\"100%\">"));
            Controls.Add(_btnForceRetrievalAll);
            Controls.Add(new LiteralControl("</td></tr>"));
            Controls.Add(new LiteralControl("<tr><td colspan=\"2\"><br/><br/>"));
            Controls.Add(_btnSaveChanges);
            Controls.Add(new LiteralControl("&nbsp;"));
            Controls.Add(_btnCancelChanges);
            Controls.Add(new LiteralControl("</td></tr></table>"));

            // Marks the controls as built, so the later EnsureChildControls calls in BindData and
            // SetControlAdministrationStatus do not rebuild them.
            ChildControlsCreated = true;
        }

        #endregion

        #region Button Event handlers

        private void btnForceRetrievalAll_Click(object sender, EventArgs e)
        {
            // The result of the invocation is ignored. The confirmation text 46 is shown through
            // the same SetErrorMessage channel that validation errors use.
            Pop3Admin.PluginMethodInvocation("ForceRetrieveAll", false);
            Pop3Admin.SetErrorMessage(Pop3TextResource.GetText(Pop3Admin.LanguageID, 46));
        }

        private void btnCancelChanges_Click(object sender, EventArgs e)
        {
            // Leaves without saving and returns to the default settings page.
            Pop3Admin.ShowPage(Pop3AdminPlaceHolders.DefaultSettings);
        }

        private void btnSaveChanges_Click(object sender, EventArgs e)
        {
            bool addHeader;
            string headerName;
            string headerValue;
            ushort pollInterval;
            
            // When validation fails, ValidateSettings has already set the error message, and the
            // panel stays on screen with the entered values.
            if (ValidateSettings(out addHeader, out headerName, out headerValue, out pollInterval))
            {
                // If the settings object is not a Pop3ConnectorSettings, nothing is saved, no
                // message is shown and the page does not change.
                Pop3ConnectorSettings data = Pop3Admin.GetSettings() as Pop3ConnectorSettings;

                if (data != null)
                {
                    data.AddHeader = addHeader;
                    data.HeaderName = headerName;
                    data.HeaderValue = headerValue;
                    data.PollInterval = pollInterval;

                    Pop3Admin.SetSettings(data);

                    Pop3Admin.ShowPage(Pop3AdminPlaceHolders.DefaultSettings);
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Reads all four values from the controls and returns true only if they can be saved. The
        /// out values are assigned even when it returns false.
        /// </summary>
        private bool ValidateSettings(out bool addHeader, out string headerName, out string headerValue, out ushort pollInterval)
        {
            bool bOK = true;

            addHeader = _ckhAddHeader.Checked;
            headerName = _txtHeaderName.Text.Trim();
            headerValue = _txtHeaderValue.Text.Trim();
            // The selected value always comes from the val list, so it fits in a ushort. Even the
            // largest entry, 1440, is far below 65535.
            pollInterval = Convert.ToUInt16(_ddlPollInterval.SelectedValue);

            // bOK is still true at this point. Each later check runs only while the earlier one
            // passed, so at most one error message is set.
            if (bOK)
            {
                if (addHeader)
                {
                    // Text equal to the watermark counts as empty. The watermark text itself is
                    // then shown as the error. When addHeader is unchecked, an empty name and
                    // value are accepted.
                    bool valCheck = (headerName.Length != 0 && headerName != _txtHeaderName.WaterMarkText);
                    bOK = valCheck;
                    if (!valCheck)
                        Pop3Admin.SetErrorMessage(_txtHeaderName.WaterMarkText);
                }
            }
            if (bOK)
            {
                if (addHeader)
                {
                    bool valCheck = (headerValue.Length != 0 && headerValue != _txtHeaderValue.WaterMarkText);
                    bOK = valCheck;
                    if (!valCheck)
                        Pop3Admin.SetErrorMessage(_txtHeaderValue.WaterMarkText);
                }
            }

            return bOK;
        }

        private void DataBindAdvanced()
        {
            // Loads the settings through the "GetSettings" plugin method, while saving reads them
            // through Pop3Admin.GetSettings. If data is not a Pop3ConnectorSettings, the controls
            // keep their current values.
            Pop3ConnectorSettings data = Pop3Admin.PluginMethodInvocation("GetSettings", true) as Pop3ConnectorSettings;

            if (data != null)
            {
                _ckhAddHeader.Checked = data.AddHeader;
                _txtHeaderName.Text = data.HeaderName;
                _txtHeaderValue.Text = data.HeaderValue;
                // DropDownList throws ArgumentOutOfRangeException if the stored PollInterval is
                // not one of the listed values.
                _ddlPollInterval.SelectedValue = Convert.ToString(data.PollInterval);
            }
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Can be called before the control's own Init, because EnsureChildControls builds the
        /// controls on demand.
        /// </summary>
        internal void BindData()
        {
            EnsureChildControls();
            DataBindAdvanced();
        }

        internal override void SetControlAdministrationStatus(bool adminAllowed)
        {
            EnsureChildControls();

            // Only the save and force-retrieve buttons depend on admin rights. Cancel stays
            // enabled, so users without rights can still navigate away.
            _btnSaveChanges.Enabled = adminAllowed;
            _btnForceRetrievalAll.Enabled = adminAllowed;
        }

        #endregion
    }
}
