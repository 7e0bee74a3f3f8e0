using System;
using System.Collections.Generic;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Common.Policy.PolicyAction
{
  /// <summary>
  /// The policy actions of one set of a policy (e.g. its block actions). ApplyPolicyActions applies
  /// them to a mail in ascending ActionOrder.
  /// </summary>
  public class PolicyActionList : List<IPolicyAction>
  {
    public PolicyActionList()
    {
    }

    public PolicyActionList(int capacity)
      : base(capacity)
    {
    }

    public PolicyActionList(IEnumerable<IPolicyAction> policyActions)
      : base(policyActions)
    {
    }

    /// <summary>
    /// Applies the enabled actions in ascending ActionOrder. The handlers of the results are added
    /// to the post-processing manager, which changes the mail once all actions ran. An action whose
    /// result is MainActionAppliedStopCurrentPolicyCollection ends the list. The result is the
    /// strongest result of the applied actions (quarantine, delete, hold, applied, nothing).
    /// </summary>
    public PolicyActionApplyActionResult ApplyPolicyActions(IPluginUser user, IMailTransaction transaction,
      IPolicyActionPostProcessingEmailManipulationManager postProcessingManager)
    {
      PolicyActionApplyActionResult result = PolicyActionApplyActionResult.DEFAULT_VALUE_ACTION_UNKNOWN;

      List<IPolicyAction> policyActions = new List<IPolicyAction>(this);
      // A stable sort, so actions of equal order keep the order of the list.
      for (int i = 1; i < policyActions.Count; i++)
      {
        IPolicyAction current = policyActions[i];
        int j = i - 1;
        while (j >= 0 && policyActions[j].ActionOrder > current.ActionOrder)
        {
          policyActions[j + 1] = policyActions[j];
          j--;
        }
        policyActions[j + 1] = current;
      }

      foreach (IPolicyAction policyAction in policyActions)
      {
        if (policyAction == null || !policyAction.Enabled)
        {
          continue;
        }

        PolicyActionApplyActionResult actionResult = policyAction.ApplyAction(user, transaction);
        if (actionResult == null)
        {
          continue;
        }

        if (actionResult.PostProcessingEmailManipulationHandler != null && postProcessingManager != null)
        {
          postProcessingManager.Add(actionResult);
        }

        if (actionResult.Result > result.Result)
        {
          result = actionResult;
        }

        if (actionResult.Result == PolicyActionApplyActionResultEnum.MainActionAppliedStopCurrentPolicyCollection)
        {
          break;
        }
      }

      return result;
    }
  }
}
