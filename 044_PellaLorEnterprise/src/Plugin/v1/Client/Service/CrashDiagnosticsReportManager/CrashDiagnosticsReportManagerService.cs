/*
 * Finds Windows Error Reporting output for a fixed service executable and packages each report for
 * upload. CrashDiagnosticsReportManagerEngine chooses a scanner by OS major version. It then zips
 * each report with an installation-details text and any mscordacwks.dll found in the framework
 * folders, uploads the archive through FileManager, and reports each finished path through a
 * delegate. CrashDiagnosticsReportManagerService runs the scan when it starts, but only when the
 * configuration value equals Enabled exactly. It hands the work to a background thread and stores
 * finished paths in its settings so later scans skip them. Global master settings switch a
 * disabled flag in that configuration value.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Xml;

using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.IO.Compression.Zip;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Web;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Platform.NETFramework;
using PellaLor.Common.Platform;
using PellaLor.Common.Net.Cloud.AmazonS3;
using System.IO;
using System.Text;
using System.Xml;
using System;
using System.Collections.Generic;

namespace PellaLor.Enterprise.Plugin.v1.Client.Service.CrashDiagnosticsReportManager
{
	public static class CrashDiagnosticsReportManagerEngine
	{
		/// <summary>
		/// The out list is always assigned. It is empty when the OS version can't be read. Major
		/// version 5 or lower uses the QSIGNOFF text-file scan, and anything newer uses the WER
		/// ReportQueue folders.
		/// </summary>
		public static void GetReportDirectories(CrashDiagnosticsReportManagerServiceSettings settings, out List<String> directoriesToBeProcessed)
		{
			OSInfoEx.OSVERSIONINFOEX osVersionInfo;
			if (OSInfoEx.GetOSVersionInfo(out osVersionInfo))
			{
				if (osVersionInfo.dwMajorVersion <= 5)
				{
					GetReportDirectories_Legacy(settings, out directoriesToBeProcessed);
				}
				else
				{
					GetReportDirectories_Current(settings, out directoriesToBeProcessed);
				}
			}
			else directoriesToBeProcessed = new List<String>(0);
		}
		
		/// <summary>
		/// Each QSIGNOFF .txt file yields its path without the extension. For example, "abc.txt"
		/// next to "abc.cab" adds "...\QSIGNOFF\abc". A file counts only if it mentions the
		/// executable name, has a matching .cab and hasn't been processed before. The entry is a
		/// stem, not a folder, and ProcessDirectories turns it back into a file mask.
		/// </summary>
		private static void GetReportDirectories_Legacy(CrashDiagnosticsReportManagerServiceSettings settings, out List<String> directoriesToBeProcessed)
		{
			String qsignoffDirectoryPath = Path.Combine(EnvironmentEx.GetWindowsDirectory(), @"PCHealth\ERRORREP\QSIGNOFF");
			directoriesToBeProcessed = new List<String>();
			if (Directory.Exists(qsignoffDirectoryPath))
			{
					DirectoryInfo directoryInfo = new DirectoryInfo(qsignoffDirectoryPath);
					FileInfo[] fileInfos = directoryInfo.GetFiles("*.txt");
					String subjectDirectory;
					String fileContent;
					foreach (FileInfo fileInfo in fileInfos)
					{
						subjectDirectory = Path.Combine(qsignoffDirectoryPath, Path.GetFileNameWithoutExtension(fileInfo.Name));
						// The order of the checks matters. The processed check runs first so that
						// old reports aren't read, and IndexOf runs only after FileLoad succeeded
						// and filled fileContent.
						if (!(settings.HasAlreadyProcessedDirectory(subjectDirectory)) && FileHelper.FileLoad(fileInfo.FullName, out fileContent, false, Encoding.UTF8) && fileContent.IndexOf("SFService.exe", StringComparison.InvariantCultureIgnoreCase) != -1)
						{
							FileInfo cabFileInfo = new FileInfo(subjectDirectory + ".cab");
							if (cabFileInfo.Exists) directoriesToBeProcessed.Add(subjectDirectory);
						}
					}
			}
		}
		private static void GetReportDirectories_Current(CrashDiagnosticsReportManagerServiceSettings settings, out List<String> directoriesToBeProcessed)
		{
			String reportQueueDirectoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Microsoft\Windows\WER\ReportQueue");
			directoriesToBeProcessed = new List<String>();
			if (Directory.Exists(reportQueueDirectoryPath))
			{
				// Only ReportQueue subfolders whose names contain the executable name are taken.
				// Each of them is one report.
				String[] reportDirectories = Directory.GetDirectories(reportQueueDirectoryPath, "*SFService.exe*");
				foreach (String reportDirectory in reportDirectories)
				{
					if (!(settings.HasAlreadyProcessedDirectory(reportDirectory)))
						directoriesToBeProcessed.Add(reportDirectory);
				}
			}
		}
		
		/// <summary>
		/// Each entry gives one zip, one upload and one call to addProcessedDirectoryDelegate.
		/// isShuttingDown is checked before each entry and while files are copied. Any failure
		/// outside an entry's own try, such as a failing OS query or GetFiles, goes to
		/// exceptionLoggingDelegate and ends the whole run.
		/// </summary>
		public static void ProcessDirectories(List<String> directoriesToBeProcessed, String toolkitUserID, String solutionInfo, String workDirectory, Func<bool> isShuttingDown, Action<String> activityLoggingDelegate, Action<Exception> exceptionLoggingDelegate, Action<string> addProcessedDirectoryDelegate)
		{
			if (directoriesToBeProcessed != null && directoriesToBeProcessed.Count != 0)
			{
				try
				{
					OSInfoEx.OSVERSIONINFOEX osVersionInfo;
					if (OSInfoEx.GetOSVersionInfo(out osVersionInfo))
					{
						// The same major-version test as GetReportDirectories decides how each
						// entry is read, so both must agree on whether it is a stem or a folder.
						bool legacyOs = osVersionInfo.dwMajorVersion <= 5;
						
						Byte[] solutionInfoFileData = Encoding.UTF8.GetBytes(solutionInfo);
						
						// The ID becomes the prefix of the uploaded file name. For example, an
						// empty ID gives "[EMPTY]_WER_" followed by 32 hex digits and ".zip".
						if (String.IsNullOrEmpty(toolkitUserID)) toolkitUserID = "[EMPTY]";
						
						// If the work folder can't be ensured, no entry is processed or recorded,
						// so every entry comes back at the next start.
						if (DirectoryHelper.DirectoryEnsureExists(workDirectory))
						{
							FileInfo[] diagnosticsDirectoryFileInfos;
							int lastBackslashIndex;
							String workFilePath;
							foreach (String diagnosticsDirectoryPath in directoriesToBeProcessed)
							{
								// Returning here leaves the remaining entries unrecorded, so the
								// next scan finds them again.
								if (isShuttingDown()) return;
								
								diagnosticsDirectoryFileInfos = null;
								if (legacyOs)
								{
									// For a legacy stem, the part after the last backslash is used
									// with ".*" as a file mask. This picks up both the .txt and the .cab of
									// that report.
									lastBackslashIndex = diagnosticsDirectoryPath.LastIndexOf('\\');
									// A path without a backslash leaves the file list null. The
									// entry is then recorded as processed without any upload.
									if (lastBackslashIndex != -1)
									{
										diagnosticsDirectoryFileInfos = new DirectoryInfo(diagnosticsDirectoryPath.Substring(0, lastBackslashIndex)).GetFiles(diagnosticsDirectoryPath.Substring(lastBackslashIndex + 1) + ".*");
									}
								}
								else diagnosticsDirectoryFileInfos = new DirectoryInfo(diagnosticsDirectoryPath).GetFiles();
								
								// An entry with no files is recorded as processed, unless a
								// shutdown is under way, so later scans skip it.
								if (diagnosticsDirectoryFileInfos != null && diagnosticsDirectoryFileInfos.Length != 0)
								{
									// The local work file gets its own GUID name, separate from
									// the GUID in the uploaded name.
									workFilePath = Path.Combine(workDirectory, Guid.NewGuid().ToString("D"));
									try
									{
										// The inner catch logs a failed zip or upload, and the
										// outer finally still records the entry. A failing report
										// is therefore not retried; only a shutdown leaves it
										// unrecorded.
										try
										{
											activityLoggingDelegate("Processing WER ; "+diagnosticsDirectoryPath);
											
											using (FileStream workFileStream = new FileStream(workFilePath, FileMode.Create))
											{
												using (ZipOutputStream zipOutputStream = new ZipOutputStream(workFileStream))
												{
													zipOutputStream.SetLevel(9);
													
													ZipEntry zipEntry = null;
													
													// The first entry always holds the solutionInfo text
													// as UTF-8, before any report file.
													zipEntry = new ZipEntry("InstallationDetails.txt");
													zipOutputStream.PutNextEntry(zipEntry);
													zipOutputStream.Write(solutionInfoFileData, 0, solutionInfoFileData.Length);
													
													foreach (FileInfo diagnosticsDirectoryFileInfo in diagnosticsDirectoryFileInfos)
													{
														zipEntry = new ZipEntry(diagnosticsDirectoryFileInfo.Name);
														zipOutputStream.PutNextEntry(zipEntry);
														
														AddFileToZipStream(zipOutputStream, diagnosticsDirectoryFileInfo, isShuttingDown);
														// A return here disposes both streams. The finally
														// then deletes the partial work file and skips
														// recording, because isShuttingDown is still true.
														if (isShuttingDown()) return;
													}
													
													// x86
													
													String framework32bitPath = FrameWorkHelper.GetFrameworkPath(FrameWorkHelper.SolutionFrameworkType, false);
													
													// The 32-bit framework copy is added under "x86/"
													// only if the file exists. A missing file adds no
													// entry.
													FileInfo windows32bitMscordacwksDllFileInfo = new FileInfo(Path.Combine(framework32bitPath, "mscordacwks.dll"));
													if (windows32bitMscordacwksDllFileInfo.Exists)
													{
														zipEntry = new ZipEntry("x86/mscordacwks.dll");
														zipOutputStream.PutNextEntry(zipEntry);
														
														using (FileStream fileStream = windows32bitMscordacwksDllFileInfo.OpenRead())
															Functions.StreamCopy(fileStream, zipOutputStream);
													}
													
													// x64
													
													if (EnvironmentEx.Is64BitMachine)
													{
														// The 64-bit copy is looked for only on a 64-bit
														// machine and goes under "x64/", so the two entry
														// names never collide.
														String framework64bitPath = FrameWorkHelper.GetFrameworkPath(FrameWorkHelper.SolutionFrameworkType, true);
														
														FileInfo windows64bitMscordacwksDllFileInfo = new FileInfo(Path.Combine(framework64bitPath, "mscordacwks.dll"));
														if (windows64bitMscordacwksDllFileInfo.Exists)
														{
															zipEntry = new ZipEntry("x64/mscordacwks.dll");
															zipOutputStream.PutNextEntry(zipEntry);
															
															using (FileStream fileStream = windows64bitMscordacwksDllFileInfo.OpenRead())
																Functions.StreamCopy(fileStream, zipOutputStream);
														}
													}
													
													zipOutputStream.Flush();
													// Finish completes the archive. The upload below
													// runs only after both using blocks have closed the
													// work file.
													zipOutputStream.Finish();
												}
											}
											
											activityLoggingDelegate("Uploading WER ; "+diagnosticsDirectoryPath);
											FileManager.UploadFile(workFilePath, toolkitUserID+"_WER_"+Guid.NewGuid().ToString("N")+".zip");
											
											activityLoggingDelegate("Finished processing WER ; "+diagnosticsDirectoryPath);
										}
										catch (Exception ex)
										{
											exceptionLoggingDelegate(ex);
										}
									}
									finally
									{
										// The work file is deleted whether the upload succeeded or
										// failed.
										FileHelper.FileDelete(workFilePath);
										if (!(isShuttingDown())) addProcessedDirectoryDelegate(diagnosticsDirectoryPath);
									}
								}
								else if (!(isShuttingDown())) addProcessedDirectoryDelegate(diagnosticsDirectoryPath);
							}
						}
					}
				}
				catch (Exception ex)
				{
					exceptionLoggingDelegate(ex);
				}
			}
		}
		
		/// <summary>
		/// Copies the file in 4096-byte chunks until Read returns 0. A shutdown stops it after the
		/// current chunk, leaving the entry short, and the caller's next isShuttingDown check
		/// abandons the archive.
		/// </summary>
		private static void AddFileToZipStream(ZipOutputStream zipFile, FileInfo fi, Func<bool> isShuttingDown)
		{
			using (FileStream fs = fi.OpenRead())
            {
                Byte[] buffer = new Byte[4096];
                do
				{
					int length = fs.Read(buffer, 0, 4096);
					if (length == 0) break;
					
					zipFile.Write(buffer, 0, length);
				}
				while (!(isShuttingDown()));
            }
		}
	}
	/// <summary>
	/// Runs as a hidden system plugin with no administration page. It takes part in global master
	/// settings synchronization so that a central setting can switch it off.
	/// </summary>
	public sealed class CrashDiagnosticsReportManagerService : PluginService, ISystemPlugin, IPluginGlobalMasterServiceSettingsParticipant
	{
		private const String SW_MODULE_GUID = "{E54A4140-A895-4F39-B73D-0CC611FF98DC}";
		
		/// <summary>
		/// The settings object is shared. The scan on start reads it, the worker thread's callback
		/// adds to it, and LoadSettingsCallback may replace it.
		/// </summary>
		private CrashDiagnosticsReportManagerServiceSettings _settings = new CrashDiagnosticsReportManagerServiceSettings();
		
		
		public CrashDiagnosticsReportManagerService() : base(new CrashDiagnosticsReportManagerServiceInformationProvider(SW_MODULE_GUID)) { }
		
		public bool Visible
		{
			get
			{
				return false;
			}
		}
		
		public override Guid UpdateModuleGUID
        {
        	get
        	{
        		return Guid.Empty;
        	}
        }
		
		public override bool PluginAllowed
		{
			get
			{
				// Equality, not a flag test, is used, so a value that also carries
				// GlobalMasterServiceSettingsDisabled counts as not allowed.
				return EnterpriseConfiguration.CrashDiagnosticsReportManagerEnabled == EnterpriseConfiguration.CrashDiagnosticsReportManagerEnabledEnum.Enabled;
			}
		}
		
		public override bool CanStart
        {
        	get
        	{
				return EnterpriseConfiguration.CrashDiagnosticsReportManagerEnabled == EnterpriseConfiguration.CrashDiagnosticsReportManagerEnabledEnum.Enabled;
        	}
        }
		
		/// <summary>
		/// The scan runs on the caller's thread. Only the zipping and uploading move to the
		/// background thread.
		/// </summary>
		protected override void StartPluginServiceCallback()
		{
			if (EnterpriseConfiguration.CrashDiagnosticsReportManagerEnabled == EnterpriseConfiguration.CrashDiagnosticsReportManagerEnabledEnum.Enabled)
			{
				List<String> directoriesToBeProcessed;
				CrashDiagnosticsReportManagerEngine.GetReportDirectories(_settings, out directoriesToBeProcessed);
				if (directoriesToBeProcessed.Count != 0) StartProcessing(directoriesToBeProcessed);
			}
		}
		
		/// <summary>
		/// Nothing is done here. The worker notices the stop through IsStarted in its
		/// isShuttingDown predicate.
		/// </summary>
		protected override void StopPluginServiceCallback()
		{
		}
		
		protected override void LoadSettingsCallback(IPluginServiceSettings settings)
		{

			// A settings object of another type becomes null through the cast, and the overload
			// below then keeps the current settings.
			LoadSettingsCallback(settings as CrashDiagnosticsReportManagerServiceSettings);
		}
		
		private void LoadSettingsCallback(CrashDiagnosticsReportManagerServiceSettings settings)
		{
			if (settings != null) _settings = settings;
		}
		
		public override IPluginServiceSettings CreateDefaultSettings()
		{
			return new CrashDiagnosticsReportManagerServiceSettings();
		}
		
		public override bool PluginAdmin
        {
        	get
        	{
        		return false;
        	}
        }
        
        public override String GetModuleDescription(Int32 languageID)
        {
        	return "Reports possible crashes to PellaLor";
        }
        
        public override String GetModuleFullName(Int32 languageID)
        {
        	return "Crash Diagnostics Report Manager Service";
        }

        public override Guid ModuleGUID
        {
            get
            {
                return new Guid(SW_MODULE_GUID);
            }
        }
        
        /// <summary>
        /// A null operating path leaves the configuration untouched. A missing Enabled node or the
        /// text "true" (ignoring case) clears the disabled flag, and any other text sets it. For
        /// example, Enabled plus the flag with node "true" goes back to plain Enabled. The flag
        /// check before subtracting keeps an unset flag from being taken off the value.
        /// </summary>
        public void OnGlobalMasterServiceSettingsSynchronizeCallback(XmlDocument doc)
		{
			String xmlPath = EnterpriseGlobalMasterServiceSettingsOperatingPathProvider.GetOperatingSystemXmlPath();
			if (xmlPath != null)
			{
				xmlPath += @"/CrashDiagnosticReportManager/Enabled";
				XmlNode node = doc.SelectSingleNode(xmlPath);

				Boolean enable = node == null || Functions.StringCompareIgnoreCase(node.InnerText, "true");
				if (enable)
				{
					if (EnumHelper<Enum>.CheckFlag(EnterpriseConfiguration.CrashDiagnosticsReportManagerEnabled, EnterpriseConfiguration.CrashDiagnosticsReportManagerEnabledEnum.GlobalMasterServiceSettingsDisabled))
					{
						EnterpriseConfiguration.CrashDiagnosticsReportManagerEnabled -= (Int32)EnterpriseConfiguration.CrashDiagnosticsReportManagerEnabledEnum.GlobalMasterServiceSettingsDisabled;
					}
				}
				else
				{
					EnterpriseConfiguration.CrashDiagnosticsReportManagerEnabled |= EnterpriseConfiguration.CrashDiagnosticsReportManagerEnabledEnum.GlobalMasterServiceSettingsDisabled;
				}
			}
		}
		
		private void StartProcessing(List<String> directoriesToBeProcessed)
        {
            try
            {
                if (directoriesToBeProcessed != null && directoriesToBeProcessed.Count != 0)
				{
					// A background thread doesn't keep the process alive. Lowest priority keeps
					// the zipping behind other work. The list is handed over as the thread's start
					// argument.
					new Thread(ProcessDirectories) { IsBackground = true, Priority = ThreadPriority.Lowest }.Start(directoriesToBeProcessed);
				}
            }
            catch(Exception ex)
            {
                // Failing to create or start the thread is only logged, so the directories are not
                // recorded and the next start scans them again.
                if (ExceptionLog.Enabled && !(Configuration.ShutdownFlag)) ExceptionLog.Publish(ex, ExceptionLevelEnum.ExceptionLevelE);
            }
        }
		
        private void ProcessDirectories(Object data)
		{
			List<String> directoriesToBeProcessed = data as List<String>;
			
			CrashDiagnosticsReportManagerEngine.ProcessDirectories(directoriesToBeProcessed, 
				Configuration.LastLoginUserID, 
				GetSolutionInfo(), 
				System.IO.Path.Combine(Configuration.WorkPath, "Diagnostics"),
				() =>
				{
					// The predicate is true on global shutdown, after the service stops, or once
					// the configuration is no longer exactly Enabled. Disabling through global
					// settings therefore stops a run partway through.
					return Configuration.ShutdownFlag || !(IsStarted) || EnterpriseConfiguration.CrashDiagnosticsReportManagerEnabled != EnterpriseConfiguration.CrashDiagnosticsReportManagerEnabledEnum.Enabled;
				},
				message =>
				{
					if (ActivityLog.Enabled &&!(Configuration.ShutdownFlag)) ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Information, message);
				},
				ex =>
				{
					if (ExceptionLog.Enabled && !(Configuration.ShutdownFlag)) ExceptionLog.Publish(ex, ExceptionLevelEnum.ExceptionLevelE);
				},
				processedDirectoryPath =>
				{
					// Progress is saved after each directory, so a crash partway through the run
					// loses at most the current report. This runs on the worker thread and changes
					// the shared settings list.
					_settings.AlreadyProcessedDirectories.Add(processedDirectoryPath);
					SetSettings(_settings);
				});
		}
        
        private static String GetSolutionInfo()
        {
			// Builds the installation-details text: a product line, then the company name,
			// contact, email and last login user ID, each ending in CRLF.
			StringBuilder sb = new StringBuilder(1024);
			
			sb.Append("PellaLor Mail Gateway v5.0.7.6\r\n");
			
			sb.Append("CompanyName: "+Configuration.CompanyName+"\r\n");
			sb.Append("CompanyContact: "+Configuration.CompanyContact+"\r\n");
			sb.Append("CompanyEmail: "+Configuration.CompanyEmail+"\r\n");
			
			sb.Append("UserID: "+Configuration.LastLoginUserID+"\r\n");
			
			return sb.ToString();
        }
    }
}
