/*
 * Holds the settings for a signature policy action: whether to append an HTML and a plain-text
 * signature to mail, the text of each, and any images embedded in the HTML signature. The settings
 * are stored in two formats, a versioned binary layout through the serialization callbacks and a
 * JSON layout, and can be copied through Clone. The built-in default signature texts are never
 * kept as they are. ConvertDefaultSignature swaps any of them for the anti-spam text or the
 * anti-spam and anti-virus text, depending on the current antivirus configuration. This swap runs
 * on creation, on binary read and on binary write, but not on JSON read or write.
 */
using System;
using System.Collections.Generic;

using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Data;
using PellaLor.Common.License;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.IO.Serialization.JSON;

namespace PellaLor.Common.Policy.PolicyAction.Signature
{
    /// <summary>
    /// The settings for a <c>SignaturePolicyActionBase</c> instance.
    /// </summary>
    [Serializable]
    public sealed class SignaturePolicyActionSettings : PellaLor.Common.Data.Settings, IPolicyActionSettings
    {
        #region Types

        /// <summary>
        /// One image embedded in the HTML signature, holding its name, raw bytes and MIME content
        /// type. It is a value type, so copying it copies the three fields, but the copy still
        /// refers to the same byte array.
        /// </summary>
        internal struct EmbeddedImageData : IJSONSerializableObject, ICloneable<EmbeddedImageData>
        {
            internal EmbeddedImageData(string name, byte[] imageData, string contentType)
            {
                this.Name = name;
                this.ImageData = imageData;
                this.ContentType = contentType;
            }

            /// <summary>
            /// The clone shares the ImageData array with the source, because only the array
            /// reference is copied.
            /// </summary>
            private EmbeddedImageData(EmbeddedImageData clone)
                : this(clone.Name, clone.ImageData, clone.ContentType)
            {
            }

            internal string Name;
            internal byte[] ImageData;
            internal string ContentType;

            #region ICloneable<EmbeddedImageData> Members

            public EmbeddedImageData Clone()
            {
                return new EmbeddedImageData(this);
            }

            #endregion

            #region IJSONSerializableObject Members

            public void JsonSerialize(JsonWriter writer)
            {
                writer.Serialize(writer.CreateAttributeSerializer("Name", Name)
                               , writer.CreateAttributeSerializer("ImageData", ImageData)
                               , writer.CreateAttributeSerializer("ContentType", ContentType));
            }

            /// <summary>
            /// Values are gathered in locals and assigned after Deserialize returns, because
            /// lambdas inside a struct cannot capture instance members of this.
            /// </summary>
            public void JsonDeserialize(JsonReader reader)
            {
                string name = null;
                byte[] imageData = null;
                string contentType = null;

                reader.Deserialize(reader.CreateAttributeDeserializer("Name", (string v) => { name = v; })
                               , reader.CreateAttributeDeserializer("ImageData", (byte[] v) => { imageData = v; })
                               , reader.CreateAttributeDeserializer("ContentType", (string v) => { contentType = v; }));

                Name = name;
                ImageData = imageData;
                ContentType = contentType;
            }

            #endregion
        }

        #endregion Types

        #region Constants

        /// <summary>
        /// Returned by Version and written with the data. DeserializeObjectDataCallback picks its
        /// reading branch from the stored number, so raising it needs a matching new branch there.
        /// </summary>
        private const uint VERSION = 2;

        internal const string SIGNATURE_HTML_MARKER = "<!-- PellaLor Mail Gateway Signature -->";

        /// <summary>
        /// The plain defaults begin with blank lines that separate the signature from the message
        /// body. The setters and ConvertDefaultSignature rely on these exact strings.
        /// </summary>
        private const string DEFAULT_PLAIN_SIGNATURE_GENERIC = " \r\n \r\nThis e-mail has been scanned by PellaLor Mail Gateway";
        private const string DEFAULT_PLAIN_SIGNATURE_ANTISPAM = " \r\n \r\nThis e-mail has been scanned by PellaLor Mail Gateway Anti-Spam";
        private const string DEFAULT_PLAIN_SIGNATURE_ANTIVIRUS = " \r\n \r\nThis e-mail has been scanned by PellaLor Mail Gateway Anti-Virus";
        private const string DEFAULT_PLAIN_SIGNATURE_ANTISPAM_ANTIVIRUS = " \r\n \r\nThis e-mail has been scanned by PellaLor Mail Gateway Anti-Spam and Anti-Virus";

