using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Data.Schemas;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Web.Administration;
using PellaLor.Common.Web.Administration.Server;
using PellaLor.MailGateway.Data;
using PellaLor.MailGateway.Net.Routing;
using PellaLor.MailGateway.UserDirectory;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Diagnostics;
using PellaLor.MailGateway.Diagnostics;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Threading;
using PellaLor.MailGateway.License;
using PellaLor.MailGateway.Security;
using PellaLor.Common.Security.Certificates;
using PellaLor.Common.License;
using PellaLor.Common.UserDirectory;
using PellaLor.Enterprise;
using PellaLor.Enterprise.Administration;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.License;
using PellaLor.Common.Web;
using PellaLor.Common.Security;
using PellaLor.Enterprise.Net.Distributed.Messaging;
using PellaLor.MailGateway.Net.Distributed.Messaging;

namespace PellaLor.MailGateway.Administration
{
	/// <summary>
	/// Mail Gateway specific administration.
	/// </summary>
	public sealed class MailGatewayAdministration : EnterpriseAdministration<IMailGatewayUserDirectory<IMailGatewayUser>, IMailGatewayUser>, IMailGatewayAdministration
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public MailGatewayAdministration()
			: base(WhitelabelConfiguration.EngineRemotingApplicationName)
		{

		}

		/// <summary>
		/// Sends the SPAM test email.
		/// </summary>
		/// <param name="uniqueUserID"></param>
		public override void SendTestSpamMail(Guid uniqueUserID)
		{
			try
			{
				// Only a user found by unique ID is passed on to the address overload, so an
				// unknown ID sends nothing. Errors are logged and not rethrown.
				IMailGatewayUser user = ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IMailGatewayUserDirectory<IMailGatewayUser>, IMailGatewayUser>>(true).Current.GetUserFromUniqueID(uniqueUserID);
				if (user != null)
				{
					// The address overload looks the user up again by SMTP address, so the mail is
					// sent only if that address still resolves to a user.
					this.SendTestSpamMail(user.PrimarySMTPAddress);
				}
			}
			catch (Exception ex)
			{
				this.LogException(ex);
			}
		}

		/// <summary>
		/// Sends the SPAM test email.
		/// </summary>
		/// <param name="emailAddress"></param>
		public override void SendTestSpamMail(string emailAddress)
		{
			try
			{
				IMailGatewayUser user = ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IMailGatewayUserDirectory<IMailGatewayUser>, IMailGatewayUser>>(true).Current.GetUserFromSMTPAddress(emailAddress);
				String mimeMailData;
				// The mail is sent only when the address belongs to a known user and the template
				// file loads as UTF-8. If either check fails, the method returns quietly.
				if (user != null && FileHelper.FileLoad(Path.Combine(Configuration.ApplicationRootPath, "Resources\\Common\\Emails\\TestMailSPAMPlain.eml"), out mimeMailData, false, Encoding.UTF8))
				{
					using (IPluginMail mail = ObjectContainer.ResolveSingleton<MailFactory>(true).CreateMail(mimeMailData))
					{
						// "<>" is the empty SMTP reverse path. The test mail goes to the given
						// address, not to the user's primary address.
						MailGatewayEngine.Current.PluginHost.SendMail<ISettings>(PluginHostCallbackProcessingTypeEnum.TestUserReport, "<>", emailAddress, mail, null);
					}
				}
			}
			catch (Exception ex)
			{
				this.LogException(ex);
			}
		}

		/// <summary>
		/// Gets the performance value for the given type.
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public override long GetPerformanceValue(byte type)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Gets the Active Directory groups.
		/// </summary>
		/// <returns></returns>
		public override ADGroupList GetActiveDirectoryGroups()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Clears the cache.
		/// </summary>
		public override void ClearCache()
		{
			// The clearing is done by whoever handles the CLEARCACHE event. This method only
			// raises it.
			SolutionEventPool.Current.FireEvent("CLEARCACHE");
		}

		/// <summary>
		/// Sends the email about the deletion.
		/// </summary>
		/// <param name="usergroupID"></param>
		/// <param name="mailboxID"></param>
		public override void SendDeletedByUserEmail(Guid usergroupID, Guid mailboxID)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		#region Settings

