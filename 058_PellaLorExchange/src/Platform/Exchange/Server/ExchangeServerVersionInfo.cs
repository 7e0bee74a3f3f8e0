/*
 * Holds one release record for an Exchange server build and keeps it in normalized form. The full
 * constructor stores the raw name, version, release date, article URL, download URL and required
 * update, then calls SanitizeValues. That method cleans the strings, pads version numbers, picks
 * the product generation from a four-digit year in Name, and derives ServicePackLevel from that
 * generation and Version. The record round-trips through a fixed-order binary format and a
 * named-attribute JSON format. VersionNumber, LongVersionNumber and IsValid are computed from the
 * stored fields on each access.
 */
namespace PellaLor.Exchange.Platform.Exchange.Server
{
    using System;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Text.RegularExpressions;

    using PellaLor.Common;
    using PellaLor.Common.IO.Serialization;
    using PellaLor.Common.IO.Serialization.JSON;

    [Serializable]
    public sealed class ExchangeServerVersionInfo : FastSerializableObject, IJSONSerializableObject
    {
        private const ExchangeServerVersionEnum DEFAULT_EXCHANGESERVERVERSION = ExchangeServerVersionEnum.Unknown;

        /// <summary>
        /// -1 stands for a level not yet derived; constructed records never keep it, because
        /// SanitizeValues sets the level to 0 or higher, but deserialized records keep whatever
        /// value was stored.
        /// </summary>
        private const Int32 DEFAULT_SERVICEPACKLEVEL = -1;

        public ExchangeServerVersionEnum ExchangeServerVersion = DEFAULT_EXCHANGESERVERVERSION;
        
        public Int32 ServicePackLevel = DEFAULT_SERVICEPACKLEVEL;
        
        public String Name;
        
        public String Version;
        
        public DateTime ReleaseDate;

        public String KnowledgeBaseArticleUrl;

        public String DownloadUrl;

        public String RequiredUpdate;

        public ExchangeServerVersionInfo()
        {
        }

        public ExchangeServerVersionInfo(String name, String version, Int32 releaseYear, Int32 releaseMonth)
            : this(name, version, releaseYear, releaseMonth, null, null)
        {
        }

        public ExchangeServerVersionInfo(
            String name, String version, Int32 releaseYear, Int32 releaseMonth, String knowledgeBaseArticleUrl, String downloadUrl)
            : this(name, version, releaseYear, releaseMonth, knowledgeBaseArticleUrl, downloadUrl, null)
        {
        }

        /// <summary>
        /// The release day is always set to 1, so only year and month matter; new DateTime throws
        /// ArgumentOutOfRangeException for a month outside 1 to 12.
        /// </summary>
        public ExchangeServerVersionInfo(
            String name, String version, Int32 releaseYear, Int32 releaseMonth, String knowledgeBaseArticleUrl, String downloadUrl, String requiredUpdate)
            : this(name, version, new DateTime(releaseYear, releaseMonth, 1), knowledgeBaseArticleUrl, downloadUrl, requiredUpdate)
        {
        }

        public ExchangeServerVersionInfo(String name, String version, DateTime releaseDate)
            : this(name, version, releaseDate, null, null)
        {
        }

        public ExchangeServerVersionInfo(String name, String version, DateTime releaseDate, String knowledgeBaseArticleUrl, String downloadUrl)
            : this(name, version, releaseDate, knowledgeBaseArticleUrl, downloadUrl, null)
        {
        }

        /// <summary>
        /// Every other value constructor ends here, so each of them yields a sanitized instance;
        /// the parameterless constructor skips this and leaves fields at their defaults.
        /// </summary>
        public ExchangeServerVersionInfo(String name, String version, DateTime releaseDate, String knowledgeBaseArticleUrl, String downloadUrl, String requiredUpdate)
        {
            this.Name = name;
            this.Version = version;
            this.ReleaseDate = releaseDate;
            this.KnowledgeBaseArticleUrl = knowledgeBaseArticleUrl;
            this.DownloadUrl = downloadUrl;
            this.RequiredUpdate = requiredUpdate;

            // Must run after all fields are assigned, because it reads Name, Version and
            // RequiredUpdate and may rewrite Version.
            this.SanitizeValues();
        }

        /// <summary>
        /// Leaves every field at its initializer value; nothing is read from info here.
        /// </summary>
        private ExchangeServerVersionInfo(SerializationInfo info, StreamingContext context)
        {
        }

