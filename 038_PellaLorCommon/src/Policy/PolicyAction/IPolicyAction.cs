using System;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1.Client;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Common.Policy.PolicyAction
{
  /// <summary>
  /// Interface for the classes that can
  /// handle SPAM.
  /// <para>
  /// If any of the methods throw an
  /// exception, then the TransactionAction
  /// must be performed (cancelled).
  /// </para>
  /// </summary>
  public interface IPolicyAction : IDistributedPlugin<IPolicyActionSettings>, IPolicyPlugin
  {
    /// <summary>
    /// Applies the action assigned to the email.
    /// </summary>
    /// <param name="user">The user to which the email is sent</param>
    /// <param name="transaction">The mail transaction from ht MTA</param>
    PolicyActionApplyActionResult ApplyAction(IPluginUser user, IMailTransaction transaction);

    /// <summary>
    /// To control the order in which the actions are applied.
    /// </summary>
    Int32 ActionOrder { get; }

    /// <summary>
    /// Return true if the action is enabled otherwise false
    /// </summary>
    Boolean Enabled { get; }

    /// <summary>
    /// Return the PolicyActionType
    /// </summary>
    PolicyActionTypeEnum PolicyActionType { get; }

    /// <summary>
    /// Returns an instance of a PolicyActionInformation
    /// </summary>
    PolicyActionInformationProviderBase InformationProvider { get; }
  }
  
}
