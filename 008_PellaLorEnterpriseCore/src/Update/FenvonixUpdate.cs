/*
 * Periodically refreshes the antivirus definition files from a remote download location. Start
 * arms a TaskTimer whose callback, OnUpdate, first stops the timer and then seeds a temporary
 * folder with the installed definitions. It downloads an XML manifest and picks the entries for
 * this platform that are missing locally or whose SHA-256 differs. Those files are downloaded and
 * verified, and if any changed, the folder is handed to AntivirusCore.UpdateDefinitions. Failures
 * are published through ExceptionManager, the temporary folder is always deleted, and the timer is
 * armed again unless a shutdown ended the run early.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Xml;
using System.Net;
using System.Collections;
using System.Globalization;

using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.Diagnostics;

namespace PellaLor.Enterprise.Core.Update
{
	/// <summary>
	/// OnUpdate stops the timer before doing any work and calls Start only after the run finishes.
	/// </summary>
	internal sealed class FenvonixUpdate
	{
		// Allow for toggling the V1.5 Fenvonix Update Engine on/off
		private const bool USE_FENVONIX_UPDATE_ENGINE_VERSION_V1_5 = true;

		// Define Fenvonix Definition URL
		private const string FENVONIX_UPDATE_DEFINITION_URL = "http://download.updates.example/Update/Definitions/";

		// Task timer
		private	TaskTimer _taskTimer = null;
		/// <summary>
		/// True until the first Start, which uses an interval of 2; later Starts use a random value
		/// from 10 to 29, since Random.Next excludes its upper bound.
		/// </summary>
		private	bool _firstCall = true;

		internal FenvonixUpdate()
		{
		}

		/// <summary>Starts the component timer.</summary>
		internal void Start()
		{
			// Stop the existing task timer
			Stop();

			// Verify that we are not shutting down
			if(!Configuration.ShutdownFlag)
			{
                // Specify a random interval between update intervals
                Random rnd = new Random(System.Environment.TickCount);

				// Create a new task timer and start it
                _taskTimer = new TaskTimer(TaskTimer.TriggerRecurrence.FIRE_EVERY, 0, _firstCall ? 2 : rnd.Next(10, 30), false);
				// Each firing calls OnUpdate.
				_taskTimer.Handler = new TimerCallback(OnUpdate);
				// Stop at the top of Start disposed any previous timer, so at most one timer is
				// armed at a time.
				_taskTimer.Start();

				// Clear firstCall flag
				_firstCall = false;
			}
		}
		
		/// <summary>Stops the component timer.</summary>
		internal void Stop()
		{
			// Verify task timer object
			if(_taskTimer != null)
			{
				// Stop task timer and dispose object
				_taskTimer.Stop();
				// Disposed and cleared, so calling Stop repeatedly is harmless and a later Start
				// always builds a new timer.
				_taskTimer.Dispose();
				_taskTimer = null;
			}
		}

		/// <summary>Executes the component Update operation.</summary>
		/// <param name="state">The state object passed as parameter to the handler.</param>
        private void OnUpdate(object state)
        {
            // Stop task timer
            Stop();

            // The installed definitions are the seed: copying them first means only files whose
            // checksum differs need downloading.
            string srcPath = Path.Combine(PellaLor.Enterprise.Configuration.InstallationPath, @"db\AVDefinitions");
            // Working copy under the TEMP folder. It is deleted before use and again in the
            // finally block, so no run inherits files from an earlier one.
            string dstPath = Path.Combine(System.Environment.GetEnvironmentVariable("TEMP"), "AVDefinitions");

            // The av, client and stream locals are declared outside the try so the finally block
            // can release whatever was created before a failure or early return.
            AntivirusCore av = null;
            WebClient client = null;
            Stream stream = null;

            try
            {

                // Ensure destination directory
                DirectoryDelete(dstPath);
                // If the folder can't be created, copying is skipped, and the manifest download
                // into it then fails and ends the run in the catch.
                if (DirectoryEnsureExists(dstPath))
                {
                    // Copy files to temporary location
                    foreach (string sPath in Directory.GetFiles(srcPath, "*.*"))
                    {
                        // Check the shutdown flag
                        if (PellaLor.Enterprise.Configuration.ShutdownFlag)
                            return;

                        // Copy
                        if (FileCopy(sPath, Path.Combine(dstPath, (new FileInfo(sPath)).Name)) == false)
                        {
                            // A failed copy empties the folder, so every manifest entry is treated
                            // as missing and downloaded again instead of mixing old and new files.
                            DirectoryDelete(dstPath);
                            DirectoryEnsureExists(dstPath);
                            // No more files are copied once one copy has failed.
                            break;
                        }
                    }
                }

                // Create web client
                client = new WebClient();

                // Get document containing AVDefinitions
                // Download from WAN
                client.DownloadFile(FENVONIX_UPDATE_DEFINITION_URL + "vdb.xml", Path.Combine(dstPath, "vdb.xml"));

                // Load document containing AVDefinitions 
                XmlDocument document = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the manifest aren't
                // fetched while loading.
                document.XmlResolver = null;
                // Loaded from disk after the download, so the manifest is parsed from the same
                // working folder it describes.
                document.Load(Path.Combine(dstPath, "vdb.xml"));

                // Go through AVDefinitions
                Hashtable updateCandidates = new Hashtable();
                // Each vdb node gives a relative path, an optional platform element and a sha256
                // checksum. A node missing path or checksum throws a NullReferenceException that
                // ends the run.
                foreach (XmlNode node in document.SelectNodes("/vdbCollection/vdbList/vdb"))
                {
                    // Assume definition to be valid
                    bool valid = true;

                    // Get path 
                    string path = node.SelectSingleNode("path").InnerText;

                    // Get platform
                    XmlNode platform = node.SelectSingleNode("platform");
                    // Entries without a platform element apply everywhere; entries with one are
                    // accepted only when all the checks below pass.
                    if (platform != null)
                    {
                        // Do not assume valid if platform specified
                        valid = false;

                        // Get OS
                        XmlAttribute os = platform.Attributes["os"];
                        // Only os="winnt" matches; any other or missing os leaves the entry
                        // rejected.
                        if (os != null && os.Value == "winnt")
                        {
                            // Get architecture
                            XmlAttribute arch = platform.Attributes["arch"];
                            // A missing arch attribute rejects the entry. arch must be x64 on a
                            // 64-bit installation and x86 otherwise, and .sys files are never
                            // taken. For example, arch="x64" with path "a.dll" is accepted only
                            // when Configuration.Is64Bit is true.
                            if (arch != null)
                            {
                                // Check architecture
                                if ((PellaLor.Enterprise.Configuration.Is64Bit ? (arch.Value == "x64") : (arch.Value == "x86")) && path.EndsWith(".sys") == false)
                                {
                                    // The entry passes every platform check.
                                    valid = true;
                                }
                            }
                        }
                    }

                    // Was platform information satisfied?
                    if (valid)
                    {
                        // Yes, all good. Get checksum
                        string checksum = node.SelectSingleNode("checksum[@algorithm='sha256']").InnerText;

                        // Determine local path
                        string localPath = Path.Combine(dstPath, path);

                        // Definition files must reside within the destination directory
                        if (!IsWithinDirectory(dstPath, localPath))
                        {
                            // A manifest path that resolves outside the working folder, such as
                            // one starting with ..\ or a rooted path, aborts the whole run before
                            // any download.
                            throw new Exception("Invalid definition path \"" + path + "\"");
                        }

                        // Check the shutdown flag
                        if (PellaLor.Enterprise.Configuration.ShutdownFlag)
                            return;

                        // Compare checksum if file exists
                        if (File.Exists(localPath))
                        {
                            // Compute checksum
                            stream = File.Open(localPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                            // Checksums are compared ignoring case, so upper- or lower-case hex in
                            // the manifest both match, and a mismatch marks the file for download.
                            // Hashtable.Add throws if the manifest lists the same path twice,
                            // which ends the run.
                            if (String.Compare(SHA256Hash(stream), checksum, true, CultureInfo.InvariantCulture) != 0)
                            {
                                // Add to update candidates if checksums mismatch
                                updateCandidates.Add(path, checksum);
                            }
                            // Closed and cleared right after hashing, so the finally block only
                            // closes a stream that an exception left open.
                            stream.Close();
                            stream = null;
                        }
                        else
                        {
                            // Add to update candidates 
                            updateCandidates.Add(path, checksum);
                        }
                    }
                }

                // Go through update candidates
                foreach (string path in updateCandidates.Keys)
                {
                    // Determine checksum
                    string sChecksum = updateCandidates[path] as string;

                    // Determine local path
                    string localPath = Path.Combine(dstPath, path);

                    // Check the shutdown flag
                    if (PellaLor.Enterprise.Configuration.ShutdownFlag)
                        return;

                    // Download update candidate
                    client.DownloadFile(FENVONIX_UPDATE_DEFINITION_URL + path, localPath);

                    // Validate checksum of updated file
                    stream = File.Open(localPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    // Each downloaded file is hashed again. A mismatch aborts before any
                    // definitions reach the engine, and the finally block deletes the folder.
                    if (String.Compare(SHA256Hash(stream), sChecksum, true, CultureInfo.InvariantCulture) != 0)
                    {
                        // The path is included so the published exception names the file that
                        // failed.
                        throw new Exception("Failed to validate checksum on \"" + path + "\"");
                    }
                    // Cleared for the same reason as after the first hash.
                    stream.Close();
                    stream = null;
                }

                // Disptose of web client
                client.Dispose();
                // Disposed once all downloads are done; clearing it keeps the finally block from
                // disposing it again.
                client = null;

                // Allow for toggling the V1.5 Fenvonix Update Engine functionality on/off
                if (USE_FENVONIX_UPDATE_ENGINE_VERSION_V1_5)
                {
                    // Not shutting down and updates required?
                    if (!PellaLor.Enterprise.Configuration.ShutdownFlag && updateCandidates.Count > 0)
                    {
                        // Create antivirus instance
                        av = AntivirusCore.Current;
                        // The engine is only touched when at least one file changed.
                        if (av != null)
                        {
                            // Update definitions
                            if (!av.UpdateDefinitions(dstPath))
                            {
                                // The engine rejecting the new folder is published as a failure;
                                // the av reference is still released in finally.
                                throw new Exception("Failed to update Antivirus Core definitions");
                            }
                        }
                        else
                        {
                            // A null AntivirusCore.Current means no engine handle, which is
                            // published like any other failure.
                            throw new Exception("Failed to get Antivirus Core handle");
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Log exception stack trace
                ExceptionManager.Publish(exception, EXCEPTION_LOG_LEVEL.Exception);
            }	// try-catch
            finally
            {
                // Dispose of created objects
                if (stream != null)
                {
                    // The finally block also runs on the early returns taken when ShutdownFlag is
                    // set. Those returns skip the Start call below, so no new timer is armed
                    // during shutdown.
                    stream.Close();
                    stream = null;
                }

                if (client != null)
                {
                    // Only set here if an exception came before the normal disposal above.
                    client.Dispose();
                    client = null;
                }

                if (av != null)
                {
                    // Gives back the AntivirusCore reference taken from Current; leaving it would
                    // keep the antivirus singleton's count above zero.
                    av.Dispose();
                    av = null;
                }

                // Cleanup temporary location
                DirectoryDelete(dstPath);
            }	// try-finally

            // Restart the timer (will take care of checkign the shutdown flag)
            Start();
        }	// OnUpdate

        /// <summary>Deletes the specified directory  including any files and sub-folders contained herein.</summary>
        /// <param name="path">The path to the directory.</param>
        /// <returns>True if the directory was successfully deleted; otherwise, false.</returns>
        private static bool DirectoryDelete(string path)
        {
            // Returns true when the folder is already gone; only an exception from
            // Directory.Delete makes it false.
            bool result = true;

            try
            {
                if (Directory.Exists(path))
                {
                    // The recursive delete removes files and subfolders as well.
                    Directory.Delete(path, true);
                }
            }
            catch
            {
                // Callers ignore this result; a folder that couldn't be deleted is simply reused.
                result = false;
            }

            return result;
        }

        /// <summary>Ensures that the specified directory exists.</summary>
        /// <param name="path">The path to the directory.</param>
        /// <returns>True if the directory exists or was successfully created; otherwise, false.</returns>
        private static bool DirectoryEnsureExists(string path)
        {
            // Returns true when the folder already exists or is created.
            bool result = true;

            try
            {
                if (Directory.Exists(path) == false)
                {
                    // CreateDirectory also creates any missing parent folders.
                    Directory.CreateDirectory(path);
                }
            }
            catch (Exception)
            {
                // Any exception, such as an access error, maps to false.
                result = false;
            }

            return result;
        }

        /// <summary>Copies the file to the destination.</summary>
        /// <param name="srcPath">The path to the source file.</param>
        /// <param name="dstPath">The path to the destination file.</param>
        /// <returns>True if the file was successfully copied; otherwise, false.</returns>
        private static bool FileCopy(string srcPath, string dstPath)
        {
            // True unless the source is missing or the copy throws.
            bool result = true;

            // Exceptions from File.Copy, such as a locked target, map to false.
            try
            {
                // Check if source file exists
                if (File.Exists(srcPath))
                {
                    // Yes, copy file
                    File.Copy(srcPath, dstPath, true);
                }
                else
                {
                    // No, fail
                    result = false;
                }
            }
            catch (Exception)
            {
                // A copy exception is reported the same way as a missing source file.
                result = false;
            }

            // Return result
            return result;
        }

        /// <summary>
        /// Returns true only when path, once fully resolved, lies below directory.
        /// </summary>
        private static bool IsWithinDirectory(string directory, string path)
        {
            // The root gets exactly one trailing separator, so a sibling such as AVDefinitionsOld
            // isn't mistaken for a child of AVDefinitions.
            string root = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // GetFullPath resolves .. segments, so "..\x.dll" combined with the root ends up
            // outside it and the check fails.
            string fullPath = Path.GetFullPath(path);
            // Compared without regard to case, since Windows paths are case-insensitive.
            return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the SHA-256 of the stream as hex text.
        /// </summary>
        private static string SHA256Hash(Stream stream)
        {
            // Hashes from the stream's current position, which is the start, since callers open
            // the file just before calling.
            SHA256Managed sha256 = new SHA256Managed();
            byte[] hashValue = sha256.ComputeHash(stream);
            // Callers compare this text to the manifest checksum ignoring case.
            string hash = CommonFunc.ConvertBytesToHexString(hashValue);
            return hash;
        }
	}
}
