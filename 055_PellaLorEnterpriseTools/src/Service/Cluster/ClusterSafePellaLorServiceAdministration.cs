/*
 * Offers the same cluster settings and operations as a ClusterPellaLorServiceAdministration it
 * creates, but routes every access through one CallAndWait instance. Each public member wraps a
 * private method, or one of the inner object's own methods, in a delegate and passes it to Invoke
 * along with its arguments in an object array. Getters and operations pass false as Invoke's
 * second argument, and setters pass true. The boxed result is converted back to the member's type
 * inside the same try, so a failed conversion is swallowed just like a failed call.
 */
using System;
using System.Collections.Specialized;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.MailServer;

namespace PellaLor.Enterprise.Tools.Service.Cluster
{
    /// <summary>
    /// Wraps ClusterPellaLorServiceAdministration so that every member runs through a single
    /// CallAndWait. Any exception from Invoke is swallowed, and a default is returned instead: null
    /// for strings and collections, false for bools, 0 for the restart action and UseDefault for
    /// TriState. Callers cannot tell a failure from that default.
    /// </summary>
    public class ClusterSafePellaLorServiceAdministration : IClusterAdministration
    {

  #region private members

        /// <summary>
        /// The wrapped object, created in the constructor and never replaced.
        /// </summary>
        private ClusterPellaLorServiceAdministration _instance = null;
        /// <summary>
        /// A single instance shared by every member, constructed with 120*1000, which is 120,000.
        /// </summary>
        private CallAndWait _callAndWait = new CallAndWait(120*1000);

  #endregion

  #region instantiation and destruction

        /// <summary>
        /// exchangeVersion is passed unchanged to the wrapped object.
        /// </summary>
        public ClusterSafePellaLorServiceAdministration (ExchangeServerVersion exchangeVersion)
        {
            this._instance = new ClusterPellaLorServiceAdministration(exchangeVersion);
        }

  #endregion

  #region private (call-back target) methods

        /// <summary>
        /// Each delegate type matches one target method's signature, so Invoke can call it with the
        /// object array it is given.
        /// </summary>
        private delegate string GetClusterQuorumDriveDelegate();
        /// <summary>
        /// Each ...Safe method reads or writes one property of the wrapped object and is called
        /// only through its delegate.
        /// </summary>
        private string GetClusterQuorumDriveSafe()
        {
            return this._instance.ClusterQuorumDrive;
        }

        private delegate void SetClusterQuorumDriveDelegate(string quorumDrive);
        public void SetClusterQuorumDriveSafe(string quorumDrive)
        {
            this._instance.ClusterQuorumDrive = quorumDrive;
        }

        private delegate bool GetPellaLorClusterActiveDelegate();
        private bool GetPellaLorClusterActiveSafe()
        {
            return this._instance.PellaLorClusterActive;
        }

        private delegate void SetPellaLorClusterActiveDelegate(bool active);
        private void SetPellaLorClusterActiveSafe(bool active)
        {
            this._instance.PellaLorClusterActive = active;
        }

        private delegate string GetClusterNameDelegate();
        private string GetClusterNameSafe()
        {
            return this._instance.ClusterName;
        }

        private delegate void SetClusterNameDelegate(string clusterName);
        private void SetClusterNameSafe(string clusterName)
        {
            this._instance.ClusterName = clusterName;
        }

        private delegate string ActiveClusterNodeDelegate();
        private string ActiveClusterNodeSafe()
        {
            return this._instance.ActiveClusterNode;
        }

        private delegate bool IsClusterDelegate();
        private bool IsClusterSafe()
        {
            return this._instance.IsCluster;
        }

        private delegate TriState IsActiveClusterNodeDelegate();
        private TriState IsActiveClusterNodeSafe()
        {
            return this._instance.IsActiveClusterNode;
        }

        private delegate StringCollection GetDependentResourceTypesDelegate();
        private StringCollection GetDependentResourceTypesSafe()
        {
            return this._instance.DependentResourceTypes;
        }

        private delegate void SetDependentResourceTypesDelegate(StringCollection coll);
        private void SetDependentResourceTypesSafe(StringCollection coll)
        {
            this._instance.DependentResourceTypes = coll;
        }

        private delegate StringCollection RegistryKeysDelegate();
        private StringCollection RegistryKeysSafe()
        {
            return this._instance.RegistryKeys;
        }

        private delegate StringCollection ClusterResourceTypeNamesDelegate();
        private StringCollection ClusterResourceTypeNamesSafe()
        {
            return this._instance.ClusterResourceTypeNames;
        }

        private delegate string ResourceNameDelegate();
        private string ResourceNameSafe()
        {
            return this._instance.ResourceName;
        }

