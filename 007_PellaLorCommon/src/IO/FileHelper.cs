using System;
using System.IO;
using System.Text;
using Microsoft.Win32.SafeHandles;
using PellaLor.Common.Interop.C;
using PellaLor.Common.Interop.Win32;
using System.Runtime.InteropServices;

namespace PellaLor.Common.IO
{
    public static class FileHelper
    {
        #region CreateFileStream - File-save (with a safer version)

        /// <summary>
        /// A non-empty path goes through native CreateFile, with FileMode, FileAccess and FileShare
        /// mapped to Win32 values. Combined FileShare flags outside the listed cases map to 0,
        /// meaning no sharing.
        /// </summary>
        public static FileStream CreateFileStream(string path, FileMode mode, FileAccess access, FileShare share, int bufferSize)
        {
            // Mono takes no handle of a file opened outside it, so off Windows the file is opened by FileStream itself.
            if (!string.IsNullOrEmpty(path) && Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                uint dwCreationDisposition = 0;
                switch (mode)
                {
                    case FileMode.Open:
                        // Win32 creation dispositions used here: 1 CREATE_NEW, 2 CREATE_ALWAYS, 3
                        // OPEN_EXISTING, 4 OPEN_ALWAYS, 5 TRUNCATE_EXISTING. Append uses
                        // OPEN_ALWAYS and then seeks to the end.
                        dwCreationDisposition = 3;
                        break;

                    case FileMode.OpenOrCreate:
                        dwCreationDisposition = 4;
                        break;

                    case FileMode.Append:
                        dwCreationDisposition = 4;
                        break;

                    case FileMode.Create:
                        dwCreationDisposition = 2;
                        break;

                    case FileMode.Truncate:
                        dwCreationDisposition = 5;
                        break;

                    case FileMode.CreateNew:
                        dwCreationDisposition = 1;
                        break;
                }
                uint dwDesiredAccess = 0;
                switch (access)
                {
                    case FileAccess.Read:
                        // GENERIC_READ is 0x80000000, GENERIC_WRITE is 0x40000000, and ReadWrite
                        // is both bits combined.
                        dwDesiredAccess = 2147483648;
                        break;
                
                    case FileAccess.Write:
                        dwDesiredAccess = 1073741824;
                        break;
                
                    case FileAccess.ReadWrite:
                        dwDesiredAccess = 3221225472;
                        break;
                }
                uint dwShareMode = 0;
                switch (share)
                {
                    case FileShare.Delete:
                        dwShareMode = 4;
                        break;
                
                    case FileShare.Read:
                        dwShareMode = 1;
                        break;
                
                    case FileShare.Write:
                        dwShareMode = 2;
                        break;
                
                    case FileShare.ReadWrite:
                        dwShareMode = 3;
                        break;
                }
                SafeFileHandle safeHandle;
                try
                {
                    safeHandle = Win32Kernel.CreateFile(path, dwDesiredAccess, dwShareMode, IntPtr.Zero, dwCreationDisposition, 0, IntPtr.Zero);
                }
                catch (EntryPointNotFoundException)
                {
                    // Without the native function (Mono on Linux) the runtime's own file stream opens the file.
                    return new FileStream(path, mode, access, share, bufferSize);
                }
                if (safeHandle.IsInvalid)
                {
                    int hr = Marshal.GetLastWin32Error();
                    // Turns the Win32 error code into a managed exception.
                    Marshal.ThrowExceptionForHR(hr);
                }
                
                var fs = new FileStream(safeHandle, access, bufferSize);
                
                if (mode == FileMode.Append)
                {
                    fs.Seek(0L, SeekOrigin.End);
                }
                return fs;
            }
            else
            {
                // A null or empty path is handed to FileStream, which throws for it; off Windows every path is.
                return new FileStream(path, mode, access, share, bufferSize);
            }
        }

        #endregion

        /// <summary>
        /// Tries the native delete first and falls back to File.Delete. All errors are swallowed,
        /// including for a missing file.
        /// </summary>
        public static void FileDelete(string path)
        {
            { try { if (Win32Kernel.DeleteFile(path) != 0) { return; } } catch { } }
            { try { File.Delete(path); } catch { } }
        }

        /// <summary>
        /// FileCopy.
        /// </summary>
        /// <param name="srcPath">Source path.</param>
        /// <param name="dstPath">Destination path.</param>
        /// <returns>Returns true if the file was successfully copied otherwise false.</returns>
        public static bool FileCopy(string srcPath, string dstPath)
        {
            // This overload overwrites an existing destination.
            return FileCopy(srcPath, dstPath, true);
        }

