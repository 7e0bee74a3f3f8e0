/*
 * Declares the contract for running the service as a cluster resource: restart policy, dependent
 * resource types, registry keys, cluster name and node state, and calls that create, delete,
 * locate, start or stop that resource.
 */
namespace PellaLor.Enterprise
{
 using System.Collections.Specialized;

 /// <summary>
 /// Stored as a byte, with the three policies numbered 0 to 2.
 /// </summary>
 public enum ClusterResourceRestartAction : byte
 {
  DONT_RESTART = 0,
  RESTART_NO_NOTIFY = 1,
  RESTART = 2,
 }

 public interface IClusterAdministration 
 {
  #region Properties

  ClusterResourceRestartAction ResourceRestartAction {set;get;}
  string ResourceName {get;}

  StringCollection DependentResourceTypes {get; set;}
  StringCollection RegistryKeys {get;}
  StringCollection ClusterResourceTypeNames{get;}

  // Cluster related properties
  string ClusterName {get; set;}
  bool IsCluster{get;}
  string ActiveClusterNode{get;}


  TriState IsActiveClusterNode {get;}

  #endregion

  #region Methods

  bool PutOnline(); 
  bool PutOffline();  
  bool DeleteClusterResource();
  bool CreateClusterResource();
  bool LocateClusterGroup();  

  #endregion
 }
}
