#region Imports

using System;
using PellaLor.Common.IO.Serialization.JSON;

#endregion

namespace PellaLor.Common.Plugin.v1.Client.Service
{
    /// <summary>
    /// Like filter settings, service settings are JSON-serializable and cloneable, and Validate
    /// reports through its bool.
    /// </summary>
    public interface IPluginServiceSettings : ISettings, IJSONSerializableObject, ICloneable<IPluginServiceSettings>
    {
        /// <summary>
        /// Validates that all required settings are set. If requried settings are missing, correct them.
        /// Normally this optimize work should not consume any resources.
        /// </summary>
        bool Validate();
    }
}
