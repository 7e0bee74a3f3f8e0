using System;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1.Client;
using PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.Common.Policy.Filter.Language
{

    /// <summary>
    /// Language-rule specific settings, which is common for system wide and individual user settings.
    /// </summary>
    [Serializable]
    public class LanguageFilterSettings : Data.Settings, IMailFilterSettings, IMailFilterProcessingResultCacheKeyBuilderParticipant
    {

        #region CONSTRUCTORS

        /// <summary>
        /// The default constructor.
        /// </summary>
        public LanguageFilterSettings()
        {
        }

        /// <summary>
        /// The <see cref="ICloneable"/> constructor.
        /// </summary>
        /// <param name="clone">The setting to clone.</param>
        protected LanguageFilterSettings(LanguageFilterSettings clone)
        {
            // A value copy, since the state is a byte; the two arrays go through
            // CloneableHelper.Clone so the copy can be edited independently, as Clone promises.
            this._filterState = clone._filterState;
            this._languageIDs = CloneableHelper.Clone(clone._languageIDs);
            this._supportedLanguages = CloneableHelper.Clone(clone._supportedLanguages);
        }

        /// <summary>
        /// The <see cref="ISerializable"/> constructor.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        protected LanguageFilterSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion

        #region CONSTANTS

        /// <summary>
        /// Written as the stream version by the serializer. Raise it whenever
        /// SerializeObjectDataCallback changes, and add a matching case in
        /// DeserializeObjectDataCallback so older streams still load.
        /// </summary>
        private const uint VERSION = 3;

        /// <summary>
        /// The default skips the selected languages. With an empty language list that handles all
        /// mail, whereas the other mode would handle none.
        /// </summary>
        internal const byte DEFAULT_FILTER_STATE = FILTER_STATE_DONT_PROCESS_SELECTED_LANGUAGES;
        /// <summary>
        /// These values are persisted in both binary and JSON form and accepted from the toolbar as
        /// digits, so their numbers must not change.
        /// </summary>
        internal const byte FILTER_STATE_ONLY_PROCESS_SELECTED_LANGUAGES = 0;
        internal const byte FILTER_STATE_DONT_PROCESS_SELECTED_LANGUAGES = 1;
        /// <summary>
        /// The names the filter's administration control gives the two filter states.
        /// </summary>
        internal const byte OnlyTheseLanguages = FILTER_STATE_ONLY_PROCESS_SELECTED_LANGUAGES;
        internal const byte NotTheseLanguages = FILTER_STATE_DONT_PROCESS_SELECTED_LANGUAGES;

        /// <summary>
        /// Used only as the fallback when skipping the order field of version 2 streams; the value
        /// itself is never kept.
        /// </summary>
        internal const int DEFAULT_FILTER_ORDER = 5000;

        #endregion

        #region MEMBER VARIABLES

        /// <summary>
        /// The filter state, <see cref="DEFAULT_FILTER_STATE"/> by default.
        /// </summary>
        /// <seealso cref="DEFAULT_FILTER_STATE"/>
        /// <seealso cref="FILTER_STATE_ONLY_PROCESS_SELECTED_LANGUAGES"/>
        /// <seealso cref="FILTER_STATE_DONT_PROCESS_SELECTED_LANGUAGES"/>
        private byte _filterState = DEFAULT_FILTER_STATE;

        /// <summary>
        /// Kept non-null and empty by default so Validate passes and the serializers never write
        /// null.
        /// </summary>
        private uint[] _languageIDs = new uint[0];
        private int[] _supportedLanguages = new int[0];

        #endregion

        #region ISerializable

        /// <summary>
        /// Called by the deserialization leaving members where necessary deserialized.
        /// </summary>
        /// <param name="reader">The <see cref="SerializationReaderProxy"/> received from the infrastructure.</param>
        /// <param name="version">The received version of the object's data member.</param>
        /// <seealso cref="SerializableObject.SerializeObjectDataCallback"/>
        /// <seealso cref="SerializableObject.Version"/>
        /// <seealso cref="SerializableObject.VERSION_NONE"/>
        public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
        {
            // Each case has to read the fields in exactly the order that version wrote them, or
            // every later field shifts.
            switch (version)
            {
                case 3:
                    {
                        this._filterState = reader.ReadByte();
                        this._languageIDs = reader.ReadUInt32Array(new uint[0]);
                        this._supportedLanguages = reader.ReadInt32Array(new int[0]);
                        return;
                    }
                // Version 2 appended an int after the arrays. It has to be read to keep the stream
                // in step, but its value is dropped.
                case 2:
                    {
                        this._filterState = reader.ReadByte();
                        this._languageIDs = reader.ReadUInt32Array(new uint[0]);
                        this._supportedLanguages = reader.ReadInt32Array(new int[0]);

                        reader.ReadInt32(defaultValue : DEFAULT_FILTER_ORDER);
                        return;
                    }
                case 1:
                    {
                        this._filterState = reader.ReadByte();
                        this._languageIDs = reader.ReadUInt32Array(new uint[0]);
                        this._supportedLanguages = reader.ReadInt32Array(new int[0]);
                        return;
                    }
                // An unknown version reads nothing, which leaves the field defaults in place:
                // state 1 and empty arrays.
                default:
                    break;
            }
        }

        /// <summary>
        /// Called by the serialization infrastructure for serializing this object.
        /// </summary>
        /// <param name="writer"></param>
        /// <seealso cref="SerializableObject.DeserializeObjectDataCallback"/>
        /// <seealso cref="SerializableObject.Version"/>
        /// <seealso cref="SerializableObject.VERSION_NONE"/>
        public override void SerializeObjectDataCallback(SerializationWriter writer)
        {
            // The write order must match case 3 of DeserializeObjectDataCallback.
            writer.Write(this._filterState);
            writer.Write(this._languageIDs);
            writer.Write(this._supportedLanguages);
        }

        #endregion

        #region IJSONSerializableObject Members

        /// <summary>
        /// Serialize object data members to Json string.
        /// </summary>
        /// <param name="writer">Json string writer.</param>
        public void JsonSerialize(JsonWriter writer)
        {
            new JsonAttributeSerializer[] {
                writer.CreateAttributeSerializer("State", this._filterState),
                writer.CreateAttributeSerializer("LanguageIDs", this._languageIDs),
                writer.CreateAttributeSerializer("SupportedLanguages", this._supportedLanguages)
                }.Serialize();
        }

        /// <summary>
        /// Deserialize object data members from Json string.
        /// </summary>
        /// <param name="reader">Json string reader.</param>
        public void JsonDeserialize(JsonReader reader)
        {
            // Absent attributes fall back to the default state and empty arrays, so partial JSON
            // still yields settings that pass Validate.
            new JsonAttributeDeserializer[] {
                reader.CreateAttributeDeserializer("State", v => this._filterState = v, DEFAULT_FILTER_STATE),
                reader.CreateAttributeDeserializer("LanguageIDs", v => this._languageIDs = v, new uint[]{}),
                reader.CreateAttributeDeserializer("SupportedLanguages", v => this._supportedLanguages = v, new int[]{})
                }.Deserialize();
        }

        #endregion

        #region SerializableObject

        /// <summary>
        /// Return the version of the object's data member.
        /// </summary>
        /// <value>The version of the objects data member.</value>
        /// <seealso cref="SerializableObject.VERSION_NONE"/>
        /// <seealso cref="SerializableObject.SerializeObjectDataCallback"/>
        /// <seealso cref="SerializableObject.DeserializeObjectDataCallback"/>
        public override uint Version
        {
            get { return VERSION; }
        }

        #endregion

        #region IMailFilterProcessingResultCacheKeyBuilderParticipant

        /// <summary>
        /// Record information from member variables which contain information used by the rule in order to determine the filter rule's result.
        /// </summary>
        /// <param name="cacheKeyBuilder">The cache key' builder.</param>
        public void AddProcessingResultCacheKeyMemberVariables(MailFilterProcessingResultCacheKeyBuilder cacheKeyBuilder)
        {
            // Only the state and the selected IDs affect the filter result. SupportedLanguages is
            // left out so that a change to it does not invalidate cached results.
            cacheKeyBuilder.Append(this._filterState);
            cacheKeyBuilder.Append(this._languageIDs);
        }

        #endregion

        #region PROPERTIES

        public byte FilterState { get { return this._filterState; } set { this._filterState = value; } }

        /// <summary>
        /// Sorts the caller's array in place, not a copy, which keeps the IDs ordered for a stable
        /// cache key. A null value makes Array.Sort throw.
        /// </summary>
        public uint[] LanguageIDs { get { return this._languageIDs; } set { this._languageIDs = value; Array.Sort(array : this._languageIDs); } }

        /// <summary>
        /// Unlike LanguageIDs, this array is stored as given and is not sorted.
        /// </summary>
        public int[] SupportedLanguages { get { return this._supportedLanguages; } set { this._supportedLanguages = value; } }

        #endregion

        #region IMailFilterSettings

        /// <summary>
        /// Create an independent copy of this setting.
        /// </summary>
        /// <returns>A <see cref="IMailFilterSettings"/> object view of the copy.</returns>
        public IMailFilterSettings Clone()
        {
            return new LanguageFilterSettings(this);
        }

        /// <summary>
        /// Validate the settings, if the arrays for the filter are not null.
        /// </summary>
        /// <returns>True if the settings are valid.</returns>
        public bool Validate()
        {
            // Null can only come in through the property setters or deserialization; the
            // constructors always start both arrays empty.
            return (this._languageIDs != null) && (this._supportedLanguages != null);
        }

        #endregion
    }
}
