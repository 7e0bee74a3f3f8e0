/*
 * Base admin form for the blocked-delivery policy actions, holding a single checkbox that maps to
 * the DeleteEmail setting. CreateChildControls puts the checkbox inside a small HTML table,
 * OnInitializePluginControl checks it from the stored settings, and reading PluginSettings writes
 * its state back. Derived classes, such as the internal-direction one, supply the default
 * settings.
 */
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Plugin.v1;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace PellaLor.Common.Policy.PolicyAction.BlockedDelivery
{
    [CoverageExcludeAttribute]
    public abstract class BlockedDeliveryPolicyActionAdministrationBase : PolicyActionAdministration
    {
        private CheckBox _chkDeleteEmail;

        protected BlockedDeliveryPolicyActionAdministrationBase() : base() { }

        protected BlockedDeliveryPolicyActionAdministrationBase(ISettings settings) : base(settings) { }

        protected override void SetControlAdministrationStatusCallback(bool administrationAllowed)
        {
            // EnsureChildControls builds the controls if they are not built yet; the checkbox is
            // created only in CreateChildControls and would otherwise be null here.
            EnsureChildControls();
            _chkDeleteEmail.Enabled = administrationAllowed;
        }

        public override ISettings PluginSettings
        {
            get
            {
                BlockedDeliveryPolicyActionSettings settings = base.PluginSettings as BlockedDeliveryPolicyActionSettings;
                // There is no validation step: the checkbox state is always copied, and the base
                // settings object is changed in place and returned.
                settings.DeleteEmail = _chkDeleteEmail.Checked;
                
                return settings;
            }
            set { base.PluginSettings = value; }
        }

        public override string ModuleDescription { [CoverageExcludeAttribute] get { return BlockedDeliveryPolicyActionTextResource.GetText(this.LanguageID, 1); } }
        public override string ModuleFullName { [CoverageExcludeAttribute] get { return BlockedDeliveryPolicyActionTextResource.GetText(this.LanguageID, 0); } }
        public override string ModuleShortName { [CoverageExcludeAttribute] get { return this.ModuleFullName; } }

        protected override void CreateChildControls()
        {
            _chkDeleteEmail = new CheckBox();
            _chkDeleteEmail.ID = "_chkDeleteEmail";

            Controls.Add(new LiteralControl("<table cellpadding=\"2\" cellspacing=\"2\" style=\"border-width:0px;width:100%;\"><tr><td>" +
                BlockedDeliveryPolicyActionTextResource.GetText(LanguageID, 5) + "</td></tr><tr><td style=\"padding-top:25px;\">" +
                BlockedDeliveryPolicyActionTextResource.GetText(LanguageID, 6) + ": "));

            Controls.Add(this._chkDeleteEmail);

            Controls.Add(new LiteralControl("</td></tr></table>"));
            base.CreateChildControls();
        }

        protected override void OnInitializePluginControl()
        {
            BlockedDeliveryPolicyActionSettings settings = base.PluginSettings as BlockedDeliveryPolicyActionSettings;
            // Without stored settings the checkbox stays in its default unchecked state.
            if (settings != null)
            {
                this._chkDeleteEmail.Checked = settings.DeleteEmail;
            }
        }

        public override bool ValidateSettings()
        {
            // A checkbox has no invalid state, so there is nothing to check.
            return true;
        }
    }
}
