/*
 * Reads machine-wide registry settings under HKEY_LOCAL_MACHINE to describe the local mail server
 * installation: cluster membership, the cluster quorum drive, the install path, a numeric version
 * and whether the hub transport role is configured. Every property is static and re-reads the
 * registry on each access. Keys are opened read-only and each one is closed before returning, so
 * nothing is cached between calls. ExchangeVersion builds on ExchangeVersionNumber, and
 * ExchangeIsHubTransport builds on ExchangeVersion, so one read of the last property can open many
 * keys. IsCluster repeats the full recursive search done by ClusterName.
 */
using System;
using PellaLor.Enterprise.MailServer;
using Microsoft.Win32;
using System.IO;

namespace PellaLor.Enterprise
{
	/// <summary>
	/// Holds only static members; the private constructor below blocks instantiation.
	/// </summary>
	public class Environment
	{
		private Environment() {}

		/// <summary>
		/// Depth-first, case-insensitive search for a value name. The values of hKey are checked
		/// first, then each subkey is opened and searched recursively, and the first match wins, so
		/// a value at a shallower level shadows one deeper down. Returns false with value null when
		/// nothing matches.
		/// </summary>
		private static bool SearchForRegistryValue(RegistryKey hKey, string name, out object value)
		{
			bool retVal = false;
			value = null;
			// The name is lowered once here, and recursive calls pass the already lowered name, so
			// only the names read from the registry need lowering at each level.
			name = name.ToLower();

			foreach(string first in hKey.GetValueNames())
			{
                if (first.ToLower() == name)
                {
                    // The value is fetched by the name as stored in the registry, not by the
                    // lowered search name.
                    value = hKey.GetValue(first);
                    retVal = true;
                    return retVal;
                }
			}

			foreach(string second in hKey.GetSubKeyNames())
			{
                RegistryKey secondLevelKey = hKey.OpenSubKey(second);

                // Each recursive call resets value to null on entry, so a miss in one subkey
                // leaves nothing behind for the next one.
                if (SearchForRegistryValue(secondLevelKey, name, out value))
				{
					// The subkey is closed on both the match path and the miss path, so no handle
					// outlives the search; break stops at the first subtree that contains the
					// name.
					secondLevelKey.Close();
					secondLevelKey = null;
					retVal = true;
					break;
				}

				secondLevelKey.Close();
				secondLevelKey = null;
			}

			return retVal;
		}

		/// <summary>
		/// True exactly when ClusterName finds a virtual server name, which costs a full recursive
		/// scan of the Cluster key on every read.
		/// </summary>
		public static bool IsCluster
		{
			get 
			{
				return (ClusterName == null) ? false : true;
			}
		}

		public static string ClusterName
		{
			get 
			{
				string clusterName = null;

				// Returns null when the Cluster key is absent or when no value named
				// MSExchange_VirtualServerName exists anywhere beneath it, with the name compared
				// without regard to case.
				RegistryKey clusterKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Cluster");
				if (clusterKey != null)
				{
					object virtualName = null;
					if (SearchForRegistryValue(clusterKey, "MSExchange_VirtualServerName", out virtualName))
					{
						clusterName = Convert.ToString(virtualName);
					}

					clusterKey.Close();
					clusterKey = null;
				}

				return (clusterName);
			}
		}

		public static string ClusterQuorum
		{
			get 
			{
				string quorumDisk = null;

				// Three outcomes: null when the Quorum key is missing; an empty string when its
				// Path value is missing or empty; otherwise only the root of the path, so a Path
				// of Q:\MSCS yields Q:\.
				RegistryKey clusterQuorumKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Cluster\\Quorum");
				if (clusterQuorumKey != null)
				{
					quorumDisk = Convert.ToString(clusterQuorumKey.GetValue("Path",""));
					if (quorumDisk != "") quorumDisk = Path.GetPathRoot(quorumDisk);
					clusterQuorumKey.Close();
					clusterQuorumKey = null;
				}

                return (quorumDisk);
			}
		}

		public static string ExchangePath
		{
			get 
			{
                string exchangeDir = "";

				// Unlike ClusterName, this returns an empty string rather than null when the Setup
				// key or its Services value is missing.
				RegistryKey exchangeSetupKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Exchange\\Setup", false);
				if (exchangeSetupKey != null)
				{
					exchangeDir = Convert.ToString(exchangeSetupKey.GetValue("Services", ""));
					exchangeSetupKey.Close();
					exchangeSetupKey = null;
				}

                return (exchangeDir);
			}
		}

