using System;
using System.Collections.Generic;

using PellaLor.Common;
using PellaLor.Common.Net;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Distributed;
using PellaLor.Common.Net.Distributed.Messaging;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Data;

using PellaLor.Common.UserDirectory;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Net.Distributed.Messaging.Commands;
using PellaLor.Common.Threading;
using System.Collections;
using System.IO;
using PellaLor.Common.Platform.Webserver;

namespace PellaLor.Common.UserDirectory
{
    /// <summary>
    /// Always derive this class in order to implement a system for your own needs
    /// </summary>
    public abstract class UsergroupDirectory : ClusterAwareObject, IUsergroupDirectory
    {
        /// <summary>
        /// Name of the event for recieving a new usergroup over the cluster
        /// </summary>
        private const string EVENTTAG_USERGROUP_CREATE = "USERGROUPDIRECTORYCREATE";
        /// <summary>
        /// Name of the event for recieving deleted usergroups over the cluster
        /// </summary>
        private const string EVENTTAG_USERGROUP_DELETE = "USERGROUPDIRECTORYDELETE";
        /// <summary>
        /// Name of the event for recieving updated usergroups over the cluster
        /// </summary>
        private const string EVENTTAG_USERGROUP_UPDATE = "USERGROUPDIRECTORYUPDATE";

        //------------ Internal events
        /// <summary>
        /// Name of the event for clustering a new usergroup
        /// </summary>
        public const string EVENTTAG_USERGROUP_CREATE_INTERNAL = "USERGROUPDIRECTORYCREATEINTERNAL";
        /// <summary>
        /// Name of the event for clustering deleting a usergroup
        /// </summary>
        public const string EVENTTAG_USERGROUP_DELETE_INTERNAL = "USERGROUPDIRECTORYDELETEINTERNAL";
        /// <summary>
        /// Name of the event for clustering an updated usergroup
        /// </summary>
        public const string EVENTTAG_USERGROUP_UPDATE_INTERNAL = "USERGROUPDIRECTORYUPDATEINTERNAL";

        /// <summary>
        /// Object key used for the cluster system
        /// </summary>
        private const string CLUSTERAWAREOBJECTKEY = "USERGROUPDIRECTORY";

        /// <summary>
        /// Replaced on every LoadSettings. All access after construction is guarded by _syncObject.
        /// </summary>
        private IUsergroupList _list;

        /// <summary>
        /// An object to lock to get exlusive access like, reader/writer access to the properties of the current instance. 
        /// </summary>
        /// <remarks>
        /// If you use the class deriving you can expect this to be populated by a <see cref="PellaLor.Common.Threading.MonitorReaderWriterLock"/>. 
        /// In that case it is ok to make read access on external threads as long as you are not allocating new memory. 
        /// But for example if it is IList or ICollection and you are iterating it is necessary to clone or globally lock the object.
        /// </remarks>
        protected IReaderWriterLock _syncObject = new MonitorReaderWriterLock();

        /// <summary>
        /// Constructor
        /// </summary>
        protected UsergroupDirectory()
        {
            //Register events to the cluster system
            DistributedEventPool.Current.Publish(new object[] { EVENTTAG_USERGROUP_CREATE });
            DistributedEventPool.Current.Publish(new object[] { EVENTTAG_USERGROUP_DELETE });
            // Subscribe would publish these tags implicitly anyway.
            DistributedEventPool.Current.Publish(new object[] { EVENTTAG_USERGROUP_UPDATE });
            //Register subscriptions to the cluster system
            DistributedEventPool.Current.Subscribe(EVENTTAG_USERGROUP_CREATE, UsergroupCreateFired);
            DistributedEventPool.Current.Subscribe(EVENTTAG_USERGROUP_DELETE, UsergroupDeleteFired);
            DistributedEventPool.Current.Subscribe(EVENTTAG_USERGROUP_UPDATE, UsergroupUpdateFired);
            //Register usergroup cluster aware handler
            DistributedEventPool.Current.Subscribe("GETALLSOLUTIONSETTINGS", GetAllSolutionSettingsFired);

            //Load settings
            LoadSettings();
        }

