/*
 * Deletes a file with the native DeleteFileW first and falls back to File.Delete when that reports
 * failure or throws. Errors from both are swallowed, so a failed delete goes unreported.
 */
namespace PellaLor.Common.IO
{
    using System.IO;

    using PellaLor.Common.Interop.Win32;

    public static class FileHelper
    {
        public static void FileDelete(string path)
        {
            try
            {
                if (Win32Kernel.DeleteFile(path) != 0)
                {
                    return;
                }
            }
            catch
            {
            }
            try
            {
                File.Delete(path);
            }
            catch
            {
            }
        }
    }
}
