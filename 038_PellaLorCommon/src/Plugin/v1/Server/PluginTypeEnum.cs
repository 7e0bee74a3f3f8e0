/*
 * Kinds of plug-in module.
 */
namespace PellaLor.Common.Plugin.v1.Server
{
    public enum PluginTypeEnum
    {
        Unknown,
        MailFilter = 0x01,
        /// <summary>
        /// This is implicitly 2, PluginService follows as 3, and Unknown is 0.
        /// </summary>
        PolicyAction,
        PluginService
    }
}
