/*
 * Numbered choices for the kind of axis scale and for date units, Year to Second.
 */
namespace PellaLor.Enterprise.Web.Controls.Statistics.Graph
{
	public enum AxisType
	{
		Linear = 0,
		Log = 1,
		Date = 2,
		Text = 3,
		Ordinal = 4
	}

	public enum DateUnit
	{
		Year = 0,
		Month = 1,
		Day = 2,
		Hour = 3,
		Minute = 4,
		Second = 5
	}
}
