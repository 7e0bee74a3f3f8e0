/*
 * Builds the configuration dialog for the Linger mail filter on top of
 * MailFilterConfigurationDialog. The overrides supply the module GUID and a language-specific
 * collection of weekday names with mandatory-field validation messages. They also supply the
 * dialog title and the texts that fill the dialog template's ten placeholders. The title is read
 * from the same resource text in two places, InitializeTitleTemplate and placeholder {8}, so both
 * show the same wording.
 */
using System;
using System.Collections.Specialized;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls.FormValidation;
using PellaLor.Common.Web.Plugins.Filters;
using PellaLor.MailGateway.Policy.Filter.Linger;

namespace PellaLor.MailGateway.Administration.Plugins.Filters.Linger.Web
{
    /// <summary>
    /// Configuration dialog for the Linger mail filter
    /// </summary>
    public sealed class LingerFilterDialog<TREQUESTCONTEXT> : MailFilterConfigurationDialog<TREQUESTCONTEXT>
        where TREQUESTCONTEXT : RequestHandlerContext
    {
        public LingerFilterDialog()
            : base("linger", "linger")
        {
        }

        /// <summary>
        /// Modules GUID, see IPlugin.
        /// </summary>
        public override Guid[] ModuleGuids
        {
            get
            {
                // A new array holding the same GUID is built on each read, so a caller that
                // changes the returned array does not affect later reads.
                return new Guid[] { new Guid("{A19C1F82-40B2-4638-A4C6-7F385068B3DE}") };
            }
        }

        /// <summary>
        /// Weekday text and error messages to client
        /// </summary>
        protected override NameValueCollection InitializeI18(int languageID)
        {
            // The keys are fixed English weekday names while the values are translated, so the
            // keys stay the same in every language.
            NameValueCollection i18 = new NameValueCollection();
            i18["monday"] = CommonPhrases.GetText(languageID, CommonPhrases.MON);
            i18["tuesday"] = CommonPhrases.GetText(languageID, CommonPhrases.TUE);
            i18["wednesday"] = CommonPhrases.GetText(languageID, CommonPhrases.WED);
            i18["thursday"] = CommonPhrases.GetText(languageID, CommonPhrases.THU);
            i18["friday"] = CommonPhrases.GetText(languageID, CommonPhrases.FRI);
            i18["saturday"] = CommonPhrases.GetText(languageID, CommonPhrases.SAT);
            i18["sunday"] = CommonPhrases.GetText(languageID, CommonPhrases.SUN);

            // Adds the messages for the Mandatory validator to the same collection that holds the
            // weekday names.
            FormValidationTextManager.AddCustomI18(i18, languageID, FormValidationFieldValidatorTypeEnum.Mandatory);
            return i18;
        }

        /// <summary>
        /// Title of filter, valid language specific HTML
        /// </summary>
        protected override string InitializeTitleTemplate(int languageID)
        {
            // Text 0 of the Linger resources is the title. PostProcessContentTemplate calls this
            // method again for placeholder {8}.
            return LingerFilterTextResource.GetText(languageID, 0);
        }

        /// <summary>
        /// Finalize content template to client
        /// </summary>
        protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
        {
            // dialogTemplate may use only the placeholders {0} to {9}, since a higher index makes
            // string.Format throw FormatException. Any literal braces in the template must be
            // doubled.
            return string.Format(
                dialogTemplate,
                CommonPhrases.GetText(languageID, CommonPhrases.DeliverySettings), //{0}
                CommonPhrases.GetText(languageID, CommonPhrases.Settings), //{1}
                LingerFilterTextResource.GetText(languageID, LingerFilterTextResource.DialogHeadingActions), //{2}
                LingerFilterTextResource.GetText(languageID, LingerFilterTextResource.DialogBottonTooltipLogCustom), //{3}
                LingerFilterTextResource.GetText(languageID, LingerFilterTextResource.DialogBottonTooltipLog), //{4}
                LingerFilterTextResource.GetText(languageID, LingerFilterTextResource.DialogHeadingTime), //{5}
                LingerFilterTextResource.GetText(languageID, LingerFilterTextResource.DialogTooltipTime), //{6}
                LingerFilterTextResource.GetText(languageID, LingerFilterTextResource.DialogTooltipDay), //{7}
                InitializeTitleTemplate(languageID), //{8}
                LingerFilterTextResource.GetText(languageID, LingerFilterTextResource.StatisticsHogLinger)  //{9}
            );
        }
    }
}
