using System;

namespace PellaLor.Enterprise
{
	/// <summary>
	/// Common base for modules
	/// </summary>
	public interface IModule : IDisposable
	{
		string ModuleShortName
		{
			get;
		}


		string ModuleDescription
		{
			get;
		}


		string ModuleFullName
		{
			get;
		}


		/// <summary>
		/// Get the GUID of this module.
		/// </summary>
		Guid ModuleGUID
		{
			// ModuleGUID is a Guid, while filter calls take string GUIDs; convert before
			// comparing.
			get;
		}
	}
}
