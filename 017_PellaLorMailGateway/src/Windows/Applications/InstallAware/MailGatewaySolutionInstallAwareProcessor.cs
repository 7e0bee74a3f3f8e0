using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Xml;

using Microsoft.Win32;

using PellaLor.Common;
using PellaLor.Common.Core.Antivirus.COM;
using PellaLor.Common.Data;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.Interop.Win32.COMServer;
using PellaLor.Common.Platform;
using PellaLor.Common.Platform.Process;
using PellaLor.Common.Reflection;
using PellaLor.Common.Security;
using PellaLor.Common.Windows.Applications.InstallAware;

using PellaLor.Enterprise;

using PellaLor.MailGateway.Data;

namespace PellaLor.MailGateway.Windows.Applications.InstallAware
{
    /// <summary>
    /// Represents the solution installer.
    /// </summary>
    public sealed class MailGatewaySolutionInstallAwareProcessor : SolutionInstallAwareProcessor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MailGatewaySolutionInstallAwareProcessor"/> class.
        /// </summary>
        public MailGatewaySolutionInstallAwareProcessor()
        {
        }

        /// <summary>
        /// This method is invoked when you run the installation.
        /// </summary>
        /// <param name="previousVersionNumber">The previous version.</param>
        public override void OnInstall(string previousVersionNumber)
        {
            string wAgentAppPath = Assembly.GetExecutingAssembly().Location + ".config",
                   configFile;

            // Stays empty when the file can't be loaded or parsed, because the catch below
            // swallows the error; a key that appears twice is kept once, with its values joined by
            // commas when read through the indexer.
            NameValueCollection settings = new NameValueCollection();
            XmlDocument wXMLDoc;

            try
            {
                wXMLDoc = new XmlDocument();
                // With no resolver, external DTDs or entities referenced by the file are not
                // fetched while loading.
                wXMLDoc.XmlResolver = null;
                wXMLDoc.Load(wAgentAppPath);
                // An add element without a key or a value attribute is passed over.
                foreach (XmlNode xNode in wXMLDoc.SelectNodes("/configuration/appSettings/add[@key and @value]"))
                {
                    settings.Add(xNode.Attributes["key"].Value, xNode.Attributes["value"].Value);
                }
            }
            catch
            {
            }

            {
                long previousVersion = Conversion.ConvertVersionNumberToLong(previousVersionNumber),
                     engineBootstrapperVersion3072 = Conversion.ConvertVersionNumberToLong("3.0.7.2"),
                     engineBootstrapperVersion400 = Conversion.ConvertVersionNumberToLong("4.0.0.0"),
                     engineBootstrapperVersion401 = Conversion.ConvertVersionNumberToLong("4.0.0.1"),
                     engineBootstrapperVersion4021 = Conversion.ConvertVersionNumberToLong("4.0.2.1"),
                     engineBootstrapperVersion410 = Conversion.ConvertVersionNumberToLong("4.1.0.0"),
                     engineBootstrapperVersion5076 = Conversion.ConvertVersionNumberToLong("5.0.7.6");

                if (previousVersion < engineBootstrapperVersion3072 && String.IsNullOrEmpty(settings["ConfigurationFile"]) == false)
                {
                    #region 3.0.7.2 and lower - ConfigurationFileManager

                    // The setting is taken relative to Configuration.ConfigurationPath, but if it
                    // holds a rooted path, Path.Combine returns that path unchanged.
                    configFile = Path.Combine(Configuration.ConfigurationPath, settings["ConfigurationFile"]);

                    // A configuration file that isn't there is not an error; the block just does
                    // nothing.
                    if (FileHelper.FileExists(configFile))
                    {
                        // The manager is disposed when the segment loop ends, including when a
                        // segment update throws.
                        using (ConfigurationFileManager configFileManager = new ConfigurationFileManager(configFile))
                        {
                            // Add entries to increase performance
                            foreach (ConfigurationFileManager.ConfigurationFileSection segment in configFileManager.GetSection("BufferPool")[0].GetSection("Segment"))
                            {
                                // A segment without a Size gets int.MinValue, which matches no
                                // case below, so it is left untouched.
                                int segmentSize = segment.GetInt32("Size", int.MinValue);

                                // Entries is set from the segment size: 4096-byte segments get 256
                                // entries, 8192, 16384 and 32768 get 64, and 65536 gets 32; any
                                // other size keeps its existing value.
                                switch(segmentSize)
                                {
                                    case 4096:
                                        segment.SetValue("Entries", 256);
                                        break;

                                    case 8192:
                                        segment.SetValue("Entries", 64);
                                        break;

                                    case 16384:
                                        segment.SetValue("Entries", 64);
                                        break;

                                    case 32768:
                                        segment.SetValue("Entries", 64);
                                        break;

                                    case 65536:
                                        segment.SetValue("Entries", 32);
                                        break;
                                }
                            }
                        }
                    }

                    #endregion
                }

                #region 3.1.1.4

                if (previousVersion != Conversion.ConvertVersionNumberToLong("0.0.0.0") && previousVersion < Conversion.ConvertVersionNumberToLong("3.1.1.4"))
                {
                    IMailGatewayDataProvider dataProvider = null;

                    try
                    {
                        // Get the data assembly      
                        string dataAssemblyFilename = Path.Combine(Configuration.AssemblyPath, @"Data\PellaLor.MailGateway.Data.dll");
                        Type dataType = AssemblyInspector.GetType("PellaLor.MailGateway.Data.SQLite.DataProvider", dataAssemblyFilename);
                        // If the created object doesn't implement IMailGatewayDataProvider the
                        // cast gives null; an instance method invoked on that null target throws,
                        // and the catch below logs it.
                        dataProvider = AssemblyInspector.CreateInstance(dataType) as IMailGatewayDataProvider;

                        // Update Statistics table with PolicyID and SenderId values (from data type String to type Int64)
                        MethodInfo dataMethod = FastInvoke.GetMethodInfo(dataType, "RunOnce_UpdateStatistics_v3114");
                        // Exceptions thrown inside the invoked method arrive wrapped in
                        // TargetInvocationException, so the logged exception's inner exception
                        // holds the actual cause.
                        dataMethod.Invoke(dataProvider, null);
                    }
                    catch (Exception ex)
                    {
                        // With the exception log disabled the failure is dropped silently; either
                        // way the install continues with the next block.
                        if (ExceptionLog.Enabled == true)
                        {
                            NameValueCollection info = new NameValueCollection(1);
                            info.Add("Region", "Error occurred in \"Update Statistics table with GuidMap data\"");
                            ExceptionLog.Publish(ex, ExceptionLevelEnum.Error, info);
                        }
                    }
                    finally
                    {
                        // The provider is disposed whether the migration succeeded or failed; the
                        // null check covers a failure before creation and a cast that gave null.
                        if (dataProvider != null)
                        {
                            dataProvider.Dispose();
                            dataProvider = null;
                        }
                    }
                }

                #endregion

                #region 3.1.7.2

                // Runs before the re-download check further down: deleting the definitions folder
                // here leaves it missing, so that check then launches the updater for these
                // upgrades.
                if (previousVersion != Conversion.ConvertVersionNumberToLong("0.0.0.0") && previousVersion < Conversion.ConvertVersionNumberToLong("3.1.7.2"))
                {
                    // Delete old virus definitions
                    DirectoryHelper.DirectoryDelete(Configuration.AntivirusDefinitionPath);
                    // Waits one second after the delete before the following steps run.
                    Thread.Sleep(1000);
                }

                #endregion

                #region Re-register COM.AntivirusCOMServerObject

                // Registration failures are ignored so the remaining steps still run;
                // OnBeforeUninstall undoes this registration.
                try
                {
                    // Re-register COM server object
                    COMServerHelper.RegisterCOMObject(typeof(AntivirusCOMServerObject));
                }
                catch (Exception)
                {
                }

                if ((previousVersion == Conversion.ConvertVersionNumberToLong("0.0.0.0") && Configuration.AntivirusEngineAvailable == true && Configuration.AntivirusUpdateEnabled == true)
                    || !Directory.Exists(Configuration.AntivirusDefinitionPath) || Directory.GetFiles(Configuration.AntivirusDefinitionPath).Length == 0)
                {
                    // Force virus definition re-download                
                    string updateProcessPath = Path.Combine(Configuration.AssemblyPath, "SFServiceX86.exe");

                    // The updater is started from SFServiceX86.exe in the assembly folder with a
                    // hidden window; the argument string names the updater application and the
                    // assembly that contains it.
                    ProcessHelper.LaunchProcess(updateProcessPath, @"StartApplicationEx AntivirusDefinitionUpdater PellaLor.Common.Windows.dll /isWindowApp /waitForExit", true, ProcessWindowStyle.Hidden);
                }

                #endregion

                #region 3.1.7.1 x86-installation and later, to just one SFService.exe process in write-up folder only

                if (previousVersion != Conversion.ConvertVersionNumberToLong("0.0.0.0") && previousVersion < Conversion.ConvertVersionNumberToLong("3.1.7.1"))
                {
                    string sfiPath = Path.Combine(Configuration.AssemblyPath, "SFService.exe");

                    // Uninstall the SF SMTP instances
                    ProcessHelper.LaunchProcess(sfiPath, @"Uninstall SFSMTP.dll", true, ProcessWindowStyle.Hidden);
                    ProcessHelper.LaunchProcess(sfiPath, @"Uninstall SFW3C.dll", true, ProcessWindowStyle.Hidden);

                    // Install the SF SMTP instances
                    ProcessHelper.LaunchProcess(sfiPath, @"Install SFSMTP.dll", true, ProcessWindowStyle.Hidden);
                    ProcessHelper.LaunchProcess(sfiPath, @"Install SFW3C.dll", true, ProcessWindowStyle.Hidden);

                    // Remove the old SFi (SFService) folder
                    DirectoryHelper.DirectoryDelete(Path.Combine(Configuration.InstallationPath, "Bin"));
                }

                #endregion

                #region 3.1.8.6

                // Flag values under the Installation key are written with SetValue and a bool,
                // which the registry stores as the string True. OpenSubKey opens the key writable
                // and returns null when it doesn't exist, in which case nothing is written; any
                // failure here is ignored.
                if (previousVersion != Conversion.ConvertVersionNumberToLong("0.0.0.0") && previousVersion < Conversion.ConvertVersionNumberToLong("3.1.8.6"))
                {
                    try
                    {
                        RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(PellaLor.Common.WhitelabelConfiguration.RegistryRootPath + @"Installation", true);

                        if (registryKey != null)
                        {
                            registryKey.SetValue("SMTP3186Fix", true);
                            registryKey.Close();
                            registryKey = null;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                #endregion

                #region 3.1.9.6

                if (previousVersion != Conversion.ConvertVersionNumberToLong("0.0.0.0") && previousVersion < Conversion.ConvertVersionNumberToLong("3.1.9.6"))
                {
                    // Update the QuarantinedEmailData table
                    IDisposable dataProvider = null;

                    try
                    {
                        // Get the data assembly      
                        string dataAssemblyFilename = Path.Combine(Configuration.AssemblyPath, @"Plugins\PellaLor.Common.Policy.PolicyAction.dll");
                        Type dataType = AssemblyInspector.GetType("PellaLor.Common.Policy.PolicyAction.Quarantine.Data.SQLite.QuarantineServerDataProvider", dataAssemblyFilename);
                        // The quarantine provider is only cast to IDisposable, which is enough for
                        // the finally below; its migration method is reached purely by name
                        // through reflection.
                        dataProvider = AssemblyInspector.CreateInstance(dataType) as IDisposable;

                        // Populate the mail data length column for QuarantinedEmailData
                        MethodInfo dataMethod = FastInvoke.GetMethodInfo(dataType, "RunOnce_QuarantinedEmailData_UpdateMailDataLengthColumn");
                        dataMethod.Invoke(dataProvider, null);
                    }
                    catch (Exception ex)
                    {
                        if (ExceptionLog.Enabled == true)
                        {
                            NameValueCollection info = new NameValueCollection(1);
                            info.Add("Region", "Error occurred in \"Update QuarantinedEmailData table with MailDataLengthColumn data\"");
                            // The Region text is what distinguishes this failure from the other
                            // migrations' entries in the exception log.
                            ExceptionLog.Publish(ex, ExceptionLevelEnum.Error, info);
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

                    // Convert SecurityLog table, createtime column from data type DateTime to Int64 (UTC)
                    IMailGatewayDataProvider dataProviderSecurity = null;

                    try
                    {
                        // Get the data assembly      
                        string dataAssemblyFilename = Path.Combine(Configuration.AssemblyPath, @"Data\PellaLor.MailGateway.Data.dll");
                        Type dataType = AssemblyInspector.GetType("PellaLor.MailGateway.Data.SQLite.DataProvider", dataAssemblyFilename);
                        dataProviderSecurity = AssemblyInspector.CreateInstance(dataType) as IMailGatewayDataProvider;

                        // Update SecurityLog table, createtime column from type DateTime value to an Int64 value (UTC)
                        MethodInfo dataMethod = FastInvoke.GetMethodInfo(dataType, "RunOnce_SecurityLog_UpdateCreatetime_v3194");
                        dataMethod.Invoke(dataProviderSecurity, null);
                    }
                    catch (Exception ex)
                    {
                        if (ExceptionLog.Enabled == true)
                        {
                            NameValueCollection info = new NameValueCollection(1);
                            info.Add("Region", "Error occurred in \"Update SecurityLog table, createtime column from data type DateTime to Int64 (UTC)\"");
                            ExceptionLog.Publish(ex, ExceptionLevelEnum.Error, info);
                        }
                    }
                    finally
                    {
                        if (dataProviderSecurity != null)
                        {
                            dataProviderSecurity.Dispose();
                            dataProviderSecurity = null;
                        }
                    }

                    // Remove duplicate rows in SMTP Distributed GuidMap tabel
                    IDisposable distributedDataProvider = null;

                    // The distributed messaging provider lives in the main
                    // PellaLor.MailGateway.dll, not in the Data folder.
                    try
                    {
                        // Get the data assembly      
                        string dataAssemblyFilename = Path.Combine(Configuration.AssemblyPath, "PellaLor.MailGateway.dll");
                        Type dataType = AssemblyInspector.GetType("PellaLor.MailGateway.Net.Distributed.Messaging.Data.SQLite.DistributedServerDataProvider", dataAssemblyFilename);
                        distributedDataProvider = AssemblyInspector.CreateInstance(dataType) as IDisposable;

                        // Remove duplicate GuidId rows in tblGuidMap
                        MethodInfo dataMethod = FastInvoke.GetMethodInfo(dataType, "RunOnce_GuidMap_RemoveDuplicateGuidIds_v3194");
                        dataMethod.Invoke(distributedDataProvider, null);
                    }
                    catch (Exception ex)
                    {
                        if (ExceptionLog.Enabled == true)
                        {
                            NameValueCollection info = new NameValueCollection(1);
                            info.Add("Region", "Error occurred in \"Remove duplicate rows in SMTP Distributed GuidMap table\"");
                            ExceptionLog.Publish(ex, ExceptionLevelEnum.Error, info);
                        }
                    }
                    finally
                    {
                        if (distributedDataProvider != null)
                        {
                            distributedDataProvider.Dispose();
                            distributedDataProvider = null;
                        }
                    }

                    // Remove duplicate rows in Linger SendersReceivers table
                    IDisposable lingerFilterDataProvider = null;

                    try
                    {
                        // Get the data assembly      
                        string dataAssemblyFilename = Path.Combine(Configuration.AssemblyPath, @"Plugins\PellaLor.Common.Policy.Filter.dll");
                        Type dataType = AssemblyInspector.GetType("PellaLor.Common.Policy.Filter.Linger.Service.Data.SQLite.LingerFilterDataProvider", dataAssemblyFilename);
                        lingerFilterDataProvider = AssemblyInspector.CreateInstance(dataType) as IDisposable;

                        // Remove duplicate ReceiverUniqueIds rows
                        MethodInfo dataMethod = FastInvoke.GetMethodInfo(dataType, "RunOnce_SendersReceivers_RemoveDuplicateReceiverUniqueIds_v3194");
                        dataMethod.Invoke(lingerFilterDataProvider, null);
                    }
                    catch (Exception ex)
                    {
                        if (ExceptionLog.Enabled == true)
                        {
                            NameValueCollection info = new NameValueCollection(1);
                            info.Add("Region", "Error occurred in \"Remove duplicate rows in Linger SendersReceivers table\"");
                            ExceptionLog.Publish(ex, ExceptionLevelEnum.Error, info);
                        }
                    }
                    finally
                    {
                        if (lingerFilterDataProvider != null)
                        {
                            lingerFilterDataProvider.Dispose();
                            lingerFilterDataProvider = null;
                        }
                    }
                }

                #endregion

                #region 4.0.0.0

                if (previousVersion == Conversion.ConvertVersionNumberToLong("0.0.0.0"))
                {
                    try
                    {
                        RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(PellaLor.Common.WhitelabelConfiguration.RegistryRootPath + @"Installation", true);

                        if (registryKey != null)
                        {
                            registryKey.SetValue("SMTP3220AutoDomain", true);
                            registryKey.Close();
                            registryKey = null;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                if (previousVersion != Conversion.ConvertVersionNumberToLong("0.0.0.0") && previousVersion < engineBootstrapperVersion400)
                {
                    try
                    {
                        RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(PellaLor.Common.WhitelabelConfiguration.RegistryRootPath + @"Installation", true);

                        if (registryKey != null)
                        {
                            registryKey.SetValue("UseLegacySerialization", true);
                            registryKey.Close();
                            registryKey = null;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                // Uses the same condition as the block above but writes a different value. This
                // block has no try, so an exception from opening or writing the key ends OnInstall
                // and none of the later steps run.
                if (previousVersion != Conversion.ConvertVersionNumberToLong("0.0.0.0") && previousVersion < engineBootstrapperVersion400)
                {
                    RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(PellaLor.Common.WhitelabelConfiguration.RegistryRootPath + @"Installation", true);

                    if (registryKey != null)
                    {
                        registryKey.SetValue("UpdateMachineID", true);
                        registryKey.Close();
                        registryKey = null;
                    }
                }

                try
                {
                    // Reading the port can throw, and so can writing it; the empty catch below
                    // keeps either failure from ending the install. When the current value equals
                    // WhitelabelConfiguration.EngineIPCPort, nothing is written.
                    int ipcTcpPortNumber = Configuration.IpcTcpPortNumber;

                    // Write the configured value back when it differs from the
                    // white label specific default value
                    if (ipcTcpPortNumber != WhitelabelConfiguration.EngineIPCPort)
                    {
                        Configuration.IpcTcpPortNumber = ipcTcpPortNumber;
                    }
                }
                catch
                {
                    // Something went wrong while reading the configuration
                }

                if (previousVersion != Conversion.ConvertVersionNumberToLong("0.0.0.0") && previousVersion < engineBootstrapperVersion401)
                {
                    RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(PellaLor.Common.WhitelabelConfiguration.RegistryRootPath + @"Installation", true);

                    if (registryKey != null)
                    {
                        registryKey.SetValue("UpdateCommunityFilterThreshold", true);
                        registryKey.Close();
                        registryKey = null;
                    }
                }

                #endregion

                #region 4.0.1

                if (previousVersion == Conversion.ConvertVersionNumberToLong("0.0.0.0") || previousVersion < engineBootstrapperVersion401)
                {
                    RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(PellaLor.Common.WhitelabelConfiguration.RegistryRootPath + @"Installation", true);

                    if (registryKey != null)
                    {
                        registryKey.DeleteValue("MicrosoftUpdateMonitorEnabled", false);
                        registryKey.Close();
                        registryKey = null;
                    }
                }

                if (engineBootstrapperVersion410 > engineBootstrapperVersion5076)
                {
                    if (EnumHelper<Enum>.CheckFlag(EnterpriseConfiguration.CrashDiagnosticsReportManagerEnabled, EnterpriseConfiguration.CrashDiagnosticsReportManagerEnabledEnum.Disabled))
                    {
                        EnterpriseConfiguration.CrashDiagnosticsReportManagerEnabled &= ~EnterpriseConfiguration.CrashDiagnosticsReportManagerEnabledEnum.Disabled;
                    }

                    // Enable data collection
                    EnterpriseConfiguration.CrashDiagnosticsReportManagerEnabled |= (EnterpriseConfiguration.CrashDiagnosticsReportManagerEnabledEnum.Enabled);
                }
                else
                {
                    // Disable data collection
                    EnterpriseConfiguration.CrashDiagnosticsReportManagerEnabled |= (EnterpriseConfiguration.CrashDiagnosticsReportManagerEnabledEnum.Disabled);
                }

                #endregion

                #region 4.0.2.1

                if (previousVersion == engineBootstrapperVersion4021)
                {
                    try
                    {
                        RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(PellaLor.Common.WhitelabelConfiguration.RegistryRootPath + @"Installation", true);

                        if (registryKey != null)
                        {
                            registryKey.SetValue("SMGv4021Upgrade", true);
                            registryKey.Close();
                            registryKey = null;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                // Turn off the Antivirus service when it was forced on, until
                // the user enables it again.
                if (EnumHelper<Enum>.CheckFlag(Configuration.AntivirusEngineEnabled, Configuration.AntivirusEngineEnabledEnum.Enabled)
                    && EnumHelper<Enum>.CheckFlag(Configuration.AntivirusEngineEnabled, Configuration.AntivirusEngineEnabledEnum.Forced))
                {
                    // Runs on every install regardless of previousVersion. Only the Enabled bit is
                    // cleared and Forced stays set, so Enabled|Forced becomes Forced; if Enabled
                    // is set again while Forced remains, the next install clears it again.
                    Configuration.AntivirusEngineEnabled &= ~Configuration.AntivirusEngineEnabledEnum.Enabled;
                }

                #endregion
            }
        }

        /// <summary>
        /// This method is invoked before an uninstall action.
        /// </summary>
        /// <param name="installationPath">The installation path.</param>
        /// <param name="uninstallVersion">The uninstall version.</param>
        public override void OnBeforeUninstall(string installationPath, string uninstallVersion)
        {
            // Unregister COM server object
            try
            {
                // Counterpart of the registration in OnInstall; failures are ignored so they do
                // not stop the uninstall.
                COMServerHelper.UnRegisterCOMObject(typeof(AntivirusCOMServerObject));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// This method is invoked after an uninstall action.
        /// </summary>
        /// <param name="installationPath">The installation path.</param>
        /// <param name="uninstallVersion">The uninstall version.</param>
        public override void OnAfterUninstall(string installationPath, string uninstallVersion)
        {
        }
    }
}
