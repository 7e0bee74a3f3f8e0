/*
 * Static file system helpers that report failure through a bool, or ignore it, instead of
 * throwing. They register a DLL through regsvr32, delete, copy and check files, create
 * directories, and read or write a whole file as a byte array.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace PellaLor.Enterprise.Tools.IO
{
	public class FileUtilities
	{
		private const int BLOCKSIZE = 65536;
		/// <summary>
		/// Passed as the FileStream buffer size in SaveFileRaw and LoadFileRaw.
		/// </summary>
		private const int BUFFERSIZE = 131072;	// 128 kb as max buffer size

		private FileUtilities() {}

		public static void RegisterDLLs(string fullpath)
		{
			try
			{
				// spawn external process
				System.Diagnostics.Process externalProcess = new System.Diagnostics.Process();

				externalProcess.EnableRaisingEvents = false;
				externalProcess.StartInfo.FileName = "regsvr32";
				// The /s switch runs regsvr32 without dialogs. Quotes inside the path are removed
				// and the whole path is wrapped in one pair, so a path with spaces stays one
				// argument; a null path becomes an empty one. WaitForExit blocks until regsvr32
				// ends, the exit code is not read, and exceptions are swallowed.
				externalProcess.StartInfo.Arguments = "/s \""+(fullpath ?? "").Replace("\"", "")+"\"";
				externalProcess.Start();
				externalProcess.WaitForExit();
			}
			catch(Exception)
			{}
		}

		public static void DeleteFile(string filename)
		{
			try
			{
				if(filename != null && File.Exists(filename))
				{
					File.Delete(filename);
				}
			}
			catch
			{
			}
		}

		public static bool EnsureDirectoryExists(string path)
		{
			// True when the directory already exists or was created; false for a null path or when
			// CreateDirectory throws.
			bool success = (path != null);
			if (success && !Directory.Exists(path))
			{
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch (Exception)
                {
                    success = false;
                }
			}

			return success;
		}

		public static bool FileExists(string path)
		{
			bool result = (path != null);
			if (result == true)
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

		public static bool CopyFile(string sourcePath, string destinationPath, bool overwrite)
		{
			bool result = (sourcePath != null && destinationPath != null);
			if (result == true)
			{
				try
				{
					File.Copy(sourcePath, destinationPath, overwrite);
				}
				catch (Exception)
				{
					result = false;
				}
			}

			return result;
		}

        public static bool SaveFileRaw(string filename, byte[] content)
        {
            bool returnValue = false;
	
            try
            {
                // Any existing file is deleted first. A null content throws at content.Length and
                // is reported as false. FileShare.Write lets other writers open the file while it
                // is being written.
                DeleteFile(filename);
                using (FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.Write, BUFFERSIZE))
                {
                    fs.Write(content, 0, content.Length);
                    fs.Flush();
                    fs.Close();
                    returnValue = true;
                }
            }
            catch
            {
                returnValue = false;
            }

            return returnValue;
        }

        public static bool LoadFileRaw(string filename, out byte[] content)
        {
            bool returnValue = false;
            content = null;

            try
            {
                if(File.Exists(filename))
                {
                    long length = new FileInfo(filename).Length;
                    // Missing and zero-length files both return false with content null. Otherwise
                    // the buffer is sized to the file length and filled with one Read call.
                    if(length != 0)
                    {
                        content = new byte[length];
                        using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read, BUFFERSIZE))
                        {
                            fs.Read(content, 0, content.Length);
                            fs.Close();
                            returnValue = true;
                        }
                    }
                }
            }
            catch
            {
                returnValue = false;
                content = null;
            }
	
            return returnValue;
        }
	}
}
