using System;
using System.Data;

using PellaLor.Enterprise.MailServer;

namespace PellaLor.Enterprise
{
    /// <summary>
    /// Summary for IUserGroupConfiguration.
    /// </summary>
    public interface IUserGroupConfiguration
    {
        #region IDataProvider methods

        /// <summary>
        /// Returns a UserGroup Specific Post Processing Actions DataSet
        /// </summary>
        /// <returns>A dataset containing the user's preferred postprocessing actions</returns>
        DataSet GetPostProcessing();

        /// <summary>
        /// Sets User Specific Post Processing Actions DataSet
        /// </summary>
        /// <param name="ds">A dataset containing the user's preferred postprocessing actions</param>
        void SetPostProcessing(DataSet ds);

        /// <summary>
        /// Gets/Sets the configured default language for this usergroup
        /// </summary>
        /// <returns>the configured default language for this usergroup</returns>
        int DefaultLanguage { get; set; }

        /// <summary>
        /// Gets/Sets the configured post processing action for this usergroup
        /// </summary>
        /// <returns>the configured post processing action for this usergroup</returns>
        POSTPROCESSING_ACTION PostProcessingAction { get; set; }

        /// <summary>
        /// Gets/Sets the configured POP3-mailbox post processing action for this usergroup
        /// </summary>
        /// <returns>the configured POP3-mailbox post processing action for this usergroup</returns>
        POSTPROCESSING_ACTION Pop3PostProcessingAction { get; set; }

        /// <summary>
        /// Gets/Sets the configured mobile-device post processing action for this usergroup
        /// </summary>
        /// <returns>the configured mobile-device post processing action for this usergroup</returns>
        POSTPROCESSING_ACTION MobilePostProcessingAction { get; set; }

        /// <summary>
        /// Gets/Sets the configured POP3-mailbox post processing action that disposes packages with whitelisted subject for this usergroup
        /// </summary>
        /// <returns>the configured POP3-mailbox post processing action that disposes packages with whitelisted subject for this usergroup</returns>
        string Pop3PostProcessingSinkBlockSubject { get; set; }

        /// <summary>
        /// Gets/Sets the configured POP3-mailbox post processing action that redirect mail to mailbox for this usergroup
        /// </summary>
        /// <returns>the configured POP3-mailbox post processing action that redirect mail to mailbox for this usergroup</returns>
        string Pop3PostProcessingRedirectMailboxUserID { get; set; }

        /// <summary>
        /// Gets/Sets the configured mobile-device post processing action that disposes packages with whitelisted subject for this usergroup
        /// </summary>
        /// <returns>the configured mobile-device post processing action that disposes packages with whitelisted subject for this usergroup</returns>
        string MobilePostProcessingSinkBlockSubject { get; set; }

        /// <summary>
        /// Gets/Sets the configured mobile-device post processing action that redirect mail to mailbox for this usergroup
        /// </summary>
        /// <returns>the configured mobile-device post processing action that redirect mail to mailbox for this usergroup</returns>
        string MobilePostProcessingRedirectMailboxUserID { get; set; }

        /// <summary>
        /// Gets/Sets the configured post processing action that redirect mail to mailbox for this usergroup
        /// </summary>
        /// <returns>the configured post processing action that redirect mail to mailbox for this usergroup</returns>
        string PostProcessingRedirectMailboxUserID { get; set; }

        /// <summary>
        /// Returns a Filter Specific Configuration DataSet with config for specified user
        /// </summary>
        /// <param name="MODULE_GUID">The GUID for the filter module</param>
        /// <returns>A dataset containing the user's filter configuration data</returns>
        DataSet GetFilterConfiguration(string MODULE_GUID);

        /// <summary>
        /// Returns a Filter Specific Configuration DataSet with default configuration
        /// </summary>
        /// <param name="MODULE_GUID">The GUID for the filter module</param>
        /// <param name="shallow">Signals whether to include exception tables</param>
        /// <returns>A default dataset containing the user's filter configuration data</returns>
        DataSet GetFilterConfiguration(string MODULE_GUID, bool shallow);

        /// <summary>
        /// Sets User Specific Filter Configuration DataSet
        /// </summary>
        /// <param name="ds">A dataset containing the user's new filter configuration</param>
        void SetFilterConfiguration(string MODULE_GUID, DataSet ds);

        /// <summary>
        /// Gets the SEM toolbar image
        /// </summary>
        /// <returns>The SEM Toolbar image data</returns>
        System.Byte[] GetSEMToolbarImage();

        /// <summary>
        /// Gets the SEM toolbar image
        /// </summary>
        /// <returns>The SEM Toolbar image data base64-encoded</returns>
        string GetSEMToolbarImageBase64();

        /// <summary>
        /// Gets/Sets the SEM toolbar image url
        /// </summary>
        /// This property can be set from the admincontrol or from within SEM, we can not know which! or either.
        /// <returns>The SEM Toolbar image url or empty string</returns>
        string ToolbarImageUrl { get; set; }

        /// <summary>
        /// Sets the SEM toolbar image
        /// </summary>
        /// <param name="data">The SEM Toolbar image data</param>
        void SetSEMToolbarImage(System.Byte[] data);

        /// <summary>
        /// Sets the SEM toolbar message
        /// </summary>
        string ToolbarMessage { get; set; }

        /// <summary>
        /// Sets the SEM toolbar message url
        /// </summary>
        string ToolbarMessageUrl { get; set; }

        /// <summary>
        /// Returns the average email size multiplied with the number saved emails.
        /// </summary>
        float MoneySaveRatio { get; set; }

        /// <summary>
        /// Gets/Sets the currency symbol used for the saved money figure.
        /// </summary>
        string MoneySavedCurrencySymbol { get; set;  }
        #endregion IDataProvider methods
    }
}
