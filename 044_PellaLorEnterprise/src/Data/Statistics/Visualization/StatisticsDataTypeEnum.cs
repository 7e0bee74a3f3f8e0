namespace PellaLor.Enterprise.Data.Statistics.Visualization
{
	public enum StatisticsDataTypeEnum
	{
		All = 0,
		Processed,
		Blocked,
		Ignored
	}
}
