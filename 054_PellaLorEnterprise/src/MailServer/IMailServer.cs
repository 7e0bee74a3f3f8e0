using System;
using System.Net.Sockets;
using Microsoft.Win32;
using System.DirectoryServices;


using System.Web.Services ;

using System.Security.Cryptography;

using Exceptions=PellaLor.Enterprise.Exceptions;
using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.Tools.Text;
using PellaLor.Enterprise.Tools.Filesystem;
using PellaLor.Enterprise.Licensing;

using PellaLor.Enterprise.Data;

using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Enterprise.MailServer
{
	/// <summary>
	/// Description of the IMailServer interface.
	/// All functionality for the MailServer core is descibed in this interface
	/// </summary>
	public interface IMailServer : MailServer.IModule, IDisposable, Enterprise.IConfigurable
	{
		/// <summary>
		/// Gives access to the integrator that manages this server's store and SMTP integration
		/// state.
		/// </summary>
		IExchangeIntegrator Integrator{get;}

		/// <summary>
		/// start auto scan, or listening to the map
		/// </summary>
		void Start();
		/// <summary>
		/// stop auto scan, or listening to the map
		/// </summary>
		void Stop();

		bool MailMessageWriteHeaders{get;}

		string RescanStatus{get;}

		void StartRescan();
		/// <summary>
		/// This overload limits the rescan to the given user IDs; doScanAll is passed along with
		/// them.
		/// </summary>
		void StartRescan(string[] userIDs, bool doScanAll);

		ILazyMailHeaderUpdater LazyMailHeaderUpdater{get;}
        /// <summary>
        /// Creates empty sub folder name PellaLor at root of mail box.
        /// </summary>
        void PrepareToolbar();

		/// <summary>
		/// Creates empty sub folder name PellaLor at root of mail box for 
		/// specifed user.
		/// </summary>
		/// <param name="user"></param>
        bool PrepareToolbar(IUser user);
		/// <summary>
		/// Takes the same IUser as PrepareToolbar and returns whether the removal succeeded.
		/// </summary>
		bool RemoveToolbar(IUser user);
		UserEmailListEx GetPellaLorFolderEmailList(string userID);
		string[] GetEmailContents(string href);
		string[] GetOWAMessageURIs(IUser user, string[] messageIDs);
		bool SendTestMail(string uniqueUserID);
		void CreateClientMessage(string subject, string body, IUser user);

		IMailMessage GetMailMessage(IUser owner, string loadFromUri);
        string GetInboxPath(IUser owner);
    }
}
