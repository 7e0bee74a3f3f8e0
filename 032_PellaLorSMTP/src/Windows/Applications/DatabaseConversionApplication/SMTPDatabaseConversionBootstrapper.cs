/*
 * Prepares the process for the database conversion tool. It registers the SMTP product host type
 * resolver and points configuration at the settings file beside the executing assembly. It then
 * registers the conversion tool's own full, activity and exception loggers in the object
 * container, so code that resolves those types gets these instances.
 */
namespace PellaLor.SMTP.Windows.Applications.DatabaseConversionApplication
{
    using System.Reflection;
    using System.ServiceProcess;

    using PellaLor.Common;
    using PellaLor.Common.Diagnostics;
    using PellaLor.Common.Data;
    using PellaLor.Common.Datatypes;
    using PellaLor.Common.Net;
    using PellaLor.Common.Net.Distributed.Messaging;
    using PellaLor.Common.Platform;
    using PellaLor.Common.Resources;
    using PellaLor.Common.Update;
    using PellaLor.SMTP.Platform;
    using PellaLor.SMTP.Windows.Applications.DatabaseConversionApplication.Diagnostics;
    using PellaLor.Common.Windows.Applications;

    using PellaLor.SMTP.Net.Mail;
    using System.Net.Sockets;
    using PellaLor.Common.Net.Mail;

    public sealed class SMTPDatabaseConversionBootstrapper : IBootstrapper
    {
        public void RunBootstrapper()
        {
            // Setup productID setting
            ObjectContainer.RegisterSingleton<ProductHostTypeResolver>(
                new SMTPProductHostTypeResolverSingleton());
            // The settings path is the assembly path plus ".config"; for example, a tool at
            // Tool.exe reads Tool.exe.config.
            Configuration.SetAppSettingsFile(Assembly.GetExecutingAssembly().Location + ".config");
            ObjectContainer.RegisterSingleton<DatabaseConversionFullLog>(new DatabaseConversionFullLog());
            // The ActivityLog and ExceptionLog slots receive instances built by the
            // conversion-specific CreateLogger factories, so code that resolves the base types
            // gets the conversion loggers.
            ObjectContainer.RegisterSingleton<ActivityLog>(DatabaseConversionActivityLog.CreateLogger());
            ObjectContainer.RegisterSingleton<ExceptionLog>(DatabaseConversionExceptionLog.CreateLogger());
        }
    }
}
