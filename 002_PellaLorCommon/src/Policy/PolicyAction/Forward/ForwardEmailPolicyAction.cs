using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Runtime.Serialization;
using System.Web.UI;

using PellaLor.Common.Resources.Text;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Data;

namespace PellaLor.Common.Policy.PolicyAction.Forward
{
  #region class ForwardEmailPolicyActionBase

  /// <summary>
  /// A policy action which custom forwards emails.
  /// </summary>
  public abstract class ForwardEmailPolicyActionBase: PolicyAction
  {
    private static readonly Guid POLICY_PLUGIN_GROUP_GUID = new Guid("{C73F7B02-1C2A-4B29-9161-535EA0D3ABA5}");

    /// <summary>
    /// Sends are handed to the plugin host asynchronously, and failures are logged rather than
    /// thrown back into ApplyActionCallback.
    /// </summary>
    private const PluginHostCallbackProcessingTypeEnum _processType = PluginHostCallbackProcessingTypeEnum.AsyncExceptionLogging;

    private string[] _receipients;
    /// <summary>
    /// Starts enabled so the action is on before any settings load. LoadSettingsCallback overwrites
    /// it.
    /// </summary>
    private bool _enabled = true;
    /// <summary>
    /// Ctor
    /// </summary>
    protected ForwardEmailPolicyActionBase(ForwardEmailPolicyActionInformationProvider informationProvider)
      : base(informationProvider)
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
      // The cast yields null for any other settings type, which the private overload treats as
      // missing settings and disables the action.
      LoadSettingsCallback(settings as ForwardEmailPolicyActionSettings);
    }

    private void LoadSettingsCallback(ForwardEmailPolicyActionSettings settings)
    {
      if (settings != null)
      {
        List<string> receipients = new List<string>();

        // Recipients are trimmed and blank entries are dropped. For example, { " a@x ", "", "  " }
        // becomes { "a@x" }.
        foreach (string receipient in settings.Receipients)
        {
          string value = receipient.Trim();

          if (value.Length != 0)
          {
            receipients.Add(value);
          }
        }

        _receipients = receipients.ToArray();
        // The action is enabled only when at least one non-blank recipient remains. This lets
        // ApplyActionCallback index _receipients[0] when it runs.
        _enabled = (_receipients.Length != 0);
      }
      else
      {
        _enabled = false;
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
        return ForwardEmailPolicyActionInformationProvider.DEFAULT_ACTION_ORDER;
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
        return _enabled;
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
      // Only mail that the filter did not accept is forwarded; accepted mail passes through
      // untouched.
      if (transaction.FilterResult.Result != MailFilterResponseEnum.Accept)
      {
        // The forward is built as a separate PluginMail from the transaction's mail, so the header
        // changes below are made on newMail. It is disposed once the send call returns.
        using (PluginMail newMail = new PluginMail(transaction.Mail))
        {
          // Asks receiving clients to suppress delivery, read and out-of-office auto-replies to
          // the forwarded copy.
          newMail.AllHeaders.Add(new PellaLor.Common.Net.Mail.Mime.MailHeaderItem("X-Auto-Response-Suppress", "DR, OOF, NDR, RN, NRN, AutoReply"));
          newMail.AllHeaders.Add(new PellaLor.Common.Net.Mail.Mime.MailHeaderItem("Resent-From", PellaLor.Common.Net.Mail.MailStrategy.ConvertToSMTPAddress(user.PrimarySMTPAddress)));

          // A fresh Message-ID keeps the forward distinct from the original message.
          newMail.MessageID = PellaLor.Common.Net.Mail.MailStrategy.GenerateMessageID();

          IPluginUsergroup usergroup = PluginHost.UsergroupList.GetUsergroup(user.UsergroupID);

          // Sent from the user group's system address, and only to the first recipient; any
          // further configured recipients are not used here.
          PluginHost.SendMail<IPolicyActionSettings>(_processType, PellaLor.Common.Net.Mail.MailStrategy.ConvertToSMTPAddress(usergroup.SystemFromAddress), _receipients[0], newMail, this);
        }
      }

      // The same result is returned whether or not a forward was sent.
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
      return ForwardEmailTextResource.GetText(languageID, ForwardEmailTextResource.TextIDModuleDescription);
    }

    /// <summary>
    /// Gets the name of the plugin.
    /// </summary>
    /// <param name="languageID">The language that should be used.</param>
    /// <returns>Returns the full name of the plugin.</returns>
    public override string GetModuleFullName(int languageID)
    {
      return ForwardEmailTextResource.GetText(languageID, ForwardEmailTextResource.TextIDModuleFullName);
    }
  }
  #endregion
  #region class ForwardEmailPolicyActionInformationProvider

