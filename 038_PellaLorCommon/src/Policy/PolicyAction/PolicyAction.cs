using System;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Common.Policy.PolicyAction
{
  /// <summary>
  /// Base of every policy action. An action instance belongs to one set (PolicyActionType) of one
  /// policy, and to one spam score range of it for advanced block actions: the policy initializes
  /// it with these (InitializePolicyAction) before the first mail. ApplyAction runs the action's
  /// ApplyActionCallback under the reader lock, so settings are not replaced while it runs.
  /// </summary>
  public abstract class PolicyAction : DistributedPlugin<IPolicyActionSettings>, IPolicyAction
  {
    #region Private member variables

    private readonly PolicyActionInformationProviderBase _informationProvider;

    private Guid _policyGUID = Guid.Empty;

    private Guid _rangeGUID = Guid.Empty;

    private PolicyActionTypeEnum _policyActionType = PolicyActionTypeEnum.Block;

    private bool _initialized;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="PolicyAction"/> class.
    /// </summary>
    /// <param name="informationProvider">The information provider of the action module.</param>
    protected PolicyAction(PolicyActionInformationProviderBase informationProvider)
    {
      _informationProvider = informationProvider;
    }

    #endregion

    #region Policy membership

    /// <summary>
    /// The GUID of the policy the action belongs to.
    /// </summary>
    public Guid PolicyGUID
    {
      get { return _policyGUID; }
    }

    /// <summary>
    /// The GUID of the spam score range the action belongs to, or Guid.Empty.
    /// </summary>
    public Guid RangeGUID
    {
      get { return _rangeGUID; }
    }

    /// <summary>
    /// The set of the policy the action belongs to.
    /// </summary>
    public PolicyActionTypeEnum PolicyActionType
    {
      get { return _policyActionType; }
    }

    /// <summary>
    /// Binds the action to its policy, set and range, and lets it subscribe to the events it needs.
    /// </summary>
    public void InitializePolicyAction(Guid policyGUID, PolicyActionTypeEnum policyActionType, Guid rangeGUID)
    {
      UninitializePolicyAction();

      _policyGUID = policyGUID;
      _policyActionType = policyActionType;
      _rangeGUID = rangeGUID;
      InitializePolicyActionCallback();
      _initialized = true;
    }

    /// <summary>
    /// Releases what InitializePolicyAction set up; nothing happens when the action is not
    /// initialized.
    /// </summary>
    public void UninitializePolicyAction()
    {
      if (_initialized)
      {
        _initialized = false;
        UninitializePolicyActionCallback();
      }
    }

    protected virtual void InitializePolicyActionCallback()
    {
    }

    protected virtual void UninitializePolicyActionCallback()
    {
    }

    /// <summary>
    /// Called when the action is deleted from its policy: an action releases here what it holds for the policy.
    /// </summary>
    public void DeletePolicyAction()
    {
      DeletePolicyActionCallback();
    }

    protected virtual void DeletePolicyActionCallback()
    {
    }

    /// <summary>
    /// The configuration key under which the data provider of the action keeps its data:
    /// Plugin\{policy}\PolicyAction\{module}\Accept or \Block.
    /// </summary>
    public virtual string GetPolicyActionDataProviderConfigurationKey()
    {
      return String.Join(@"\", "Plugin", _policyGUID.ToString("D"), "PolicyAction", ModuleGUID.ToString("D"),
        (_policyActionType == PolicyActionTypeEnum.Accept ? "Accept" : "Block"));
    }

    #endregion

    #region IPolicyAction members

    /// <summary>
    /// Applies the action to the mail of the transaction. An action whose PluginAllowed is false
    /// does nothing.
    /// </summary>
    public PolicyActionApplyActionResult ApplyAction(IPluginUser user, IMailTransaction transaction)
    {
      if (!PluginAllowed)
      {
        return PolicyActionApplyActionResult.DEFAULT_VALUE_ACTION_UNKNOWN;
      }

      SyncObject.AcquireReaderLock();
      try
      {
        return ApplyActionCallback(user, transaction) ?? PolicyActionApplyActionResult.DEFAULT_VALUE_ACTION_UNKNOWN;
      }
      finally
      {
        SyncObject.ReleaseReaderLock();
      }
    }

    protected abstract PolicyActionApplyActionResult ApplyActionCallback(IPluginUser user, IMailTransaction transaction);

    /// <summary>
    /// The order in which the actions of a set are applied (ascending).
    /// </summary>
    public abstract int ActionOrder { get; }

    public abstract bool Enabled { get; }

    public virtual PolicyActionInformationProviderBase InformationProvider
    {
      get { return _informationProvider; }
    }

    public override int PluginOrder
    {
      get { return ActionOrder; }
    }

    #endregion

    #region DistributedPlugin members

    protected override IPolicyActionSettings CreateDefaultPluginSettings()
    {
      return _informationProvider == null ? null : _informationProvider.CreateDefaultSettings(_policyActionType);
    }

    #endregion

    #region IPluginSupportsUpdate members

    public abstract Guid UpdateModuleGUID { get; }

    #endregion

    #region IPolicyPlugin members

    public abstract Guid PolicyPluginGroupGuid { get; }

    public virtual bool SharesSettingsAcrossPolicyPluginGroup
    {
      get { return false; }
    }

    #endregion

    #region ExDisposable members

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        UninitializePolicyAction();
      }
      base.Dispose(disposing);
    }

    #endregion
  }
}
