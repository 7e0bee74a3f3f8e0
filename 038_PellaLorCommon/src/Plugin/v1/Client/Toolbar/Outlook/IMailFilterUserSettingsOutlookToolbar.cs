#region Imports

using System;
using System.Collections.Generic;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.UserDirectory;

#endregion

namespace PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook
{
    /// <summary>
    /// Values are explicit bytes from 0x01 to 0x0B, with no member for 0. An unassigned field
    /// therefore names no command. Keep the existing numbers when adding new commands.
    /// </summary>
    public enum ToolbarCommandTypeEnum : byte
    {
        /// <summary>
        /// Updates user mail filter settings.
        /// </summary>
        FilterSettings = 0x01,
        /// <summary>
        /// Block email address.
        /// </summary>
        BlockEmail = 0x02,
        /// <summary>
        /// Unblock email address.
        /// </summary>
        UnblockEmail = 0x03,
        /// <summary>
        /// Check if toolbar is enabled for current user or if some other command is processed..
        /// </summary>
        CheckEnabled = 0x04,
        /// <summary>
        /// Disables toolbar functionality for current user.
        /// </summary>
        DisableToolbar = 0x05,
        /// <summary>
        /// Add Email address to the whitelist
        /// </summary>
        WhitelistEmailAddress = 0x06,
        /// <summary>
        /// Add domain address to the whitelist
        /// </summary>
        WhitelistDomain = 0x07,
        /// <summary>
        /// Add Email address to the blacklist
        /// </summary>
        BlacklistEmailAddress = 0x08,
        /// <summary>
        /// Add domain address to the blacklist
        /// </summary>
        BlacklistDomain = 0x09,
        /// <summary>
        /// Empty the Quarantine folder
        /// </summary>
        EmptyPellaLorFolder = 0x0A,
        /// <summary>
        /// Analyze Outlook emails
        /// </summary>
        AnalyzeEmails = 0x0B,

        // The names the sender filter's toolbar buttons use for the same commands.
        BlockSenderButton = BlacklistEmailAddress,
        BlockDomainButton = BlacklistDomain,
        TrustSenderButton = WhitelistEmailAddress,
        TrustDomainButton = WhitelistDomain,
        Unblock = UnblockEmail,
        // the commands of the Exchange edition's Outlook toolbar (version 4): the mail actions under their names there,
        // the settings asked for, the toolbar's folder removed, and the statistics and the user configuration it loads,
        // sets and disposes of
        BlockMessage = BlockEmail,
        UnblockMessage = UnblockEmail,
        AnalyzeMessage = AnalyzeEmails,
        GetToolbarSettings = FilterSettings,
        RemoveToolbarFolder = EmptyPellaLorFolder,
        GetStatistics = 0x0C,
        UserConfigurationLoad = 0x0D,
        UserConfigurationSet = 0x0E,
        UserConfigurationDispose = 0x0F
    }

    /// <summary>
    /// Mail filter interface for PellaLor Toolbar.
    /// </summary>
    public interface IMailFilterUserSettingsOutlookToolbar : IMailFilterUserSettings
    {
        /// <summary>
        /// Plugin Module Guid
        /// </summary>
        Guid ModuleGuid { get; }

        /// <summary>
        /// Returns a Type rather than an instance; creating or inspecting it is up to the caller.
        /// </summary>
        Type OutlookAdministration { get; }

        /// <summary>
        /// Processes commands from Toolbar (okPop or okPush, bool enabled).
        /// </summary>
        /// <param name="direction">Direction to process.</param>
        /// <param name="user">User who is processing emails.</param>
        /// <param name="keyValueSettings">Key value collection with information related to commands.</param>
        /// <param name="settingsUpdated">True if settings were updated, false if not..</param>
        void ProcessToolbarCommand(ToolbarCommandDirectionEnum direction, IPluginUser user, Dictionary<String, String> keyValueSettings, out Boolean settingsUpdated);

        /// <summary>
        /// Whole configuration as a single string, separate from the inherited JSON serialization.
        /// </summary>
        String GetConfigurationAsString();

        /// <summary>
        /// True if the current settings is an interal instance and not comming from plugin settings or default settings.
        /// </summary>
        Boolean IsNullSettings { get; set; }

        /// <summary>
        /// The outcome comes back as a bool. data is an untyped Object, so what it holds depends on
        /// actionType.
        /// </summary>
        Boolean FireToolbarEvents(ToolbarCommandTypeEnum actionType, Object data);
    }
}
