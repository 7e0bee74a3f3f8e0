namespace PellaLor.Enterprise.MailServer
{
    /// <summary>
    /// Description of IHeader interface.
    /// </summary>
    public interface IHeader
    {
        /// <summary>
        /// Header name
        /// </summary>
        string Key { get; }
        /// <summary>
        /// Header value
        /// </summary>
        string Value { get; }
        /// <summary>
        /// Write to EML file before filtering applied
        /// </summary>
        bool WriteEml { get; }
    }
}
