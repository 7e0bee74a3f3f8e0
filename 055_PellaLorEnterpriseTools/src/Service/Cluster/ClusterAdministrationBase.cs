using System;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Collections;

using Microsoft.Win32;
using Microsoft.COM.Cluster;

namespace PellaLor.Enterprise.Tools.Service.Cluster
{
	/// <summary>
	/// This class represents all the basic concepts
	/// used whilst administrating managable resources in
	/// a Microsoft cluster installation.
	/// This is an abstract class, and given that, no class
	/// can declare object of its type, but instead, the classes
	/// deriving from it can.
	/// </summary>
	public abstract class ClusterAdministrationBase : IClusterAdministration
	{
		private string _resourceType;
		private string _resourceName;
		private StringCollection _dependentResourceTypes;
        private StringCollection _registryKeys;
        /// <summary>
        /// Kept as the COM enumeration so CreateClusterResource can write it straight into the
        /// RestartAction common property. The default is restart with notify.
        /// </summary>
        protected Microsoft.COM.Cluster.CLUSTER_RESOURCE_RESTART_ACTION _restartAction = Microsoft.COM.Cluster.CLUSTER_RESOURCE_RESTART_ACTION.ClusterResourceRestartNotify;
        /// <summary>
        /// Null means the local cluster, because every Open call in this class passes an empty
        /// string in that case.
        /// </summary>
        protected string _clusterName;

		/// <summary>
		/// This private default constructor cannot be invoked,
		/// which forces the use of the other constructors
		/// of this class.
		/// </summary>
		private ClusterAdministrationBase()
		{
		}

		/// <summary>
		/// This construcor creates an object of type ClusterAdministrationBase
		/// </summary>
		/// <param name="resourceName">The identifier of the resource</param>
		public ClusterAdministrationBase(string resourceName)
		{
            // This constructor leaves the resource type null. CreateClusterResource and
            // LocateClusterGroup throw until a subclass sets ResourceType.
            _registryKeys = new System.Collections.Specialized.StringCollection();
			_dependentResourceTypes = new System.Collections.Specialized.StringCollection();
            _clusterName = null;

			_resourceName = resourceName;
			_resourceType = null;
		}

        /// <summary>
        /// This construcor creates an object of type ClusterAdministrationBase
        /// </summary>
        /// <param name="resourceName">The identifier of the resource</param>
        /// <param name="resourceType">The cluster resource type the object is about to administrate</param>
        public ClusterAdministrationBase(string resourceName, string resourceType)
		{
            _registryKeys = new System.Collections.Specialized.StringCollection();
			_dependentResourceTypes = new System.Collections.Specialized.StringCollection();
			_clusterName = null;

            _resourceName = resourceName;
			_resourceType = resourceType;
		}

        /// <summary>
        /// This construcor creates an object of type ClusterAdministrationBase
        /// </summary>
        /// <param name="resourceName">The identifier of the resource</param>
        /// <param name="dependentResourceTypes">The resource types the resource depends on</param>
        public ClusterAdministrationBase(string resourceName, StringCollection dependentResourceTypes)
		{
            _registryKeys = new System.Collections.Specialized.StringCollection();
            // The caller's collection is stored as given, so later changes to it affect group
            // matching. If the collection is null, LocateClusterGroup returns ERROR as soon as it
            // reads Count.
            _dependentResourceTypes = dependentResourceTypes;
            _clusterName = null;

            _resourceName = resourceName;
            _resourceType = null;
        }

        /// <summary>
        /// This construcor creates an object of type ClusterAdministrationBase
        /// </summary>
        /// <param name="resourceName">The identifier of the resource</param>
        /// <param name="resourceType">The cluster resource type the object is about to administrate</param>
        /// <param name="dependentResourceTypes">The resource types the resource depends on</param>
        public ClusterAdministrationBase(string resourceName, string resourceType, StringCollection dependentResourceTypes)
        {
            _registryKeys = new System.Collections.Specialized.StringCollection();
            _dependentResourceTypes = dependentResourceTypes;
            _clusterName = null;

            _resourceName = resourceName;
            _resourceType = resourceType;
        }

