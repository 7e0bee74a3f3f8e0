using System;
using System.Runtime.Serialization;
using PellaLor.Common.License;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Resources;
using PellaLor.Enterprise.License;

namespace PellaLor.MailGateway.License
{
	/// <summary>
	/// Container class for License Data, used for serialization
	/// </summary>
	[Serializable]
	public sealed class MailGatewayLicenseDataList : EnterpriseLicenseDataList
	{
		/// <summary>
		/// New instance (to be used for serialization/deserializaiton only).
		/// </summary>
		public MailGatewayLicenseDataList()
		{ }

		/// <summary>
		/// Required for binary deserialization of the list; the base restores its contents.
		/// </summary>
		private MailGatewayLicenseDataList(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// The licence state of the keys a filter needs: the gateway's keys (SFSMTP) for the spam filters, the antivirus
		/// keys (VFSMTP) for the antivirus filters, the keys of both for a filter that needs both; a filter that needs no
		/// licence is valid.
		/// </summary>
		public override void HasValidLicense(MailFilterLicenseTypeRequiredEnum keyType, out LicenseKeyCheckStateEnum state, out UInt32 licensedMailboxCount)
		{
			this.HasValidLicense(keyType, 0, out state, out licensedMailboxCount, Guid.Empty);
		}

		public override void HasValidLicense(MailFilterLicenseTypeRequiredEnum keyType, UInt32 activeMailboxCount, out LicenseKeyCheckStateEnum state, out UInt32 licensedMailboxCount, Guid usergroupID)
		{
			switch (keyType)
			{
				case MailFilterLicenseTypeRequiredEnum.AntiSpam:
					this.HasValidLicense(MailGatewayLicenseKeyTypeEnum.SMTPGatewayServer, activeMailboxCount, out state, out licensedMailboxCount, usergroupID);
					break;
				case MailFilterLicenseTypeRequiredEnum.AntiVirus:
					this.HasValidLicense(MailGatewayLicenseKeyTypeEnum.VIRUSfighterServer, activeMailboxCount, out state, out licensedMailboxCount, usergroupID);
					break;
				case MailFilterLicenseTypeRequiredEnum.None:
					state = LicenseKeyCheckStateEnum.ValidKey;
					licensedMailboxCount = 0;
					break;
				default:
					this.HasValidCombinedLicense(keyType, activeMailboxCount, out state, out licensedMailboxCount, usergroupID);
					break;
			}
		}
	}
}
