/*
 * Sets up a "Generic Application" cluster resource. The caller supplies the executable, startup
 * directory and a desktop-interaction flag, then calls CreateClusterResource, which checks the two
 * paths before handing off to the base class. ConfigureClusterResource writes the three values
 * into the resource's private properties and saves them.
 */
using System;
using System.Collections.Specialized;
using System.ServiceProcess;
using Microsoft.COM.Cluster;

namespace PellaLor.Enterprise.Tools.Service.Cluster
{
	public class ClusterGenericApplicationAdministration : ClusterAdministrationBase
   {

		#region Constructors ***********************************************

		public ClusterGenericApplicationAdministration(string resourceName)
			: base(resourceName)
      {
			ResourceType = "Generic Application";
		}

		public ClusterGenericApplicationAdministration(string resourceName, 
			StringCollection dependencies) : base(resourceName, dependencies)
      {
			ResourceType = "Generic Application";
      }

    #endregion Constructors

    private string _applicationExe;
		private string _startupDirectory;
		/// <summary>
		/// Defaults to true, so the application may interact with the desktop unless this is
		/// cleared before configuration.
		/// </summary>
		private bool _desktopInteract = true;
		#region Public Members *********************************************

      public string ApplicationExe 
      {
          get { return _applicationExe; }
          set { _applicationExe = value; }
      }

      public string StartupDirectory 
      {
          get { return _startupDirectory; }
          set { _startupDirectory = value; }
      }

      public bool InteractWithDesktop 
      {
          get { return _desktopInteract; }
          set { _desktopInteract = value; }
      }

      public override bool CreateClusterResource()
      {
          // Only null is rejected, so an empty string passes both checks, and no cluster work
          // starts when either value is missing.
          if (_applicationExe == null)
          {
              throw new Exception("Application Exe not given");
          }

          if (_startupDirectory == null)
          {
              throw new Exception("Application Startup directory not given");
          }

          return base.CreateClusterResource();
      }

      protected override void ConfigureClusterResource(ref ClusResource oClusterResource)
      {
          ClusProperties iProperties = oClusterResource.PrivateProperties;
          iProperties.CreateItem("CommandLine", _applicationExe);
          iProperties.CreateItem("CurrentDirectory", _startupDirectory);
          // The flag is written as the integer 1 or 0, not as a bool.
          iProperties.CreateItem("InteractWithDesktop", (_desktopInteract) ? 1 : 0);

          Object oObject = 0;
          // The value returned through the out argument is not read afterward.
          iProperties.SaveChanges(out oObject);
      }
		#endregion
	}
}
