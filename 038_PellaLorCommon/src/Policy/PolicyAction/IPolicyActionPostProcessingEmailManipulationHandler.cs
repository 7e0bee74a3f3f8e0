namespace PellaLor.Common.Policy.PolicyAction
{
  /// <summary>
  /// One email manipulation request. TryConcat merges it with another request, so a single Apply
  /// can serve both.
  /// </summary>
  public interface IPolicyActionPostProcessingEmailManipulationHandler
  {
    /// <summary>
    /// Call this method to modify the email body
    /// </summary>
    /// <param name="deleteMail">Set when the email must be deleted</param>
    void Apply(out bool deleteMail);

    /// <summary>
    /// Combines the present POSTPROCESSING_EMAILMANIPULATION with another POSTPROCESSING_EMAILMANIPULATION request
    /// </summary>
    /// <param name="other">Another POSTPROCESSING_EMAILMANIPULATION request</param>
    /// <returns>true if they can be combined otherwise false</returns>
    bool TryConcat(IPolicyActionPostProcessingEmailManipulationHandler other);
  }
}