		/// <summary>
		/// Maps the public enumeration to the COM one member by member. The setter ignores an
		/// unlisted value and leaves the current setting. The getter reports restart with notify
		/// for any COM value it does not list.
		/// </summary>
		public ClusterResourceRestartAction ResourceRestartAction
		{
			get
			{
                ClusterResourceRestartAction retVal = ClusterResourceRestartAction.ClusterResourceRestartNotify;
                switch (_restartAction)
                {
                    case Microsoft.COM.Cluster.CLUSTER_RESOURCE_RESTART_ACTION.ClusterResourceDontRestart:
                        retVal = ClusterResourceRestartAction.ClusterResourceDontRestart;
                        break;

                    case Microsoft.COM.Cluster.CLUSTER_RESOURCE_RESTART_ACTION.ClusterResourceRestartNoNotify:
                        retVal = ClusterResourceRestartAction.ClusterResourceRestartNoNotify;
                        break;

                    case Microsoft.COM.Cluster.CLUSTER_RESOURCE_RESTART_ACTION.ClusterResourceRestartNotify:
                        retVal = ClusterResourceRestartAction.ClusterResourceRestartNotify;
                        break;
                }
                return retVal;
			}

			set
			{
				switch (value)
				{
					case ClusterResourceRestartAction.ClusterResourceDontRestart:
						_restartAction = Microsoft.COM.Cluster.CLUSTER_RESOURCE_RESTART_ACTION.ClusterResourceDontRestart;
						break;

					case ClusterResourceRestartAction.ClusterResourceRestartNoNotify:
						_restartAction = Microsoft.COM.Cluster.CLUSTER_RESOURCE_RESTART_ACTION.ClusterResourceRestartNoNotify;
						break;

					case ClusterResourceRestartAction.ClusterResourceRestartNotify:
						_restartAction = Microsoft.COM.Cluster.CLUSTER_RESOURCE_RESTART_ACTION.ClusterResourceRestartNotify;
						break;
				}
			}
		}

		protected string ResourceType
		{
			get
			{
				return _resourceType;
			}
			set
			{
				_resourceType = value;
			}
		}

		/// <summary>
		/// Property of the name of the cluster resource
		/// represented by this object
		/// </summary>
		public string ResourceName
		{
			get
			{
				return _resourceName;
			}
		}

        /// <summary>
        /// Virtual because ClusterPellaLorServiceAdministration overrides the setter to store the
        /// list in the registry.
        /// </summary>
        public virtual StringCollection DependentResourceTypes
		{
			get
			{
				return _dependentResourceTypes;
			}
			set
			{
				_dependentResourceTypes = value;
			}
        }

        /// <summary>
        /// Property of the list of registry keys to replicate accross quorum
        /// drive and local nodes.
        /// </summary>
        public StringCollection RegistryKeys
        {
            // Only CreateClusterResource reads this list. Entries added later reach only resources
            // created afterwards.
            get
            {
                return _registryKeys;
            }
        }

        /// <summary>
        /// This property returns a collection of the type names
        /// of all resources in the resource groups of the cluster.
        /// </summary>
        public StringCollection ClusterResourceTypeNames
        {
            get
            {
                StringCollection returnValues = new StringCollection();
                ClusterClass oCluster = null;
                try
                {
                    oCluster = new ClusterClass();
                    oCluster.Open((_clusterName == null) ? "" : _clusterName);

                    // Adds one entry per resource, so a type appears once for each resource of
                    // that type. Resources outside groups are not listed.
                    foreach (ClusResGroup oClusterGroup in ((ISClusResGroups)oCluster.ResourceGroups))
                    {
                        foreach (ClusResource oClusterResource in ((ISClusResGroupResources)((ISClusResGroup)oClusterGroup).Resources))
                            returnValues.Add(((ISClusResType)((ISClusResource)oClusterResource).Type).Name);
                    }
                }
                catch (Exception)
                {
                    // Any COM failure empties the list. An empty result can therefore mean either
                    // no resources or no reachable cluster.
                    returnValues.Clear();
                }
                finally
                {
                    // Releases the runtime callable wrapper now instead of at finalization. Every
                    // method that opens a cluster ends with this same release.
                    if (oCluster != null) { Marshal.ReleaseComObject(oCluster); GC.SuppressFinalize(oCluster); oCluster = null; }
                }
                return returnValues;
            }
        }