		/// <summary>
		/// Builds an integer from digits of a registry version string. Sources are tried in order,
		/// each only if the earlier ones produced nothing: the v8.0 tree, then the v14 tree, then
		/// the older Setup key's Services Version value. Returns 0 when none of them exists.
		/// </summary>
		public static int ExchangeVersionNumber
		{
			get 
			{
                string exchangeVersion = "0";
                object exchangeVersionObject = null;

				RegistryKey setupKey = null;
				RegistryKey versionKey = null;
				
				// This key is opened only to test that it exists and is closed at once; the values
				// are read from its subkeys.
				versionKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Exchange\\v8.0");
				if(versionKey != null)
				{
                    //
					// seems like the variables finally found their home in 12.0
					//
					versionKey.Close();
					versionKey = null;
					setupKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Exchange\\v8.0\\Setup");
					if(setupKey != null)
					{
						object msiProductMajor = setupKey.GetValue("MsiProductMajor");
						object msiProductMinor = setupKey.GetValue("MsiProductMinor");

						// Concatenating the two objects around "." gives a string such as "8.1"
						// from a major of 8 and a minor of 1.
						if(msiProductMajor!=null && msiProductMinor!=null)
							exchangeVersionObject = msiProductMajor + "." + msiProductMinor;

						setupKey.Close();
						setupKey = null;
					}

					//
					// ok - something weird happened - we got a setup key without product major or
					// minor. this should not happen for the original version since somewhere between
					// RC1, RC2 and RTM this was added. To Get to the minor we now search for other
					// registry keys: mailbox or clientaccess role or hubtransport
					//
					if(exchangeVersionObject == null)
					{
						// Role keys are tried in this order: MailboxRole, ClientAccessRole,
						// HubTransportRole, then AdminTools. Within each role key,
						// ConfiguredVersion is preferred over UnpackedVersion.
						setupKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Exchange\\v8.0\\MailboxRole");
						if(setupKey != null)
						{
							exchangeVersionObject = setupKey.GetValue("ConfiguredVersion");
							if(exchangeVersionObject == null)
								exchangeVersionObject = setupKey.GetValue("UnpackedVersion");

							setupKey.Close();
							setupKey = null;
						}
					}
					if(exchangeVersionObject == null)
					{
						setupKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Exchange\\v8.0\\ClientAccessRole");
						if(setupKey != null)
						{
							exchangeVersionObject = setupKey.GetValue("ConfiguredVersion");
							if(exchangeVersionObject == null)
								exchangeVersionObject = setupKey.GetValue("UnpackedVersion");

							setupKey.Close();
							setupKey = null;
						}
					}
					if(exchangeVersionObject == null)
					{
						setupKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Exchange\\v8.0\\HubTransportRole");
						if(setupKey != null)
						{
							exchangeVersionObject = setupKey.GetValue("ConfiguredVersion");
							if(exchangeVersionObject == null)
								exchangeVersionObject = setupKey.GetValue("UnpackedVersion");

							setupKey.Close();
							setupKey = null;
						}
					}
					if(exchangeVersionObject == null)
					{
						//
						// last resort is the AdminTools (are present on every setup)
						//
						setupKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Exchange\\v8.0\\AdminTools");
						if(setupKey != null)
						{
							// Only UnpackedVersion is read from AdminTools.
							exchangeVersionObject = setupKey.GetValue("UnpackedVersion");

							setupKey.Close();
							setupKey = null;
						}
					}
					if(exchangeVersionObject != null)
					{
						string tempVersion = Convert.ToString(exchangeVersionObject);
						if(tempVersion.Length >= 3)
							exchangeVersion = String.Format("{0}{1}", tempVersion[0], tempVersion[2]);
						else
							exchangeVersion = "0";
					}
				}

				// Also reached when the v8.0 key exists but none of its subkeys supplied a
				// version.
				if(exchangeVersionObject == null)
				{
                    versionKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\ExchangeServer\\v14");
					if(versionKey != null)
					{
						//
						// seems like the variables finally found their home in 14.0
						//
						versionKey.Close();
						versionKey = null;
                        // Repeats the v8.0 fallback chain against the v14 tree.
                        setupKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\ExchangeServer\\v14\\Setup");
						if(setupKey != null)
						{
							object msiProductMajor = setupKey.GetValue("MsiProductMajor");
							object msiProductMinor = setupKey.GetValue("MsiProductMinor");

							if(msiProductMajor!=null && msiProductMinor!=null)
								exchangeVersionObject = msiProductMajor + "." + msiProductMinor;

							setupKey.Close();
							setupKey = null;
						}

						//
						// ok - something weird happened - we got a setup key without product major or
						// minor. this should not happen for the original version since somewhere between
						// RC1, RC2 and RTM this was added. To Get to the minor we now search for other
						// registry keys: mailbox or clientaccess role or hubtransport
						//
						if(exchangeVersionObject == null)
						{
                            setupKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\ExchangeServer\\v14\\MailboxRole");
							if(setupKey != null)
							{
								exchangeVersionObject = setupKey.GetValue("ConfiguredVersion");
								if(exchangeVersionObject == null)
									exchangeVersionObject = setupKey.GetValue("UnpackedVersion");

								setupKey.Close();
								setupKey = null;
							}
						}
						if(exchangeVersionObject == null)
						{
                            setupKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\ExchangeServer\\v14\\ClientAccessRole");
							if(setupKey != null)
							{
								exchangeVersionObject = setupKey.GetValue("ConfiguredVersion");
								if(exchangeVersionObject == null)
									exchangeVersionObject = setupKey.GetValue("UnpackedVersion");

								setupKey.Close();
								setupKey = null;
							}
						}
						if(exchangeVersionObject == null)
						{
                            setupKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\ExchangeServer\\v14\\HubTransportRole");
							if(setupKey != null)
							{
								exchangeVersionObject = setupKey.GetValue("ConfiguredVersion");
								if(exchangeVersionObject == null)
									exchangeVersionObject = setupKey.GetValue("UnpackedVersion");

								setupKey.Close();
								setupKey = null;
							}
						}
						if(exchangeVersionObject == null)
						{
							//
							// last resort is the AdminTools (are present on every setup)
							//
                            setupKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\ExchangeServer\\v14\\AdminTools");
							if(setupKey != null)
							{
								exchangeVersionObject = setupKey.GetValue("UnpackedVersion");

								setupKey.Close();
								setupKey = null;
							}
						}
						if(exchangeVersionObject != null)
						{
							string tempVersion = Convert.ToString(exchangeVersionObject);
							if(tempVersion.Length >= 4)
								exchangeVersion = String.Format("{0}{1}{2}", tempVersion[0], tempVersion[1], tempVersion[3]);
							else
								exchangeVersion = "0";
						}
					}
				}

				// Runs only when neither tree yielded a version. The whole Services Version value
				// is used as is, defaulting to "0".
				if(exchangeVersionObject == null)
				{
					setupKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Exchange\\Setup");
					if(setupKey != null)
					{
						exchangeVersion = Convert.ToString(setupKey.GetValue("Services Version", "0"));
						setupKey.Close();
						setupKey = null;
					}
					else
						exchangeVersion = "0";
				}

                // Convert.ToInt32 throws a FormatException if the chosen string is not an integer.
                return Convert.ToInt32(exchangeVersion);
			}
		}