        /// <summary>
        /// Makes a copy of a file, optionally the destination file will be overwritten
        /// if it already exists. A missing source or any copy error gives false.
        /// </summary>
        public static bool FileCopy(string srcPath, string dstPath, bool overwrite)
        {
            try
            {
                if (File.Exists(srcPath))
                {
                    File.Copy(srcPath, dstPath, overwrite);
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Moves a file, replacing the destination. A missing source or any move error gives false.
        /// </summary>
        public static bool FileMove(string srcPath, string dstPath)
        {
            try
            {
                if (File.Exists(srcPath))
                {
                    if (File.Exists(dstPath))
                    {
                        File.Delete(dstPath);
                    }
                    File.Move(srcPath, dstPath);
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        public static bool FileExists(string path)
        {
            bool result = !string.IsNullOrEmpty(path);
            if (result)
            {
                try
                {
                    result = File.Exists(path);
                }
                catch (Exception)
                {
                    result = false;
                }
            }
            return result;
        }

        public static bool FileSave(string path, string data, bool obfuscate, Encoding encoding)
		{
            return FileSave(path, encoding.GetBytes(data), obfuscate);
        }

        /// <summary>
        /// Saves the rest of the stream (from its current position) as the file.
        /// </summary>
        public static bool FileSave(string path, Stream data, bool obfuscate)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                data.CopyTo(memoryStream);
                return FileSave(path, memoryStream.ToArray(), obfuscate);
            }
        }

        /// <summary>
        /// Saves the content of the buffer as the file.
        /// </summary>
        public static bool FileSave(string path, PellaLor.Common.Datatypes.IASCIIStringBuffer data, bool obfuscate)
        {
            return FileSave(path, data.InternalBuffer, data.Length, obfuscate);
        }

        /// <summary>
        /// Saves the mail (its RFC 822 form) as the file.
        /// </summary>
        public static bool FileSave(string path, PellaLor.Common.Net.Mail.IMail mail, bool obfuscate)
        {
            return FileSave(path, mail.GetMailBytes(), obfuscate);
        }

        public static bool FileSave(string path, byte[] data, bool obfuscate)
        {
            return FileSave(path, data, data.Length, obfuscate);
        }

        public static bool FileSave(string path, byte[] data, int length, bool obfuscate)
        {
            bool result = true;
            FileStream fileStream = null;
            try
            {
                if (obfuscate)
                {
                    Obfuscator.Obfuscate(data, 0, length);
                }
				
				// size = 128 * 1024
                fileStream = FileHelper.CreateFileStream(path, FileMode.Create, FileAccess.Write, FileShare.Write, Math.Max(1, Math.Min(131072, length)));
				
                fileStream.Write(data, 0, length);
            }
            catch (Exception)
            {
                result = false;
            }
            finally
            {
                if (fileStream != null)
                {
                    // Flush is inside finally, so an error while flushing propagates out of the
                    // method instead of producing false.
                    fileStream.Flush();
                    fileStream.Close();
                    fileStream.Dispose();
                    fileStream = null;
                }
            }
            return result;
        }

        /// <summary>
        /// Reads a file that FileSave wrote: its bytes, deobfuscated when obfuscate is set. False
        /// (and null data) when the file cannot be read.
        /// </summary>
        public static bool FileLoad(string path, out byte[] data, bool obfuscate)
        {
            try
            {
                data = File.ReadAllBytes(path);
                if (obfuscate)
                {
                    Obfuscator.DeObfuscate(data, 0, data.Length);
                }
                return true;
            }
            catch (Exception)
            {
                data = null;
                return false;
            }
        }

        /// <summary>
        /// Reads a file that FileSave wrote into a buffer.
        /// </summary>
        public static bool FileLoad(string path, out PellaLor.Common.Datatypes.IASCIIStringBuffer data, bool obfuscate)
        {
            byte[] bytes;
            data = FileLoad(path, out bytes, obfuscate) ? new PellaLor.Common.Datatypes.ASCIIStringBuffer(bytes, PellaLor.Common.Datatypes.ASCIIStringBuffer.BufferInitializationStrategyEnum.UseExistingBuffer) : null;
            return data != null;
        }

        /// <summary>
        /// Reads a file that FileSave wrote into the end of the buffer the caller hands in (the SMTP edition's mail
        /// templates).
        /// </summary>
        public static bool FileLoad(string path, PellaLor.Common.Datatypes.IASCIIStringBuffer data, bool obfuscate)
        {
            byte[] bytes;
            if (FileLoad(path, out bytes, obfuscate))
            {
                data.Append(bytes);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads a text file that FileSave wrote, decoded with the encoding.
        /// </summary>
        public static bool FileLoad(string path, out string data, bool obfuscate, Encoding encoding)
        {
            byte[] bytes;
            if (FileLoad(path, out bytes, obfuscate))
            {
                data = encoding.GetString(bytes);
                return true;
            }
            data = null;
            return false;
        }

        /// <summary>
        /// Creates the folder of a file when it is missing: the path without the file name at its
        /// end, e.g. "/data/db/quarantine.dat" and "quarantine.dat" give "/data/db/".
        /// </summary>
        /// <param name="filePath">The full path of the file.</param>
        /// <param name="fileName">The name of the file at the end of the path.</param>
        public static void EnsureFileDirectoryExists(string filePath, string fileName)
        {
            string directory = filePath.EndsWith(fileName, StringComparison.OrdinalIgnoreCase)
                ? filePath.Substring(0, filePath.Length - fileName.Length)
                : Path.GetDirectoryName(filePath);
            if (directory.Length != 0 && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }

        /// <summary>
        /// The file version of a file (its version resource), or an empty string when the file is
        /// missing or has none.
        /// </summary>
        public static string FileVersion(string path)
        {
            try
            {
                return System.Diagnostics.FileVersionInfo.GetVersionInfo(path).FileVersion ?? string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
