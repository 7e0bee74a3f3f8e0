/*
 * Supplies the shared footer for policy plugin configuration dialogs; BaseDialog's constructor
 * builds it once per language.
 */
namespace PellaLor.Common.Web.Plugins
{
    public abstract class PolicyPluginConfigurationDialog<TREQUESTCONTEXT> : PluginDialog<TREQUESTCONTEXT> where TREQUESTCONTEXT : RequestHandlerContext
    {
        #region Constructors and destructors

        protected PolicyPluginConfigurationDialog(string dialogName, string templateName, TemplateTypeEnum templateType)
            : base(dialogName, templateName, templateType)
        {

        }

        #endregion

        #region Resource templates initialization

        protected override string InitializeFooterTemplate(int languageID)
        {
            // Delete sits in a left-aligned group, and Save (styled btn-primary) and Cancel sit in
            // a right-aligned group. Every button carries data-dismiss='modal' and is told apart
            // by its site-btn-delete, site-btn-save or site-btn-cancel class. The labels come from
            // named CommonPhrases constants.
            var footerTemplate = "<div class='modal-footer site_modal_dialog_footer_bothsides_buttons'><div class='pull-left text-left'><button type='button' class='btn btn-default site-btn-delete' data-dismiss='modal'>" +
                                         PellaLor.Common.Resources.Text.CommonPhrases.GetText(languageID, PellaLor.Common.Resources.Text.CommonPhrases.Delete) +
                                         "</button></div><div class='pull-right text-right'><button type='button' class='btn btn-primary site-btn-save' data-dismiss='modal'>" +
                                         PellaLor.Common.Resources.Text.CommonPhrases.GetText(languageID, PellaLor.Common.Resources.Text.CommonPhrases.Save) +
                                         "</button><button type='button' class='btn btn-default site-btn-cancel site-btn-margin-left' data-dismiss='modal'>" +
                                         PellaLor.Common.Resources.Text.CommonPhrases.GetText(languageID, PellaLor.Common.Resources.Text.CommonPhrases.Cancel) +
                                         "</button></div></div>";
            return footerTemplate;
        }

        #endregion
    }
}