		/// <summary>
		/// Gets the installation details for the solution.
		/// </summary>
		/// <returns></returns>
		public override InstallationDetails GetInstallationDetails()
		{
			try
			{
				return new InstallationDetailsEx(); ;
			}
			catch (Exception ex)
			{
				this.LogException(ex);
			}
			return null;
		}

		/// <summary>
		/// Gets the settings of the engine.
		/// </summary>
		/// <returns></returns>
		public override ISettings GetEngineSettings()
		{
			try
			{
				return MailGatewayEngine.Current.GetSettings();
			}
			catch (Exception ex)
			{
				this.LogException(ex);
			}
			return null;
		}

		/// <summary>
		/// Sets the settings to the engine.
		/// </summary>
		/// <param name="settings"></param>
		public override void SetEngineSettings(ISettings settings)
		{
			try
			{
				MailGatewayEngine.Current.SetSettings(settings);
			}
			catch (Exception ex)
			{
				this.LogException(ex);
			}
		}

		/// <summary>
		/// Restarts the engine service.
		/// </summary>
		public override void RestartService()
		{
			try
			{
				MailGatewayEngine.Current.RestartService();
			}
			catch (Exception ex)
			{
				this.LogException(ex);
			}
		}

		/// <summary>
		/// Gets the diagnostic settings.
		/// </summary>
		/// <returns></returns>
		public override IDiagnosticsSettings GetDiagnosticsSettings()
		{
			// The result stays null only if constructing the settings object throws. A failure in
			// a later step returns a partly filled object instead of null.
			IMailGatewayDiagnosticsSettings settings = null;
			try
			{
				settings = new MailGatewayDiagnosticsSettings();
				settings.ActivityLogSettings = ObjectContainer.ResolveSingleton<ActivityLog>(true).GetSettings();
				settings.CoreLogSettings = ObjectContainer.ResolveSingleton<CoreLog>(true).GetSettings();
				settings.ExceptionLogSettings = ObjectContainer.ResolveSingleton<ExceptionLog>(true).GetSettings();
				(settings.ProtocolLogSettings as MailGatewaySMTPProtocolLogSettings).InboundLogSettings = ObjectContainer.ResolveSingleton<MailGatewaySMTPProtocolInboundLog>(true).GetSettings();
				(settings.ProtocolLogSettings as MailGatewaySMTPProtocolLogSettings).OutboundLogSettings = ObjectContainer.ResolveSingleton<MailGatewaySMTPProtocolOutboundLog>(true).GetSettings();
			}
			catch (Exception ex)
			{
				this.LogException(ex);
			}
			return settings;
		}

		/// <summary>
		/// Sets the diagnostics settings.
		/// </summary>
		/// <param name="settings"></param>
		public override void SetDiagnosticsSettings(IDiagnosticsSettings settings)
		{
			try
			{
				// Each log is set in turn. If one step throws, the logs before it keep their new
				// settings and the ones after it keep their old ones.
				ObjectContainer.ResolveSingleton<ActivityLog>(true).SetSettings(settings.ActivityLogSettings);
				ObjectContainer.ResolveSingleton<CoreLog>(true).SetSettings(settings.CoreLogSettings);
				ObjectContainer.ResolveSingleton<ExceptionLog>(true).SetSettings(settings.ExceptionLogSettings);
				// The caller must pass a MailGatewayDiagnosticsSettings whose protocol log
				// settings are MailGatewaySMTPProtocolLogSettings. Otherwise the casts give null
				// and the protocol logs stay unchanged.
				ObjectContainer.ResolveSingleton<MailGatewaySMTPProtocolInboundLog>(true).SetSettings(((settings as MailGatewayDiagnosticsSettings).ProtocolLogSettings as MailGatewaySMTPProtocolLogSettings).InboundLogSettings);
				ObjectContainer.ResolveSingleton<MailGatewaySMTPProtocolOutboundLog>(true).SetSettings(((settings as MailGatewayDiagnosticsSettings).ProtocolLogSettings as MailGatewaySMTPProtocolLogSettings).OutboundLogSettings);
			}
			catch (Exception ex)
			{
				this.LogException(ex);
			}
		}

