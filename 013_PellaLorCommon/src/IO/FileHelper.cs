/*
 * Wraps file existence checks and deletion so that neither throws.
 */
using System;
using System.IO;
using System.Security;
using PellaLor.Common.Interop.Win32;

namespace PellaLor.Common.IO
{
    public static class FileHelper
    {
        #region FileExists

        #region Public Methods

        #region FileExists

        public static bool FileExists(string path)
        {
            // Null or empty paths give false without touching the file system, and any exception
            // from File.Exists also gives false.
            bool result = !string.IsNullOrEmpty(path);

            if( result )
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
        #endregion

        #endregion

        #endregion

        #region FileDelete

        #region Public Methods

        #region FileDelete

        public static void FileDelete(string path)
        {
            try
            {
                // DeleteFileW returns nonzero on success. On zero or an exception, File.Delete is
                // tried and its failure is swallowed too, so callers learn of a failed delete only
                // by checking FileExists afterwards.
                if ( Win32Kernel.DeleteFile(path) != 0 )
                {
                    return;
                }
            }
            catch (Exception)
            {
            }
            
			try
			{
				File.Delete(path);
			}
			catch(Exception)
			{
			}
        }

        #endregion

        #endregion

        #endregion

    }
}
