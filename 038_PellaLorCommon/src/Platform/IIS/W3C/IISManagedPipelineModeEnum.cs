/*
 * IIS managed pipeline modes; Unknown, at zero, is the default value.
 */
namespace PellaLor.Common.Platform.IIS.W3C
{
	public enum IISManagedPipelineModeEnum
	{
		Unknown,
		Classic,
		Integrated,
	}
}
