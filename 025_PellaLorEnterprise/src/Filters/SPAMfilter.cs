/*
 * Abstract base for content spam filters, derived from MarshalByRefObject. Settings are loaded per
 * user group: LoadSettings() runs once per instance and calls LoadSettings(true), which gets every
 * group from EngineBase.Current.UserGroupDirectory and calls the abstract LoadSettings(int) for
 * each group that is neither suspended nor deleted. ClearCache repeats that full reload. The
 * message hooks are virtual with quiet defaults: PostFilterMessage sets the post result to
 * adUnspecified and ShouldProcess follows the owner's FilterEnabled flag. The lock object is
 * exposed as SyncRoot.
 */
namespace PellaLor.Enterprise.Filters
{
 using System;
 using System.Collections.Specialized;
 using System.Web.UI;
 using System.Web.UI.WebControls;
 using PellaLor.Enterprise.MailServer;
 using PellaLor.Enterprise.Data;
 using PellaLor.Enterprise.UserDirectory;

 // Base class
 public abstract class SPAMfilter : MarshalByRefObject, ISPAMfilter
 {
  #region Private declarations

  private bool	   _hideFilter = false;
  private bool	   _is64BitCompatible = true;
  /// <summary>
  /// Set after the first full load, so later calls to LoadSettings() return without reloading.
  /// </summary>
  private bool	   _initialized = false;
  protected object _lockObject = new object();

  #endregion

  protected SPAMfilter()
  {
  }

  #region IFilter Members

  public abstract string ModuleShortName
  {
   get;
  }

  public abstract string ModuleDescription
  {
   get;
  }

  public abstract string ModuleFullName
  {
   get;
  }

  public abstract Guid ModuleGUID
  {
   get;
  }

  public abstract Int32 DefaultFilterOrder
  {
   get;
  }

  public abstract Boolean CacheResult
  { get; }
  #endregion

  #region ISPAMfilter Members

  protected void LoadSettings()
  {
   if (!_initialized) 
   {
    LoadSettings(true);
    _initialized = true;
   }
  }

  /// <summary>
  /// With reload false this does nothing; with true it reloads every active group no matter what
  /// _initialized says.
  /// </summary>
  protected void LoadSettings(bool reload)
  {
   if (reload==true) 
   {
    UserGroupList ugl = EngineBase.Current.UserGroupDirectory.GetUserGroups();

    foreach (UserGroupList.UserGroupRow daRow in ugl.UserGroup)
    {
     // A group loads only when both flags are 0; for example suspended 0 and deleted 1 is skipped,
     // as is suspended 1 and deleted 0.
     if (daRow.suspended == 0 && daRow.deleted == 0)
      LoadSettings(Convert.ToInt32(daRow.userGroupID));
    }
   }
  }

  protected abstract void LoadSettings(int userGroupID);
	
  public abstract string Translate(string text, int toLangID);
  
  #endregion
   
  #region MarshalByRefObject Members

  /// <summary>
  /// Clearing the cache means reloading settings for every active group; _initialized stays true.
  /// </summary>
  public virtual void ClearCache()
  {
   LoadSettings(true);
  }
  #endregion
	
  public object SyncRoot { get { return _lockObject; } }
  public abstract IFilterConfiguration GetFilterConfiguration(int userGroupID);

  #region IConfigurable Members

  public virtual void FilterMessage(ref IMailMessage pMessage,          // Mail message received from mailserver
   ref StringDictionary pFilterProperties,  // The property bag for this filter
   ref IFilterConfiguration filterConfig,   // The settings for this filter
   ref IFilterResult filterResult)	    // Return value indicating whether the filter found the mail to be spam
  {
  }

  /// <summary>
  /// By default there is nothing to save, so the caller is told the property bag is unchanged.
  /// </summary>
  public virtual void ProcessClientMessages(string pMessage, ref IMailMessage pMessageData, ref StringDictionary pFilterProperties, out bool pSaveProperties)
  {
   pSaveProperties = false;
  }

  public virtual void PostFilterMessage(ref IMailMessage pMessage,            // Mail message received from mailserver
   ref StringDictionary pFilterProperties,    // The property bag for this filter
   ref IFilterConfiguration filterConfig,     // The settings for this filter
   ref IFilterResult filterResult)            // Return value indicating whether the filter found the mail to be spam
  {
   // Default reports no post-filter verdict.
   filterResult.PostResult = FILTER_RESPONSE.adUnspecified;
  }

  public virtual bool ShouldProcess(ref IMailMessage pMessage)
  {
   // Filtering follows the flag of the user who owns the message.
   return pMessage.Owner.FilterEnabled;
  }
  #endregion
	
  #region IFilterAdmin Members

  public virtual string FilterAdmin
  {get {return "";}}

  public virtual string FilterUserAdmin
  {get {return "";}}
  #endregion

  #region ModuleAttributes Members

  public virtual void Dispose()
  {
  }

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
