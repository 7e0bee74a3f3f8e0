/*
 * Declares an internal class with no members in the Datatypes namespace.
 */
namespace PellaLor.SMTP.Datatypes
{
	internal class GuidMapDataNames
	{
	}
}
