/*
 * Looks up a MAPI property descriptor by ID and long-ID flag through a binary search of the static
 * table, or builds a binary-typed "Unknown" entry when nothing matches.
 */
using System;
 
namespace PellaLor.Common.Net.Mail.Mime.Mapi {
    /// <summary>
    /// Enum provide MapiProperty ID to name etc.
    /// </summary>
    public sealed partial class MapiPropertyTypeEnum : IEquatable<MapiPropertyTypeEnum>, IComparable<MapiPropertyTypeEnum> {
        private static MapiPropertyTypeEnum GetMapiPropertyFromPropertyID(uint propertyID, bool isLongPropertyID) {
            int first = 0;
            // Binary search needs _mapiProperties sorted by CompareTo.
            int last = _mapiProperties.Length - 1;
            while (first <= last) {
                int mid = (first + last) >> 1;
                MapiPropertyTypeEnum p = _mapiProperties[mid];
                // A negative c means this entry sorts before the key, so the search moves to the
                // upper half.
                int c = p.CompareTo(propertyID, isLongPropertyID);
                if (c == 0) return p;
                else if (c < 0) first = mid + 1;
                else last = mid - 1;
            }
            // The fallback is a new instance each call, not added to the table; ID 0x1A yields
            // "Unknown 0x1a".
            return new MapiPropertyTypeEnum(propertyID, isLongPropertyID, MapiDataTypeEnum.PtypBinary, "Unknown 0x" + propertyID.ToString("x2"));
        }
    }
}