        /// <summary>
        /// The HTML defaults are built once, at type initialization, with a link URL from
        /// GotoPageManager. A stored HTML default is only recognised when it equals the string
        /// built in the current process.
        /// </summary>
        private static readonly string DEFAULT_HTML_SIGNATURE_GENERIC = "<br/><br/><span style=\"font-family: verdana, geneva; font-size: x-small;\">This e-mail has been scanned by <a href=\"" + GotoPageManager.GetUrl("SFSMTP", TextResource.LCIDEnum.LCID_ENGB) + "\">PellaLor Mail Gateway</a></span>";
        private static readonly string DEFAULT_HTML_SIGNATURE_ANTISPAM = "<br/><br/><span style=\"font-family: verdana, geneva; font-size: x-small;\">This e-mail has been scanned by <a href=\"" + GotoPageManager.GetUrl("SFSMTP", TextResource.LCIDEnum.LCID_ENGB) + "\">PellaLor Mail Gateway Anti-Spam</a></span>";
        private static readonly string DEFAULT_HTML_SIGNATURE_ANTIVIRUS = "<br/><br/><span style=\"font-family: verdana, geneva; font-size: x-small;\">This e-mail has been scanned by <a href=\"" + GotoPageManager.GetUrl("SFSMTP", TextResource.LCIDEnum.LCID_ENGB) + "\">PellaLor Mail Gateway Anti-Virus</a></span>";
        private static readonly string DEFAULT_HTML_SIGNATURE_ANTISPAM_ANTIVIRUS = "<br/><br/><span style=\"font-family: verdana, geneva; font-size: x-small;\">This e-mail has been scanned by <a href=\"" + GotoPageManager.GetUrl("SFSMTP", TextResource.LCIDEnum.LCID_ENGB) + "\">PellaLor Mail Gateway Anti-Spam and Anti-Virus</a></span>";

        private const bool DEFAULT_APPLY_HTML_SIGNATURE = true;
        private const bool DEFAULT_APPLY_PLAIN_SIGNATURE = true;

        #endregion Constants

        #region Fields

        /// <summary>
        /// Null means no images. Every path that stores this field turns an empty list into null,
        /// so it is either null or non-empty.
        /// </summary>
        private List<EmbeddedImageData> _embeddedImages;

        private bool _applyHtmlSignature = DEFAULT_APPLY_HTML_SIGNATURE;
        private bool _applyPlainSignature = DEFAULT_APPLY_PLAIN_SIGNATURE;
        /// <summary>
        /// The starting values are the generic defaults. CreateDefaultSettings, or the first binary
        /// write, swaps them for the configuration-specific texts.
        /// </summary>
        private string _htmlSignature = DEFAULT_HTML_SIGNATURE_GENERIC;
        private string _plainSignature = DEFAULT_PLAIN_SIGNATURE_GENERIC;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Constructs a new instance of the <c>SignaturePolicyActionSettings</c> class.
        /// </summary>
        public SignaturePolicyActionSettings()
        {
        }

        /// <summary>
        /// Private copy constructor.
        /// </summary>
        private SignaturePolicyActionSettings(SignaturePolicyActionSettings clone)
        {
            // Strings are immutable, so sharing them is enough. The image list is the only member
            // handed to a clone helper.
            _applyHtmlSignature = clone._applyHtmlSignature;
            _applyPlainSignature = clone._applyPlainSignature;
            _htmlSignature = clone._htmlSignature;
            _plainSignature = clone._plainSignature;
            _embeddedImages = CloneableHelper.Clone(clone._embeddedImages);
        }

        /// <summary>
        /// Private constructor used on deserialization.
        /// </summary>
        /// <param name="info">The <c>SerializationInfo</c>.</param>
        /// <param name="context">The <c>StreamingContext</c>.</param>
        private SignaturePolicyActionSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion Constructors

