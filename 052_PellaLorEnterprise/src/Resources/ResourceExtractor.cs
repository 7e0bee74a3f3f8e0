/*
 * Reads resources embedded in an assembly's manifest and returns them as a Bitmap, a byte array, a
 * string, a file written to disk or the raw stream. Each overload without an Assembly parameter
 * forwards to the one that takes it and passes Assembly.GetExecutingAssembly(). That is the
 * assembly containing this class, so resources in other assemblies need the explicit overload.
 * Every read ends in GetAssemblyResourceStream or GetManifestResourceStream. Most failures are
 * caught, so loaders return null and extractors return false instead of throwing.
 */
using System;
using System.IO;
using System.Reflection;
using System.Drawing;

namespace PellaLor.Enterprise.Resources
{
    /// <summary>
    /// Loads resources embedded in an assembly.
    /// </summary>
    public class ResourceExtractor
    {
        /// <summary>
        /// Every member is static, so the private constructor keeps the class from being
        /// instantiated.
        /// </summary>
        private ResourceExtractor()
        {
        }

        #region Public Methods
        public static Bitmap LoadBitmap(string resourceName)
        {
            return ResourceExtractor.LoadBitmap(resourceName, Assembly.GetExecutingAssembly());
        }

        public static Bitmap LoadBitmap(string resourceName, Point transparentCoordinates)
        {
            // Unlike the other loaders, this overload has no catch: if the resource is missing, b
            // is null and b.Width throws NullReferenceException to the caller.
            Bitmap b = ResourceExtractor.LoadBitmap(resourceName, Assembly.GetExecutingAssembly());

            // Create as new, blank bitmap the same size as original.
            Graphics newImage = System.Drawing.Graphics.FromHwnd(IntPtr.Zero);
            // Bitmap(width, height, Graphics) takes its resolution from a Graphics for the desktop
            // window and gives a 32bpp ARGB image that MakeTransparent can alter. That Graphics is
            // disposed at once because only its resolution was needed.
            Bitmap newTransparentBitmap = new Bitmap(b.Width, b.Height, newImage);
            newImage.Dispose();

            // Create graphics for the new bitmap
            newImage = System.Drawing.Graphics.FromImage(newTransparentBitmap);

            // Copy the old image to the new, blank bitmap.
            newImage.DrawImage(b, 0, 0, b.Width, b.Height);
            newImage.Dispose();

            // GetPixel throws ArgumentOutOfRangeException for coordinates outside the image; for
            // example, Point(0, 0) samples the top-left pixel as the key color.
            Color myRGB = newTransparentBitmap.GetPixel(transparentCoordinates.X, transparentCoordinates.Y);
            // MakeTransparent makes every pixel with exactly that color transparent, not only the
            // sampled one.
            newTransparentBitmap.MakeTransparent(myRGB);

            return newTransparentBitmap;
        }

        public static Bitmap LoadBitmap(string resourceName, Assembly assembly)
        {
            Bitmap bitmap = null;
            Stream stream = null;
            try
            {
                // GetAssemblyResourceStream returns null for an unknown name, so stream.CopyTo
                // then throws. The catch below turns that, and any decoding error, into a null
                // result.
                stream = ResourceExtractor.GetAssemblyResourceStream(resourceName, assembly);
                // GDI+ needs the stream behind a Bitmap to stay open for the bitmap's lifetime.
                // The data is therefore copied into a MemoryStream that the bitmap keeps, and the
                // resource stream can be closed in finally. Position is reset to 0 because CopyTo
                // leaves it at the end.
                MemoryStream copy = new MemoryStream();
                stream.CopyTo(copy);
                copy.Position = 0;
                bitmap = new Bitmap(copy);
            }
            catch (Exception) {}
			finally
			{
				if (stream != null)
				{
					stream.Close();
				}
			}

            return bitmap;
        }

        public static byte[] LoadFile(string resourceName)
        {
            return ResourceExtractor.LoadFile(resourceName, Assembly.GetExecutingAssembly());
        }