		public static ExchangeServerVersion ExchangeVersion
		{
            get 
			{
				int exchangeVersion = Convert.ToInt32(ExchangeVersionNumber);
				// Any number of 80 or more maps to Exchange12, so v8.0 results such as 81 and v14
				// results such as 141 both land here. Only 65 and 60 are matched exactly; every
				// other value, including 0, is Unknown.
				if (exchangeVersion >= 80)
				{
                    return ExchangeServerVersion.Exchange12;
				}

				if (exchangeVersion == 65)
				{
					return ExchangeServerVersion.Exchange2003;
				}

				if (exchangeVersion == 60)
				{
					return ExchangeServerVersion.Exchange2000;
				}
				
				return ExchangeServerVersion.Unknown;
			}
		}

		public static bool ExchangeIsHubTransport
		{
			get
			{
				bool returnCode = false;
				// Only the v8.0 HubTransportRole key is read, and only when ExchangeVersion
				// reports Exchange12. The role counts as present if either ConfiguredVersion or
				// UnpackedVersion exists.
				if(ExchangeVersion == ExchangeServerVersion.Exchange12)
				{
					RegistryKey hubKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Exchange\\v8.0\\HubTransportRole");
					if(hubKey != null)
					{
						object hubRole = hubKey.GetValue("ConfiguredVersion");
						if(hubRole == null)
							hubRole = hubKey.GetValue("UnpackedVersion");

						returnCode = (hubRole != null);
						hubKey.Close();
						hubKey = null;
					}
				}
				return returnCode;
			}
		}
	}
}
