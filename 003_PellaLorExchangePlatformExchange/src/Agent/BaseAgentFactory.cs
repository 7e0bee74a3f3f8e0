using System;
using System.IO;
using System.Reflection;

namespace PellaLor.Exchange.Platform.Exchange.Transport.Factory.Agent
{
    /// <summary>
    /// Creates mailflow agent factories from the agent assembly. 
    /// </summary>
    internal static class BaseAgentFactory
    {
        private static readonly string _agentAssemblyPath;

        static BaseAgentFactory()
        {
            // The agent library path is built from this assembly's folder's parent plus App\bin.
            // For example, if this file loads from X\Factories, the path becomes
            // X\App\bin\PellaLor.Exchange.Platform.Exchange.Transport.dll.
            string baseEntryPath = Path.GetDirectoryName(typeof(BaseAgentFactory).Assembly.Location);
            DirectoryInfo installationDirectory = Directory.GetParent(baseEntryPath);
            _agentAssemblyPath = Path.Combine(installationDirectory.FullName, "App\\bin\\PellaLor.Exchange.Platform.Exchange.Transport.dll");
        }
        
        /// <summary>
        /// Instanciate agent factory. 
        /// </summary>
        internal static TFACTORY CreateFactoryInstance<TFACTORY>(string typename) where TFACTORY: class
        {
            Assembly assembly = AssemblyResolver.GetAssembly(_agentAssemblyPath);
            if(assembly != null)
            {
                Type factoryType = AssemblyResolver.GetType(typename, assembly);
                if(factoryType != null)
                {
                    // With "as", a type that does not derive from TFACTORY gives null, not an
                    // exception.
                    return (Activator.CreateInstance(factoryType) as TFACTORY);
                }
            }
            
            // Callers treat null as "agent library unavailable" and must check for it.
            return null;
        }
    }
}
