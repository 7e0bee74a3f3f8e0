/*
 * Scans a mail's bodies for private data such as card or social security numbers and turns a hit
 * into a filter verdict. LoadSettingsCallback builds a parser collection from the configured
 * validator GUID lists and stores the clean type. FilterMessageCallback then runs those parsers
 * over the sanitized HTML body, falling back to the text body. On a hit it adds a header and a
 * reason and picks a result from the clean type; for the replace action it attaches
 * ReplaceWithSafeContent, which builds the replacement mail. The validator manager is held from
 * the first load until UninitializeMailFilterCallback disposes it.
 */
using System;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Parser.Spart.Scanners;
using System.Collections.Generic;
using PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.CreditCardValidators;
using PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.SocialSecurityNumberValidators;
using PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.Parsers;
using PellaLor.Common.Policy.Filter.PrivacyInformation.Validators;
using PellaLor.Common.Parser.Spart;
using PellaLor.Common.Policy.Filter.Fenvonix;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Mail.Mime;
using NMimeKit = PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Core.Mail;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation
{
    public abstract class PrivacyInformationFilterBase : MailFilter
    {
        private static readonly Guid POLICY_PLUGIN_GROUP_GUID = new Guid("{39628E03-F67E-4195-94C7-4818F90E8604}");

        private readonly PrivacyInformationFilterInformationProvider _informationProvider;
        /// <summary>
        /// Null until settings with at least one validator GUID are loaded; while it is null, every
        /// message stays Positive and is never scanned.
        /// </summary>
        private ValidatorParserCollection _parserCollection = null;
        private ValidatorManager _validatorManager = null;
        private PrivacyInformationFilterSettings.CleanTypeEnum _cleanType;

        /// <summary>
        /// Until settings load, the clean type is the provider's default for its supported mail
        /// direction.
        /// </summary>
        protected PrivacyInformationFilterBase(MailFilterInformationProviderBase informationProvider)
        {
            this._informationProvider = informationProvider as PrivacyInformationFilterInformationProvider;
            this._cleanType = PrivacyInformationFilterInformationProvider.GetDefaultCleanType(informationProvider.SupportedMailDirection);
        }

        protected override void FilterMessageCallback(IMailFilterTransaction transaction)
        {
            // Positive is the starting verdict and is kept when no parsers are loaded or nothing
            // is found.
            transaction.CacheFilterResult = MailFilterCacheFilterResultEnum.PositiveOrNegative;
            transaction.FilterResult.Result = MailFilterResponseEnum.Positive;

            if (this._parserCollection != null)
            {
                IMail request = transaction.Mail;

                String htmlBody;
                // The HTML is sanitized before parsing, and a missing body becomes null so it is
                // skipped.
                htmlBody = request.TryGetHtmlBody(out htmlBody) ? Functions.SanitizeHtmlString(htmlBody) : null;

                String textBody;
                textBody = request.TryGetTextBody(out textBody) ? textBody : null;

                IValidator detectedValidator = null;

                if (htmlBody != null)
                {
                    detectedValidator = this._parserCollection.ParseMain(new StringScanner(htmlBody));
                }
                // The text body is scanned only when there is no HTML or the HTML found nothing,
                // so at most one validator is reported per message.
                if ((detectedValidator == null) && (textBody != null))
                {
                    detectedValidator = this._parserCollection.ParseMain(new StringScanner(textBody));
                }

                if (detectedValidator != null)
                {
                    String privacyInfoType = "Unknown";
                    // Card validators are tested first, so a validator implementing both
                    // interfaces is reported as a credit card.
                    if (detectedValidator is ICreditCardValidator)
                    {
                        privacyInfoType = "Credit card";
                    }
                    else if (detectedValidator is ISocialSecurityNumberValidator)
                    {
                        privacyInfoType = "Social Security Number";
                    }

                    // The title is always taken in UK English, so the header and reason text do
                    // not follow the user's language.
                    String informationValidatorTitle = detectedValidator.GetTitle((int)Resources.Text.TextResource.LCIDEnum.English_United_Kingdom);

                    transaction.FilterResult.MailHeaders.Add(new NMimeKit.MailHeaderItem("X-PellaLor-PrivacyInformation-Filter", informationValidatorTitle + "(" + privacyInfoType + ")"));
                    transaction.FilterResult.Reason = "Private [" + informationValidatorTitle + "] (" + privacyInfoType + ") information found";

                    // DeleteEmail gives Negative, LeaveEmailIntact gives Undecided, and
                    // ReplaceContentWithSafeContent gives Undecided plus the replacement handler;
                    // any other clean type keeps Positive, even though the header and reason are
                    // already set.
                    switch (this._cleanType)
                    {
                        case PrivacyInformationFilterSettings.CleanTypeEnum.DeleteEmail:
                            {
                                transaction.FilterResult.Result = MailFilterResponseEnum.Negative;
                                break;
                            }
                        case PrivacyInformationFilterSettings.CleanTypeEnum.LeaveEmailIntact:
                            {
                                transaction.FilterResult.Result = MailFilterResponseEnum.Undecided;
                                break;
                            }
                        case PrivacyInformationFilterSettings.CleanTypeEnum.ReplaceContentWithSafeContent:
                            {
                                transaction.FilterResult.Result = MailFilterResponseEnum.Undecided;
                                transaction.FilterResult.EmailManipulationHandler = ReplaceWithSafeContent;

                                break;
                            }
                    }
                }
            }
        }
        /// <summary>
        /// Releases the manager taken in LoadSettingsCallback and clears the field, so a later load
        /// fetches ValidatorManager.Current again.
        /// </summary>
        protected override void UninitializeMailFilterCallback()
        {
            if (this._validatorManager != null)
            {
                this._validatorManager.Dispose();
                this._validatorManager = null;
            }
        }

        #region Common support functions

        public override Guid PolicyPluginGroupGuid
        {
            get { return POLICY_PLUGIN_GROUP_GUID; }
        }
        public override MailFilterInformationProviderBase InformationProvider
        {
            get { return this._informationProvider; }
        }

        protected override void LoadSettingsCallback(IMailFilterSettings settings)
        {
            // Settings of any other type become null here and are ignored, leaving the parsers and
            // clean type unchanged.
            this.LoadSettingsCallback(settings as PrivacyInformationFilterSettings);
        }
        private void LoadSettingsCallback(PrivacyInformationFilterSettings settings)
        {
            if (settings != null)
            {
                // If both GUID lists are empty, the parser collection is cleared, which turns
                // scanning off.
                if ((settings.CreditcardValidatorGuidList.Count > 0) || (settings.SocialSecurityNumberValidatorGuidList.Count > 0))
                {
                    if (this._validatorManager == null)
                    {
                        // The manager is fetched once and reused by later loads.
                        this._validatorManager = ValidatorManager.Current;
                    }


                    List<IValidator> informationValidatorCollection = this._validatorManager.GetValidators(settings.CreditcardValidatorGuidList, settings.SocialSecurityNumberValidatorGuidList);

                    this._parserCollection = this._validatorManager.BuildParserCollection(informationValidatorCollection);
                }
                else
                {
                    this._parserCollection = null;
                }

                // The clean type is updated even when scanning is off.
                this._cleanType = settings.CleanType;
            }
        }

        /// <summary>
        /// Nothing to clear; the parsers are rebuilt only when settings are loaded.
        /// </summary>
        public override void ClearCache()
        {
            return;
        }

        public override Guid UpdateModuleGUID
        {
            get { return FilterCommonConfiguration.UPDATE_MODULE_GUID; }
        }

        public override String GetModuleDescription(Int32 languageID)
        {
            return PrivacyInformationFilterTextResource.GetText(languageID, PrivacyInformationFilterTextResource.TextIDModuleDescription);
        }
        public override String GetModuleFullName(Int32 languageID)
        {
            return PrivacyInformationFilterTextResource.GetText(languageID, PrivacyInformationFilterTextResource.TextIDModuleFullName);
        }

        #endregion

        #region Helper functions

        /// <summary>
        /// Builds a replacement mail whose body is the localized notice with the reason put into
        /// its {0} after a blank line (bold in HTML). On success it returns true with
        /// manipulatedEmail set. On any exception it logs, disposes the partly built mail and
        /// returns false with manipulatedEmail null.
        /// </summary>
        static private Boolean ReplaceWithSafeContent(IPluginMail originalEmail, IPluginUser user, String filterResultReason, out IPluginMail manipulatedEmail)
        {
            manipulatedEmail = null;

            IMail solutionEmail = null;

            try
            {
                ISolutionEmailFormatter solutionEmailFormatter = ObjectContainer.ResolveSingleton<ISolutionEmailFormatter>(true);

                String htmlBody = String.Format(PrivacyInformationFilterTextResource.GetText(user.LanguageID, PrivacyInformationFilterTextResource.TextIDReplaceWithSafeContentBody), "<br/><br/><b>" + filterResultReason + "</b>");
                String plainTextBody = String.Format(PrivacyInformationFilterTextResource.GetText(user.LanguageID, PrivacyInformationFilterTextResource.TextIDReplaceWithSafeContentBody), "\r\n\r\n" + filterResultReason);

                solutionEmail = solutionEmailFormatter.CreateSolutionEmail(htmlBody, true, null);
                solutionEmail.TextBody = plainTextBody;

                manipulatedEmail = new CoreMail(solutionEmail);
                manipulatedEmail.MailDirection = originalEmail.MailDirection;
                manipulatedEmail.SenderIPAddress = originalEmail.SenderIPAddress;
                manipulatedEmail.SenderEmailAddressCollection.AddRange(originalEmail.SenderEmailAddressCollection);

                // The wrapper now holds the content, so solutionEmail is disposed and nulled at
                // once, which also keeps the finally block from disposing it a second time.
                solutionEmail.Dispose();
                solutionEmail = null;

                // Copies every header except the address headers (BCC, CC, Errors-To, From,
                // Reply-To, Sender, To); each copied item is the same object the original holds,
                // and AddReference is called on it before the new mail takes it.
                foreach (NMimeKit.MailHeaderItem mailHeaderItem in originalEmail.AllHeaders)
                {
                    switch (mailHeaderItem.MailHeaderType)
                    {
                        case MailHeaderTypeEnum.BCC:
                        case MailHeaderTypeEnum.CC:
                        case MailHeaderTypeEnum.ERRORS_TO:
                        case MailHeaderTypeEnum.FROM:
                        case MailHeaderTypeEnum.REPLY_TO:
                        case MailHeaderTypeEnum.SENDER:
                        case MailHeaderTypeEnum.TO:
                            {
                                continue;
                            }
                    }

                    mailHeaderItem.AddReference();
                    manipulatedEmail.AllHeaders.Add(mailHeaderItem);
                }

                return true;
            }
            catch (Exception ex)
            {
                // Disposes a partly built mail so the caller gets null and has nothing to release.
                if (manipulatedEmail != null)
                {
                    manipulatedEmail.Dispose();
                    manipulatedEmail = null;
                }
                if (PellaLor.Common.Diagnostics.ExceptionLog.Enabled)
                {
                    PellaLor.Common.Diagnostics.ExceptionLog.Publish(ex, PellaLor.Common.Diagnostics.ExceptionLevelEnum.ExceptionLogCentralOnly);
                }
            }
            finally
            {
                // Still set only if the exception came before the wrapper took over the content.
                if (solutionEmail != null)
                {
                    solutionEmail.Dispose();
                    solutionEmail = null;
                }
            }

            return false;
        }

        #endregion
    }
}
