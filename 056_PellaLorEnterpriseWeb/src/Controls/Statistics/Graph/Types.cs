/*
 * Small numbered enumerations for horizontal and vertical alignment, bar base axis, coordinate
 * systems, fill kinds and legend placement, each one starting at zero.
 */
namespace PellaLor.Enterprise.Web.Controls.Statistics.Graph
{
	public enum AlignH
	{
		Left = 0,
		Center = 1,
		Right = 2
	}

	public enum AlignV
	{
		Top = 0,
		Center = 1,
		Bottom = 2
	}

	public enum BarBase
	{
		X = 0,
		Y = 1,
		Y2 = 2
	}

	public enum CoordType
	{
		AxisFraction = 0,
		PaneFraction = 1,
		AxisXYScale = 2,
		AxisXY2Scale = 3
	}

	public enum FillType
	{
		None = 0,
		Solid = 1,
		Brush = 2
	}

	public enum LegendLoc
	{
		Top = 0,
		Left = 1,
		Right = 2,
		Bottom = 3,
		InsideTopLeft = 4,
		InsideTopRight = 5,
		InsideBotLeft = 6,
		InsideBotRight = 7
	}
}
