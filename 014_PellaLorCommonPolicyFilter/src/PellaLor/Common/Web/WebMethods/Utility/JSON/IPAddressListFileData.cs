/*
 * File payload of IP exclusion entries, used for import and export. JSON writing groups the
 * entries through ExIPAddressEntryList under "Data" beside "Filename" and "MimeType". Reading
 * flattens that group back into the content array. Create builds an instance from an uploaded text
 * file by parsing each piece of the file.
 */
using System.Collections.Generic;
using System.Web;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Policy.Filter.IPAddress.Datatypes;

namespace PellaLor.Common.Web.WebMethods.Utility.JSON
{
    /// <summary>
    /// file export data
    /// </summary>
    public sealed class IPAddressListFileData : FileDataBase<IExIPAddressEntry>
    {
        public IPAddressListFileData() { }

        internal IPAddressListFileData(IExIPAddressEntry[] content, string filename, string mimetype)
            :
            base(content, filename, mimetype)
        { }

        /// <summary>
        /// The entries are regrouped by kind, so after a round trip through JSON they come back as
        /// addresses, ranges and then domain names.
        /// </summary>
        public override void JsonSerialize(JsonWriter writer)
        {
            JsonWriterExtensions.Serialize(
                writer,
                JsonWriterExtensions.CreateAttributeSerializer(writer, "Data", new ExIPAddressEntryList(_content), true),
                JsonWriterExtensions.CreateAttributeSerializer(writer, "Filename", _filename, true),
                JsonWriterExtensions.CreateAttributeSerializer(writer, "MimeType", _mimetype, true)
            );
        }

        /// <summary>
        /// A missing or null "Data" gives an empty array, so _content is never null after reading,
        /// while the filename and MIME type may stay null.
        /// </summary>
        public override void JsonDeserialize(JsonReader reader)
        {
            ExIPAddressEntryList list = null;
            JsonReaderExtensions.Deserialize(reader,
                                             JsonReaderExtensions.CreateAttributeDeserializer<ExIPAddressEntryList>(reader, "Data", v => { list = v; }, null, true),
                                             JsonReaderExtensions.CreateAttributeDeserializer(reader, "Filename", (string v) => { _filename = v; }, null, true),
                                             JsonReaderExtensions.CreateAttributeDeserializer(reader, "MimeType", (string v) => { _mimetype = v; }, null, true)
                );

            _content = list != null ? list.Entries : new IExIPAddressEntry[0];
        }

        /// <summary>
        /// Accepts any content, including an empty array.
        /// </summary>
        protected override bool ValidateContent()
        {
            return true;
        }

        /// <summary>
        /// Parses each piece returned by SplitContent separately. One piece may yield several
        /// entries, and a piece for which Parse returns null adds nothing without raising an error.
        /// The filename and content type are taken from the uploaded file.
        /// </summary>
        internal static IPAddressListFileData Create(HttpPostedFile file)
        {
            string[] entries = TextFileData.SplitContent(file);

            List<IExIPAddressEntry> parsed_entries = new List<IExIPAddressEntry>();
            foreach (string item in entries)
            {
                var list = ExIPAddressEntryParser.Parse(item);
                if (list != null)
                    parsed_entries.AddRange(list);
            }

            return new IPAddressListFileData(parsed_entries.ToArray(), file.FileName, file.ContentType);
        }
    }
}
