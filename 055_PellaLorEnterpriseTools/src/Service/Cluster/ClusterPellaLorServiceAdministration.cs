/*
 * Specializes the Generic Service administration for the PellaLor service. The constructor fixes
 * the resource and service names, loads the dependency resource types from the registry or from
 * Exchange-version defaults, adds the SOFTWARE\PellaLor key for checkpointing and selects restart
 * without notify. Creating the resource first marks the installation cluster-active, which points
 * the module's SQLite database path at the quorum drive and, on first activation, copies the local
 * database there. A failed creation restores the previous flag, and a successful delete clears it.
 */
using System;
using System.Collections.Specialized;

using Microsoft.Win32;
using Microsoft.COM.Cluster;

using PellaLor.Enterprise.MailServer;
using PellaLor.Enterprise.Tools.IO;

namespace PellaLor.Enterprise.Tools.Service.Cluster
{
	/// <summary>
	/// This class provides a wrapper for accessing the PellaLor service
	/// cluster resource on a High Availability Microsoft Cluster.
	/// </summary>
	public class ClusterPellaLorServiceAdministration : ClusterGenericServiceAdministration
	{
        private string _clusterQuorumDrive;
        private ExchangeServerVersion _exchangeVersion = (ExchangeServerVersion)(-1);

		/// <summary>
		/// This construcor creates an object of type ClusterPellaLorServiceAdministration
		/// </summary>
		/// <param name="exchangeVersion">The installed Exchange version, which decides
		/// the default dependencies of the resource</param>
		public ClusterPellaLorServiceAdministration(ExchangeServerVersion exchangeVersion)
			: base("PellaLor Cluster Instance")
		{
			this.ServiceName = "PellaLor";

			// If the Settings\Cluster key exists but has no Dependencies value, the
			// version-specific default string is used instead.
			RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\PellaLor\Enterprise\Settings\Cluster");
			if (key != null)
			{
				string[] depends = null;
				// Any version other than Exchange2000 gets the three-type list, which adds the
				// SMTP Server Instance.
				if (exchangeVersion == ExchangeServerVersion.Exchange2000)
				{
					depends = CommonFunc.Split(Convert.ToString(key.GetValue("Dependencies", "Microsoft Exchange Information Store;Microsoft Exchange System Attendant")), ";");
				}
				else
				{
					depends = CommonFunc.Split(Convert.ToString(key.GetValue("Dependencies", "Microsoft Exchange Information Store;Microsoft Exchange SMTP Server Instance;Microsoft Exchange System Attendant")), ";");
				}

				// Entries are added through the getter, so the overriding setter never runs here
				// and the constructor does not write the list back to the registry.
				foreach (string dependency in depends)
					this.DependentResourceTypes.Add(dependency);

				key.Close();
				key = null;
			}
			else
			{
                if (exchangeVersion == ExchangeServerVersion.Exchange2000)
				{
					this.DependentResourceTypes.Add("Microsoft Exchange Information Store");
					this.DependentResourceTypes.Add("Microsoft Exchange System Attendant");
				}
				else
				{
					this.DependentResourceTypes.Add("Microsoft Exchange Information Store");
					this.DependentResourceTypes.Add("Microsoft Exchange SMTP Server Instance");
					this.DependentResourceTypes.Add("Microsoft Exchange System Attendant");
				}
			}

			// Registered on the resource at creation, so the whole SOFTWARE\PellaLor tree is
			// checkpointed with it.
			this.RegistryKeys.Add(@"SOFTWARE\PellaLor");

            // The base class keeps this value and writes it to the RestartAction common property
            // only when the resource is created.
            this.ResourceRestartAction = ClusterResourceRestartAction.ClusterResourceRestartNoNotify;
		}

