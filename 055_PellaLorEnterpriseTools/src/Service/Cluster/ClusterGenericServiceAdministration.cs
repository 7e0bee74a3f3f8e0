/*
 * Wraps a cluster resource of the fixed type "Generic Service". Both constructors pass that type
 * name to the base. CreateClusterResource requires a service name before handing off to the base
 * creation, and the base then calls ConfigureClusterResource to store that name on the new
 * resource.
 */
using System;
using System.Collections.Specialized;

using Microsoft.COM.Cluster;

namespace PellaLor.Enterprise.Tools.Service.Cluster
{
	/// <summary>
	/// This class provides the concept for comunicating with
	/// a cluster resource of type 'Generic Service'.
	/// </summary>
	public class ClusterGenericServiceAdministration : ClusterAdministrationBase
	{
		protected string _serviceName;

		public ClusterGenericServiceAdministration(string resourceName)
			: base(resourceName, "Generic Service")
		{
		}

		public ClusterGenericServiceAdministration(string resourceName, StringCollection dependencies)
			: base(resourceName, "Generic Service", dependencies)
		{
		}

		public string ServiceName
		{
			get
			{
				return _serviceName;
			}

			set
			{
				_serviceName = value;
			}
		}

		public override bool CreateClusterResource()
		{
			// An unset service name fails here with an exception, before any cluster connection is
			// opened.
			if (_serviceName == null)
				throw new Exception("Service Name not given");

			return base.CreateClusterResource();
		}

		protected override void ConfigureClusterResource(ref ClusResource oClusterResource)
		{
			// ServiceName is written as a private property and saved with its own SaveChanges
			// call, after the base has already saved the common properties.
			ClusProperties oP = ((ISClusResource)oClusterResource).PrivateProperties;
			((ISClusProperties)oP).CreateItem("ServiceName", _serviceName);
			object retValue = 0;
			((ISClusProperties)oP).SaveChanges(out retValue);
		}
	}
}
