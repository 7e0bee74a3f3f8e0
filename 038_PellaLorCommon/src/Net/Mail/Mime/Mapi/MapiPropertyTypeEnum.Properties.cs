using System;

namespace PellaLor.Common.Net.Mail.Mime.Mapi {
    /// <summary>
    /// The MAPI properties (MS-OXPROPS) that the Exchange edition's parts name, with their identifiers and data types, and
    /// the forms the store and the transport take them in. The table is sorted by identifier, as GetMapiPropertyFromPropertyID
    /// searches it.
    /// </summary>
    public sealed partial class MapiPropertyTypeEnum {
        public static readonly MapiPropertyTypeEnum PidTagSubject = new MapiPropertyTypeEnum(0x0037, false, MapiDataTypeEnum.PtypString, "PidTagSubject");
        public static readonly MapiPropertyTypeEnum PidTagTransportMessageHeaders = new MapiPropertyTypeEnum(0x007D, false, MapiDataTypeEnum.PtypString, "PidTagTransportMessageHeaders");
        public static readonly MapiPropertyTypeEnum PidTagSenderEmailAddress = new MapiPropertyTypeEnum(0x0C1F, false, MapiDataTypeEnum.PtypString, "PidTagSenderEmailAddress");
        public static readonly MapiPropertyTypeEnum PidTagEntryId = new MapiPropertyTypeEnum(0x0FFF, false, MapiDataTypeEnum.PtypBinary, "PidTagEntryId");
        public static readonly MapiPropertyTypeEnum PidTagRtfCompressed = new MapiPropertyTypeEnum(0x1009, false, MapiDataTypeEnum.PtypBinary, "PidTagRtfCompressed");
        public static readonly MapiPropertyTypeEnum PidTagInternetMessageId = new MapiPropertyTypeEnum(0x1035, false, MapiDataTypeEnum.PtypString, "PidTagInternetMessageId");
        public static readonly MapiPropertyTypeEnum PidTagDisplayName = new MapiPropertyTypeEnum(0x3001, false, MapiDataTypeEnum.PtypString, "PidTagDisplayName");
        public static readonly MapiPropertyTypeEnum PidTagSearchKey = new MapiPropertyTypeEnum(0x300B, false, MapiDataTypeEnum.PtypBinary, "PidTagSearchKey");
        public static readonly MapiPropertyTypeEnum PidTagAdditionalRenEntryIds = new MapiPropertyTypeEnum(0x36D8, false, MapiDataTypeEnum.PtypMultipleBinary, "PidTagAdditionalRenEntryIds");
        public static readonly MapiPropertyTypeEnum PidTagContentFilterPhishingConfidenceLevel = new MapiPropertyTypeEnum(0x4061, false, MapiDataTypeEnum.PtypInteger32, "PidTagContentFilterPhishingConfidenceLevel");
        public static readonly MapiPropertyTypeEnum PidTagContentFilterSpamConfidenceLevel = new MapiPropertyTypeEnum(0x4076, false, MapiDataTypeEnum.PtypInteger32, "PidTagContentFilterSpamConfidenceLevel");
        public static readonly MapiPropertyTypeEnum PidTagAssociated = new MapiPropertyTypeEnum(0x67AA, false, MapiDataTypeEnum.PtypBoolean, "PidTagAssociated");

        private static readonly MapiPropertyTypeEnum[] _mapiProperties = {
            PidTagSubject, PidTagTransportMessageHeaders, PidTagSenderEmailAddress, PidTagEntryId, PidTagRtfCompressed,
            PidTagInternetMessageId, PidTagDisplayName, PidTagSearchKey, PidTagAdditionalRenEntryIds,
            PidTagContentFilterPhishingConfidenceLevel, PidTagContentFilterSpamConfidenceLevel, PidTagAssociated
        };

        private readonly uint _propertyID;
        private readonly bool _isLongPropertyID;
        private readonly MapiDataTypeEnum _dataType;
        private readonly string _name;

        private MapiPropertyTypeEnum(uint propertyID, bool isLongPropertyID, MapiDataTypeEnum dataType, string name) {
            _propertyID = propertyID;
            _isLongPropertyID = isLongPropertyID;
            _dataType = dataType;
            _name = name;
        }

        /// <summary>The property identifier (the tag's upper 16 bits).</summary>
        public uint PropertyID { get { return _propertyID; } }

        public MapiDataTypeEnum DataType { get { return _dataType; } }

        public string Name { get { return _name; } }

        /// <summary>The property tag: identifier and data type (e.g. 0x4076 as an integer: 0x40760003).</summary>
        public uint FullPropertyValue { get { return GetFullPropertyValue(_dataType); } }

        private uint GetFullPropertyValue(MapiDataTypeEnum dataType) {
            return (_propertyID << 16) | ((uint)dataType & 0xFFFF);
        }

        /// <summary>
        /// The property's name in the store's schema (http://schemas.microsoft.com/mapi/proptag/0x...), with its own data
        /// type or the one given (a string property read as single-byte text, PT_STRING8).
        /// </summary>
        public string ToSchemasMapiPropTag() {
            return ToSchemasMapiPropTag(_dataType);
        }

        public string ToSchemasMapiPropTag(MapiDataTypeEnum dataType) {
            return "http://schemas.microsoft.com/mapi/proptag/0x" + GetFullPropertyValue(dataType).ToString("x8");
        }

        /// <summary>The property of an identifier; an unknown identifier gives a binary property named by it.</summary>
        public static MapiPropertyTypeEnum FromPropertyID(uint propertyID) {
            return GetMapiPropertyFromPropertyID(propertyID, false);
        }

        private int CompareTo(uint propertyID, bool isLongPropertyID) {
            int c = _isLongPropertyID.CompareTo(isLongPropertyID);
            return c != 0 ? c : _propertyID.CompareTo(propertyID);
        }

        public int CompareTo(MapiPropertyTypeEnum other) {
            return other == null ? 1 : CompareTo(other._propertyID, other._isLongPropertyID);
        }

        public bool Equals(MapiPropertyTypeEnum other) {
            return other != null && other._propertyID == _propertyID && other._isLongPropertyID == _isLongPropertyID;
        }

        public override bool Equals(object obj) {
            return Equals(obj as MapiPropertyTypeEnum);
        }

        public override int GetHashCode() {
            return (int)_propertyID ^ (_isLongPropertyID ? 0x10000 : 0);
        }

        public override string ToString() {
            return _name;
        }
    }
}
