using System;
using System.Data;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Common.Data.Schemas
{
	/// <summary>
	/// Serialized as one byte array under the key "_"; the constructor and GetObjectData must use
	/// the same key.
	/// </summary>
	[Serializable]
	public sealed class PeriodStatisticsEx : PeriodStatistics, ISerializable
	{
		#region Construction

		public PeriodStatisticsEx()
		{
		}

		private PeriodStatisticsEx(SerializationInfo info, StreamingContext context)
		{
			// Rebuilds tables and rows from the byte array written by GetObjectData.
			AdoNetHelper.DeserializeTypedDataSet(this, (byte[]) info.GetValue("_", typeof (byte[])));
		}

		#endregion

		/// <summary>
		/// Shifts every timestamp in place by the time zone's offset from the machine's time, as the SMTP edition's
		/// notification manager moves a usergroup's statistics into its own clock; calling it twice shifts twice.
		/// </summary>
		public void TimeShiftPeriodStatistics(TimeZoneEx shiftToTimeZone)
		{
			TimeSpan timeZoneOffset = shiftToTimeZone.CurrentMachineTimeOffset;
			if (timeZoneOffset != TimeSpan.Zero)
			{
				foreach (StatisticsDataRow row in StatisticsData.Rows)
				{
					row.TimeStamp = row.TimeStamp.Add(timeZoneOffset);
				}
			}
		}

		#region ISerializable

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("_", AdoNetHelper.SerializeTypedDataSet(this));
		}

		#endregion
	}
}
