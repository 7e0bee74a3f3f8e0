/*
 * Wraps directory checks so they report failure through the return value instead of throwing.
 * DirectoryExists gives false on any exception. DirectoryEnsureExists gives true when the folder
 * already existed or was created, and false when creation failed.
 */
using System;
using System.IO;
using Microsoft.Win32.SafeHandles;
using PellaLor.Common.Interop.C;
using PellaLor.Common.Interop.Win32;

namespace PellaLor.Common.IO
{
    public static class DirectoryHelper
    {
        public static bool DirectoryExists(string path)
        {
            try
            {
                return Directory.Exists(path);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool DirectoryEnsureExists(string path)
        {
            try
            {
                var dirInfo = new DirectoryInfo(path);

                if (! dirInfo.Exists)
                {
                    dirInfo.Create();
                }

                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }
    }
}
