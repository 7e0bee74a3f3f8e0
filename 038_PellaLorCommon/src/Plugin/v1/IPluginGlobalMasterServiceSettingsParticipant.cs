/*
 * Callback that receives an XML document when global master service settings are synchronized.
 */
#region Imports

using System.Xml;

#endregion

namespace PellaLor.Common.Plugin.v1
{
    public interface IPluginGlobalMasterServiceSettingsParticipant
    {
        void OnGlobalMasterServiceSettingsSynchronizeCallback(XmlDocument doc);
    }
}
