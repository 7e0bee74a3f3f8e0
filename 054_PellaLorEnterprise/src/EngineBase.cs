using System;
using System.Data;
using ADODB;
using System.ServiceProcess;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.Filters;
using PellaLor.Enterprise.MailServer;

namespace PellaLor.Enterprise
{
    /// <summary>
    /// This is the abstract contract for the filtering engine. It derives from MarshalByRefObject,
    /// so callers in other AppDomains or over remoting get a proxy rather than a copy. Any values
    /// that cross that boundary, such as DataSet results, must therefore be serializable.
    /// </summary>
    public abstract class EngineBase : MarshalByRefObject, IEngine, IConfigurable, ICaching
    {
        /// <summary>
        /// This is a process-wide engine reference. It is only declared here and assigned
        /// elsewhere, so it may be null until set.
        /// </summary>
        public static IEngine Current;

        protected EngineBase()
        {
        }

        #region Mailserver Properties
        /// <summary>
        /// Gets or sets reference to IMailServerConnector class
        /// </summary>
        public abstract IMailServer MailServer { get; set; }
        /// <summary>
        /// Gets or sets reference to IUserDirectory class
        /// </summary>
        public abstract IUserDirectory UserDirectory { get; set; }
        /// <summary>
        /// Gets reference to IGroupDirectory class
        /// </summary>
        public abstract IGroupDirectory GroupDirectory { get; }
        /// <summary>
        /// Gets reference to IDomainDirectory class
        /// </summary>
        public abstract IDomainDirectory DomainDirectory { get; }
        /// <summary>
        /// Gets reference to IExchangeDirectory class
        /// </summary>
        public abstract IExchangeDirectory ExchangeDirectory { get; }
        /// <summary>
        /// Gets reference to UserGroupDirectory Class
        /// </summary>
        public abstract IUserGroup UserGroupDirectory { get; }
        /// <summary>
        /// Gets reference to IMailServerProcessor.
        /// </summary>
        public abstract IMailProcessor SMTPProcessor { get; }
        /// <summary>
        /// Gets reference to IMessageInfoCache Class
        /// </summary>
        public abstract IMessageInfoCache MessageInfoCache { get; }
        /// <summary>Gets reference to ISecurity.</summary>
        public abstract ISecurity Security { get; }

        #endregion Mailserver Properties

        #region Mailserver Methods

        /// <summary>
        /// Startup PellaLor mailserver service.
        /// </summary>
        public abstract void Start(); 
        /// <summary>
        /// stop PellaLor mailserver service.
        /// </summary>
        public abstract void Stop();
        /// <summary>
        /// Reports whether OWA integration is present. RemoveOWA is the matching removal call.
        /// </summary>
        public abstract bool CheckOWAIntegration();
        public abstract void RemoveOWA();
        /// <summary>
        /// Method for filtering message in sync mode.
        /// </summary>
        /// <param name="pMessage">PellaLor Message class</param>
        /// <param name="pFilterSync">is filtering in sync mode</param>
        public abstract void FilterMessage(ref IMailMessage pMessage, bool pFilterSync);
        /// <summary>
        /// Method to process message with filters
        /// </summary>
        /// <param name="pMessage">PellaLor MailMessage class</param>
        /// <returns>Filter response</returns>
        public abstract FILTER_RESPONSE ProcessMessage(ref IMailMessage pMessage);
		/// <summary>
		/// Method to process message with filters, asynchronously.
		/// </summary>
		/// <param name="pFilterGUID">Requerst filter guid</param>
		/// <param name="pMessage">Info from client</param>
		/// <param name="pMessageData"></param>
		public abstract void ProcessClientMessages(string pFilterGUID, string pMessage, ref IMailMessage pMessageData);
        /// <summary>
        /// Gets dataset of information about loaded modules.
        /// </summary>
        public abstract DataSet GetLoadedFilterModuleInformation { get; }
        /// <summary>
        /// Method for getting panel user controls for selected filterguid.
        /// </summary>
        /// <param name="pFilterGuid">FilterGUID</param>
        /// <returns></returns>
        public abstract string GetFilterAdminFullname(string pFilterGuid);
        /// <summary>
        /// Method for getting Filter Settings.
        /// </summary>
        /// <param name="pFilterGuid">FilterGUID</param>
        /// <param name="userGroupID">User group ID</param>
        /// <returns>Dataset containing Filter Settings</returns>
        public abstract DataSet GetFilterSettings(string pFilterGuid, int userGroupID);
        /// <summary>
        /// Method for saving filter settings.
        /// </summary>
        /// <param name="pFilterGuid">FilterGUID</param>
        /// <param name="userGroupID">User group ID</param>
        /// <param name="pFilterSettings">Dataset containing new filter Settings</param>
        public abstract void SetFilterSettings(string pFilterGuid, int userGroupID, DataSet pFilterSettings);
        /// <summary>
        /// Method for saving new filter orderings
        /// </summary>
        /// <param name="filterGUIDs">New list of order</param>
        public abstract void SetFilterOrdering(string[] filterGUIDs);
        /// <summary>
        /// Method for reloading filter configuration from database.
        /// </summary>
        public abstract void ReloadFilterConfiguration();
        /// <summary>
        /// Get active product keys.
        /// </summary>
        /// <returns></returns>
        public abstract DataSet GetActiveProductKeys();
        /// <summary>
        /// Get all product keys
        /// </summary>
        /// <returns></returns>
        public abstract DataSet GetProductKeys();
        /// <summary>
        /// Gets reference to Update engine.
        /// </summary>
        public abstract IUpdater UpdateEngine { get; }
        /// <summary>
        /// Gets PellaLor main settings
        /// </summary>
        public abstract DataSet GetSettings();
        /// <summary>
        /// Sets SPAMfighte main settings
        /// </summary>
        public abstract void SetSettings(DataSet pSettings);
        /// <summary>
        /// Clear all PellaLor caches.
        /// </summary>
        public abstract void ClearCache();

        #endregion Mailserver Methods

        /// <summary>
        /// Clean up and destroy it
        /// </summary>
        public abstract void Dispose();

        /// <summary>
        /// Restarts the hosting Windows service, which is why System.ServiceProcess is referenced.
        /// </summary>
        public abstract void RestartService();
        /// <summary>
        /// Core ID
        /// </summary>
        public abstract Int32 PellaLorCommunityCoreAccountID { get; }

        /// <summary>
        /// Exposes an engine state flag that callers can check. The meaning of the flag is left to
        /// the implementing class.
        /// </summary>
        public abstract bool InLimbo { get; }
    }
}
