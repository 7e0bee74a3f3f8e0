using System;
using System.Reflection;

using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Net.Distributed;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Core.Mail;
using PellaLor.Enterprise.Administration;
using PellaLor.Enterprise.Net.Distributed;
using PellaLor.Enterprise.Plugin.v1.Server;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.Platform.MicrosoftUpdate;
using PellaLor.Enterprise.Policy.Filter.Greylisting;
using PellaLor.Enterprise.UserDirectory.ActiveDirectory.Obsolete;

namespace PellaLor.Enterprise
{        
    /// <summary>
    /// Implements a bootstrapper abstract class.
    /// </summary>
    /// <typeparam name="TUserDirectoryType">Type of IUserDirectory that will be registered as a singleton holder</typeparam>
    internal abstract class EnterpriseBootstrapper<TUserDirectoryType, TUserType> : IBootstrapper where TUserDirectoryType : IEnterpriseUserDirectory<TUserType> where TUserType : IEnterpriseUser
    {
		/// <summary>
		/// Runs product specific bootstrapper after the enterprise specific.
		/// </summary>
        protected abstract void RunProductSpecificBootstrapper();
        
		/// <summary>
		/// Registers enterprise specific host type resolver.
		/// </summary>
        protected abstract void RegisterProductHostTypeResolverSingleton();
        
        /// <summary>
        /// Registers enterprise specific distributed server manager.
        /// </summary>
        protected abstract void RegisterDistributedServerManagerSingleton();
        
        /// <summary>
        /// Registers enterprise specific license management factory.
        /// </summary>
        protected abstract void RegisterEnterpriseLicenseManagementFactorySingleton();
        
        /// <summary>
        /// Registers enterprise specific performance monitor.
        /// </summary>
        protected abstract void RegisterEnterprisePerformanceMonitorSingleton();
        
        /// <summary>
        /// Registers enterprise specific user directory provider.
        /// </summary>
        protected abstract void RegisterEnterpriseUserDirectoryProviderSingleton();
        
        /// <summary>
        /// Registers enterprise specific keep alive.
        /// </summary>
        protected abstract void RegisterEnterpriseKeepAliveSingleton();
        
        /// <summary>
        /// Registers enterprise specific administration.
        /// </summary>
        protected abstract void RegisterEnterpriseAdministrationSingleton();
        
        /// <summary>
        /// Registers enterprise specific license validator.
        /// </summary>
        protected abstract void RegisterEnterpriseCoreLoginIDProviderSingleton();

        /// <summary>
        /// Registers enterprise specific video guide info manager.
        /// </summary>
        protected abstract void RegisterEnterpriseVideoGuideInfoManagerSingleton();

        /// <summary>
        /// Registers enterprise specific global master service settings manager.
        /// </summary>
        protected virtual void RegisterEnterpriseGlobalMasterServiceSettingsManagerSingleton()
        {
            ObjectContainer.RegisterSingleton<IGlobalMasterServiceSettingsManager>(new EnterpriseGlobalMasterServiceSettingsManager());
        }
		

        /// <summary>
        /// Runs bootstraps.
        /// </summary>
        public void RunBootstrapper()
        {            
            // Enterprise registrations run first so product-specific code can rely on them and
            // replace them if needed.
            this.RunEnterpriseBootstrapper();
            this.RunProductSpecificBootstrapper();
        }
        

