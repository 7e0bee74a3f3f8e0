using ADODB;
using CDO;
using System.Data;
using PellaLor.Enterprise.MailServer;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.Filters;
using SEO = PellaLor.Enterprise.MailServer;

namespace PellaLor.Enterprise
{
	/// <summary>
	/// Interface for the engine of PellaLor Enterprise.
	/// </summary>
	public interface IEngine : IConfigurable, ICaching
	{	

		/// <summary>
		/// Start and Stop have no arguments or return value; their outcome shows only through the
		/// engine's state afterwards, such as InLimbo.
		/// </summary>
		void Start();
		void Stop();
		/// <summary>
		/// RemoveOWA undoes what IUpdater.InstallOWA sets up, and CheckOWAIntegration reports
		/// whether that integration is present.
		/// </summary>
		void RemoveOWA();
		bool CheckOWAIntegration();

		/// <summary>
		/// The same restart is reachable through IAdminInteraction.RestartService, so
		/// administration clients do not need the engine itself.
		/// </summary>
		void RestartService();

		int PellaLorCommunityCoreAccountID
		{
			get;
		}

		/// <summary>
		/// InLimbo has only a getter, so callers can observe this state but never set it through
		/// this interface.
		/// </summary>
		bool InLimbo
		{
			get;
		}

		/// <summary>
		/// The mail server and all directories below are getters only, so callers cannot swap
		/// implementations through the engine.
		/// </summary>
		PellaLor.Enterprise.MailServer.IMailServer MailServer
		{
			get;
		}

		PellaLor.Enterprise.UserDirectory.IUserDirectory UserDirectory
		{
			get;
		}

		PellaLor.Enterprise.UserDirectory.IGroupDirectory GroupDirectory
		{
			get;
		}

		PellaLor.Enterprise.UserDirectory.IDomainDirectory DomainDirectory
		{
			get;
		}

		PellaLor.Enterprise.UserDirectory.IExchangeDirectory ExchangeDirectory
		{
			get;
		}

		PellaLor.Enterprise.UserDirectory.IUserGroup UserGroupDirectory
		{
			get;
		}

		/// <summary>
		/// The SMTP sink reaches filtering through this processor's ShouldProcessMessage and
		/// ProcessSMTPMessage, not through ProcessMessage directly.
		/// </summary>
		IMailProcessor SMTPProcessor
		{
			get;
		}

		/// <summary>
		/// Message infos handed out by this cache are shared between threads; lock on the cache's
		/// or the message's SyncRoot as those interfaces require.
		/// </summary>
		IMessageInfoCache MessageInfoCache
		{
			get;
		}

		/// <summary>
		/// The same security object serves both the RSA calls and the password-based string
		/// encryption.
		/// </summary>
		ISecurity Security
		{
			get;
		}

		/// <summary>
		/// This function, which must be called before any pMessageData is
		/// passed to the filters, fills out certain fields in the pMessageData
		/// structure. This must be done as early as possible in the pMessageData
		/// pMessage handling, because some of the fields are used in some other
		/// parts of the SEM processing.
		/// </summary>
		/// <param name="pMessageData">Original pMessage data collected from CDOEXX resource.</param>
		void FilterMessage(ref PellaLor.Enterprise.MailServer.IMailMessage pMessage, bool pFilterSync);

		/// <summary>
		/// This routine ordinary performs the filtering process. The return value should be used to refuse or accept the pMessage.
		/// </summary>
		/// <param name="pMessageData">MessageContainer containing all information from CDOEXM framework.</param>
		/// <returns>FilterResponse with information about the pMessage status.</returns>
		PellaLor.Enterprise.Filters.FILTER_RESPONSE ProcessMessage(ref PellaLor.Enterprise.MailServer.IMailMessage pMessage); 

		/// <summary>
		/// This interface is a call back interface to the engine core. It can be used by some
		/// kind of clients to send messages back to core to activate functionality in the
		/// engine. It is for example used by the extended Outlook client to activate flagging
		/// a pMessage as as spam or as non-spam, which uses a special Spam Flag to maintain the
		/// correct database information.
		/// 
		/// Rules of thumb for messages:
		/// 
		///		- No return value
		///		- No major function, it should never execute for more than a second or two.
		/// </summary>
		/// <param name="pFilterGUID">The filter that should process the pMessage.</param>
		/// <param name="pMessage">The pMesssage string.</param>
		/// <param name="pMessageInfo">Optional pMessage</param>
		void ProcessClientMessages(string pFilterGUID, string pMessage, ref PellaLor.Enterprise.MailServer.IMailMessage pMessageData);


		/// <summary>
		/// Returns an DataSet with all the loaded filter modules that implements IFilter.
		/// </summary>
		/// <returns>DataSet with all loaded filter modules and their GUID's.</returns>
		DataSet GetLoadedFilterModuleInformation
		{
			get;
		}

		/// <summary>
		/// Returns the admin fullname of the given filter.
		/// </summary>
		/// <returns>The filter admin's fullname.</returns>
		string GetFilterAdminFullname(string pFilterGuid);


		/// <summary>
		/// Retrieves the administration settings needed to manage the filter.
		/// </summary>
		/// <param name="pFilterGuid">GUID for the filter.</param>
		/// <returns>An DataSet containing the settings. Each settings consist of an FilterSettingName and an FilterSettingValue</returns>
		DataSet GetFilterSettings(string pFilterGuid, int userGroupID);

		/// <summary>
		/// Sets the administration settings needed to manage the filter.
		/// </summary>
		/// <param name="pFilterGuid">GUID for the filter.</param>
		/// <param name="pFilterSettings">List with settings that should be updated. If the filter doesn't support a settings it should be ignored.</param>
		void SetFilterSettings(string pFilterGuid, int userGroupID, DataSet pFilterSettings);


		/// <summary>
		/// Change the ordering of som or all filter modules.
		/// 
		/// If two filters own the same Ordering, there will be random how the filters are sorted against each other.
		/// </summary>
		/// <param name="pFilterSettings">List of filterGuid's that should be updated. If the filter doesn't support the GUID it should be ignored. Cannot be null</param>
		void SetFilterOrdering(string[] filterGUIDs);

		/// <summary>
		/// Reload the filter configuration, ordering etc. of how the filters must behave. 
		/// Can for example be used after the SetFilterOrdering function, stop/start filters or before or 
		/// after a SetFilterSettings method.
		/// </summary>
		void ReloadFilterConfiguration();

		/// <summary>
		/// Gets all product keys that are presently used by EE
		/// </summary>
		/// <returns>DataSet</returns>
		DataSet GetActiveProductKeys();

		/// <summary>
		/// Get all product keys, used or not
		/// </summary>
		DataSet GetProductKeys();
		/// <summary>
		/// The updater has its own Start and Stop, separate from the engine's, so each must be
		/// driven on its own.
		/// </summary>
		IUpdater UpdateEngine
		{
			get;
		}
	}
}
