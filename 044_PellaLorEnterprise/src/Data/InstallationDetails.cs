using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PellaLor.Common;
using PellaLor.Common.Core.Antivirus;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Enterprise.Plugin.v1.Server;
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
		/// One plug-in found by the plug-in manager.
		/// </summary>
		[Serializable]
		public abstract class PluginInformationBase
		{
			private Guid _pluginGuid;
			private string _name;
			private bool _hasAdministrationModule;

			protected PluginInformationBase(Guid pluginGuid, string name, bool hasAdministrationModule)
			{
				_pluginGuid = pluginGuid;
				_name = name ?? String.Empty;
				_hasAdministrationModule = hasAdministrationModule;
			}

			protected PluginInformationBase(SerializationReader reader)
			{
				_pluginGuid = new Guid(reader.ReadString());
				_name = reader.ReadString();
				_hasAdministrationModule = reader.ReadBoolean();
			}

			public virtual void SerializeObjectData(SerializationWriter writer)
			{
				writer.Write(_pluginGuid.ToString());
				writer.Write(_name);
				writer.Write(_hasAdministrationModule);
			}

			public Guid PluginGuid { get { return _pluginGuid; } }

			public string Name { get { return _name; } }

			public bool HasAdministrationModule { get { return _hasAdministrationModule; } }
		}

		/// <summary>A mail filter of the installation.</summary>
		[Serializable]
		public sealed class FilterInformation : PluginInformationBase
		{
			public FilterInformation(Guid pluginGuid, string name, bool hasAdministrationModule) : base(pluginGuid, name, hasAdministrationModule) { }

			public FilterInformation(SerializationReader reader) : base(reader) { }
		}

		/// <summary>A policy action of the installation.</summary>
		[Serializable]
		public sealed class PolicyActionInformation : PluginInformationBase
		{
			public PolicyActionInformation(Guid pluginGuid, string name, bool hasAdministrationModule) : base(pluginGuid, name, hasAdministrationModule) { }

			public PolicyActionInformation(SerializationReader reader) : base(reader) { }
		}

		/// <summary>A plug-in service of the installation, and whether its service manager has it running.</summary>
		[Serializable]
		public sealed class PluginServiceInformation : PluginInformationBase
		{
			private bool _isStarted;

			public PluginServiceInformation(Guid pluginGuid, string name, bool hasAdministrationModule, bool isStarted)
				: base(pluginGuid, name, hasAdministrationModule)
			{
				_isStarted = isStarted;
			}

			public PluginServiceInformation(SerializationReader reader) : base(reader)
			{
				_isStarted = reader.ReadBoolean();
			}

			public override void SerializeObjectData(SerializationWriter writer)
			{
				base.SerializeObjectData(writer);
				writer.Write(_isStarted);
			}

			public bool IsStarted { get { return _isStarted; } }
		}

		#endregion Nested types

		#region Private member variables

		private List<FilterInformation> _filters = new List<FilterInformation>();
		private List<PolicyActionInformation> _policyActions = new List<PolicyActionInformation>();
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
			foreach (Guid pluginGuid in pluginManager.PluginOrder)
			{
				string name = pluginManager.GetPluginName(pluginGuid, 0);
				bool hasAdministration = pluginManager.HasPluginAdministrationModule(pluginGuid);
				switch (pluginManager.GetPluginType(pluginGuid))
				{
					case PluginTypeEnum.MailFilter:
						_filters.Add(new FilterInformation(pluginGuid, name, hasAdministration));
						break;
					case PluginTypeEnum.PolicyAction:
						_policyActions.Add(new PolicyActionInformation(pluginGuid, name, hasAdministration));
						break;
					case PluginTypeEnum.PluginService:
						IPluginService pluginService = (pluginServiceManager != null) ? pluginServiceManager.GetPluginService(pluginGuid) : null;
						_pluginServices.Add(new PluginServiceInformation(pluginGuid, name, hasAdministration, (pluginService != null) && pluginService.IsStarted));
						break;
				}
			}

			SetSupportedMailDirections(out _supportedMailDirections);
			SetLicenseDetails(out _isLicenseDisabled, out _isLicensePro);

			_productVersion = pluginHost.GetType().Assembly.GetName().Version.ToString();
			_platformName = Environment.OSVersion.ToString();
			_frameworkVersion = Environment.Version.ToString();
			_userDirectoryType = EnterpriseConfiguration.UserDirectoryType;
			// the user ID of the licence login, as the crash reports name the installation
			_toolkitUserID = Configuration.LastLoginUserID ?? String.Empty;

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

		#region ISerializableObject Members

		public override void SerializeObjectData(SerializationWriter writer)
		{
			writer.Write(_filters.Count);
			foreach (FilterInformation filter in _filters)
				filter.SerializeObjectData(writer);
			writer.Write(_policyActions.Count);
			foreach (PolicyActionInformation action in _policyActions)
				action.SerializeObjectData(writer);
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
		}

		public override void DeserializeObjectData(SerializationReader reader)
		{
			_filters = new List<FilterInformation>();
			for (int i = reader.ReadInt32(); i > 0; --i)
				_filters.Add(new FilterInformation(reader));
			_policyActions = new List<PolicyActionInformation>();
			for (int i = reader.ReadInt32(); i > 0; --i)
				_policyActions.Add(new PolicyActionInformation(reader));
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
		}

		#endregion ISerializableObject Members

		#region Public methods

		public FilterInformation GetFilter(Guid filterGuid)
		{
			return _filters.Find(delegate(FilterInformation f) { return f.PluginGuid == filterGuid; });
		}

		/// <summary>
		/// The filters of the installation when the product supports the given mail direction; none otherwise.
		/// </summary>
		public FilterInformation[] GetFilters(MailDirectionEnum mailDirection)
		{
			return (Array.IndexOf(_supportedMailDirections, mailDirection) >= 0) ? _filters.ToArray() : new FilterInformation[0];
		}

		public PolicyActionInformation GetPolicyAction(Guid policyActionGuid)
		{
			return _policyActions.Find(delegate(PolicyActionInformation a) { return a.PluginGuid == policyActionGuid; });
		}

		public PluginServiceInformation GetPluginService(Guid pluginServiceGuid)
		{
			return _pluginServices.Find(delegate(PluginServiceInformation s) { return s.PluginGuid == pluginServiceGuid; });
		}

		#endregion Public methods

		#region Properties

		public PluginServiceInformation[] PluginServices { get { return _pluginServices.ToArray(); } }

		public PolicyActionInformation[] PolicyActions { get { return _policyActions.ToArray(); } }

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

		#endregion Properties
	}
}