        private delegate ClusterResourceRestartAction GetRestartActionDelegate();
        private ClusterResourceRestartAction GetResourceRestartActionSafe()
        {
            return this._instance.ResourceRestartAction;
        }

        private delegate void SetRestartActionDelegate(ClusterResourceRestartAction restartAction);
        private void SetResourceRestartActionSafe(ClusterResourceRestartAction restartAction)
        {
            this._instance.ResourceRestartAction = restartAction;
        }

  #endregion 
        
  #region public interface

        public string ClusterQuorumDrive
        {
            get
            {
                string returnValue = null;
                try 
                {
                    // If Invoke yields null, Convert.ToString turns it into an empty string, so a
                    // null return here comes only from a caught exception.
                    returnValue = Convert.ToString(this._callAndWait.Invoke(false, false, new GetClusterQuorumDriveDelegate(this.GetClusterQuorumDriveSafe), null));
                }
                catch (Exception)
                {
                }
                return returnValue;
            }
            set
            {
                try 
                {
                    // value is boxed into a one-element array to match the single parameter of the
                    // set delegate.
                    this._callAndWait.Invoke(false, true, new SetClusterQuorumDriveDelegate(this.SetClusterQuorumDriveSafe), new object[] {value});
                }
                catch (Exception)
                {
                }
            }
        }

        public bool PellaLorClusterActive
        {
            get
            {
                bool returnValue = false;
                try
                {
                    // Convert.ToBoolean turns a null result into false, so a real false, a null
                    // result and a caught failure all look the same.
                    returnValue = Convert.ToBoolean(this._callAndWait.Invoke(false, false, new GetPellaLorClusterActiveDelegate(this.GetPellaLorClusterActiveSafe), null));
                }
                catch (Exception)
                {
                }
                return returnValue;
            }
            set
            {
                try
                {
                    // The bool is boxed into the argument array, and the inner setter receives it
                    // unboxed.
                    this._callAndWait.Invoke(false, true, new SetPellaLorClusterActiveDelegate(this.SetPellaLorClusterActiveSafe), new object[] {value});
                }
                catch (Exception)
                {
                }
            }
        }