        /// <summary>
        /// Enterprise specific part of the bootstrapper.
        /// </summary>
        private void RunEnterpriseBootstrapper()
        {
            // Cluster manager and mail instantiators are registered before the product singletons,
            // which may resolve them while they are created.
            this.RegisterClusterAwareObjectManager();
            this.RegisterEnterpriseMailInstantiators();
            
            this.RegisterDistributedServerManagerSingleton();
            this.RegisterEnterpriseLicenseManagementFactorySingleton();
            this.RegisterEnterprisePerformanceMonitorSingleton();
            this.RegisterEnterpriseUserDirectoryProviderSingleton();
            this.RegisterEnterpriseKeepAliveSingleton();
            this.RegisterEnterpriseAdministrationSingleton();
            this.RegisterEnterpriseCoreLoginIDProviderSingleton();
            this.RegisterProductHostTypeResolverSingleton();
            this.RegisterWindowsUpdateCacheSingleton();
            this.RegisterEnterpriseGlobalMasterServiceSettingsManagerSingleton();
            this.RegisterEnterpriseVideoGuideInfoManagerSingleton();
			
			#region Serialization V compability configurations
			
			// Maps the two older type names of the Active Directory user group criteria to the
			// Obsolete type, rewriting any stored assembly version to the running one, so old
			// serialized settings still load.
			FastSerializationVersionDeserializationBinder.VersionConvertionInfo.Add(new VersionDeserializationBinderInformation("PellaLor.Enterprise.UserDirectory.EnterpriseActiveDirectoryUsergroupCriteria", "PellaLor.Enterprise.UserDirectory.ActiveDirectory.Obsolete.EnterpriseActiveDirectoryUsergroupCriteria", @"^(PellaLor.Enterprise, Version=[0-9.]+)", "PellaLor.Enterprise, Version=" + Assembly.GetExecutingAssembly().GetName().Version.ToString(4)));
            FastSerializationVersionDeserializationBinder.VersionConvertionInfo.Add(new VersionDeserializationBinderInformation("PellaLor.Enterprise.UserDirectory.ActiveDirectory.EnterpriseActiveDirectoryUsergroupCriteria", "PellaLor.Enterprise.UserDirectory.ActiveDirectory.Obsolete.EnterpriseActiveDirectoryUsergroupCriteria", @"^(PellaLor.Enterprise, Version=[0-9.]+)", "PellaLor.Enterprise, Version=" + Assembly.GetExecutingAssembly().GetName().Version.ToString(4)));
			// Redirects greylisting settings stored under the Exchange assembly to the current
			// GreylistingFilterSettings type.
			FastSerializationVersionDeserializationBinder.VersionConvertionInfo.Add(new VersionDeserializationBinderInformation("PellaLor.Exchange.Policy.Filter.Greylisting.GreylistingFilterSettings", @"^(PellaLor.Exchange, Version=[0-9.]+)", typeof(GreylistingFilterSettings)));

			// Points any version of the WUA process assembly at the assembly that now holds
			// WindowsUpdateEntryList.
			AssemblyLoader.AssemblyBindingRedirectInfo.Add(new AssemblyBindingRedirectInformation(@"^(PellaLor.Enterprise.WUA.Process, Version=[0-9.]+.*)", typeof(WindowsUpdateEntryList).Assembly.FullName));
			
			#endregion
			
        }

        /// <summary>
        /// Registers concrete cluster aware object  manager.
        /// </summary>
        private void RegisterClusterAwareObjectManager()
        {                       
            ObjectContainer.RegisterSingleton<IClusterAwareObjectManager>(new EnterpriseClusterAwareObjectManager(false));
        }
        
        /// <summary>
        /// Registers concrete enterprise specific Mail instantiators.
        /// </summary>
        protected virtual void RegisterEnterpriseMailInstantiators()
        {
            // These are registered as types, not instances, unlike the instance registrations
            // elsewhere in this class.
            ObjectContainer.RegisterSingleton<IMailInstantiator<Mail>>(typeof(MailInstantiator));
            ObjectContainer.RegisterSingleton<IMailInstantiator<PluginMail>>(typeof(PluginMailInstantiator));
            ObjectContainer.RegisterSingleton<IMailInstantiator<CoreMail>>(typeof(CoreMailInstantiator));
            ObjectContainer.RegisterSingleton<ISolutionEmailFormatter>(typeof(EnterpriseSolutionEmailFormatter));
            // the factory the formatter creates the engine's mails by (it resolves it from the container)
            ObjectContainer.RegisterSingleton<MailFactory>(typeof(MailFactory));
        }

        /// <summary>
        /// Create the keep alive instance.
        /// </summary>
        /// <returns></returns>
        protected virtual EnterpriseKeepAlive CreateEnterpriseKeepAliveSingletonInstance()
        {
            return new EnterpriseKeepAlive();
        }
        
        /// <summary>
        /// Registers WindowsUpdateEntryCache.
        /// </summary>
        protected virtual void RegisterWindowsUpdateCacheSingleton()
        {
            ObjectContainer.RegisterSingleton<WindowsUpdateEntryCache>(new WindowsUpdateEntryCache());
        }
    }
}
