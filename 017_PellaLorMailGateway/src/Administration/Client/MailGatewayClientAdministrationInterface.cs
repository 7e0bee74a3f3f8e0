using System;
using PellaLor.Enterprise.Administration.Client;
using PellaLor.Common.IO;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Security.Certificates;
using PellaLor.Common.Plugin.v1;
using PellaLor.MailGateway.UserDirectory;
using PellaLor.MailGateway.Net.Routing;

namespace PellaLor.MailGateway.Administration.Client
{
	/// <summary>
	/// Client administration interface with server.
	/// </summary>
	public sealed class MailGatewayClientAdministrationInterface : EnterpriseClientAdministrationInterface,
		IMailGatewayAdminInteraction, IHostedAdminInteraction
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MailGatewayClientAdministrationInterface"/> class.
		/// </summary>
		public MailGatewayClientAdministrationInterface()
			: base()
		{
		}

		/// <summary>
		/// Each access re-reads IPCClientInteractionRemoteObject, so every call uses whatever proxy
		/// the base class currently holds rather than a cached one.
		/// </summary>
		private IMailGatewayAdminInteraction StrongIPCClientInteractionRemoteObject
		{
			get
			{
				// Casting through object lets the remote proxy be tested against an interface the
				// declared type need not implement; if it does not implement it, "as" yields null
				// and every member below that dereferences this property throws
				// NullReferenceException.
				return (object)this.IPCClientInteractionRemoteObject as IMailGatewayAdminInteraction;
			}
		}

		#region IMailGatewayAdminInteraction Members

		/// <summary>
		/// Gets the domain list
		/// </summary>
		/// <returns>domian directory</returns>
		public IDomainDirectory GetDomainDirectory()
		{
			// The method group is bound when this line runs, so a null proxy fails here before
			// RemoteInvoke is entered.
			return RemoteInvoke<IDomainDirectory>(this.StrongIPCClientInteractionRemoteObject.GetDomainDirectory);
		}

		/// <summary>
		/// Add domain
		/// </summary>
		/// <param name="domain">IDomain object</param>
		public void AddDomain(IDomain domain)
		{
			RemoteInvoke<IDomain>(this.StrongIPCClientInteractionRemoteObject.AddDomain, domain);
		}

		/// <summary>
		/// Update domain
		/// </summary>
		/// <param name="domain">IDomain object</param>
		public void UpdateDomain(IDomain domain)
		{
			RemoteInvoke<IDomain>(this.StrongIPCClientInteractionRemoteObject.UpdateDomain, domain);
		}

		/// <summary>
		/// Delete domain
		/// </summary>
		/// <param name="domain">IDomain object</param>
		public void DeleteDomain(IDomain domain)
		{
			RemoteInvoke<IDomain>(this.StrongIPCClientInteractionRemoteObject.DeleteDomain, domain);
		}

		/// <summary>
		/// Gets routing settings
		/// </summary>
		/// <returns>routing list object</returns>
		public ISettings GetRoutingList()
		{
			return RemoteInvoke<ISettings>(this.StrongIPCClientInteractionRemoteObject.GetRoutingList);
		}

		/// <summary>
		/// Set routing settings
		/// </summary>
		/// <param name="settings">routing list object</param>
		public void SetRoutingList(ISettings settings)
		{
			RemoteInvoke<ISettings>(this.StrongIPCClientInteractionRemoteObject.SetRoutingList, settings);
		}

		/// <summary>
		/// Check if routing address is valid
		/// </summary>
		/// <param name="address">Ip or host string</param>
		/// <param name="port">TCP port</param>
		/// <returns>True if ip/host can be reached, else False</returns>
		public bool CheckRoutingAddress(string address, ushort port)
		{
			// The port is a ushort, so the caller cannot pass a value outside 0 to 65535; the
			// reachability test itself runs on the server, not on this client.
			return RemoteInvoke<string, ushort, bool>(this.StrongIPCClientInteractionRemoteObject.CheckRoutingAddress, address, port);
		}

		/// <summary>
		/// Check routing
		/// </summary>
		/// <param name="uniqueID">routing ID</param>
		/// <returns>true if the server can connect to the routing, else false</returns>
		public bool CheckRouting(Guid uniqueID)
		{
			// Only the routing ID crosses the channel, so the server checks the routing as it has
			// it stored, not any unsaved edits the client holds.
			return RemoteInvoke<Guid, bool>(this.StrongIPCClientInteractionRemoteObject.CheckRouting, uniqueID);
		}

