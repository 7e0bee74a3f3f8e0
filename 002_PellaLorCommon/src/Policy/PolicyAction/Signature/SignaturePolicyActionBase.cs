/*
 * Appends configured plain-text and HTML signatures to mail passing through the policy engine.
 * LoadSettingsCallback copies the signature texts, the apply flags and an image array into fields
 * that ApplyActionCallback reads for every message. The event subscriptions made in
 * InitializePolicyActionCallback schedule CheckDefaultSignature. Under the writer lock on
 * SyncObject, that method swaps a built-in default signature for the variant that fits the current
 * antivirus configuration and pushes the changed settings back through SetSettings.
 * GetSettingsCallback performs the same swap on settings it hands out.
 */
using System;
using System.IO;

using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Policy.PolicyAction.Signature.Outbound;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Threading;

namespace PellaLor.Common.Policy.PolicyAction.Signature
{
    /// <summary>
    /// The base class for the signature policy action.
    /// </summary>
    public abstract class SignaturePolicyActionBase : PolicyAction
    {
        #region Fields

        /// <summary>
        /// Signature texts as loaded from the settings; CheckDefaultSignature may later replace
        /// either one with another built-in default.
        /// </summary>
        private string _htmlSignature;
        private string _plainSignature;
        /// <summary>
        /// True only when the matching signature text is non-empty and the settings enable it;
        /// these two flags drive both Enabled and the early exit in ApplyActionCallback.
        /// </summary>
        private bool _applyHtmlSignature;
        private bool _applyPlainSignature;
        /// <summary>
        /// Always the length of _signatureImageData; zero means the HTML signature is inserted
        /// without converting the mail to another message object.
        /// </summary>
        private int _signatureAttachmentCount;
        /// <summary>
        /// Array copied from the settings' image list, never null once settings are loaded; each
        /// entry's Name is the text searched for in the HTML signature.
        /// </summary>
        private SignaturePolicyActionSettings.EmbeddedImageData[] _signatureImageData;
        /// <summary>
        /// Current settings object; CheckDefaultSignature edits it in place before passing it to
        /// SetSettings.
        /// </summary>
        private SignaturePolicyActionSettings _settings = new SignaturePolicyActionSettings();

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Creates a new instance of the <c>SignaturePolicyActionBase</c> class.
        /// </summary>
        /// <param name="informationProvider">The information provider.</param>
        protected SignaturePolicyActionBase(SignaturePolicyActionInformationProvider informationProvider)
            : base(informationProvider)
        {
        }

        #endregion Constructors

        protected override void InitializePolicyActionCallback()
        {
            base.InitializePolicyActionCallback();
            // Both event names route to the same handler, so either one triggers a delayed
            // default-signature check.
            SolutionEventPool.Current.Subscribe("FENVONIXUPDATESTARTTIMER", OnAntivirusEnabledChanged, true);
            SolutionEventPool.Current.Subscribe("FENVONIXUPDATESTOPTIMER", OnAntivirusEnabledChanged, true);
        }

        protected override void UninitializePolicyActionCallback()
        {
            base.UninitializePolicyActionCallback();
            // Removes exactly the two subscriptions added during initialization, with the same
            // handler, so these events stop reaching this action.
            SolutionEventPool.Current.Unsubscribe("FENVONIXUPDATESTARTTIMER", OnAntivirusEnabledChanged);
            SolutionEventPool.Current.Unsubscribe("FENVONIXUPDATESTOPTIMER", OnAntivirusEnabledChanged);
        }

        private void OnAntivirusEnabledChanged(object sender, EventArgs e)
        {
            // Have a delay with the signature update and check because the values may not be update yet in the beginning.
            TaskTimer.Current.AddTaskItem(new TaskItem(DateTime.UtcNow.AddSeconds(10), CheckDefaultSignature));
        }

        /// <summary>
        /// Only a text that equals one of the built-in defaults can change; a custom signature
        /// comes back unchanged and nothing is saved. When both texts change, SetSettings is called
        /// twice with the same object. The writer lock serializes this update with other code
        /// taking the lock on SyncObject.
        /// </summary>
        private void CheckDefaultSignature()
        {
            string convertedSignature;
            using (new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriterExclusiveLock))
            {
                // Update the HTML signature if needed.
                convertedSignature = SignaturePolicyActionSettings.ConvertDefaultSignature(_htmlSignature);
                // String equality compares content, so a signature that is already the right
                // variant causes no SetSettings call.
                if (convertedSignature != _htmlSignature)
                {
                    _htmlSignature = convertedSignature;
                    // The property setter also trims the text, while the field keeps the converted
                    // value as returned.
                    _settings.HtmlSignature = convertedSignature;
                    SetSettings(_settings);
                }

                // Update the plain signature if needed.
                convertedSignature = SignaturePolicyActionSettings.ConvertDefaultSignature(_plainSignature);
                if (convertedSignature != _plainSignature)
                {
                    _plainSignature = convertedSignature;
                    _settings.PlainSignature = convertedSignature;
                    SetSettings(_settings);
                }
            }
        }
        #region Public properties

