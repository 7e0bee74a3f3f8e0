/*
 * Reads manifest resources embedded in an assembly and returns them as a Bitmap, a byte array, a
 * string, a file on disk or a raw Stream. Overloads without an Assembly parameter use
 * Assembly.GetExecutingAssembly(), which is the assembly containing this class, not the caller's.
 * Most paths run through GetAssemblyResourceStream or GetManifestResourceStream. They turn a
 * missing resource or an exception into a null or false result instead of throwing.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace PellaLor.Enterprise.Resources
{
    public class ResourceExtractor
    {
        private ResourceExtractor()
        {
        }

        public static Bitmap LoadBitmap(string resourceName)
        {
            return LoadBitmap(resourceName, Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// The resource must exist: this overload catches nothing, so a null bmpOrig throws at the
        /// Width read. Coordinates outside the image make GetPixel throw.
        /// </summary>
        public static Bitmap LoadBitmap(string resourceName, Point transparentCoordinates)
        {
            Bitmap bmpOrig = LoadBitmap(resourceName, Assembly.GetExecutingAssembly());

            //	take the color at the given coordinates of the bmp as transparentcolor

            Graphics nullGraphics = Graphics.FromHwnd(IntPtr.Zero);
            // The image is redrawn onto a new bitmap created from the screen's Graphics
            // (FromHwnd(IntPtr.Zero)). Every pixel matching the colour found at
            // transparentCoordinates then becomes transparent, so Point(0,0) clears the top-left
            // colour everywhere in the image.
            Bitmap destBmp = new Bitmap(bmpOrig.Width, bmpOrig.Height, nullGraphics);
            nullGraphics.Dispose();

            Graphics bmpGraphics = Graphics.FromImage(destBmp);
            bmpGraphics.DrawImage(bmpOrig, 0, 0, bmpOrig.Width, bmpOrig.Height);
            bmpGraphics.Dispose();

            Color transparentColor = destBmp.GetPixel(transparentCoordinates.X, transparentCoordinates.Y);
            destBmp.MakeTransparent(transparentColor);

            return destBmp;
        }

        public static Bitmap LoadBitmap(string resourceName, Assembly assembly)
        {
            Bitmap result = null;
            Stream resourceStream = null;

            try
            {
                resourceStream = GetAssemblyResourceStream(resourceName, assembly);
                // The data is copied into a MemoryStream because a Bitmap built from a stream
                // needs that stream open for its whole lifetime, and the resource stream is closed
                // in the finally block.
                MemoryStream copy = new MemoryStream();
                resourceStream.CopyTo(copy);
                copy.Position = 0;
                result = new Bitmap(copy);
            }
            catch (Exception)
            {
            }
            finally
            {
                if (resourceStream != null)
                {
                    resourceStream.Close();
                }
            }

            // Null when the resource is missing, since CopyTo on a null stream throws, or when the
            // data is not a readable image.
            return result;
        }

        public static byte[] LoadFile(string resourceName)
        {
            return LoadFile(resourceName, Assembly.GetExecutingAssembly());
        }

        public static byte[] LoadFile(string resourceName, Assembly assembly)
        {
            byte[] result = null;
            Stream resourceStream = null;

            try
            {
                resourceStream = GetAssemblyResourceStream(resourceName, assembly);

                // The buffer is sized from the stream's Length and filled with a single Read call.
                // Any failure, including a missing resource, leaves the result null.
                int length = (int)resourceStream.Length;
                result = new byte[length];
                resourceStream.Read(result, 0, length);
            }
            catch (Exception)
            {
            }
            finally
            {
                if (resourceStream != null)
                {
                    resourceStream.Close();
                }
            }

            return result;
        }

        public static bool ExtractAssemblyResource(string resourcePath, string destinationPath)
        {
            return (ExtractAssemblyResource(resourcePath, destinationPath, Assembly.GetExecutingAssembly()));
        }

        public static bool ExtractAssemblyResource(string resourcePath, string destinationPath, Assembly assembly)
        {
            try
            {
                // Quote characters are stripped so that a quoted path still names a valid file.
                destinationPath = destinationPath.Replace("\"", "");

                byte[] bytes = null;
                if (ExtractAssemblyResource(resourcePath, out bytes, assembly) == true)
                {
                    // Any existing file is deleted first. Any exception from the read, the delete
                    // or the write makes the method return false.
                    if (File.Exists(destinationPath) == true)
                    {
                        File.Delete(destinationPath);
                    }

                    using (FileStream file = new FileStream(destinationPath, FileMode.Create,
                                                            FileAccess.Write, FileShare.None, bytes.Length, false))
                    {
                        file.Write(bytes, 0, bytes.Length);
                        file.Flush();
                        file.Close();
                    }

                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                return (false);
            }
        }

        public static bool ExtractAssemblyResource(string resourcePath, out string content)
        {
            content = null;

            try
            {
                // The true argument lets StreamReader choose the encoding from a byte order mark.
                // A missing resource gives a null stream, which the StreamReader constructor
                // rejects, so the method returns false with content null.
                using (StreamReader streamReader = new StreamReader(GetAssemblyResourceStream(resourcePath), true))
                {
                    content = streamReader.ReadToEnd();
                    streamReader.Close();
                }

                return (true);
            }
            catch (Exception)
            {
                return (false);
            }
        }

        public static bool ExtractAssemblyResource(string resourcePath, out byte[] content)
        {
            return ExtractAssemblyResource(resourcePath, out content, System.Reflection.Assembly.GetExecutingAssembly());
        }

        private static bool ExtractAssemblyResource(string resourcePath, out byte[] content, Assembly assembly)
        {
            try
            {
                // A missing resource makes GetManifestResourceStream return null, the Length read
                // throws, and the catch returns false with content null.
                using (Stream resourceStream = assembly.GetManifestResourceStream(resourcePath))
                {
                    int length = (int)resourceStream.Length;
                    content = new byte[length];
                    resourceStream.Read(content, 0, length);
                    resourceStream.Close();
                }

                return (true);
            }
            catch (Exception)
            {
                content = null;
                return (false);
            }
        }

        public static Stream GetAssemblyResourceStream(string resourcePath)
        {
            return GetAssemblyResourceStream(resourcePath, Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// The caller owns the returned stream and must close it. Null means the name was not found
        /// or the lookup threw.
        /// </summary>
        public static Stream GetAssemblyResourceStream(string resourcePath, Assembly assembly)
        {
            Stream result = null;

            try
            {
                result = assembly.GetManifestResourceStream(resourcePath);
            }
            catch (Exception)
            {
                result = null;
            }

            return result;
        }
    }
}