  /// <summary>
  /// Provides read information about the Forward Email Policy Action.
  /// </summary>
  [Serializable]
  public sealed class ForwardEmailPolicyActionInformationProvider: PolicyActionInformationProviderBase
  {
    #region Constants

    /// <summary>
    /// Shared by the action's ActionOrder and the provider's DefaultPolicyActionOrder, so both
    /// report the same value.
    /// </summary>
    internal const int DEFAULT_ACTION_ORDER = 6000;

    #endregion

    #region Constructor/d'tor

    /// <summary>
    /// Default constructor.
    /// Required by the serialization-system.
    /// </summary>
    public ForwardEmailPolicyActionInformationProvider(): base()
    {
    }
    
    /// <summary>
    /// Create a new instance of ForwardEmailPolicyActionInformationProvider.
    /// </summary>
    /// <param name="policyActionGuid">The GUID of the module that provides the policy action.</param>
    internal ForwardEmailPolicyActionInformationProvider(Common.Plugin.v1.MailDirectionEnum mailDirection, string policyActionGuid): base(mailDirection, policyActionGuid)
    {
    }

    /// <summary>
    /// Create a new instance of ForwardEmailPolicyActionInformationProvider.
    /// </summary>
    /// <param name="policyActionGuid">The GUID of the module that provides the policy action.</param>
    internal ForwardEmailPolicyActionInformationProvider(Common.Plugin.v1.MailDirectionEnum mailDirection, Guid policyActionGuid): base(mailDirection, policyActionGuid)
    {
    }

    /// <summary>
    /// Ctor.
    /// Reconstructs the object from serialized data.
    /// </summary>
    /// <param name="reader">The reader that contains serialized data for the object.</param>
    /// <exception cref="ArgumentNullException">Thrown if <i>info</i> is null.</exception>
    /// <exception cref="ArgumentNullException">Thrown if <i>context</i> is null.</exception>
    /// <exception cref="ArgumentNullException">Thrown if <i>reader</i> is null.</exception>
    /// <exception cref="InvalidOperationException">Thrown if other data than the serialized results are found in the reader</exception>
    public ForwardEmailPolicyActionInformationProvider(SerializationReader reader): base(reader)
    {
    }

    /// <summary>
    /// Ctor.
    /// A serialization-constructor.
    /// Reconstructs the object from serialized data.
    /// </summary>
    /// <param name="info">The target to deserialize data from.</param>
    /// <param name="context"></param>
    /// <exception cref="ArgumentNullException">Thrown if <i>info</i> is null.</exception>
    private ForwardEmailPolicyActionInformationProvider(SerializationInfo info, StreamingContext context): base(info, context)
    {
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the policy action order.
    /// </summary>
    /// <value>The policy action order.</value>
    public override int DefaultPolicyActionOrder
    {
      get
      {
        return ForwardEmailPolicyActionInformationProvider.DEFAULT_ACTION_ORDER;
      }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Get the plugin title.
    /// The title of the plugin should be human readable and specify what the plugin does.
    /// </summary>
    /// <param name="languageID">The language that should be used.</param>
    /// <returns>Returns the plugin title.</returns>
    public override string GetPolicyActionTitle(int languageID)
    {
      return ForwardEmailTextResource.GetText(languageID, ForwardEmailTextResource.TextIDModuleFullName);
    }

    /// <summary>
    /// Get the plugin description.
    /// The description should specify in detail what the plugin does.
    /// </summary>
    /// <param name="languageID">The language that should be used.</param>
    /// <returns>Returns the plugin description.</returns>
    public override string GetPolicyActionDescription(int languageID)
    {
      return ForwardEmailTextResource.GetText(languageID, ForwardEmailTextResource.TextIDModuleDescription);
    }

    /// <summary>
    /// Create the default settings object per policy action configuration.
    /// </summary>
    /// <param name="policyActionType">The type of the policy action to crate the default settings for.</param>
    /// <returns>Returns an instance of IPolicyActionSettings that specifies the default settings.</returns>
    public override IPolicyActionSettings CreateDefaultSettings(PolicyActionTypeEnum policyActionType)
    {
      // The policy action type is ignored; every type starts with no recipients and spam scanning
      // off.
      return new ForwardEmailPolicyActionSettings();
    }
    #endregion

    /// <summary>
    /// The action's administration control.
    /// </summary>
    public override System.Type WebAdministration
    {
      get { return typeof(ForwardEmailPolicyActionAdministration); }
    }
  }
  #endregion
}
