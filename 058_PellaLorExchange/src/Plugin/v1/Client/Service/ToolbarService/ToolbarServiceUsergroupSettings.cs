/*
 * Keeps one usergroup's toolbar settings: an optional logo image, a logo link, a message with its
 * link, and flags and enum choices for how clients update and synchronize their toolbar. The logo
 * is kept in memory and in both serial forms as stored bytes, which are GZip-compressed only when
 * that made them smaller, with a flag saying which. The LogoBitmap property hides this by
 * compressing on set and decompressing on get. The binary writer emits a single layout that
 * matches the version 6 read branch, while the reader picks a branch by stored version and leaves
 * defaults in fields an older layout lacked. Static helpers shrink an image to the logo limits as
 * BMP and turn a stored or default logo into JPEG for callers and JSON output.
 */
using System;
using System.IO;
using System.Drawing;
using System.Runtime.Serialization;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.IO;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.IO.Compression;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService
{
    /// <summary>
    ///  Holds settings for toolbars for specified usergroup.
    /// </summary>
    [Serializable]
    public sealed class ToolbarServiceUsergroupSettings : Settings, IJSONSerializableObject, ICloneable<ToolbarServiceUsergroupSettings>
    {
        /// <summary>
        /// Version reported to the serialization base; it must match the layout
        /// SerializeObjectDataCallback writes, which is the version 6 branch of
        /// DeserializeObjectDataCallback. Changing the write order without raising this and adding
        /// a new read branch would make stored data be read into the wrong fields.
        /// </summary>
        private const uint VERSION = 6;

        /// <summary>
        /// Upper bounds used by EnsureDimensionsAndFormat when scaling a logo; an image within both
        /// bounds keeps its size.
        /// </summary>
        internal const int LOGO_MAX_WIDTH_IN_PIXELS = 80;
        internal const int LOGO_MAX_HEIGHT_IN_PIXELS = 20;
        internal const string LOGO_SUPPORTED_FORMATS = "JPEG, GIF, PNG, BMP, TIFF";

        /// <summary>
        /// These defaults serve both as field initializers and as fallbacks passed to the binary
        /// and JSON readers, so a missing value reads back the same as on a fresh instance.
        /// </summary>
        internal const bool DEFAULT_CLIENT_INITIATED_TOOLBAR_UPDATE_ALLOWED = true;
        internal const bool DEFAULT_CLIENT_SYNCHRONIZE_TYPE_CHANGE_ALLOWED = true;
        public const ToolbarClientSynchronizationTypeEnum DEFAULT_CLIENT_SYNCHRONIZATION_TYPE = ToolbarClientSynchronizationTypeEnum.Every_2_Hours;
        public const ToolbarClientUpdateTypeEnum DEFAULT_CLIENT_UPDATE_TYPE = ToolbarClientUpdateTypeEnum.AskFirst;
        public const ToolbarClientPrimaryOwnerOfSettingsEnum DEFAULT_CLIENT_PRIMARY_OWNER_OF_SETTINGS = ToolbarClientPrimaryOwnerOfSettingsEnum.Server;
        public const Boolean DEFAULT_CLIENT_PRIMARY_OWNER_OF_SETTINGS_CHANGE_ALLOWED = true;

        /// <summary>
        /// Stored logo bytes, which are GZip output when _logoBitmapCompressed is true, so code
        /// needing the image itself should go through LogoBitmap. Null means no logo.
        /// </summary>
        private byte[] _logoBitmap = null;
        private bool _logoBitmapCompressed = false;
        /// <summary>
        /// Null when unset, in which case the LogoUrl getter substitutes the partner URL.
        /// </summary>
        private String _logoUrl = null;
        private String _message = null;
        private String _messageUrl = null;
        /// <summary>
        /// Guid.Empty for instances made with the public constructor; only the constructors and the
        /// two deserializers assign it, since UsergroupID has no setter.
        /// </summary>
        private Guid _usergroupID = Guid.Empty;
        private bool _clientInitiatedToolbarUpdateAllowed = DEFAULT_CLIENT_INITIATED_TOOLBAR_UPDATE_ALLOWED;
        private ToolbarClientUpdateTypeEnum _clientUpdateType = DEFAULT_CLIENT_UPDATE_TYPE;
        private bool _clientSynchronizeTypeChangeAllowed = DEFAULT_CLIENT_SYNCHRONIZE_TYPE_CHANGE_ALLOWED;
        private ToolbarClientSynchronizationTypeEnum _clientSynchronizationType = DEFAULT_CLIENT_SYNCHRONIZATION_TYPE;
        private ToolbarClientPrimaryOwnerOfSettingsEnum _clientPrimaryOwnerOfSettings = DEFAULT_CLIENT_PRIMARY_OWNER_OF_SETTINGS;
        private Boolean _clientPrimaryOwnerOfSettingsChangeAllowed = DEFAULT_CLIENT_PRIMARY_OWNER_OF_SETTINGS_CHANGE_ALLOWED;

        /// <summary>
        /// Leaves the usergroup as Guid.Empty and every other field at its default.
        /// </summary>
        public ToolbarServiceUsergroupSettings()
        {
        }

        /// <summary>
        /// Field-by-field copy used by Clone. The logo array goes through CloneableHelper.Clone
        /// while strings and enum values are assigned directly, and _logoBitmapCompressed is copied
        /// with it so the flag keeps describing those bytes.
        /// </summary>
        private ToolbarServiceUsergroupSettings(ToolbarServiceUsergroupSettings clone)
        {
            this._usergroupID = clone._usergroupID;
            this._logoBitmap = CloneableHelper.Clone(clone._logoBitmap);
            this._logoBitmapCompressed = clone._logoBitmapCompressed;
            this._logoUrl = clone._logoUrl;
            this._message = clone._message;
            this._messageUrl = clone._messageUrl;
            this._clientInitiatedToolbarUpdateAllowed = clone._clientInitiatedToolbarUpdateAllowed;
            this._clientUpdateType = clone._clientUpdateType;
            this._clientSynchronizeTypeChangeAllowed = clone._clientSynchronizeTypeChangeAllowed;
            this._clientSynchronizationType = clone._clientSynchronizationType;
            this._clientPrimaryOwnerOfSettings = clone._clientPrimaryOwnerOfSettings;
            this._clientPrimaryOwnerOfSettingsChangeAllowed = clone._clientPrimaryOwnerOfSettingsChangeAllowed;
        }

        /// <summary>
        /// Ties the settings to a usergroup while every other field keeps its default.
        /// </summary>
        internal ToolbarServiceUsergroupSettings(Guid usergroupID)
        {
            _usergroupID = usergroupID;
        }

        /// <summary>
        /// Deserializes ToolbarServiceUsergroupSettings info structure.
        /// </summary>
        /// <param name="info">Data container.</param>
        /// <param name="context">Serialization context.</param>
        private ToolbarServiceUsergroupSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Deserializes data by using a custom serialization logic.
        /// </summary>
        /// <param name="reader">Data container.</param>
        /// <param name="version">Serialization format version.</param>
        public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
        {
            // Each branch reads fields in the exact order the writer emitted them for that
            // version; later versions only append fields, so an older stream stops early and the
            // missing fields keep their current values. A version outside 1 to 6 reads nothing.
            if (version == 6)
            {
                _usergroupID = reader.ReadGuid(Guid.Empty);
                // Presence flag written before the logo; when false no array follows in the stream
                // and _logoBitmap keeps its prior value.
                bool loadLogoSucceeded = reader.ReadBoolean(false);
                if (loadLogoSucceeded)
                {
                    _logoBitmap = reader.ReadByteArray(null);
                }
                // Read regardless of the presence flag, because the writer emits the compression
                // flag whether or not a logo was written.
                _logoBitmapCompressed = reader.ReadBoolean(false);
                _logoUrl = reader.ReadString(null);
                _message = reader.ReadString(null);
                _messageUrl = reader.ReadString(null);
                _clientInitiatedToolbarUpdateAllowed = reader.ReadBoolean(DEFAULT_CLIENT_INITIATED_TOOLBAR_UPDATE_ALLOWED);
                _clientSynchronizeTypeChangeAllowed = reader.ReadBoolean(DEFAULT_CLIENT_SYNCHRONIZE_TYPE_CHANGE_ALLOWED);
                // Enums are stored as Int32 and cast back without range checks, so an integer with
                // no named member is kept as is.
                _clientSynchronizationType = (ToolbarClientSynchronizationTypeEnum)reader.ReadInt32((int)DEFAULT_CLIENT_SYNCHRONIZATION_TYPE);
                _clientUpdateType = (ToolbarClientUpdateTypeEnum)reader.ReadInt32((int)DEFAULT_CLIENT_UPDATE_TYPE);
                _clientPrimaryOwnerOfSettings = (ToolbarClientPrimaryOwnerOfSettingsEnum)reader.ReadInt32((int)DEFAULT_CLIENT_PRIMARY_OWNER_OF_SETTINGS);
                _clientPrimaryOwnerOfSettingsChangeAllowed = reader.ReadBoolean(DEFAULT_CLIENT_PRIMARY_OWNER_OF_SETTINGS_CHANGE_ALLOWED);
            }
            else if (version == 5)
            {
                // Version 5 lacks the two primary-owner fields, which stay at their defaults.
                _usergroupID = reader.ReadGuid(Guid.Empty);
                bool loadLogoSucceeded = reader.ReadBoolean(false);
                if (loadLogoSucceeded)
                {
                    _logoBitmap = reader.ReadByteArray(null);
                }
                _logoBitmapCompressed = reader.ReadBoolean(false);
                _logoUrl = reader.ReadString(null);
                _message = reader.ReadString(null);
                _messageUrl = reader.ReadString(null);
                _clientInitiatedToolbarUpdateAllowed = reader.ReadBoolean(DEFAULT_CLIENT_INITIATED_TOOLBAR_UPDATE_ALLOWED);
                _clientSynchronizeTypeChangeAllowed = reader.ReadBoolean(DEFAULT_CLIENT_SYNCHRONIZE_TYPE_CHANGE_ALLOWED);
                _clientSynchronizationType = (ToolbarClientSynchronizationTypeEnum)reader.ReadInt32((int)DEFAULT_CLIENT_SYNCHRONIZATION_TYPE);
                _clientUpdateType = (ToolbarClientUpdateTypeEnum)reader.ReadInt32((int)DEFAULT_CLIENT_UPDATE_TYPE);
            }
            else if (version == 4)
            {
                // Version 4 also lacks the update type.
                _usergroupID = reader.ReadGuid(Guid.Empty);
                bool loadLogoSucceeded = reader.ReadBoolean(false);
                if (loadLogoSucceeded)
                {
                    _logoBitmap = reader.ReadByteArray(null);
                }
                _logoBitmapCompressed = reader.ReadBoolean(false);
                _logoUrl = reader.ReadString(null);
                _message = reader.ReadString(null);
                _messageUrl = reader.ReadString(null);
                _clientInitiatedToolbarUpdateAllowed = reader.ReadBoolean(DEFAULT_CLIENT_INITIATED_TOOLBAR_UPDATE_ALLOWED);
                _clientSynchronizeTypeChangeAllowed = reader.ReadBoolean(DEFAULT_CLIENT_SYNCHRONIZE_TYPE_CHANGE_ALLOWED);
                _clientSynchronizationType = (ToolbarClientSynchronizationTypeEnum)reader.ReadInt32((int)DEFAULT_CLIENT_SYNCHRONIZATION_TYPE);
            }
            else if (version == 3)
            {
                // Version 3 ends after the client-initiated update flag.
                _usergroupID = reader.ReadGuid(Guid.Empty);
                bool loadLogoSucceeded = reader.ReadBoolean(false);
                if (loadLogoSucceeded)
                {
                    _logoBitmap = reader.ReadByteArray(null);
                }
                _logoBitmapCompressed = reader.ReadBoolean(false);
                _logoUrl = reader.ReadString(null);
                _message = reader.ReadString(null);
                _messageUrl = reader.ReadString(null);
                _clientInitiatedToolbarUpdateAllowed = reader.ReadBoolean(DEFAULT_CLIENT_INITIATED_TOOLBAR_UPDATE_ALLOWED);
            }
            else if (version == 1 || version == 2)
            {
                // Versions 1 and 2 share one layout holding only the usergroup, logo and message
                // fields.
                _usergroupID = reader.ReadGuid(Guid.Empty);
                bool loadLogoSucceeded = reader.ReadBoolean(false);
                if (loadLogoSucceeded)
                {
                    _logoBitmap = reader.ReadByteArray(null);
                }
                _logoBitmapCompressed = reader.ReadBoolean(false);
                _logoUrl = reader.ReadString(null);
                _message = reader.ReadString(null);
                _messageUrl = reader.ReadString(null);
            }
        }

        /// <summary>
        /// Serializes data by using a custom serialization logic.
        /// </summary>
        /// <param name="writer">Data container.</param>
        public override void SerializeObjectDataCallback(SerializationWriter writer)
        {
            // This write order defines the version 6 layout, and the reader mirrors it step by
            // step.
            writer.Write(_usergroupID);
            // A null logo is written as a false flag with no array, which lets the reader skip the
            // ReadByteArray call.
            if (_logoBitmap != null)
            {
                writer.Write(true);
                writer.Write(_logoBitmap);
            }
            else
            {
                writer.Write(false);
            }
            // The flag is written in its stored state, so compressed bytes round-trip without
            // being recompressed.
            writer.Write(_logoBitmapCompressed);
            writer.Write(_logoUrl);
            writer.Write(_message);
            writer.Write(_messageUrl);
            writer.Write(_clientInitiatedToolbarUpdateAllowed);
            writer.Write(_clientSynchronizeTypeChangeAllowed);
            // Synchronization type comes before update type here, unlike the field declarations,
            // and every reader branch relies on this order.
            writer.Write((int)_clientSynchronizationType);
            writer.Write((int)_clientUpdateType);
            writer.Write((int)_clientPrimaryOwnerOfSettings);
            writer.Write(_clientPrimaryOwnerOfSettingsChangeAllowed);
        }

        internal ToolbarClientPrimaryOwnerOfSettingsEnum ClientPrimaryOwnerOfSettings
        {
            get { return _clientPrimaryOwnerOfSettings; }
            set { _clientPrimaryOwnerOfSettings = value; }
        }

        internal bool ClientPrimaryOwnerOfSettingsChangeAllowed
        {
            get { return _clientPrimaryOwnerOfSettingsChangeAllowed; }
            set { _clientPrimaryOwnerOfSettingsChangeAllowed = value; }
        }


        internal ToolbarClientSynchronizationTypeEnum ClientSynchronizationType
        {
            get { return _clientSynchronizationType; }
            set { _clientSynchronizationType = value; }
        }

        internal bool ClientSynchronizeTypeChangeAllowed
        {
            get { return _clientSynchronizeTypeChangeAllowed; }
            set { _clientSynchronizeTypeChangeAllowed = value; }
        }

        internal bool ClientInitiatedToolbarUpdateAllowed
        {
            get { return _clientInitiatedToolbarUpdateAllowed; }
            set { _clientInitiatedToolbarUpdateAllowed = value; }
        }

        internal ToolbarClientUpdateTypeEnum ClientUpdateType
        {
            get { return _clientUpdateType; }
            set { _clientUpdateType = value; }
        }

        internal Guid UsergroupID
        {
            get { return _usergroupID; }
        }

        /// <summary>
        /// True whenever bytes are stored, compressed or not; it does not check that they decode as
        /// an image.
        /// </summary>
        internal bool HasLogo
        {
            get { return _logoBitmap != null; }
        }

        internal byte[] LogoBitmap
        {
            get
            {
                // Starts as the stored array, so an uncompressed logo is returned as the same
                // reference the instance holds.
                byte[] res = _logoBitmap;
                // A compressed logo is GZip-decompressed on every read, and the result is not
                // cached.
                if (_logoBitmapCompressed)
                {
                    CompressorFactory.GetCompressor(CompressionTypeEnum.GZip)
                        .DecompressBuffer(_logoBitmap, out res);
                }
                return res;
            }
            set
            {
                // TryCompressLogo sets the stored bytes and the flag together, and null clears
                // both so no stale flag remains.
                if (value != null)
                {
                    TryCompressLogo(value, out _logoBitmap, out _logoBitmapCompressed);
                }
                else
                {
                    _logoBitmap = null;
                    _logoBitmapCompressed = false;
                }
            }
        }

        /// <summary>
        /// Compression is kept only if the compressor reports success and its output is strictly
        /// shorter than the input. Example: a 4,000-byte BMP that compresses to 900 bytes is stored
        /// compressed with the flag true, while a 2,000-byte JPEG whose GZip output is 2,030 bytes
        /// falls back to the original array with the flag false.
        /// </summary>
        internal static void TryCompressLogo(byte[] data, out byte[] logoBitmap, out bool compressed)
        {
            compressed = CompressorFactory.GetCompressor(CompressionTypeEnum.GZip).CompressBuffer(data, out logoBitmap);
            // The && short-circuits, so logoBitmap.Length is read only after a successful
            // compression.
            compressed = compressed && logoBitmap.Length < data.Length;
            if (!compressed)
            {
                logoBitmap = data;
            }
        }

        /// <summary>
        /// Returns the decompressed logo or null; unlike GetLogoAsJPEG it neither falls back to the
        /// default nor converts the format.
        /// </summary>
        internal byte[] GetLogoForMailClient()
        {
            return LogoBitmap;
        }


        /// <summary>
        /// Returns null when no logo is stored and the default file cannot be loaded; bytes that
        /// are not an image make the Bitmap constructor throw.
        /// </summary>
        public byte[] GetLogoAsJPEG()
        {
            byte[] logoBitmap = LogoBitmap ?? GetDefaultLogoBitmap();
            return FormatLogoAsJPEG(logoBitmap);
        }

        /// <summary>
        /// Decodes any image format GDI+ can read from the bytes and re-encodes it as JPEG, and
        /// null input returns null. The bitmap is disposed before its source stream because GDI+
        /// may read from that stream for the bitmap's lifetime. Both are nulled so the finally
        /// block skips them and only releases the output stream after ToArray has copied it. On an
        /// exception, the finally block releases whatever was created.
        /// </summary>
        internal static byte[] FormatLogoAsJPEG(byte[] data)
        {
            if (data != null)
            {
                MemoryStream logoBitmapStream = null;
                MemoryStream logoJpegStream = null;
                Bitmap logoBitmap = null;
                try
                {
                    logoBitmapStream = new MemoryStream(data);
                    logoBitmap = new Bitmap(logoBitmapStream);
                    // The capacity is only an initial size hint, and the stream grows if the JPEG
                    // is larger.
                    logoJpegStream = new MemoryStream(data.Length);
                    logoBitmap.Save(logoJpegStream, System.Drawing.Imaging.ImageFormat.Jpeg);
                    logoBitmap.Dispose();
                    logoBitmap = null;
                    logoBitmapStream.Dispose();
                    logoBitmapStream = null;
                    return logoJpegStream.ToArray();
                }
                finally
                {
                    if (logoBitmap != null)
                    {
                        logoBitmap.Dispose();
                        logoBitmap = null;
                    }
                    if (logoBitmapStream != null)
                    {
                        logoBitmapStream.Dispose();
                        logoBitmapStream = null;
                    }
                    if (logoJpegStream != null)
                    {
                        logoJpegStream.Dispose();
                        logoJpegStream = null;
                    }
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets array of bytes representing default logo.
        /// </summary>
        /// <returns>Array of bytes.</returns>
        internal static byte[] GetDefaultLogoBitmap()
        {
            // Loaded from disk on each call with no caching, using a relative path combined with
            // the configured resources folder.
            string path = Path.Combine(Configuration.ResourcesPath, @"Web\Img\DefaultToolbarLogo.bmp");
            byte[] result;
            // A failed load returns null rather than throwing, so callers see the same null as for
            // a missing logo.
            if (!FileHelper.FileLoad(path, out result, false))
            {
                return null;
            }
            return result;
        }

        /// <summary>
        /// Null when the default file cannot be loaded.
        /// </summary>
        internal static byte[] GetDefaultLogoJPEG()
        {
            return FormatLogoAsJPEG(GetDefaultLogoBitmap());
        }

        /// <summary>
        /// The stream stays open until the Stream overload returns, since the bitmap decoded from
        /// it is used inside that call.
        /// </summary>
        internal static byte[] EnsureDimensionsAndFormat(byte[] source)
        {
            using (MemoryStream srcStream = new MemoryStream(source))
            {
                return EnsureDimensionsAndFormat(srcStream);
            }
        }

        /// <summary>
        /// Scales an image down to fit 80 by 20 pixels while keeping its aspect ratio, never
        /// enlarging it, and returns it encoded as BMP. Width is limited first and height second,
        /// each step truncated to an integer. Example: 160 by 60 becomes 80 by 30 after the width
        /// step, then 53 by 20 after the height step, since 80 * 20 / 30 = 53.3. An image already
        /// within bounds, say 40 by 10, keeps its size but is still re-encoded.
        /// </summary>
        internal static byte[] EnsureDimensionsAndFormat(Stream srcStream)
        {
            Bitmap origin = null, scaled = null;
            MemoryStream dstStream = null;
            try
            {
                origin = new Bitmap(srcStream);
                int width = origin.Width;
                int height = origin.Height;
                if (width > LOGO_MAX_WIDTH_IN_PIXELS)
                {
                    // Height is scaled before width is clamped, so the ratio uses the original
                    // width.
                    height = (int)(height * (LOGO_MAX_WIDTH_IN_PIXELS * 1.0f / width));
                    width = LOGO_MAX_WIDTH_IN_PIXELS;
                }
                if (height > LOGO_MAX_HEIGHT_IN_PIXELS)
                {
                    width = (int)(width * (LOGO_MAX_HEIGHT_IN_PIXELS * 1.0f / height));
                    height = LOGO_MAX_HEIGHT_IN_PIXELS;
                }

                // A new bitmap is created even when no scaling happened, so the output is always
                // BMP whatever the input format was.
                scaled = new Bitmap(origin, new Size(width, height));

                dstStream = new MemoryStream();
                scaled.Save(dstStream, System.Drawing.Imaging.ImageFormat.Bmp);

                return dstStream.ToArray();
            }
            finally
            {
                if (origin != null)
                {
                    origin.Dispose();
                    origin = null;
                }
                if (scaled != null)
                {
                    scaled.Dispose();
                    scaled = null;
                }
                if (dstStream != null)
                {
                    dstStream.Dispose();
                    dstStream = null;
                }
            }
        }

        /// <summary>
        /// The getter returns the partner URL when nothing is stored, and the setter turns an empty
        /// string into null, so assigning an empty string restores that fallback.
        /// </summary>
        internal string LogoUrl
        {
            get
            {
                if (!string.IsNullOrEmpty(_logoUrl))
                {
                    return _logoUrl;
                }

                // dynamic default
                return WhitelabelConfiguration.PartnerUrl;
            }
            set { _logoUrl = string.IsNullOrEmpty(value) ? null : value; }
        }

        internal String Message
        {
            get { return _message; }
            // Empty strings are stored as null so binary and JSON output see a single no-message
            // value.
            set { _message = String.IsNullOrEmpty(value) ? null : value; }
        }

        internal String MessageUrl
        {
            get { return _messageUrl; }
            // Same empty-to-null rule as Message.
            set { _messageUrl = String.IsNullOrEmpty(value) ? null : value; }
        }

        public override uint Version
        {
            get
            {
                return VERSION;
            }
        }


        /// <summary>
        /// Writes two logo forms: a JPEG rendering of the decompressed logo under LogoImage, with
        /// no default substitution and null when there is no logo, and the stored, possibly
        /// compressed bytes with their flag under LogoBitmap and BitmapCompressed. LogoUrl is
        /// written from the field, so an unset URL appears as null rather than the partner
        /// fallback. A synchronization type of 0 is written as NeverSynchronize.
        /// </summary>
        public void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize(
                writer.CreateAttributeSerializer("UsergroupID", _usergroupID),
                writer.CreateAttributeSerializer("LogoImage", FormatLogoAsJPEG(LogoBitmap)),
                writer.CreateAttributeSerializer("LogoBitmap", _logoBitmap),
                writer.CreateAttributeSerializer("BitmapCompressed", _logoBitmapCompressed),
                writer.CreateAttributeSerializer("LogoUrl", _logoUrl),
                writer.CreateAttributeSerializer("Message", _message),
                writer.CreateAttributeSerializer("MessageUrl", _messageUrl),
                writer.CreateAttributeSerializer("ClientInitiatedToolbarUpdateAllowed", _clientInitiatedToolbarUpdateAllowed),
                writer.CreateAttributeSerializer("ClientSynchronizeTypeChangeAllowed", _clientSynchronizeTypeChangeAllowed),
                writer.CreateAttributeSerializer("ClientSynchronizationType", (int)_clientSynchronizationType == 0 ? (int)ToolbarClientSynchronizationTypeEnum.NeverSynchronize : (int)_clientSynchronizationType),
                writer.CreateAttributeSerializer("ClientUpdateType", (int)_clientUpdateType),
                writer.CreateAttributeSerializer("ClientPrimaryOwnerOfSettings", (int)_clientPrimaryOwnerOfSettings),
                writer.CreateAttributeSerializer("ClientPrimaryOwnerOfSettingsChangeAllowed", _clientPrimaryOwnerOfSettingsChangeAllowed)
            );
        }


        /// <summary>
        /// Reads the names JsonSerialize writes except LogoImage, restoring the logo from the
        /// stored bytes and flag as given, so no recompression happens. Each attribute falls back
        /// to the same value as its field initializer. Strings from the reader are assigned
        /// directly, without the property setters' empty-to-null step.
        /// </summary>
        public void JsonDeserialize(JsonReader reader)
        {
            reader.Deserialize(
                reader.CreateAttributeDeserializer("UsergroupID", v => _usergroupID = v, Guid.Empty),
                reader.CreateAttributeDeserializer("LogoBitmap", (byte[] v) => _logoBitmap = v, null),
                reader.CreateAttributeDeserializer("BitmapCompressed", v => _logoBitmapCompressed = v, false),
                reader.CreateAttributeDeserializer("LogoUrl", v => _logoUrl = v, null),
                reader.CreateAttributeDeserializer("Message", v => _message = v, null),
                reader.CreateAttributeDeserializer("MessageUrl", v => _messageUrl = v, null),
                reader.CreateAttributeDeserializer("ClientInitiatedToolbarUpdateAllowed", v => _clientInitiatedToolbarUpdateAllowed = v, DEFAULT_CLIENT_INITIATED_TOOLBAR_UPDATE_ALLOWED),
                reader.CreateAttributeDeserializer("ClientSynchronizeTypeChangeAllowed", v => _clientSynchronizeTypeChangeAllowed = v, DEFAULT_CLIENT_SYNCHRONIZE_TYPE_CHANGE_ALLOWED),
                reader.CreateAttributeDeserializer("ClientSynchronizationType", (int v) => _clientSynchronizationType = (ToolbarClientSynchronizationTypeEnum)v, (int)DEFAULT_CLIENT_SYNCHRONIZATION_TYPE),
                reader.CreateAttributeDeserializer("ClientUpdateType", (int v) => _clientUpdateType = (ToolbarClientUpdateTypeEnum)v, (int)DEFAULT_CLIENT_UPDATE_TYPE),
                reader.CreateAttributeDeserializer("ClientPrimaryOwnerOfSettings", (int v) => _clientPrimaryOwnerOfSettings = (ToolbarClientPrimaryOwnerOfSettingsEnum)v, (int)DEFAULT_CLIENT_PRIMARY_OWNER_OF_SETTINGS),
                reader.CreateAttributeDeserializer("ClientPrimaryOwnerOfSettingsChangeAllowed", v => _clientPrimaryOwnerOfSettingsChangeAllowed = v, DEFAULT_CLIENT_PRIMARY_OWNER_OF_SETTINGS_CHANGE_ALLOWED)
            );
        }

        /// <summary>
        /// Builds a new instance through the private copy constructor.
        /// </summary>
        public ToolbarServiceUsergroupSettings Clone()
        {
            return new ToolbarServiceUsergroupSettings(this);
        }
    }
}
