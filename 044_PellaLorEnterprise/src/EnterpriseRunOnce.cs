/*
 * A one-time migration step that reads a language ID from DefaultLanguageInfo.dat, sets it as the
 * default language of every usergroup and then deletes the file.
 */
namespace PellaLor.Enterprise
{
    using System;
    using System.IO;

    using PellaLor.Common;
    using PellaLor.Common.Datatypes;
    using PellaLor.Common.IO;
    using PellaLor.Common.UserDirectory;

    public abstract class EnterpriseRunOnce : RunOnce
    {
        protected EnterpriseRunOnce()
        { }

        /// <summary>
        /// The file is deleted in the finally block whether parsing succeeds, fails or throws, so a
        /// given file is applied at most once.
        /// </summary>
        protected static void Enterprise_RunOnce_0()
        {
            string preUpdateFilePath = Path.Combine(Configuration.ConfigurationPath, "DefaultLanguageInfo.dat");
            if (FileHelper.FileExists(preUpdateFilePath))
            {
                try
                {
                    using (StreamReader sr = new StreamReader(preUpdateFilePath, false))
                    {
                        int languageId;
                        // Only the first line is read; if it is empty or not an integer, no
                        // usergroup is changed, but the file is still deleted.
                        if (Int32.TryParse(sr.ReadLine(), out languageId))
                        {
                            // Every usergroup receives the same ID, overwriting whatever default
                            // it had before.
                            foreach (IUsergroup usergroupObject in ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>(true).Current.Usergroups)
                            {
                                usergroupObject.DefaultLanguageID = languageId;
                            }
                        }
                    }
                }
                catch (Exception) { }
                finally
                {
                    FileHelper.FileDelete(preUpdateFilePath);
                }
            }
        }
    }
}