        /// <summary>
        /// Loads the settings from registry or creates default object
        /// </summary>
        void LoadSettings()
        {
            // A missing value or one of another type gives null. In that case a default list is
            // built and saved at once.
            _list = (DataManager.Current.GetConfigurationValue(@"Configuration\Usergroup\Directory", "List") as IUsergroupList);
            if (_list == null)
            {
                // During construction this calls a derived override before the derived constructor
                // body has run, so overrides must not rely on fields set there.
                _list = CreateDefaultUsergroupList();
                SaveSettings();
            }

            //Automaticly update the plugins in usergroups where the "EnableNewPluginsAutomatically" flag is set to true to use all plugins that has Admin module
            List<Guid> allPluginsWithAdminModule = new List<Guid>();
            // The loaded list must contain the global group, otherwise the loop below throws.
            IUsergroup globalUsergroup = _list.GetUsergroup(PluginUsergroupConstants.GLOBAL_USERGROUPID);
            //Check to see if any new plugin has been added. If so, the allPluginsWithAdminModule list will contain the new guids of plugins
            foreach (Guid pluginID in PluginManager.Current.PluginOrder)
            {
                // A plugin counts as new when it has an administration module but is missing from
                // the global group. The global group's allowed list is the record of plugins
                // already seen. If the global group does not take new plugins automatically, the
                // same plugins count as new again on the next load.
                if ((Array.IndexOf(globalUsergroup.PluginsAllowed, pluginID) == -1) && PluginManager.Current.HasPluginAdministrationModule(pluginID))
                    allPluginsWithAdminModule.Add(pluginID);
            }

            //Subscribe to update on all usergroups
            foreach (Usergroup usergroup in _list)
            {
                // Any change raised by a group saves the whole list.
                usergroup.OnUpdate += new Usergroup.OnUsergroupUpdated(OnUpdateUsergroupData);
            }

            //Check usergroup common settings
            IWebserverConfiguration webserverConfig = WebserverConfigurationFactory.Current.GetWebserverConfiguration();
            // The global group's port always follows the solution website port.
            if (globalUsergroup.AdministrationModulePort != webserverConfig.GetSolutionWebsitePort())
            {
                globalUsergroup.AdministrationModulePort = webserverConfig.GetSolutionWebsitePort();
            }

            //Update if new plugins are added
            List<Guid> allGuids;
            if (allPluginsWithAdminModule.Count > 0)
            {
                //Check to see if any plugin has the EnableNewPluginsAutomatically flag set to true and are in need of an update
                foreach (Usergroup usergroup in _list)
                {
                    // Example: the global group allows {A, B} and plugin C with an administration
                    // module is installed. Every group with the flag set gets C appended, and
                    // groups without it are unchanged.
                    if (usergroup.EnableNewPluginsAutomatically)
                    {
                        allGuids = new List<Guid>(usergroup.PluginsAllowed);
                        allGuids.AddRange(allPluginsWithAdminModule);
                        usergroup.PluginsAllowed = allGuids.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Used to save any changes to the usergroups to disk in order to keep the changes if the system crashes
        /// </summary>
        private void OnUpdateUsergroupData()
        {
            // Wait to get write lock access of the object
            using (ReaderWriterLockManager loc = new ReaderWriterLockManager(this._syncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                // CreateUsergroup, DeleteUsergroup and UpdateUsergroup already hold the writer
                // lock when they get here. The lock must therefore allow re-entry by the thread
                // that holds it.
                SaveSettings();
            }
        }

        /// <summary>
        /// An object to lock to get exlusive access like, reader/writer access to the properties of the current instance.
        /// </summary>
        public IReaderWriterLock SyncObject
        {
            get { return _syncObject; }
        }

        /// <summary>
        /// Checks whether a usergroup with the given name already exists
        /// </summary>
        /// <param name="usergroupName">The name</param>
        /// <returns>True if a usergroup with the name already exists, else false</returns>
        public bool ValidateUsergroupName(string usergroupName)
        {
            bool result = false;
            using (ReaderWriterLockManager locker = new ReaderWriterLockManager(this._syncObject, ReaderWriterLockTypeEnum.ReaderLock))
            {
                result = ValidateUsergroupNameCallback(usergroupName);
            }
            return result;
        }

        /// <summary>
        /// Checks whether a usergroup with the given name already exists
        /// </summary>
        /// <param name="usergroupName">The name</param>
        /// <returns>True if a usergroup with the name already exists, else false</returns>
        /// <remarks>WARNING: Non thread safe method, only use internaly in the derived instance, the caller must properly make a lock</remarks>
        protected virtual bool ValidateUsergroupNameCallback(string usergroupName)
        {
            bool result = false;
            foreach (IUsergroup current in _list)
            {
                // Names that differ only in case count as the same name.
                if (Functions.StringCompareIgnoreCase(current.Name, usergroupName))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the list of usergroups.
        /// </summary>
        public IUsergroupList Usergroups
        {
            // Returns the live list, not a copy. Callers iterating it should hold SyncObject as
            // readers.
            get { return _list; }
        }

        /// <summary>
        /// Creates a new usergroup
        /// </summary>
        /// <param name="current">The usergroup to create, with its userGroupID set as an empty Guid</param>
        /// <returns>The Guid that has been assigned to the new Usergroup</returns>
        public Guid Add(IUsergroup current)
        {
            //This is the only place where the userGroupID should be set
            Guid id = Guid.NewGuid();
            //Cast into implementation of Usergroup with setter property
            (current as Usergroup).SetUsergroupID(id);
            (current as Usergroup).OnUpdate += new Usergroup.OnUsergroupUpdated(OnUpdateUsergroupData);
            // The argument must be a Usergroup, otherwise the casts above give null and throw. Any
            // ID it already had is overwritten. The list is updated before the internal event
            // fires, so handlers see the new group.
            this.CreateUsergroup(current, true);
            SolutionEventPool.Current.FireEvent(EVENTTAG_USERGROUP_CREATE_INTERNAL, new ObjectEventArgs(current));
            return id;
        }

        /// <summary>
        /// Adds the usergroup to the list if it does not already exist
        /// </summary>
        /// <param name="current">The usergroup to create</param>
        /// <param name="distribute">True if the change originates from this server</param>
        protected virtual void CreateUsergroup(IUsergroup current, bool distribute)
        {
            // Wait to get write lock access of the object
            using (ReaderWriterLockManager locker = new ReaderWriterLockManager(this._syncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                //If the Usergroup already exists, no action is taken
                if ((_list as UsergroupList).GetUsergroup(current.UsergroupID) == null)
                {
                    // The timestamp comes from the server that inserts the group, so a group
                    // received from the cluster gets the receiving server's time.
                    current.ExtendedProperties.UsergroupCreated = DateTime.Now;
                    (_list as UsergroupList).Add(current);
                    // Nothing is saved when the ID already exists.
                    OnUpdateUsergroupData();
                }
            }
        }

        /// <summary>
        /// Deletes the specified usergroup
        /// </summary>
        /// <param name="usergroupID">The ID for the usergroup to delete</param>
        public void Remove(Guid usergroupID)
        {
            // The event fires after the local removal, whether or not a group was removed.
            DeleteUsergroup(usergroupID, true);
            SolutionEventPool.Current.FireEvent(EVENTTAG_USERGROUP_DELETE_INTERNAL, new ObjectEventArgs(usergroupID));
        }

        /// <summary>
        /// Removes the usergroup from the list
        /// </summary>
        /// <param name="usergroupID">The ID for the usergroup to delete</param>
        /// <param name="distribute">True if the change originates from this server</param>
        protected virtual void DeleteUsergroup(Guid usergroupID, bool distribute)
        {
            // Wait to get write lock access of the object
            using (ReaderWriterLockManager locker = new ReaderWriterLockManager(this._syncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                (_list as UsergroupList).Remove(usergroupID);
                OnUpdateUsergroupData();
            }
        }

        /// <summary>
        /// Updates the specified usergroup
        /// </summary>
        /// <param name="current">The usergroup to be updated</param>
        public void Update(IUsergroup current)
        {
            UpdateUsergroup(current, true);
            SolutionEventPool.Current.FireEvent(EVENTTAG_USERGROUP_UPDATE_INTERNAL, new ObjectEventArgs(current));
        }

        /// <summary>
        /// Copies the listed fields into the stored instance instead of replacing it, so its
        /// OnUpdate subscription survives. The ID and any field not listed here keep their stored
        /// values.
        /// </summary>
        private void UpdateUsergroup(IUsergroup current, bool distribute)
        {
            Guid targetId = current.UsergroupID;
            // Wait to get write lock access of the object
            using (ReaderWriterLockManager locker = new ReaderWriterLockManager(this._syncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                Usergroup target = _list.GetUsergroup(targetId) as Usergroup;
                if (target != null)
                {
                    target.BeginEdit();
                    target.Name = current.Name;
                    target.AdministrationModuleAddress = current.AdministrationModuleAddress;
                    target.AdministrationModulePort = current.AdministrationModulePort;
                    target.DefaultLanguageID = current.DefaultLanguageID;
                    target.StatisticalMoneyRatio = current.StatisticalMoneyRatio;
                    target.StatisticalCurrencySymbol = current.StatisticalCurrencySymbol;
                    target.SystemFromAddress = current.SystemFromAddress;
                    target.CompanyName = current.CompanyName;
                    target.CompanyContactFullName = current.CompanyContactFullName;
                    target.CompanyContactEmail = current.CompanyContactEmail;
                    target.PluginsAllowed = current.PluginsAllowed;
                    target.Criteria = current.Criteria;
                    target.DefaultUserState = current.DefaultUserState;
                    target.TopDomains = current.TopDomains;
                    target.EnableNewPluginsAutomatically = current.EnableNewPluginsAutomatically;
                    target.DeleteTime = current.DeleteTime;
                    target.ExtendedProperties = current.ExtendedProperties;
                    target.TimeZoneType = current.TimeZoneType;
                    target.EndEdit();
                    //if updated usergroup is the global usergroup then update the common settings
                    if (current.UsergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID)
                    {
                        // Company and language settings of the global group are mirrored into the
                        // shared configuration.
                        Configuration.CompanyName = current.CompanyName;
                        Configuration.CompanyContact = current.CompanyContactFullName;
                        Configuration.CompanyEmail = current.CompanyContactEmail;
                        Configuration.DefaultLanguageID = current.DefaultLanguageID;

                    }
                    OnUpdateUsergroupData();
                }
                else
                {
                    // An unknown ID is inserted with the caller's ID kept, and no create event
                    // fires.
                    (current as Usergroup).OnUpdate += new Usergroup.OnUsergroupUpdated(OnUpdateUsergroupData);
                    this.CreateUsergroup(current, distribute);
                }
            }
        }

        #region Protected settings

        /// <summary>
        /// Used to create the default usergroups
        /// </summary>
        /// <returns>A usergroup list containing one global and one default usergroup</returns>
        /// <remarks>
        /// Usergroup list has the global and default usergroup ID's initialized to be used to easily retrieve the two usergroups in the instance.
        /// </remarks>
        /// <remarks>WARNING: Non thread safe method, only use internaly in the derived instance, the caller must properly make a lock</remarks>
        protected virtual IUsergroupList CreateDefaultUsergroupList()
        {
            // Global and default groups both allow every plugin that has an administration module.
            // Only the global group gets a name.
            UsergroupList returnObject = new UsergroupList();

            List<Guid> guidsWithAdminModule = new List<Guid>();
            foreach (Guid pluginID in PluginManager.Current.PluginOrder)
            {
                if (PluginManager.Current.HasPluginAdministrationModule(pluginID))
                    guidsWithAdminModule.Add(pluginID);
            }

            //Set up global usergroup
            Usergroup currentUsergroup = new Usergroup();
            currentUsergroup.SetUsergroupID(PluginUsergroupConstants.GLOBAL_USERGROUPID);
            currentUsergroup.Name = "All usergroups";
            currentUsergroup.PluginsAllowed = guidsWithAdminModule.ToArray();
            currentUsergroup.ExtendedProperties.UsergroupCreated = DateTime.Now;
            returnObject.Add(currentUsergroup);
            //Set up default usergroup
            currentUsergroup = new Usergroup();
            currentUsergroup.SetUsergroupID(PluginUsergroupConstants.DEFAULT_USERGROUPID);
            currentUsergroup.PluginsAllowed = guidsWithAdminModule.ToArray();
            currentUsergroup.ExtendedProperties.UsergroupCreated = DateTime.Now;
            returnObject.Add(currentUsergroup);


            return returnObject;
        }

        #region Common methods

        /// <summary>
        /// Save settings
        /// </summary>
        /// <remarks>WARNING: Non thread safe method, only use internaly in the derived instance, the caller must properly make a lock</remarks>
        private void SaveSettings()
        {
            // The whole list is written on every change. The key lets
            // OnClusterObjectUpdateCallback recognise this list.
            DataManager.Current.SetConfigurationValue<IUsergroupList>(@"Configuration\Usergroup\Directory", "List", new ClusterAwareData<IUsergroupList>(this._list, CLUSTERAWAREOBJECTKEY));
        }
        #endregion
        #endregion

        #region Cluster handlers

        #region Usergroup directory
        private void UsergroupCreateFired(object sender, EventArgs e)
        {
            // Payloads that are not an IUsergroup are ignored. The false argument marks the change
            // as coming from another server.
            if ((e as ObjectEventArgs).Result is IUsergroup)
                CreateUsergroup((e as ObjectEventArgs).Result as IUsergroup, false);
        }

        private void UsergroupDeleteFired(object sender, EventArgs e)
        {
            try
            {
                // Any failure is absorbed, including a payload that is not a Guid.
                DeleteUsergroup((Guid)(e as ObjectEventArgs).Result, false);
            }
            catch (Exception currException)
            {
            }
        }

        private void UsergroupUpdateFired(object sender, EventArgs e)
        {
            if ((e as ObjectEventArgs).Result is IUsergroup)
                UpdateUsergroup((e as ObjectEventArgs).Result as IUsergroup, false);
        }

        private void GetAllSolutionSettingsFired(object sender, EventArgs e)
        {
        }
        #endregion

        #region Clusterable object overrides

        public override string[] ClusterObjectKeys
        {
            get
            {
                // Must match the key used in SaveSettings.
                return new string[] { CLUSTERAWAREOBJECTKEY };
            }
        }

        public override void OnClusterObjectUpdateCallback(string clusterObjectKey)
        {
            // Wait to get write lock access of the object
            using (ReaderWriterLockManager locker = new ReaderWriterLockManager(this._syncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                // Replaces _list from configuration. References previously obtained from
                // Usergroups keep pointing at the old list.
                LoadSettings();
            }
            ClusterInvalidateAdministrationModuleCache(clusterObjectKey);
        }
        #endregion

        #endregion		
    }
}
