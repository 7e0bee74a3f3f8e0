using System;
using System.Collections.Generic;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.DNS;

namespace PellaLor.Common.Algorithms.SenderPolicyFramework
{
    /// <summary>
    /// Base of the parsers of policy records that domains publish in DNS TXT records (SPF and
    /// the like). The users of a parser kind (one closed type per result type) register with
    /// AddReference and ReleaseReference: while any are registered, the records found are kept
    /// in a cache shared by them for the time to live that DNS gave them.
    /// </summary>
    public abstract class DNSTxtRecordParserBase<TRESULT>
    {
        private static readonly object _syncObject = new object();
        private static int _references;
        private static Dictionary<string, Pair<string, DateTime>> _recordCache;

        /// <summary>
        /// The start of the records of this kind, e.g. "v=spf1".
        /// </summary>
        protected abstract string RecordPrefix { get; }

        /// <summary>
        /// Registers a user; the record cache exists from the first registration on.
        /// </summary>
        public static void AddReference()
        {
            lock (_syncObject)
            {
                if (_references++ == 0)
                {
                    _recordCache = new Dictionary<string, Pair<string, DateTime>>(StringComparer.OrdinalIgnoreCase);
                }
            }
        }

        /// <summary>
        /// Releases a registration; the cache is dropped with the last one.
        /// </summary>
        public static void ReleaseReference()
        {
            lock (_syncObject)
            {
                if (_references != 0 && --_references == 0)
                {
                    _recordCache = null;
                }
            }
        }

        /// <summary>
        /// Finds the record of this kind that the domain publishes.
        /// True: found (recordValue holds it); False: the domain publishes none or does not
        /// exist; NA: DNS could not be asked (a temporary error).
        /// </summary>
        public TriState RetrieveDomainRecord(string domain, out string recordValue)
        {
            recordValue = null;
            if (string.IsNullOrEmpty(domain))
            {
                return TriState.False;
            }

            lock (_syncObject)
            {
                Pair<string, DateTime> cached;
                if (_recordCache != null && _recordCache.TryGetValue(domain, out cached))
                {
                    if (cached.Second > DateTime.UtcNow)
                    {
                        recordValue = cached.First;
                        return recordValue == null ? TriState.False : TriState.True;
                    }
                    _recordCache.Remove(domain);
                }
            }

            AnswerRR[] answers;
            if (!PerformDnsLookup(QType.TXT, domain, out answers))
            {
                return TriState.NA;
            }

            uint ttl = 3600;
            string prefix = RecordPrefix;
            for (int i = 0; i != answers.Length; i++)
            {
                RecordTXT txt = answers[i].RECORD as RecordTXT;
                // The prefix is a whole term: "v=spf1 ..." or "v=spf1" alone, in any case.
                if (txt != null && txt.TXT.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) &&
                    (txt.TXT.Length == prefix.Length || txt.TXT[prefix.Length] == ' '))
                {
                    recordValue = txt.TXT;
                    ttl = answers[i].TTL;
                    break;
                }
            }

            lock (_syncObject)
            {
                if (_recordCache != null)
                {
                    _recordCache[domain] = new Pair<string, DateTime>(recordValue, DateTime.UtcNow.AddSeconds(ttl));
                }
            }

            return recordValue == null ? TriState.False : TriState.True;
        }

        /// <summary>
        /// Asks DNS for the records of the given type under the name. False when no server gave
        /// a usable answer (a temporary error); true otherwise, with the records of that type
        /// (none when the name does not exist or has no such record).
        /// </summary>
        public bool PerformDnsLookup(QType type, string name, out AnswerRR[] answers)
        {
            answers = new AnswerRR[0];
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            Response response = new Resolver().Query(name, type);
            if (response.RCode != RCode.NoError && response.RCode != RCode.NXDomain)
            {
                return false;
            }

            List<AnswerRR> matching = new List<AnswerRR>(response.Answers.Count);
            foreach (AnswerRR answer in response.Answers)
            {
                // Records of the old SPF type count as text records.
                if (answer.Type == type || (type == QType.TXT && answer.Type == QType.SPF))
                {
                    matching.Add(answer);
                }
            }
            answers = matching.ToArray();
            return true;
        }
    }
}
