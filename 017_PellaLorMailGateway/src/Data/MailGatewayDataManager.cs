/*
 * Serves the mail gateway's data requests by forwarding domain and user-state calls to the current
 * provider, cast to the mail-gateway provider interface. Settings are persisted to the
 * configuration file, after which the current provider is cleared and disposed.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Data;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net.DNS;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Plugin.v1;
using PellaLor.Enterprise.Net.Distributed.Messaging.Data;
using PellaLor.Common.Threading;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Plugin.v1.Client.Service.NotificationManager;
using PellaLor.MailGateway.Data;
using PellaLor.MailGateway.UserDirectory;

namespace PellaLor.MailGateway.Data
{
	#region Declaration

	/// <summary>
	/// Summary description for MailGatewayDataManagerCommon.
	/// 
	/// Implementes IMailGatewayDataManager
	/// 
	/// </summary>
	internal sealed class MailGatewayDataManager
		: EnterpriseDataManager, IMailGatewayDataManager
	{
		#region Constructor

		internal MailGatewayDataManager()
			: base()
		{
		}

		#endregion Constructor

		#region Static methods

		/// <summary>
		/// Yields null when the shared DataManager.Current is not a MailGatewayDataManager.
		/// </summary>
		public static new MailGatewayDataManager Current
		{
			get { return DataManager.Current as MailGatewayDataManager; }
		}

		#endregion Static methods

		#region IMailGatewayDataManager Members

		#region Domains

		public List<IDomain> GetDomainList()
		{
			// Each forwarding member uses an as-cast, so a provider that does not implement
			// IMailGatewayDataProvider causes a NullReferenceException on the call.
			return (CurrentProvider as IMailGatewayDataProvider).GetDomainList();
		}

		public void SetDomainInformation(ClusterAwareData<IDomain> domain)
		{
			(CurrentProvider as IMailGatewayDataProvider).SetDomainInformation(domain);
		}

		public void SetDomainList(ClusterAwareDataList<IDomain> domainList)
		{
			(CurrentProvider as IMailGatewayDataProvider).SetDomainList(domainList);
		}
		
		public void DeleteDomain(ClusterAwareData<IDomain> domain)
		{
			(CurrentProvider as IMailGatewayDataProvider).DeleteDomain(domain);
		}

		#endregion Domains

		public bool GetUserDBStateByUniqueID(Guid uniqueID, out MailGatewayUserDatabaseState userDBState)
		{
			return (CurrentProvider as IMailGatewayDataProvider).GetUserDBStateByUniqueID(uniqueID, out userDBState);
		}

		#endregion IMailGatewayDataManager Members

		#region Protected methods

		public override ISettings GetSettings()
		{
			// Each call returns a new configuration object.
			return new MailGatewayDataManagerProviderConfiguration();
		}

		public override void SetSettings(ISettings settings)
		{
			// Settings of any other type are ignored, and nothing is saved or cleared.
			if (settings != null && settings is MailGatewayDataManagerProviderConfiguration)
			{
				(settings as MailGatewayDataManagerProviderConfiguration).SaveToConfigurationFile();

				// The reference is captured first. CurrentProvider is then cleared while holding
				// SyncObject's writer lock, and the old provider is disposed only after that lock
				// has been released.
				IDataProvider invalidateDataProvider = CurrentProvider;
				// Invalidate current provider
				using (ReaderWriterLockManager lockManager =
					new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriterLock))
					CurrentProvider = null;

				// Dispose of the current data proviser in order to smoothly shut down any cleanup threads
				invalidateDataProvider.Dispose();
				invalidateDataProvider = null;
			}
		}

		/// <summary>
		/// Marked Obsolete, so callers get a compiler warning; the call is still forwarded to the
		/// provider.
		/// </summary>
		[Obsolete]
		public NotificationList GetLegacyNotificationList()
		{
			return (CurrentProvider as IMailGatewayDataProvider).GetLegacyNotificationList();
		}

		#endregion Protected methods
	}

	#endregion Declaration
}
