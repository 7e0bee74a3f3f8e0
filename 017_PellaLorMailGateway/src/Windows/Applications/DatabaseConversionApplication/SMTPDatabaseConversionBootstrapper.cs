/*
 * Registers what the database conversion tool needs at startup: the mail gateway host type
 * resolver, the path of the assembly's .config file, and three loggers placed in ObjectContainer
 * as singletons.
 */
using System.Reflection;

using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Platform;

using PellaLor.MailGateway;
using PellaLor.MailGateway.Platform;

using PellaLor.MailGateway.Windows.Applications.DatabaseConversionApplication.Diagnostics;

namespace PellaLor.MailGateway.Windows.Applications.DatabaseConversionApplication
{
    public sealed class SMTPDatabaseConversionBootstrapper : IBootstrapper
    {
        public void RunBootstrapper()
        {
            // Register the host type resolver singleton
            ObjectContainer.RegisterSingleton<ProductHostTypeResolver>(new MailGatewayProductHostTypeResolverSingleton());

            // Set the application settings file
            Configuration.SetAppSettingsFile(Assembly.GetExecutingAssembly().Location + ".config");

            // Setup the diagnostics
            ObjectContainer.RegisterSingleton<DatabaseConversionFullLog>(new DatabaseConversionFullLog());
            // The activity and exception loggers come from factory methods but are registered
            // under their base types, so lookups of ActivityLog or ExceptionLog receive the
            // conversion-specific instances.
            ObjectContainer.RegisterSingleton<ActivityLog>(DatabaseConversionActivityLog.CreateLogger());
            ObjectContainer.RegisterSingleton<ExceptionLog>(DatabaseConversionExceptionLog.CreateLogger());
        }
    }
}
