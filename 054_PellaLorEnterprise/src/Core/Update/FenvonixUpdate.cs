/*
 * Keeps the local antivirus definition files current by polling a download location on a timer.
 * Each timer run stops the timer and copies the installed definitions into a temp staging folder.
 * It then downloads a manifest (vdb.xml) and fetches only the entries that apply to this platform
 * and whose SHA-256 differs from the staged copy. Once every download is verified, the whole
 * staging folder goes to the antivirus core, the folder is deleted, and Start schedules the next
 * run. Configuration.ShutdownFlag is checked between steps so a run can end early without
 * rescheduling.
 */
#region Using directives

using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Globalization;
using System.Collections;

using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.Tools;

#endregion

namespace PellaLor.Enterprise.Core.Update
{
    /// <summary>
    /// Polling object for keeping the Fenvonix definitions up to date.
    /// </summary>
    internal sealed class FenvonixUpdate
    {
        private const bool USE_FENVONIX_UPDATE_ENGINE_VERSION_V1_5 = true;
        private const string FENVONIX_UPDATE_DEFINITION_URL = "http://download.updates.example/Update/VFSWDefsV2/";

        /// <summary>
        /// Only one timer exists at a time; Start and the handler both go through Stop, which
        /// stops, disposes and clears it.
        /// </summary>
        private TaskTimer _taskTimer = null;
        /// <summary>
        /// Makes the first scheduling use a delay of 2; every later scheduling uses a random delay
        /// instead.
        /// </summary>
        private bool _firstCall = true;

        internal FenvonixUpdate()
        {
        }

        internal void Start()
        {
            // Calling Stop first means calling Start twice never leaves two timers firing the
            // handler.
            Stop();

            if (!Configuration.ShutdownFlag)
            {
                // Seeded from the tick count; Next(10, 30) yields 10 to 29 because its upper bound
                // is exclusive.
                Random random = new Random(Environment.TickCount);
                this._taskTimer = new TaskTimer(TaskTimer.TriggerRecurrence.FIRE_EVERY, 0,
                                                 this._firstCall ? 2 : random.Next(10, 30),
                                                 false);
                // The handler re-arms the timer itself by calling Start at its end, so runs never
                // overlap.
                this._taskTimer.Handler = this.OnUpdate;
                this._taskTimer.Start();

                this._firstCall = false;
            }
        }

        internal void Stop()
        {
            if (this._taskTimer != null)
            {
                this._taskTimer.Stop();
                this._taskTimer.Dispose();
                this._taskTimer = null;
            }
        }