		/// <summary>
		/// Sends the email to the chosen support contact type.
		/// </summary>
		/// <param name="type"></param>
		/// <param name="from"></param>
		/// <param name="subject"></param>
		/// <param name="body"></param>
		/// <param name="sendCopy"></param>
		public override void SendEmail(SupportContactTypeEnum type, string from, string subject, string body, bool sendCopy)
		{
			IPluginMail mail = null;
			try
			{
				mail = ObjectContainer.ResolveSingleton<MailFactory>(true).CreateMultipartMail();
				// This is the default recipient for any type other than Sales and Technical.
				string to = "support@vendor.example";
				switch(type)
				{
					case SupportContactTypeEnum.Sales:
						to = WhitelabelConfiguration.ProductSalesEmail;
						break;
					case SupportContactTypeEnum.Technical:
						to = "support@vendor.example";
						break;
				}
				// The sender is converted to a bare SMTP address once. That form is used as the
				// envelope sender and as the copy recipient.
				string from2 = MailStrategy.ConvertToSMTPAddress(from);
				List<string> toReportRecipients = new List<string>();
				toReportRecipients.Add(to);
				// A copy goes to the sender only through the envelope recipients. The To header
				// always names the support address alone.
				if (sendCopy)
				{
					toReportRecipients.Add(from2);
				}
				// The last logged-in user ID is added to the end of both the text and HTML bodies.
				body = body + "\r\n\r\nUserID: " + Configuration.LastLoginUserID;
				mail.Subject = subject;
				mail.From = new MailStrategy.MailboxData(MailStrategy.ConvertToEmailAddress(from2));
				List<MailStrategy.MailboxData> to2 = new List<MailStrategy.MailboxData>(1);
				to2.Add(new MailStrategy.MailboxData(MailStrategy.ConvertToEmailAddress(to)));
				mail.To = to2;
				mail.TextBody = body;
				// The body is HTML-encoded first, so user text cannot inject markup. Then "\n",
				// "\r\n" and "\r" all become a single "<br/>": "a\r\nb" turns into "a<br/>b".
				mail.HtmlBody = string.Concat("<html><body>", HttpUtility.HtmlEncode(body).Replace("\n", "\r").Replace("\r\r", "\r").Replace("\r", "<br/>").Replace("\t", " "), "</body></html>");
				MailGatewayEngine.Current.PluginHost.SendMail<ISettings>(PluginHostCallbackProcessingTypeEnum.SupportForm, from2, toReportRecipients.ToArray(), mail, null);
			}
			catch (Exception ex)
			{
				this.LogException(ex);
			}
			finally
			{
				// The mail is disposed whether sending worked or failed.
				if(mail != null)
				{
					mail.Dispose();
					mail = null;
				}
			}
		}

		#endregion

		#region Service plugin

		/// <summary>
		/// Starts a service plugin.
		/// </summary>
		/// <param name="moduleGUID"></param>
		public override void StartPluginService(Guid moduleGUID)
		{
			try
			{
				MailGatewayEngine.Current.PluginHost.PluginServiceManager.StartPluginService(moduleGUID);
			}
			catch (Exception ex)
			{
				this.LogException(ex);
			}
		}

		/// <summary>
		/// Stops a service plugin.
		/// </summary>
		/// <param name="moduleGUID"></param>
		public override void StopPluginService(Guid moduleGUID)
		{
			try
			{
				MailGatewayEngine.Current.PluginHost.PluginServiceManager.StopPluginService(moduleGUID);
			}
			catch (Exception ex)
			{
				this.LogException(ex);
			}
		}

		/// <summary>
		/// Gets the plugin service settings.
		/// </summary>
		/// <param name="moduleGUID"></param>
		/// <returns></returns>
		public override ISettings GetPluginServiceSettings(Guid moduleGUID)
		{
			try
			{
				return MailGatewayEngine.Current.PluginHost.PluginServiceManager.GetPluginServiceSettings(moduleGUID);
			}
			catch (Exception ex)
			{
				this.LogException(ex);
			}
			return null;
		}