		/// <summary>
		/// Get routing IP address list.
		/// </summary>
		/// <returns>string[]</returns>
		public string[] GetServerIPAddresses()
		{
			return RemoteInvoke<string[]>(this.StrongIPCClientInteractionRemoteObject.GetServerIPAddresses);
		}

		/// <summary>
		/// Get the routing error for domains
		/// </summary>
		/// <returns>array of RoutingDomainError</returns>
		public object[] GetRoutingDomainErrors()
		{
			// The result is typed as object[], so callers must cast each element themselves.
			return RemoteInvoke<object[]>(this.StrongIPCClientInteractionRemoteObject.GetRoutingDomainErrors);
		}

		/// <summary>
		/// The server send hello message to all routing servers. 
		/// The routing servers generate notification if the message is not delivered.
		/// </summary>
		public void CheckOutboundRoutings()
		{
			// This returns once the server accepts the request; any undelivered hello messages are
			// reported later as notifications, not through this call.
			RemoteInvoke(this.StrongIPCClientInteractionRemoteObject.CheckOutboundRoutings);
		}

		#region certificates

		/// <summary>
		/// Import SSL certificate.
		/// </summary>
		/// <param name="pfxData">buffer</param>
		/// <param name="password">Password</param>
		/// <returns>true if success</returns>
		public bool ImportSslCertificateIntoStore(byte[] pfxData, string password)
		{
			// The PFX bytes and the password are sent to the server as given; the import happens
			// in the server's certificate store, not on the client machine.
			return RemoteInvoke<byte[], string, bool>(this.StrongIPCClientInteractionRemoteObject.ImportSslCertificateIntoStore,
				pfxData, password);
		}

		/// <summary>
		/// Export SSL certificate.
		/// </summary>
		/// <param name="certificateUniqueID">unique ID of the certificate in
		/// REGSTORE_LOCAL_MACHINE_MY</param>
		/// <param name="exportPassword">export password</param>
		/// <param name="pfxBytes">output buffer</param>
		/// <returns>true if success</returns>
		public bool ExportSslCertificate(Guid certificateUniqueID, string exportPassword, out byte[] pfxBytes)
		{
			// This calls the remote object directly rather than through RemoteInvoke, because the
			// generic RemoteInvoke overloads used here take plain argument lists and cannot pass
			// an out parameter back to the caller.
			return StrongIPCClientInteractionRemoteObject.ExportSslCertificate(certificateUniqueID, exportPassword, out pfxBytes);
		}

		/// <summary>
		/// Validate certificate.
		/// </summary>
		/// <param name="pfxCertificate">source data</param>
		/// <param name="password">password</param>
		/// <param name="errorMessage">extra description of validation result in english</param>
		public CertificateHelper.CertificateValidationResultEnum ValidateCertificate(byte[] pfxCertificate, string password, out string errorMessage)
		{
			// This is a direct call for the same reason as the export: errorMessage is an out
			// parameter that the RemoteInvoke overloads cannot return.
			return StrongIPCClientInteractionRemoteObject.ValidateCertificate(pfxCertificate, password, out errorMessage);
		}

		#endregion

		#endregion

		#region IHostedAdminInteraction Members

		/// <summary>
		/// Log activity remotely
		/// </summary>
		/// <param name="logType">Monitor.ActivityEnum.LogTypeEnum value</param>
		/// <param name="logMessage">log message</param>
		public void LogActivity(int logType, string logMessage)
		{
			// The remote object is cast to IHostedAdminInteraction because the property is typed
			// only as IMailGatewayAdminInteraction; this explicit cast throws InvalidCastException
			// if the proxy does not implement both interfaces.
			RemoteInvoke<int, string>(((IHostedAdminInteraction)this.StrongIPCClientInteractionRemoteObject).LogActivity, logType, logMessage);
		}

		/// <summary>
		/// Do the email address exist or not in the system
		/// </summary>
		/// <param name="emailAddr">email address</param>
		/// <param name="excludeUserIDInCheck">do not check the email in excluded user</param>
		/// <returns>true if exist, else false</returns>
		public bool CheckEmailExist(string emailAddr, Guid excludeUserIDInCheck)
		{
			return RemoteInvoke<string, Guid, bool>(((IHostedAdminInteraction)this.StrongIPCClientInteractionRemoteObject).CheckEmailExist, emailAddr, excludeUserIDInCheck);
		}

