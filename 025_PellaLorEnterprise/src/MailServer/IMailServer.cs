/*
 * Declares the mail server module: start and stop, rescans, toolbar preparation, folder listing,
 * test and client mails, and message and inbox lookup. IMailServerFactory hands out its instance.
 */
using PellaLor.Enterprise;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.MailServer;

namespace PellaLor.Enterprise.MailServer
{
	/// <summary>
	/// Summary for IMailServer.
	/// </summary>
	public interface IMailServer : IModule, IConfigurable
	{
		IExchangeIntegrator Integrator{get;}
		void Start();
		void Stop();
		bool MailMessageWriteHeaders{get;}
		string RescanStatus { get; }
		void StartRescan();
        /// <summary>
        /// This overload names the users to rescan and doScanAll, while the parameterless one takes
        /// neither, and RescanStatus reports on them as a string.
        /// </summary>
        void StartRescan(string[] userIDs, bool doScanAll);
		ILazyMailHeaderUpdater LazyMailHeaderUpdater{get;}
		void PrepareToolbar();
		/// <summary>
		/// The per-user overloads return a bool, while the global PrepareToolbar returns nothing.
		/// </summary>
		bool PrepareToolbar(IUser user);
		bool RemoveToolbar(IUser user);
		UserEmailListEx GetPellaLorFolderEmailList(string userID);
		string[] GetEmailContents(string href);
		bool SendTestMail(string uniqueUserID);
		void CreateClientMessage(string subject, string body, IUser user);
		string[] GetOWAMessageURIs(IUser user, string[] messageIDs);
		IMailMessage GetMailMessage(IUser owner, string loadFromUri);
		string GetInboxPath(IUser owner);
	}

	public interface IMailServerFactory
	{
		IMailServer MailServerInstance{get;}
	}
}
