using System;

namespace PellaLor.Enterprise
{
	/// <summary>
	/// Summary for IModule.
	/// </summary>
	public interface IModule : IDisposable
	{
		/// <summary>
		/// Returns a short name of the module
		/// </summary>
		string ModuleShortName{get;}

		/// <summary>
		/// Returns a description of the module
		/// </summary>
		string ModuleDescription{get;}

		/// <summary>
		/// Unlike the short name and description, this member has no summary. The full name is a
		/// separate display string.
		/// </summary>
		string ModuleFullName{get;}

		/// <summary>
		/// Returns a ID of the module
		/// </summary>
		Guid ModuleGUID{get;}
	}
}