        /// <summary>
        /// Gets the Guid for the policy plugin group.
        /// </summary>
        public override Guid PolicyPluginGroupGuid
        {
            get
            {
                return POLICY_PLUGIN_GROUP_GUID;
            }
        }

        /// <summary>
        /// Gets a bool value indicating if the policy plugin shares settings across the policy plugin group.
        /// </summary>
        public override bool SharesSettingsAcrossPolicyPluginGroup
        {
            get
            {
                // Each signature action keeps its own settings rather than sharing them across the
                // group identified by POLICY_PLUGIN_GROUP_GUID.
                return false;
            }
        }

        #endregion Public properties

        #region Public methods

        /// <summary>
        /// Load the settings used by the policy action.
        /// </summary>
        /// <param name="settings">The settings.</param>
        protected override void LoadSettingsCallback(IPolicyActionSettings settings)
        {
            // A null or non-signature settings object becomes null after the as-cast, and the
            // private overload then leaves all current fields untouched.
            LoadSettingsCallback(settings as SignaturePolicyActionSettings);
        }

        private void LoadSettingsCallback(SignaturePolicyActionSettings settings)
        {
            if (settings != null)
            {
                _settings = settings;

                // ToArray copies the list, so later edits to the settings' list do not change the
                // images used while sending; a null list yields an empty array.
                _signatureImageData = _settings.Images == null ? new SignaturePolicyActionSettings.EmbeddedImageData[0] : _settings.Images.ToArray();

                _signatureAttachmentCount = _signatureImageData.Length;

                _htmlSignature = _settings.HtmlSignature;
                _plainSignature = _settings.PlainSignature;
                // Example: ApplyHtmlSignature true with an empty HtmlSignature gives false, so an
                // enabled but blank signature is never inserted.
                _applyHtmlSignature = !String.IsNullOrEmpty(_htmlSignature) && _settings.ApplyHtmlSignature;
                _applyPlainSignature = !String.IsNullOrEmpty(_plainSignature) && _settings.ApplyPlainSignature;
            }
        }

        protected override IPolicyActionSettings GetSettingsCallback(IPolicyActionSettings settings)
        {
            if (settings is SignaturePolicyActionSettings)
            {
                // Swaps built-in defaults for the current antivirus variant before the base class
                // handles the settings; the object is modified in place.
                settings = SignaturePolicyActionSettings.ConvertDefaultSignature(settings as SignaturePolicyActionSettings);
            }

            return base.GetSettingsCallback(settings);
        }

        #endregion Public methods

        #region Public Properties

        /// <summary>
        /// Gets the module GUID.
        /// </summary>
        public override Guid UpdateModuleGUID
        {
            get { return PolicyActionCommonConfiguration.UPDATE_MODULE_GUID; }
        }

        /// <summary>
        /// Gets the Action Order.
        /// </summary>
        public override int ActionOrder
        {
            // Same value as DEFAULT_ACTION_ORDER in the information provider.
            get { return 8000; }
        }

