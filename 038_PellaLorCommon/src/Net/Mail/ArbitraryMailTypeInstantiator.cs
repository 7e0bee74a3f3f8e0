using System;

using PellaLor.Common.Datatypes;
using PellaLor.Common.IO;
using PellaLor.Common.Net.Mail.Mime;

namespace PellaLor.Common.Net.Mail
{
    /// <summary>
    /// The instantiator MailFactory falls back on: it calls the mail type's public constructor
    /// that takes the given source.
    /// </summary>
    public sealed class ArbitraryMailTypeInstantiator<TMAIL> : IMailInstantiator<TMAIL>
    {
        private static readonly ArbitraryMailTypeInstantiator<TMAIL> _current = new ArbitraryMailTypeInstantiator<TMAIL>();

        private ArbitraryMailTypeInstantiator()
        {
        }

        public static ArbitraryMailTypeInstantiator<TMAIL> Current
        {
            get { return _current; }
        }

        #region IMailInstantiator<TMAIL> Members

        public TMAIL Create(byte[] eml)
        {
            return (TMAIL)AssemblyInspector.CreateInstance(typeof(TMAIL), eml);
        }

        public TMAIL Create(IASCIIStringBuffer eml)
        {
            return (TMAIL)AssemblyInspector.CreateInstance(typeof(TMAIL), eml);
        }

        public TMAIL Create(Entity rootEntity)
        {
            return (TMAIL)AssemblyInspector.CreateInstance(typeof(TMAIL), rootEntity);
        }

        #endregion

        #region ISingleton Members

        public SingletonDisposeStrategyEnum DisposeStrategy
        {
            get { return SingletonDisposeStrategyEnum.Normal; }
        }

        /// <summary>
        /// Nothing is held.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
    }
}