        /// <summary>
        /// Writes fields in a fixed order that DeserializeObjectData reads back in exactly the same
        /// order, with the generation stored as a single byte, so reordering or changing a type on
        /// one side breaks every stored record.
        /// </summary>
        public override void SerializeObjectData(SerializationWriter writer)
        {
            BinaryWriter binaryWriter = writer;

            binaryWriter.Write((Byte)this.ExchangeServerVersion);
            binaryWriter.Write(this.Name);
            binaryWriter.Write(this.Version);
            // BinaryWriter has no DateTime overload, so the date goes through
            // SerializationWriter's own Write, paired with ReadDateTime on the reading side.
            writer.Write(this.ReleaseDate);
            binaryWriter.Write(this.KnowledgeBaseArticleUrl);
            binaryWriter.Write(this.DownloadUrl);
            binaryWriter.Write(this.ServicePackLevel);
            binaryWriter.Write(this.RequiredUpdate);
        }

        /// <summary>
        /// Does not call SanitizeValues, so values are taken as stored, ServicePackLevel included,
        /// rather than re-derived from Name and Version.
        /// </summary>
        public override void DeserializeObjectData(SerializationReader reader)
        {
            BinaryReader binaryReader = reader;

            // The byte is cast straight back to the enum with no range check, so a byte outside
            // the defined members yields an unnamed enum value.
            this.ExchangeServerVersion = (ExchangeServerVersionEnum)binaryReader.ReadByte();
            this.Name = binaryReader.ReadString();
            this.Version = binaryReader.ReadString();
            this.ReleaseDate = reader.ReadDateTime();
            this.KnowledgeBaseArticleUrl = binaryReader.ReadString();
            this.DownloadUrl = binaryReader.ReadString();
            this.ServicePackLevel = binaryReader.ReadInt32();
            this.RequiredUpdate = binaryReader.ReadString();
        }
        
        // JSON

        public void JsonSerialize(JsonWriter writer)
        {
            // Writes each field as a named attribute, with the generation as its numeric byte
            // value, which JsonDeserialize casts back to the enum.
            writer.Serialize(
                writer.CreateAttributeSerializer("ExchangeServerVersion", (Byte)this.ExchangeServerVersion),
                writer.CreateAttributeSerializer("Name", this.Name),
                writer.CreateAttributeSerializer("Version", this.Version),
                writer.CreateAttributeSerializer("ReleaseDate", this.ReleaseDate),
                writer.CreateAttributeSerializer("KnowledgeBaseArticleUrl", this.KnowledgeBaseArticleUrl),
                writer.CreateAttributeSerializer("DownloadUrl", this.DownloadUrl),
                writer.CreateAttributeSerializer("ServicePackLevel", this.ServicePackLevel),
                writer.CreateAttributeSerializer("RequiredUpdate", this.RequiredUpdate));
        }

        public void JsonDeserialize(JsonReader reader)
        {
            // Sets fields through one setter per attribute name and does not re-run
            // SanitizeValues; the generation and ServicePackLevel deserializers also take a third
            // argument, 1 and DEFAULT_SERVICEPACKLEVEL.
            reader.Deserialize(
                reader.CreateAttributeDeserializer("ExchangeServerVersion", (Byte v) => this.ExchangeServerVersion = (ExchangeServerVersionEnum)v, (Byte)1),
                reader.CreateAttributeDeserializer("Name", (String v) => this.Name = v),
                reader.CreateAttributeDeserializer("Version", (String v) => this.Version = v),
                reader.CreateAttributeDeserializer("ReleaseDate", (DateTime v) => this.ReleaseDate = v),
                reader.CreateAttributeDeserializer("KnowledgeBaseArticleUrl", (String v) => this.KnowledgeBaseArticleUrl = v),
                reader.CreateAttributeDeserializer("DownloadUrl", (String v) => this.DownloadUrl = v),
                reader.CreateAttributeDeserializer("ServicePackLevel", (Int32 v) => this.ServicePackLevel = v, DEFAULT_SERVICEPACKLEVEL),
                reader.CreateAttributeDeserializer("RequiredUpdate", (String v) => this.RequiredUpdate = v));
        }

        // Methods functions as properties to access on-the-fly calculations.

        public Int64 LongVersionNumber
        {
            get
            {
                // Formats VersionNumber rather than Version, so the special value "0" reaches
                // Conversion as 0.0.0.0.
                return Conversion.ConvertVersionNumberToLong(this.VersionNumber.ToString());
            }
        }

        public Version VersionNumber
        {
            get
            {
                return this.Version != "0" ? new Version(this.Version) : new Version(0, 0, 0, 0);
            }
        }
        
