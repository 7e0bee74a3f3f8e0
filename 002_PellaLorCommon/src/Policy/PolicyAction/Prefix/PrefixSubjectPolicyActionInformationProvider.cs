using System;
using System.Runtime.Serialization;

using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Policy.PolicyAction.Prefix
{
  #region class PrefixSubjectPolicyActionInformationProvider

  /// <summary>
  /// Provides read information about the Prefix Subject Policy Action.
  /// </summary>
  [Serializable]
  public sealed class PrefixSubjectPolicyActionInformationProvider: PolicyActionInformationProviderBase
  {
    #region Constants

    /// <summary>
    /// Shared by ActionOrder and DefaultPolicyActionOrder.
    /// </summary>
    internal const int DEFAULT_ACTION_ORDER = 4000;
    internal const string DEFAULT_ACCEPT_PREFIX = "[Clean]";
    /// <summary>
    /// Every type other than Accept receives this default.
    /// </summary>
    internal const string DEFAULT_BLOCK_PREFIX = "[SPAM]";

    #endregion

    #region Constructor/d'tor

    /// <summary>
    /// Default constructor.
    /// Required by the serialization-system.
    /// </summary>
    public PrefixSubjectPolicyActionInformationProvider()
      : base()
    {
    }

    /// <summary>
    /// Create a new instance of PrefixSubjectPolicyActionInformationProvider.
    /// </summary>
    /// <param name="policyActionGuid">The GUID of the module that provides the policy action.</param>
    internal PrefixSubjectPolicyActionInformationProvider(MailDirectionEnum mailDirection, string policyActionGuid)
      : base(mailDirection, policyActionGuid)
    {
    }

    /// <summary>
    /// Create a new instance of PrefixSubjectPolicyActionInformationProvider.
    /// </summary>
    /// <param name="policyActionGuid">The GUID of the module that provides the policy action.</param>
    internal PrefixSubjectPolicyActionInformationProvider(MailDirectionEnum mailDirection, Guid policyActionGuid)
      : base(mailDirection, policyActionGuid)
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
    public PrefixSubjectPolicyActionInformationProvider(SerializationReader reader)
      : base(reader)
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
    private PrefixSubjectPolicyActionInformationProvider(SerializationInfo info, StreamingContext context)
      : base(info, context)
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
        return PrefixSubjectPolicyActionInformationProvider.DEFAULT_ACTION_ORDER;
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
      return PrefixSubjectTextResource.GetText(languageID, PrefixSubjectTextResource.TextIDModuleFullName);
    }

    /// <summary>
    /// Get the plugin description.
    /// The description should specify in detail what the plugin does.
    /// </summary>
    /// <param name="languageID">The language that should be used.</param>
    /// <returns>Returns the plugin description.</returns>
    public override string GetPolicyActionDescription(int languageID)
    {
      return PrefixSubjectTextResource.GetText(languageID, PrefixSubjectTextResource.TextIDModuleDescription);
    }
  
    /// <summary>
    /// Create the default settings object per policy action configuration.
    /// </summary>
    /// <param name="policyActionType">The type of the policy action to crate the default settings for.</param>
    /// <returns>Returns an instance of IPolicyActionSettings that specifies the default settings.</returns>
    public override IPolicyActionSettings CreateDefaultSettings(PolicyActionTypeEnum policyActionType)
    {
      // Accept policies get "[Clean]" and every other policy type gets "[SPAM]". For example, a
      // Block policy starts with the "[SPAM]" prefix.
      return new PrefixSubjectPolicyActionSettings()
      {
        Prefix = (policyActionType == PolicyActionTypeEnum.Accept) ? DEFAULT_ACCEPT_PREFIX : DEFAULT_BLOCK_PREFIX
      };
    }
    #endregion

      /// <summary>
      /// The action's administration control.
      /// </summary>
      public override System.Type WebAdministration
      {
          get { return typeof(PrefixSubjectPolicyActionAdministration); }
      }
  }
  #endregion
}
