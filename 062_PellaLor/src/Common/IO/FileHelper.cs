using System;
using System.IO;
using PellaLor.Common.Interop.Win32;

namespace PellaLor.Common.IO
{
	/// <summary>
	/// FileHelper
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public static class FileHelper
	{
		/// <summary>
		/// FileDelete
		/// </summary>
		/// <param name="path">Path.</param>
		public static void FileDelete(string path)
		{
			try
			{
				// A nonzero result from Win32Kernel.DeleteFile is taken as success. Zero or any
				// exception falls through to File.Delete as a second attempt.
				if (Win32Kernel.DeleteFile(path) != 0)
				{
					return;
				}
			}
			catch
			{
				// ignored
			}

			try
			{
				// Errors here are swallowed too, so callers get no sign of whether the file is
				// actually gone.
				File.Delete(path);
			}
			catch
			{
				// ignored
			}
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
		/// if it already exists.
		/// </summary>
		/// <param name="srcPath">Source path.</param>
		/// <param name="dstPath">Destination path.</param>
		/// <param name="overwrite">True to overwrite the destination file.</param>
		/// <returns>Returns true if the file was successfully copied otherwise false.</returns>
		public static bool FileCopy(string srcPath, string dstPath, bool overwrite)
		{
			try
			{
				// A missing source returns false without throwing, and any copy error is also
				// reported only as false.
				if (File.Exists(srcPath))
				{
					File.Copy(srcPath, dstPath, overwrite);
					return true;
				}
			}
			catch (Exception)
			{
				// ignored
			}

			return false;
		}

		/// <summary>
		/// FileExists.
		/// </summary>
		/// <param name="path">Path name.</param>
		/// <returns>True if file exists.</returns>
		public static bool FileExists(string path)
		{
			// Null or empty paths return false without calling File.Exists.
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
	}
}
