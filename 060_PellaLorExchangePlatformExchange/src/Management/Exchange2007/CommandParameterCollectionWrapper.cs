using System;

using PellaLor.Common.Reflection.GAC;

namespace PellaLor.Exchange.Platform.Exchange.Transport.Management.Exchange2007
{
    internal sealed class CommandParameterCollectionWrapper : PellaLor.Common.Reflection.WrappedObject
    {
        #region Constructors

        /// <summary>
        /// The management assemblies must be loaded before any wrapped type is resolved.
        /// </summary>
        static CommandParameterCollectionWrapper()
        {
            ManagementLoader.EnsureLoad();
        }

        /// <summary>
        /// Initializes a new instance of the CommandParameterCollectionWrapper class
        /// </summary>
        private CommandParameterCollectionWrapper()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the CommandParameterCollectionWrapper class
        /// </summary>
        /// <param name="wrappedObject">Object to be wrapped</param>
        internal CommandParameterCollectionWrapper(Object wrappedObject)
            : base(wrappedObject)
        {
        }

        #endregion

        /// <summary>
        /// The Add overload is looked up by the wrapped parameter's runtime type, so the argument
        /// must wrap a real CommandParameter.
        /// </summary>
        internal void Add(CommandParameterWrapper parameter)
        {
            var method = GetMethodInfo("Add", new[] { parameter.InternalType });
            Invoke(method, new[] { parameter.InternalObject });
        }
    }

}