        public Boolean IsValid
        {
            get
            {
                // A record is valid only with a non-empty Name and Version and a release date
                // other than DateTime.MinValue, which is what the parameterless constructor
                // leaves. The last check compares the parsed VersionNumber text, so it does not
                // depend on how Version was spelled.
                return
                    !String.IsNullOrEmpty(this.Name)
                    && !String.IsNullOrEmpty(this.Version)
                    && this.ReleaseDate != DateTime.MinValue

                    // We specifically do not want our own test strings to show up in the UI.
                    // In production this should never happen thank GOD.
                    && this.Version != "6.5.7683"
                    && this.Version != "6.5.7683.0"
                    && this.VersionNumber.ToString() != "14.3.266.2";
            }
        }

        /// <summary>
        /// Order matters: Name must be cleaned before the year regex runs on it, and Version before
        /// the service pack switch compares it to exact build strings.
        /// </summary>
        public void SanitizeValues()
        {
            this.Name = SanitizeString(this.Name);
            this.Version = SanitizeVersionNumber(this.Version);

            // If this is null or empty we want that preserved.

            if (!String.IsNullOrEmpty(this.RequiredUpdate))
            {
                this.RequiredUpdate = SanitizeVersionNumber(this.RequiredUpdate);
            }
            
            this.KnowledgeBaseArticleUrl = SanitizeKnowledgeBaseArticleUrl(this.KnowledgeBaseArticleUrl);

            // The lazy prefix makes group 1 the first run of four digits in Name, e.g. "Exchange
            // Server 2010 SP3" gives 2010; a name with no four-digit run, or an unlisted year,
            // leaves ExchangeServerVersion unchanged.
            Regex getGeneration = new Regex(
                ".*?([0-9]{4}).*",
                RegexOptions.Compiled | RegexOptions.Singleline);

            Match genMatch = getGeneration.Match(this.Name);

            if (genMatch.Success)
            {
                switch (genMatch.Groups[1].Value)
                {
                    case "2000":
                        this.ExchangeServerVersion = ExchangeServerVersionEnum.Exchange2000;
                        break;
                    case "2003":
                        this.ExchangeServerVersion = ExchangeServerVersionEnum.Exchange2003;
                        break;
                    case "2007":
                        this.ExchangeServerVersion = ExchangeServerVersionEnum.Exchange2007;
                        break;
                    case "2010":
                        this.ExchangeServerVersion = ExchangeServerVersionEnum.Exchange2010;
                        break;
                    case "2013":
                        this.ExchangeServerVersion = ExchangeServerVersionEnum.Exchange2013;
                        break;
                    case "2016":
                        this.ExchangeServerVersion = ExchangeServerVersionEnum.Exchange2016;
                        break;
                    case "2019":
                        this.ExchangeServerVersion = ExchangeServerVersionEnum.Exchange2019;
                        break;
                }
            }

            // Reset before the generation switch, so Unknown, Exchange 2016 and Exchange 2019 all
            // end at 0, and Exchange 2013 ends at 0 unless the build check raises it.
            this.ServicePackLevel = 0;

            switch (this.ExchangeServerVersion)
            {
                case ExchangeServerVersionEnum.Exchange2000:
                    // Known builds map to their service pack; any other build counts as the latest
                    // one listed, 3 here and 2 for Exchange 2003.
                    switch (this.Version)
                    {
                        case "6.0.4417.0":
                            this.ServicePackLevel = 0;
                            return;
                        case "6.0.4712.0":
                            this.ServicePackLevel = 1;
                            return;
                        case "6.0.5762.0":
                            this.ServicePackLevel = 2;
                            return;
                        case "6.0.6249.0":
                            this.ServicePackLevel = 3;
                            return;
                        default:
                            this.ServicePackLevel = 3;
                            return;
                    }

                case ExchangeServerVersionEnum.Exchange2003:
                    switch (this.Version)
                    {
                        case "6.5.6944.0":
                            this.ServicePackLevel = 0;
                            return;
                        case "6.5.7226.0":
                            this.ServicePackLevel = 1;
                            return;
                        case "6.5.7638.0":
                            this.ServicePackLevel = 2;
                            return;
                        default:
                            this.ServicePackLevel = 2;
                            return;
                    }

                case ExchangeServerVersionEnum.Exchange2007:
                case ExchangeServerVersionEnum.Exchange2010:

                    // Ugly work-around because Microsoft didn't bother documenting 14.3.328.5 as "great"...
                    switch (this.Version)
                    {
                        case "14.3.328.5":
                            this.Version = "14.2.328.5";
                            this.ServicePackLevel = 2;
                            return;
                    }

                    // Exchange 2007 and 2010 HAS the Major.Minor.Build.Revision Version schema.
                    this.ServicePackLevel = this.VersionNumber.Minor;
                    return;
                    
                case ExchangeServerVersionEnum.Exchange2013:
                    
                    // For 2013 we just check if it's a CU1 or not.
                    if (this.VersionNumber.Build >= 847)
                    {
                        this.ServicePackLevel = 1;
                    }

                    return;

                case ExchangeServerVersionEnum.Exchange2016:
                case ExchangeServerVersionEnum.Exchange2019:
                    // Because of hybrid compatibility, we won't use CU subscripts. We'll only concern
                    // about the major version.
                    this.ServicePackLevel = 0;
                    return;

                // Returns with ServicePackLevel at 0 from the reset above.
                case ExchangeServerVersionEnum.Unknown:
                default:
                    return;
            }
        }

