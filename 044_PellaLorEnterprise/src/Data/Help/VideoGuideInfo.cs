using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;

using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Enterprise.Data.Help
{
    /// <summary>
    /// Class containing information about a specific video guide / subject.
    /// </summary>
    [Serializable()]
    public sealed class VideoGuideInfo : Settings, IJSONSerializableObject
    {
        const int DEFAULT_ORDER = 0;
        const int DEFAULT_WIDTH = 1024;
        const int DEFAULT_HEIGHT = 768;
        const int DEFAULT_AREA_ID = 0;
        const string DEFAULT_MINIMUM_PRODUCT_VERSION = "0.0.0.0";
        /// <summary>
        /// Missing or blank version bounds fall back to this wide range.
        /// </summary>
        const string DEFAULT_MAXIMUM_PRODUCT_VERSION = "9.9.9.9";

        const uint VERSION = 1;

        int _order = DEFAULT_ORDER;
        int _width = DEFAULT_WIDTH;
        int _height = DEFAULT_HEIGHT;
        /// <summary>
        /// DEFAULT_AREA_ID is 0 here, so it only sets the initial capacity; both lists start empty.
        /// </summary>
        List<int> _areaIDList = new List<int>(DEFAULT_AREA_ID);
        List<VideoGuideLanguageEntry> _entryList = new List<VideoGuideLanguageEntry>(DEFAULT_AREA_ID);

        /// <summary>
        /// Default constructor.
        /// </summary>
        public VideoGuideInfo()
        {
        }

        /// <summary>
        /// Constructor taking a reader as parameter.
        /// </summary>
        /// <param name="reader">Reader used for construction.</param>
        public VideoGuideInfo(SerializationReader reader) : base(reader)
        {
        }

        /// <summary>
        /// Constructor taking a serialization info object and a streaming context as parameters.
        /// </summary>
        /// <param name="info">Serialized info.</param>
        /// <param name="context">Serialization context.</param>
        VideoGuideInfo(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Creates e new instance from a given XML node from the GlobalMasterService class globally cached XML document.
        /// </summary>
        /// <param name="parent">XML node to create object from.</param>
        internal static VideoGuideInfo CreateFromGlobalMasterServiceSettings(XmlNode parent)
        {
            // The minimum/maximum versions must be defined.
            string minVersionString = DEFAULT_MINIMUM_PRODUCT_VERSION;
            // Whitespace-only text is trimmed to empty and also keeps the default.
            string maxVersionString = DEFAULT_MAXIMUM_PRODUCT_VERSION;

            XmlNode node = parent.SelectSingleNode("MinProductVersion");

            if (node != null)
            {
                string versionString = node.InnerText;

                if (!string.IsNullOrEmpty(versionString))
                {
                    versionString = versionString.Trim();

                    if (versionString.Length != 0)
                    {
                        minVersionString = versionString;
                    }
                }
            }

            node = parent.SelectSingleNode("MaxProductVersion");

            if (node != null)
            {
                string versionString = node.InnerText;

                if (!string.IsNullOrEmpty(versionString))
                {
                    versionString = versionString.Trim();

                    if (versionString.Length != 0)
                    {
                        maxVersionString = versionString;
                    }
                }
            }

            // The entry applies only when min <= product version <= max, compared as numbers
            // converted from the dotted version strings.
            long productVersionNumber = Conversion.ConvertVersionNumberToLong("5.0.7.6");

            // But it is fine to loose parsing and accept the defaults.
            if (Conversion.ConvertVersionNumberToLong(minVersionString) <= productVersionNumber && Conversion.ConvertVersionNumberToLong(maxVersionString) >= productVersionNumber)
            {
                // Order, Width and Height keep their defaults when a node is missing or not an
                // integer, e.g. a width of "abc" stays 1024.
                VideoGuideInfo info = new VideoGuideInfo();

                node = parent.SelectSingleNode("Order");

                if (node != null)
                {
                    int tempInt;

                    if (Int32.TryParse(node.InnerText, out tempInt))
                    {
                        info._order = tempInt;
                    }
                }

                node = parent.SelectSingleNode("Width");

                if (node != null)
                {
                    int width;

                    if (Int32.TryParse(node.InnerText, out width))
                    {
                        info._width = width;
                    }
                }

                node = parent.SelectSingleNode("Height");

                if (node != null)
                {
                    int height;

                    if (Int32.TryParse(node.InnerText, out height))
                    {
                        info._height = height;
                    }
                }

                // Area IDs that are not integers are skipped, and the rest are stored in ascending
                // order.
                XmlNodeList nodeList = parent.SelectNodes("AreaIDs/ID");

                if (nodeList != null)
                {
                    List<int> areaList = new List<int>();

                    foreach (XmlNode aID in nodeList)
                    {
                        int id;

                        if (Int32.TryParse(aID.InnerText, out id))
                        {
                            areaList.Add(id);
                        }
                    }

                    areaList.Sort();

                    info._areaIDList = areaList;
                }

                nodeList = parent.SelectNodes("Languages/Language");

                if (nodeList != null)
                {
                    foreach (XmlNode langNode in nodeList)
                    {
                        // Languages the entry factory rejects (null) are left out.
                        VideoGuideLanguageEntry newEntry = VideoGuideLanguageEntry.CreateFromGlobalMasterServiceSettings(langNode);

                        if (newEntry != null)
                        {
                            info._entryList.Add(newEntry);
                        }
                    }
                }

                // Load an object, but only if we have at least one area ID and one language defined.
                if (info._entryList.Count != 0 && info._areaIDList.Count != 0)
                {
                    return info;
                }
            }

            // Null means either out of the version range or no usable area ID or language.
            return null;
        }

        #region ISerializableObject Members

        /// <summary>
        /// Deserialize the field specific for this class from a reader.
        /// </summary>
        /// <param name="reader">Reader to deserialize from.</param>
        /// <param name="version">Version of the class. If dependent on version, one can change the behavior.</param>
        public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
        {
            // Any other version leaves every field at its default, with nothing read.
            if (version == 1)
            {
                _order = reader.ReadInt32(DEFAULT_ORDER);
                _width = reader.ReadInt32(DEFAULT_WIDTH);
                _height = reader.ReadInt32(DEFAULT_HEIGHT);

                // The count is read first and sizes the list; the same order as in
                // SerializeObjectDataCallback must be kept.
                int count = reader.ReadInt32(DEFAULT_AREA_ID);
                _areaIDList = new List<int>(count);

                for (int i = 0; i != count; ++i)
                {
                    _areaIDList.Add(reader.ReadInt32(DEFAULT_AREA_ID));
                }

                count = reader.ReadInt32(DEFAULT_AREA_ID);
                _entryList = new List<VideoGuideLanguageEntry>(count);

                for (int i = 0; i != count; ++i)
                {
                    // Entries that deserialize as null or as another type are dropped, so the list
                    // can be shorter than the stored count.
                    VideoGuideLanguageEntry entry = reader.ReadObject(null) as VideoGuideLanguageEntry;

                    if (entry != null)
                    {
                        _entryList.Add(entry);
                    }
                }
            }
        }

        /// <summary>
        /// Serialize the field specific for this class to a writer.
        /// </summary>
        /// <param name="writer">Writer to serialize to.</param>
        public override void SerializeObjectDataCallback(SerializationWriter writer)
        {
            // The version number is written in the base class.

            // Order.
            writer.Write(_order);

            // Width.
            writer.Write(_width);

            // Height.
            writer.Write(_height);

            // Area IDs.
            int listCount = _areaIDList.Count;
            // Count prefix followed by the items; the reader depends on this exact field order:
            // order, width, height, areas, entries.
            writer.Write(listCount);

            for (int i = 0; i != listCount; ++i)
            {
                writer.Write(_areaIDList[i]);
            }

            // Entry list.
            listCount = _entryList.Count;
            writer.Write(listCount);


            for (int i = 0; i != listCount; ++i)
            {
                writer.WriteObject(_entryList[i]);
            }
        }

        /// <summary>
        /// Gets the version of this class.
        /// </summary>
        public override uint Version
        {
            // Raise this value whenever the field layout changes, and give the new layout its own
            // branch in DeserializeObjectDataCallback.
            get { return VERSION; }
        }

        #endregion

        #region IJSONSerializableObject Members

        /// <summary>
        /// Serializes this object as JSON.
        /// </summary>
        /// <param name="writer">Writer to use for serialization.</param>
        public void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize(writer.CreateAttributeSerializer("Order", _order), writer.CreateAttributeSerializer("Width", _width), writer.CreateAttributeSerializer("Height", _height), writer.CreateAttributeSerializer("AreaIDs", _areaIDList), writer.CreateAttributeSerializer("Languages", _entryList));
        }

        /// <summary>
        /// Deserializes this object from a JSON reader.
        /// </summary>
        /// <param name="reader">Reader to use for deserialization.</param>
        public void JsonDeserialize(JsonReader reader)
        {
            reader.Deserialize(reader.CreateAttributeDeserializer("Order", v => _order = v, DEFAULT_ORDER), reader.CreateAttributeDeserializer("Width", v => _width = v, DEFAULT_WIDTH), reader.CreateAttributeDeserializer("Height", v => _height = v, DEFAULT_HEIGHT), reader.CreateAttributeDeserializer<int>("AreaIDs", v => _areaIDList = v, null), reader.CreateAttributeDeserializer<VideoGuideLanguageEntry>("Languages", v => _entryList = v, null));

            // Missing JSON arrays give null, so they are replaced with empty lists and the
            // properties never return null.
            if (_areaIDList == null)
            {
                _areaIDList = new List<int>();
            }

            if (_entryList == null)
            {
                _entryList = new List<VideoGuideLanguageEntry>();
            }
        }

        #endregion

        /// <summary>
        /// Gets the order.
        /// </summary>
        public int Order
        {
            get { return _order; }
        }

        /// <summary>
        /// Gets the display width.
        /// </summary>
        public int Width
        {
            get { return _width; }
        }

        /// <summary>
        /// Gets the display height.
        /// </summary>
        public int Height
        {
            get { return _height; }
        }

        /// <summary>
        /// Gets the associated area IDs.
        /// </summary>
        public List<int> AreaIDs
        {
            // The live list is returned, so callers that change it change this object.
            get { return _areaIDList; }
        }

        /// <summary>
        /// Gets the available languages and the main language URL for this video guide.
        /// </summary>
        public List<VideoGuideLanguageEntry> Languages
        {
            get { return _entryList; }
        }
    }

    /// <summary>
    /// A fast serializable list of video guide info objects.
    /// </summary>
    [Serializable()]
    public sealed class EnterpriseVideoGuideList : FastSerializableList<VideoGuideInfo>
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public EnterpriseVideoGuideList()
        {
        }

        /// <summary>
        /// Constructor taking a capacity parameter.
        /// </summary>
        /// <param name="capacity">Parameter capacity of instance.</param>
        public EnterpriseVideoGuideList(int capacity)
            : base(capacity)
        {
        }

        /// <summary>
        /// Constructor taking a serialization info object and a streaming context as parameters.
        /// </summary>
        /// <param name="info">Serialized info.</param>
        /// <param name="context">Serialization context.</param>
        EnterpriseVideoGuideList(SerializationInfo info, StreamingContext context) 
            : base(info, context)
        {
        }
    }
}
