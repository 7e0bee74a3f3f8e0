using System.Collections.Specialized;

namespace PellaLor.Enterprise
{
	/// <summary>
	/// Specifies what action should be taken in case of a resource failure
	/// </summary>
	public enum ClusterResourceRestartAction : byte
	{
		/// <summary>
		/// Don't restart the resource
		/// </summary>
		DONT_RESTART = 0,
		/// <summary>
		/// Restarts the resource without notifying the cluster service
		/// </summary>
		RESTART_NO_NOTIFY = 1,
		/// <summary>
		/// Restarts the resource and notifies the cluster service
		/// </summary>
		RESTART = 2,
		/// <summary>The names the cluster administration gives the actions, those of the cluster interop.</summary>
		ClusterResourceDontRestart = DONT_RESTART,
		ClusterResourceRestartNoNotify = RESTART_NO_NOTIFY,
		ClusterResourceRestartNotify = RESTART,
	}

	/// <summary>
	/// This interface gives general cluster management functionality and MSCS resource 
	/// management functionalities.
	/// </summary>
	public interface IClusterAdministration
	{		
		/// <summary>
		/// Gets/sets the restart action taken in case of a resource failure
		/// </summary>
		ClusterResourceRestartAction ResourceRestartAction { get; set; }
		/// <summary>
		/// Gets the resource name of the local cluster node
		/// </summary>
		string ResourceName { get; }
		/// <summary>
		/// Gets/sets the resource types that would affect this resource if they failed
		/// </summary>
		StringCollection DependentResourceTypes { get; set; }
		/// <summary>
		/// Gets the registry keys of this resource
		/// </summary>
		StringCollection RegistryKeys { get; }
		/// <summary>
		/// Gets the types names of this cluseter resource
		/// </summary>
		StringCollection ClusterResourceTypeNames { get; }
		/// <summary>
		/// Gets/sets the name of the cluster the node is in. Only need to set it when the cluster service
		/// is not running locally.
		/// </summary>
		string ClusterName { get; set; }
		/// <summary>
		/// Retrieves a value indicating if the local machine is running the cluster service
		/// </summary>
		bool IsCluster { get; }
		/// <summary>
		/// Find out which node in the cluster is active. Returns empty string if we are not in a cluster 
		/// environment.
		/// </summary>
		string ActiveClusterNode { get; }
		/// <summary>
		/// Find out if local machine is active in the cluster
		/// </summary>
		TriState IsActiveClusterNode { get; }
		/// <summary>
		/// Will try to put this resource online
		/// </summary>
		/// <returns>true = success</returns>
		bool PutOnline();
		/// <summary>
		/// Atempts to put this resource offline
		/// </summary>
		/// <returns>true = success</returns>
		bool PutOffline();
		/// <summary>
		/// Tries to delete this cluster resource
		/// </summary>
		/// <returns>true = success</returns>
		bool DeleteClusterResource();
		/// <summary>
		/// Tries to create a new cluster resource
		/// </summary>
		/// <returns>true = success</returns>
		bool CreateClusterResource();
		/// <summary>
		/// Locates the cluster group we need to add the resource too.
		/// </summary>
		/// <returns>true = success</returns>
		bool LocateClusterGroup();		
	}
}
