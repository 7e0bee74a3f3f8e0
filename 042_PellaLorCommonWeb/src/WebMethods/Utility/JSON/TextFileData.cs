using System;
using System.IO;
using System.Linq;
using System.Web;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Common.Web.WebMethods.Utility.JSON
{
    /// <summary>
    /// Wrapper class around text data.
    /// </summary>
    public sealed class TextFileData : FileDataBase<string>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TextFileData"/> class.
        /// </summary>
        public TextFileData()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextFileData"/> class.
        /// </summary>
        /// <param name="content">The content, which is assigned to <see cref="P:PellaLor.Common.Web.WebMethods.Utility.JSON.FileDataBase`1.Content"/>.</param>
        /// <param name="filename">The filename, which is assigned to <see cref="P:PellaLor.Common.Web.WebMethods.Utility.JSON.FileDataBase`1.Filename"/>.</param>
        /// <param name="mimetype">The mimetype, which is assigned to <see cref="P:PellaLor.Common.Web.WebMethods.Utility.JSON.FileDataBase`1.MimeType"/>.</param>
        internal TextFileData(string[] content, string filename, string mimetype)
            : base(content, filename, mimetype)
        {
        }

        /// <summary>
        /// This method is marked to be reserved and should not be used by the caller.
        /// This method is to be implemented by the target type to synchronize
        /// the instance's data.
        /// The implementing type is expected to use the passed writer to set
        /// JSON attribute value pairs.
        /// </summary>
        /// <param name="writer">JSON data writer.</param>
        public override void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize(writer.CreateAttributeSerializer("Data", _content, true),
                             writer.CreateAttributeSerializer("Filename", _filename, true),
                             writer.CreateAttributeSerializer("MimeType", _mimetype, true));
        }

        /// <summary>
        /// This method is marked to be reserved and should not be used by the caller.
        /// This method is to be implemented by the target type to deserialize
        /// the data from the JSON object content.
        /// The implementing type is expected to use the passed reader to retrieve
        /// the values passed.
        /// </summary>
        /// <param name="reader">JSON data reader.</param>
        public override void JsonDeserialize(JsonReader reader)
        {
            // A missing "Data" attribute falls back to an empty array, so _content is never null
            // after deserializing; filename and mime type may be null.
            reader.Deserialize(reader.CreateAttributeDeserializer<string>("Data", v => _content = v, new string[] { }, true),
                               reader.CreateAttributeDeserializer<string>("Filename", v => _filename = v, allowedToBeNull: true),
                               reader.CreateAttributeDeserializer<string>("MimeType", v => _mimetype = v, allowedToBeNull: true));
        }

        #region IHttpHandlerAssignable
        /// <summary>
        /// Validates the contents of the object's data.
        /// </summary>
        /// <returns>
        /// Gets a value indicating whether the validation succeeded.
        /// </returns>
        protected override bool ValidateContent()
        {
            // An entry that is null or empty fails validation; an empty content array passes.
            foreach (string line in _content)
            {
                if (String.IsNullOrEmpty(line))
                {
                    return false;
                }
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Splits the content from <paramref name="file"/>.
        /// </summary>
        /// <param name="file">The file to split content from.</param>
        /// <returns>An array of strings.</returns>
        public static string[] SplitContent(HttpPostedFile file)
        {
            // The reader detects encoding from a byte order mark; without one the default encoding
            // is used. The whole file is read into memory so it can be scanned once for delimiters
            // and then split.
            using (StreamReader reader = new StreamReader(file.InputStream, true))
            {
                string contents = reader.ReadToEnd();

                using (StringReader contentReader = new StringReader(contents))
                {
                    // Order matters: indexes 0..4 are the counters below, and the winning entry is
                    // split on as a set of characters, so "\r\n" splits on both '\r' and '\n'.
                    string[] delimiters = new[] { ";", ",", "\n", "\r", "\r\n" };

                    int[] delimiterCounts = new int[delimiters.Length];

                    // A quote opens a quoted field only at the start of a field (newLine is true);
                    // delimiters inside quotes are not counted.
                    bool isString = false;
                    bool newLine = true;
                    bool isDone = false;

                    while (!isDone)
                    {
                        int c = contentReader.Read();

                        switch (c)
                        {
                            case '"':
                                if (isString)
                                {
                                    // A doubled quote inside a quoted field is an escaped quote
                                    // and does not close the field.
                                    if (contentReader.Peek() == '"')
                                    {
                                        contentReader.Read();
                                    }
                                    else
                                    {
                                        isString = false;
                                    }
                                }
                                else
                                {
                                    isString = newLine;
                                }
                                break;
                            case ';':
                            case ',':
                            case '\n':
                                if (isString)
                                {
                                    break;
                                }

                                switch (c)
                                {
                                    case ';':
                                        delimiterCounts[0]++;
                                        break;
                                    case ',':
                                        delimiterCounts[1]++;
                                        break;
                                    case '\n':
                                        delimiterCounts[2]++;
                                        break;
                                }
                                newLine = true;
                                break;
                            case '\r':
                                if (isString)
                                {
                                    break;
                                }

                                // A "\r\n" pair counts once as index 4, not as '\r' plus '\n'.
                                if (contentReader.Peek() == '\n')
                                {
                                    delimiterCounts[4]++;

                                    // consume the \n character
                                    contentReader.Read();
                                }
                                else
                                {
                                    delimiterCounts[3]++;
                                }
                                newLine = true;

                                break;
                            case -1:
                                isDone = true;
                                break;
                            default:
                                if (newLine)
                                {
                                    newLine = false;
                                }
                                break;
                        }
                    }

                    // Ties keep the earlier delimiter, so an input with no delimiters at all
                    // splits on ';' and returns the whole text as one entry, or none if it is
                    // empty.
                    int maxDelimiterIndex = 0;
                    for (int index = 1, count = delimiterCounts.Length; index != count; index++)
                    {
                        if (delimiterCounts[maxDelimiterIndex] < delimiterCounts[index])
                        {
                            maxDelimiterIndex = index;
                        }
                    }

                    // Quotes only affect counting; the split itself ignores them, so a delimiter
                    // inside quotes still splits. Empty entries, for example from blank lines, are
                    // dropped.
                    return contents.Split(delimiters[maxDelimiterIndex].ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                }
            }
        }

        /// <summary>
        /// Creates a <see cref="TextFileData"/> object from an UploadFile.
        /// </summary>
        /// <param name="file">File to convert.</param>
        /// <returns>An initialized <see cref="WebMethods.Utility.JSON.TextFileData"/> object.</returns>
        public static TextFileData Create(HttpPostedFile file)
        {
            // The content is split before the instance is built, so the file stream is read to its
            // end here.
            return new TextFileData(SplitContent(file), file.FileName, file.ContentType);
        }
    }
}