        #region Overridden methods

        /// <summary>
        /// Is called when the object state should be loaded from the serialized data.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="version">The version of the serialized data.</param>
        public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
        {
            // Version 2 layout, in order: HTML flag, plain flag, plain text, HTML text, image
            // count, then for each image its length and, if the length is non-zero, name, bytes
            // and content type. This order must match SerializeObjectDataCallback exactly.
            if (version == 2)
            {
                _applyHtmlSignature = reader.ReadBoolean(DEFAULT_APPLY_HTML_SIGNATURE);
                _applyPlainSignature = reader.ReadBoolean(DEFAULT_APPLY_PLAIN_SIGNATURE);
                // Each read signature is passed through ConvertDefaultSignature, so a stored
                // default text adapts to the antivirus configuration of the reading process.
                _plainSignature = ConvertDefaultSignature(reader.ReadString(DEFAULT_PLAIN_SIGNATURE_ANTISPAM));
                _htmlSignature = ConvertDefaultSignature(reader.ReadString(DEFAULT_HTML_SIGNATURE_ANTISPAM));
                int imagesCount = reader.ReadInt32(0);
                if (imagesCount == 0)
                {
                    _embeddedImages = null;
                }
                else
                {
                    _embeddedImages = new List<EmbeddedImageData>();
                    for (int i = 0; i != imagesCount; i++)
                    {
                        // The length is read first because ReadBytesDirect needs the byte count. A
                        // zero length means the writer wrote nothing more for that image.
                        int imageLength = reader.ReadInt32(0);
                        if (imageLength != 0)
                        {
                            string name = reader.ReadString();
                            byte[] imageData = reader.ReadBytesDirect(imageLength);
                            string mimeType = reader.ReadString();
                            _embeddedImages.Add(new EmbeddedImageData(name, imageData, mimeType));
                        }
                    }

                    // Every image may have had zero length and been skipped, so an empty list is
                    // reset to null to keep the null-or-non-empty rule.
                    if (_embeddedImages.Count == 0)
                    {
                        _embeddedImages = null;
                        return;
                    }
                }
            }
            else if (version == 1)
            {
                // Version 1 data has no flags and no plain text. Both flags keep their initializer
                // value of true, and the plain text becomes the converted generic default.
                _plainSignature = ConvertDefaultSignature(_plainSignature);
                _htmlSignature = ConvertDefaultSignature(reader.ReadString(DEFAULT_HTML_SIGNATURE_ANTISPAM));
                // The image section of version 1 has the same layout and the same empty-list
                // handling as version 2.
                int imagesCount = reader.ReadInt32(0);
                if (imagesCount == 0)
                {
                    _embeddedImages = null;
                }
                else
                {
                    _embeddedImages = new List<EmbeddedImageData>();
                    for (int i = 0; i != imagesCount; i++)
                    {
                        int imageLength = reader.ReadInt32(0);
                        if (imageLength != 0)
                        {
                            string name = reader.ReadString();
                            byte[] imageData = reader.ReadBytesDirect(imageLength);
                            string mimeType = reader.ReadString();
                            _embeddedImages.Add(new EmbeddedImageData(name, imageData, mimeType));
                        }
                    }

                    if (_embeddedImages.Count == 0)
                    {
                        _embeddedImages = null;
                    }
                }
            }
        }

        /// <summary>
        /// Is called when the object should be serialized.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void SerializeObjectDataCallback(SerializationWriter writer)
        {
            writer.Write(_applyHtmlSignature);
            writer.Write(_applyPlainSignature);
            // Writing also rewrites the stored fields with the converted text, so after a save the
            // instance itself holds the configuration-specific default.
            _plainSignature = ConvertDefaultSignature(_plainSignature);
            writer.Write(_plainSignature);
            _htmlSignature = ConvertDefaultSignature(_htmlSignature);
            writer.Write(_htmlSignature);
            // A null list is written as a count of zero, which the reader turns back into null.
            int imagesCount = _embeddedImages == null ? 0 : _embeddedImages.Count;
            writer.Write(imagesCount);
            for (int i = 0; i != imagesCount; i++)
            {
                EmbeddedImageData imageData = _embeddedImages[i];
                int imageLength = imageData.ImageData.Length;
                writer.Write(imageLength);
                // An image with an empty byte array is written as its length alone. The reader
                // then skips it, so it is dropped on the next load.
                if (imageLength != 0)
                {
                    writer.Write(imageData.Name);
                    writer.WriteBytesDirect(imageData.ImageData);
                    writer.Write(imageData.ContentType);
                }
            }
        }

