namespace PellaLor.Common.Policy.PolicyAction.Quarantine
{
    /// <summary>
    /// The texts of the quarantine action and its service; each value is the index of its fallback
    /// text in <see cref="QuarantinePolicyActionTextResource"/>.
    /// </summary>
    internal enum QuarantinePolicyActionTextIDEnum
    {
        MODULE_FULLNAME = 0,
        MODULE_DESCRIPTION = 1,
        /// <summary>
        /// The opening of the notification mail: {0} and {3} mark the part with the link to the
        /// administration ({1} opens the link, {2} closes it).
        /// </summary>
        QUARANTINE_INTRO = 2,
        QUARANTINE_ENTRY_TEXT = 3,
        QUARANTINE_UNBLOCK_TEXT = 4,
        QUARANTINE_SUBJECT = 5
    }
}