		/// <summary>
		/// Sets the plugin service settings.
		/// </summary>
		/// <param name="moduleGUID"></param>
		/// <param name="settings"></param>
		public override void SetPluginServiceSettings(Guid moduleGUID, IPluginServiceSettings settings)
		{
			try
			{
				MailGatewayEngine.Current.PluginHost.PluginServiceManager.SetPluginServiceSettings(moduleGUID, settings);
			}
			catch (Exception ex)
			{
				this.LogException(ex);
			}
		}

		#endregion

		#region Domains
		/// <summary>
		/// Gets the domain directory.
		/// </summary>
		/// <returns></returns>
		public IDomainDirectory GetDomainDirectory()
		{
			try
			{
				return ObjectContainer.ResolveSingleton<DomainDirectoryProvider>(true).Current;
			}
			catch (Exception ex)
			{
				this.LogException(ex);
			}
			return null;
		}
		#endregion

		#region Domain directory

		/// <summary>
		/// Adds the Domain.
		/// </summary>
		/// <param name="domain"></param>
		public void AddDomain(IDomain domain)
		{
			try
			{
				(ObjectContainer.ResolveSingleton<DomainDirectoryProvider>(true).Current as DomainDirectory).AddDomain(domain);
			}
			catch (Exception ex)
			{
				this.LogException(ex);
			}
		}

		/// <summary>
		/// Updates the Domain.
		/// </summary>
		/// <param name="domain"></param>
		public void UpdateDomain(IDomain domain)
		{
			try
			{
				(ObjectContainer.ResolveSingleton<DomainDirectoryProvider>(true).Current as DomainDirectory).UpdateDomain(domain);
			}
			catch (Exception ex)
			{
				this.LogException(ex);
			}
		}

		/// <summary>
		/// Deletes the Domain.
		/// </summary>
		/// <param name="domain"></param>
		public void DeleteDomain(IDomain domain)
		{
			try
			{
				(ObjectContainer.ResolveSingleton<DomainDirectoryProvider>(true).Current as DomainDirectory).DeleteDomain(domain);
			}
			catch (Exception ex)
			{
				this.LogException(ex);
			}
		}

		#endregion

		#region Routings

		/// <summary>
		/// Get the routings.
		/// </summary>
		/// <returns></returns>
		public ISettings GetRoutingList()
		{
			try
			{
				return RoutingManager.Current.GetSettings();
			}
			catch (Exception ex)
			{
				this.LogException(ex);
			}
			return null;
		}

		/// <summary>
		/// Sets the routings.
		/// </summary>
		/// <param name="settings"></param>
		public void SetRoutingList(ISettings settings)
		{
			try
			{
				RoutingManager.Current.SetSettings(settings);
			}
			catch (Exception ex)
			{
				this.LogException(ex);
			}
		}

		/// <summary>
		/// Checks the routing.
		/// </summary>
		/// <param name="address"></param>
		/// <param name="port"></param>
		public bool CheckRoutingAddress(string address, ushort port)
		{
			try
			{
				return RoutingManager.Current.CheckRouting(address, port);
			}
			catch (Exception ex)
			{
				this.LogException(ex);
			}
			// False means either that the check failed or that an exception was logged. Callers
			// cannot tell the two apart.
			return false;
		}

		/// <summary>
		/// Checks the routing.
		/// </summary>
		/// <param name="uniqueID"></param>
		public bool CheckRouting(Guid uniqueID)
		{
			try
			{
				return RoutingManager.Current.CheckRouting(uniqueID);
			}
			catch (Exception ex)
			{
				this.LogException(ex);
			}
			return false;
		}

		/// <summary>
		/// Gets the server IP addresses.
		/// </summary>
		/// <returns></returns>
		public string[] GetServerIPAddresses()
		{
			try
			{
				return RoutingManager.Current.GetServerIPAddresses();
			}
			catch (Exception ex)
			{
				this.LogException(ex);
			}
			return null;
		}

