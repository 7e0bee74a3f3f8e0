#region Imports


#endregion

namespace PellaLor.Common.Plugin.v1
{
    /// <summary>
    /// An object of the engine whose settings the administration reads and changes as plain ISettings
    /// (the settings object it hands out is of its own type).
    /// </summary>
    public interface IPluginConfigurable
    {
        ISettings GetSettings();
        void SetSettings(ISettings settings);
    }
}
