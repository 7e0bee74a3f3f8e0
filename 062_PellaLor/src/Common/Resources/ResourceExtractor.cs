/*
 * Reads manifest resources embedded in an assembly, either as raw bytes or as text decoded by a
 * StreamReader. Every method reports failure through its return value instead of an exception.
 * LoadFile returns null, the ExtractAssemblyResource overloads return false with null content, and
 * GetAssemblyResourceStream returns null. Any stream or reader that was opened is closed in a
 * finally block.
 */
using System;
using System.IO;
using System.Reflection;

namespace PellaLor.Common.Resources
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class ResourceExtractor
    {
        public static byte[] LoadFile(string resourceName)
        {
            // GetExecutingAssembly here is the assembly compiled with this class, not the caller's
            // assembly.
            return LoadFile(resourceName, Assembly.GetExecutingAssembly());
        }

        public static byte[] LoadFile(string resourceName, Assembly assembly)
        {
            byte[] fileContent = null;
            Stream s = null;
            try
            {
                // A missing resource gives a null stream, so s.Length throws. The catch swallows
                // that and the method returns null.
                s = GetAssemblyResourceStream(resourceName, assembly);
                int length = (int) s.Length;
                fileContent = new byte[length];
                s.Read(fileContent, 0, length);
            }
            catch (Exception)
            {
            }
            finally
            {
                if (s != null)
                {
                    s.Close();
                    s.Dispose();
                    s = null;
                }
            }
            return fileContent;
        }

        public static bool ExtractAssemblyResource(string resourcePath, out string content)
        {
            return ExtractAssemblyResource(resourcePath, out content, Assembly.GetExecutingAssembly());
        }

        public static bool ExtractAssemblyResource(string resourcePath, out string content, Assembly assembly)
        {
            content = null;

            StreamReader reader = null;
            try
            {
                // With BOM detection on, a byte order mark chooses the encoding, and otherwise
                // StreamReader reads UTF-8. A null stream makes the constructor throw, which
                // returns false.
                reader = new StreamReader(GetAssemblyResourceStream(resourcePath, assembly), true);
                content = reader.ReadToEnd();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                    reader = null;
                }
            }
        }

        /// <summary>
        /// Unlike LoadFile, this calls GetManifestResourceStream directly. It reports failure
        /// through both the false return and content reset to null.
        /// </summary>
        public static bool ExtractAssemblyResource(string resourcePath, ref byte[] content, Assembly assembly)
        {
            Stream stream = null;
            try
            {
                stream = assembly.GetManifestResourceStream(resourcePath);
                int length = (int)stream.Length;
                content = new byte[length];
                stream.Read(content, 0, length);
                return true;
            }
            catch (Exception)
            {
                content = null;
                return false;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                    stream = null;
                }
            }
        }

        /// <summary>
        /// A null result means either that no resource has that name or that the lookup threw.
        /// </summary>
        public static Stream GetAssemblyResourceStream(string resourcePath, Assembly assembly)
        {
            Stream stream = null;
            try
            {
                stream = assembly.GetManifestResourceStream(resourcePath);
            }
            catch (Exception)
            {
                stream = null;
            }
            return stream;
        }
    }
}
