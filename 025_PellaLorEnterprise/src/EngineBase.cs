/*
 * Abstract engine that implements IEngine and derives from MarshalByRefObject, so callers in
 * another application domain hold a proxy and not a copy. Every operation is left to subclasses:
 * service start, stop and restart, OWA integration, the directory, mail server and security
 * accessors, message filtering, per-group filter settings, product keys, and the IConfigurable,
 * ICaching and IDisposable members. The static Current field is the shared engine handle that
 * filters read.
 */
namespace PellaLor.Enterprise
{
 using PellaLor.Enterprise.MailServer;
 using PellaLor.Enterprise.UserDirectory;
 using System;
 using System.Data;
 using System.Security.Principal;
 using System.Web.Hosting;
 using PellaLor.Enterprise.Filters;

 public abstract class EngineBase : MarshalByRefObject, IEngine
 {
  /// <summary>
  /// Starts null and is not assigned in this class; SPAMfilter.LoadSettings reads
  /// EngineBase.Current.UserGroupDirectory, so it must be set before filters load their settings.
  /// </summary>
  public static IEngine Current = null;

  protected EngineBase()
  {
  }

  public abstract void Start();
  
  public abstract void Stop();
 
  public abstract bool CheckOWAIntegration();

  public abstract void RemoveOWA();

  public abstract void RestartService();
  
  public abstract int PellaLorCommunityCoreAccountID {get;}

  public abstract bool InLimbo {get;}
   
  /// <summary>
  /// Unlike IEngine, which only has getters, MailServer and UserDirectory also have setters here,
  /// so the engine's mail server and user directory can be swapped.
  /// </summary>
  public abstract IMailServer MailServer{get;set;}
   
  public abstract IUserDirectory UserDirectory{get;set;}

  public abstract IGroupDirectory GroupDirectory {get;}
   
  public abstract IDomainDirectory DomainDirectory{get;}

  public abstract IExchangeDirectory ExchangeDirectory {get;}

  public abstract IUserGroup UserGroupDirectory {get;}

  public abstract IMailProcessor SMTPProcessor{get;}

  public abstract IMessageInfoCache MessageInfoCache{get;}
  
  public abstract ISecurity Security{get;}
  
  /// <summary>
  /// The message is passed by ref, so the implementation may replace the caller's message object.
  /// </summary>
  public abstract void FilterMessage(ref IMailMessage pMessage, bool pFilterSync);
  
  public abstract FILTER_RESPONSE ProcessMessage(ref IMailMessage pMessage);

  public abstract void ProcessClientMessages(string pFilterGUID, string pMessage, ref IMailMessage pMessageData);
  
  public abstract DataSet GetLoadedFilterModuleInformation {get;}
 
  public abstract string GetFilterAdminFullname(string pFilterGuid);

  /// <summary>
  /// Filter settings are addressed by filter GUID string and user group id together.
  /// </summary>
  public abstract DataSet GetFilterSettings(string pFilterGuid, int userGroupID);
 
  public abstract void SetFilterSettings(string pFilterGuid, int userGroupID,DataSet pFilterSettings);
  public abstract void SetFilterOrdering(string[] filterGUIDs);

  public abstract void ReloadFilterConfiguration();

  public abstract DataSet GetActiveProductKeys();
  
  public abstract DataSet GetProductKeys();


  public abstract IUpdater UpdateEngine
  {
   get;
  }

  #region IConfigurable Members
 
  public abstract DataSet GetSettings();
  public abstract void SetSettings(DataSet pSettings);

  #endregion
 
  #region ICaching Members
  public abstract void ClearCache();
 
  #endregion
 
  #region IDisposable Members
  public abstract void Dispose();
  #endregion

 }
}
