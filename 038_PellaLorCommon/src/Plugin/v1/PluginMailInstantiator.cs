namespace PellaLor.Common.Plugin.v1
{
	using System;
	using PellaLor.Common.Datatypes;
	using PellaLor.Common.Net.Mail;
	using PellaLor.Common.Net.Mail.Mime;

	/// <summary>
	/// Factory that wraps a message in a new PluginMail, whether it arrives as raw EML bytes, an ASCII
	/// buffer or a parsed MIME root entity. Each call returns a fresh instance.
	/// </summary>
	public sealed class PluginMailInstantiator : IMailInstantiator<PluginMail>
	{
        #region IMailInstantiator Members

        public PluginMail Create(byte[] eml)
        {
            return new PluginMail(eml);
        }

        public PluginMail Create(IASCIIStringBuffer eml)
        {
            return new PluginMail(eml);
        }

        public PluginMail Create(Entity rootEntity)
        {
            return new PluginMail(rootEntity);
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
