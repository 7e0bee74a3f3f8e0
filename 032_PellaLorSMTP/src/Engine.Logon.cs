using System;
using PellaLor.Common;
using PellaLor.Common.Core;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Threading;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net.Distributed.Messaging;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.SMTP.License;
using PellaLor.SMTP.Plugin.v1.Server;
using PellaLor.SMTP.Processing;

namespace PellaLor.SMTP
{
	/// <summary>
	/// How the engine logs on at its start (Engine.Logon).
	/// </summary>
	internal enum LogonOptions : byte
	{
		/// <summary>
		/// The licence login of a normal start.
		/// </summary>
		Normal = 0
	}

	/// <summary>
	/// The other half of the engine: its construction (the plug-in host, the mail processor and the queues, the
	/// subscriptions to the grid's restart and the licence login's events) and its logon.
	/// </summary>
	public sealed partial class Engine
	{
		/// <summary>
		/// Creates the engine of the service; it is the singleton that Engine.Current gives.
		/// </summary>
		public Engine()
		{
			_instance = this;

			// The directories of mailboxes, user groups and domains, and the mail factory, which the engine and the
			// administration resolve (the user groups' defaults name the engine's address).
			ObjectContainer.RegisterSingleton<UserDirectory.UserDirectoryProvider>(new UserDirectory.UserDirectoryProvider());
			ObjectContainer.RegisterSingleton<PellaLor.Common.UserDirectory.IUsergroupDirectoryProvider>(new UserDirectory.SMTPUsergroupDirectoryProvider());
			ObjectContainer.RegisterSingleton<UserDirectory.DomainDirectoryProvider>(new UserDirectory.DomainDirectoryProvider());
			ObjectContainer.RegisterSingleton<PellaLor.Common.Net.Mail.MailFactory>(typeof(PellaLor.Common.Net.Mail.MailFactory));

			_pluginHost = new SMTPPluginHost();
			ObjectContainer.RegisterSingleton<IPluginHost>(_pluginHost);

			_mailProcessor = new MailProcessor();
			_smtpInboundQueue = new SMTPInboundQueue(_mailProcessor);
			_smtpOutboundQueue = new SMTPOutboundQueue();
			_sessionHandler = SessionHandler.Current;

			DistributedEventPool.Current.Publish(EVENTTAG_ENGINE_RESTART);
			DistributedEventPool.Current.Subscribe(EVENTTAG_ENGINE_RESTART, RestartServiceFired);

			SolutionEventPool.Current.Subscribe("LICENSELOGINSUCCESSFULL", OnLoginSuccessfull);
			SolutionEventPool.Current.Subscribe("LICENSELOGINPERMANENTFAILURE", OnLoginPermanentFailure);
			SolutionEventPool.Current.Subscribe("LICENSELOGINVALIDATIONERROR", OnLoginLicenseValidationError);

			LoadSettings(GetSettings());

			if (ActivityLog.Enabled)
				ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup,
					ActivityStatusEnum.Information, "Engine created");
		}

		/// <summary>
		/// Whether the last licence login succeeded, as the licence events tell the engine.
		/// </summary>
		private volatile bool _loggedOn;

		/// <summary>
		/// Logs the installation on at the licence server before the engine starts. The mails are processed only after
		/// a successful login: until then, and after a login that failed for good, the mail processor resolves no
		/// recipient (the licence events switch it). The engine starts only when the login succeeded.
		/// </summary>
		/// <param name="options">How to log on.</param>
		/// <returns>Whether the login succeeded.</returns>
		private bool Logon(LogonOptions options)
		{
			MailProcessor.ProcessingAllowed = false;
			_loggedOn = false;
			try
			{
				if (ActivityLog.Enabled)
					ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup,
						ActivityStatusEnum.Information, "License :: logon (" + options + ")");
				SMTPLicenseManagementFactory.Current.Login();
				if (!_loggedOn && ActivityLog.Enabled)
					ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup,
						ActivityStatusEnum.Error, "License :: logon failed");
				return _loggedOn;
			}
			catch (Exception ex)
			{
				if (ActivityLog.Enabled)
					ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup,
						ActivityStatusEnum.Error, "License :: logon failed :: " + ex.Message);
				if (ExceptionLog.Enabled)
					ExceptionLog.Publish(ex, ExceptionLevelEnum.Fatal);
				return false;
			}
		}
	}
}
