using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Drawing
{
    /// <summary>
    /// Saves images as JPEG of a given quality (0 to 100), for the product's mails and charts.
    /// </summary>
    public static class ImageHelper
    {
        /// <summary>
        /// Writes the image to the stream as a JPEG of the given quality.
        /// </summary>
        public static void SaveBitmapToJpegStream(Stream outputStream, Image image, long quality)
        {
            ImageCodecInfo jpegCodec = null;
            foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageEncoders())
            {
                if (codec.FormatID == ImageFormat.Jpeg.Guid)
                {
                    jpegCodec = codec;
                    break;
                }
            }

            if (jpegCodec == null)
            {
                image.Save(outputStream, ImageFormat.Jpeg);
                return;
            }

            using (EncoderParameters parameters = new EncoderParameters(1))
            {
                parameters.Param[0] = new EncoderParameter(Encoder.Quality, quality);
                image.Save(outputStream, jpegCodec, parameters);
            }
        }

        /// <summary>
        /// Gives the image as the bytes of a JPEG of the given quality.
        /// </summary>
        public static byte[] SaveBitmapToJpegBytes(Image image, long quality)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                SaveBitmapToJpegStream(stream, image, quality);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Gives the image as a buffer holding a JPEG of the given quality.
        /// </summary>
        public static IASCIIStringBuffer SaveBitmapToJpegASCIIStringBuffer(Image image, long quality)
        {
            return new ASCIIStringBuffer(SaveBitmapToJpegBytes(image, quality));
        }
    }
}
