/*
 * Holds two GUID strings, in braced form, as internal constants for use within this assembly.
 */
using PellaLor.Common.Resources;

namespace PellaLor.Common.PluginService.Pop3Connector
{
    static class Pop3ConnectorCommonConfiguration
    {
        internal const string UPDATE_MODULE_GUID = "{358D64CC-3032-4263-9C22-9DD023D0948A}";
        internal const string MODULE_GUID = "{55B64F00-6020-4180-8598-835922DF4F21}";
    }
}
