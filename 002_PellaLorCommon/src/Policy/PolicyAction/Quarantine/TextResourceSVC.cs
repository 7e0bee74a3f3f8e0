namespace PellaLor.Common.Policy.PolicyAction.Quarantine
{
    /// <summary>
    /// The names the quarantine page's e-mail grid gives the texts of <see cref="QuarantinePolicyActionTextResource"/>.
    /// </summary>
    internal static class TextResourceSVC
    {
        internal const int CREATETIME_HEADER = 30;
        internal const int MAIL_ADDR_HEADER = 31;
        internal const int SUBJECT_HEADER = 32;
        internal const int MAIL_UNBLOCK_ALT_TEXT = 33;
        internal const int MAIL_DELETE_ALT_TEXT = 34;
        internal const int MAIL_VIEW_ALT_TEXT = 35;
        internal const int MAIL_CHECKALL_ALT_TEXT = 45;
        internal const int MAIL_UNCHECKALL_ALT_TEXT = 46;
        internal const int FOLDER_HEADER = 48;
    }
}
