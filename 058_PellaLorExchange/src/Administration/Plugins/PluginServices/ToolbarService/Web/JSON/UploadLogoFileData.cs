using System;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Web.WebMethods.Utility.JSON;
using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService;

namespace PellaLor.Exchange.Administration.Plugins.PluginServices.ToolbarService.Web.JSON
{
    /// <summary>
    /// Result of a logo upload sent back to the console. It can only be serialized.
    /// </summary>
    public sealed class UploadLogoFileData : FileDataBase<byte>
    {
        private readonly byte[] _logoImage;
        private readonly bool _compressed;


        /// <summary>
        /// Initializes a new instance of the <see cref="UploadLogoFileData"/> class for reading a serialization.
        /// </summary>
        public UploadLogoFileData()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UploadLogoFileData"/> class.
        /// </summary>
        /// <param name="logoBitmap">The logo bitmap.</param>
        private UploadLogoFileData(byte[] logoImage, byte[] logoBitmap, bool compressed, string filename, string mimeType)
            : base(logoBitmap, filename, mimeType)
        {
            _logoImage = logoImage;
            _compressed = compressed;
        }

        /// <summary>
        /// Serializes the instance of this class into the specified JsonWriter.
        /// </summary>
        public override void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize(
                writer.CreateAttributeSerializer("Data", this._content, true),
                writer.CreateAttributeSerializer("Filename", this._filename, true),
                writer.CreateAttributeSerializer("MimeType", this._mimetype, true),
                writer.CreateAttributeSerializer("LogoImage", this._logoImage, true),
                writer.CreateAttributeSerializer("Compressed", this._compressed, true));
        }

        /// <summary>
        /// Deserialization of this class is not supported.
        /// </summary>
        /// <exception cref="System.NotSupportedException"></exception>
        public override void JsonDeserialize(JsonReader reader)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Validates whether the content of this instance consists of correct bytes.
        /// </summary>
        protected override bool ValidateContent()
        {
            // An upload with zero bytes of content is rejected.
            return _content.Length > 0;
        }


        internal static UploadLogoFileData Create(System.Web.HttpPostedFile file)
        {
            try
            {
                // A logo that comes back empty after formatting yields null, the same as an upload
                // that fails.
                byte[] formattedLogo = ToolbarServiceUsergroupSettings.EnsureDimensionsAndFormat(file.InputStream);

                if (formattedLogo.Length > 0)
                {
                    // The JPEG copy is made before compression because TryCompressLogo overwrites
                    // formattedLogo through its out parameter.
                    byte[] jpegData = ToolbarServiceUsergroupSettings.FormatLogoAsJPEG(formattedLogo);

                    bool compressed;
                    ToolbarServiceUsergroupSettings.TryCompressLogo(formattedLogo, out formattedLogo, out compressed);

                    // The arguments are the JPEG preview, the possibly compressed logo as the
                    // content, the compressed flag, and the file name and MIME type the client
                    // sent.
                    return new UploadLogoFileData(jpegData, formattedLogo, compressed, file.FileName, file.ContentType);
                }
            }
            catch
            {
                // Required.
            }

            // Any failure in reading, formatting or compressing the image is caught above, so null
            // is the only failure signal callers get.
            return null;
        }
    }
}
