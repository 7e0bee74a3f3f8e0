namespace PellaLor.Enterprise.Filters
{
 using System;
 using System.Collections;
 using System.Data;

 /// <summary>
 /// The base of a filter's settings for one user group: whether the filter runs (FilterMessage) and looks at the verdict
 /// afterwards (PostFilterMessage). A filter keeps each configuration it makes under its module GUID and user group
 /// (SetFilterConfiguration), where it finds it again (GetFilterConfiguration).
 /// </summary>
 public abstract class FilterConfiguration : MarshalByRefObject, IFilterConfiguration
 {
  #region Private declarations

  private static readonly Hashtable _configurations = Hashtable.Synchronized(new Hashtable());

  protected readonly int _userGroupID;
  protected readonly string _moduleGUID;
  protected bool _doFilterMessage = true;
  protected bool _doPostFilterMessage = true;

  #endregion

  protected FilterConfiguration(int userGroupID, string moduleGUID)
  {
   _userGroupID = userGroupID;
   _moduleGUID = moduleGUID;
  }

  private static string Key(string moduleGUID, int userGroupID)
  {
   return new Guid(moduleGUID).ToString("D") + "$" + userGroupID;
  }

  /// <summary>
  /// Keeps the configuration for its filter and user group.
  /// </summary>
  public static void SetFilterConfiguration(FilterConfiguration configuration)
  {
   _configurations[Key(configuration._moduleGUID, configuration._userGroupID)] = configuration;
  }

  /// <summary>
  /// The configuration of this filter and user group kept so far, or null.
  /// </summary>
  public static FilterConfiguration GetFilterConfiguration(string moduleGUID, int userGroupID)
  {
   return _configurations[Key(moduleGUID, userGroupID)] as FilterConfiguration;
  }

  #region IFilterConfiguration Members

  public abstract void LoadSettings();

  public abstract DataSet GetSettings();

  public abstract void SetSettings(DataSet newSettings);

  public bool DoFilterMessage
  {
   get { return _doFilterMessage; }
   set { _doFilterMessage = value; }
  }

  public bool DoPostFilterMessage
  {
   get { return _doPostFilterMessage; }
   set { _doPostFilterMessage = value; }
  }

  public int UserGroupID
  {
   get { return _userGroupID; }
  }

  #endregion

  /// <summary>
  /// Reads the settings anew from the user group's configuration.
  /// </summary>
  protected abstract void Refresh();

  /// <summary>
  /// The configuration is no longer kept for its filter and user group.
  /// </summary>
  public virtual void Dispose()
  {
   _configurations.Remove(Key(_moduleGUID, _userGroupID));
  }
 }
}
