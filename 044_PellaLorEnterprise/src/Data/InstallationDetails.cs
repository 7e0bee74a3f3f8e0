using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using PellaLor.Common;
using PellaLor.Common.Core.Antivirus;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Enterprise.Plugin.v1.Server;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Data;
using PellaLor.Common.IO;
using PellaLor.Common.Platform;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Common.Policy.Settings;
using PellaLor.Enterprise.Data.Help;
using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Enterprise.Data
{
    /// <summary>
    /// What an installation is made of, sent to the administration: the filters, policy actions and
    /// plug-in services the plug-in manager found, the supported mail directions, the licence state and
    /// the platform. Products derive from it (InstallationDetailsEx) and add their own data.
    /// </summary>
    [Serializable]
    public abstract class InstallationDetails : FastSerializableObject
    {
        #region Nested types

        /// <summary>
        /// A plug-in service of the installation: its information provider, and whether the host's
        /// service manager has it running.
        /// </summary>
        [Serializable]
        public sealed class PluginServiceInformation
        {
            private PluginServiceInformationProviderBase _informationProvider;
            private bool _isStarted;

            public PluginServiceInformation(PluginServiceInformationProviderBase informationProvider, bool isStarted)
            {
                _informationProvider = informationProvider;
                _isStarted = isStarted;
            }

            public PluginServiceInformation(SerializationReader reader)
            {
                _informationProvider = reader.ReadObject() as PluginServiceInformationProviderBase;
                _isStarted = reader.ReadBoolean();
                _isCertified = reader.ReadBoolean();
                _isSystemPlugin = reader.ReadBoolean();
            }

            public void SerializeObjectData(SerializationWriter writer)
            {
                writer.WriteObject(_informationProvider);
                writer.Write(_isStarted);
                writer.Write(_isCertified);
                writer.Write(_isSystemPlugin);
            }

            public PluginServiceInformationProviderBase InformationProvider { get { return _informationProvider; } }

            public bool IsStarted { get { return _isStarted; } }

            // The names the administration's older plug-in screens read, taken from the information provider.

            public Guid PluginGuid { get { return _informationProvider.PluginServiceGuid; } }

            /// <summary>
            /// The service's administration control (the provider's WebAdministration), or null.
            /// </summary>
            public Type AdminTypeName { get { return _informationProvider.WebAdministration; } }

            public string Filename { get { return PluginFilename(AdminTypeName, _informationProvider); } }

            public PellaLor.Common.Plugin.v1.UserDirectory.SecurityTypeEnum VisibleTo { get { return _informationProvider.VisibleTo; } }

            /// <summary>
            /// The service as the engine holds it: whether its assembly is certified (PluginCertificationManager) and
            /// whether it is a system plug-in, which the administration may not start or stop.
            /// </summary>
            public PluginServiceInformation(IPluginService pluginService, bool isStarted)
                : this(pluginService.InformationProvider, isStarted)
            {
                _isCertified = PluginCertificationManager.Current.IsCertified(pluginService);
                _isSystemPlugin = pluginService is ISystemPlugin;
            }

            private bool _isCertified;
            private bool _isSystemPlugin;

            public bool IsCertified { get { return _isCertified; } }

            public bool IsSystemPlugin { get { return _isSystemPlugin; } }

            /// <summary>
            /// The service's name and description in the administration's default language (2057), which the screens
            /// show when its administration control cannot be loaded.
            /// </summary>
            public string Name { get { return _informationProvider.GetPluginServiceTitle(2057); } }

            public string Description { get { return _informationProvider.GetPluginServiceDescription(2057); } }

            /// <summary>
            /// The version of the service's plug-in assembly.
            /// </summary>
            public string Version { get { return PluginVersion(_informationProvider); } }
        }

        #endregion Nested types

        #region Private member variables

        private MailDirectionSettingsCollection<MailFilterInformationProviderBase> _filterInformation = new MailDirectionSettingsCollection<MailFilterInformationProviderBase>();
        private MailDirectionSettingsCollection<PolicyActionInformationProviderBase> _policyActionInformation = new MailDirectionSettingsCollection<PolicyActionInformationProviderBase>();
        private List<PluginServiceInformation> _pluginServices = new List<PluginServiceInformation>();
        private MailDirectionEnum[] _supportedMailDirections = new MailDirectionEnum[0];
        private bool _isLicenseDisabled;
        private bool _isLicensePro;
        private string _productVersion = String.Empty;
        private string _platformName = String.Empty;
        private string _frameworkVersion = String.Empty;
        private UserDirectoryTypeEnum _userDirectoryType;
        private bool _virusFighterAvailable;
        private string _virusFighterVersion = String.Empty;
        private string _virusFighterDefinitionVersion = String.Empty;
        private DateTime _virusFighterDefinitionDate = DateTime.MinValue;
        private string _toolkitUserID = String.Empty;
        private string _installationID = String.Empty;
        private string _coreVersion = String.Empty;
        private bool _is64Bit;
        private EnterpriseLoginTypeEnum _loginType;
        private EnterpriseVideoGuideList _videoGuideList = new EnterpriseVideoGuideList();

        #endregion Private member variables

        #region Constructors

        /// <summary>
        /// Reads the plug-ins from the plug-in manager of the host's process and asks the product for its
        /// mail directions and licence state.
        /// </summary>
        protected InstallationDetails(PluginHost pluginHost)
        {
            if (pluginHost == null)
                throw new ArgumentNullException("pluginHost");

            PluginManager pluginManager = PluginManager.Current;
            IEnterprisePluginHost enterprisePluginHost = pluginHost as IEnterprisePluginHost;
            IPluginServiceManager pluginServiceManager = (enterprisePluginHost != null) ? enterprisePluginHost.PluginServiceManager : null;
            SetSupportedMailDirections(out _supportedMailDirections);

            // Each plug-in hands in its information provider, which travels to the administration.
            foreach (Guid pluginGuid in pluginManager.PluginOrder)
            {
                switch (pluginManager.GetPluginType(pluginGuid))
                {
                    case PluginTypeEnum.MailFilter:
                        IMailFilter mailFilter = pluginManager.NewMailFilterInstance(pluginGuid);
                        if (mailFilter != null)
                        {
                            MailFilterInformationProviderBase filterInformation = mailFilter.InformationProvider;
                            if (filterInformation != null)
                            {
                                filterInformation.PolicyPluginGroupGuid = mailFilter.PolicyPluginGroupGuid;
                                AddForMailDirection(_filterInformation, filterInformation.MailDirection, filterInformation);
                            }
                            pluginManager.ReleaseInstanceOf(mailFilter);
                        }
                        break;
                    case PluginTypeEnum.PolicyAction:
                        IPolicyAction policyAction = pluginManager.NewPolicyActionInstance(pluginGuid);
                        if (policyAction != null)
                        {
                            PolicyActionInformationProviderBase policyActionInformation = policyAction.InformationProvider;
                            if (policyActionInformation != null)
                            {
                                policyActionInformation.PolicyPluginGroupGuid = policyAction.PolicyPluginGroupGuid;
                                AddForMailDirection(_policyActionInformation, policyActionInformation.MailDirection, policyActionInformation);
                            }
                            pluginManager.ReleaseInstanceOf(policyAction);
                        }
                        break;
                    case PluginTypeEnum.PluginService:
                        // The running instance when the service manager has one, else a new one for its provider.
                        IPluginService pluginService = (pluginServiceManager != null) ? pluginServiceManager.GetPluginService(pluginGuid) : null;
                        if (pluginService != null)
                        {
                            _pluginServices.Add(new PluginServiceInformation(pluginService, pluginService.IsStarted));
                        }
                        else if ((pluginService = pluginManager.NewPluginServiceInstance(pluginGuid)) != null)
                        {
                            _pluginServices.Add(new PluginServiceInformation(pluginService, false));
                            pluginManager.ReleaseInstanceOf(pluginService);
                        }
                        break;
                }
            }

            SetLicenseDetails(out _isLicenseDisabled, out _isLicensePro);

            _productVersion = pluginHost.GetType().Assembly.GetName().Version.ToString();
            _platformName = Environment.OSVersion.ToString();
            _frameworkVersion = Environment.Version.ToString();
            _userDirectoryType = EnterpriseConfiguration.UserDirectoryType;
            // the user ID of the licence login, as the crash reports name the installation
            _toolkitUserID = Configuration.LastLoginUserID ?? String.Empty;
            _installationID = Configuration.InstallationID ?? String.Empty;
            _coreVersion = EnterpriseConfiguration.CoreVersion ?? String.Empty;
            _is64Bit = EnvironmentEx.Is64BitMode;
            _loginType = ReadLoginType();

            // The video guides of the partner, as the product's video guide manager read them from the master settings.
            EnterpriseVideoGuideInfoManager videoGuideInfoManager = ObjectContainer.ResolveSingleton<EnterpriseVideoGuideInfoManager>(true);
            if (videoGuideInfoManager != null && videoGuideInfoManager.List != null)
                _videoGuideList.AddRange(videoGuideInfoManager.List);

            // The antivirus core answers only when its engine is installed; otherwise the details stay empty.
            _virusFighterAvailable = Configuration.AntivirusEngineAvailable;
            if (_virusFighterAvailable)
                AntivirusCore.GlobalGetAntivirusEngineInformation(out _virusFighterVersion, out _virusFighterDefinitionVersion, out _virusFighterDefinitionDate);
        }

        protected InstallationDetails(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion Constructors

        #region Required overrides

        protected abstract void SetLicenseDetails(out bool isLicenseDisabled, out bool isLicensePro);

        protected abstract void SetSupportedMailDirections(out MailDirectionEnum[] supportedMailDirections);

        #endregion Required overrides

        #region Private methods

        /// <summary>
        /// Adds the provider to the list of its mail direction when the product supports that direction;
        /// a provider of every direction to the list of each supported direction.
        /// </summary>
        private void AddForMailDirection<T>(MailDirectionSettingsCollection<T> collection, MailDirectionEnum mailDirection, T item)
            where T : class
        {
            foreach (MailDirectionEnum supportedMailDirection in _supportedMailDirections)
            {
                // Directions that share a list (internal mail and its kinds) hold the provider once.
                if ((mailDirection == MailDirectionEnum.InboundOrOutboundOrInternalMail || mailDirection == supportedMailDirection)
                    && !collection[supportedMailDirection].Contains(item))
                    collection[supportedMailDirection].Add(item);
            }
        }

        /// <summary>
        /// The login type the products keep in the UserDirectory section of the configuration file (LoginType).
        /// </summary>
        private static EnterpriseLoginTypeEnum ReadLoginType()
        {
            string fileName = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]);
            if (FileHelper.FileExists(fileName))
            {
                using (ConfigurationFileManager configurationFile = new ConfigurationFileManager(fileName))
                {
                    ConfigurationFileManager.ConfigurationFileSection section;
                    if (configurationFile.TryGetFirstSection("UserDirectory", out section))
                        return (EnterpriseLoginTypeEnum)section.GetByte("LoginType", (byte)EnterpriseLoginTypeEnum.Unknown);
                }
            }
            return EnterpriseLoginTypeEnum.Unknown;
        }

        #endregion Private methods

        #region ISerializableObject Members

        public override void SerializeObjectData(SerializationWriter writer)
        {
            _filterInformation.SerializeObjectData(writer);
            _policyActionInformation.SerializeObjectData(writer);
            writer.Write(_pluginServices.Count);
            foreach (PluginServiceInformation service in _pluginServices)
                service.SerializeObjectData(writer);
            writer.Write(_supportedMailDirections.Length);
            foreach (MailDirectionEnum direction in _supportedMailDirections)
                writer.Write((int)direction);
            writer.Write(_isLicenseDisabled);
            writer.Write(_isLicensePro);
            writer.Write(_productVersion);
            writer.Write(_platformName);
            writer.Write(_frameworkVersion);
            writer.Write((byte)_userDirectoryType);
            writer.Write(_virusFighterAvailable);
            writer.Write(_virusFighterVersion ?? String.Empty);
            writer.Write(_virusFighterDefinitionVersion ?? String.Empty);
            writer.Write(_virusFighterDefinitionDate.Ticks);
            writer.Write(_toolkitUserID);
            writer.Write(_installationID);
            writer.Write(_coreVersion);
            writer.Write(_is64Bit);
            writer.Write((byte)_loginType);
            _videoGuideList.SerializeObjectData(writer);
        }

        public override void DeserializeObjectData(SerializationReader reader)
        {
            _filterInformation = new MailDirectionSettingsCollection<MailFilterInformationProviderBase>();
            _filterInformation.DeserializeObjectData(reader);
            _policyActionInformation = new MailDirectionSettingsCollection<PolicyActionInformationProviderBase>();
            _policyActionInformation.DeserializeObjectData(reader);
            _pluginServices = new List<PluginServiceInformation>();
            for (int i = reader.ReadInt32(); i > 0; --i)
                _pluginServices.Add(new PluginServiceInformation(reader));
            _supportedMailDirections = new MailDirectionEnum[reader.ReadInt32()];
            for (int i = 0; i < _supportedMailDirections.Length; ++i)
                _supportedMailDirections[i] = (MailDirectionEnum)reader.ReadInt32();
            _isLicenseDisabled = reader.ReadBoolean();
            _isLicensePro = reader.ReadBoolean();
            _productVersion = reader.ReadString();
            _platformName = reader.ReadString();
            _frameworkVersion = reader.ReadString();
            _userDirectoryType = (UserDirectoryTypeEnum)reader.ReadByte();
            _virusFighterAvailable = reader.ReadBoolean();
            _virusFighterVersion = reader.ReadString();
            _virusFighterDefinitionVersion = reader.ReadString();
            _virusFighterDefinitionDate = new DateTime(reader.ReadInt64());
            _toolkitUserID = reader.ReadString();
            _installationID = reader.ReadString();
            _coreVersion = reader.ReadString();
            _is64Bit = reader.ReadBoolean();
            _loginType = (EnterpriseLoginTypeEnum)reader.ReadByte();
            _videoGuideList = new EnterpriseVideoGuideList();
            _videoGuideList.DeserializeObjectData(reader);
        }

        #endregion ISerializableObject Members

        #region Public methods

        /// <summary>
        /// The information provider of the filter with the module GUID, in whichever mail direction it works; null when none is installed.
        /// </summary>
        public MailFilterInformationProviderBase GetFilter(Guid filterGuid)
        {
            foreach (MailDirectionEnum mailDirection in MailDirectionEnumIndexMapper.GetMailDirectionEnumerator())
            {
                MailFilterInformationProviderBase filter = _filterInformation[mailDirection].Find(delegate(MailFilterInformationProviderBase f) { return f.FilterGuid == filterGuid; });
                if (filter != null)
                    return filter;
            }
            return null;
        }

        /// <summary>
        /// The information providers of the filters of the mail direction; none when the product does not support it.
        /// </summary>
        public List<MailFilterInformationProviderBase> GetFilters(MailDirectionEnum mailDirection)
        {
            return _filterInformation[mailDirection];
        }

        /// <summary>
        /// The information provider of the policy action with the module GUID; null when none is installed.
        /// </summary>
        public PolicyActionInformationProviderBase GetPolicyAction(Guid policyActionGuid)
        {
            foreach (MailDirectionEnum mailDirection in MailDirectionEnumIndexMapper.GetMailDirectionEnumerator())
            {
                PolicyActionInformationProviderBase policyAction = _policyActionInformation[mailDirection].Find(delegate(PolicyActionInformationProviderBase a) { return a.PolicyActionGuid == policyActionGuid; });
                if (policyAction != null)
                    return policyAction;
            }
            return null;
        }

        /// <summary>
        /// The information providers of the policy actions of the mail direction; none when the product does not support it.
        /// </summary>
        public List<PolicyActionInformationProviderBase> GetPolicyActions(MailDirectionEnum mailDirection)
        {
            return _policyActionInformation[mailDirection];
        }

        public PluginServiceInformation GetPluginService(Guid pluginServiceGuid)
        {
            return _pluginServices.Find(delegate(PluginServiceInformation s) { return s.InformationProvider != null && s.InformationProvider.PluginServiceGuid == pluginServiceGuid; });
        }

        #endregion Public methods

        #region Properties

        public List<PluginServiceInformation> PluginServices { get { return _pluginServices; } }

        public MailDirectionEnum[] SupportedMailDirections { get { return _supportedMailDirections; } }

        public bool IsLicenseDisabled { get { return _isLicenseDisabled; } }

        public bool IsLicensePro { get { return _isLicensePro; } }

        public string ProductVersion { get { return _productVersion; } }

        public string PlatformName { get { return _platformName; } }

        public string FrameworkVersion { get { return _frameworkVersion; } }

        public UserDirectoryTypeEnum UserDirectoryType { get { return _userDirectoryType; } }

        public bool VIRUSfighterAvailable { get { return _virusFighterAvailable; } }

        public string VIRUSfighterVersion { get { return _virusFighterVersion; } }

        public string VIRUSfighterDefinitionVersion { get { return _virusFighterDefinitionVersion; } }

        public DateTime VIRUSfighterDefinitionDate { get { return _virusFighterDefinitionDate; } }

        /// <summary>
        /// The user ID of the installation's licence login (Configuration.LastLoginUserID); empty before the first.
        /// </summary>
        public string ToolkitUserID { get { return _toolkitUserID; } }

        public string InstallationID { get { return _installationID; } }

        /// <summary>
        /// The file version of the scanning core (EnterpriseConfiguration.CoreVersion).
        /// </summary>
        public string CoreVersion { get { return _coreVersion; } }

        /// <summary>
        /// Whether the engine runs as a 64 bit process.
        /// </summary>
        public bool Is64Bit { get { return _is64Bit; } }

        /// <summary>
        /// How users log in to the administration (LoginType of the configuration file's UserDirectory section).
        /// </summary>
        public EnterpriseLoginTypeEnum LoginType { get { return _loginType; } }

        /// <summary>
        /// The video guides of the partner (EnterpriseVideoGuideInfoManager.List when the engine read them).
        /// </summary>
        public EnterpriseVideoGuideList VideoGuideList { get { return _videoGuideList; } }

        #endregion Properties

        /// <summary>
        /// A filter of the installation as the administration's older screens name it: its information provider, with the file that holds
        /// its administration controls and their types.
        /// </summary>
        public sealed class FilterInformation
        {
            private readonly MailFilterInformationProviderBase _informationProvider;

            public FilterInformation(MailFilterInformationProviderBase informationProvider)
            {
                _informationProvider = informationProvider;
            }

            public static implicit operator FilterInformation(MailFilterInformationProviderBase informationProvider)
            {
                return (informationProvider == null) ? null : new FilterInformation(informationProvider);
            }

            public MailFilterInformationProviderBase InformationProvider { get { return _informationProvider; } }

            public Guid FilterGuid { get { return _informationProvider.FilterGuid; } }

            /// <summary>
            /// The policy settings' administration control (WebGlobalSettingsAdministration), or null.
            /// </summary>
            public Type AdminTypeName { get { return _informationProvider.WebGlobalSettingsAdministration; } }

            /// <summary>
            /// The mailbox settings' administration control (WebUserSettingsAdministration), or null.
            /// </summary>
            public Type UserAdminTypeName { get { return _informationProvider.WebUserSettingsAdministration; } }

            /// <summary>
            /// The plug-in file the administration controls are loaded from (that of the provider when it names none).
            /// </summary>
            public string Filename { get { return PluginFilename(AdminTypeName ?? UserAdminTypeName, _informationProvider); } }

            /// <summary>
            /// The order the filter takes by default in a policy (the provider's DefaultFilterOrder).
            /// </summary>
            public int DefaultOrder { get { return _informationProvider.DefaultFilterOrder; } }

            /// <summary>
            /// The filter's name, description (in the administration's default language, 2057), the version of its plug-in
            /// assembly and its plug-in group, as the Exchange administration's older advanced page lists them.
            /// </summary>
            public string Name { get { return _informationProvider.GetMailFilterTitle(2057); } }

            public string Description { get { return _informationProvider.GetMailFilterDescription(2057); } }

            public string Version { get { return PluginVersion(_informationProvider); } }

            public Guid PolicyPluginGroupGuid { get { return _informationProvider.PolicyPluginGroupGuid; } }
        }

        /// <summary>
        /// A policy action of the installation as the administration's older screens name it.
        /// </summary>
        public sealed class PolicyActionInformation : IComparable<PolicyActionInformation>
        {
            private readonly PolicyActionInformationProviderBase _informationProvider;

            public PolicyActionInformation(PolicyActionInformationProviderBase informationProvider)
            {
                _informationProvider = informationProvider;
            }

            public static implicit operator PolicyActionInformation(PolicyActionInformationProviderBase informationProvider)
            {
                return (informationProvider == null) ? null : new PolicyActionInformation(informationProvider);
            }

            public PolicyActionInformationProviderBase InformationProvider { get { return _informationProvider; } }

            public Guid PolicyActionGuid { get { return _informationProvider.PolicyActionGuid; } }

            /// <summary>
            /// The action's administration control (the provider's WebAdministration), or null.
            /// </summary>
            public Type AdminTypeName { get { return _informationProvider.WebAdministration; } }

            public string Filename { get { return PluginFilename(AdminTypeName, _informationProvider); } }

            public bool SupportsPolicyActionType(PolicyActionTypeEnum policyActionType)
            {
                return _informationProvider.SupportsPolicyActionType(policyActionType);
            }

            /// <summary>
            /// The action's name, description (in the administration's default language, 2057), the version of its plug-in
            /// assembly and its plug-in group, as the Exchange administration's older advanced page lists them.
            /// </summary>
            public string Name { get { return _informationProvider.GetPolicyActionTitle(2057); } }

            public string Description { get { return _informationProvider.GetPolicyActionDescription(2057); } }

            public string Version { get { return PluginVersion(_informationProvider); } }

            public Guid PolicyPluginGroupGuid { get { return _informationProvider.PolicyPluginGroupGuid; } }

            /// <summary>
            /// Actions sort in the order they take by default in a policy (DefaultPolicyActionOrder).
            /// </summary>
            public int CompareTo(PolicyActionInformation other)
            {
                return (other == null) ? 1 : _informationProvider.DefaultPolicyActionOrder.CompareTo(other._informationProvider.DefaultPolicyActionOrder);
            }
        }

        /// <summary>
        /// The file of the plug-in assembly that holds the administration type, else the information provider.
        /// </summary>
        private static string PluginFilename(Type adminType, object informationProvider)
        {
            return ((adminType != null) ? adminType : informationProvider.GetType()).Assembly.Location;
        }

        /// <summary>
        /// The version of the plug-in assembly that holds the information provider.
        /// </summary>
        private static string PluginVersion(object informationProvider)
        {
            return informationProvider.GetType().Assembly.GetName().Version.ToString(4);
        }
    }
}
