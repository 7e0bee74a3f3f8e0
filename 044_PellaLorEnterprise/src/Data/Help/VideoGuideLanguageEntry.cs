/*
 * Holds one language variant of a video guide: its title, description, URL, thumbnail, keywords,
 * LCID and length in seconds. An instance is built from an XML settings node by
 * CreateFromGlobalMasterServiceSettings, from the binary SerializationReader path, or from JSON.
 * The binary callbacks write and read the fields in one fixed order tied to VERSION. The JSON
 * methods use named attributes instead. The XML factory trims text values and rejects any entry
 * that lacks a title, URL or thumbnail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Enterprise.Data.Help
{
    [Serializable]
    public sealed class VideoGuideLanguageEntry : Settings, IJSONSerializableObject
    {
        /// <summary>
        /// DeserializeObjectDataCallback reads fields only when the stored version equals this
        /// value. Data written under any other version is skipped, and the fields keep their
        /// current values.
        /// </summary>
        private const uint VERSION = 1;

        private const int DEFAULT_LCID = 2057; //en-gb
        /// <summary>
        /// This value is kept when LengthInSeconds is absent, blank or not an integer, and it is
        /// also the binary and JSON default.
        /// </summary>
        private const int DEFAULT_LENGTH_IN_SECONDS = -1;

        private string _title; //required
        private string _description;
        private string _url; //required
        private string _thumbnailUrl; //required
        private string[] _keywords;
        private int _lcid = DEFAULT_LCID;
        private int _lengthInSeconds = DEFAULT_LENGTH_IN_SECONDS;

        public VideoGuideLanguageEntry() { }
        public VideoGuideLanguageEntry(SerializationReader reader) : base(reader) { }

        private VideoGuideLanguageEntry(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Every text field is trimmed, and text that is blank after trimming counts as missing.
        /// For example, a Title of "  Intro  " becomes "Intro", while a Title of "   " leaves the
        /// title null and the factory returns null.
        /// </summary>
        internal static VideoGuideLanguageEntry CreateFromGlobalMasterServiceSettings(XmlNode parent)
        {
            VideoGuideLanguageEntry result = new VideoGuideLanguageEntry();

            XmlNode node = parent.SelectSingleNode("LCID");
            int lcid;
            // int.TryParse with default styles accepts surrounding whitespace, so " 1031 " parses.
            // Unparseable text keeps the 2057 default.
            if (node != null && int.TryParse(node.InnerText, out lcid))
                result._lcid = lcid;

            node = parent.SelectSingleNode("Title");
            if (node != null)
            {
                string str = node.InnerText;
                if (!string.IsNullOrEmpty(str))
                {
                    str = str.Trim();
                    if (str.Length != 0)
                        result._title = str;
                }
            }

            node = parent.SelectSingleNode("Description");
            if (node != null)
            {
                string str = node.InnerText;
                if (!string.IsNullOrEmpty(str))
                {
                    str = str.Trim();
                    if (str.Length != 0)
                        result._description = str;
                }
            }

            // Blank keywords are dropped. If none remain, _keywords stays null rather than
            // becoming an empty array.
            XmlNodeList nodeList = parent.SelectNodes("Keywords/Keyword");
            if (nodeList != null)
            {
                List<string> keywords = new List<string>();
                foreach (XmlNode n in nodeList)
                {
                    string str = n.InnerText;
                    if (!string.IsNullOrEmpty(str))
                    {
                        str = str.Trim();
                        if (str.Length != 0)
                            keywords.Add(str);
                    }
                }
                if (keywords.Count != 0)
                    result._keywords = keywords.ToArray();
            }

            node = parent.SelectSingleNode("Url");
            if (node != null)
            {
                string str = node.InnerText;
                if (!string.IsNullOrEmpty(str))
                {
                    str = str.Trim();
                    if (str.Length != 0)
                        result._url = str;
                }
            }

            node = parent.SelectSingleNode("Thumbnail");
            if (node != null)
            {
                string str = node.InnerText;
                if (!string.IsNullOrEmpty(str))
                {
                    str = str.Trim();
                    if (str.Length != 0)
                        result._thumbnailUrl = str;
                }
            }
            
            node = parent.SelectSingleNode("LengthInSeconds");
            if (node != null)
            {
                string str = node.InnerText;
                if (!string.IsNullOrEmpty(str))
                {
                    str = str.Trim();
                    if (str.Length != 0)
                        if (!int.TryParse(str, out result._lengthInSeconds))
                            result._lengthInSeconds = DEFAULT_LENGTH_IN_SECONDS;
                }
            }

            // Description, keywords, LCID and length are optional; only these three fields decide
            // whether the entry is kept.
            if (string.IsNullOrEmpty(result._url) || string.IsNullOrEmpty(result._thumbnailUrl) || string.IsNullOrEmpty(result._title))
                return null;

            return result;
        }

        /// <summary>
        /// Reads must follow exactly the order used by SerializeObjectDataCallback. Keywords are
        /// stored as a count followed by that many strings; for example, ["a","b"] is stored as 2,
        /// "a", "b".
        /// </summary>
        public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
        {
            if (version == VERSION)
            {
                _lcid = reader.ReadInt32(DEFAULT_LCID);
                _title = reader.ReadString(null);
                // Unlike title, these strings pass their current field value as the fallback
                // rather than null.
                _description = reader.ReadString(_description);
                _url = reader.ReadString(_url);
                _thumbnailUrl = reader.ReadString(_thumbnailUrl);
                _lengthInSeconds = reader.ReadInt32(DEFAULT_LENGTH_IN_SECONDS);
                int length = reader.ReadInt32(0);
                // A count of 0 restores null, matching the writer, which stores a null array as
                // count 0.
                _keywords = length == 0? null : new string[length];
                for (int i = 0; i != length; ++i)
                    _keywords[i] = reader.ReadString(String.Empty);
            }
        }

        public override void SerializeObjectDataCallback(SerializationWriter writer)
        {
            writer.Write(_lcid);
            writer.Write(_title);
            writer.Write(_description);
            writer.Write(_url);
            writer.Write(_thumbnailUrl);
            writer.Write(_lengthInSeconds);
            // Both a null array and an empty array are written as count 0, so both read back as
            // null.
            int length = _keywords == null? 0 : _keywords.Length;
            writer.Write(length);
            for (int i = 0; i != length; ++i)
                writer.Write(_keywords[i]);
        }

        #region IJSONSerializableObject Members

        public void JsonSerialize(JsonWriter writer)
        {
            // The thumbnail goes under the JSON key "ThumbnailUrl", although the XML element read
            // by the factory is "Thumbnail".
            writer.Serialize(
                writer.CreateAttributeSerializer("LCID", _lcid, true),
                writer.CreateAttributeSerializer("Title", _title, true),
                writer.CreateAttributeSerializer("Description", _description, true),
                writer.CreateAttributeSerializer("Url", _url, true),
                writer.CreateAttributeSerializer("ThumbnailUrl", _thumbnailUrl, true),
                writer.CreateAttributeSerializer("Keywords", _keywords, true),
                writer.CreateAttributeSerializer("LengthInSeconds", _lengthInSeconds, true)
                );
        }

        public void JsonDeserialize(JsonReader reader)
        {
            // The fallback values passed here match the field initializers: 2057 for LCID, -1 for
            // length, and null for the strings and keywords.
            reader.Deserialize(
                reader.CreateAttributeDeserializer<int>("LCID", v => { _lcid = v; }, DEFAULT_LCID, true),
                reader.CreateAttributeDeserializer<string>("Title", v => { _title = v; }, null, true),
                reader.CreateAttributeDeserializer<string>("Description", v => { _description = v; }, null, true),
                reader.CreateAttributeDeserializer<string>("Url", v => { _url = v; }, null, true),
                reader.CreateAttributeDeserializer<string>("ThumbnailUrl", v => { _thumbnailUrl = v; }, null, true),
                reader.CreateAttributeDeserializer<string>("Keywords", v => { _keywords = v; }, (string[])null, true),
                reader.CreateAttributeDeserializer<int>("LengthInSeconds", v => { _lengthInSeconds = v; }, DEFAULT_LENGTH_IN_SECONDS, true)
                );
        }

        #endregion

        public override uint Version { get { return VERSION; } }

        public int LCID { get { return _lcid; } }

        public string Title { get { return _title; } }

        public string Description { get { return _description; } }

        public string[] Keywords { get { return _keywords; } }

        public string Url { get { return _url; } }

        public string ThumbnailUrl { get { return _thumbnailUrl; } }

        public int LengthInSeconds { get { return _lengthInSeconds; } }
    }
}
