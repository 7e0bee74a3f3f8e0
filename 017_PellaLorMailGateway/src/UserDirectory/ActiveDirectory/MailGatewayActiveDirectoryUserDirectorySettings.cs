/*
 * Settings of the gateway's Active Directory user directory. Most of the content belongs to the
 * base class. This class sets the default security level to Advanced and adds a version number in
 * front of the base data when serializing. A constructor that copies connection values from the
 * obsolete settings type lets old configurations be taken over.
 */
using System;
using System.Runtime.Serialization;
using System.DirectoryServices;

using PellaLor.Enterprise.UserDirectory.ActiveDirectory;

using PellaLor.Common;
using PellaLor.Common.IO;
using PellaLor.Common.Data;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Common.IO.Serialization;

using PellaLor.MailGateway.UserDirectory.ActiveDirectory.Obsolete;

namespace PellaLor.MailGateway.UserDirectory.ActiveDirectory
{
    #region Settings
    /// <summary>
    /// Class containing MailGateway ActiveDirectory settings
    /// </summary>
    [Serializable]
    internal sealed class MailGatewayActiveDirectoryUserDirectorySettings : EnterpriseActiveDirectoryUserDirectorySettingsEx
    {
		#region Member Constants
        /// <summary>
        /// Version of this class's own format. The base class keeps its own version, which is
        /// written separately.
        /// </summary>
        private const uint VERSION = 3;
        /// <summary>
        /// Default security level passed to the base class.
        /// </summary>
        private const SecurityTypeEnum DEFAULT_SECURITY_TYPE = SecurityTypeEnum.Advanced;
        #endregion

        #region Init
        /// <summary>
        /// Create new instance of the MailGatewayActiveDirectoryUserDirectorySettings class.
        /// </summary>
        public MailGatewayActiveDirectoryUserDirectorySettings() : base(DEFAULT_SECURITY_TYPE)
        {
        }

		/// <summary>
		/// Carries over only the seven connection and lookup values below from the obsolete
		/// settings. Everything else starts with default values.
		/// </summary>
		[Obsolete]
        internal MailGatewayActiveDirectoryUserDirectorySettings(MailGatewayActiveDirectorySettings oldSettings) : base(DEFAULT_SECURITY_TYPE)
		{
			base.LookupTrustedDomains = oldSettings.LookupTrustedDomains;
			base.OrganizationalUnits = oldSettings.OrganizationalUnits;
			base.CacheTimeoutMinutes = oldSettings.CacheTimeoutMinutes;
			base.Server = oldSettings.Server;
			base.Username = oldSettings.Username;
			base.Password = oldSettings.Password;
			base.Domain = oldSettings.Domain;
		}
		
		/// <summary>
		/// Initializes a new instance of the MailGatewayActiveDirectoryUserDirectorySettings class.
		/// </summary>
		/// <param name="info">Serialization information.</param>
		/// <param name="context">Streaming context.</param>
        private MailGatewayActiveDirectoryUserDirectorySettings(SerializationInfo info, StreamingContext context) : base(DEFAULT_SECURITY_TYPE, info, context)
        {
        }
        #endregion

        #region Methods

        #region Public

        #region IFastSerializableObject

        /// <summary>
        /// A stream of version 2 has no separate base version, so that number is passed to the base
        /// class as it is. For any other version, the base version is read first, with base.Version
        /// used when the stream holds none.
        /// </summary>
        public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
        {
            uint serializationVersion = version;
            
            if (version != 2)
            {
                serializationVersion = reader.ReadUInt32(base.Version);
            }
                
            base.DeserializeObjectDataCallback(reader, serializationVersion);
        }
        
        public override void SerializeObjectDataCallback(SerializationWriter writer)
        {
            // The base version goes in front of the base data. This matches the read that
            // DeserializeObjectDataCallback does for every version except 2.
            writer.Write(base.Version);

            base.SerializeObjectDataCallback(writer);
        }
        
        public override uint Version
        {
        	get { return VERSION; }
        }
        #endregion
        #endregion //Public

        #endregion //Methods
    }
    #endregion //Settings
}
