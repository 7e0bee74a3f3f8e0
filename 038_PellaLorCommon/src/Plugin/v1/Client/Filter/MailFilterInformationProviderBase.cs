#region Imports

using System;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.UserDirectory;

#endregion

namespace PellaLor.Common.Plugin.v1.Client.Filter
{
    /// <summary>
    /// Base of the information providers of the mail filters. A provider is bound to the mail
    /// direction and GUID of one filter module, and serializes both, so the administration can
    /// receive it over IPC.
    /// </summary>
    [Serializable]
    public abstract class MailFilterInformationProviderBase : FastSerializableObject, IMailFilterInformationProvider
    {
        #region Private member variables

        private MailDirectionEnum _mailDirection;

        private Guid _filterGuid;

        private Guid _policyPluginGroupGuid;

        #endregion

        #region Construction

        protected MailFilterInformationProviderBase()
        {
        }

        protected MailFilterInformationProviderBase(MailDirectionEnum mailDirection, Guid filterGuid)
        {
            _mailDirection = mailDirection;
            _filterGuid = filterGuid;
        }

        protected MailFilterInformationProviderBase(MailDirectionEnum mailDirection, string filterGuid)
            : this(mailDirection, new Guid(filterGuid))
        {
        }

        protected MailFilterInformationProviderBase(SerializationReader reader)
            : base(reader)
        {
        }

        protected MailFilterInformationProviderBase(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion

        #region Serialization

        public override void SerializeObjectData(SerializationWriter writer)
        {
            writer.Write((byte)_mailDirection);
            writer.Write(_filterGuid);
            writer.Write(_policyPluginGroupGuid);
        }

        public override void DeserializeObjectData(SerializationReader reader)
        {
            _mailDirection = (MailDirectionEnum)reader.ReadByte();
            _filterGuid = reader.ReadGuid();
            _policyPluginGroupGuid = reader.ReadGuid();
        }

        #endregion

        #region IMailFilterInformationProvider members

        /// <summary>
        /// The mail direction the filter works in.
        /// </summary>
        public MailDirectionEnum MailDirection
        {
            get { return _mailDirection; }
        }

        /// <summary>
        /// The mail direction the filter works in, under the name the filters, the policy actions
        /// and the engine use.
        /// </summary>
        public MailDirectionEnum SupportedMailDirection
        {
            get { return _mailDirection; }
        }

        /// <summary>
        /// The module GUID of the filter.
        /// </summary>
        public Guid FilterGuid
        {
            get { return _filterGuid; }
        }

        /// <summary>
        /// The default position of the filter among the mail filters of a policy (ascending).
        /// </summary>
        public abstract int DefaultFilterOrder { get; }

        /// <summary>
        /// Every kind of result the filter may produce.
        /// </summary>
        public virtual MailFilterProcessingResultTypeEnum ProcessingResultTypes
        {
            get { return MailFilterProcessingResultTypeEnum.Allow | MailFilterProcessingResultTypeEnum.Block; }
        }

        /// <summary>
        /// The licence type the solution's licence must provide for the filter: the anti-spam licence, unless the
        /// filter asks for another (the antivirus filter's AntiVirus). The engines run a filter only under the licence
        /// type it names (the SMTP edition's MailProcessor runs no filter of type None).
        /// </summary>
        public virtual MailFilterLicenseTypeRequiredEnum LicenseTypeRequired
        {
            get { return MailFilterLicenseTypeRequiredEnum.AntiSpam; }
        }

        /// <summary>
        /// Whether the filter filters the mail of the user: an antivirus filter when the user's
        /// virus filtering is on, any other filter when the user's spam filtering is on.
        /// </summary>
        public virtual bool ShouldFilterEmail(ISolutionUser user)
        {
            UserStateEnum required = (LicenseTypeRequired & MailFilterLicenseTypeRequiredEnum.AntiVirus) == MailFilterLicenseTypeRequiredEnum.AntiVirus
                ? UserStateEnum.AntivirusEnabled
                : UserStateEnum.FilterEnabled;

            return (user.UserState & required) == required;
        }

        public abstract string GetMailFilterTitle(int languageID);

        public abstract string GetMailFilterDescription(int languageID);

        /// <summary>
        /// Creates the settings a new filter of this kind starts with.
        /// </summary>
        public abstract IMailFilterSettings CreateDefaultGlobalSettings();

        /// <summary>
        /// Creates the per-user settings a user starts with, or null when the filter has none.
        /// </summary>
        public virtual IMailFilterUserSettings CreateDefaultUserSettings()
        {
            return null;
        }

        #endregion

        #region Administration

        /// <summary>
        /// True when users set their own settings of this filter.
        /// </summary>
        public virtual bool IsUserFilter
        {
            get { return false; }
        }

        /// <summary>
        /// True when the administration sets the filter's settings in the policies: the filter has
        /// global settings.
        /// </summary>
        public virtual bool IsGlobalFilter
        {
            get { return CreateDefaultGlobalSettings() != null; }
        }

        /// <summary>
        /// True when the filter has an administration page.
        /// </summary>
        public virtual bool HasAdmin
        {
            get { return true; }
        }

        /// <summary>
        /// The type of the administration control (a MailFilterAdministration of the web administration)
        /// of the filter's settings in a policy, or null when there is none.
        /// </summary>
        public virtual Type WebGlobalSettingsAdministration
        {
            get { return null; }
        }

        /// <summary>
        /// The type of the administration control (a MailFilterUserSettingsAdministration) of a mailbox's
        /// own settings of the filter, or null when there is none.
        /// </summary>
        public virtual Type WebUserSettingsAdministration
        {
            get { return null; }
        }

        /// <summary>
        /// The type of the Outlook toolbar administration of the user settings, or null when there
        /// is none.
        /// </summary>
        public virtual Type OutlookToolbarSettingsAdministration
        {
            get { return null; }
        }

        #endregion

        /// <summary>
        /// The filter's name in a language, as the enterprise administration's statistics graph asks for it (GraphImageStreamer): its title,
        /// the name of the language's culture and the encoding of the text; false when the filter has no title in it.
        /// </summary>
        public bool GetFilterName(int languageID, out string name, out string culture, out string encoding)
        {
            name = GetMailFilterTitle(languageID);
            try
            {
                culture = System.Globalization.CultureInfo.GetCultureInfo(languageID).Name;
            }
            catch (ArgumentException)
            {
                culture = System.Globalization.CultureInfo.InvariantCulture.Name;
            }
            encoding = System.Text.Encoding.UTF8.WebName;
            return !string.IsNullOrEmpty(name);
        }

        /// <summary>
        /// The plug-in group of the filter (its PolicyPluginGroupGuid), which the engine gives the provider it
        /// sends the administration (InstallationDetails): the Exchange site's older advanced page lists each group once.
        /// </summary>
        public Guid PolicyPluginGroupGuid
        {
            get { return _policyPluginGroupGuid; }
            internal set { _policyPluginGroupGuid = value; }
        }
    }
}
