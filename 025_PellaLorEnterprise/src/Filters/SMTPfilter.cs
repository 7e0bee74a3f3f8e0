/*
 * Abstract base for filters that act at the SMTP stage, derived from MarshalByRefObject so other
 * application domains call it through a proxy. Subclasses supply the module name, description,
 * GUID, default order and caching choice, plus the two ISMTPfilter calls that decide whether a
 * recipient list is filtered and which configuration applies. The two-argument FilterMessage
 * returns adUnspecified by default; the three-argument form sets the response to null and defers
 * to it. Dispose, ClearCache and the admin strings are empty defaults.
 */
namespace PellaLor.Enterprise.Filters
{
 using System;
 using PellaLor.Enterprise.MailServer;
 using PellaLor.Enterprise.Data;
 using PellaLor.Enterprise.UserDirectory;


 // SMTP filter
 public abstract class SMTPfilter : MarshalByRefObject, ISMTPfilter
 {
  #region Private declarations

  private bool	   _hideFilter = false;
  /// <summary>
  /// Filters count as 64-bit compatible unless this is set to false.
  /// </summary>
  private bool	   _is64BitCompatible = true;

  #endregion

  protected SMTPfilter()
  {
  }

  #region IFilter Members
  public abstract string ModuleShortName
  { get; }

  public abstract string ModuleDescription
  { get; }

  public abstract string ModuleFullName
  { get; }

  public abstract Guid ModuleGUID
  { get; }

  public abstract int DefaultFilterOrder
  { get; }

  public abstract bool CacheResult
  { get; }

  #endregion

  #region ISMTPfilter Members
    
  public abstract bool ShouldFilterMessage(ref string[] emailAddrs);

  public abstract IFilterConfiguration GetFilterConfiguration(ref string[] emailAddrs);

  #endregion
  
  #region MarshalByRefObject Members

  public virtual void Dispose()
  {}
  #endregion

  #region ICaching Members

  public virtual void ClearCache()
  {}

  #endregion

  #region IFilter Members

  public virtual FILTER_RESPONSE FilterMessage(IMessageInfo msgInfo, ref IFilterConfiguration filterConfig)
  {
   return FILTER_RESPONSE.adUnspecified;
  }

  /// <summary>
  /// A subclass that overrides only the two-argument form still answers this overload, always with
  /// a null response text.
  /// </summary>
  public virtual FILTER_RESPONSE FilterMessage(IMessageInfo msgInfo, ref IFilterConfiguration filterConfig, out string response)
  {
   response = null;
   return FilterMessage(msgInfo, ref filterConfig);
  }

  #endregion

  #region IFilterAdmin Members

  public virtual string FilterAdmin
  {
   get {return "";}
  }

  public virtual string FilterUserAdmin
  {
   get {return "";}
  }

  #endregion

  #region ModuleAttributes Members

  public bool FilterHide 
  {
   get {return _hideFilter;}
   set {_hideFilter = value;}
  }

  public bool Is64BitCompatible
  {
   get {return _is64BitCompatible;}
   set {_is64BitCompatible = value;}
  }
  #endregion
 }
}
