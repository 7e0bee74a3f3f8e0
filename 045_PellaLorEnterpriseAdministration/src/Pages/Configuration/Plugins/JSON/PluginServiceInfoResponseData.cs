/*
 * Packs an edit flag, a service-state-change flag and a list of plugin service records into one
 * JSON object. The constructor only stores the three values. The list is turned into
 * PluginServiceSettingsInfo entries each time JsonSerialize runs, so changes made to the list
 * before that call still appear in the output.
 */
using System.Collections.Generic;
using PellaLor.Common.IO.Serialization.JSON;
using static PellaLor.Enterprise.Data.InstallationDetails;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Plugins.JSON
{
    public sealed class PluginServiceInfoResponseData : IJSONWritableObject
    {
        private readonly bool _canEdit;
        private readonly bool _serviceStateChangeAllowed;
        private readonly List<PluginServiceInformation> _list;

        internal PluginServiceInfoResponseData(bool canEdit, bool serviceStateChangeAllowed, List<PluginServiceInformation> list)
        {
            this._canEdit = canEdit;
            this._serviceStateChangeAllowed = serviceStateChangeAllowed;
            this._list = list;
        }

        public void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize(
                writer.CreateAttributeSerializer("CanEdit", this._canEdit),
                writer.CreateAttributeSerializer("ServiceStateChangeAllowed", this._serviceStateChangeAllowed),
                writer.CreateAttributeSerializer("PluginServiceInfos", this.GetPluginServiceInfoList())
                );
        }

        /// <summary>
        /// Builds a new list on every call, one PluginServiceSettingsInfo per record and in the
        /// same order, each keeping only the service GUID and started state. A null list would
        /// throw in the foreach.
        /// </summary>
        private List<PluginServiceSettingsInfo> GetPluginServiceInfoList()
        {
            var newList = new List<PluginServiceSettingsInfo>();

            foreach (var pluginServiceInformation in this._list)
            {
                newList.Add(new PluginServiceSettingsInfo(pluginServiceInformation));
            }

            return newList;
        }
    }
}
