using PellaLor.Common.Datatypes;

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
  public interface IPolicyActionPostProcessingEmailManipulationManager : IPoolableObject
  {
    /// <summary>
    /// Adds a PolicyActionApplyActionResult to this POSTPROCESSING_EMAILMANIPULATOR. Note this is a mutable object, when
    /// the message is modified the PolicyActionApplyActionResult is also automatically modified
    /// </summary>
    /// <param name="policyActionResult">The parameter contains the current email message and instruction to PellaLor
    /// regarding modification to the email</param>
    void Add(PolicyActionApplyActionResult policyActionResult);

    /// <summary>
    /// Call this method to modify the email body
    /// </summary>
    /// <param name="deleteMail">Set when the email must be deleted</param>
    void Apply(out bool deleteMail);

  }
}
