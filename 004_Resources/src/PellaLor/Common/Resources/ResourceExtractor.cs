/*
 * Reads embedded manifest resources from an assembly and returns them as a Bitmap, a byte array, a
 * string, an open stream or a file on disk. Each overload without an Assembly argument forwards to
 * its twin with Assembly.GetExecutingAssembly(), which is the assembly that contains this class,
 * not the caller's. All lookups go through GetManifestResourceStream, either directly or via
 * GetAssemblyResourceStream. Failures while reading are caught, so a missing or unreadable
 * resource comes back as null or false instead of an exception. Streams opened here are closed in
 * finally blocks before the method returns.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace PellaLor.Common.Resources
{
    public static class ResourceExtractor
    {

        /// <summary>
        /// Looks the resource up in this class's own assembly, so a resource embedded in a calling
        /// assembly is not found here; pass that assembly to the overload below.
        /// </summary>
        public static Bitmap LoadBitmap(string resourceName)
        {
            return LoadBitmap(resourceName, Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// Returns null when the resource is missing or is not a readable image. The resource
        /// stream is closed once the Bitmap is built; the Bitmap keeps an in-memory copy open.
        /// </summary>
        public static Bitmap LoadBitmap(string resourceName, Assembly assembly)
        {
            Bitmap BIMG = null;
            System.IO.Stream STRM = null;
            try
            {
                // A missing resource yields a null stream, which makes the copy below
                // throw; the catch turns that into a null result.
                STRM = GetAssemblyResourceStream(resourceName, assembly);
                // A Bitmap needs its source stream to stay readable for as long as it lives, so it
                // is built from this copy and the resource stream can be closed; Position is
                // rewound because CopyTo leaves it at the end.
                MemoryStream copy = new MemoryStream();
                STRM.CopyTo(copy);
                copy.Position = 0;
                // Bytes that are not a supported image make this constructor throw, and the catch
                // turns that into a null result.
                BIMG = new Bitmap(copy);
            }
            catch (Exception exc)
            {
            }
            finally
            {
                if (STRM != null)
                {
                    STRM.Close();
                    STRM.Dispose();
                    STRM = null;
                }
            }
            return BIMG;
        }

        /// <summary>
        /// Loads the image, redraws it into a new bitmap and then makes one colour transparent.
        /// transparentCoordinates must lie inside the image, because GetPixel throws otherwise and
        /// that call is not inside any catch. A missing or unreadable resource returns null before
        /// that step is reached.
        /// </summary>
        public static Bitmap LoadBitmap(string resourceName, Point transparentCoordinates, Assembly assembly)
        {
            Bitmap BIMG = LoadBitmap(resourceName, assembly);
            if (BIMG != null)
            {
                // Creation of a memory image.
                System.Drawing.Graphics dummyGraphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero);
                // The new bitmap takes its resolution from a screen Graphics created from a zero
                // window handle, and it does not depend on the loaded bitmap, which is disposed
                // once it has been drawn.
                Bitmap memoryImage = new Bitmap(BIMG.Width, BIMG.Height, dummyGraphics);
                dummyGraphics.Dispose();
                dummyGraphics = null;

                // Draw image to memory image.
                dummyGraphics = System.Drawing.Graphics.FromImage(memoryImage);
                // Passing the width and height keeps the pixel size fixed even when the source and
                // target resolutions differ.
                dummyGraphics.DrawImage(BIMG, 0, 0, BIMG.Width, BIMG.Height);	// Draw the image with the same dimensions
                dummyGraphics.Dispose();
                dummyGraphics = null;

                // Remove resource from image.
                BIMG.Dispose();
                BIMG = null;

                // Copy memoryImage to resource.
                BIMG = memoryImage;

                // Make the color at the given coordinates transparent.
                Color color = BIMG.GetPixel(transparentCoordinates.X, transparentCoordinates.Y);
                // Every pixel of exactly this colour becomes transparent, not only the sampled
                // pixel; for example, (0, 0) clears every pixel that matches the top-left corner's
                // colour.
                BIMG.MakeTransparent(color);
            }
            return BIMG;
        }


        /// <summary>
        /// Reads the resource and loads it to a byte array
        /// </summary>
        /// <param name="resourceName">Name of the resource</param>
        /// <returns>Resource as binary array</returns>
        public static byte[] LoadFile(string resourceName)
        {
            return LoadFile(resourceName, Assembly.GetExecutingAssembly());
        }


        /// <summary>
        /// Reads the resource and loads it to a byte array
        /// </summary>
        /// <param name="resourceName">Name of the resource</param>
        /// <param name="assembly">The assembly where this resource exists</param>
        /// <returns>Resource as binary array</returns>
        public static byte[] LoadFile(string resourceName, Assembly assembly)
        {
            byte[] resource = null;
            System.IO.Stream STRM = null;
            try
            {
                // A missing resource gives a null stream, so reading Length throws and the method
                // returns null; an empty resource returns a zero-length array.
                STRM = GetAssemblyResourceStream(resourceName, assembly);
                int length = (int)STRM.Length;
                resource = new byte[length];
                STRM.Read(resource, 0, length);
            }
            catch (Exception exc)
            {
            }
            finally
            {
                if (STRM != null)
                {
                    STRM.Close();
                    STRM.Dispose();
                    STRM = null;
                }
            }
            return resource;
        }


        public static bool ExtractAssemblyResource(string resourcePath, string destinationPath)
        {
            return ExtractAssemblyResource(resourcePath, destinationPath, Assembly.GetExecutingAssembly());
        }


        /// <summary>
        /// Returns true only after the whole buffer has been written; any failure, such as a
        /// missing resource, an invalid destination path or a file that cannot be deleted, returns
        /// false.
        /// </summary>
        public static bool ExtractAssemblyResource(string resourcePath, string destinationPath, Assembly assembly)
        {
            System.IO.FileStream fileStream = null;
            try
            {
                //clean the destination path from all quotes
                destinationPath = destinationPath.Replace("\"", "");

                // The byte overload sets buffer to null and returns false when the resource is
                // missing, so nothing on disk is touched in that case.
                byte[] buffer = null;
                if (ExtractAssemblyResource(resourcePath, ref buffer, assembly))
                {
                    if (File.Exists(destinationPath))
                    {
                        File.Delete(destinationPath);
                    }
                    // The write buffer is sized to the whole resource, and FileShare.None keeps
                    // other handles out until the finally block flushes and closes the file, which
                    // runs after the return below.
                    fileStream = new FileStream(destinationPath, FileMode.Create, FileAccess.Write,
                        FileShare.None, buffer.Length, false);

                    fileStream.Write(buffer, 0, buffer.Length);
                    return true;
                }
            }
            catch (Exception exc)
            {
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Flush();
                    fileStream.Close();
                    fileStream.Dispose();
                    fileStream = null;
                }
            }
            return false;
        }


        public static bool ExtractAssemblyResource(string resourcePath, out string content)
        {
            return ExtractAssemblyResource(resourcePath, out content, Assembly.GetExecutingAssembly());
        }


        /// <summary>
        /// The encoding comes from a byte order mark when the resource has one and otherwise
        /// defaults to UTF-8. A missing resource gives a null stream, so the StreamReader
        /// constructor throws and the method returns false with content left null.
        /// </summary>
        public static bool ExtractAssemblyResource(string resourcePath, out string content, Assembly assembly)
        {
            content = null;
            System.IO.StreamReader sr = null;
            try
            {
                sr = new System.IO.StreamReader(GetAssemblyResourceStream(resourcePath, assembly), true);
                content = sr.ReadToEnd();
                return true;
            }
            catch (Exception exc)
            {
                return false;
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                    sr.Dispose();
                    sr = null;
                }
            }
        }


        public static bool ExtractAssemblyResource(string resourcePath, ref byte[] content)
        {
            return ExtractAssemblyResource(resourcePath, ref content, Assembly.GetExecutingAssembly());
        }


        /// <summary>
        /// Unlike the other readers, this one calls GetManifestResourceStream directly, so a null
        /// resourcePath or assembly also ends in the catch; on any failure content is reset to
        /// null.
        /// </summary>
        public static bool ExtractAssemblyResource(string resourcePath, ref byte[] content, Assembly assembly)
        {
            System.IO.Stream sr = null;
            try
            {
                sr = assembly.GetManifestResourceStream(resourcePath);
                int length = (int)sr.Length;
                content = new byte[length];
                sr.Read(content, 0, length);
                return true;
            }
            catch (Exception exc)
            {
                content = null;
                return false;
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                    sr.Dispose();
                    sr = null;
                }
            }
        }


        public static System.IO.Stream GetAssemblyResourceStream(string resourcePath)
        {
            return GetAssemblyResourceStream(resourcePath, Assembly.GetExecutingAssembly());
        }


        /// <summary>
        /// Returns null when the resource is absent or the lookup throws, for instance on a null
        /// name; a returned stream belongs to the caller, who must dispose it.
        /// </summary>
        public static System.IO.Stream GetAssemblyResourceStream(string resourcePath, Assembly assembly)
        {
          System.IO.Stream stream = null;
            try
            {
                stream = assembly.GetManifestResourceStream(resourcePath);
            }
            catch (Exception e)
            {
                stream = null;
            }
            return stream;
        }
    }
}