		/// <summary>
		/// Gets the domain errors for outbound routing.
		/// </summary>
		/// <returns>Signals 2 issues: messages can not be delivered to one or more domain and/or smart-host is an open relay.</returns>
		public object[] GetRoutingDomainErrors()
		{
			// Builds a list of distinct, lower-cased mail domains taken from every user's primary
			// and secondary addresses.
			List<string> mailDomains = new List<string>();
			List<string> invalidDomains = null;
			bool openRelay = false;
			// collect users mail domains
			try
			{
				PluginUserList users = ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IMailGatewayUserDirectory<IMailGatewayUser>, IMailGatewayUser>>(true).Current.AllUsers;
				List<String> smtpAddresses = new List<string>(4);
				// smtpAddresses is reused for each user and cleared at the end of each pass, so
				// every address is examined once per user.
				for (int uIndex = 0, uCount = users.Count; uIndex != uCount; ++uIndex)
				{
					smtpAddresses.AddRange(users[uIndex].SecondarySMTPAddresses);
					smtpAddresses.Add(users[uIndex].PrimarySMTPAddress);
					for (int i = 0, count = smtpAddresses.Count; i != count; ++i)
					{
						String smtpAddress = smtpAddresses[i].ToLowerInvariant();
						MailStrategy.EmailAddressData data = MailStrategy.SplitEmailAddress(smtpAddress);
						// Addresses that do not split into a valid address are skipped. The
						// Contains check keeps each domain once, at O(n) cost per lookup.
						if(data != MailStrategy.EmailAddressData.Empty && !mailDomains.Contains(data.Domain))
						{
							mailDomains.Add(data.Domain);
						}
					}
					smtpAddresses.Clear();
				}
				// With no domains, route discovery is skipped and the result is an empty list with
				// no open relay.
				if(mailDomains.Count > 0)
				{
					List<string> tmpInvalidDomains;
					RoutingManager.Current.DiscoveryOutboundRoute(mailDomains, out tmpInvalidDomains, out openRelay);
					invalidDomains = new List<string>(tmpInvalidDomains);
				}
				else
				{
					openRelay = false;
					invalidDomains = new List<string>();
				}

				// Index 0 holds a List<string> of undeliverable domains and index 1 holds the
				// open-relay bool. Null means an exception was logged.
				return new Object[] { invalidDomains, openRelay };
			}
			catch (Exception ex)
			{
				LogException(ex);
				return null;
			}
		}

		/// <summary>
		/// Checks the outbound routings.
		/// </summary>
		public void CheckOutboundRoutings()
		{
			try
			{
				// The result is thrown away. This method only triggers route discovery.
				GetRoutingDomainErrors();
			}
			catch (Exception ex)
			{
				LogException(ex);
			}
		}

		/// <summary>
		/// Deletes the routings for the specified usergroup.
		/// </summary>
		/// <param name="usergroupID"></param>
		private void DeleteRoutings(Guid usergroupID)
		{
			// Guid.Empty is ignored. Otherwise all routings belonging to the usergroup are
			// removed, and the rest are written back as one new list.
			if (usergroupID != Guid.Empty)
			{
				// If the routing list cannot be read, GetRoutingList returns null and the foreach
				// throws, because this method has no catch of its own.
				RoutingList currentRoutings = GetRoutingList() as RoutingList;
				RoutingList newRoutings = new RoutingList();
				foreach (RoutingEntry routing in currentRoutings)
				{
					if (routing.UsergroupID != usergroupID)
					{
						newRoutings.Add(routing);
					}
				}
				SetRoutingList(newRoutings);
			}
		}

		/// <summary>
		/// Import certificate into the local machine store from a PFX file.
		/// </summary>
		/// <param name="pfxData">Certificate data.</param>
		/// <param name="password">Certificate password.</param>
		/// <returns>Success or failure.</returns>
		public bool ImportSslCertificateIntoStore(byte[] pfxData, string password)
		{
			try
			{
				// certificate
				X509Certificate2Collection certificateCollection = CertificateHelper.GetCertificate(pfxData, password);
				// add
				return SslCertificateManager.ImportCertificateIntoStore(certificateCollection);
			}
			catch (Exception ex)
			{
				this.LogException(ex);
			}
			return false;
		}

