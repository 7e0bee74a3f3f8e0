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
        SEMEngine = 3,
        // The names the community filter gives the toolbars whose commands it reads: a message's (the toolbar
        // of today), an attachment's (the web access's) and one it cannot tell (the old toolbar's).
        ME = SEMToolbar_New,
        Attachment = OWAToolbar,
        Unknown = SEMToolbar_Old
    }
}