        public string ClusterName
        {
            get
            {
                string returnValue = null;
                try
                {
                    // Same pattern as ClusterQuorumDrive: an empty string means Invoke returned
                    // null, and null means an exception was caught.
                    returnValue = Convert.ToString(this._callAndWait.Invoke(false, false, new GetClusterNameDelegate(this.GetClusterNameSafe), null));
                }
                catch (Exception)
                {
                }
                return returnValue;
            }
            set
            {
                try
                {
                    this._callAndWait.Invoke(false, true, new SetClusterNameDelegate(this.SetClusterNameSafe), new object[] {value});
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Read-only, because the wrapper exposes no setter for this value.
        /// </summary>
        public string ActiveClusterNode
        {
            get
            {
                string returnValue = null;
                try
                {
                    returnValue = Convert.ToString(this._callAndWait.Invoke(false, false, new ActiveClusterNodeDelegate(this.ActiveClusterNodeSafe), null));
                }
                catch (Exception)
                {
                }
                return returnValue;
            }
        }

        public StringCollection DependentResourceTypes
        {
            get
            {
                StringCollection returnValue = null;
                try
                {
                    // A plain cast, so a null result passes through as null, just as a caught
                    // failure does.
                    returnValue = (StringCollection) this._callAndWait.Invoke(false, false, new GetDependentResourceTypesDelegate(this.GetDependentResourceTypesSafe), null);
                }
                catch (Exception)
                {
                }
                return returnValue;
            }
            set
            {
                try
                {
                    // The collection reference is handed to the wrapped object as it is.
                    this._callAndWait.Invoke(false, true, new SetDependentResourceTypesDelegate(this.SetDependentResourceTypesSafe), new object[] { value });
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Read-only, like ClusterResourceTypeNames below.
        /// </summary>
        public StringCollection RegistryKeys
        {
            get
            {
                StringCollection returnValue = null;
                try
                {
                    returnValue = (StringCollection) this._callAndWait.Invoke(false, false, new RegistryKeysDelegate(this.RegistryKeysSafe), null);
                }
                catch (Exception)
                {
                }
                return returnValue;
            }
        }

        public StringCollection ClusterResourceTypeNames
        {
            get
            {
                StringCollection returnValue = null;
                try
                {
                    returnValue = (StringCollection) this._callAndWait.Invoke(false, false, new ClusterResourceTypeNamesDelegate(this.ClusterResourceTypeNamesSafe), null);
                }
                catch (Exception)
                {
                }
                return returnValue;
            }
        }

        public string ResourceName
        {
            get
            {
                string returnValue = null;
                try
                {
                    returnValue = Convert.ToString(this._callAndWait.Invoke(false, false, new ResourceNameDelegate(this.ResourceNameSafe), null));
                }
                catch (Exception)
                {
                }
                return returnValue;
            }
        }

        public ClusterResourceRestartAction ResourceRestartAction
        {
            get
            {
                // 0 is the fallback value. If Invoke yields null, unboxing it throws, and the
                // catch leaves 0 in place.
                ClusterResourceRestartAction returnValue = 0;
                try
                {
                    returnValue = (ClusterResourceRestartAction) this._callAndWait.Invoke(false, false, new GetRestartActionDelegate(this.GetResourceRestartActionSafe), null);
                }
                catch (Exception)
                {
                }
                return returnValue;
            }
            set
            {
                try
                {
                    // The enum value is boxed into the array and passed to
                    // SetResourceRestartActionSafe.
                    this._callAndWait.Invoke(false, true, new SetRestartActionDelegate(this.SetResourceRestartActionSafe), new object[] { value });
                }
                catch (Exception)
                {
                }
            }
        }

        public bool IsCluster
        {
            get
            {
                bool returnValue = false;
                try
                {
                    // A false result may mean a failed call as well as a machine that is not a
                    // cluster.
                    returnValue = Convert.ToBoolean(this._callAndWait.Invoke(false, false, new IsClusterDelegate(this.IsClusterSafe), null));
                }
                catch (Exception)
                {
                }
                return returnValue;
            }
        }

        public TriState IsActiveClusterNode
        {
            get
            {
                TriState returnValue = TriState.UseDefault;
                try
                {
                    // Unboxing a null result throws NullReferenceException, which is caught and
                    // leaves UseDefault.
                    returnValue = (TriState) this._callAndWait.Invoke(false, false, new IsActiveClusterNodeDelegate(this.IsActiveClusterNodeSafe), null);
                }
                catch (Exception)
                {
                }
                return returnValue;
            }
        }

        /// <summary>
        /// The delegate is bound directly to the wrapped object's PutOnline, with no private
        /// wrapper method in between.
        /// </summary>
        private delegate bool PutOnlineDelegate();
        public bool PutOnline()
        {
            bool retVal = false;

            try
            {
                // Returns false when the inner call returns false, throws, or yields null.
                retVal = Convert.ToBoolean(this._callAndWait.Invoke(false, false, new PutOnlineDelegate(this._instance.PutOnline), null));
            }
            catch (Exception)
            {
            }

            return retVal;
        }

        private delegate bool PutOfflineDelegate();
        /// <summary>
        /// Invoked the same way as PutOnline and bound to the wrapped object's parameterless bool
        /// PutOffline.
        /// </summary>
        public bool PutOffline()
        {
            bool retVal = false;

            try
            {
                retVal = Convert.ToBoolean(this._callAndWait.Invoke(false, false, new PutOnlineDelegate(this._instance.PutOffline), null));
            }
            catch (Exception)
            {
            }

            return retVal;
        }

        private delegate bool DeleteClusterResourceDelegate();
        /// <summary>
        /// Bound directly to the wrapped object's DeleteClusterResource, and false covers both a
        /// refused delete and a failed call.
        /// </summary>
        public bool DeleteClusterResource()
        {
            bool retVal = false;
            
            try
            {
                retVal = Convert.ToBoolean(this._callAndWait.Invoke(false, false, new DeleteClusterResourceDelegate(this._instance.DeleteClusterResource), null));
            }
            catch (Exception)
            {
            }

            return retVal;
        }

        private delegate bool CreateClusterResourceDelegate();
        /// <summary>
        /// Bound directly to the wrapped object's CreateClusterResource, with the same
        /// false-on-failure result.
        /// </summary>
        public bool CreateClusterResource()
        {
            bool retVal = false;
            
            try
            {
                retVal = Convert.ToBoolean(this._callAndWait.Invoke(false, false, new CreateClusterResourceDelegate(this._instance.CreateClusterResource), null));
            }
            catch (Exception)
            {
            }

            return retVal;
        }

        private delegate bool LocateClusterGroupDelegate();
        /// <summary>
        /// Bound directly to the wrapped object's LocateClusterGroup, and any exception or null
        /// result yields false.
        /// </summary>
        public bool LocateClusterGroup()
        {
            bool retVal = false;
            
            try
            {
                retVal = Convert.ToBoolean(this._callAndWait.Invoke(false, false, new LocateClusterGroupDelegate(this._instance.LocateClusterGroup), null));
            }
            catch (Exception)
            {
            }

            return retVal;
        }

  #endregion

    }
}