        /// <summary>
        /// Does nothing at all if the Installation key cannot be opened for writing. Activating
        /// needs ClusterQuorumDrive to be set, because Path.Combine throws on null, and by that
        /// point ClusterActive has already been written.
        /// </summary>
        private void SetClusterActiveValue(bool active)
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\PellaLor\Installation", true);
            if (key != null)
            {
                string installDir = Convert.ToString(key.GetValue("Directory", ""));
                // The database is copied only when activating and the flag was false before, so a
                // repeated activation does not copy it again.
                bool copyDatabase = (active) ? (Convert.ToBoolean(key.GetValue("ClusterActive", false)) == false) : false;
                key.SetValue("ClusterActive", active);
                key.Close();
                key = null;
                if (active)
                {
                    // Example: a quorum drive of Q:\ gives Q:\PellaLor\db\SQLite.
                    string databaseFolder = System.IO.Path.Combine(this._clusterQuorumDrive, @"PellaLor\db\SQLite");
                    // If the database folder cannot be ensured, the path registration and the copy
                    // are skipped, but the data folder is still attempted below.
                    bool success = FileUtilities.EnsureDirectoryExists(databaseFolder);
                    if (success)
                    {
                        // The module key is created when it is missing, so the database path can
                        // be registered on a fresh install.
                        key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\PellaLor\Enterprise\Modules\0F7BF885-12CA-44bf-ACCE-B0A59DB39D4C", true);
                        if (key == null)
                            key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\PellaLor\Enterprise\Modules\0F7BF885-12CA-44bf-ACCE-B0A59DB39D4C");
                        if (key != null)
                        {
                            key.SetValue("SQLiteDBPath", databaseFolder);
                            key.Close();
                            key = null;
                        }
                        // An empty install directory skips the copy. Example: an install directory
                        // of D:\App copies D:\App\db\SQLite\sem.dat to
                        // Q:\PellaLor\db\SQLite\sem.dat.
                        if (copyDatabase && installDir != null && installDir.Length > 0)
                        {
                            string local = System.IO.Path.Combine(installDir, @"db\SQLite\sem.dat");
                            string remote = System.IO.Path.Combine(databaseFolder, "sem.dat");
                            FileUtilities.CopyFile(local, remote, false);
                        }
                    }
                    FileUtilities.EnsureDirectoryExists(System.IO.Path.Combine(this._clusterQuorumDrive, @"PellaLor\data"));
                }
                else
                {
                    // Deactivating only removes the path value. The false argument keeps
                    // DeleteValue from throwing when the value is absent, and files already on the
                    // quorum drive are left in place.
                    key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\PellaLor\Enterprise\Modules\0F7BF885-12CA-44bf-ACCE-B0A59DB39D4C", true);
                    if (key != null)
                    {
                        key.DeleteValue("SQLiteDBPath", false);
                        key.Close();
                        key = null;
                    }
                }
            }
        }

        /// <summary>
        /// A missing key or value reads as not active.
        /// </summary>
        private bool GetClusterActiveValue()
        {
            bool isClusterActive = false;
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\PellaLor\Installation", false);
            if (key != null)
            {
                isClusterActive = Convert.ToBoolean(key.GetValue("ClusterActive", false));
                key.Close();
                key = null;
            }
            return isClusterActive;
        }

		public override StringCollection DependentResourceTypes
		{
			get 
			{
				return base.DependentResourceTypes;
			}

			set 
			{
				// The in-memory list is replaced first. It is persisted only if the
				// Settings\Cluster key already exists; otherwise the change lasts only for this
				// object.
				base.DependentResourceTypes = value;
				RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\PellaLor\Enterprise\Settings\Cluster", true);
				if (key != null)
				{
                    // Joins the entries with ';' in the same format the constructor parses.
                    // Example: {"A", "B"} becomes "A;B".
                    System.Text.StringBuilder depends = new System.Text.StringBuilder(128);
					foreach (string dependency in value)
					{
						if (depends.Length != 0)
							depends.Append(';');
						depends.Append(dependency);
					}
					key.SetValue("Dependencies", depends.ToString());
					key.Close();
					key = null;
				}
			}
		}

		public override bool CreateClusterResource()
        {
            // The prior flag is captured so it can be restored, because activation runs before the
            // base creation and changes the registry and the quorum drive.
            bool isClusterActive = GetClusterActiveValue();
            bool retVal = false;
            try
            {
                SetClusterActiveValue(true);
                retVal = base.CreateClusterResource();
            }
            catch
            {
                // If the flag was already true, setting it true changed nothing worth undoing.
                // Otherwise it is cleared, which also removes the database path, and the exception
                // is rethrown.
                if (isClusterActive == false)
                    SetClusterActiveValue(false);
                throw;
            }
            // The base reports most cluster failures as false rather than throwing, so this path
            // also writes the previous flag back.
            if (retVal == false)
                SetClusterActiveValue(isClusterActive);
            return retVal;
		}

		public override bool DeleteClusterResource()
		{
			bool retVal = base.DeleteClusterResource();
			// The flag and the database path are cleared only after the resource was actually
			// deleted.
			if (retVal == true)
                SetClusterActiveValue(false);
			return retVal;
		}
        /// <summary>
        /// Method for putting the PellaLor cluster resource 'online'.
        /// </summary>
        /// <returns>Boolean whether the procedure has completed successfully.</returns>
        public override bool PutOnline()
        {
            return base.PutOnline();
        }

        /// <summary>
        /// Method for putting the PellaLor cluster resource 'offline'.
        /// </summary>
        /// <returns>Boolean whether the procedure has completed successfully.</returns>
        public override bool PutOffline()
        {
            bool retVal = GetClusterActiveValue();

            retVal = base.PutOffline();
            return retVal;
		}

        /// <summary>
        /// The setter runs the full activation or deactivation, including directory, copy and
        /// registry side effects, not just a flag write.
        /// </summary>
        public bool PellaLorClusterActive
        {
            get
            {
                return GetClusterActiveValue();
            }

            set
            {
                SetClusterActiveValue(value);
            }
        }

        public void SetPellaLorClusterActive()
        {
        }

        /// <summary>
        /// Read by activation to build the PellaLor\db\SQLite and PellaLor\data folders, for
        /// example Q:\.
        /// </summary>
        public string ClusterQuorumDrive
        {
            get
            {
                return this._clusterQuorumDrive;
            }

            set
            {
                this._clusterQuorumDrive = value;
            }
        }
	}
}
