using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls.ViewState;
using PellaLor.Common.Resources;

namespace PellaLor.Common.Web.Controls
{
  /// <summary>
  /// This class defines the base control for all web controls
  /// </summary>
  public class BaseControl : ViewStateEnabledControl, INamingContainer
  {
    /// <summary>
    /// Protected constructor
    /// </summary>
    protected BaseControl()
    { }
  
    /// <summary>
    /// Gets or sets the langaugeID for the control
    /// </summary>
    public int LanguageID
    {
      // With no stored language, 2057 is returned.
      get
      {
        return GetLanguageID(2057);
      }
      set
      {
        SetLanguageID(value);
      }
    }

    /// <summary>
    /// Gets or sets the usergroupID for the control
    /// </summary>
    public Guid UsergroupID
    {
      get
      {
        // With no stored usergroup, the plugin's default usergroup constant is returned.
        return GetUsergroupID(PluginUsergroupConstants.DEFAULT_USERGROUPID);
      }
      set
      {
        SetUsergroupID(value);
      }
    }

    /// <summary>
    /// Gets a value indicating whether if the administration is allowed.
    /// </summary>
    public bool AdministrationAllowed
    {
      get
      {
        // Only Owner and Admin may administer; every other level, including the default Browse,
        // may not.
        var securityType = SecurityType;
        return securityType == SecurityTypeEnum.Owner || securityType == SecurityTypeEnum.Admin;
      }
    }

    /// <summary>
    /// Gets or sets the type of the security.
    /// </summary>
    /// <value>The type of the security.</value>
    public SecurityTypeEnum SecurityType
    {
      get
      {
        // With no stored level, Browse is returned, so access is narrowest until a level is set.
        return this.GetViewStateValue<SecurityTypeEnum>("SecurityType", SecurityTypeEnum.Browse);
      }
      set
      {
        this.SetViewStateValue<SecurityTypeEnum>("SecurityType", value);
      }
    }

    #region Class specific methods

    /// <summary>
    /// Gets the usergroup id in this control.
    /// </summary>
    /// <param name="defaultValue">Default value.</param>
    /// <returns>A guid which represents the usergroup id.</returns>
    protected virtual Guid GetUsergroupID(Guid defaultValue)
    {
      return GetGuidViewState("UsergroupID", defaultValue);
    }

    /// <summary>
    /// Sets the usergroup id in this control.
    /// </summary>
    /// <param name="usergroupID">Usergroup id.</param>
    protected virtual void SetUsergroupID(Guid usergroupID)
    {
      SetGuidViewState("UsergroupID", usergroupID);
    }

    /// <summary>
    /// Gets the language id of this control
    /// </summary>
    /// <param name="defaultValue">Default value.</param>
    /// <returns>An int specifying the language id.</returns>
    protected virtual int GetLanguageID(int defaultValue)
    {
      return GetInt32ViewState("LanguageID", defaultValue);
    }

    /// <summary>
    /// Sets the language id of this control
    /// </summary>
    /// <param name="languageID">Language id.</param>
    protected virtual void SetLanguageID(int languageID)
    {
      SetInt32ViewState("LanguageID", languageID);
    }

    #endregion Class specific methods
  }
}
