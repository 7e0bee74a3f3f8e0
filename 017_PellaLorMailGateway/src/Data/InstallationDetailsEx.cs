/*
 * Describes the mail gateway installation. It is built from the engine's plugin host, and
 * serialization is left to the base. The two required overrides supply the mail directions from
 * the gateway configuration and the license flags from the license manager.
 */
using System.Collections.Generic;
using System.Web;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Data.SqlServer;
using PellaLor.Common.Reflection;
using PellaLor.Common.Plugin.v1;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Plugin;
using PellaLor.Enterprise.Plugin.v1.Server;
using PellaLor.Common.License;
using PellaLor.Enterprise.License;

namespace PellaLor.MailGateway.Data
{
	/// <summary>
	/// The private constructor that takes SerializationInfo lets standard .NET serialization
	/// rebuild an instance through the base.
	/// </summary>
	[System.SerializableAttribute()]
	public sealed class InstallationDetailsEx
		: InstallationDetails
	{
		#region Constructors

		public InstallationDetailsEx() : base(MailGatewayEngine.Current.PluginHost) { }

		private InstallationDetailsEx(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}

		#endregion Constructors

		#region ISerializableObject Members

		public override void SerializeObjectData(PellaLor.Common.IO.Serialization.SerializationWriter writer)
		{
			base.SerializeObjectData(writer);
		}

		public override void DeserializeObjectData(PellaLor.Common.IO.Serialization.SerializationReader reader)
		{
			base.DeserializeObjectData(reader);
		}

		#endregion ISerializableObject Members

		#region Required overrides

		protected override void SetSupportedMailDirections(out MailDirectionEnum[] supportedMailDirections)
		{
			supportedMailDirections = MailGatewayConfiguration.SupportedMailDirections;
		}

		/// <summary>
		/// Both flags start false. Any disabled license sets isLicenseDisabled, and any pro license
		/// sets isLicensePro. For example, one pro license plus one disabled license make both
		/// true. A null list leaves both false.
		/// </summary>
		protected override void SetLicenseDetails(out bool isLicenseDisabled, out bool isLicensePro)
		{
			isLicenseDisabled = false;
			isLicensePro = false;

			// Retrieve the license status
			List<LicenseData> licenseData = ((LicenseManagement)ObjectContainer.ResolveSingleton<EnterpriseLicenseManagementProvider>(true).Current).GetLicenseData();
			if (licenseData != null)
			{
				foreach (LicenseData license in licenseData)
				{
					if (license.IsDisabled)
						isLicenseDisabled = true;
					if (license.IsPro)
						isLicensePro = true;
				}
			}
		}

		#endregion Required overrides
	}
}
