/*
 * Braced GUID string that identifies the quarantine policy action service module.
 */
namespace PellaLor.Common.Plugin.v1.Client.Service
{
    public static class PluginServiceModuleGuidConstants
    {
        public const string QuarantinePolicyActionServiceModuleGuid = "{6D349EEB-3C6D-4700-AB92-54F59B219D2E}";
    }
}
