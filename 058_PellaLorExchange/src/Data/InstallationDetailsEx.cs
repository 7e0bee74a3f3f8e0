/*
 * Captures install-time facts about the local server into a serializable snapshot. The constructor
 * reads the local server entry from the ServerDirectory singleton and the toolbar version from
 * ExchangeConfiguration. It then asks ExchangeServerVersionInfoManager for the current version
 * info and any available update version info. SerializeObjectData and DeserializeObjectData write
 * and read the added fields after the base class's data, in one fixed order that both methods must
 * keep in step. The two protected overrides give the base class its license flags and supported
 * mail directions.
 */
using System;
using System.Runtime.Serialization;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.License;
using PellaLor.Common.Plugin.v1;
using PellaLor.Enterprise.Plugin.v1.Server;
using PellaLor.Exchange.Platform.Exchange.Server;

namespace PellaLor.Exchange.Data
{
    /// <summary>
    /// Adds server-specific details to the base installation details; every field here is set
    /// either by the constructor or by DeserializeObjectData.
    /// </summary>
    [Serializable]
    public sealed class InstallationDetailsEx : PellaLor.Enterprise.Data.InstallationDetails
    {
        /// <summary>
        /// Written to the stream as a single byte, so the enum values stored here must fit in 0 to
        /// 255.
        /// </summary>
        private ExchangeServerVersionEnum _exchangeVersion;
        private string _exchangeServerName;
        private bool _exchangeIsIntegrated;
        private long _owaToolbarVersion;
        private string _exchangeInstallationDirectory;
        /// <summary>
        /// Stays null when the version-info lookup throws or when no local server is found.
        /// </summary>
        private ExchangeServerVersionInfo _currentExchangeServerVersionInfo;
        /// <summary>
        /// Null in the same cases as the current info; after a round trip an empty list also comes
        /// back as null.
        /// </summary>
        private ExchangeServerVersionInfo[] _updateExchangeServerVersionInfoList;

        /// <summary>
        /// The base receives the plugin host of the running engine, so ExchangeEngine.Current must
        /// be available before construction.
        /// </summary>
        public InstallationDetailsEx() : base(ExchangeEngine.Current.PluginHost)
        {
            // Null when no local server is registered; the else branch then fills placeholder
            // values instead.
            var localExchangeServer = ObjectContainer.ResolveSingleton<ServerDirectory>(true).LocalExchangeServer;
            if (localExchangeServer != null)
            {
                _exchangeVersion = localExchangeServer.ExchangeVersion;
                _exchangeServerName = localExchangeServer.Name;
                _exchangeIsIntegrated = localExchangeServer.IsIntegrated;
                _owaToolbarVersion = ExchangeConfiguration.OWAToolbarVersion;
                _exchangeInstallationDirectory = localExchangeServer.InstallationDirectory;
                // Any exception from the update check is swallowed so that construction still
                // succeeds, leaving both version-info fields null.
                try
                {
                    ObjectContainer.ResolveSingleton<ExchangeServerVersionInfoManager>(true).CheckUpdateAvailable(out _currentExchangeServerVersionInfo, out _updateExchangeServerVersionInfoList);
                }
                catch
                {
                    _currentExchangeServerVersionInfo = null;
                    _updateExchangeServerVersionInfoList = null;
                }
            }
            else
            {
                // Strings are set to empty rather than null; the two version-info fields keep
                // their default null.
                _exchangeVersion = ExchangeServerVersionEnum.Unknown;
                _exchangeServerName = String.Empty;
                _exchangeIsIntegrated = false;
                _owaToolbarVersion = 0;
                _exchangeInstallationDirectory = String.Empty;
            }
        }

