namespace PellaLor.Common.Policy.PolicyAction
{
  /// <summary>
  /// The result of applying a policy action: what it did to the mail, and the handler, if any,
  /// that changes the mail after all actions ran (e.g. a notification of a blocked mail).
  /// </summary>
  public sealed class PolicyActionApplyActionResult
  {
    #region Default values

    /// <summary>
    /// No action was applied.
    /// </summary>
    public static readonly PolicyActionApplyActionResult DEFAULT_VALUE_ACTION_UNKNOWN =
      new PolicyActionApplyActionResult(PolicyActionApplyActionResultEnum.NothingDone);

    /// <summary>
    /// The action was applied and the mail goes on.
    /// </summary>
    public static readonly PolicyActionApplyActionResult DEFAULT_VALUE_ACTION_APPLIED =
      new PolicyActionApplyActionResult(PolicyActionApplyActionResultEnum.MainActionApplied);

    /// <summary>
    /// The action deleted the mail.
    /// </summary>
    public static readonly PolicyActionApplyActionResult DEFAULT_VALUE_ACTION_DELETE_EMAIL =
      new PolicyActionApplyActionResult(PolicyActionApplyActionResultEnum.DELETE_EMAIL);

    /// <summary>
    /// The action blocked the delivery of the mail.
    /// </summary>
    public static readonly PolicyActionApplyActionResult DEFAULT_VALUE_ACTION_BLOCK_DELIVERY =
      new PolicyActionApplyActionResult(PolicyActionApplyActionResultEnum.MainActionAppliedStopCurrentPolicyCollection);

    #endregion

    #region Private member variables

    private readonly PolicyActionApplyActionResultEnum _result;

    private readonly IPolicyActionPostProcessingEmailManipulationHandler _postProcessingEmailManipulationHandler;

    #endregion

    #region Constructors

    public PolicyActionApplyActionResult(PolicyActionApplyActionResultEnum result)
      : this(result, null)
    {
    }

    public PolicyActionApplyActionResult(PolicyActionApplyActionResultEnum result,
      IPolicyActionPostProcessingEmailManipulationHandler postProcessingEmailManipulationHandler)
    {
      _result = result;
      _postProcessingEmailManipulationHandler = postProcessingEmailManipulationHandler;
    }

    #endregion

    #region Properties

    public PolicyActionApplyActionResultEnum Result
    {
      get { return _result; }
    }

    /// <summary>
    /// The handler that changes the mail once all actions ran, or null.
    /// </summary>
    public IPolicyActionPostProcessingEmailManipulationHandler PostProcessingEmailManipulationHandler
    {
      get { return _postProcessingEmailManipulationHandler; }
    }

    /// <summary>
    /// True when the action keeps the mail from being delivered.
    /// </summary>
    public bool StopsDelivery
    {
      get
      {
        return _result == PolicyActionApplyActionResultEnum.MainActionAppliedStopCurrentPolicyCollection ||
               _result == PolicyActionApplyActionResultEnum.DELETE_EMAIL;
      }
    }

    #endregion
  }
}
