/*
 * Declares a disposable directory group with identity, group name, domain and two settable access
 * flags.
 */
using System;

namespace PellaLor.Enterprise.UserDirectory
{
	/// <summary>
	/// Summary for IGroup.
	/// </summary>
	public interface IGroup : IDisposable
	{
        string UniqueID { get; }
		string Name { get; }
		string Group { get; }
		string Domain { get; }
		bool AdministrationAccess { get; set; }
		bool AllwaysAllow { get; set; }
	}
}
