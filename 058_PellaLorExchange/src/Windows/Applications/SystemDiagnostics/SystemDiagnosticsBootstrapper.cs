/*
 * Fills the ObjectContainer with the singletons the system diagnostics application later resolves:
 * license management, server directory, logs, cluster-aware object manager, host type resolver,
 * mail instantiators, a community login ID provider and a system user account provider.
 * RunBootstrapper is the single entry point, and its order matters because one registration reads
 * from an earlier one.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.License;
using PellaLor.Common.Net.Distributed;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Platform;

using PellaLor.Common.Plugin.v1;

using PellaLor.Common.Core;
using PellaLor.Common.Core.Mail;

using PellaLor.Enterprise.License;
using PellaLor.Enterprise.Net.Distributed;
using PellaLor.Exchange.License;
using PellaLor.Exchange.License.TestCases;
using PellaLor.Exchange.Platform.Exchange.Server;
using PellaLor.Exchange.Security;
using PellaLor.Exchange.Windows.Applications.SystemDiagnostics.Diagnostics;

namespace PellaLor.Exchange.Windows.Applications.SystemDiagnostics
{
    public sealed class SystemDiagnosticsBootstrapper : IBootstrapper
    {
        public void RunBootstrapper()
        {
            // The ExchangeLicenseManagementProviderTest instance is stored under the
            // EnterpriseLicenseManagementProvider key, so every later resolve of that key receives
            // this object.
            ObjectContainer.RegisterSingleton < EnterpriseLicenseManagementProvider >( new PellaLor.Exchange.License.TestCases.ExchangeLicenseManagementProviderTest() );
            ObjectContainer.RegisterSingleton < ServerDirectory >( new ServerDirectory() );
            ObjectContainer.RegisterSingleton < SystemDiagnosticsFullLog >( new SystemDiagnosticsFullLog() );

            //Common register
            ObjectContainer.RegisterSingleton < ActivityLog >( SystemDiagnosticsActivityLog.CreateLogger() );
            ObjectContainer.RegisterSingleton < ExceptionLog >( SystemDiagnosticsExceptionLog.CreateLogger() );
            ObjectContainer.RegisterSingleton < CoreLog >( SystemDiagnosticsCoreLog.CreateLogger() );
            ObjectContainer.RegisterSingleton < IClusterAwareObjectManager >( new EnterpriseClusterAwareObjectManager( true ) );
            ObjectContainer.RegisterSingleton < ProductHostTypeResolver >( new ExchangeProductHostTypeResolverSingleton() );

            // These three are registered by type rather than by a ready instance, one instantiator
            // per mail class: Mail, PluginMail and CoreMail.
            ObjectContainer.RegisterSingleton < IMailInstantiator < Mail > >( typeof( MailInstantiator ) );
            ObjectContainer.RegisterSingleton < IMailInstantiator < PellaLor.Common.Plugin.v1.PluginMail > >( typeof( PellaLor.Common.Plugin.v1.PluginMailInstantiator ) );
            ObjectContainer.RegisterSingleton < IMailInstantiator < CoreMail > >( typeof( CoreMailInstantiator ) );

            ServicePointManager.ServerCertificateValidationCallback = delegate ( Object x,
                                                                            X509Certificate certificate, X509Chain chain, SslPolicyErrors errors )
            {
                return true;
            };

            // Resolves the provider registered above and captures its Current.EnsureCoreLoginID as
            // a delegate; this must stay after that registration, or the resolve has nothing to
            // return.
            LicenseManagement.EnsureCoreLoginDelegate ensureCoreLoginDelegate = ObjectContainer.ResolveSingleton < EnterpriseLicenseManagementProvider >( true ).Current.EnsureCoreLoginID;
            // The two login type values are cast to ushort and passed in the order engine, then
            // user.
            ObjectContainer.RegisterSingleton < CommunityLoginIDProvider >( new CommunityLoginIDProvider( ensureCoreLoginDelegate, (ushort) ExchangeCoreLoginTypeEnum.SEMEngine, (ushort) ExchangeCoreLoginTypeEnum.SEMUser ) );

            ObjectContainer.RegisterSingleton < SystemUserAccountProvider >( new SystemUserAccountProvider() );
        }
    }
}
