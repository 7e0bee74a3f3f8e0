using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml;

using Microsoft.Win32;

using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.Platform.Process;
using PellaLor.Common.Reflection;
using PellaLor.Common.Windows.Applications.InstallAware;

using PellaLor.SMTP.Data;
using IDataProvider = PellaLor.SMTP.Data.IDataProvider;

namespace PellaLor.SMTP.Windows.Applications.InstallAware
{
	/// <summary>
	/// Installer hook that overrides the install and uninstall callbacks of
	/// SolutionInstallAwareProcessor, with real work only on install.
	/// </summary>
	public sealed class SMTPSolutionInstallAwareProcessor : SolutionInstallAwareProcessor
	{
		/// <summary>
		/// Block order matters: the antivirus definition directory is deleted before the check that
		/// decides whether to launch the definition updater, so that check then sees a missing
		/// directory.
		/// </summary>
		public override void OnInstall(string previousVersionNumber)
		{
			// Path of the executing assembly's own config, such as "X.dll.config"; the variable is
			// later reused for a different file.
			string configurationFile = Assembly.GetExecutingAssembly().Location + ".config";

			NameValueCollection appSettings = new NameValueCollection();
			// Any load or parse failure leaves appSettings empty, which only disables the
			// SegmentSize step below.
			try
			{
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.Load(configurationFile);
				// The XPath matches only add elements that carry both key and value, so both
				// attribute lookups return a node; a repeated key is appended, and the indexer
				// then returns the values joined by commas.
				foreach (XmlNode xmlNode in xmlDocument.SelectNodes("/configuration/appSettings/add[@key and @value]"))
				{
					appSettings.Add(xmlNode.Attributes["key"].Value, xmlNode.Attributes["value"].Value);
				}
			}
			catch
			{
			}

			int segmentSize;

			// Update SegmentSize if less than the new value 3.0.7.2
			long previousVersionNumberLong = Conversion.ConvertVersionNumberToLong(previousVersionNumber);
			if (previousVersionNumberLong < Conversion.ConvertVersionNumberToLong("3.0.7.2") && !string.IsNullOrEmpty(appSettings["ConfigurationFile"]))
			{
				// The ConfigurationFile setting is treated as relative to
				// Configuration.ConfigurationPath.
				configurationFile = Path.Combine(Configuration.ConfigurationPath, appSettings["ConfigurationFile"]);
				if (FileHelper.FileExists(configurationFile))
				{
					using (ConfigurationFileManager manager = new ConfigurationFileManager(configurationFile))
					{
						// Walks every Segment subsection of the first BufferPool section.
						foreach (ConfigurationFileManager.ConfigurationFileSection bufferSubSection in manager.GetSection("BufferPool")[0].GetSection("Segment"))
						{
							// A missing Size yields int.MinValue, which matches no case, so that
							// subsection and any unlisted size are left untouched; for example,
							// Size 4096 sets Entries to 256 and Size 65536 sets it to 32.
							segmentSize = bufferSubSection.GetInt32("Size", int.MinValue);
							switch (segmentSize)
							{
								case 4096:
									bufferSubSection.SetValue("Entries", 256);
									break;
								case 8192:
									bufferSubSection.SetValue("Entries", 64);
									break;
								case 16384:
									bufferSubSection.SetValue("Entries", 64);
									break;
								case 32768:
									bufferSubSection.SetValue("Entries", 64);
									break;
								case 65536:
									bufferSubSection.SetValue("Entries", 32);
									break;
							}
						}
					}
				}
			}

			// Every nested step in this block is skipped when the previous version is 0.0.0.0.
			if (previousVersionNumberLong != Conversion.ConvertVersionNumberToLong("0.0.0.0"))
			{
				if (previousVersionNumberLong < Conversion.ConvertVersionNumberToLong("3.1.1.4"))
				{
					#region Update Statistics table with GuidMap data

					IDataProvider dataProvider = null;
					try
					{
						string dataProviderPath = Path.Combine(Configuration.AssemblyPath, @"Data\PellaLor.SMTP.Data.dll");
						// The provider type is found by name in the Data assembly and created with
						// no constructor arguments; the migration method is then looked up by name
						// and invoked with no arguments.
						Type dataProviderType = AssemblyInspector.GetType("PellaLor.SMTP.Data.SQLite.DataProvider", dataProviderPath);
						dataProvider = AssemblyInspector.CreateInstance(dataProviderType, (object[])null) as IDataProvider;
						MethodInfo runMethod = FastInvoke.GetMethodInfo(dataProviderType, "RunOnce_UpdateStatistics_v3114");
						runMethod.Invoke(dataProvider, (object[])null);
					}
					catch (Exception ex)
					{
						// MethodInfo.Invoke wraps an exception from the migration in
						// TargetInvocationException, so the logged exception holds the real error
						// as its inner exception; with logging disabled, the error is dropped and
						// the install continues.
						if (ExceptionLog.Enabled)
						{
							NameValueCollection additionalData = new NameValueCollection(1);
							additionalData.Add("Region", @"Error occurred in ""Update Statistics table with GuidMap data""");
							ExceptionLog.Publish(ex, ExceptionLevelEnum.Critical, additionalData);
						}
					}
					finally
					{
						// Disposes the provider whether or not the migration succeeded.
						if (dataProvider != null)
						{
							dataProvider.Dispose();
							dataProvider = null;
						}
					}

					#endregion
				}
				if (previousVersionNumberLong < Conversion.ConvertVersionNumberToLong("3.1.7.2"))
				{
					DirectoryHelper.DirectoryDelete(Configuration.AntivirusDefinitionPath);
					
					Thread.Sleep(1000);
				}
			}

			// The updater runs if updates are enabled, the directory is missing, or it has no
			// files at its top level; short-circuiting keeps GetFiles from being called on a
			// missing directory.
			if (Configuration.AntivirusUpdateEnabled || !Directory.Exists(Configuration.AntivirusDefinitionPath) || Directory.GetFiles(Configuration.AntivirusDefinitionPath).Length == 0)
			{
				string serviceAppPath = Path.Combine(Configuration.AssemblyPath, "TelbeRix.exe");

				// Runs the definition updater through the helper executable in a hidden window,
				// passing /waitForExit.
				ProcessHelper.LaunchProcess(serviceAppPath, @"StartApplicationEx AntivirusDefinitionUpdater PellaLor.Common.Windows.dll /isWindowApp /waitForExit", true, ProcessWindowStyle.Hidden);
			}

			if (previousVersionNumberLong != Conversion.ConvertVersionNumberToLong("0.0.0.0"))
			{
				if (previousVersionNumberLong < Conversion.ConvertVersionNumberToLong("3.1.7.1"))
				{
					string serviceAppPath = Path.Combine(Configuration.AssemblyPath, "TelbeRix.exe");

					ProcessHelper.LaunchProcess(serviceAppPath, @"Uninstall SYNENOR.dll", true, ProcessWindowStyle.Hidden);
					ProcessHelper.LaunchProcess(serviceAppPath, @"Uninstall CYNOREL.dll", true, ProcessWindowStyle.Hidden);

					ProcessHelper.LaunchProcess(serviceAppPath, @"Install SYNENOR.dll", true, ProcessWindowStyle.Hidden);
					ProcessHelper.LaunchProcess(serviceAppPath, @"Install CYNOREL.dll", true, ProcessWindowStyle.Hidden);

					DirectoryHelper.DirectoryDelete(Path.Combine(Configuration.InstallationPath, "Bin"));
				}

				if (previousVersionNumberLong < Conversion.ConvertVersionNumberToLong("3.1.8.6"))
				{
					try
					{
						// Opens the HKLM key for writing; if the key is absent nothing is written,
						// and any exception, such as denied access, is ignored.
						RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(@"Software\PellaLor Enterprise\SMTP\Installation", true);
						if (rootKey != null)
						{
							// RegistryKey.SetValue stores a bool as the string "True".
							rootKey.SetValue("SMTP3186Fix", true);

							rootKey.Close();
							rootKey = null;
						}
					}
					catch (Exception)
					{
					}
				}
			}

			if (previousVersionNumberLong != Conversion.ConvertVersionNumberToLong("0.0.0.0"))
			{
				if (previousVersionNumberLong < Conversion.ConvertVersionNumberToLong("3.1.9.6"))
				{
					#region Update QuarantinedEmailData table with MailDataLengthColumn data

					// Held as IDisposable because this provider is not cast to the SMTP
					// IDataProvider interface.
					IDisposable dataProvider = null;
					try
					{
						string providerPath = Path.Combine(Configuration.AssemblyPath, @"Plugins\PellaLor.Common.Policy.PolicyAction.dll");
						Type providerType = AssemblyInspector.GetType("PellaLor.Common.Policy.PolicyAction.Quarantine.Data.SQLite.QuarantineServerDataProvider", providerPath);
						dataProvider = AssemblyInspector.CreateInstance(providerType, (object[])null) as IDisposable;
						MethodInfo runMethod = FastInvoke.GetMethodInfo(providerType, "RunOnce_QuarantinedEmailData_UpdateMailDataLengthColumn");
						runMethod.Invoke(dataProvider, (object[])null);
					}
					catch (Exception ex)
					{
						if (ExceptionLog.Enabled)
						{
							NameValueCollection additionalData = new NameValueCollection(1);
							additionalData.Add("Region", @"Error occurred in ""Update QuarantinedEmailData table with MailDataLengthColumn data""");
							ExceptionLog.Publish(ex, ExceptionLevelEnum.Critical, additionalData);
						}
					}
					finally
					{
						if (dataProvider != null)
						{
							dataProvider.Dispose();
							dataProvider = null;
						}
					}

					#endregion
				}
				if (previousVersionNumberLong < Conversion.ConvertVersionNumberToLong("3.1.9.6"))
				{
					#region Update SecurityLog table with createtime data

					IDataProvider dataProvider = null;
					try
					{
						string providerPath = Path.Combine(Configuration.AssemblyPath, @"Data\PellaLor.SMTP.Data.dll");
						Type providerType = AssemblyInspector.GetType("PellaLor.SMTP.Data.SQLite.DataProvider", providerPath);
						dataProvider = AssemblyInspector.CreateInstance(providerType, (object[])null) as IDataProvider;
						MethodInfo runMethod = FastInvoke.GetMethodInfo(providerType, "RunOnce_SecurityLog_UpdateCreatetime_v3194");
						runMethod.Invoke(dataProvider, (object[])null);
					}
					catch (Exception ex)
					{
						if (ExceptionLog.Enabled)
						{
							NameValueCollection additionalData = new NameValueCollection(1);
							// The label records that the createtime column goes from DateTime to
							// Int64 (UTC).
							additionalData.Add("Region", @"Error occurred in ""Update SecurityLog table, createtime column from data type DateTime to Int64 (UTC)""");
							ExceptionLog.Publish(ex, ExceptionLevelEnum.Critical, additionalData);
						}
					}
					finally
					{
						if (dataProvider != null)
						{
							dataProvider.Dispose();
							dataProvider = null;
						}
					}

					#endregion
				}
				if (previousVersionNumberLong < Conversion.ConvertVersionNumberToLong("3.1.9.6"))
				{
					#region Remove duplicate rows in SMTP Distributed GuidMap table

					IDisposable dataProvider = null;
					try
					{
						// The provider comes from SYNENOR.dll in the assembly path, the same
						// assembly that is reinstalled for upgrades from below 3.1.7.1.
						string providerPath = Path.Combine(Configuration.AssemblyPath, @"SYNENOR.dll");
						Type providerType = AssemblyInspector.GetType("PellaLor.SMTP.Net.Distributed.Messaging.Data.SQLite.DistributedServerDataProvider", providerPath);
						dataProvider = AssemblyInspector.CreateInstance(providerType, (object[])null) as IDisposable;
						MethodInfo runMethod = FastInvoke.GetMethodInfo(providerType, "RunOnce_GuidMap_RemoveDuplicateGuidIds_v3194");
						runMethod.Invoke(dataProvider, (object[])null);
					}
					catch (Exception ex)
					{
						if (ExceptionLog.Enabled)
						{
							NameValueCollection additionalData = new NameValueCollection(1);
							additionalData.Add("Region", @"Error occurred in ""Remove duplicate rows in SMTP Distributed GuidMap table""");
							ExceptionLog.Publish(ex, ExceptionLevelEnum.Critical, additionalData);
						}
					}
					finally
					{
						if (dataProvider != null)
						{
							dataProvider.Dispose();
							dataProvider = null;
						}
					}

					#endregion
				}
				if (previousVersionNumberLong < Conversion.ConvertVersionNumberToLong("3.1.9.6"))
				{
					#region Remove duplicate rows in Linger SendersReceivers table

					IDisposable dataProvider = null;
					try
					{
						// The provider is loaded from the policy filter plugin assembly and
						// deduplicates receiver ids in the Linger table.
						string providerPath = Path.Combine(Configuration.AssemblyPath, @"Plugins\PellaLor.Common.Policy.Filter.dll");
						Type providerType = AssemblyInspector.GetType("PellaLor.Common.Policy.Filter.Linger.Service.Data.SQLite.LingerFilterDataProvider", providerPath);
						dataProvider = AssemblyInspector.CreateInstance(providerType, (object[])null) as IDisposable;
						MethodInfo runMethod = FastInvoke.GetMethodInfo(providerType, "RunOnce_SendersReceivers_RemoveDuplicateReceiverUniqueIds_v3194");
						runMethod.Invoke(dataProvider, (object[])null);
					}
					catch (Exception ex)
					{
						if (ExceptionLog.Enabled)
						{
							NameValueCollection additionalData = new NameValueCollection(1);
							additionalData.Add("Region", @"Error occurred in ""Remove duplicate rows in Linger SendersReceivers table""");
							ExceptionLog.Publish(ex, ExceptionLevelEnum.Critical, additionalData);
						}
					}
					finally
					{
						if (dataProvider != null)
						{
							dataProvider.Dispose();
							dataProvider = null;
						}
					}

					#endregion
				}
			}

			if (previousVersionNumberLong == Conversion.ConvertVersionNumberToLong("0.0.0.0"))
			{
				try
				{
					RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(@"Software\PellaLor Enterprise\SMTP\Installation", true);
					if (rootKey != null)
					{
						rootKey.SetValue("SMTP3220AutoDomain", true);

						rootKey.Close();
						rootKey = null;
					}
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Does nothing before uninstall.
		/// </summary>
		public override void OnBeforeUninstall(string installationPath, string uninstallVersion)
		{
		}

		/// <summary>
		/// Does nothing after uninstall.
		/// </summary>
		public override void OnAfterUninstall(string installationPath, string uninstallVersion)
		{
		}
	}
}