        /// <summary>
        /// This method extract the MC cluster name of the configuration.
        /// </summary>
        public string ClusterName
        {
            get
            {
                // The name is cached after the first successful lookup. If opening fails, the
                // field stays null and the next read tries again. Once the name is set, every
                // other Open call in this class uses it instead of the local cluster.
                if (_clusterName == null)
                {
                    ClusterClass oCluster = null;
                    try
                    {
                        // Open the local cluster.
                        oCluster = new ClusterClass();
                        oCluster.Open("");
                        _clusterName = oCluster.Name;
                    }
                    catch (Exception) { }
                    finally
                    {
                        if (oCluster != null) { Marshal.ReleaseComObject(oCluster); GC.SuppressFinalize(oCluster); oCluster = null; }
                    }
                }

                return _clusterName;
            }

            set
            {
                _clusterName = value;
            }
        }

        /// <summary>
        /// This method determines whether or not the local computer
        /// has the status of clustering.
        /// </summary>
        public bool IsCluster
        {
            get
            {
                bool retVal = false;
                // Only the existence of the HKLM Cluster key is checked. No cluster is opened.
                RegistryKey key = Registry.LocalMachine.OpenSubKey("Cluster");
                if (key != null)
                {
                    retVal = true;
                    key.Close();
                    key = null;
                }

                return retVal;
            }
        }

        /// <summary>
        /// This method determines the active node in a uncrirtical condition, the
        /// null value returned indicated, that no cluster information could be
        /// resolved, and most likely, that the computer is not running as part
        /// of the MC cluster
        /// </summary>
        public string ActiveClusterNode
        {
            get
            {
                string retVal = null;
                ClusterClass oCluster = null;
                try
                {
                    // Open the local cluster.
                    oCluster = new ClusterClass();
                    oCluster.Open((_clusterName == null) ? "" : _clusterName);

                    // The owner of whichever resource enumerates first stands for the whole
                    // cluster. A cluster with no resources gives null, the same result as a
                    // failure.
                    foreach (ClusResource oClusterResource in ((ISClusResources)oCluster.Resources))
                    {
                        retVal = ((ISClusNode)((ISClusResource)oClusterResource).OwnerNode).Name;
                        break;
                    }
                }
                catch (Exception)
                {
                    retVal = null;
                }
                finally
                {
                    if (oCluster != null) { Marshal.ReleaseComObject(oCluster); GC.SuppressFinalize(oCluster); oCluster = null; }
                }

                return retVal;
            }
        }

        /// <summary>
        /// This method determines whether or not the local computer is
        /// the active cluster node.
        /// </summary>
        public TriState IsActiveClusterNode
        {
            get
            {
                TriState retVal = TriState.ERROR;
                string activeNode = ActiveClusterNode;
                if (activeNode != null)
                {
                    // Compares with the machine name, ignoring case and culture. ERROR covers both
                    // a failed lookup and a cluster with no resources.
                    retVal = (string.Compare(activeNode, System.Environment.MachineName, true, CultureInfo.InvariantCulture) == 0) ? TriState.TRUE : TriState.FALSE;
                }
                return retVal;
            }
        }

		#region Protected Online / Offline and Management methods

