using System.Collections.Generic;
using PellaLor.Common.Net.DNS;

namespace PellaLor.Common.Net
{
    /// <summary>
    /// Finds the mail exchangers of a domain by DNS (MX records), through the product's resolver (the DNS servers of
    /// the app setting "DnsServers", else the machine's).
    /// </summary>
    public static class MXLookup
    {
        /// <summary>
        /// The mail exchangers of the domain, the most preferred first; empty when the domain has none or the lookup
        /// fails.
        /// </summary>
        public static List<MXRecord> GetMXRecords(string domain)
        {
            return GetMXRecords(domain, null);
        }

        /// <summary>
        /// The same, asking the given DNS servers (the product's when null).
        /// </summary>
        public static List<MXRecord> GetMXRecords(string domain, IEnumerable<string> dnsServers)
        {
            List<MXRecord> records = new List<MXRecord>();
            Response response = (dnsServers == null ? new Resolver() : new Resolver(dnsServers)).Query(domain, QType.MX);
            foreach (AnswerRR answer in response.Answers)
            {
                RecordMX mx = answer.RECORD as RecordMX;
                if (mx != null)
                {
                    records.Add(new MXRecord(mx.EXCHANGE.TrimEnd('.'), mx.PREFERENCE));
                }
            }
            // a stable sort: records of the same preference keep the order of the answer
            List<MXRecord> sorted = new List<MXRecord>(records.Count);
            foreach (MXRecord record in records)
            {
                int index = sorted.Count;
                while (index > 0 && sorted[index - 1].Preference > record.Preference)
                {
                    index--;
                }
                sorted.Insert(index, record);
            }
            return sorted;
        }
    }
}
