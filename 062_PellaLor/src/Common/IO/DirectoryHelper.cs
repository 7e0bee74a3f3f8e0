using System;
using System.IO;

namespace PellaLor.Common.IO
{
	/// <summary>
	/// DirectoryHelper
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public static class DirectoryHelper
	{
		/// <summary>
		/// Checks if a directory exists.
		/// </summary>
		/// <param name="path">The directory path.</param>
		/// <returns>If the directory exists the return value is true otherwise it is false.</returns>
		public static bool DirectoryExists(string path)
		{
			// Any exception is swallowed, so false means either that the directory is absent or
			// that the check itself failed.
			try
			{
				return Directory.Exists(path);
			}
			catch (Exception)
			{
				// ignored
			}

			return false;
		}

		/// <summary>
		/// Makes sure that a directory exists.
		/// </summary>
		/// <param name="path">The directory path.</param>
		/// <returns>If the directory exists the return value is true otherwise it is false.</returns>
		public static bool DirectoryEnsureExists(string path)
		{
			try
			{
				var dirInfo = new DirectoryInfo(path);

				// Returns true whether the directory already existed or was just created; false
				// means creation failed and the error is discarded.
				if (dirInfo.Exists == false)
				{
					dirInfo.Create();
				}

				return true;
			}
			catch (Exception)
			{
				// ignored
			}

			return false;
		}

		/// <summary>
		/// Moves a directory with all its contents to a new path.
		/// </summary>
		/// <param name="path">The directory path.</param>
		/// <param name="destinationPath">The new directory path; it must not exist yet.</param>
		/// <returns>If the directory was moved, or there was none to move, the return value is true otherwise it is false.</returns>
		public static bool DirectoryMoveTo(string path, string destinationPath)
		{
			try
			{
				var dirInfo = new DirectoryInfo(path);

				if (dirInfo.Exists)
				{
					dirInfo.MoveTo(destinationPath);
				}

				return true;
			}
			catch
			{
				// ignored
			}

			return false;
		}

		/// <summary>
		/// Deletes a diectory and all its subdirectories and files.
		/// </summary>
		/// <param name="path">The directory path.</param>
		/// <returns>If the directory was succesfully deleted the return value is true otherwise it is false.</returns>
		public static bool DirectoryDelete(string path)
		{
			try
			{
				var dirInfo = new DirectoryInfo(path);

				if (dirInfo.Exists)
				{
					// Deletes recursively, so all contents go with it. A directory that is already
					// missing still counts as success.
					dirInfo.Delete(true);
				}

				return true;
			}
			catch
			{
				// ignored
			}

			return false;
		}
	}
}
