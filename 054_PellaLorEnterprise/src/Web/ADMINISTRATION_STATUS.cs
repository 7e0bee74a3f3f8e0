using PellaLor.Enterprise.Data;

namespace PellaLor.Enterprise.Web
{
	#region Enumerations
	/// <summary>
	/// Enumeration of the ascertained status of the PellaLor administration
	/// </summary>
	public enum ADMINISTRATION_STATUS : short
	{
		/// <summary>
		/// ERROR is below zero so that a sign test tells a failure apart from the known states.
		/// </summary>
		ERROR	=	-1,
		UNKNOWN =	0,
		ALLOWED =	1,
		DISALLOWED =	2
	}
	#endregion
}
