/*
 * Declares the base contracts: IConfigurable reads and writes settings as a DataSet, ICaching
 * clears cached state, and IEngine combines both with the engine's lifecycle, directory, mail
 * server and security accessors, message filtering, per-group filter settings, filter ordering and
 * product key queries. EngineBase implements IEngine and adds setters for MailServer and
 * UserDirectory.
 */
namespace PellaLor.Enterprise
{
  public interface IConfigurable
  {
   System.Data.DataSet GetSettings();
   void SetSettings(System.Data.DataSet pSettings);
  }

  public interface ICaching
  {
   void ClearCache();
  }

  public interface IEngine : IConfigurable, ICaching
  {
   void Start();
   void Stop();
   void RemoveOWA();
   bool CheckOWAIntegration();
   void RestartService();

   int PellaLorCommunityCoreAccountID {get;}
   bool InLimbo {get;}	
   /// <summary>
   /// Accessors here are read-only; whether they can be changed depends on the implementing class.
   /// </summary>
   PellaLor.Enterprise.MailServer.IMailServer MailServer {get;}	
   PellaLor.Enterprise.UserDirectory.IUserDirectory UserDirectory {get;}
   PellaLor.Enterprise.UserDirectory.IGroupDirectory GroupDirectory {get;}
   PellaLor.Enterprise.UserDirectory.IDomainDirectory DomainDirectory {get;}
   PellaLor.Enterprise.UserDirectory.IExchangeDirectory ExchangeDirectory {get;}
   PellaLor.Enterprise.UserDirectory.IUserGroup UserGroupDirectory {get;}
   IMailProcessor SMTPProcessor {get;}
   PellaLor.Enterprise.MailServer.IMessageInfoCache MessageInfoCache {get;}	
   PellaLor.Enterprise.ISecurity Security {get;}

   /// <summary>
   /// The message is passed by ref, so the engine may replace the caller's message object.
   /// </summary>
   void FilterMessage(ref PellaLor.Enterprise.MailServer.IMailMessage pMessage, bool pFilterSync);
   PellaLor.Enterprise.Filters.FILTER_RESPONSE ProcessMessage(ref PellaLor.Enterprise.MailServer.IMailMessage pMessage);
   void ProcessClientMessages(string pFilterGUID, string pMessage, ref PellaLor.Enterprise.MailServer.IMailMessage pMessageData);

   System.Data.DataSet GetLoadedFilterModuleInformation {get;}
   string GetFilterAdminFullname(string pFilterGuid);
   /// <summary>
   /// Filter settings are addressed by filter GUID string and user group id together.
   /// </summary>
   System.Data.DataSet GetFilterSettings(string pFilterGuid, int userGroupID);
   void SetFilterSettings(string pFilterGuid, int userGroupID,System.Data.DataSet pFilterSettings);

   /// <summary>
   /// The order is passed as an array of filter GUID strings.
   /// </summary>
   void SetFilterOrdering(string[] filterGUIDs);
   
   void ReloadFilterConfiguration();

   System.Data.DataSet GetActiveProductKeys();
   System.Data.DataSet GetProductKeys();

   IUpdater UpdateEngine
   {
			get;
	 }
  }
}
