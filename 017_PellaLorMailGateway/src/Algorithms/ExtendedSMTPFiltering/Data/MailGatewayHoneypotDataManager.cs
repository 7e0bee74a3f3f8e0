/*
 * Passes usergroup deletion for the extended SMTP filtering data on to its data provider, holding
 * the lock and provider reference that the generic base class supplies.
 */
using PellaLor.Common.Data.Schemas;
using PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering.Data;
using PellaLor.Common.UserDirectory;


namespace PellaLor.MailGateway.Algorithms.ExtendedSMTPFiltering.Data
{
	public sealed class MailGatewayHoneypotDataManager : ExtendedSMTPFilteringDataManager<PellaLor.MailGateway.UserDirectory.IMailGatewayUser, PellaLor.Common.Core.Mail.ICoreMail, MailGatewayReportEmailData, MailGatewayHoneypotDataManager, IMailGatewayHoneypotDataProvider>, IMailGatewayHoneypotDataManager
	{
		#region Constructors (1) 

		/// <summary>
		/// Constructor.
		/// </summary>
		public MailGatewayHoneypotDataManager()
			: base()
		{
			
		}

		#endregion Constructors 

		#region Methods (1) 

		// Public Methods (1) 

		/// <summary>
		/// On deleted usergroup.
		/// </summary>
		/// <param name="usergroup"></param>
		public void OnDeleteUsergroup(IUsergroup usergroup)
		{
			// Holding SyncObject serializes this call with other code that locks it; when no data
			// provider is set, the deletion is quietly skipped.
			lock (SyncObject)
			{
				// assert
				if(_dataProvider != null)
				{
                    _dataProvider.OnDeleteUsergroup(usergroup);	
				}
			}
		}

		#endregion Methods 
	}
}