        #endregion Overridden methods

        #region Public properties

        /// <summary>
        /// Gets/sets a bool value indicating whether the plain signature should be applied.
        /// </summary>
        internal bool ApplyPlainSignature
        {
            get { return _applyPlainSignature; }
            set { _applyPlainSignature = value; }
        }

        /// <summary>
        /// Gets/sets the plain signature.
        /// </summary>
        internal string PlainSignature
        {
            get { return _plainSignature; }
            // When TrimEnd is given an empty character array, it removes trailing whitespace only.
            // The leading blank lines of the plain defaults are kept, so they still match the
            // constants that ConvertDefaultSignature compares against.
            set { _plainSignature = value.TrimEnd(new char[] { }); }
        }

        /// <summary>
        /// Gets/sets a bool value indicating whether the HTML signature should be applied.
        /// </summary>
        internal bool ApplyHtmlSignature
        {
            get { return _applyHtmlSignature; }
            set { _applyHtmlSignature = value; }
        }

        /// <summary>
        /// Gets/sets the HTML signature.
        /// </summary>
        internal string HtmlSignature
        {
            get { return _htmlSignature; }
            // Whitespace is trimmed from both ends. The HTML defaults start and end with tags, so
            // trimming leaves them unchanged.
            set { _htmlSignature = value.Trim(); }
        }

        /// <summary>
        /// Gets/sets the list of embdded image data.
        /// </summary>
        internal List<EmbeddedImageData> Images
        {
            // When no images are stored, a new empty list is returned and not kept. Anything added
            // to that list is lost, so changes must be applied through the setter.
            get
            {
                if (_embeddedImages == null)
                {
                    return new List<EmbeddedImageData>(0);
                }

                return _embeddedImages;
            }
            // An empty list is stored as null to keep the null-or-non-empty rule. A non-empty list
            // is stored by reference, not copied.
            set { _embeddedImages = value.Count == 0 ? null : value; }
        }

        #endregion Public properties

        #region IPolicyActionSettings Members

        /// <summary>
        /// The version of the settings. The version number is incremented when
        /// the content or interpretation of the settings has changed.
        /// </summary>
        public override uint Version
        {
            get
            {
                return VERSION;
            }
        }

        /// <summary>
        /// Converts both signatures in place through the property setters, which also trim them,
        /// and returns the same instance.
        /// </summary>
        internal static SignaturePolicyActionSettings ConvertDefaultSignature(SignaturePolicyActionSettings settings)
        {
            settings.HtmlSignature = ConvertDefaultSignature(settings.HtmlSignature);
            settings.PlainSignature = ConvertDefaultSignature(settings.PlainSignature);
            return settings;
        }

        /// <summary>
        /// Any of the four defaults of a format maps to the anti-spam and anti-virus default of
        /// that format when the antivirus engine is available and updates are enabled. Otherwise it
        /// maps to the anti-spam default. For example, the generic plain default with the engine
        /// available but updates off becomes the plain anti-spam default. Any other text is
        /// returned unchanged.
        /// </summary>
        internal static string ConvertDefaultSignature(string signature)
        {
            if (signature == DEFAULT_HTML_SIGNATURE_GENERIC || signature == DEFAULT_HTML_SIGNATURE_ANTISPAM || signature == DEFAULT_HTML_SIGNATURE_ANTISPAM_ANTIVIRUS || signature == DEFAULT_HTML_SIGNATURE_ANTIVIRUS)
            {
                if (Configuration.AntivirusEngineAvailable && Configuration.AntivirusUpdateEnabled)
                {
                    signature = DEFAULT_HTML_SIGNATURE_ANTISPAM_ANTIVIRUS;
                }
                else
                {
                    signature = DEFAULT_HTML_SIGNATURE_ANTISPAM;
                }
            }
            else if (signature == DEFAULT_PLAIN_SIGNATURE_GENERIC || signature == DEFAULT_PLAIN_SIGNATURE_ANTISPAM || signature == DEFAULT_PLAIN_SIGNATURE_ANTISPAM_ANTIVIRUS || signature == DEFAULT_PLAIN_SIGNATURE_ANTIVIRUS)
            {
                if (Configuration.AntivirusEngineAvailable && Configuration.AntivirusUpdateEnabled)
                {
                    signature = DEFAULT_PLAIN_SIGNATURE_ANTISPAM_ANTIVIRUS;
                }
                else
                {
                    signature = DEFAULT_PLAIN_SIGNATURE_ANTISPAM;
                }
            }

            return signature;
        }