		/// <summary>
		/// Check outgoing SMTP addresses
		/// </summary>
		/// <param name="smtpAddresses">list of smtp address</param>
		/// <param name="excludeUserIDInCheck">
		/// we do not check the email in excluded user
		/// </param>
		/// <returns>false addresses</returns>
		public string[] CheckOutSMTPAddresses(string[] smtpAddresses, Guid excludeUserIDInCheck)
		{
			// The returned array lists the addresses that failed the check, not the ones that
			// passed.
			return RemoteInvoke<string[], Guid, string[]>(((IHostedAdminInteraction)this.StrongIPCClientInteractionRemoteObject).CheckOutSMTPAddresses, smtpAddresses, excludeUserIDInCheck);
		}

		/// <summary>
		/// Validate the username format and length restriction
		/// </summary>
		/// <param name="username">username</param>
		/// <param name="excludeUserIDInCheck">
		/// we do not check the email in excluded user
		/// </param>
		/// <returns>true if valid</returns>
		public bool ValidateUsername(string username, Guid excludeUserIDInCheck)
		{
			return RemoteInvoke<string, Guid, bool>(((IHostedAdminInteraction)this.StrongIPCClientInteractionRemoteObject).ValidateUsername, username, excludeUserIDInCheck);
		}

		/// <summary>
		/// Create Trial Solution.
		/// </summary>
		/// <param name="querystring">Created Solution data in http query string format</param>
		///  <returns>array of strings as error messages if any</returns>
		public object[] CreateHostedTrialSolution(string querystring)
		{
			// Errors come back as elements of the returned array rather than as exceptions, so
			// callers must inspect the array as well as handle any exception.
			return RemoteInvoke<string, object[]>(((IHostedAdminInteraction)this.StrongIPCClientInteractionRemoteObject).CreateHostedTrialSolution, querystring);
		}

		/// <summary>
		/// Validate Solution data.
		/// </summary>
		/// <param name="querystring">Solution data in http query string format</param>
		/// <returns>array of strings as error messages if any</returns>
		public object[] ValidateTrialSolutionDataForCreation(string querystring)
		{
			// Passing the same query string here first lets callers collect validation errors
			// without creating anything.
			return RemoteInvoke<string, object[]>(((IHostedAdminInteraction)this.StrongIPCClientInteractionRemoteObject).ValidateTrialSolutionDataForCreation, querystring);
		}

		/// <summary>
		/// Create Usergroup.
		/// </summary>
		/// <param name="usergroup">
		/// usergroup data
		/// will be ignoredif empty
		/// </param>
		/// <param name="data">
		/// routing data
		/// will be ignored if empty
		/// </param>
		/// <returns>id of created usergroup</returns>
		/// <remarks>
		/// throws exceptions if problems happen
		/// </remarks>
		public Guid CreateUsergroup(IUsergroup usergroup, RoutingEntryData data)
		{
			// An empty usergroup or empty routing data is skipped by the server, and failures
			// surface as exceptions rather than as an empty Guid.
			return RemoteInvoke<IUsergroup, RoutingEntryData, Guid>(((IHostedAdminInteraction)this.StrongIPCClientInteractionRemoteObject).CreateUsergroup, usergroup, data);
		}

		/// <summary>
		/// Login the Mailbox to Usergroup as Primary mailbox
		/// </summary>
		/// <param name="usergroupID"> User group ID</param>
		/// <param name="mailboxID"> Mailbox ID</param>
		/// <remarks>
		/// throws exceptions if problems happen
		/// </remarks>
		public void LoginUsergroup(Guid usergroupID, Guid mailboxID)
		{
			// Argument order matters: both IDs are Guids, so swapping usergroupID and mailboxID
			// still compiles.
			RemoteInvoke<Guid, Guid>(((IHostedAdminInteraction)this.StrongIPCClientInteractionRemoteObject).LoginUsergroup,
				usergroupID, mailboxID);
		}

		public void RegenerateAndSendPassword(Guid uniqueUserID)
		{
			// Unlike the other hosted members, this binds the method group without an
			// IHostedAdminInteraction cast, so it compiles only because the property's type
			// exposes RegenerateAndSendPassword itself.
			RemoteInvoke<Guid>(StrongIPCClientInteractionRemoteObject.RegenerateAndSendPassword, uniqueUserID);
		}

		#endregion
	}
}