		/// <summary>
		/// Exports the certificate.
		/// </summary>
		/// <param name="certificateUniqueID">The certificate unique ID.</param>
		/// <param name="exportPassword">The export password.</param>
		/// <param name="pfxBytes">The PFX bytes.</param>
		/// <returns></returns>
		public bool ExportSslCertificate(Guid certificateUniqueID, string exportPassword, out byte[] pfxBytes)
		{
			try
			{
				// A missing routing list or certificate manager falls through, returning false
				// with pfxBytes set to null.
				RoutingList routingEntries = GetRoutingList() as RoutingList;
				if (routingEntries != null && routingEntries.SslCertificateManager != null)
				{
					return routingEntries.SslCertificateManager.ExportSslCertificate(certificateUniqueID, exportPassword, out pfxBytes);
				}
			}
			catch (Exception ex)
			{
				this.LogException(ex);
			}
			pfxBytes = null;
			return false;
		}

		/// <summary>
		/// Validates the certificate.
		/// </summary>
		/// <param name="pfxCertificate">The PFX certificate.</param>
		/// <param name="password">The password.</param>
		/// <param name="errorMessage">The error message.</param>
		/// <returns></returns>
		public CertificateHelper.CertificateValidationResultEnum ValidateCertificate(byte[] pfxCertificate, string password, out string errorMessage)
		{
			try
			{
				return CertificateHelper.ValidateCertificate(pfxCertificate, password, out errorMessage);
			}
			catch (Exception ex)
			{
				this.LogException(ex);
				// On an exception, the caller gets ValidationFailed and the exception text.
				errorMessage = ex.Message;
				return CertificateHelper.CertificateValidationResultEnum.ValidationFailed;
			}
		}

		#endregion

		#region Usergroups

		/// <summary>
		/// Creates the usergroup with the routings new usergroup event.
		/// </summary>
		/// <param name="usergroup"></param>
		/// <param name="data"></param>
		/// <returns></returns>
		public Guid CreateUsergroup(IUsergroup usergroup, RoutingEntryData data)
		{
			// The routings event is raised only after the base class has created the usergroup
			// with a non-empty ID. Data is stamped with that ID first, so its handlers can link
			// the routings to the group.
			Guid usergroupID = base.CreateUsergroup(usergroup);
			if (usergroupID != Guid.Empty)
			{
				data.UsergroupID = usergroupID;
				SolutionEventPool.Current.FireEvent("ROUTINGCREATENEWUSERGROUPROUTINGS", new ObjectEventArgs(data));
			}
			return usergroupID;
		}

		#endregion

		#region License

		/// <summary>
		/// Performs a login to the new Usergroup.
		/// </summary>
		/// <param name="usergroupID"></param>
		/// <param name="mailboxID"></param>
		public void LoginUsergroup(Guid usergroupID, Guid mailboxID)
		{
			try
			{
				ObjectContainer.ResolveSingleton<EnterpriseLicenseManagementProvider>(true).Current.LoginNewUsergroup(usergroupID, mailboxID);
			}
			catch (Exception e)
			{
				// Failures are published only when the exception log is enabled. Otherwise they
				// are dropped without any notice.
				if (ExceptionLog.Enabled)
				{
					ExceptionLog.Publish(e, ExceptionLevelEnum.Productfatal);
				}
			}
		}
		#endregion

		#region Mailboxes

		/// <summary>
		/// Check whether the specified email address is exist in the system.
		/// </summary>
		/// <param name="emailAddr"></param>
		/// <param name="excludeUserIDInCheck"></param>
		/// <returns></returns>
		public bool CheckEmailExist(string emailAddr, Guid excludeUserIDInCheck)
		{
			try
			{
                throw new NotImplementedException();
			}
			catch (Exception ex)
			{
				this.LogException(ex);
			}
			return false;
		}

		/// <summary>
		/// Check whether the specified SMTP address is available.
		/// </summary>
		/// <param name="smtpAddresses"></param>
		/// <param name="excludeUserIDInCheck"></param>
		/// <returns></returns>
		public string[] CheckOutSMTPAddresses(string[] smtpAddresses, Guid excludeUserIDInCheck)
		{
			try
			{
                throw new NotImplementedException();
			}
			catch (Exception ex)
			{
				this.LogException(ex);
			}
			return new string[0];
		}

