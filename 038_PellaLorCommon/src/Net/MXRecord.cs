namespace PellaLor.Common.Net
{
    /// <summary>
    /// A mail exchanger of a domain, as <see cref="MXLookup"/> finds it: the host that takes the domain's mail and its
    /// preference (the lower, the more preferred).
    /// </summary>
    public sealed class MXRecord
    {
        public MXRecord(string exchange, int preference)
        {
            this.Exchange = exchange;
            this.Preference = preference;
        }

        /// <summary>
        /// The host name of the mail exchanger.
        /// </summary>
        public string Exchange { get; private set; }

        /// <summary>
        /// The preference of the mail exchanger; the lowest is tried first.
        /// </summary>
        public int Preference { get; private set; }

        public override string ToString()
        {
            return this.Preference + " " + this.Exchange;
        }
    }
}
