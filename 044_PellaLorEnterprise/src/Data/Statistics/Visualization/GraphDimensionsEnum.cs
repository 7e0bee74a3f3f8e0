/*
 * Chooses a flat or 3D chart area; ThreeD, value 3, turns on the 3D style.
 */
namespace PellaLor.Enterprise.Data.Statistics.Visualization
{
	public enum GraphDimensionsEnum
	{
		TwoD = 2,
		ThreeD
	}
}
