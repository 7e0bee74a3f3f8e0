/*
 * Creates ExchMail objects from raw EML bytes, from an ASCII string buffer or from a parsed MIME
 * root entity, each through the matching ExchMail constructor.
 */
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Mail.Mime;

namespace PellaLor.Exchange.Net.Mail
{
	public sealed class ExchMailInstantiator : IMailInstantiator<ExchMail>
	{
		public ExchMail Create(byte[] eml)
		{
			return new ExchMail(eml);
		}

		public ExchMail Create(IASCIIStringBuffer eml)
		{
			return new ExchMail(eml);
		}

		public ExchMail Create(Entity rootEntity)
		{
			return new ExchMail(rootEntity);
		}

		public SingletonDisposeStrategyEnum DisposeStrategy
		{
			get { return SingletonDisposeStrategyEnum.ManagedSingleton;  }
		}

		/// <summary>
		/// Nothing to release, because the instantiator keeps no fields.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
