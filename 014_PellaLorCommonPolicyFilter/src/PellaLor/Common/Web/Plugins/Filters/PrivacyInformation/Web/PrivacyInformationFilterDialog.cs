/*
 * Renders the privacy information filter's configuration dialog by filling a localized HTML
 * template with tab captions, help texts and a checkbox list of the credit card and social
 * security number validators that can be instantiated. PostProcessContentTemplate first calls
 * GetValidators. GetValidators asks the shared ValidatorManager for every registered validator
 * type, creates an instance of each, splits them by interface and sorts each group by localized
 * title. GetCredicardValidatorHtml and GetSocialSecurityNumberValidatorHtml turn the two lists
 * into HTML fragments, which are passed as positional arguments to string.Format. Nothing is
 * cached between calls, so each rendering rebuilds the validator lists.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Policy.Filter;
using PellaLor.Common.Policy.Filter.PrivacyInformation;
using PellaLor.Common.Policy.Filter.PrivacyInformation.Validators;
using PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.CreditCardValidators;
using PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.SocialSecurityNumberValidators;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls.FormValidation;

namespace PellaLor.Common.Web.Plugins.Filters.PrivacyInformation.Web
{
    /// <summary>
    /// Base class for privacy information filters.
    /// </summary>
    public class PrivacyInformationFilterDialog<TREQUESTCONTEXT> :
        MailFilterConfigurationDialog<TREQUESTCONTEXT>
        where TREQUESTCONTEXT : RequestHandlerContext
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public PrivacyInformationFilterDialog()
            : base("privacyinformationfilter", "privacyinformationfilter")
        {
        }

        /// <summary>
        /// Module Guids that indicates that the plug-in is supported by the server.
        /// </summary>
        public override Guid[] ModuleGuids
        {
            get
            {
                // A new array is built on each read, so a caller that changes its elements cannot
                // alter what later reads return.
                return new Guid[] { 
                    new Guid("{1212946E-EF8D-42E1-AA3E-92227BB0C997}"), 
                    new Guid("{D24F8CE9-C902-4D95-9F82-EE02707416E2}") };
            }
        }

        /// <summary>
        /// Initializes the title template value.
        /// </summary>
        /// <param name="languageID">The unique identifier of the language.</param>
        /// <returns>Title template value.</returns>
        protected override string InitializeTitleTemplate(int languageID)
        {
            // The same resource text is also passed as argument 9 of the content template, so the
            // dialog title and that template slot always match.
            return PrivacyInformationFilterTextResource.GetText(
                    languageID,
                    (int)PrivacyInformationFilterTextEnum.PrivacyFilterTitle);
        }

        /// <summary>
        /// Post-processes the dialog template.
        /// </summary>
        /// <param name="dialogTemplate">The resulting dialog template.</param>
        /// <param name="languageID">The unique identifier of the language.</param>
        /// <returns>The post-processed dialog HTML template.</returns>
        protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
        {
            List<ICreditCardValidator> creditCardInfoList;
            List<ISocialSecurityNumberValidator> socialSecurityNumberInfoList;
            // Both lists are filled and sorted before formatting because the HTML fragments built
            // from them are arguments 5 and 8 of the template.
            GetValidators(languageID, out creditCardInfoList, out socialSecurityNumberInfoList);

            // Arguments are positional: the template's placeholders run from {0} to {19} in the
            // order listed here. Inserting or removing an argument shifts every later index, and a
            // placeholder above {19} throws FormatException. Literal braces in the template must
            // be doubled. Arguments 13, 15 and 17 are the integer values of the precision levels,
            // matching the site-icon-precision-N classes that the validator rows emit, so the
            // legend and the rows share the same icons.
            return string.Format(
                dialogTemplate,
                PrivacyInformationFilterTextResource.GetText(
                    languageID,
                    (int)PrivacyInformationFilterTextEnum.TabCreditCards),
                PrivacyInformationFilterTextResource.GetText(
                    languageID,
                    (int)PrivacyInformationFilterTextEnum.TabSocialSecurity),
                PrivacyInformationFilterTextResource.GetText(
                    languageID,
                    (int)PrivacyInformationFilterTextEnum.TabHelp),
                CommonPhrases.GetText(
                    languageID,
                    CommonPhensEnum.Recipients),
                PrivacyInformationFilterTextResource.GetText(
                    languageID,
                    (int)PrivacyInformationFilterTextEnum.CreditCardNumbers),
                GetCredicardValidatorHtml(languageID, creditCardInfoList),
                PrivacyInformationFilterTextResource.GetText(
                    languageID,
                    (int)PrivacyInformationFilterTextEnum.UnderlinedDescriptionTag),
                PrivacyInformationFilterTextResource.GetText(
                    languageID,
                    (int)PrivacyInformationFilterTextEnum.SocialSecurityNumbers),
                GetSocialSecurityNumberValidatorHtml(languageID, socialSecurityNumberInfoList),
                PrivacyInformationFilterTextResource.GetText(
                    languageID,
                    (int)PrivacyInformationFilterTextEnum.PrivacyFilterTitle),
                PrivacyInformationFilterTextResource.GetText(
                    languageID,
                    (int)PrivacyInformationFilterTextEnum.HelpHtmlText),
                PrivacyInformationFilterTextResource.GetText(
                    languageID,
                    (int)PrivacyInformationFilterTextEnum.InformationAboutPrecisionLevels),
                PrivacyInformationFilterTextResource.GetText(
                    languageID,
                    (int)PrivacyInformationFilterTextEnum.InformationAboutPrecisionLevelsText),
                (int)ValidatorPrecision.VeryHigh,
                PrivacyInformationFilterTextResource.GetText(
                    languageID,
                    (int)PrivacyInformationFilterTextEnum.VeryHighPrecision),
                (int)ValidatorPrecision.Medium,
                PrivacyInformationFilterTextResource.GetText(
                    languageID,
                    (int)PrivacyInformationFilterTextEnum.MediumPrecision),
                (int)ValidatorPrecision.Low,
                PrivacyInformationFilterTextResource.GetText(
                    languageID,
                    (int)PrivacyInformationFilterTextEnum.LowPrecision),
                PrivacyInformationFilterTextResource.GetText(
                    languageID,
                    (int)PrivacyInformationFilterTextEnum.PrivacyInformationLastRowText));
        }

        /// <summary>
        /// Gets the credicard validator HTML.
        /// </summary>
        /// <param name="languageID">The unique identifier of the language.</param>
        /// <param name="creditCardInfoList">Creditcard info list.</param>
        /// <returns>The credicard validator HTML.</returns>
        private static string GetCredicardValidatorHtml(
            int languageID,
            List<ICreditCardValidator> creditCardInfoList)
        {
            StringBuilder stringBuilder = new StringBuilder();

            // Rows are emitted in list order, which GetValidators has already sorted; an empty
            // list yields an empty string.
            foreach (ICreditCardValidator creditcardValidatorInfo in creditCardInfoList)
            {
                // Each row is a col-xs-6 cell whose checkbox value is the Base64 form of the 16
                // bytes from Guid.ToByteArray(), always 24 characters ending in "==". ToByteArray
                // stores the first three Guid fields little-endian, so the bytes differ from the
                // hex text form, and reading the value back needs new Guid(bytes) on the decoded
                // array. The precision icon class ends in the integer value of
                // ValidationPrecision.
                stringBuilder.Append(
                    string.Concat(
                        "<div class='col-xs-6'><input type='checkbox' value='",
                        Convert.ToBase64String(creditcardValidatorInfo.ValidatorGuid.ToByteArray()),
                        "'/><div class='site-icon-creditcard ",
                        creditcardValidatorInfo.IconCss,
                        "'></div>",
                        "<div>",
                        creditcardValidatorInfo.GetTitle(languageID),
                        "</div>",
                        "<div class='site-icon-precision site-icon-precision-",
                        (int)creditcardValidatorInfo.ValidationPrecision,
                        "'></div></div>"));
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Gets the social security number validator HTML.
        /// </summary>
        /// <param name="languageID">The unique identifier of the language.</param>
        /// <param name="socialSecurityNumberInfoList">Information list about the social security number validators.</param>
        /// <returns>The social security number validator HTML.</returns>
        private static string GetSocialSecurityNumberValidatorHtml(
            int languageID,
            List<ISocialSecurityNumberValidator> socialSecurityNumberInfoList)
        {
            StringBuilder stringBuilder = new StringBuilder();

            foreach (ISocialSecurityNumberValidator socialSecurityNumberValidatorInfo in socialSecurityNumberInfoList)
            {
                // Same row layout as the credit card rows, except for a narrower col-xs-4 cell and
                // the validator's icon class placed before site-languageFlagIcon.
                stringBuilder.Append(
                    string.Concat(
                        "<div class='col-xs-4'><input type='checkbox' value='",
                        Convert.ToBase64String(socialSecurityNumberValidatorInfo.ValidatorGuid.ToByteArray()),
                        "'/><div class='",
                        socialSecurityNumberValidatorInfo.IconCss,
                        " site-languageFlagIcon'></div>",
                        "<div>",
                        socialSecurityNumberValidatorInfo.GetTitle(languageID),
                        "</div>",
                        "<div class='site-icon-precision site-icon-precision-",
                        (int)socialSecurityNumberValidatorInfo.ValidationPrecision,
                        "'></div></div>"));
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Gets the creditcard and social security number validators.
        /// </summary>
        /// <param name="languageID">The unique identifier of the language.</param>
        /// <param name="creditCardInfoList">Information list about the creditcard validator.</param>
        /// <param name="socialSecurityNumberInfoList">Information list about the social security number validator.</param>
        private static void GetValidators(
            int languageID,
            out List<ICreditCardValidator> creditCardInfoList,
            out List<ISocialSecurityNumberValidator> socialSecurityNumberInfoList)
        {
            // ValidatorManager.Current creates the shared manager on first use and otherwise adds
            // a reference to the existing instance; the using block disposes it when the lists are
            // built, pairing with the reference taken here.
            using (ValidatorManager validatorManager = ValidatorManager.Current)
            {
                // Created up front so both out parameters hold empty lists when the manager knows
                // no validator types; the HTML builders then produce empty strings.
                creditCardInfoList = new List<ICreditCardValidator>();
                socialSecurityNumberInfoList = new List<ISocialSecurityNumberValidator>();

                IValidator validator;
                foreach (Type type in validatorManager.GetAllValidatorTypes())
                {
                    // GetValidator(Type) builds a new instance through
                    // AssemblyInspector.CreateInstance and returns null if that throws, so a type
                    // that cannot be instantiated is skipped instead of failing the dialog.
                    validator = validatorManager.GetValidator(type);
                    if (validator != null)
                    {
                        // Saving validator information.
                        if (typeof(ICreditCardValidator).IsAssignableFrom(type))
                        {
                            // Because of the else-if, a type implementing both interfaces is
                            // listed only as a credit card validator, and a type implementing
                            // neither is dropped.
                            creditCardInfoList.Add(validator as ICreditCardValidator);
                        }
                        else if (typeof(ISocialSecurityNumberValidator).IsAssignableFrom(type))
                        {
                            socialSecurityNumberInfoList.Add(validator as ISocialSecurityNumberValidator);
                        }
                    }
                }

                // The culture comes from the language's ISO 639-1 code, so titles are ordered by
                // that language's collation rules; the CultureInfo constructor throws
                // CultureNotFoundException if the code is not a known culture name.
                System.Globalization.CultureInfo culture =
                    new System.Globalization.CultureInfo(TextResource.ISO639_1_LanguageCode(languageID));

                // Titles are compared through GetTitle(languageID), the same text shown in each
                // row, so the on-screen order is alphabetical in the viewer's language. List.Sort
                // is unstable, so validators with equal titles may appear in either order.
                creditCardInfoList.Sort(delegate(ICreditCardValidator p1, ICreditCardValidator p2) 
                { return culture.CompareInfo.Compare(
                    p1.GetTitle(languageID),
                    p2.GetTitle(languageID)); });

                // Sorted separately with the same comparison, so each tab is ordered on its own.
                socialSecurityNumberInfoList.Sort(delegate(ISocialSecurityNumberValidator p1, ISocialSecurityNumberValidator p2) 
                { return culture.CompareInfo.Compare(
                    p1.GetTitle(languageID),
                    p2.GetTitle(languageID)); });
            }
        }
    }
}
