/*
 * Declares control of mail server integration: its state, switches for SMTP, public folders and
 * directory use, ghost registration cleanup, and the integrate, remove and wait calls.
 */
using System.Data;

namespace PellaLor.Enterprise.MailServer
{
	/// <summary>
	/// Summary for IExchangeIntegrator.
	/// </summary>
	public interface IExchangeIntegrator
	{
		INTEGRATION_STATE IntegrationState { get; set;}
		DataSet SinkRegistrations { get; }
		bool IsSMTPIntegrationDisabled { get; set;}
		bool IsPublicFoldersDisabled { get; set; }
		bool UseExchangeDirectoryServer { get;set; }
		System.Collections.Specialized.StringCollection CheckGhostRegistrations();
		bool RemoveGhostRegistrations(DataSet ds);
		bool RemoveGhostRegistrations();
		bool Integrate(bool integrateMailbox, bool integratePublicFolder, bool integrateSMTP);
		void RemoveIntegration();
		/// <summary>
		/// INTEGRATION_STATE has Integrating = 1 and Integrated = 2 as separate bits, and
		/// RemovingIntegration = 3 is both bits together.
		/// </summary>
		INTEGRATION_STATE WaitForIntegrationCompleted();
	}
}
