using System;
using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Platform
{
    /// <summary>
    /// Tells which product host is running. Each product registers its own resolver as a singleton
    /// at start (ObjectContainer.RegisterSingleton&lt;ProductHostTypeResolver&gt;); plug-ins resolve
    /// it to decide whether they are allowed on this host.
    /// </summary>
    public abstract class ProductHostTypeResolver : ISingleton
    {
        /// <summary>
        /// The host type of the running product.
        /// </summary>
        public abstract ProductHostTypeEnum ProductHostType { get; }

        public virtual SingletonDisposeStrategyEnum DisposeStrategy
        {
            get { return SingletonDisposeStrategyEnum.Normal; }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected abstract void Dispose(bool disposing);
    }
}
