using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Diagnostics
{
	/// <summary>
	/// The kinds of counter that a <see cref="PerformanceCounterContainer"/> keeps, per filter
	/// (keyed by the filter's module GUID) and in total (keyed by
	/// <see cref="PerformanceCounterContainer.TOTAL_PERFORMANCE_COUNTER"/>).
	/// </summary>
	/// <remarks>
	/// The base set uses the values 1 to 8; the products' own counter types (queue lengths) start
	/// from 9 and resolve their values before handing the others on to <see cref="ResolveType"/>.
	/// </remarks>
	[Serializable]
	[ComVisible(false)]
	public class PerformanceCounterTypeEnum : ByteEnum
	{
		#region Constants

		/// <summary>
		/// Mails processed, with the average processing time measured from the given start tick.
		/// </summary>
		public static readonly PerformanceCounterTypeEnum TotalProcessed = new PerformanceCounterTypeEnum(1, "TotalProcessed");

		/// <summary>
		/// Mails being processed at the moment.
		/// </summary>
		public static readonly PerformanceCounterTypeEnum TotalCurrentlyProcessing = new PerformanceCounterTypeEnum(2, "TotalCurrentlyProcessing");

		/// <summary>
		/// Mails a filter has processed, with the average processing time measured from the given start tick.
		/// </summary>
		public static readonly PerformanceCounterTypeEnum FilterProcessed = new PerformanceCounterTypeEnum(3, "FilterProcessed");

		/// <summary>
		/// Mails a filter is processing at the moment.
		/// </summary>
		public static readonly PerformanceCounterTypeEnum FilterCurrentlyProcessing = new PerformanceCounterTypeEnum(4, "FilterCurrentlyProcessing");

		/// <summary>
		/// Mails a filter (or, under the total key, the whole policy) has blocked.
		/// </summary>
		public static readonly PerformanceCounterTypeEnum FilterBlocked = new PerformanceCounterTypeEnum(5, "FilterBlocked");

		/// <summary>
		/// Mails a filter (or, under the total key, the whole policy) has whitelisted.
		/// </summary>
		public static readonly PerformanceCounterTypeEnum FilterIgnored = new PerformanceCounterTypeEnum(6, "FilterIgnored");

		/// <summary>
		/// The processor use of the engine, which the administration's performance graph shows by default.
		/// </summary>
		public static readonly PerformanceCounterTypeEnum EngineCPU = new PerformanceCounterTypeEnum(7, "EngineCPU");

		#endregion

		#region Constructors

		protected PerformanceCounterTypeEnum(byte value, string description)
			: base(value, description)
		{
		}

		#endregion

		#region Methods

		/// <summary>
		/// The counter of a value, as the administration hands it over (the SMTP edition's): an edition's own values
		/// get an instance equal to the edition's by value.
		/// </summary>
		public static explicit operator PerformanceCounterTypeEnum(byte value)
		{
			return ResolveType(value);
		}

		/// <summary>
		/// Maps a value of the base set to its instance; any other value gets a new instance
		/// described as "Resolved:" plus the number, which compares equal by value.
		/// </summary>
		protected static PerformanceCounterTypeEnum ResolveType(byte value)
		{
			switch (value)
			{
				case 1: return TotalProcessed;
				case 2: return TotalCurrentlyProcessing;
				case 3: return FilterProcessed;
				case 4: return FilterCurrentlyProcessing;
				case 5: return FilterBlocked;
				case 6: return FilterIgnored;
				case 7: return EngineCPU;
				default: return new PerformanceCounterTypeEnum(value, "Resolved:" + value);
			}
		}

		#endregion
	}
}
