/*
 * Prepares process-wide state for the SMTP service. It points the app settings at the executing
 * assembly's .config file and sets the log folder under the installation path. It then registers
 * one logger per log type, plus the host type resolver, as singletons in ObjectContainer, and
 * finally reads SMTPDataManager.Current so the database is created or mounted.
 */
using System.IO;
using System.Reflection;

using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.Platform;

using PellaLor.SMTP.Diagnostics;
using PellaLor.SMTP.Data;

namespace PellaLor.SMTP;

/// <summary>
/// Bootstrapper for the SMTP service.
/// </summary>
internal sealed class SMTPBoostrapper : IBootstrapper
{
	internal SMTPBoostrapper()
	{
	}
	
	public void RunBootstrapper()
	{
		// Settings come first, since the log path and the steps after it read Configuration.
		Configuration.SetAppSettingsFile(Assembly.GetExecutingAssembly().Location + ".config");

		Configuration.LogPath = Path.Combine(Configuration.InstallationPath, "Logs\\SMTP");

		ObjectContainer.RegisterSingleton<ActivityLog>(SMTPActivityLog.CreateLogger());
		ObjectContainer.RegisterSingleton<ExceptionLog>(SMTPExceptionLog.CreateLogger());
		ObjectContainer.RegisterSingleton<CoreLog>(SMTPCoreLog.CreateLogger());
		ObjectContainer.RegisterSingleton<SPFLog>(SMTPSPFLog.CreateLogger());
		ObjectContainer.RegisterSingleton<SMTPInboundLog>(SMTPInboundLog.CreateLogger());
		ObjectContainer.RegisterSingleton<SMTPOutboundLog>(SMTPOutboundLog.CreateLogger());

		ObjectContainer.RegisterSingleton<ProductHostTypeResolver>(new PellaLor.SMTP.Platform.SMTPProductHostTypeResolverSingleton());

		// Create/mount database.
		var dataManager = PellaLor.SMTP.Data.SMTPDataManager.Current;

		using (var buffer = new ASCIIStringBuffer())
		{}

		FileHelper.FileExists(Path.Combine(Configuration.ConfigurationPath, "ProxyInfo.dat"));

		var downloadPath = Configuration.DownloadPath;
	}
}
