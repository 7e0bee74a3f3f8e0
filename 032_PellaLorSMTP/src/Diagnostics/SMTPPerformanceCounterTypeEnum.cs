namespace PellaLor.SMTP.Diagnostics
{
	using System;

	using PellaLor.Common.Diagnostics;

	/// <summary>
	/// Enum set for performance counter values.
	/// </summary>
	/// <remarks>
	/// All overrides should use performance counter values starting from 9.
	/// </remarks>
	public sealed class SMTPPerformanceCounterTypeEnum : PerformanceCounterTypeEnum
	{
		#region Variables

		/// <summary>
		/// Values 9 and 10 extend the base set; each must also have a case in ResolveType below to
		/// be resolved.
		/// </summary>
		public static readonly PerformanceCounterTypeEnum InboundQueue = new SMTPPerformanceCounterTypeEnum(9, "InboundQueue");

		public static readonly PerformanceCounterTypeEnum OutboundQueue = new SMTPPerformanceCounterTypeEnum(10, "OutboundQueue");

		#endregion Variables

		#region Constructors.

		private SMTPPerformanceCounterTypeEnum(byte value, string description) : base(value, description)
		{}

		#endregion Constructors.

		#region Methods

		// Resolve registered enums and their values.
		private static new PerformanceCounterTypeEnum ResolveType(byte type)
		{
			// Any other value falls through to the base resolver, so a new counter needs both a
			// field and a case here.
			switch(type)
			{
				case 9:
					return InboundQueue;
				case 10:
					return OutboundQueue;
				default:
					return PerformanceCounterTypeEnum.ResolveType(type);
			}
		}

		#endregion Methods
	}
}