        /// <summary>
        /// Returns null for null input. Otherwise the result has passed through SanitizeString, has
        /// lost everything up to and including the first "edit.aspx" (matched case-insensitively),
        /// and has any support-site "?kbid=N" query, with or without a slash before it, rewritten
        /// into a "/kb/N" path.
        /// </summary>
        public static String SanitizeKnowledgeBaseArticleUrl(String url)
        {
            // Because we need to maintain some special logick in this method, and also due to the fact
            // that sanitizing a null value doesn't matter since we won't store null values in our packages,
            // we have to exit if the url is null.
            
            if (url == null)
            {
                return null;
            }

            url = SanitizeString(url);

            Int32 index = url.IndexOf("edit.aspx", StringComparison.InvariantCultureIgnoreCase);

            if (index != -1)
            {
                // 9 is the length of "edit.aspx", so only the text after the marker is kept and
                // nothing before it survives.
                url = url.Substring(index + 9);
            }

            Regex kbidReplace = new Regex(
                @"(http[s]?://support.microsoft.com)[/]?\?kbid=([0-9]+)",
                RegexOptions.CultureInvariant | RegexOptions.Multiline);

            // $1 keeps the scheme and host as matched and $2 keeps the digits, so only the query
            // form changes.
            url = kbidReplace.Replace(url, "$1/kb/$2");
            
            return url;
        }

        // Private methods by their nature can rely on assumptions that has been verified.
        // So it's always safe to call in here if you have sanitized your values.

        private String SanitizeVersionNumber(String versionNumber)
        {
            versionNumber = SanitizeString(versionNumber);

            Int32 numberSeparators = 0;

            foreach (Char c in versionNumber)
            {
                if (c == '.')
                {
                    numberSeparators++;
                }
            }

            // The loop is only entered with fewer than three separators, so its equality test at
            // the end is always reached.
            if (numberSeparators < 3)
            {
                StringBuilder newVersion = new StringBuilder(versionNumber.Length + 10);
                newVersion.Append(versionNumber);

                do
                {
                    newVersion.Append(".0");
                    numberSeparators++;
                } while (numberSeparators != 3);

                versionNumber = newVersion.ToString();
            }

            // The final text comes from converting to a long and back through Conversion, so the
            // stored form is whatever ConvertLongToVersionNumber produces.
            return Conversion.ConvertLongToVersionNumber(Conversion.ConvertVersionNumberToLong(versionNumber));
        }

        /// <summary>
        /// Keeps only characters from 32 to 127, DEL included, and collapses runs of spaces to one.
        /// Because previousChar starts as a space, leading spaces are dropped, while a single
        /// trailing space stays. Tabs and line breaks are removed without leaving a space, so a tab
        /// between A and B yields "AB", and "  A  B" becomes "A B".
        /// </summary>
        private static String SanitizeString(String str)
        {
            if (str != null)
            {
                // Remove all strings that are non-ascii (meaning only by 32-127).

                StringBuilder sb = new StringBuilder(str.Length);
                Char previousChar = ' ';

                foreach (Char c in str)
                {
                    if (c >= 32 && c <= 127)
                    {
                        // We also wont append to undounds spaces. We append from the first space and forward even if
                        // next time it's not a space. This is so we wont mix thigns up and cut off too early.
                        if (c != ' ' || (c == ' ' && previousChar != ' '))
                        {
                            sb.Append(c);

                            // previousChar only advances on appended characters, so a skipped
                            // non-ASCII character between two spaces does not keep them apart, and
                            // they collapse to one.
                            previousChar = c;
                        }
                    }
                }

                return sb.ToString();
            }

            return null;
        }

        /// <summary>
        /// Every invalid record, including the test builds excluded by IsValid, prints the same
        /// fixed text; the date uses the current culture's default DateTime format.
        /// </summary>
        public override String ToString()
        {
            if (this.IsValid)
            {
                return this.Name + " : " + this.Version + " : " + this.ReleaseDate;
            }

            return "Not valid";
        }
    }
}