        /// <summary>
        /// Hands the serialization info straight to the base constructor; nothing in this class
        /// reads info directly.
        /// </summary>
        private InstallationDetailsEx(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// The field order here is the wire format: base data, version byte, name, integrated flag,
        /// directory, toolbar version, current info, then a count followed by that many update
        /// entries. DeserializeObjectData must read in exactly this order.
        /// </summary>
        public override void SerializeObjectData(SerializationWriter writer)
        {
            base.SerializeObjectData(writer);
            writer.Write((byte)_exchangeVersion);
            writer.Write(_exchangeServerName);
            writer.Write(_exchangeIsIntegrated);
            writer.Write(_exchangeInstallationDirectory);
            writer.Write(_owaToolbarVersion);
            writer.WriteObject(_currentExchangeServerVersionInfo);
            // A null list is written as count 0 with no entries after it; a three-item list writes
            // 3 and then three objects.
            var count = (_updateExchangeServerVersionInfoList != null ? _updateExchangeServerVersionInfoList.Length : 0);
            writer.Write(count);
            for (int i = 0; i != count; ++i)
            {
                writer.WriteObject(_updateExchangeServerVersionInfoList[i]);
            }
        }


        public override void DeserializeObjectData(SerializationReader reader)
        {
            base.DeserializeObjectData(reader);
            // Cast back from the single byte written in SerializeObjectData.
            _exchangeVersion = (ExchangeServerVersionEnum)reader.ReadByte();
            _exchangeServerName = reader.ReadString();
            _exchangeIsIntegrated = reader.ReadBoolean();
            _exchangeInstallationDirectory = reader.ReadString();
            _owaToolbarVersion = reader.ReadInt64();
            // The as cast yields null when the object read is null or is not an
            // ExchangeServerVersionInfo.
            _currentExchangeServerVersionInfo = reader.ReadObject() as ExchangeServerVersionInfo;

            var count = reader.ReadInt32();
            // Count 0 gives a null list, matching how a null list was written, so an empty array
            // that was sent also comes back as null.
            _updateExchangeServerVersionInfoList = (count == 0 ? null : new ExchangeServerVersionInfo[count]);
            for (int i = 0; i != count; ++i)
            {
                _updateExchangeServerVersionInfoList[i] = reader.ReadObject() as ExchangeServerVersionInfo;
            }
        }


        /// <summary>
        /// Starts both flags at false and ORs in each license from the current license provider.
        /// One disabled license is enough to make isLicenseDisabled true, and one pro license is
        /// enough to make isLicensePro true. If GetLicenseData returns null, both flags stay false.
        /// </summary>
        protected override void SetLicenseDetails(out bool isLicenseDisabled, out bool isLicensePro)
        {
            isLicenseDisabled = false;
            isLicensePro = false;

            var licenseManagement = ObjectContainer.ResolveSingleton<Enterprise.License.EnterpriseLicenseManagementProvider>(true).Current;

            var licensesForPC = licenseManagement.GetLicenseData();
            if (licensesForPC != null)
            {
                foreach (LicenseData license in licensesForPC)
                {
                    isLicenseDisabled |= license.IsDisabled;
                    isLicensePro |= license.IsPro;
                }
            }
        }


        /// <summary>
        /// Reads the local server afresh instead of using stored fields; with no local server it
        /// reports Inbound only.
        /// </summary>
        protected override void SetSupportedMailDirections(out MailDirectionEnum[] supportedMailDirections)
        {
            var localExchangeServer = ObjectContainer.ResolveSingleton<ServerDirectory>(true).LocalExchangeServer;
            if (localExchangeServer != null)
            {
                supportedMailDirections = localExchangeServer.SupportedMailDirections;
            }
            else
            {
                supportedMailDirections = new MailDirectionEnum[] { MailDirectionEnum.Inbound };
            }
        }


        public ExchangeServerVersionEnum ExchangeServerVersion
        {
            get { return _exchangeVersion; }
        }

        public string ExchangeServerName
        {
            get { return _exchangeServerName; }
        }

        public bool ExchangeServerIsIntegrated
        {
            get { return _exchangeIsIntegrated; }
        }

        public string ExchangeServerInstallationDirectory
        {
            get { return _exchangeInstallationDirectory; }
        }

        public long OWAToolbarVersion
        {
            get { return _owaToolbarVersion; }
        }

        /// <summary>
        /// Null when the update check threw or no local server was found.
        /// </summary>
        public ExchangeServerVersionInfo CurrentExchangeServerVersionInfo
        {
            get { return _currentExchangeServerVersionInfo; }
        }

        public ExchangeServerVersionInfo[] UpdateExchangeServerVersionInfoList
        {
            get { return _updateExchangeServerVersionInfoList; }
        }
    }
}
