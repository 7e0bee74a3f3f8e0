/*
 * Downloads an update package into the TEMP folder, checks its MD5 checksum and, on a cluster,
 * copies it to the shared quorum folder. It then runs the update by extracting a helper
 * executable, its config and two DLLs from embedded resources next to the package and launching
 * that helper with the package path and optional encrypted credentials. DownloadUpdateFile must
 * run before the instance DoUpdate overloads, because both read the package path it stores in
 * _filename. Dispose deletes that package unless an asynchronous update is still using it.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Timers;
using Microsoft.Win32;
using PellaLor.Enterprise.Core;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.Resources;
using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.Tools.IO;
using PellaLor.Enterprise.Tools.Network;
using PellaLor.Enterprise.Tools.Security;
using PellaLor.Enterprise.Web.SEMConnect;

namespace PellaLor.Enterprise {
    /// <summary>
    /// Handles updates of PellaLor Enterprise
    /// </summary>
    public class FileUpdater : IDisposable {

        #region Member variables

        /// <summary>
        /// Registry root directory
        /// </summary>
        protected const string SW_REGISTRY_ROOT = "Software\\PellaLor\\Enterprise\\Settings\\Update";

        /// <summary>
        /// Filename of downloaded update
        /// </summary>
        private string _filename;

        /// <summary>
        /// Event used to notify of cancellation of update
        /// </summary>
        private AutoResetEvent _cancelEvent;

        /// <summary>
        /// Do not clean up when doing update
        /// </summary>
        private bool _doingUpdate = false;

        #endregion

        #region Constructor / Destructor

        /// <summary>
        /// Constructor
        /// </summary>
        internal FileUpdater() {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Get update information
        /// </summary>
        /// <param name="languageLCID">LCID</param>
        /// <param name="productType">Product type</param>
        internal UpdateResponseInfo[] GetUpdateInfo(int languageLCID, ProductTypeEnum productType) {
            return License.Current.GetUpdateInfo(languageLCID, productType);
        }

        /// <summary>
        /// Download update file
        /// </summary>
        /// <param name="updateInfo">Update info</param>
        internal bool DownloadUpdateFile(UpdateResponseInfo updateInfo) {
            // Stays false unless the download succeeds and its checksum matches.
            bool result = false;

            try {
                WebProxy proxy = Configuration.GetProxy();
                using (FileDownloader downloader = new FileDownloader()) {
                    bool success = false;
                    // Retry budget: each failure decrements it, and the tenth failure reaches 0
                    // and breaks. That gives at most 10 attempts with a one-second pause between
                    // them.
                    int times = 10;

                    // The server-supplied file name is confined to TEMP by CombineWithinFolder.
                    // The path is kept in the field because DoUpdate and Dispose use it later, and
                    // any earlier file at that path is deleted before downloading.
                    _filename = CombineWithinFolder(System.Environment.GetEnvironmentVariable("TEMP"), updateInfo.Filename);
                    FileUtilities.DeleteFile(_filename);
                    while (!success) {
                        // A null proxy from Configuration means the download goes out without a
                        // proxy.
                        if (proxy == null) {
                            success = downloader.Download(updateInfo.DownloadUrl, _filename, _cancelEvent);
                        } else {
                            success = downloader.Download(updateInfo.DownloadUrl, _filename, proxy, _cancelEvent);
                        }
                        if (!success) {
                            // A failed attempt is only logged when the downloader supplies a
                            // message.
                            if (downloader.ErrorMessage != null) {
                                ExceptionManager.Publish(new Exception(downloader.ErrorMessage), EXCEPTION_LOG_LEVEL.Medium);
                            }
                            if (--times == 0) {
                                break;
                            }
                            Thread.Sleep(1000);
                        }
                    }
                    if (success) {
                        // On a mismatch result stays false, but the file remains on disk until
                        // Dispose removes it.
                        result = this.VerifyDownload(_filename, updateInfo.MD5);
                        if (!result) {
                            // The hash is recomputed only for the log text.
                            ExceptionManager.Publish(new Exception("Could not verify MD5 checksum: " + this.GetMD5Hash(_filename) + "!=" + updateInfo.MD5), EXCEPTION_LOG_LEVEL.Medium);
                        } else {
                            // move the file to cluster shared folder
                            if (Configuration.ClusterActive) {
                                // The cluster copy overwrites any existing file. If the copy
                                // throws, the catch below makes the whole call return false even
                                // though the local download verified.
                                string clusterPath = CombineWithinFolder(Path.Combine(Configuration.ClusterQuorum, @"PellaLor\data"), updateInfo.Filename);
                                File.Copy(_filename, clusterPath, true);
                            }
                        }
                    } else {
                        result = false;
                    }
                }
            } catch (Exception ex) {
                // Log error and let next download time plan a new download
                ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.Medium);
                // Any exception, including the InvalidOperationException from CombineWithinFolder,
                // reports failure, and the next scheduled download tries again.
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Combine a folder and a file name, requiring the result to stay inside the folder
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        private static string CombineWithinFolder(string folder, string name) {
            // Path.Combine returns name unchanged when name is rooted, so both rooted names and
            // ".." segments are caught by the prefix test. Example: folder "C:\Temp" and name
            // "..\x.exe" resolve to "C:\x.exe", which is outside "C:\Temp\", so the method throws.
            string combined = Path.Combine(folder, name);
            // An empty or null folder is treated as the current directory.
            string root = Path.GetFullPath(String.IsNullOrEmpty(folder) ? "." : folder);
            string full = Path.GetFullPath(combined);
            // The trailing separator keeps a sibling such as "C:\Temp2\a.exe" from matching the
            // root "C:\Temp".
            string prefix = root.EndsWith(Path.DirectorySeparatorChar.ToString()) ? root : root + Path.DirectorySeparatorChar;
            if (!full.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) {
                throw new InvalidOperationException("Update filename resolves outside its folder: " + name);
            }
            // Returns the unnormalized combined path; the full path is only used for the check.
            return combined;
        }

        /// <summary>
        /// Test checksum of file
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="md5"></param>
        /// <returns></returns>
        private bool VerifyDownload(string filename, string md5) {
            // Case-insensitive, so the upper-case hex from GetMD5Hash matches an expected value
            // written in lower case.
            return 0 == String.Compare(md5, this.GetMD5Hash(filename), true, System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Get MD5 checksum of file
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        private string GetMD5Hash(string filename) {
            // Returned unchanged when the file does not exist; any read error also yields this
            // value.
            string md5 = "";

            FileStream stream = null;
            try {
                if (File.Exists(filename)) {
                    stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
                    MD5 md = new MD5CryptoServiceProvider();
                    // BitConverter produces pairs like "AB-CD-…"; removing the dashes leaves 32
                    // upper-case hex characters.
                    md5 = BitConverter.ToString(md.ComputeHash(stream)).Replace("-", "");
                }
            }
            catch {
                md5 = "";
            } finally {
                // Runs on both the success and the error path, so the file is never left open.
                if (stream != null) {
                    stream.Close();
                    stream = null;
                }
            }

            return md5;
        }

        /// <summary>
        /// Do update. 
        /// </summary>
        public bool DoUpdate(bool async) {
            // "/u" is the default argument set when the caller gives none.
            return this.DoUpdate("/u", null, null, null, async);
        }

        /// <summary>
        /// Do update. 
        /// </summary>
        public bool DoUpdate(string updateArgs, bool async) {
            return this.DoUpdate(updateArgs, null, null, null, async);
        }

        /// <summary>
        /// Do update. 
        /// </summary>
        public bool DoUpdate(string username, string password, string domain, bool async) {
            return this.DoUpdate("/u", username, password, domain, async);
        }

        /// <summary>
        /// Do update. 
        /// </summary>
        public bool DoUpdate(string updateArgs, string username, string password, string domain, bool async) {
            // Set before launching so that a Dispose during the call does not delete the package.
            _doingUpdate = true;

            // The helper files are extracted into the package's own folder. If no download has
            // run, _filename is null and the static overload reports the package as missing.
            bool result = DoUpdate(updateArgs, username, password, domain, async, Path.GetDirectoryName(_filename), _filename);

            // Example: success with async true keeps the flag true, because the helper is still
            // reading the package. A synchronous run or any failure clears it, so Dispose deletes
            // the file.
            _doingUpdate = result ? async : false;

            return result;
        }
        
        /// <summary>
        /// Do update.
        /// </summary>
        /// <param name="updateArgs"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="domain"></param>
        /// <param name="async"></param>
        /// <param name="workDir"></param>
        /// <param name="filepath"></param>
        /// <returns></returns>
        internal static bool DoUpdate(string updateArgs, string username, string password, string domain, bool async, string workDir, string filepath) {
            bool result = false;

            if (File.Exists(filepath)) {
                try {
                    // Each path is wrapped in double quotes and used that way both as the
                    // extraction target and as the process file name.
                    string exeFilename = "\"" + Path.Combine(workDir, "SEMUpgrade-CF35351B-C70A-4a8c-B8F2-BBB28D46D66C.exe") + "\"";
                    string exeIni = "\"" + Path.Combine(workDir, "SEMUpgrade-CF35351B-C70A-4a8c-B8F2-BBB28D46D66C.exe.config") + "\"";
                    string sfProcess = "\"" + Path.Combine(workDir, "SFProcess.dll") + "\"";
                    string clusterFileName = "\"" + Path.Combine(workDir, "Microsoft.COM.Cluster.dll") + "\"";

                    bool extracted = false;
                    // Only the two DLLs differ by bitness. The && chain stops at the first failed
                    // extraction, leaving extracted false.
                    if (Configuration.Is64Bit) {
                        extracted = ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Resources.Update.sfOOPEngine.exe", exeFilename) &&
                            ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Resources.Update.sfOOPEngine.exe.config", exeIni) &&
                            ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Resources.Update.x64.SFProcess.dll", sfProcess) &&
                            ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Resources.Update.x64.Microsoft.COM.Cluster.dll", clusterFileName);
                    } else {
                        extracted = ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Resources.Update.sfOOPEngine.exe", exeFilename) &&
                            ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Resources.Update.sfOOPEngine.exe.config", exeIni) &&
                            ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Resources.Update.x86.SFProcess.dll", sfProcess) &&
                            ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Resources.Update.x86.Microsoft.COM.Cluster.dll", clusterFileName);
                    }

                    if (extracted) {

                        // Example: "/u" and "C:\Temp\pkg.exe" give /u
                        // /updatefile="C:\Temp\pkg.exe"; with null updateArgs only the /updatefile
                        // part remains.
                        string arg = (updateArgs == null ? "" : updateArgs + " ") + "/updatefile=\"" + filepath + "\"";
                        string salt;
                        Process p;

                        // Credentials encrypted with salt.
                        if (username != null && password != null && domain != null) {
                            // Credentials are added only when all three are present, each
                            // encrypted with the same 8-character salt. The salt is sent as hex;
                            // arg is never empty here, so the separating space is always added.
                            salt = Cryptography.GenerateSalt(8);
                            username = Cryptography.SymmetricEncryptStringSF(username, salt);
                            password = Cryptography.SymmetricEncryptStringSF(password, salt);
                            domain = Cryptography.SymmetricEncryptStringSF(domain, salt);
                            salt = CommonFunc.ConvertStringToHexString(salt);
                            arg += string.Format("{0}/username={1} /password={2} /domain={3} /salt={4}", arg.Length == 0 ? "" : " ", username, password, domain, salt);
                        }
                        
                        p = new Process();

                        // No Exited event is raised; completion is detected by polling below.
                        p.EnableRaisingEvents = false;

                        p.StartInfo.FileName = exeFilename;
                        p.StartInfo.Arguments = arg;

                        // If Start throws, the catch below publishes the error and returns false.
                        p.Start();

                        if (!async) {
                            // Poll until we are done. If process handling was complete and trustworthy we would have attached a proper process
                            // exited event handler and observe that. Doesn't matter since we are not updating from the console
                            do {
                                // Blocks with no timeout until the helper exits, checking every
                                // two seconds. The exit code is not examined.
                                Thread.Sleep(2000);
                            } while (!p.HasExited);

							// Only reinitialize is core is updated					
							if (updateArgs != null && updateArgs.IndexOf("/ucore") != -1) {
								// We cannot have the remoting core active during the uninstall, cause the remote object would be locked by this host (isdel and message files)
								EngineBase.Current.MessageInfoCache.LockHandleCache();
								// The handle cache is locked and cleared before the core update
								// and unlocked afterwards.
								EngineBase.Current.MessageInfoCache.ClearHandleCache();

								using (EngineCore core = EngineCore.Current) {
									// The core update reads this temporary file from the assembly
									// folder, and the file is deleted whatever the outcome.
									string coreFilePath = Path.Combine(Configuration.AssemblyPath, "sfse_dll.tmp");
									if (core.Update(coreFilePath) == true) {
										ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adShutdown, STATUS_TYPE.adOK, "Core updated successfully");
									} else {
										ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adShutdown, STATUS_TYPE.adError, "Core update failed");
									}

									FileUtilities.DeleteFile(coreFilePath);
								}

								EngineBase.Current.MessageInfoCache.UnlockHandleCache();

								// The service is restarted only when the arguments contain both
								// /ucore and /restart.
								if (updateArgs.IndexOf("/restart") != -1) {
									EngineBase.Current.RestartService();
								}
							}
                        }
                        // True means the helper was launched, and in synchronous mode has exited.
                        // It does not mean the helper succeeded.
                        result = true;
                    } else {
                        ExceptionManager.Publish(new Exception("Could not extract update resource - update aborted"), EXCEPTION_LOG_LEVEL.Important);
                    }
                } catch(Exception ex) { 
                    ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.Important);
                    result = false;
                }
            } else {
                // A missing package is only logged, and the method returns false.
                ExceptionManager.Publish(new Exception(string.Format("Could not locate {0} - update aborted", filepath)), EXCEPTION_LOG_LEVEL.Important);
            }

            return result;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Clean up
        /// </summary>
        public void Dispose() {
            // Keeps the package while an asynchronous update may still be reading it, and deletes
            // it in every other case.
            if (_filename != null && !_doingUpdate) {
                FileUtilities.DeleteFile(_filename);
            }
        }

        #endregion

    }
}
