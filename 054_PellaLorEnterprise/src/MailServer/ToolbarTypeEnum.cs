namespace PellaLor.Enterprise.MailServer
{
    /// <summary>
    /// this enum provides the posible types for toolbar for internal use.
    /// </summary>
    public enum ToolbarTypeEnum : byte
    {
        /// <summary>
        /// The values are stored as bytes and are persisted through the toolbar credential methods,
        /// so they must not be renumbered.
        /// </summary>
        SEMToolbar_Old = 0,
        SEMToolbar_New = 1,
        OWAToolbar = 2,
        SEMEngine = 3
    }
}
