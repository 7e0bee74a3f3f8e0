/*
 * Makes the typed statistics data set serializable by storing all of its content as one byte array
 * under a single entry.
 */
#region References

using System;
using System.Data;
using System.Runtime.Serialization;
using PellaLor.Enterprise.Data.Serialization.Data;

#endregion

namespace PellaLor.Enterprise.Data
{
	[Serializable]
	public class PeriodicalStatisticsEx : PeriodicalStatistics, ISerializable
	{
		#region Constructors

		public PeriodicalStatisticsEx()
		{
		}
		
		/// <summary>
		/// Reads the same "_" entry that GetObjectData writes, so the two names must stay in step.
		/// </summary>
		protected PeriodicalStatisticsEx(SerializationInfo info, StreamingContext context)
		{
			AdoNetHelper.DeserializeTypedDataSet(this, (byte[]) info.GetValue("_", typeof (byte[])));
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("_", AdoNetHelper.SerializeTypedDataSet(this));
		}

		#endregion
	}
}
