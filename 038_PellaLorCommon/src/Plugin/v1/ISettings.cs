using System;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Common.Plugin.v1
{
	/// <summary>
	/// All settings classes for plug-ins must implement this interface.
	/// </summary>
	public interface ISettings : IFastSerializableObject, ISerializable
	{
		/// <summary>
		/// Version of the settings object.
		/// Everytime the structure of this class is changed, increase this property to force the Solution to re-validate the loaded settings.
		/// If the version changes , new settings are loaded for the plugin. The Settings file is renamed to <c>old</c>.
		/// </summary>
		uint Version { get; }
	}
}