        /// <summary>
        /// Method for determine whether or not the cluster resource with
        /// the name of this object does exist, and if it does indeed exist,
        /// this method will force the out-parameter 'oClusterResource'
        /// to be assigned to it.
        /// </summary>
        /// <param name="oClusterResource">Out-parameter containing a reference
        /// to the resource found</param>
        /// <returns>Boolean whether or not the resource was found within the
        /// context of the configuration of the bound Microsoft Cluster</returns>
        protected bool LocateClusterResource(out ClusResource oClusterResource)
        {
            oClusterResource = null;
            ClusterClass oCluster = null;
            try
            {
                oCluster = new ClusterClass();
                oCluster.Open((_clusterName == null) ? "" : _clusterName);
            
                // Names are lower-cased before comparing, so the match ignores case. Only
                // resources inside groups are searched. A null resource name throws, and that is
                // reported as not found.
                string name = _resourceName.ToLower();
                foreach (ClusResGroup oClusterGroup in ((ISClusResGroups)oCluster.ResourceGroups))
                {
                    foreach (ClusResource oResource in ((ISClusResGroupResources)((ISClusResGroup)oClusterGroup).Resources))
                    {
                        if (((ISClusResource)oResource).Name.ToLower() == name)
                        {
                            // The returned resource belongs to the caller, which must release it.
                            oClusterResource = oResource;
                            return true;
                        }
                    }
                }
            }
            catch (Exception) { }
            finally
            {
                if (oCluster != null) { Marshal.ReleaseComObject(oCluster); GC.SuppressFinalize(oCluster); oCluster = null; }
            }
            return false;
        }

        /// <summary>
        /// ERROR means the enumeration threw. GROUP_NOT_FOUND means no group holds every dependent
        /// type. GROUP_FOUND means the first such group was found. RESOURCE_ALREADY_ADDED means a
        /// resource of this name is in the group returned.
        /// </summary>
        protected enum LocateGroupReturnValues : byte
        { ERROR, GROUP_NOT_FOUND, GROUP_FOUND, RESOURCE_ALREADY_ADDED };
        /// <summary>
        /// Method for locating the cluster group that holds all the dependent
        /// resource types, in which the cluster resource is to be created.
        /// </summary>
        /// <param name="oCluster">The opened cluster</param>
        /// <param name="oClusterGroup">The group found</param>
        /// <param name="dependencies">The resources of the group the resource depends on</param>
        /// <returns></returns>
        protected LocateGroupReturnValues LocateClusterGroup(ref ClusterClass oCluster, out ClusResGroup oClusterGroup, out ArrayList dependencies)
        {
            // The caller opens and releases the cluster and must also release the group returned.
            // Groups are scanned in enumeration order, and the first group holding a resource of
            // every dependent type wins. With an empty dependency list, the first group scanned
            // wins. A same-named resource is detected only in the groups scanned up to and
            // including that one.
            LocateGroupReturnValues retVal = LocateGroupReturnValues.GROUP_NOT_FOUND;
            oClusterGroup = null;
            dependencies = new ArrayList();

            try
            {
                string name = _resourceName.ToLower();
                foreach (ClusResGroup oClusGroup in ((ISClusResGroups)oCluster.ResourceGroups))
                {
                    bool foundAllRequiredDependents = true;
                    StringCollection resourceTypeNames = new StringCollection();
                    foreach (ClusResource oResource in ((ISClusResGroupResources)((ISClusResGroup)oClusGroup).Resources))
                    {
                        if (((ISClusResource)oResource).Name.ToLower() == name)
                        {
                            oClusterGroup = oClusGroup;
                            retVal = LocateGroupReturnValues.RESOURCE_ALREADY_ADDED;
                            return retVal;
                        }
                        else
                        {
                            // Matching is by resource type, not resource name. Every resource of a
                            // listed type becomes a dependency, so two resources of one type both
                            // get added.
                            string resourceTypeName = ((ISClusResource)oResource).TypeName.ToLower();
                            resourceTypeNames.Add(resourceTypeName);
                            for (int i = 0; i != _dependentResourceTypes.Count; i++)
                                if (resourceTypeName == _dependentResourceTypes[i].ToLower())
                                {
                                    dependencies.Add(oResource);
                                    break;
                                }
                        }
                    }

                    // This is only a presence test on the types seen in this group, so duplicate
                    // entries in the list do no harm.
                    for (int i = 0; i != _dependentResourceTypes.Count; i++)
                    {
                        if (!resourceTypeNames.Contains(_dependentResourceTypes[i].ToLower()))
                        {
                            foundAllRequiredDependents = false;
                            break;
                        }
                    }

                    if (foundAllRequiredDependents)
                    {
                        oClusterGroup = oClusGroup;
                        retVal = LocateGroupReturnValues.GROUP_FOUND;
                        break;
                    }

                    // Dependencies gathered from a rejected group must not carry over to the next
                    // group.
                    dependencies.Clear();
                    retVal = LocateGroupReturnValues.GROUP_NOT_FOUND;
                }
            }
            catch (Exception)
            {
                // When ERROR is returned, dependencies may still hold entries from the group that
                // was being scanned.
                retVal = LocateGroupReturnValues.ERROR;
            }

            return retVal;
        }

