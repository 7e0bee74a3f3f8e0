/*
 * Which mails a graph counts; All, value 0, is the default and is left out of URLs.
 */
namespace PellaLor.Enterprise.Data.Statistics.Visualization
{
	public enum StatisticsDataTypeEnum
	{
		All = 0,
		Processed,
		Blocked,
		Ignored,
		// the blocked mails of the anti-spam and anti-virus filters, as the administration's statistics dashboard shows them
		SpamAndVirus
	}
}
