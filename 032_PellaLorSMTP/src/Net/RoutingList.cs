/*
 * Holds an ordered, serializable list of RoutingEntry objects that can be looked up by UniqueID,
 * filtered by type and address state, and enumerated. Through the Settings base,
 * SerializeObjectDataCallback writes the entry count and then each entry, and
 * DeserializeObjectDataCallback reads them back in that order, but only for version 1. Add, Remove
 * and the Guid indexer all search the same private list linearly, and Entries and the enumerators
 * expose that live list rather than a copy.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Collections.Generic;

using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;
using System.Collections;

namespace PellaLor.SMTP.Net
{
    /// <summary>
    /// Implementation of a routing list.
    /// </summary>
    [Serializable]
    public sealed class RoutingList : Settings, IEnumerable<RoutingEntry>
    {

        /// <summary>
        /// Reported through Version, and DeserializeObjectDataCallback reads entries only for
        /// version 1, so changing this value without extending that check makes stored lists load
        /// empty.
        /// </summary>
        private const uint VERSION = 1;

        #region Constructors

        public RoutingList()
            : base()
        {
            _entries = new List<RoutingEntry>();
        }

        /// <summary>
        /// The entries are filled in by DeserializeObjectDataCallback, which the base constructor calls; a list of
        /// another version starts empty.
        /// </summary>
        private RoutingList(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _entries = _entries ?? new List<RoutingEntry>();
        }

        #endregion

        public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
        {

            // Any other version leaves _entries null here, and the constructor then replaces it
            // with an empty list.
            if (version == 1)
            {
                int l = reader.ReadInt32(0);
                _entries = new List<RoutingEntry>(l);

                for (int i = 0; i != l; i++)
                {
                    // An object that is null or not a RoutingEntry is dropped, so the list can end
                    // up shorter than the stored count.
                    RoutingEntry entry = reader.ReadObject() as RoutingEntry;
                    if (entry != null)
                    {
                        _entries.Add(entry);
                    }
                }
            }
        }

        public override void SerializeObjectDataCallback(SerializationWriter writer)
        {
            // The count must be written first because the reader sizes its loop from it.
            writer.Write(_entries.Count);
            foreach (RoutingEntry entry in _entries)
            {
                writer.WriteObject(entry);
            }
        }

        public List<RoutingEntry> GetRouteEntries(RoutingTypeEnum type, RoutingStateEnum state)
        {
            List<RoutingEntry> list;

            list = new List<RoutingEntry>();

            foreach (RoutingEntry entry in this._entries)
            {
                bool use = false;
                if (entry.Type == type)
                {
                    // Unknown acts as a wildcard, so every entry of the requested type matches.
                    // Otherwise an entry matches if at least one of its addresses has the
                    // requested state. For example, an entry whose addresses are in states A and B
                    // is added once when B is requested.
                    if (state == RoutingStateEnum.Unknown)
                    {
                        use = true;
                    }
                    else
                    {
                        foreach (RoutingEntry.RouteAddressInformation info in entry.AddressList)
                        {
                            if (info.State == state)
                            {
                                use = true;
                                break;
                            }
                        }
                    }
                }

                if (use)
                {
                    list.Add(entry);
                }
            }

            // A new list is returned, but it holds the same entry objects as this list.
            return list;
        }
        #region Properties

        public List<RoutingEntry> Entries
        {
            get
            {
                // Callers get the live list, so entries added through it skip the Guid.Empty check
                // in Add.
                return _entries;
            }
        }

        #endregion

        public RoutingEntry this[Guid uniqueID]
        {
            get
            {
                // Returns the first entry with the given ID, or null if none matches. Add does not
                // reject duplicate IDs, so later duplicates are unreachable here.
                foreach (RoutingEntry entry in this._entries)
                {
                    if (entry.UniqueID == uniqueID)
                    {
                        return entry;
                    }
                }

                return null;
            }
        }

        public void Add(RoutingEntry entry)
        {
            // Entries with an empty Guid are dropped without notice.
            if (entry.UniqueID != Guid.Empty)
            {
                _entries.Add(entry);
            }
        }

        public void Remove(Guid uniqueID)
        {
            RoutingEntry entry = this[uniqueID];
            if (entry != null)
            {
                // Only the first entry with that ID is removed.
                _entries.Remove(entry);
            }
        }

        #region Configuration

        public override uint Version
        {
            get { return VERSION; }
        }

        private List<RoutingEntry> _entries;
        #endregion

        #region IEnumerable<RoutingEntry> Members

        public IEnumerator<RoutingEntry> GetEnumerator()
        {
            return ((IEnumerable<RoutingEntry>)_entries).GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<RoutingEntry>)_entries).GetEnumerator();
        }

        #endregion
    }
}
