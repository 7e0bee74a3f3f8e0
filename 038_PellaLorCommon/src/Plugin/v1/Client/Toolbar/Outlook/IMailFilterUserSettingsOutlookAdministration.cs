using System;
using System.Drawing;

namespace PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook
{
	/// <summary>
	/// <para>
	///   The interface for our user level administration GUI  
	/// </para>
	/// </summary>
	public interface IMailFilterUserSettingsOutlookAdministration : IDisposable
	{
		/// <summary>
		/// The module's full name
		/// </summary>
		string ModuleFullName { get; }

		/// <summary>
		/// The module's description
		/// </summary>
		string ModuleDescription { get; }

		/// <summary>
		/// The module's preferred size
		/// </summary>
		Size OutlookAdministrationPreferredSize { get; }

		/// <summary>
		/// The mail filter settings object
		/// </summary>
		/// <remarks>
		/// Use this to set and get policy settings
		/// </remarks>
		IMailFilterUserSettingsOutlookToolbar FilterSettings { get; set;	}

		/// <summary>
		/// Tells if data in the UI has changed
		/// </summary>
		bool DataChanged { get; set; }
	}
}
