using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

using PellaLor.Common.License;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Enterprise.License;


namespace PellaLor.Exchange.License
{
	/// <summary>Gets a list of the license data objects for this product </summary>
	[Serializable]
	public sealed class ExchangeLicenseDataList : EnterpriseLicenseDataList
	{
		/// <summary>Default constructor </summary>
		public ExchangeLicenseDataList() {}


		/// <summary>Serialization constructor </summary>
		[SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
		private ExchangeLicenseDataList(SerializationInfo info, StreamingContext context)
		: base(info, context)
		{}


		/// <summary>
		/// The licence state of the keys a filter needs: the edition's keys (SEMServer) for the spam filters, the
		/// antivirus keys (VIRUSfighterServer) for the antivirus filters, the keys of both for a filter that needs both; a
		/// filter that needs no licence is valid.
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
					this.HasValidLicense(ExchangeLicenseKeyTypeEnum.SEMServer, activeMailboxCount, out state, out licensedMailboxCount, usergroupID);
					break;
				case MailFilterLicenseTypeRequiredEnum.AntiVirus:
					this.HasValidLicense(ExchangeLicenseKeyTypeEnum.VIRUSfighterServer, activeMailboxCount, out state, out licensedMailboxCount, usergroupID);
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
