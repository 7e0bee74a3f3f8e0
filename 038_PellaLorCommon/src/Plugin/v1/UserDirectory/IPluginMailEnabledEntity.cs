/*
 * A user directory entity with a primary SMTP address and any secondary ones.
 */
namespace PellaLor.Common.Plugin.v1.UserDirectory
{
    public interface IPluginMailEnabledEntity : IPluginUserDirectoryEntity
    {
        string PrimarySMTPAddress { get; }
        string[] SecondarySMTPAddresses { get; }
    }
}