        /// <summary>
        /// Method for putting the cluster resource 'online'.
        /// </summary>
        /// <returns>Boolean whether the procedure has completed successfully.</returns>
        public virtual bool PutOnline()
        {
            // False covers both a missing resource and any COM failure. Exceptions are not passed
            // on.
            bool retVal = false;
            ClusResource oClusterResource = null;
            try
            {
                // True means the resource was found and the call did not throw. The same holds for
                // PutOffline and DeleteClusterResource.
                if (LocateClusterResource(out oClusterResource))
                {
                    // bring the service within this resource on-line
                    ((ISClusResource)oClusterResource).Online(60);
                    retVal = true;
                }
            }
            catch (Exception) { }
            finally
            {
                if (oClusterResource != null) { Marshal.ReleaseComObject(oClusterResource); GC.SuppressFinalize(oClusterResource); oClusterResource = null; }
            }

            return retVal;
        }

        /// <summary>
        /// Method for putting the cluster resource 'offline'.
        /// </summary>
        /// <returns>Boolean whether the procedure has completed successfully.</returns>
        public virtual bool PutOffline()
        {
            bool retVal = false;
            ClusResource oClusterResource = null;
            try
            {
                if (LocateClusterResource(out oClusterResource))
                {
                    // bring the service within this resource off-line
                    ((ISClusResource)oClusterResource).Offline(60);
                    retVal = true;
                }
            }
            catch (Exception) { }
            finally
            {
                if (oClusterResource != null) { Marshal.ReleaseComObject(oClusterResource); GC.SuppressFinalize(oClusterResource); oClusterResource = null; }
            }

            return retVal;
        }