        /// <summary>
        /// Gets a bool indicating whether the policy action is enabled.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                // Derived from the last loaded settings, so the action reports disabled until
                // settings with at least one usable signature are loaded.
                return _applyHtmlSignature || _applyPlainSignature;
            }
        }

        /// <summary>
        /// Gets a bool indicating whether the policy action plugin has been locked by the administrator.
        /// </summary>
        public override bool PluginAdmin
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Guid for this policy plugin group.
        /// </summary>
        private static readonly Guid POLICY_PLUGIN_GROUP_GUID = new Guid("{D66DA27D-AEDF-41DB-82A2-86BD3E5AF3AB}");

        #endregion Public Properties

        #region Policy Action Implementation

        /// <summary>
        /// Is called when the policy action plugin should apply actions to the specified message transaction.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="transaction">The message transaction where the policy action is applied to the e-mail.</param>
        /// <returns>A value indicating whether the policy action was applied.</returns>
        protected override PolicyActionApplyActionResult ApplyActionCallback(PellaLor.Common.Plugin.v1.UserDirectory.IPluginUser user, IMailTransaction transaction)
        {
            // Whitelisted mail and an action with no usable signature report an unknown result
            // rather than applied, and the mail stays untouched.
            if (transaction.FilterResult.Result == MailFilterResponseEnum.Whitelist || (!_applyHtmlSignature && !_applyPlainSignature))
            {
                return PolicyActionApplyActionResult.DEFAULT_VALUE_ACTION_UNKNOWN;
            }

            // Get the message...
            IPluginMail mail = transaction.Mail;

            // If the message is signed there's nothing we can do.
            if (mail.IsSMIME)
            {
                // Any body change would alter the signed content, so S/MIME mail is left as is yet
                // still reported as applied.
                return PolicyActionApplyActionResult.DEFAULT_VALUE_ACTION_APPLIED;
            }

            if (_applyPlainSignature)
            {
                if (mail.HasTextBody)
                {
                    // The plain signature is simply concatenated; the built-in defaults start with
                    // blank lines so they stand apart from the body text.
                    mail.TextBody = mail.TextBody + _plainSignature;
                }
            }

            if (_applyHtmlSignature)
            {
                string mailHtmlBody = mail.HtmlBody;
                if (!String.IsNullOrEmpty(mailHtmlBody))
                {
                    // An existing marker means a signature was already inserted, for example when
                    // the same mail passes the action again, so no second copy is added.
                    if (mailHtmlBody.IndexOf(SignaturePolicyActionSettings.SIGNATURE_HTML_MARKER, StringComparison.InvariantCulture) == -1)
                    {
                        // Inserts before the last closing body tag, falling back to the last
                        // closing html tag; with neither, the HTML signature is skipped. Example:
                        // a body ending in Hi, then a closing body tag and a closing html tag,
                        // gets the marker and signature straight after Hi, ahead of both tags.
                        int pos = mailHtmlBody.LastIndexOf("</body", StringComparison.OrdinalIgnoreCase);
                        if (pos == -1)
                        {
                            pos = mailHtmlBody.LastIndexOf("</html", StringComparison.OrdinalIgnoreCase);
                        }

                        if (pos != -1)
                        {
                            string htmlSignature = _htmlSignature;
                            IPluginMail clonedMail = null;
                            try
                            {
                                // Related image parts need a multipart structure, so only a
                                // signature with images converts the mail into a new message
                                // object; otherwise the original mail is edited directly.
                                if (_signatureAttachmentCount != 0)
                                {
                                    clonedMail = ObjectContainer.ResolveSingleton<MailFactory>(true).ConvertToMultipartMixed(mail);
                                }
                                else
                                {
                                    clonedMail = mail;
                                }

                                for (int image = 0; image != _signatureAttachmentCount; image++)
                                {
                                    SignaturePolicyActionSettings.EmbeddedImageData imageData = _signatureImageData[image];

                                    using (MemoryStream stream = new MemoryStream(imageData.ImageData))
                                    {
                                        // Each image becomes a related body part, and every
                                        // occurrence of its Name in the signature text is replaced
                                        // with the string AddRelatedBodyPart returns, so the HTML
                                        // can point at the embedded part.
                                        htmlSignature = htmlSignature.Replace(imageData.Name, clonedMail.AddRelatedBodyPart(stream, imageData.Name, imageData.ContentType));
                                    }
                                }

                                // The marker goes in front of the signature so the marker check
                                // above finds it on any later pass.
                                clonedMail.HtmlBody = mailHtmlBody.Substring(0, pos) + SignaturePolicyActionSettings.SIGNATURE_HTML_MARKER + htmlSignature + mailHtmlBody.Substring(pos);

                                if (clonedMail != null && !ReferenceEquals(clonedMail, mail))
                                {
                                    // The converted message replaces the transaction's mail;
                                    // clearing the local reference hands ownership to the
                                    // transaction, so the finally block does not dispose it.
                                    transaction.SetMail(clonedMail);
                                    clonedMail = null;
                                }
                            }
                            finally
                            {
                                // Reached with a non-null reference only when an exception left
                                // the converted copy unused, which is then disposed; the original
                                // mail is never disposed here.
                                if (clonedMail != null && !ReferenceEquals(clonedMail, mail))
                                {
                                    clonedMail.Dispose();
                                    clonedMail = null;
                                }
                            }
                        }
                    }
                }
            }

            // Reported as applied even when no closing tag was found or the HTML body was empty.
            return PolicyActionApplyActionResult.DEFAULT_VALUE_ACTION_APPLIED;
        }

        #endregion Policy Action Implementation

        #region Public methods

        /// <summary>
        /// Gets the plugin description text.
        /// </summary>
        /// <param name="languageID">Defines the language ID (LCID) used for translated text, i.e. 1033 for English or 1030 for Danish.</param>
        /// <returns>Plugin description.</returns>
        public override string GetModuleDescription(int languageID)
        {
            return SignaturePolicyActionTextResource.GetText(languageID, SignaturePolicyActionTextResource.TextIDEnum.Description);
        }

        /// <summary>
        /// Get the plugin full display name in the user interface.
        /// </summary>
        /// <param name="languageID">Defines the language ID (LCID) used for translated text, i.e. 1033 for English or 1030 for Danish.</param>
        /// <returns>Plugin full name.</returns>
        public override string GetModuleFullName(int languageID)
        {
            return SignaturePolicyActionTextResource.GetText(languageID, SignaturePolicyActionTextResource.TextIDEnum.FullName);
        }

        #endregion Public methods
    }
}