		/// <summary>
		/// Check whether the specified username is available.
		/// </summary>
		/// <param name="username"></param>
		/// <param name="excludeUserIDInCheck"></param>
		/// <returns></returns>
		public bool ValidateUsername(string username, Guid excludeUserIDInCheck)
		{
			try
			{
                throw new NotImplementedException();
			}
			catch (Exception ex)
			{
				this.LogException(ex);
			}
			return false;
		}

		#endregion

		#region Hosted trial

		/// <summary>
		/// Creates the hosted trial solution.
		/// </summary>
		/// <param name="querystring">The querystring.</param>
		/// <returns>Array with two value index "error code -> TrialSolutionErrorCodeEnum" and "error message -> String".</returns>
		public object[] CreateHostedTrialSolution(string querystring)
		{
			try
			{
                throw new NotImplementedException();
			}
			catch (Exception ex)
			{
				this.LogException(ex);
				// Unlike most methods here, the exception is rethrown after it is logged.
				throw;
			}
		}

		/// <summary>
		/// Validate the solution data for creation.
		/// </summary>
		/// <param name="querystring">The querystring.</param>
		/// <returns>Array with two value index "error code -> TrialSolutionErrorCodeEnum" and "error message -> String".</returns>
		public object[] ValidateTrialSolutionDataForCreation(string querystring)
		{
			try
			{
                throw new NotImplementedException();
			}
			catch (Exception ex)
			{
				this.LogException(ex);
				throw;
			}
		}

		#endregion

		#region Testing

		public void LogActivity(Int32 logType, String logMessage)
		{
			// logType is not used. Every entry is logged with type Unspecified.
			ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.ActivityType, logMessage);
		}

		public void RegenerateAndSendPassword(Guid uniqueUserID)
		{
			// first check the user directory type
			IMailGatewayUserDirectory<IMailGatewayUser> active = ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IMailGatewayUserDirectory<IMailGatewayUser>, IMailGatewayUser>>(true).Current;
			// Only the database user directory can regenerate passwords. For any other directory
			// type, the call does nothing.
			if(active.UserDirectoryType == Enterprise.UserDirectory.UserDirectoryTypeEnum.Database)
			{
				(active as UserDirectory.DatabaseDirectory.MailGatewayDatabaseUserDirectory).RegenerateAndSendPassword(uniqueUserID);
			}
		}

		#endregion

		#region Cluster

		// The cluster members of IEnterpriseAdminInteraction, handed on to the gateway's distributed manager.

		private static MailGatewayDistributedManager DistributedManager
		{
			get { return (MailGatewayDistributedManager)ObjectContainer.ResolveSingleton<IEnterpriseDistributedManager>(true); }
		}

		public override ISettings GetClusterConfiguration()
		{
			try
			{
				return DistributedManager.GetSettings();
			}
			catch (Exception ex)
			{
				this.LogException(ex);
				throw;
			}
		}

		public override void SetClusterConfiguration(ISettings configuration)
		{
			try
			{
				DistributedManager.SetSettings(configuration);
			}
			catch (Exception ex)
			{
				this.LogException(ex);
				throw;
			}
		}

		public override bool AddCurrentInstanceAsClient(String serverAddress, Int32 serverPort)
		{
			try
			{
				return DistributedManager.AddCurrentInstanceAsClient(serverAddress, serverPort);
			}
			catch (Exception ex)
			{
				this.LogException(ex);
			}
			return false;
		}

		public override void EvictInstanceFromGrid(Guid clientID)
		{
			try
			{
				DistributedManager.EvictInstanceFromGrid(clientID);
			}
			catch (Exception ex)
			{
				this.LogException(ex);
			}
		}

		public override void RestartGrid()
		{
			try
			{
				DistributedManager.Restart();
			}
			catch (Exception ex)
			{
				this.LogException(ex);
			}
		}

		#endregion
	}
}
