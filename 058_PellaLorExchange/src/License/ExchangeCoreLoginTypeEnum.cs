using PellaLor.Common.License;

using PellaLor.Enterprise.License;


namespace PellaLor.Exchange.License
{
	/// <summary>Login type </summary>
	public sealed class ExchangeCoreLoginTypeEnum : CoreLoginTypeEnum
	{
		/// <summary>Login type: SEM server </summary>
		public readonly static CoreLoginTypeEnum SEMEngine = new ExchangeCoreLoginTypeEnum(4, "SEM Server");

		/// <summary>Login type: SEM user </summary>
		public readonly static CoreLoginTypeEnum SEMUser = new ExchangeCoreLoginTypeEnum(5, "SEM User");


		/// <summary>Constructor </summary>
		private ExchangeCoreLoginTypeEnum(byte value, string description)
		:
		base(value, description)
		{}


		/// <summary>Resolves an enum type </summary>
		private static CoreLoginTypeEnum ResolveType(byte value)
		{
			// Values 4 and 5 map back to the shared static fields, so resolving them always
			// returns the same object as SEMEngine or SEMUser.
			switch (value)
			{
				case 4:
					return ExchangeCoreLoginTypeEnum.SEMEngine;
				case 5:
					return ExchangeCoreLoginTypeEnum.SEMUser;
				default:
					// Any other byte gets a new, uncached instance on each call.
					return new ExchangeCoreLoginTypeEnum(value, "Resolved:" + value);
			}
		}
	}
}