        /// <summary>
        /// Equivalent to the parameterless constructor, but both generic defaults are already
        /// swapped for the texts that fit the current antivirus configuration.
        /// </summary>
        internal static SignaturePolicyActionSettings CreateDefaultSettings()
        {
            SignaturePolicyActionSettings settings = new SignaturePolicyActionSettings();
            settings.PlainSignature = ConvertDefaultSignature(settings.PlainSignature);
            settings.HtmlSignature = ConvertDefaultSignature(settings.HtmlSignature);
            return settings;
        }

        /// <summary>
        /// Validate a settings instance since properties can be set manually.
        /// </summary>
        /// <returns>True if the settings instance is valid, otherwise false.</returns>
        public bool Validate()
        {
            return true;
        }

        #region IJSONSerializableObject Members

        /// <summary>
        /// Writes the fields as they are, with no default conversion. A null image list is passed
        /// to the writer as null.
        /// </summary>
        public void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize(writer.CreateAttributeSerializer("ApplyHtmlSignature", _applyHtmlSignature)
                           , writer.CreateAttributeSerializer("ApplyPlainSignature", _applyPlainSignature)
                           , writer.CreateAttributeSerializer("HtmlSignature", _htmlSignature)
                           , writer.CreateAttributeSerializer("PlainSignature", _plainSignature)
                           , writer.CreateAttributeSerializer("EmbeddedImages", _embeddedImages));
        }

        /// <summary>
        /// Attributes missing from the JSON fall back to the defaults given here. Both signatures
        /// fall back to the anti-spam texts, not the generic ones. The text read is stored without
        /// trimming or conversion.
        /// </summary>
        public void JsonDeserialize(JsonReader reader)
        {
            reader.Deserialize(reader.CreateAttributeDeserializer("ApplyHtmlSignature", (bool v) => { _applyHtmlSignature = v; }, DEFAULT_APPLY_HTML_SIGNATURE)
                             , reader.CreateAttributeDeserializer("ApplyPlainSignature", (bool v) => { _applyPlainSignature = v; }, DEFAULT_APPLY_PLAIN_SIGNATURE)
                             , reader.CreateAttributeDeserializer("HtmlSignature", (string v) => { _htmlSignature = v; }, DEFAULT_HTML_SIGNATURE_ANTISPAM)
                             , reader.CreateAttributeDeserializer("PlainSignature", (string v) => { _plainSignature = v; }, DEFAULT_PLAIN_SIGNATURE_ANTISPAM)
                             , reader.CreateAttributeDeserializer("EmbeddedImages", (List<EmbeddedImageData> v) => { _embeddedImages = v; }, (List<EmbeddedImageData>)null));

            // An empty array in the JSON would leave an empty list, so it is turned into null like
            // every other path that stores images.
            if (_embeddedImages != null && _embeddedImages.Count == 0)
            {
                _embeddedImages = null;
            }
        }

        #endregion

        #region ICloneable<IPolicyActionSettings> Members

        /// <summary>
        /// Returns an independent settings object made by the private copy constructor. The new
        /// modifier hides the Clone inherited from the base settings class.
        /// </summary>
        public new IPolicyActionSettings Clone()
        {
            return new SignaturePolicyActionSettings(this);
        }

        #endregion

        #endregion
    }
}
