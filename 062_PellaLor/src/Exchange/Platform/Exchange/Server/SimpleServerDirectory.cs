/*
 * Reads the local machine registry to find which Exchange Server generation is installed, its
 * version numbers and its install folder. Each method probes the same setup keys newest first
 * (ExchangeServer v15, v14, Exchange v8.0, then the older Exchange\Setup key) and stops at the
 * first one present, so a machine carrying several reports the newest. Every opened key is closed
 * in a finally block or a using statement. Errors end as sentinel values or Unknown rather than
 * being thrown.
 */
namespace PellaLor.Exchange.Platform.Exchange.Server {
    using System;
    using System.Runtime.InteropServices;
    using Microsoft.Win32;

    [ComVisible(false)]
    public class SimpleServerDirectory {
        public SimpleServerDirectory() {

        }

        /// <summary>
        /// Values missing under a found setup key stay int.MinValue, since that is the GetValue
        /// default. When none of the three newer keys exists, all four outputs become -1, and only
        /// the old Exchange\Setup key with Services Version "60" or "65" replaces them. Any
        /// exception, including a value Convert.ToInt32 cannot parse, resets all four to
        /// int.MinValue.
        /// </summary>
        public void GetExchangeServerVersionUsingSimpleCheck(out int majorVersion, out int minorVersion, out int buildMajorVersion, out int buildMinorVersion) {
            // -1 means not found
            majorVersion = int.MinValue;
            minorVersion = int.MinValue;
            buildMajorVersion = int.MinValue;
            buildMinorVersion = int.MinValue;
            RegistryKey regKey = null;
            try {
                // The three newer layouts hold the same four Msi values, so each branch reads them
                // alike and only the key path differs.
                if ((regKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\ExchangeServer\v15\Setup", false)) != null) {
                    majorVersion = Convert.ToInt32(regKey.GetValue("MsiProductMajor", majorVersion));
                    minorVersion = Convert.ToInt32(regKey.GetValue("MsiProductMinor", minorVersion));
                    buildMajorVersion = Convert.ToInt32(regKey.GetValue("MsiBuildMajor", buildMajorVersion));
                    buildMinorVersion = Convert.ToInt32(regKey.GetValue("MsiBuildMinor", buildMinorVersion));
                } else if ((regKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\ExchangeServer\v14\Setup", false)) != null) {
                    majorVersion = Convert.ToInt32(regKey.GetValue("MsiProductMajor", majorVersion));
                    minorVersion = Convert.ToInt32(regKey.GetValue("MsiProductMinor", minorVersion));
                    buildMajorVersion = Convert.ToInt32(regKey.GetValue("MsiBuildMajor", buildMajorVersion));
                    buildMinorVersion = Convert.ToInt32(regKey.GetValue("MsiBuildMinor", buildMinorVersion));
                } else if ((regKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Exchange\v8.0\Setup", false)) != null) {
                    majorVersion = Convert.ToInt32(regKey.GetValue("MsiProductMajor", majorVersion));
                    minorVersion = Convert.ToInt32(regKey.GetValue("MsiProductMinor", minorVersion));
                    buildMajorVersion = Convert.ToInt32(regKey.GetValue("MsiBuildMajor", buildMajorVersion));
                    buildMinorVersion = Convert.ToInt32(regKey.GetValue("MsiBuildMinor", buildMinorVersion));
                } else {
                    majorVersion = -1;
                    minorVersion = -1;
                    buildMajorVersion = -1;
                    buildMinorVersion = -1;
                    if ((regKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Exchange\Setup", false)) != null) {
                        // RollupMajorVersion is preferred and ServicePackBuild is the fallback;
                        // whichever is found becomes the build number below.
                        object versionBuildServicePack = regKey.GetValue("RollupMajorVersion", null);
                        if (versionBuildServicePack == null) {
                            versionBuildServicePack = regKey.GetValue("ServicePackBuild", null);
                        }
                        string version = Convert.ToString(regKey.GetValue("Services Version", "0"));
                        // For Services Version "65" with a build value of "1234", the outputs are
                        // 6, 5, 1234, 0. If no build value parses, TryParse fails and the fixed
                        // default build is used. Any other Services Version leaves the -1 values.
                        if (version == "60") {
                            majorVersion = 6;
                            minorVersion = 0;
                            if (int.TryParse(Convert.ToString(versionBuildServicePack), out buildMajorVersion) == false) {
                                buildMajorVersion = 4417;
                            }
                            buildMinorVersion = 0;
                        } else if (version == "65") {
                            majorVersion = 6;
                            minorVersion = 5;
                            if (int.TryParse(Convert.ToString(versionBuildServicePack), out buildMajorVersion) == false) {
                                buildMajorVersion = 6944;
                            }
                            buildMinorVersion = 0;
                        }
                    }
                }
            } catch (Exception) {
                majorVersion = int.MinValue;
                minorVersion = int.MinValue;
                buildMajorVersion = int.MinValue;
                buildMinorVersion = int.MinValue;
            } finally {
                if (regKey != null) {
                    regKey.Close();
                    regKey = null;
                }
            }
        }

        /// <summary>
        /// The folder the installed Exchange server lives in (the setup key's MsiInstallPath, of 2000/2003 the "Services"
        /// path); null when no Exchange server is installed.
        /// </summary>
        public void GetExchangeServerInstallationDirectoryUsingSimpleCheck(out string installationDirectory) {
            installationDirectory = null;
            foreach (string setupKey in new[] { @"Software\Microsoft\ExchangeServer\v15\Setup", @"Software\Microsoft\ExchangeServer\v14\Setup", @"Software\Microsoft\Exchange\v8.0\Setup", @"Software\Microsoft\Exchange\Setup" }) {
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(setupKey, false)) {
                    if (regKey != null) {
                        // Services is read only as the default for MsiInstallPath. The loop stops
                        // at the first existing key even if it holds neither value;
                        // Convert.ToString then turns that null into an empty string, so an empty
                        // result means a key was found without a path.
                        installationDirectory = Convert.ToString(regKey.GetValue("MsiInstallPath", regKey.GetValue("Services", null)));
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Returns Unknown when no known key exists, when the old key's Services Version is neither
        /// "60" nor "65", or on any exception. Once v15 exists, the result is 2013 or later and the
        /// older keys are never checked.
        /// </summary>
        public ExchangeServerVersionEnum GetExchangeServerVersionUsingSimpleCheck() {
            RegistryKey regKey = null;

            try {
                if ((regKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\ExchangeServer\v15", false)) != null) {
                    regKey.Close();
                    regKey = null;
                    if ((regKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\ExchangeServer\v15\Setup", false)) != null) {
                        int msiProductMajor = Convert.ToInt32(regKey.GetValue("MsiProductMajor", -1));
                        int msiProductMinor = Convert.ToInt32(regKey.GetValue("MsiProductMinor", -1));
                        // With MsiProductMajor 15, MsiProductMinor 2 or above gives 2019, 1 gives
                        // 2016 and 0 gives 2013. A missing value reads as -1, matches none of
                        // these, and falls through to the role keys.
                        if (msiProductMajor == 15) {
                            if (msiProductMinor > 1) {
                                return ExchangeServerVersionEnum.Exchange2019;
                            } else if (msiProductMinor == 1) {
                                return ExchangeServerVersionEnum.Exchange2016;
                            } else if (msiProductMinor == 0) {
                                return ExchangeServerVersionEnum.Exchange2013;
                            }
                        }
                        // Closed here only when Setup gave no result; after an early return the
                        // finally block closes it.
                        regKey.Close();
                        regKey = null;
                    }
                    System.Func<string, ExchangeServerVersionEnum> findVersion = delegate(string registryPath) {
                        RegistryKey subKey = null;
                        try {
                            if ((subKey = Registry.LocalMachine.OpenSubKey(registryPath, false)) != null) {
                                string value = Convert.ToString(subKey.GetValue("ConfiguredVersion", string.Empty));
                                if (string.IsNullOrEmpty(value) == false && value.StartsWith("15.2.", StringComparison.InvariantCulture)) {
                                    return ExchangeServerVersionEnum.Exchange2019;
                                } else if (string.IsNullOrEmpty(value) == false && value.StartsWith("15.1.", StringComparison.InvariantCulture)) {
                                    return ExchangeServerVersionEnum.Exchange2016;
                                }
                                value = Convert.ToString(subKey.GetValue("UnpackedVersion", string.Empty));
                                if (string.IsNullOrEmpty(value) == false && value.StartsWith("15.2.", StringComparison.InvariantCulture)) {
                                    return ExchangeServerVersionEnum.Exchange2019;
                                } else if (string.IsNullOrEmpty(value) == false && value.StartsWith("15.1.", StringComparison.InvariantCulture)) {
                                    return ExchangeServerVersionEnum.Exchange2016;
                                }
                            }
                        } catch {
                        } finally {
                            if (subKey != null) {
                                subKey.Close();
                                subKey = null;
                            }
                        }
                        return ExchangeServerVersionEnum.Unknown;
                    };

                    // Roles are tried in this fixed order and the first recognizable version wins;
                    // if none has one, the v15 key alone means Exchange 2013.
                    foreach (string role in new string[] { "HubTransportRole", "MailboxRole", "AdminTools", "ClientAccessRole", "CafeRole", "FrontendTransportRole", "UnifiedMessagingRole" }) {
                        ExchangeServerVersionEnum serverVersion= findVersion(@"Software\Microsoft\ExchangeServer\v15\" + role);
                        if (serverVersion != ExchangeServerVersionEnum.Unknown) {
                            return serverVersion; 
                        }
                    }
                    return ExchangeServerVersionEnum.Exchange2013;
                } else if ((regKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\ExchangeServer\v14", false)) != null) {
                    return ExchangeServerVersionEnum.Exchange2010;
                } else if ((regKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Exchange\v8.0", false)) != null) {
                    return ExchangeServerVersionEnum.Exchange2007;
               } else if ((regKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Exchange\Setup", false)) != null) {
                    string version = Convert.ToString(regKey.GetValue("Services Version", "0"));
                    switch (@version) {
                        case "60":
                            return ExchangeServerVersionEnum.Exchange2000;
                        case "65":
                            return ExchangeServerVersionEnum.Exchange2003;
                    }
                }
            } catch {
            } finally {
                if (regKey != null) {
                    regKey.Close();
                    regKey = null;
                }
            }
            return ExchangeServerVersionEnum.Unknown;
        }
    }
}
