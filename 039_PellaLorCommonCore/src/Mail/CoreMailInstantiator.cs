/*
 * Factory that builds CoreMail objects from raw message bytes, an ASCII string buffer or an
 * already parsed MIME root entity. It holds no state.
 */
namespace PellaLor.Common.Core.Mail
{
	using System;
	using Net.Mail;
	using Net.Mail.Mime;
	using Datatypes;
	using Diagnostics;
	
	public sealed class CoreMailInstantiator : IMailInstantiator<CoreMail>
	{
        #region IMailInstantiator Members

        public CoreMail Create(byte[] eml)
        {
            return new CoreMail(eml);
        }

        public CoreMail Create(IASCIIStringBuffer eml)
        {
            return new CoreMail(eml);
        }

        public CoreMail Create(Entity rootEntity)
        {
            return new CoreMail(rootEntity);
        }

        /// <summary>
        /// Normal strategy for singleton disposal.
        /// </summary>
        public SingletonDisposeStrategyEnum DisposeStrategy
        {
            get { return SingletonDisposeStrategyEnum.Normal; }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Nothing to release, because the factory keeps no resources.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
    }
}