        /// <summary>
        /// Method for deleting the cluster resource.
        /// </summary>
        /// <returns>Boolean whether the procedure has completed successfully.</returns>
        public virtual bool DeleteClusterResource()
        {
            bool retVal = false;
            ClusResource oClusterResource = null;
            try
            {
                if (LocateClusterResource(out oClusterResource))
                {
                    // delete the resource
                    ((ISClusResource)oClusterResource).Delete();
                    retVal = true;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (oClusterResource != null) { Marshal.ReleaseComObject(oClusterResource); GC.SuppressFinalize(oClusterResource); oClusterResource = null; }
            }

            return retVal;
        }

        /// <summary>
        /// Runs after the registry keys, restart action and dependencies are set. If it throws,
        /// CreateClusterResource returns false, but the resource created here remains in the
        /// cluster.
        /// </summary>
        protected abstract void ConfigureClusterResource(ref ClusResource oClusterResource);

        public virtual bool CreateClusterResource()
        {
            bool retVal = false;

            // These are checked before any cluster is opened. They throw instead of returning
            // false.
            if (_resourceType == null)
                throw new Exception("Resource Type not given");

            if (_resourceName == null)
                throw new Exception("Resource Name not given");

            ClusterClass oCluster = null;
            ClusResGroup oClusterGroup = null;
            ClusResource oClusterResource = null;
            try
            {
                oCluster = new ClusterClass();
                oCluster.Open((_clusterName == null) ? "" : _clusterName);

                ArrayList dependencies = null;
                // Only GROUP_FOUND leads to creation. An existing resource of the same name
                // returns false, just like a failure.
                if (LocateClusterGroup(ref oCluster, out oClusterGroup, out dependencies) == LocateGroupReturnValues.GROUP_FOUND)
                {
                    oClusterResource = ((ISClusResGroupResources)((ISClusResGroup)oClusterGroup).Resources).CreateItem(_resourceName, _resourceType, 0);
                    if (oClusterResource != null)
                    {
                        foreach (string key in _registryKeys)
                            ((ISClusRegistryKeys)((ISClusResource)oClusterResource).RegistryKeys).AddItem(key);

                        // The property is found by its exact name. If it is absent, the resource
                        // keeps its default restart action.
                        foreach (ClusProperty prop in ((ISClusProperties)((ISClusResource)oClusterResource).CommonProperties))
                        {
                            if (((ISClusProperty)prop).Name == "RestartAction")
                            {
                                ((ISClusProperty)prop).Value = _restartAction;
                                break;
                            }
                        }

                        object returnValue = 0;
                        ((ISClusProperties)((ISClusResource)oClusterResource).CommonProperties).SaveChanges(out returnValue);

                        // Adds one dependency for each matching resource collected from the chosen
                        // group.
                        foreach (ClusResource resource in dependencies)
                            ((ISClusResDependencies)((ISClusResource)oClusterResource).Dependencies).AddItem(resource);

                        ConfigureClusterResource(ref oClusterResource);

                        retVal = true;
                    }
                }

            }
            catch (Exception)
            {
            }
            finally
            {
                if (oClusterResource != null) { Marshal.ReleaseComObject(oClusterResource); GC.SuppressFinalize(oClusterResource); oClusterResource = null; }
                if (oClusterGroup != null) { Marshal.ReleaseComObject(oClusterGroup); GC.SuppressFinalize(oClusterGroup); oClusterGroup = null; }
                if (oCluster != null) { Marshal.ReleaseComObject(oCluster); GC.SuppressFinalize(oCluster); oCluster = null; }
            }

            return retVal;
        }

        /// <summary>
        /// Has the same preconditions as CreateClusterResource but creates nothing. Returns true
        /// only for GROUP_FOUND, so a resource that already exists gives false.
        /// </summary>
        public bool LocateClusterGroup()
        {
            bool retVal = false;

            if (_resourceType == null)
                throw new Exception("Resource Type not given");

            if (_resourceName == null)
                throw new Exception("Resource Name not given");

            ClusterClass oCluster = null;
            ClusResGroup oClusterGroup = null;
            ClusResource oClusterResource = null;
            try
            {
                oCluster = new ClusterClass();
                oCluster.Open((_clusterName == null) ? "" : _clusterName);

                ArrayList dependencies = null;
                retVal = LocateClusterGroup(ref oCluster, out oClusterGroup, out dependencies) == LocateGroupReturnValues.GROUP_FOUND;
            }
            catch (Exception)
            {
            }
            finally
            {
                if (oClusterResource != null) { Marshal.ReleaseComObject(oClusterResource); GC.SuppressFinalize(oClusterResource); oClusterResource = null; }
                if (oClusterGroup != null) { Marshal.ReleaseComObject(oClusterGroup); GC.SuppressFinalize(oClusterGroup); oClusterGroup = null; }
                if (oCluster != null) { Marshal.ReleaseComObject(oCluster); GC.SuppressFinalize(oCluster); oCluster = null; }
            }

            return retVal;
        }
 
		#endregion
	}
}
