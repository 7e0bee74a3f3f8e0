/*
 * Reads the local machine registry to describe the server this code runs on: whether it belongs to
 * a cluster, the root of the cluster quorum path, the Exchange install folder, and which Exchange
 * release is present. Every member is a static property that opens the keys it needs, reads them
 * and closes them again on each get, so nothing is cached and each call reflects the registry at
 * that moment. ExchangeVersionNumber builds a small integer from several fallback locations, and
 * ExchangeVersion maps that integer to a MailServer.ExchangeServerVersion value.
 * ExchangeIsHubTransport builds on ExchangeVersion, and ClusterName relies on the private
 * recursive search.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace PellaLor.Enterprise
{
    using MailServer = PellaLor.Enterprise.MailServer;


    public class Environment
    {
        /// <summary>
        /// Holds only static members, and the private constructor keeps instances from being
        /// created.
        /// </summary>
        private Environment()
        {
        }

        /// <summary>
        /// Searches hKey and all its subkeys depth-first for a value whose name matches name,
        /// ignoring case. The key's own values are checked before any subkey, and the first match
        /// wins. On a match it sets value and returns true; otherwise value stays null and it
        /// returns false. hKey itself is not closed here, because the caller owns it.
        /// </summary>
        private static bool SearchForRegistryValue(RegistryKey hKey, string name, out object value)
        {
            value = null;
            // The name is lowered once here, so each comparison only lowers the entry name.
            // Recursive calls pass the already lowered name, which lowering again leaves
            // unchanged.
            name = name.ToLower();

            foreach(string entry in hKey.GetValueNames())
            {
                if (entry.ToLower() == name)
                {
                    value = hKey.GetValue(entry);
                    return true;
                }
            }

            foreach(string keyname in hKey.GetSubKeyNames())
            {
                // Subkeys are opened read-only and closed on both the found and the not-found
                // paths, so none stay open while the walk continues.
                RegistryKey key = hKey.OpenSubKey(keyname);
                if (SearchForRegistryValue(key, name, out value))
                {
                    key.Close();
                    key = null;

                    return true;
                }

                key.Close();
                key = null;
            }

            return false;
        }

        public static bool IsCluster
        {
            get
            {
                // True whenever ClusterName found the value, even if that value converts to an
                // empty string.
                return !(ClusterName == null);
            }
        }

        public static string ClusterName
        {
            get
            {
                string rv = null;

                // Returns null when there is no Cluster key or no MSExchange_VirtualServerName
                // value anywhere under it. The value can sit at any depth, which is why the whole
                // tree is searched.
                RegistryKey regkey = Registry.LocalMachine.OpenSubKey("Cluster");
                if (regkey != null)
                {
                    object regvalue = null;
                    if (SearchForRegistryValue(regkey, "MSExchange_VirtualServerName", out regvalue))
                        rv = Convert.ToString(regvalue);
                    
                    regkey.Close();
                    regkey = null;
                }

                return rv;
            }
        }

        public static string ClusterQuorum
        {
            get
            {
                string rv = null;

                // There are three outcomes: null when the Quorum key is missing, an empty string
                // when it has no Path value, and otherwise just the root of the path, so a Path of
                // Q:\MSCS yields Q:\.
                RegistryKey regkey = Registry.LocalMachine.OpenSubKey("Cluster\\Quorum");
                if (regkey != null)
                {
                    rv = Convert.ToString(regkey.GetValue("Path", ""));

                    if (rv != "")
                        rv = Path.GetPathRoot(rv);

                    regkey.Close();
                    regkey = null;
                }

                return rv;
            }
        }

        public static string ExchangePath
        {
            get
            {
                string rv = "";

                // Returns an empty string, never null, when the Setup key or its Services value is
                // missing. The key is opened read-only.
                RegistryKey regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Exchange\\Setup", false);
                if (regkey != null)
                {
                    rv = Convert.ToString(regkey.GetValue("Services", (object)""));

                    regkey.Close();
                    regkey = null;
                }

                return (rv);
            }
        }

        /// <summary>
        /// Tries three registry layouts in order and stops at the first that yields a version: the
        /// v8.0 tree, then the ExchangeServer v14 tree, then the older Exchange\Setup key. Within
        /// each tree it prefers MsiProductMajor and MsiProductMinor from Setup. After that it tries
        /// ConfiguredVersion or UnpackedVersion from the Mailbox, ClientAccess and HubTransport
        /// role keys, then UnpackedVersion from AdminTools.
        /// </summary>
        public static int ExchangeVersionNumber
        {
            get
            {
                // This is the default when no source matches, and it becomes 0 at the final
                // Convert.ToInt32. A non-numeric string reaching that call makes it throw
                // FormatException.
                string version = "0";
                object value = null;
                RegistryKey regkey = null;

                // Exchange 2007
                regkey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Exchange\v8.0");
                // The v8.0 key only signals that this tree exists, so it is closed at once and its
                // subkeys are opened separately.
                if (regkey != null)
                {
                    regkey.Close();
                    regkey = null;

                    regkey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Exchange\v8.0\Setup");
                    if (regkey != null)
                    {
                        // Both parts must exist: MsiProductMajor 8 and MsiProductMinor 1 give the
                        // string 8.1.
                        object major = regkey.GetValue("MsiProductMajor");
                        object minor = regkey.GetValue("MsiProductMinor");
                        if (major != null && minor != null)
                            value = string.Format("{0}.{1}", major, minor);

                        regkey.Close();
                        regkey = null;
                    }

                    // Each later key is tried only while no earlier source gave a value, so the
                    // first source that has a version decides it.
                    if (value == null)
                    {
                        regkey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Exchange\v8.0\MailboxRole");
                        if (regkey != null)
                        {
                            value = regkey.GetValue("ConfiguredVersion");
                            if (value == null)
                                value = regkey.GetValue("UnpackedVersion");

                            regkey.Close();
                            regkey = null;
                        }
                    }

                    if (value == null)
                    {
                        regkey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Exchange\v8.0\ClientAccessRole");
                        if (regkey != null)
                        {
                            value = regkey.GetValue("ConfiguredVersion");
                            if (value == null)
                                value = regkey.GetValue("UnpackedVersion");

                            regkey.Close();
                            regkey = null;
                        }
                    }

                    if (value == null)
                    {
                        regkey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Exchange\v8.0\HubTransportRole");
                        if (regkey != null)
                        {
                            value = regkey.GetValue("ConfiguredVersion");
                            if (value == null)
                                value = regkey.GetValue("UnpackedVersion");

                            regkey.Close();
                            regkey = null;
                        }
                    }

                    if (value == null)
                    {
                        regkey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Exchange\v8.0\AdminTools");
                        if (regkey != null)
                        {
                            value = regkey.GetValue("UnpackedVersion");

                            regkey.Close();
                            regkey = null;
                        }
                    }

                    if (value != null)
                    {
                        string s = Convert.ToString(value);
                        if (s.Length >= 3)
                            version = string.Format("{0}{1}", s[0], s[2]);
                        else
                            version = "0";
                    }
                }

                // Runs only when the v8.0 tree was absent or produced no value at all.
                if (value == null)
                {
                    regkey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\ExchangeServer\v14");
                    if (regkey != null)
                    {
                        regkey.Close();
                        regkey = null;

                        regkey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\ExchangeServer\v14\Setup");
                        if (regkey != null)
                        {
                            object major = regkey.GetValue("MsiProductMajor");
                            object minor = regkey.GetValue("MsiProductMinor");
                            if (major != null && minor != null)
                                value = string.Format("{0}.{1}", major, minor);

                            regkey.Close();
                            regkey = null;
                        }

                        if (value == null)
                        {
                            regkey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\ExchangeServer\v14\MailboxRole");
                            if (regkey != null)
                            {
                                value = regkey.GetValue("ConfiguredVersion");
                                if (value == null)
                                    value = regkey.GetValue("UnpackedVersion");

                                regkey.Close();
                                regkey = null;
                            }
                        }

                        if (value == null)
                        {
                            regkey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\ExchangeServer\v14\ClientAccessRole");
                            if (regkey != null)
                            {
                                value = regkey.GetValue("ConfiguredVersion");
                                if (value == null)
                                    value = regkey.GetValue("UnpackedVersion");

                                regkey.Close();
                                regkey = null;
                            }
                        }

                        if (value == null)
                        {
                            regkey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\ExchangeServer\v14\HubTransportRole");
                            if (regkey != null)
                            {
                                value = regkey.GetValue("ConfiguredVersion");
                                if (value == null)
                                    value = regkey.GetValue("UnpackedVersion");

                                regkey.Close();
                                regkey = null;
                            }
                        }

                        if (value == null)
                        {
                            regkey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\ExchangeServer\v14\AdminTools");
                            if (regkey != null)
                            {
                                value = regkey.GetValue("UnpackedVersion");

                                regkey.Close();
                                regkey = null;
                            }
                        }

                        if (value != null)
                        {
                            string s = Convert.ToString(value);
                            if (s.Length >= 4)
                                version = string.Format("{0}{1}{2}", s[0], s[1], s[3]);
                            else
                                version = "0";
                        }
                    }
                }

                // This last fallback is reached only when neither newer tree produced a value. The
                // Services Version string is used as it is, so 65 yields 65 and a missing value
                // yields 0.
                if (value == null)
                {
                    // pre-Exchange 2007
                    regkey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Exchange\Setup");
                    if (regkey != null)
                    {
                        version = Convert.ToString(regkey.GetValue("Services Version", "0"));

                        regkey.Close();
                        regkey = null;
                    }
                    else
                        version = "0";
                }

                return Convert.ToInt32(version);
            }
        }

        public static MailServer.ExchangeServerVersion ExchangeVersion
        {
            get
            {
                // Only exactly 60 or 65 map to the older releases, anything from 80 up maps to
                // Exchange2007, and every other number, 0 included, is Unknown.
                int version = Convert.ToInt32(ExchangeVersionNumber);
                if (version >= 80)
                    return MailServer.ExchangeServerVersion.Exchange2007;
                else
                if (version == 65)
                    return MailServer.ExchangeServerVersion.Exchange2003;
                else
                if (version == 60)
                    return MailServer.ExchangeServerVersion.Exchange2000;

                return MailServer.ExchangeServerVersion.Unknown;
            }
        }

        public static bool ExchangeIsHubTransport
        {
            get
            {
                bool retValue = false;

                // Only an Exchange2007 result is checked, and only the v8.0 HubTransportRole key
                // is read. The result is true only when that key has a ConfiguredVersion or an
                // UnpackedVersion value.
                if (ExchangeVersion == MailServer.ExchangeServerVersion.Exchange2007)
                {
                    RegistryKey regkey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Exchange\v8.0\HubTransportRole");
                    if (regkey != null)
                    {
                        object value = regkey.GetValue("ConfiguredVersion");
                        if (value == null)
                            value = regkey.GetValue("UnpackedVersion");

                        retValue = (value != null);

                        regkey.Close();
                        regkey = null;
                    }
                }

                return retValue;
            }
        }
    }
}
