/*
 * Supplies the admin page for the delete policy action, which has no editable settings. It renders
 * a localized description inside a one-cell table and reports a fresh delete settings object as
 * its defaults. Validation always passes. Module names come from the same text resource in the
 * current language.
 */
namespace PellaLor.Common.Policy.PolicyAction.Delete
{
	using System;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;

    using PellaLor.Common.Web.Controls;

    using PellaLor.Common.Plugin.v1;
    using PellaLor.Common.Plugin.v1.Client.Web.Controls;

	/// <summary>
	///	Represents a <see cref="PolicyActionAdministration">policy action administration</see>
	///	control used to display the settings for the delete policy action.
	/// </summary>
	public sealed class DeletePolicyActionAdministration : PolicyActionAdministration
    {
        #region Constructor

        public DeletePolicyActionAdministration()
            : base()
        {
        }

        public DeletePolicyActionAdministration(ISettings settings)
            : base(settings)
        {
        }

        #endregion

        #region Properties

        #region Overridden from Plugin
        
        /// <summary>
        /// Gives the base class a new delete settings object when it needs defaults; nothing on
        /// this control ever changes it.
        /// </summary>
        protected override ISettings CreateDefaultSettings()
        {
            return new DeletePolicyActionSettings();
        }

        #endregion

        #region Overridden from PolicyActionAdministration
        /// <summary>
        /// Left empty because the control has no inputs whose enabled state depends on the
        /// administration right.
        /// </summary>
        protected override void SetControlAdministrationStatusCallback(bool administrationAllowed)
        { }

        #endregion

        #region Overridden from BasePluginAdministration

        public override string ModuleDescription
        {
            get
            {
                return DeletePolicyActionTextResource.GetText((int)this.LanguageID, (int)DeletePolicyActionTextResource.Index.PolicyAction_DeleteActionDescription);
            }
        }
        public override string ModuleFullName
        {
            get
            {
                return DeletePolicyActionTextResource.GetText((int)this.LanguageID, (int)DeletePolicyActionTextResource.Index.PolicyAction_DeleteActionName);
            }
        }
        
        /// <summary>
        /// The short name and the full name are the same localized string.
        /// </summary>
        public override string ModuleShortName
        {
            get
            {
                return this.ModuleFullName;
            }
        }

        /// <summary>
        /// Always true, since there are no inputs that could be invalid.
        /// </summary>
        public override bool ValidateSettings()
        {
            // Only "save" if no validation problems occure
            return true;
        }

        #endregion

        #endregion
        protected override void CreateChildControls()
        {
            this.Controls.Add(new LiteralControl(
                "<table cellpadding=\"2\" cellspacing=\"2\" style=\"border-width:0px;width:100%;\"><tr><td>"));
            // The resource text is a format string that takes four HTML fragments as arguments 0
            // to 3: bold start, bold end with a break, and two double breaks. The trailing breaks
            // add space below the text inside the cell.
            this.Controls.Add(new LiteralControl(
                string.Format(DeletePolicyActionTextResource.GetText((int)this.LanguageID, (int)DeletePolicyActionTextResource.Index.PolicyAction_Delete_PageDescription)
                    , "<b>", "</b><br/>", "<br/><br/>", "<br/><br/>") + "<br/><br/>"));
            this.Controls.Add(new LiteralControl("</td></tr></table>"));

            base.CreateChildControls();
        }
    }
}
