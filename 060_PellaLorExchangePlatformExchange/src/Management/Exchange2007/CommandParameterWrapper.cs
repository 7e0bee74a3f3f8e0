/*
 * Builds a PowerShell CommandParameter through reflection, so this code needs no compile-time
 * reference to System.Management.Automation. The static constructor calls
 * ManagementLoader.EnsureLoad before any instance is created.
 */
using System;

using PellaLor.Common.Reflection.GAC;

namespace PellaLor.Exchange.Platform.Exchange.Transport.Management.Exchange2007
{
    /// <summary>
    /// It wraps System.Management.Automation.Runspaces.CommandParameter type
    /// </summary>
    internal sealed class CommandParameterWrapper : PellaLor.Common.Reflection.WrappedObject
    {
        #region Constructors

        static CommandParameterWrapper()
        {
            ManagementLoader.EnsureLoad();
        }

        /// <summary>
        /// Initializes a new instance of the CommandParameterWrapper class
        /// </summary>
        private CommandParameterWrapper()
            : base()
        {
        }

        internal CommandParameterWrapper(string name)
            : this(name, null)
        {
        }

        internal CommandParameterWrapper(string name, object value)
            : base()
        {
            _wrappedType = ManagementLoader.GetType("System.Management.Automation.Runspaces.CommandParameter", AssemblyCacheEnumEx.GetAssembly("System.Management.Automation"));
            // A null value selects the one-argument constructor (name) and any other value the
            // two-argument one (name, value). As a result, this wrapper cannot create a parameter
            // with an explicit null value.
            this._wrappedObject = Activator.CreateInstance(_wrappedType, value == null ? new object[] { name } : new object[] { name, value });
        }

        #endregion

    }
}