        private void OnUpdate(Object state)
        {
            // Stopping here keeps the timer from firing again mid-update; the cycle is re-armed by
            // Start only if the body does not return early.
            Stop();

            string dbPath = Path.Combine(Configuration.InstallationPath, @"db\AVDefinitions");
            // The staging folder sits under the TEMP directory and is wiped both before and after
            // each run.
            string tempPath = Path.Combine(Environment.GetEnvironmentVariable("TEMP"), "AVDefinitions");
            AntivirusCore avCore = null;
            WebClient client = null;
            Stream fileStreamHash = null;
            bool xmlPathValue = false;
            string tempFilePath;

            try
            {
                // Clean up from any previous processing
                DirectoryDelete(tempPath);

                // Seeds staging with the installed files so the hash check below can skip files
                // that are already current. If any copy fails, staging is emptied and recreated,
                // so every applicable manifest entry then counts as missing and is downloaded.
                if (DirectoryEnsureExists(tempPath))
                {
                    // Only top-level files are copied; a missing dbPath throws, and the exception
                    // handler below logs it, ending the run.
                    foreach (string srcPath in Directory.GetFiles(dbPath, "*.*"))
                    {
                        if (Configuration.ShutdownFlag)
                        {
                            // Returning inside try still runs the finally cleanup but skips the
                            // Start call, so no further run is scheduled after shutdown.
                            return;
                        }

                        if (!FileCopy(srcPath, Path.Combine(tempPath, new FileInfo(srcPath).Name)))
                        {
                            DirectoryDelete(tempPath);
                            DirectoryEnsureExists(tempPath);

                            break;
                        }
                    }
                }

                client = new WebClient();
                client.DownloadFile(FENVONIX_UPDATE_DEFINITION_URL + "vdb.xml", Path.Combine(tempPath, "vdb.xml"));

                XmlDocument xmlVDB = new XmlDocument();
                // With no resolver, the manifest loads without fetching any external DTD or entity
                // it references.
                xmlVDB.XmlResolver = null;
                xmlVDB.Load(Path.Combine(tempPath, "vdb.xml"));

                Hashtable updatePackages = new Hashtable();

                // xmlPathValue decides whether an entry applies here. Entries without a platform
                // element always apply. Entries with one apply only for os "winnt", an arch
                // matching the process bitness, and a path not ending in ".sys". Example: on
                // 64-bit, arch="x86" is skipped, as is arch="x64" with path "drv.sys".
                foreach (XmlNode nodeModule in xmlVDB.SelectNodes("/vdbCollection/vdbList/vdb"))
                {
                    xmlPathValue = true; // accept definition by default

                    // A missing path element, or below a missing sha256 checksum element, throws
                    // NullReferenceException and aborts the whole run.
                    string path = nodeModule.SelectSingleNode("path").InnerText;

                    XmlNode nodePlatform = nodeModule.SelectSingleNode("platform");
                    if (nodePlatform != null)
                    {
                        xmlPathValue = false; // deny definition since a platform name exists

                        XmlAttribute attributePlatform = nodePlatform.Attributes["os"];
                        if (attributePlatform != null && attributePlatform.Value == "winnt")
                        {
                            attributePlatform = nodePlatform.Attributes["arch"];

                            if (attributePlatform != null)
                            {
                                if ((Configuration.Is64Bit && attributePlatform.Value == "x64" || !Configuration.Is64Bit && attributePlatform.Value == "x86") &&
                                    !path.EndsWith(".sys"))
                                {
                                    // Accept definition since platform OS and architecture matches and 
                                    // the file doesn't have the ".sys" extension
                                    xmlPathValue = true; 
                                }
                            }
                        }
                    }

                    if (xmlPathValue)
                    {
                        string data = nodeModule.SelectSingleNode("checksum[@algorithm='sha256']").InnerText;

                        tempFilePath = Path.Combine(tempPath, path);

                        // Entries whose path resolves outside the staging folder, for example one
                        // starting with "..\", are ignored.
                        if (!IsPathInDirectory(tempPath, tempFilePath))
                        {
                            continue;
                        }

                        if (Configuration.ShutdownFlag)
                        {
                            return;
                        }

                        // Hashtable.Add throws on a path listed twice in the manifest, which
                        // aborts the run through the exception handler.
                        if (File.Exists(tempFilePath))
                        {
                            fileStreamHash = File.Open(tempFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                            // The comparison ignores case under the invariant culture, so hex
                            // digits in either case match.
                            if (string.Compare(SHA256Hash(fileStreamHash), data, true, CultureInfo.InvariantCulture) != 0)
                            {
                                // file exists but the hash doesn't match
                                updatePackages.Add(path, data);
                            }
                            fileStreamHash.Close();
                            fileStreamHash = null;
                        }
                        else
                        {
                            // file doesn't exist in the local copy so add
                            updatePackages.Add(path, data);
                        }
                    }
                }

                // Get files indicated by vbd.xml
                foreach (string filename in updatePackages.Keys)
                {
                    // Keys are relative paths used both under the staging folder and appended to
                    // the download URL.
                    string sha256ExpectedHash = updatePackages[filename] as string;
                    string tempFileName = Path.Combine(tempPath, filename);

                    if (Configuration.ShutdownFlag)
                    {
                        return;
                    }

                    // Overwrites any staged copy of the same file.
                    client.DownloadFile(FENVONIX_UPDATE_DEFINITION_URL + filename, tempFileName);

                    fileStreamHash = File.Open(tempFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    if (string.Compare(SHA256Hash(fileStreamHash), sha256ExpectedHash, true, CultureInfo.InvariantCulture) != 0)
                    {
                        // One bad checksum abandons the run before anything reaches the antivirus
                        // core; the finally block then discards everything staged.
                        throw new Exception("Failed to validate checksum on \"" + filename + "\"");
                    }
                    fileStreamHash.Close();
                    fileStreamHash = null;
                }

                client.Dispose();
                client = null;

                // When every applicable file already matched, the core is not asked to reload
                // anything.
                if (!Configuration.ShutdownFlag && updatePackages.Count != 0)
                {
                    avCore = AntivirusCore.Current;

                    if (avCore != null)
                    {
                        // The core receives the whole staging folder, which holds both the
                        // unchanged copied files and the new downloads.
                        if (!avCore.UpdateDefinitions(tempPath))
                        {
                            throw new Exception("Failed to update Antivirus Core definitions");
                        }
                    }
                    else
                    {
                        throw new Exception("Failed to get Antivirus Core handle");
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so the Start call after finally still
                // schedules the next attempt.
                ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.Important);
            }
            finally
            {
                // Releases a hash stream left open when a step threw partway through.
                if (fileStreamHash != null)
                {
                    fileStreamHash.Close();
                    fileStreamHash = null;
                }

                if (client != null)
                {
                    client.Dispose();
                    client = null;
                }

                // The core handle obtained for this run is disposed here after use.
                if (avCore != null)
                {
                    avCore.Dispose();
                    avCore = null;
                }

                // Staging is removed on every exit path, including the early returns.
                DirectoryDelete(tempPath);
            }
            Start();

            return;
        }

        /// <summary>
        /// Reports failure as false instead of throwing; the calls in this class ignore the result.
        /// </summary>
        private static bool DirectoryDelete(string path)
        {
            bool result = true;

            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
            catch
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// An existing folder counts as success; returns false only if creation throws.
        /// </summary>
        private static bool DirectoryEnsureExists(string path)
        {
            bool result = true;

            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Overwrites dstPath; returns false when the source is missing or the copy throws.
        /// </summary>
        private static bool FileCopy(string srcPath, string dstPath)
        {
            bool result = true;

            try
            {
                if (File.Exists(srcPath))
                {
                    File.Copy(srcPath, dstPath, true);
                }
                else
                {
                    result = false;
                }
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Normalises both paths and compares by prefix, ignoring case. The trailing separator
        /// stops a sibling folder sharing the prefix from matching: with directory "C:\T\AV",
        /// "C:\T\AV\a.dat" passes but "C:\T\AVX\a.dat" does not.
        /// </summary>
        private static bool IsPathInDirectory(string directory, string path)
        {
            string basePath = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Hashes from the stream's current position to its end and returns the hex text produced
        /// by CommonFunc.ConvertBytesToHexString.
        /// </summary>
        static private string SHA256Hash(Stream stream)
        {
            return CommonFunc.ConvertBytesToHexString(new System.Security.Cryptography.SHA256Managed().ComputeHash(stream));
        }
    }
}