        public static byte[] LoadFile(string resourceName, Assembly assembly)
        {
            byte[] iconContent = null;
            Stream stream = null;
            try
            {
                stream = ResourceExtractor.GetAssemblyResourceStream(resourceName, assembly);

                // The buffer is sized from the stream's Length cast to int and filled with one
                // Read call. A missing resource leaves stream null; the catch swallows the
                // exception and null is returned.
                int byteCount = (int)stream.Length;
                iconContent = new byte[byteCount];
                stream.Read(iconContent, 0, byteCount);
            }
            catch (Exception)
            {
            }
			finally
			{
				if (stream != null)
				{
					stream.Close();
				}
			}
            return iconContent;
        }

        public static bool ExtractAssemblyResource(string resourcePath, string destinationPath)
        {
            return ResourceExtractor.ExtractAssemblyResource(resourcePath, destinationPath, Assembly.GetExecutingAssembly());
        }

        public static bool ExtractAssemblyResource(string resourcePath, string destinationPath, Assembly assembly)
        {
            try
            {
                // Quotes are removed so that a path passed in quoted form, such as from a command
                // line, can still be opened.
                destinationPath = destinationPath.Replace("\"", "");
                byte[] b = null;
                // The private byte overload loads the whole resource. If it returns false
                // (resource missing or unreadable), this method returns false without touching the
                // destination.
                if (ResourceExtractor.ExtractAssemblyResource(resourcePath, out b, assembly))
                {
                    // An existing file is deleted before writing, so the destination ends up
                    // holding only the resource bytes.
                    if (File.Exists(destinationPath))
                    {
                        File.Delete(destinationPath);
                    }
                    // The buffer size equals the resource length. An empty resource gives 0, which
                    // FileStream rejects with ArgumentOutOfRangeException, so the outer catch
                    // returns false; the same catch covers I/O and access errors.
                    using (FileStream fs = new FileStream(destinationPath, FileMode.Create, FileAccess.Write, FileShare.None, b.Length, false))
                    {
                        fs.Write(b, 0, b.Length);
                        fs.Flush();
                        fs.Close();
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool ExtractAssemblyResource(string resourcePath, out string content)
        {
            content = null;
            try
            {
                // Always reads from the executing assembly, and StreamReader detects the encoding
                // from a byte order mark. A missing resource passes null to StreamReader, which
                // throws, and the method returns false with content still null.
                using (StreamReader sr = new StreamReader(ResourceExtractor.GetAssemblyResourceStream(resourcePath), true))
                {
                    content = sr.ReadToEnd();
                    sr.Close();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool ExtractAssemblyResource(string resourcePath, out byte[] content)
        {
            return ResourceExtractor.ExtractAssemblyResource(resourcePath, out content, Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// content must be assigned on every path because it is an out parameter. For a missing
        /// resource sr is null, so sr.Length throws inside the using, and the catch sets content to
        /// null and returns false.
        /// </summary>
        private static bool ExtractAssemblyResource(string resourcePath, out byte[] content, Assembly assembly)
        {
            try
            {
                using (Stream sr = assembly.GetManifestResourceStream(resourcePath))
                {
                    int size = (int)sr.Length;
                    content = new byte[size];

                    sr.Read(content, 0, size);
                    sr.Close();
                }
                return true;
            }
            catch (Exception)
            {
                content = null;
                return false;
            }
        }

        public static Stream GetAssemblyResourceStream(string resourcePath)
        {
            return ResourceExtractor.GetAssemblyResourceStream(resourcePath, Assembly.GetExecutingAssembly());
        }
        /// <summary>
        /// GetManifestResourceStream returns null when no resource has that name, and the catch
        /// maps exceptions (for example a null name) to null as well, so callers must check for
        /// null. The caller owns the returned stream and must close it.
        /// </summary>
        public static Stream GetAssemblyResourceStream(string resourcePath, Assembly assembly)
        {
            Stream sr = null;
            try
            {
                sr = assembly.GetManifestResourceStream(resourcePath);
            }
            catch (Exception)
            {
                sr = null;
            }
            return sr;
        }
        #endregion
    }
}
