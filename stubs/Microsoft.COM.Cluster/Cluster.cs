// Stand-in for the cluster service's automation interop (Microsoft.COM.Cluster, over msclus.dll): the members the older
// Enterprise line's cluster administration (055) calls. No cluster service runs here, so Open fails as it does on a server
// that is no cluster node, and the callers take their no-cluster branches.
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.COM.Cluster
{
	public enum CLUSTER_RESOURCE_RESTART_ACTION
	{
		ClusterResourceDontRestart = 0,
		ClusterResourceRestartNoNotify = 1,
		ClusterResourceRestartNotify = 2,
	}

	public class ClusterClass
	{
		private const int ERROR_CLUSTER_NODE_NOT_FOUND = unchecked((int)0x800713B2);

		public string Name { get; private set; }

		public object ResourceGroups { get; private set; }

		public object Resources { get; private set; }

		public void Open(string clusterName)
		{
			throw new COMException("The cluster service is not installed on this computer.", ERROR_CLUSTER_NODE_NOT_FOUND);
		}
	}

	public interface ISClusResGroups : IEnumerable { }

	public interface ISClusResources : IEnumerable { }

	public interface ISClusResGroup
	{
		object Resources { get; }
	}

	public interface ISClusResGroupResources : IEnumerable
	{
		ClusResource CreateItem(string resourceName, string resourceType, int flags);
	}

	public interface ISClusResource
	{
		string Name { get; }
		string TypeName { get; }
		object Type { get; }
		object OwnerNode { get; }
		object RegistryKeys { get; }
		object Dependencies { get; }
		ClusProperties CommonProperties { get; }
		ClusProperties PrivateProperties { get; }
		object Online(int timeout);
		object Offline(int timeout);
		void Delete();
	}

	public interface ISClusResType
	{
		string Name { get; }
	}

	public interface ISClusNode
	{
		string Name { get; }
	}

	public interface ISClusRegistryKeys
	{
		void AddItem(string key);
	}

	public interface ISClusResDependencies
	{
		void AddItem(ClusResource resource);
	}

	public interface ISClusProperties : IEnumerable
	{
		ClusProperty CreateItem(string name, object value);
		object SaveChanges(out object statusCode);
	}

	public interface ISClusProperty
	{
		string Name { get; }
		object Value { get; set; }
	}

	public abstract class ClusResGroup : ISClusResGroup
	{
		public abstract object Resources { get; }
	}

	public abstract class ClusResource : ISClusResource
	{
		public abstract string Name { get; }
		public abstract string TypeName { get; }
		public abstract object Type { get; }
		public abstract object OwnerNode { get; }
		public abstract object RegistryKeys { get; }
		public abstract object Dependencies { get; }
		public abstract ClusProperties CommonProperties { get; }
		public abstract ClusProperties PrivateProperties { get; }
		public abstract object Online(int timeout);
		public abstract object Offline(int timeout);
		public abstract void Delete();
	}

	public abstract class ClusProperties : ISClusProperties
	{
		public abstract ClusProperty CreateItem(string name, object value);
		public abstract object SaveChanges(out object statusCode);
		public abstract IEnumerator GetEnumerator();
	}

	public abstract class ClusProperty : ISClusProperty
	{
		public abstract string Name { get; }
		public abstract object Value { get; set; }
	}
}
