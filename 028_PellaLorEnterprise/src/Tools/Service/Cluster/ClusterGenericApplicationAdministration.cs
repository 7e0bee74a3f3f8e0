/*
 * Describes a cluster resource of type "Generic Application" that launches an executable. Both
 * constructors set ResourceType, and the caller must set ApplicationExe and StartupDirectory
 * before CreateClusterResource, which checks them and then hands over to the base class.
 * ConfigureClusterResource writes the executable, the directory and the desktop flag as the
 * resource's private properties CommandLine, CurrentDirectory and InteractWithDesktop, then saves
 * them.
 */
using System;
using System.Collections.Specialized;
using Microsoft.COM.Cluster;

namespace PellaLor.Enterprise.Tools.Service.Cluster
{
   public class ClusterGenericApplicationAdministration : ClusterAdministrationBase
   {
      private string _applicationExe;
      private string _startupDirectory;
      /// <summary>
      /// The flag defaults to true and is stored as 1.
      /// </summary>
      private bool _desktopInteract = true;

      public ClusterGenericApplicationAdministration(string resourceName) : base(resourceName)
      {
         this.ResourceType = "Generic Application";  
      }
      public ClusterGenericApplicationAdministration(string resourceName, StringCollection dependencies) :base(resourceName, dependencies)
      {
         this.ResourceType = "Generic Application";  
      }
      #region Public Properties
      public string ApplicationExe
      {
         get
         {
            return _applicationExe;
         }
         set
         {
            this._applicationExe = value;
         }
      }
      public string StartupDirectory
      {
         get
         {
            return _startupDirectory;
         }
         set
         {
            _startupDirectory = value;
         }
      }
      public bool InteractWithDesktop
      {
         get
         {
            return _desktopInteract;
         }
         set
         {
            this._desktopInteract = value;
         }
      }
      #endregion

      #region Public Methods

      public override bool CreateClusterResource()
      {
         // Only null is rejected; empty strings pass through to the base class.
         if( this._applicationExe == null)
         {
            throw new Exception("Application Exe not given");
         }
         if ( this._startupDirectory == null)
         {
            throw new Exception("Application Startup directory not given");
         }
         return base.CreateClusterResource();
      }

      #endregion

      protected override void ConfigureClusterResource(ref ClusResource oClusterResource)
      {   
         // Add properties
         // Configure cluster properties
         ClusProperties properties = oClusterResource.PrivateProperties;
         
         properties.CreateItem("CommandLine", _applicationExe);
         properties.CreateItem("CurrentDirectory", _startupDirectory);
         properties.CreateItem("InteractWithDesktop", _desktopInteract ? 1 : 0);

         object ret = 0;
         // The result returned through ret is not examined.
         properties.SaveChanges(out ret);
      }
   }
}
