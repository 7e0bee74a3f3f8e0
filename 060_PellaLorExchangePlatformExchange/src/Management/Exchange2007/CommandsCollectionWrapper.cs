using System;

using PellaLor.Common.Reflection.GAC;

namespace PellaLor.Exchange.Platform.Exchange.Transport.Management.Exchange2007
{
    /// <summary>
    /// It wraps System.Collections.Generic.Collection&lt;System.Management.Automation.Runspaces.Command&gt; and System.Collections.Generic.Collection&lt;System.Management.Runspaces.Command&gt; types
    /// In Exchange 2007 types are different whereas content is the same
    /// </summary>
    internal sealed class CommandsCollectionWrapper : PellaLor.Common.Reflection.WrappedObject
    {
        #region Constructors

        /// <summary>
        /// The management assemblies must be loaded before any wrapped type is resolved.
        /// </summary>
        static CommandsCollectionWrapper()
        {
            ManagementLoader.EnsureLoad();
        }

        /// <summary>
        /// Initializes a new instance of the CommandsCollectionWrapper class
        /// </summary>
        private CommandsCollectionWrapper()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the CommandsCollectionWrapper class
        /// </summary>
        /// <param name="wrappedObject">Object to be wrapped</param>
        internal CommandsCollectionWrapper(Object wrappedObject)
            : base(wrappedObject)
        {
        }

        #endregion

        internal void Add(CommandWrapper command)
        {
            // The Add overload is looked up by the wrapped command's runtime type.
            var method = GetMethodInfo("Add", new[] { command.InternalType });
            Invoke(method, new[] { command.InternalObject });
        }

        internal void Clear()
        {
            // The parameterless Clear overload is chosen with an empty type list.
            var method = GetMethodInfo("Clear", Type.EmptyTypes);
            Invoke(method);
        }
    }
}
