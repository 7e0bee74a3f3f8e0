using System.Data.SQLite;
using PellaLor.Common.IO;
using PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering.Data.SQLite;
using PellaLor.Common.UserDirectory;

namespace PellaLor.MailGateway.Algorithms.ExtendedSMTPFiltering.Data.SQLite
{
	/// <summary>
	/// Mail Gateway specific manager class for LBAS.
	/// </summary>
	internal sealed class MailGatewayHoneypotManagerDataProvider : ExtendedSMTPFilteringDataProvider<PellaLor.MailGateway.UserDirectory.IMailGatewayUser, PellaLor.Common.Core.Mail.ICoreMail, MailGatewayReportEmailData, MailGatewayHoneypotDataManager, IMailGatewayHoneypotDataProvider>, IMailGatewayHoneypotDataProvider
	{
		#region Constructors (1) 

		/// <summary>
		/// Constructor.
		/// </summary>
		public MailGatewayHoneypotManagerDataProvider()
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
		}

		#endregion Methods 
	}
}
