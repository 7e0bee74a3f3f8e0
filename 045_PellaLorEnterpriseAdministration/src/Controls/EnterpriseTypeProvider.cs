using System;
using System.Collections.Generic;

using PellaLor.Common.Web.Controls;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Plugin.v1.UserDirectory;

using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Enterprise.UserDirectory.ActiveDirectory;

namespace PellaLor.Enterprise.Administration.Controls {
  /// <summary>
  /// Provides an interface to give access to e.g. the worker control
  /// which are located in other assemblies.
  /// This is done to prevent a reference to the instance in the assembly.
  /// </summary>
  public static class EnterpriseTypeProvider {
    // the worker on the modal dialog to configure a mailbox
    public const string MODALDIALOG_CONFIGUREMAILBOX = "MODALDIALOG_CONFIGUREMAILBOX";

    public const string MODALDIALOG_DELETEUSERGROUP = "MODALDIALOG_DELETEUSERGROUP";

    public const string LICENSE_HELPER = "LICENSEHELPER";

    public const string FRONTPAGE_TEXT_RESOURCE = "FRONTPAGETEXTRESOURCE";

    public const string BASEPAGE_PRE_RENDER_CHECKER = "PRERENDERCHECKER";

    /// <summary>
    /// The keys under the names the WebForms product key page gives them.
    /// </summary>
    public static class ClassID {
      public const string LICENSEHELPER = LICENSE_HELPER;
    }

    // internal container for provided types
    private static readonly Dictionary<string, Type> _typeMap = new Dictionary<string, Type>();

    /// <summary>
    /// Adds a key and type pair to the internal collection.
    /// The key may later be used to access the given type
    /// </summary>
    /// <param name="key">Friendly name of the given type. Used for accessing it</param>
    /// <param name="type">The type to register</param>
    internal static void Add(string key, Type type) {
      if (null != type) {
        // Dictionary.Add throws ArgumentException on a duplicate key, so each key can be
        // registered only once; a null type is silently skipped and leaves the key free.
        _typeMap.Add(key, type);
      }
    }

    /// <summary>
    /// Returns the type of the given key.
    /// </summary>
    /// <param name="key">Friendly name of the type.</param>
    /// <returns>Type corresponding to the key.</returns>
    public static Type GetType(string key) {
      Type type = null;
      // An unregistered key yields null instead of throwing, and CreateObject(string) passes that
      // null on.
      if (_typeMap.TryGetValue(key, out type)) {
        return type;
      } else {
        return null;
      }
    }

    /// <summary>
    /// Creates the instance of the type by given key.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns>An instance of the type (object)</returns>
    public static object CreateObject(string key) {
      // Returns null when the key was never registered, because CreateObject(Type) short-circuits
      // on null.
      return CreateObject(GetType(key));
    }

    /// <summary>
    /// Creates the given <paramref name="type"/>.
    /// </summary>
    /// <param name="type">The type to be instansiated.</param>
    /// <returns>The generated object.</returns>
    public static object CreateObject(Type type) {
      if (null == type) {
        return null;
      }
      // Activator.CreateInstance needs a public parameterless constructor on the registered type,
      // or it throws MissingMethodException at this point.
      return Activator.CreateInstance(type);
    }

    /// <summary>
    /// Public static field, not readonly, so any caller can replace the array for the whole
    /// application domain.
    /// </summary>
    public static UserTypeEnum[] AvailableUserTypes = EnterpriseActiveDirectoryUsergroupCriteriaEx.ALL_USERTYPES;
  }

  public sealed class MailboxSearchControl : BaseSearchControl {
    public MailboxSearchControl() {
      // empty
    }

    public override string Title {
      get {
        object value = this.ViewState["Title"];
        // Only a string stored in ViewState overrides the localized default; null or any other
        // type falls back to text 4.
        if (value is string) {
          return (string)value;
        } else {
          return MailboxSearchControlTextResource.GetText(this.LanguageID, 4);
        }
      }
      set {
        this.ViewState["Title"] = value;
      }
    }

    protected override bool ShowTitle {
      get {
        return true;
      }
    }

    protected override string ExpandIconUrl {
      get {
        return ASPNetHelper.GetSolutionWebImage("navigate_open.png");
      }
    }

    protected override string CollapseIconUrl {
      get {
        return ASPNetHelper.GetSolutionWebImage("navigate_close.png");
      }
    }

    protected override string ChooseButtonText {
      get {
        object value = this.ViewState["ChooseButtonText"];
        // A missing value, a non-string value or an empty string all fall back to the localized
        // default text, so assigning "" cannot blank the button.
        if (value is string == false || false == ((string)value != string.Empty)) {
          return MailboxSearchControlTextResource.GetText(this.LanguageID, 0);
        } else {
          return (string)value;
        }
      }
      set {
        this.ViewState["ChooseButtonText"] = value;
      }
    }

    protected override bool ShowChooseButton {
      get {
        return false;
      }
    }

    /// <summary>
    /// The order of these entries defines searchInFieldIndex, which PerformSearch passes straight
    /// through to the user list search.
    /// </summary>
    protected override string[] SearchInFields {
      get {
        return new string[] {
    MailboxSearchControlTextResource.GetText(this.LanguageID, 1),
    MailboxSearchControlTextResource.GetText(this.LanguageID, 2),
    MailboxSearchControlTextResource.GetText(this.LanguageID, 3),
  };
      }
    }

    protected override void Choose() {
    }

    protected override Common.Plugin.v1.UserDirectory.PluginUserList PerformSearch(int searchInFieldIndex, WhereFieldEnum whereField, string criteria, Guid usergroupID) {
      // Searches only the users of the given group, taken from the cached user list rather than
      // from a fresh directory query.
      PluginUserList allUsersInUsergroup = EnterpriseCacheManager.GetUserList(true).GetUsergroupUsers(usergroupID);
      // The WhereFieldEnum value is narrowed to a byte, so its members must stay within 0..255.
      Common.Plugin.v1.UserDirectory.IPluginUser[] rList = allUsersInUsergroup.PerformSearch(searchInFieldIndex, (byte)whereField, criteria, true);
      return new PluginUserList(rList);
    }
  }
}
