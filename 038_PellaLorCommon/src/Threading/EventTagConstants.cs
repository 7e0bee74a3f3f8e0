namespace PellaLor.Common.Threading
{
  /// <summary>
  /// Event tags are plain strings, so the value, not the constant name, identifies an event.
  /// Several values are shorter than their names, e.g. REGISTERFORUPDATE for
  /// EVENTTAG_REGISTER_FOR_AUTOMATIC_UPDATE. Every value must stay unique, because two tags with
  /// equal strings cannot be told apart. Editing a value changes the tag itself, so code holding
  /// the old literal no longer matches.
  /// </summary>
  public static class EventTagConstants
  {
    /// <summary>
    /// = "GETALLSOLUTIONSETTINGS"
    /// </summary>
    public const string EVENTTAG_GET_ALL_SOLUTION_SETTINGS = "GETALLSOLUTIONSETTINGS";

    /// <summary>
    /// = "SETTINGSCHANGED"
    /// </summary>
    public const string EVENTTAG_SETTINGS_CHANGED = "SETTINGSCHANGED";

    /// <summary>
    /// = "SETSETTINGS"
    /// </summary>
    public const string EVENTTAG_SET_SETTINGS = "SETSETTINGS";

    /// <summary>
    /// = "REGISTERFORUPDATE"
    /// </summary>
    public const string EVENTTAG_REGISTER_FOR_AUTOMATIC_UPDATE = "REGISTERFORUPDATE";

    /// <summary>
    /// = "CLEARCACHE"
    /// </summary>
    public const string EVENTTAG_CLEAR_CACHE = "CLEARCACHE";

    /// <summary>
    /// = "CLEARWEBADMINCACHE"
    /// </summary>
    public const string EVENTTAG_CLEAR_WEBADMIN_CACHE = "CLEARWEBADMINCACHE";

    /// <summary>
    /// = "UNBLOCKEMAIL"
    /// </summary>
    public const string EVENTTAG_USER_UNBLOCKED_EMAIL = "UNBLOCKEMAIL";

    /// <summary>
    /// = "BLOCKEMAIL"
    /// </summary>
    public const string EVENTTAG_USER_BLOCKED_EMAIL = "BLOCKEMAIL";

    /// <summary>
    /// = "QUARANTINEDEMAILACOUNT"
    /// </summary>
    public const string EVENTTAG_GET_QUARANTINED_EMAIL_COUNT = "QUARANTINEDEMAILACOUNT";

    /// <summary>
    /// = "EXPANDDISTRIBUTIONGROUPLIST"
    /// </summary>
    public const string EVENTTAG_GET_EXPANDEDDISTRIBUTIONGROUP_LIST_MEMBER_COUNT = "EXPANDDISTRIBUTIONGROUPLIST";

    /// <summary>
    /// = "FENVONIXUPDATESTARTTIMER"
    /// </summary>
    public const string EVENTTAG_FENVONIX_DEFINITION_START_UPDATE_TIMER = "FENVONIXUPDATESTARTTIMER";

    /// <summary>
    /// = "FENVONIXUPDATESTOPTIMER"
    /// </summary>
    public const string EVENTTAG_FENVONIX_DEFINITION_STOP_UPDATE_TIMER = "FENVONIXUPDATESTOPTIMER";

    /// <summary>
    /// = "FENVONIXRECREATESCANNERHANDLES"
    /// </summary>
    public const string EVENTTAG_FENVONIX_RECREATE_SCANNERHANDLES = "FENVONIXRECREATESCANNERHANDLES";

    /// <summary>
    /// = "USERDIRECTORYUPDATED"
    /// </summary>
    public const string EVENTTAG_USERDIRECTORY_UPDATED = "USERDIRECTORYUPDATED";
  }
}
