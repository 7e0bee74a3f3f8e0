using System;
using System.Collections.Generic;

namespace PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook
{
	/// <summary>
	/// A command of the Outlook toolbar as read from its configuration mail: its direction, type and client, and the
	/// settings (name and value) it carries for each filter, by the filter's GUID. The event sinks hand it to the service.
	/// </summary>
	[Serializable]
	public sealed class ParsedToolbarCommand
	{
		private readonly Dictionary<Guid, Dictionary<string, string>> _filterSettings = new Dictionary<Guid, Dictionary<string, string>>();

		/// <summary>
		/// Gets or sets the communication direction.
		/// </summary>
		public ToolbarCommandDirectionEnum Direction { get; set; }

		/// <summary>
		/// Gets or sets the command type.
		/// </summary>
		public ToolbarCommandTypeEnum ToolbarCommandType { get; set; }

		/// <summary>
		/// Gets or sets the toolbar type.
		/// </summary>
		public ToolbarClientTypeEnum ClientType { get; set; }

		/// <summary>
		/// Gets the number of filters the command carries settings for.
		/// </summary>
		public int Count
		{
			get { return this._filterSettings.Count; }
		}

		/// <summary>
		/// Gets the GUIDs of the filters the command carries settings for.
		/// </summary>
		public ICollection<Guid> FilterGuids
		{
			get { return this._filterSettings.Keys; }
		}

		/// <summary>
		/// Gets the settings of a filter; empty ones when the command carries none for it.
		/// </summary>
		public Dictionary<string, string> GetFilterSettings(Guid filterGuid)
		{
			Dictionary<string, string> settings;
			return this._filterSettings.TryGetValue(filterGuid, out settings) ? settings : new Dictionary<string, string>();
		}

		/// <summary>
		/// Sets the settings of a filter.
		/// </summary>
		public void SetFilterSettings(Guid filterGuid, Dictionary<string, string> settings)
		{
			this._filterSettings[filterGuid] = settings;
		}
	}
}
