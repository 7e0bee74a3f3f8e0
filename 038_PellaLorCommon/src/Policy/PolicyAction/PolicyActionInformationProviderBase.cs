using System;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Policy.PolicyAction
{
  /// <summary>
  /// Base of the information providers of the policy actions. A provider is bound to the mail
  /// direction and GUID of one action module, and serializes both, so the administration can
  /// receive it over IPC.
  /// </summary>
  [Serializable]
  public abstract class PolicyActionInformationProviderBase : FastSerializableObject
  {
    #region Private member variables

    private MailDirectionEnum _mailDirection;

    private Guid _policyActionGuid;


    private Guid _policyPluginGroupGuid;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new empty instance of the <see cref="PolicyActionInformationProviderBase"/> class.
    /// </summary>
    protected PolicyActionInformationProviderBase()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PolicyActionInformationProviderBase"/> class.
    /// </summary>
    /// <param name="mailDirection">The mail direction the policy action is supported in.</param>
    /// <param name="policyActionGuid">The GUID of the policy action.</param>
    protected PolicyActionInformationProviderBase(MailDirectionEnum mailDirection, Guid policyActionGuid)
    {
      _mailDirection = mailDirection;
      _policyActionGuid = policyActionGuid;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PolicyActionInformationProviderBase"/> class.
    /// </summary>
    /// <param name="mailDirection">The mail direction the policy action is supported in.</param>
    /// <param name="policyActionGuid">The GUID of the policy action, as a string.</param>
    protected PolicyActionInformationProviderBase(MailDirectionEnum mailDirection, string policyActionGuid)
      : this(mailDirection, new Guid(policyActionGuid))
    {
    }

    protected PolicyActionInformationProviderBase(SerializationReader reader)
      : base(reader)
    {
    }

    protected PolicyActionInformationProviderBase(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }

    #endregion

    #region Serialization

    public override void SerializeObjectData(SerializationWriter writer)
    {
      writer.Write((byte)_mailDirection);
      writer.Write(_policyActionGuid);
      writer.Write(_policyPluginGroupGuid);
    }

    public override void DeserializeObjectData(SerializationReader reader)
    {
      _mailDirection = (MailDirectionEnum)reader.ReadByte();
      _policyActionGuid = reader.ReadGuid();
      _policyPluginGroupGuid = reader.ReadGuid();
    }

    #endregion

    #region Properties

    /// <summary>
    /// The mail direction the policy action works in.
    /// </summary>
    public MailDirectionEnum MailDirection
    {
      get { return _mailDirection; }
    }

    /// <summary>
    /// The mail direction the policy action works in (the name the actions use for MailDirection).
    /// </summary>
    public MailDirectionEnum SupportedMailDirection
    {
      get { return _mailDirection; }
    }

    /// <summary>
    /// The module GUID of the policy action.
    /// </summary>
    public Guid PolicyActionGuid
    {
      get { return _policyActionGuid; }
    }

    /// <summary>
    /// The order this policy action takes by default when it is added to a policy.
    /// </summary>
    public abstract int DefaultPolicyActionOrder { get; }

    /// <summary>
    /// The module GUIDs of the actions that cannot stand in one set together with this one.
    /// </summary>
    public virtual Guid[] MutuallyExclusivePolicyActionGuids
    {
      get { return new Guid[0]; }
    }

    /// <summary>
    /// True when the product the action is loaded into supports it.
    /// </summary>
    public virtual bool SupportedBySolution
    {
      get { return true; }
    }

    #endregion

    #region Methods

    public abstract string GetPolicyActionTitle(int languageID);

    public abstract string GetPolicyActionDescription(int languageID);

    /// <summary>
    /// Creates the default settings for the policy action.
    /// </summary>
    /// <param name="policyActionType">The type of policy action to create the default settings for.</param>
    /// <returns>Default settings for the policy action or <see langword="null"/> if the module does not support settings.</returns>
    public abstract IPolicyActionSettings CreateDefaultSettings(PolicyActionTypeEnum policyActionType);

    /// <summary>
    /// True when the action may stand in the given set of a policy.
    /// </summary>
    public virtual bool SupportsPolicyActionType(PolicyActionTypeEnum policyActionType)
    {
      return true;
    }

    /// <summary>
    /// The type of the administration control of the action (a PolicyActionAdministration of the web
    /// administration), or null when there is none; the enterprise administration's older plug-in screens load it from the plug-in's file.
    /// </summary>
    public virtual Type WebAdministration
    {
      get { return null; }
    }

    /// <summary>
    /// The plug-in group of the action (its PolicyPluginGroupGuid), which the engine gives the provider it
    /// sends the administration (InstallationDetails): the Exchange site's older advanced page lists each group once.
    /// </summary>
    public Guid PolicyPluginGroupGuid
    {
      get { return _policyPluginGroupGuid; }
      internal set { _policyPluginGroupGuid = value; }
    }

    #endregion
  }
}
