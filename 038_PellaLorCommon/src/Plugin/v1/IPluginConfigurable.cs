/*
 * Reading and replacing a plug-in's settings object of type TSETTINGS.
 */
#region Imports


#endregion

namespace PellaLor.Common.Plugin.v1
{
    public interface IPluginConfigurable<TSETTINGS> where TSETTINGS : ISettings
    {
        TSETTINGS GetSettings();
        void SetSettings(TSETTINGS settings);
    }
}
