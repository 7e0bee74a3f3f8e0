namespace PellaLor.Common.Net.Mail
{
	using System;
	using PellaLor.Common.Datatypes;
	using PellaLor.Common.Net.Mail.Mime;

	/// <summary>
	/// Factory that wraps a message in a new Mail, whether it arrives as raw EML bytes, an ASCII
	/// buffer or a parsed MIME root entity. Each call returns a fresh instance.
	/// </summary>
	public sealed class MailInstantiator : IMailInstantiator<Mail>
	{
        #region IMailInstantiator Members

        public Mail Create(byte[] eml)
        {
            return new Mail(eml);
        }

        public Mail Create(IASCIIStringBuffer eml)
        {
            return new Mail(eml);
        }

        public Mail Create(Entity rootEntity)
        {
            return new Mail(rootEntity);
        }

        public SingletonDisposeStrategyEnum DisposeStrategy
        {
            get { return SingletonDisposeStrategyEnum.Normal; }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion
    }
}
