using System;
using System.Net.Mail;
using System.Web.UI;

using PellaLor.Common.Threading;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Data;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Mail.Mime;

namespace PellaLor.Common.Policy.PolicyAction.Prefix
{
  #region class PrefixSubjectPolicyActionBase

  /// <summary>
  /// A policy action that prefixes the subject with a user definable text.
  /// </summary>
  public abstract class PrefixSubjectPolicyActionBase: PolicyAction
  {
    private static readonly Guid POLICY_PLUGIN_GROUP_GUID = new Guid("{F75EF1B7-1A41-483B-8EF1-A0BBAEEBDB70}");

    /// <summary>
    /// Stays null until settings of the right type are loaded. Concatenating null yields an empty
    /// string, so the subject would then begin with a bare space.
    /// </summary>
    private string _prefix;

    /// <summary>
    /// Ctor
    /// </summary>
    protected PrefixSubjectPolicyActionBase(PrefixSubjectPolicyActionInformationProvider informationProvider): base(informationProvider)
    {
    }

    /// <summary>
    /// Gets the policy plugin group guid.
    /// </summary>
    /// <value>The policy plugin group guid.</value>
    public override Guid PolicyPluginGroupGuid
    {
      get
      {
        return POLICY_PLUGIN_GROUP_GUID;
      }
    }

    /// <summary>
    /// Called to load the policy action's settings, if the policy action requests any.
    /// that the policy action configuration has been loaded.
    /// </summary>
    /// <param name="settings">The policy action's settings or null if it does not exist.</param>
    protected override void LoadSettingsCallback(IPolicyActionSettings settings)
    {
      // Settings of any other type are ignored, and the previous prefix is kept.
      if ((settings != null) && (settings is PrefixSubjectPolicyActionSettings))
      {
        _prefix = (settings as PrefixSubjectPolicyActionSettings).Prefix;
      }
    }

    /// <summary>
    /// The global unique identifier that identifies a module that should be updated if
    /// the plugin request an update as a result of the call to the method ApplyAction.
    /// </summary>
    /// <value>If <i>Guid.Empty</i> the system will interpret it as no update is requested.
    /// If no one has subscribed for a the specific module the request will also be ignored.</value>
    public override Guid UpdateModuleGUID
    {
      get { return PolicyActionCommonConfiguration.UPDATE_MODULE_GUID; }
    }

    public override int ActionOrder
    {
      get
      {
        return PrefixSubjectPolicyActionInformationProvider.DEFAULT_ACTION_ORDER;
      }
    }

    /// <summary>
    /// Gets a value indicating whether the policy action is enabled.
    /// </summary>
    /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
    public override bool Enabled
    {
      get
      {
        // Always enabled, even when no prefix has been loaded.
        return true;
      }
    }

    /// <summary>
    /// Called to apply the policy action.
    /// </summary>
    /// <param name="user">The user that the policy action shall be applied to.</param>
    /// <param name="transaction">The SMTP transaction.</param>
    /// <returns>Returns an appropriate value that specifies what action the SMTP engine shall perform next.</returns>
    protected override PolicyActionApplyActionResult ApplyActionCallback(IPluginUser user, IMailTransaction transaction)
    {
      string newSubject = null;

      // FindHeader's callback builds the new subject from the decoded header value, for example
      // "[SPAM]" + " " + "Hi" gives "[SPAM] Hi". The remove-and-add below then replaces every
      // existing Subject header with this single one.
      if (
          transaction.Mail.AllHeaders.FindHeader(MailHeaderTypeEnum.Subject,
                                                 delegate(MailHeaderItem header)
                                                   {
                                                     newSubject = _prefix + " " + header.Value.DecodeHeaderValue();
                                                     return true;
                                                   }
          ))
      {
        transaction.Mail.AllHeaders.RemoveAll(MailHeaderTypeEnum.Subject);
      }
      else
      {
        // With no Subject header, the prefix alone becomes the subject, with no trailing space.
        newSubject = _prefix;
      }

      // The new subject is stored as it was built and not re-encoded; any encoding was removed by
      // DecodeHeaderValue.
      transaction.Mail.AllHeaders.Add(new MailHeaderItem("Subject", newSubject));

      return PolicyActionApplyActionResult.DEFAULT_VALUE_ACTION_APPLIED;
    }

    /// <summary>
    /// Gets if the plugin can be setup from the administration.
    /// </summary>
    public override bool PluginAdmin
    {
      get { return true; }
    }

    /// <summary>
    /// Get the description of the plugin.
    /// </summary>
    /// <param name="languageID">The language that should be used.</param>
    /// <returns>Returns the plugin description.</returns>
    public override string GetModuleDescription(int languageID)
    {
      return PrefixSubjectTextResource.GetText(languageID, PrefixSubjectTextResource.TextIDModuleDescription);
    }

    /// <summary>
    /// Gets the name of the plugin.
    /// </summary>
    /// <param name="languageID">The language that should be used.</param>
    /// <returns>Returns the full name of the plugin.</returns>
    public override string GetModuleFullName(int languageID)
    {
      return PrefixSubjectTextResource.GetText(languageID, PrefixSubjectTextResource.TextIDModuleFullName);
    }
  }
  #endregion
}
