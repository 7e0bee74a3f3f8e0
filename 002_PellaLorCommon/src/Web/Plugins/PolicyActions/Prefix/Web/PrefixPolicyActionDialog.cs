/*
 * Sets up the configuration dialog for the "prefix" policy action on top of the shared
 * policy-action dialog base. It names the modules the dialog applies to and supplies
 * language-specific form-validation texts and a title. It fills the content template's
 * placeholders with localized strings.
 */
using System;
using System.Collections.Specialized;
using PellaLor.Common.Web;
using PellaLor.Common.Policy.PolicyAction.Prefix;
using PellaLor.Common.Web.Controls.FormValidation;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Web.Plugins.PolicyActions.Prefix.Web
{
    public sealed class PrefixPolicyActionDialog<TREQUESTCONTEXT> :
        PolicyActionConfigurationDialog<TREQUESTCONTEXT>
        where TREQUESTCONTEXT : RequestHandlerContext
    {
        public PrefixPolicyActionDialog() : base("prefix") { }

        public override Guid[] ModuleGuids
        {
            get
            {
                // Builds a new array on each read, so a caller changing it cannot affect later
                // reads.
                return new Guid[] {
                new Guid("{A70E1938-CF1C-4d67-A47E-55FFFF8EFF8C}"),
                new Guid("{432FB9B6-9129-4EDD-A267-9D702B1B400F}"),
                new Guid("{F3DA53E2-12BB-4D79-B243-3E8322852949}")
            };
            }
        }

        protected override System.Collections.Specialized.NameValueCollection InitializeI18(int languageID)
        {
            NameValueCollection trans = new NameValueCollection();
            // Only the custom-validator texts for the given language are added to the collection.
            FormValidationTextManager.AddCustomI18(trans, languageID,
                FormValidationFieldValidatorTypeEnum.CustomValidator);
            return trans;
        }

        protected override string InitializeTitleTemplate(int languageID)
        {
            return PrefixSubjectTextResource.GetText(languageID, 0);
        }

        protected override string PostProcessContentTemplate(
            string dialogTemplate, int languageID)
        {
            // The five values fill placeholders {0} to {4} in this order, so the template must not
            // use an index above 4, or String.Format throws a FormatException.
            return String.Format(dialogTemplate,
                CommonPhrases.GetText(languageID, 37),
                PrefixSubjectTextResource.GetText(languageID, int.MinValue),
                PrefixSubjectTextResource.GetText(languageID, -2147483647),
                PrefixSubjectTextResource.GetText(languageID, 3),
                PrefixSubjectTextResource.GetText(languageID, 4));
        }
    }
}
