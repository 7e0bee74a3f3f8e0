using System;


namespace PellaLor.Exchange.Platform.Exchange.Server
{
	/// <summary>Thrown from ExchangeConfig when it can not create the Microsoft
	/// Exchange implementation object.</summary>
	public sealed class ExchangeInstanceException : Exception
	{
		/// <summary>Default constructor. </summary>
		private ExchangeInstanceException()
		{}


		/// <summary>Constructor. </summary>
		/// <param name="message">Exception message.</param>
		public ExchangeInstanceException(string message)
			: base(message)
		{}


		/// <summary>Constructor. </summary>
		/// <param name="message">Exception message.</param>
		/// <param name="innerException">Inner exception.</param>
		public ExchangeInstanceException(string message, Exception innerException)
			: base(message, innerException)
		{}
	}
}
