/*
 * Configures the mail gateway's data manager by giving the base configuration a fixed section name
 * and a fixed default provider ID.
 */
using System;
using PellaLor.Common.Data;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net.DNS;
using PellaLor.Common.UserDirectory;
using PellaLor.Enterprise.Net.Distributed.Messaging.Data;
using PellaLor.Common.Threading;
using PellaLor.MailGateway.UserDirectory;

namespace PellaLor.MailGateway.Data
{
	/// <summary>
	/// Summary description for MailGatewayDataManagerProviderConfiguration.
	/// </summary>
	[System.Serializable]
	public sealed class MailGatewayDataManagerProviderConfiguration : DataManagerProviderConfiguration
	{
		/// <summary>
		/// Returned by ProviderConfigurationName as the name of this configuration.
		/// </summary>
		private const string PROVIDER_CONFIGURATION_NAME = @"Engine";

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public MailGatewayDataManagerProviderConfiguration() : base()
		{
		}

		// Deserialization constructor
		private MailGatewayDataManagerProviderConfiguration(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}

		#endregion Constructors

		#region Protected properties

		protected override string ProviderConfigurationName
		{
			get { return PROVIDER_CONFIGURATION_NAME; }
		}

		/// <summary>
		/// A new Guid is parsed from the same literal on each read, so every call returns an equal
		/// value.
		/// </summary>
		protected override Guid DefaultDataProvider
		{
			get { return new Guid("{2E3F1DFC-E07A-4545-918E-5AE4E93753DA}"); }
		}

		#endregion Protected properties
	}
}
