/*
 * Installs or removes an Outlook Web Access toolbar integration in the IIS instance that serves
 * Exchange, as a console application. ExecuteConsoleApplication reads the first argument as
 * install or uninstall, detects the Exchange and IIS versions, and dispatches the work. Exchange
 * 2000/2003 on IIS5 or IIS6 go through IntegrateISAPIToolbar, which copies native filter files
 * into a Program Files folder, registers them with IIS and COM+, and restarts IIS. Every other
 * supported combination goes through IntegrateASPNETToolbar, which adds or removes an HTTP module
 * entry in the OWA site's web.config and copies or deletes the module assembly in its bin folder.
 * Both methods locate sites through LocateWebsitePhysicalPath or
 * IIS5Configuration.LocateWebSiteEntry. They report failures by throwing, and
 * ExecuteConsoleApplication turns any exception into exit code 1.
 */
using System;
using System.Diagnostics;
using System.DirectoryServices;
using System.IO;
using System.Reflection;
using System.Security;
using System.Threading;
using System.Xml;
using Microsoft.Win32;

using PellaLor.Common;
using PellaLor.Common.IO;
using PellaLor.Common.IO.Compression;
using PellaLor.Common.Platform;
using PellaLor.Common.Platform.IIS.W3C;
using PellaLor.Common.Platform.Webserver;
using PellaLor.Common.Windows;
using Microsoft.COM.ComAdmin;
using PellaLor.Exchange.Platform.ComPlus;
using PellaLor.Exchange.Platform.Exchange.Server;
using PellaLor.Exchange.Toolbar.OWA.HttpModule;
using PellaLor.Exchange.Toolbar.OWA.ISAPI.Interop;
using PellaLor.Exchange.Toolbar.OWA.Platform.Server.Exchange;
using PellaLor.Exchange.Toolbar.OWA.Windows.Applications.OWAToolbarConfiguration;

namespace PellaLor.Exchange.Toolbar.OWA.Windows.Applications
{
  /// <summary>
  /// Plugs into ConsoleApplicationEntryPoint by overriding GetApplicationName,
  /// InitializeLanguageResources and ExecuteConsoleApplication; all integration work is done by
  /// static methods that share no instance state.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public class OWAToolbarRegistrationProvider : ConsoleApplicationEntryPoint
  {
    #region - Declarations -

    #region Constants

    /// <summary>
    /// Passed to the base constructor and also returned by GetApplicationName, so both report the
    /// same name.
    /// </summary>
    private const string APPLICATION_NAME = @"OWAToolbarRegistrationProvider";

    /// <summary>
    /// Value of the name attribute that marks this tool's module entry in web.config; it is
    /// compared ignoring case, both to skip adding a second entry on install and to find the entry
    /// to remove on uninstall.
    /// </summary>
    private const string HTTPMODULE_NAME = @"SEMOWAToolbarModule";

    #endregion Constants

        #region Fields

    /// <summary>
    /// When true, ExecuteConsoleApplication does nothing and returns 0; it can only be set by the
    /// internal constructor and is readonly afterwards.
    /// </summary>
    private readonly bool _isLinking = false;

        #endregion Fields
    #endregion - Declarations -

    #region - Constructors and Destructors -

    /// <summary>
    /// Default constructor
    /// </summary>
    public OWAToolbarRegistrationProvider() : base(APPLICATION_NAME)
    {
    }

    /// <summary>
    /// Constructor that runs the application immediately
    /// </summary>
    /// <param name="isLinking"></param>
    internal OWAToolbarRegistrationProvider(bool isLinking) : this()
    {
      // Any exception raised here, including one from Execute, is caught and dropped, so this
      // constructor completes whatever happens during the run.
      try
      {
        // Must be assigned before Execute, because ExecuteConsoleApplication reads it to decide
        // whether to do anything.
        this._isLinking = isLinking;
        int locallyUniqueID = this.LanguageID;
        // Fixes the language id to a constant value before the run starts.
        this.LanguageID = 0x809;
        string name = this.ApplicationName;
        string applicationType = this.ApplicationType.ToString();
        this.Started = true;
        // No arguments are passed, so unless _isLinking short-circuits first,
        // ExecuteConsoleApplication finds no action and reports the missing-parameter error.
        this.Execute(new string[0]);
      }
      catch (Exception)
      {
      }
    }

    #endregion - Contructors and Destructors -

    #region - Methods -

    #region Private Methods

    /// <summary>
    /// On install it first probes the IPC server and saves the IPC settings. For either action it
    /// then resolves the OWA site's physical folder from the Exchange version, loads its web.config
    /// and finds the module list for the application pool's pipeline mode. Install appends an entry
    /// and copies the module assembly into bin; uninstall removes the entry and the assembly. It
    /// returns 0 only on success and throws on every failure.
    /// </summary>
    private static int IntegrateASPNETToolbar(WebserverTypeEnum iisVersion, ExchangeServerVersionEnum exchangeServerVersion, IntegrationAction action)
    {
      ConsoleManager.WriteLine("Running ASPNET integration procedure");

      if (action == IntegrationAction.Install)
      {
        // The address and port come from stored configuration and are saved back unchanged,
        // together with whichever compression type is obtained below.
        string ipcAddress = PellaLor.Exchange.Toolbar.OWA.OWAToolbarConfiguration.GetOWAIpcTcpServerAddress();
        int ipcPort = PellaLor.Exchange.Toolbar.OWA.OWAToolbarConfiguration.GetOWAIpcTcpPortNumber();

        ConsoleManager.WriteLine("Testing communication with server");
        CompressionTypeEnum ipcComType;
        try
        {
          // Runs inside the try, so a failure here is handled like a failed connectivity check and
          // falls back to the configured compression type.
          OWAToolbarBootstrapper.EnsureAdministrationFactory();
          // A false result only prints a warning; installation continues and the compression type
          // reported through the out parameter is still saved.
          if (OWAToolbarConfigurationApplication.CheckAddress(ipcAddress, ipcPort, out ipcComType) == true)
          {
            ConsoleManager.WriteSuccessLine("Success");
          }
          else
          {
            ConsoleManager.WriteWarningLine("Failed");
          }
        }
        catch (Exception e)
        {
          ConsoleManager.WriteErrorLine("Failed: " + e.Message);
          ConsoleManager.WriteErrorLine(e.StackTrace);
          // The out value is not assigned when CheckAddress throws, so the compression type must
          // be set here before SaveSettings can use it.
          ipcComType = PellaLor.Exchange.Toolbar.OWA.OWAToolbarConfiguration.GetOWAIpcTcpCompressionType();
        }
        // Reached whether the check succeeded, failed or threw, so settings are always written on
        // install.
        OWAToolbarConfigurationApplication.SaveSettings(ipcAddress, ipcPort, ipcComType, true);
      }

      string websiteName;
      string physicalPath;
      // Maps the Exchange version to the IIS path of the OWA application: Default Web
      // Site/Exchange for 2000/2003, Default Web Site/owa for 2007/2010, and Exchange Back End/owa
      // first for 2013 and later.
      switch(exchangeServerVersion)
      {
        case ExchangeServerVersionEnum.Exchange2000:
        case ExchangeServerVersionEnum.Exchange2003:
          websiteName = @"Default Web Site/Exchange";
          physicalPath = OWAToolbarRegistrationProvider.LocateWebsitePhysicalPath(websiteName);
          break;
        case ExchangeServerVersionEnum.Exchange2007:
        case ExchangeServerVersionEnum.Exchange2010:
          websiteName = @"Default Web Site/owa";
          physicalPath = OWAToolbarRegistrationProvider.LocateWebsitePhysicalPath(websiteName);
          break;
        case ExchangeServerVersionEnum.Exchange2013:
          websiteName = @"Exchange Back End/owa";
          // Tries instance 2 and then instance 1 of the back-end site, then the same order on
          // Default Web Site/owa; the first non-empty path wins. For example, if neither back-end
          // instance yields a path but instance 2 of the default site does, websiteName ends as
          // Default Web Site/owa, and the application pool is then looked up on that site.
          physicalPath = OWAToolbarRegistrationProvider.LocateWebsitePhysicalPath(websiteName, 2);
          if (String.IsNullOrEmpty(physicalPath) == true)
          {
            physicalPath = OWAToolbarRegistrationProvider.LocateWebsitePhysicalPath(websiteName, 1);
            if (String.IsNullOrEmpty(physicalPath) == true)
            {
              // Fall back to the default website
              websiteName = @"Default Web Site/owa";
              physicalPath = OWAToolbarRegistrationProvider.LocateWebsitePhysicalPath(websiteName, 2);
              if (String.IsNullOrEmpty(physicalPath) == true)
              {
                physicalPath = OWAToolbarRegistrationProvider.LocateWebsitePhysicalPath(websiteName, 1);
              }
            }
          }
          break;
        case ExchangeServerVersionEnum.Exchange2016:
          websiteName = @"Exchange Back End/owa";
          // Same four-step search as the Exchange 2013 case.
          physicalPath = OWAToolbarRegistrationProvider.LocateWebsitePhysicalPath(websiteName, 2);
          if (String.IsNullOrEmpty(physicalPath) == true)
          {
            physicalPath = OWAToolbarRegistrationProvider.LocateWebsitePhysicalPath(websiteName, 1);
            if (String.IsNullOrEmpty(physicalPath) == true)
            {
              // Fall back to the default website
              websiteName = @"Default Web Site/owa";
              physicalPath = OWAToolbarRegistrationProvider.LocateWebsitePhysicalPath(websiteName, 2);
              if (String.IsNullOrEmpty(physicalPath) == true)
              {
                physicalPath = OWAToolbarRegistrationProvider.LocateWebsitePhysicalPath(websiteName, 1);
              }
            }
          }
          break;
        case ExchangeServerVersionEnum.Exchange2019:
          websiteName = @"Exchange Back End/owa";
          // Same four-step search as the Exchange 2013 case.
          physicalPath = OWAToolbarRegistrationProvider.LocateWebsitePhysicalPath(websiteName, 2);
          if (String.IsNullOrEmpty(physicalPath) == true)
          {
            physicalPath = OWAToolbarRegistrationProvider.LocateWebsitePhysicalPath(websiteName, 1);
            if (String.IsNullOrEmpty(physicalPath) == true)
            {
              // Fall back to the default website
              websiteName = @"Default Web Site/owa";
              physicalPath = OWAToolbarRegistrationProvider.LocateWebsitePhysicalPath(websiteName, 2);
              if (String.IsNullOrEmpty(physicalPath) == true)
              {
                physicalPath = OWAToolbarRegistrationProvider.LocateWebsitePhysicalPath(websiteName, 1);
              }
            }
          }
          break;
        default:
          // With an unrecognised version the path stays empty, which leads to the "Failed to
          // discover" exception with an empty site name.
          websiteName = string.Empty;
          physicalPath = string.Empty;
          break;
      }

      // Prepare changes to web.config file
      if (String.IsNullOrEmpty(physicalPath) == false)
      {
        // web.config is expected directly in the site's physical folder; if it is absent the
        // method throws before anything is changed.
        string sFilepath = Path.Combine(physicalPath, "web.config");
        if (FileHelper.FileExists(sFilepath) == true)
        {
          // Locate the application pool
          IISConfigurationBase iis = (IISConfigurationBase)(WebserverConfigurationFactory.Current.GetWebserverConfiguration(iisVersion));
          // The pool is looked up by websiteName, so websiteName must name the site whose path was
          // actually found above.
          String appPoolName = iis.GetAppPoolName(websiteName);
          if (String.IsNullOrEmpty(appPoolName) == false)
          {
            ConsoleManager.WriteLine("Found application pool: " + appPoolName);
            IISManagedPipelineModeEnum appPoolMode = iis.GetAppPoolMode(appPoolName);
            ConsoleManager.WriteLine("Found pipeline mode: " + Enum.GetName(typeof(IISManagedPipelineModeEnum), appPoolMode));
            string moduleLocation;
            string moduleLocationLocation;
            // The pipeline mode selects where the module list lives: Classic uses
            // system.web/httpModules and Integrated uses system.webServer/modules. Each mode also
            // has a variant nested under a location element, which is tried when the top-level
            // section is missing; any other mode throws.
            switch (appPoolMode)
            {
              case IISManagedPipelineModeEnum.Classic: moduleLocation = "/configuration/system.web/httpModules"; moduleLocationLocation = "/configuration/location/system.web/httpModules"; break;
              case IISManagedPipelineModeEnum.Integrated: moduleLocation = "/configuration/system.webServer/modules"; moduleLocationLocation = "/configuration/location/system.webServer/modules"; break;
              default: throw new Exception(String.Format("Failed to acquire mode of application pool named {0}", appPoolName));
            }

            XmlElement found = null;

            // Load web.config
            XmlDocument doc = new XmlDocument();
            // With no resolver, loading does not fetch external resources referenced by the
            // document.
            doc.XmlResolver = null;
            ConsoleManager.WriteLine("Loading \"" + sFilepath + "\"");
            doc.Load(sFilepath);

            // SelectSingleNode returns only the first match, so with several location elements
            // only the first one's list is used.
            XmlElement listElement = doc.SelectSingleNode(moduleLocation) as XmlElement;
            if (listElement == null)
            {
              listElement = doc.SelectSingleNode(moduleLocationLocation) as XmlElement;
            }

            if (listElement == null)
            {
              throw new System.Exception("IntegrateASPNETToolbar() ; Failed to read Modules section in web.config");
            }

            // Skips non-element children such as comments and stops at the first element whose
            // name attribute equals HTTPMODULE_NAME.
            foreach (XmlNode node in listElement.ChildNodes)
            {
              if (node is XmlElement)
              {
                XmlElement element = node as XmlElement;
                foreach (XmlAttribute attr in element.Attributes)
                {
                  if (Functions.StringCompareIgnoreCase(attr.Name, "name"))
                  {
                    if (Functions.StringCompareIgnoreCase(attr.Value, HTTPMODULE_NAME))
                    {
                      found = element;
                      break;
                    }
                  }
                }
              }
              // The inner break only leaves the attribute loop; this check is what ends the scan
              // of the children.
              if (found != null)
              {
                break;
              }
            }

            // The assembly that holds the module type is the file copied into bin on install and
            // deleted from bin on uninstall.
            Type httpModuleType = typeof(OWAIntegratorHttpModule);
            FileInfo fiOrigin = new FileInfo(httpModuleType.Assembly.Location);
            
            // An install that finds an entry already present does nothing further: it copies no
            // file, does not save the document and prints no success line.
            if (action == IntegrationAction.Install && found == null )
            {
              DirectoryHelper.DirectoryEnsureExists(Path.Combine(physicalPath, "bin"));
              // web.config is changed only after the copy succeeds; a failed copy throws and
              // leaves the file untouched.
              if (FileHelper.FileCopy(fiOrigin.FullName, Path.Combine(physicalPath, "bin\\" + fiOrigin.Name)) == true)
              {
                ConsoleManager.WriteLine("Copied \"" + fiOrigin.FullName + "\" to \"" + Path.Combine(physicalPath, "bin\\" + fiOrigin.Name) + "\"");

                // Produces the form "Namespace.Type, AssemblyName" without version details, which
                // names the assembly copied into the site's bin folder.
                String typeName = httpModuleType.FullName + ", " + httpModuleType.Assembly.GetName().Name;

                // Add entry
                ConsoleManager.WriteLine("Adding HttpModule entry");
                // Builds an element of the form add name="..." type="..." and appends it as the
                // last child of the module list.
                XmlElement newElement = doc.CreateElement("add");
                XmlAttribute nameAttribute = doc.CreateAttribute("name");
                XmlAttribute typeAttribute = doc.CreateAttribute("type");
                nameAttribute.Value = HTTPMODULE_NAME;
                typeAttribute.Value = typeName;
                newElement.Attributes.Append(nameAttribute);
                newElement.Attributes.Append(typeAttribute);
                listElement.AppendChild(newElement);

                // Save
                doc.Save(sFilepath);
                ConsoleManager.WriteSuccessLine("OWA Toolbar successfully installed");
              }
              else
              {
                throw new System.Exception("Failed to copy \"" + fiOrigin.FullName + "\" to \"" + Path.Combine(physicalPath, "bin\\" + fiOrigin.Name) + "\"");
              }
            }
            // Uninstall
            else if (action == IntegrationAction.Uninstall)
            {
              // Use removed node
              if (found != null && found.ParentNode != null)
              {
                // If no entry was found, nothing is removed, but the document is still saved and
                // the assembly still deleted.
                found.ParentNode.RemoveChild(found);
              }
              
              // Save
              doc.Save(sFilepath);

              FileHelper.FileDelete(Path.Combine(physicalPath, "bin\\" + fiOrigin.Name));
              // Counts files only, so bin is removed only when no files are left in it, and other
              // content in bin is kept.
              if (Directory.GetFiles(Path.Combine(physicalPath, "bin")).Length == 0)
              {
                DirectoryHelper.DirectoryDelete(Path.Combine(physicalPath, "bin"));
              }

              ConsoleManager.WriteSuccessLine("OWA Toolbar successfully uninstalled");
            }
          }
          else
          {
            throw new System.Exception(string.Format("Failed to acquire name of application pool for website {0}", websiteName));
          }
        }
        else
        {
          throw new System.Exception("IntegrateASPNETToolbar() ; web.config not on expected location \"" + sFilepath + "\"");
        }
      }
      else
      {
        throw new System.Exception("IntegrateASPNETToolbar() ; Failed to discover " + websiteName + " website");
      }

      // Reached only on success; every failure leaves by an exception, which
      // ExecuteConsoleApplication turns into exit code 1.
      return 0;
    }

    /// <summary>
    /// Handles only Exchange 2000/2003; any other version throws before anything is changed. It
    /// finds the Exchange and ExchWeb/bin metabase entries and walks up to the web server and web
    /// service entries. Install recreates the Program Files folder and copies the filter and
    /// interop files into it. Both actions then remove any existing registration, so a repeated
    /// install replaces the earlier one. Install registers everything again and restarts IIS;
    /// uninstall restarts IIS and deletes the folder.
    /// </summary>
    private static int IntegrateISAPIToolbar(WebserverTypeEnum iisVersion, ExchangeServerVersionEnum exchangeServerVersion, IntegrationAction action, String x86ISAPIFilterPath, String x64ISAPIFilterPath)
    {
      ConsoleManager.WriteLine("Running ISAPI integration procecure");
      
      // Get the IIS configuration to work with
      IIISConfiguration iis = (IIISConfiguration)(WebserverConfigurationFactory.Current.GetWebserverConfiguration(iisVersion));
      // These metabase entries are disposed in the finally block whether the method succeeds or
      // throws.
      DirectoryEntry webserverEntry = null;
      DirectoryEntry filterNode = null;
      DirectoryEntry webServiceEntry = null;
      DirectoryEntry webSite = null;
      DirectoryEntry webSiteEntryBin = null;
      String webSiteAppPoolName = null;
      

      try
      {
        // W3C vs NS branching
        String websiteName;
        switch (exchangeServerVersion)
        {
          case ExchangeServerVersionEnum.Exchange2000:
          case ExchangeServerVersionEnum.Exchange2003:
            websiteName = @"Exchange";
            webSite = IIS5Configuration.LocateWebSiteEntry(websiteName);
            if (webSite != null)
            {
              webSiteAppPoolName = iis.GetAppPoolName(websiteName);
              // The bin entry under ExchWeb receives the extension mapping and the execute
              // permission on IIS6.
              webSiteEntryBin = IIS5Configuration.LocateWebSiteEntry(IIS5Configuration.LocateWebSiteEntry(@"ExchWeb"), @"bin");
              webserverEntry = webSite.Parent;
              // Climbs from the site to its nearest IIsWebServer ancestor; the filter list is read
              // from that entry, and the web service extension is set on the IIsWebService entry
              // found above it.
              while (webserverEntry.SchemaClassName != @"IIsWebServer")
              {
                webserverEntry = webserverEntry.Parent;
              }
              webServiceEntry = webserverEntry.Parent;
              while (webServiceEntry.SchemaClassName != @"IIsWebService")
              {
                webServiceEntry = webServiceEntry.Parent;
              }
            }
            break;
          default:
            throw new System.Exception("IntegrateISAPIToolbar ; Unable to integrate ISAPI filter on Exchange2007/Exchange2010");
        }

        // The checks run in this order, so the message names the first entry that could not be
        // acquired.
        if (webSite == null)
        {
          throw new System.Exception("Failed to acquire \"" + websiteName + "\" website");
        }
        else if (String.IsNullOrEmpty(webSiteAppPoolName))
        {
          throw new System.Exception("Failed to acquire application pool of \"" + websiteName + "\" website");
        }
        else if (webSiteEntryBin == null)
        {
          throw new System.Exception("Failed to acquire \"ExchWeb\\bin\" website");
        }
        else if (webserverEntry == null)
        {
          throw new System.Exception("Failed to acquire webserver entry");
        }
        else if (webServiceEntry == null)
        {
          throw new System.Exception("Failed to acquire webservice entry");
        }

        // Locate installation paths
        String baseFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"PellaLor Exchange Module OWA Toolbar\bin");
        // The filter is always stored under this fixed name, and the same path is used to register
        // and remove it, so uninstall needs no source paths.
        String isapiFilterDllPath = Path.Combine(baseFolder, "PellaLor.Exchange.Toolbar.OWA.ISAPI.dll");
        // The x64 file is chosen only when the process runs in 64-bit mode and the pool does not
        // run 32-bit applications; for example, a 64-bit process with a 32-bit-enabled pool gets
        // the x86 file. On uninstall both paths are empty, but the chosen path is used only when
        // copying during install.
        String isapiFilterSourceDllPath = (EnvironmentEx.Is64BitMode == true && iis.Is32BitAppOnWin64(webSiteAppPoolName) == false) ? x64ISAPIFilterPath : x86ISAPIFilterPath;
        

        // Approach install
        if (action == IntegrationAction.Install)
        {
          // Ensure installation directory
          DirectoryHelper.DirectoryDelete(baseFolder);
          // Deleting first clears files left by an earlier install before the new copies are made.
          DirectoryHelper.DirectoryEnsureExists(baseFolder);

          // Copy files into place
          FileInfo fiComDllPath = new FileInfo(typeof(ISAPIOWAInteraction).Assembly.Location);
          // The filter is copied before the interop assembly; if either copy fails the method
          // throws before any IIS registration is touched.
          if (FileHelper.FileCopy(isapiFilterSourceDllPath, isapiFilterDllPath) == false)
          {
            throw new System.Exception(string.Format("IntegrateISAPIToolbar ; Unable to copy {0} to {1}", isapiFilterSourceDllPath, isapiFilterDllPath));
          }
          if (FileHelper.FileCopy(fiComDllPath.FullName, Path.Combine(baseFolder, fiComDllPath.Name)) == false)
          {
            throw new System.Exception(string.Format("IntegrateISAPIToolbar ; Unable to copy {0} to {1}", fiComDllPath.FullName, Path.Combine(baseFolder, fiComDllPath.Name)));
          }

          // The folder's access list is applied after both files are in place.
          iis.EnsureISAPIDirectoryACL(baseFolder);
          
        }

        // Approach uninstall/install
        if (action == IntegrationAction.Uninstall || action == IntegrationAction.Install)
        {
          // Uninstall existing ISAPI filter if present
          ConsoleManager.WriteLine("Uninstalling ISAPI filter");
          // Install always passes through this block, so filterNode is set before AddISAPIFilter
          // uses it below.
          filterNode = iis.GetISAPIFiltersNode(webserverEntry);
          iis.RemoveISAPIFilter(filterNode, "SEMOWAISAPI");
          if (iisVersion == WebserverTypeEnum.IIS6)
          {
            // If IIS6 uninstall mappings
            ConsoleManager.WriteLine("Uninstalling ISAPI extension");
            // These IIS6 steps undo the mapping, execute permission and web service extension that
            // the install branch adds.
            iis.RemoveISAPIExtension(webSiteEntryBin, ExchangeServerContext.COMMAND_PROCESSOR_FILEEXT, isapiFilterDllPath);

            // Configure Execute permissions
            ConsoleManager.WriteLine("Removing execute permissions");
            iis.SetAccessExecute(webSiteEntryBin, false);

            // Uninstall Web service extension entry
            ConsoleManager.WriteLine("Uninstalling Web Service extension");
            iis.RemoveWebServiceExtension(webServiceEntry, "PellaLor Exchange Module OWA Toolbar", isapiFilterDllPath, "SEMOWA");
          }

          if (iisVersion == WebserverTypeEnum.IIS6)
          {
            // Uninstall COM+ application
            ConsoleManager.WriteLine("Uninstalling COM+ component");
            // The component file is the file name of the assembly containing this class, resolved
            // inside baseFolder.
            ComPlusHelper.UnRegisterComPlusComponent(Path.Combine(baseFolder, Path.GetFileName(Assembly.GetExecutingAssembly().Location)));
          }
        }

        // Approach install
        if (action == IntegrationAction.Install)
        {
          // Install ISAPI filter
          ConsoleManager.WriteLine("Installing ISAPI filter");
          iis.AddISAPIFilter(filterNode, "SEMOWAISAPI", isapiFilterDllPath);
          if (iisVersion == WebserverTypeEnum.IIS6)
          {
            // If IIS6 install mappings
            ConsoleManager.WriteLine("Installing ISAPI extension");
            iis.AddISAPIExtension(webSiteEntryBin, ExchangeServerContext.COMMAND_PROCESSOR_FILEEXT, isapiFilterDllPath);

            // Configure Execute permissions
            ConsoleManager.WriteLine("Configuring execute permissions");
            iis.SetAccessExecute(webSiteEntryBin, true);

            // Install Web service extension entry
            ConsoleManager.WriteLine("Installing Web Service extension");
            iis.AddWebServiceExtension(webServiceEntry, "PellaLor Exchange Module OWA Toolbar", isapiFilterDllPath, "SEMOWA");
          }

          if (iisVersion == WebserverTypeEnum.IIS6)
          {
            // Install COM+ application
            ConsoleManager.WriteLine("Installing COM+ component");
            ComPlusHelper.RegisterComPlusComponent(Path.Combine(baseFolder, Path.GetFileName(Assembly.GetExecutingAssembly().Location)));


            // When configured, the COM+ application is given an account from configuration; a
            // failure to read the credentials or to set the identity is only logged, and install
            // still reports success.
            if (PellaLor.Exchange.Toolbar.OWA.OWAToolbarConfiguration.COMUseSEMAccount == true)
            {
              string username;
              string domain;
              SecureString password;
              if (PellaLor.Exchange.Toolbar.OWA.OWAToolbarConfiguration.GetCOMUserAccountDetails(out username, out domain, out password) == true)
              {
                // SetIdentity takes a plain string, so the SecureString is converted to one here.
                if (ComPlusHelper.SetIdentity("PellaLor Exchange Module OWA Toolbar", username, domain, Conversion.ConvertToUnsecureString(password)) == false)
                {
                  ConsoleManager.WriteErrorLine("Failed to set identity on COM+ object");
                }
              }
              else
              {
                ConsoleManager.WriteErrorLine("Failed to get user credentials for COM+ object");
              }
            }
          }

          // Restart IIS
          ConsoleManager.WriteLine("Restarting IIS");
          // A failed restart is only a warning; installation is still reported as completed.
          if (iis.RestartIIS() == false)
          {
            ConsoleManager.WriteWarningLine("Failed to restart IIS");
          }

          // Done
          ConsoleManager.WriteSuccessLine("Installation completed successfully");
        }
        // Approach uninstall
        else if (action == IntegrationAction.Uninstall)
        {
          // Restart IIS
          ConsoleManager.WriteLine("Restarting IIS");
          // IIS is restarted before the install folder holding the just-unregistered filter is
          // deleted.
          if (iis.RestartIIS() == false)
          {
            ConsoleManager.WriteWarningLine("Failed to restart IIS");
          }

          ConsoleManager.WriteLine("Deleting install directory");
          DirectoryHelper.DirectoryDelete(baseFolder);

          ConsoleManager.WriteSuccessLine("Uninstall completed successfully");
        }
      }
      finally
      {
        // Cleanup
        if (webSiteEntryBin != null)
        {
          // Cleanup runs on both success and exception paths, and each entry is disposed only if
          // it was acquired.
          webSiteEntryBin.Dispose();
          webSiteEntryBin = null;
        }
        if (filterNode != null)
        {
          filterNode.Dispose();
          filterNode = null;
        }
        if (webserverEntry != null)
        {
          webserverEntry.Dispose();
          webserverEntry = null;
        }
        if (webServiceEntry != null)
        {
          webServiceEntry.Dispose();
          webServiceEntry = null;
        }
      }
      return 0;
    }

    #endregion Private Methods

        #region Protected Methods

    # region ConsoleApplicationEntryPoint

    /// <summary>
    /// Gets the name of the application printed in the console window
    /// </summary>
    /// <returns>Name of the application printed in the console window</returns>
    protected override String GetApplicationName()
    {
      return APPLICATION_NAME;
    }

    /// <summary>
    /// Initialize language libraries used during application execution
    /// </summary>
    protected override void InitializeLanguageResources()
    {
    }

    /// <summary>
    /// Execute the console application
    /// </summary>
    /// <param name="args">Parameters passed to the application</param>
    /// <returns>Return code</returns>
    protected override Int32 ExecuteConsoleApplication(String[] args)
    {
      // Only the first argument picks the action. The comparison is exact and case-sensitive, so
      // "-I" or "Install" leaves the action Unknown and leads to an error. Exceptions become a
      // message plus a fixed hint line and exit code 1.
      if (this._isLinking == false)
      {
        try
        {
          IntegrationAction action = IntegrationAction.Unknown;
          if (args.Length > 0)
          {

            if (args[0] == @"i" || 
                args[0] == @"-i" || 
                args[0] == @"install" || 
                args[0] == @"-install")
            {
              ConsoleManager.WriteLine("Running installation procedure");
              action = OWAToolbarRegistrationProvider.IntegrationAction.Install;
            }
            else if (args[0] == @"u" || 
                     args[0] == @"-u" || 
                     args[0] == @"uninstall" || 
                     args[0] == @"-uninstall")
            {
              ConsoleManager.WriteLine("Running uninstallation procedure");
              action = OWAToolbarRegistrationProvider.IntegrationAction.Uninstall;
            }
          }

          if (action == IntegrationAction.Unknown)
          {
            throw new System.Exception("Missing parameter - need either 'i' or 'u'");
          }

          // Let's analyze the context we're running in
          SimpleServerDirectory esd = new SimpleServerDirectory();
          // Both versions are detected at run time rather than taken from the arguments.
          ExchangeServerVersionEnum exchangeServerVersion = esd.GetExchangeServerVersionUsingSimpleCheck();
          WebserverTypeEnum iisVersion = IISConfigurationBase.GetIISVersionNumber();
          ConsoleManager.WriteLine("Found Exchange Server version: " + Enum.GetName(typeof(ExchangeServerVersionEnum), exchangeServerVersion));
          ConsoleManager.WriteLine("Found IIS version: " + Enum.GetName(typeof(WebserverTypeEnum), iisVersion));
          switch (exchangeServerVersion)
          {
            case ExchangeServerVersionEnum.Exchange2000:
            case ExchangeServerVersionEnum.Exchange2003:

              String isapiFilter86Path = String.Empty;
              String isapiFilter64Path = String.Empty;

              if (action == IntegrationAction.Install)
              {
                // Install on Exchange 2000/2003 needs exactly three arguments: the action, the x86
                // filter path and the x64 filter path, for example "i C:\x86\f.dll C:\x64\f.dll".
                // Uninstall ignores any extra arguments and passes empty paths.
                if (args.Length != 3)
                {
                  throw new System.Exception("Missing parameters - need paths to x86 and x64 versions of ISAPI filter");
                }

                isapiFilter86Path = args[1]; // x32 binary
                isapiFilter64Path = args[2]; // x64 binary
              }

              // IIS5 and IIS6 take the ISAPI route; IIS7, IIS8 and IIS10 take the ASP.NET module
              // route even on Exchange 2000/2003, which then targets Default Web Site/Exchange.
              switch (iisVersion)
              {
                case WebserverTypeEnum.IIS5:
                  return IntegrateISAPIToolbar(iisVersion, exchangeServerVersion, action, isapiFilter86Path, isapiFilter64Path);
                case WebserverTypeEnum.IIS6:
                  return IntegrateISAPIToolbar(iisVersion, exchangeServerVersion, action, isapiFilter86Path, isapiFilter64Path);
                case WebserverTypeEnum.IIS7:
                case WebserverTypeEnum.IIS8:
                case WebserverTypeEnum.IIS10:
                  return IntegrateASPNETToolbar(iisVersion, exchangeServerVersion, action);
                default:
                  throw new System.Exception("Failed to acquire IIS version");
              }
            case ExchangeServerVersionEnum.Exchange2007:
            case ExchangeServerVersionEnum.Exchange2010:
            case ExchangeServerVersionEnum.Exchange2013:
            case ExchangeServerVersionEnum.Exchange2016:
            case ExchangeServerVersionEnum.Exchange2019:
              // Both IIS6 and IIS7 or later lead to the ASP.NET module route; any other IIS
              // version throws.
              if (iisVersion == WebserverTypeEnum.IIS6)
              {
                return IntegrateASPNETToolbar(iisVersion, exchangeServerVersion, action);
              }
              else if (iisVersion == WebserverTypeEnum.IIS7 || iisVersion == WebserverTypeEnum.IIS8 || iisVersion == WebserverTypeEnum.IIS10)
              {
                return IntegrateASPNETToolbar(iisVersion, exchangeServerVersion, action);
              }
              else
              {
                throw new System.Exception("Failed to acquire IIS6/IIS7/IIS8/IIS10 instance on Exchange2007/Exchange2010/Exchange2013/Exchange2016/Exchange2019");
              }
          }
        }
        catch (Exception e)
        {
          ConsoleManager.WriteErrorLine(e.Message);
          ConsoleManager.WriteLine("Please ensure that the Event Log application is closed, and repeat the operation");
          return 1;
        }
        finally
        {
          // The two-second pause runs after both success and failure, before the return value
          // reaches the caller.
          Thread.Sleep(2000);
        }

      }
      // Reached when _isLinking is true or when the detected Exchange version matches none of the
      // cases above.
      return 0;
    }

        #endregion  ConsoleApplicationEntryPoint

        #endregion Protected Methods

    #region Internal Methods

    /// <summary>
    /// Locate physical path of website with given name
    /// </summary>
    /// <param name="websiteName">Name of website to locate</param>
    /// <returns>Physical path of website</returns>
    internal static String LocateWebsitePhysicalPath(String websiteName)
    {
      // Uses instance 1, the same instance tried last in the Exchange 2013+ search.
      return LocateWebsitePhysicalPath(websiteName, 1);
    }

    /// <summary>
    /// Locate physical path of multiple instance of a website with given name
    /// </summary>
    /// <param name="websiteName">Name of website to locate</param>
    /// <param name="instanceNumber">Required instance number to locate</param>
    /// <returns>Physical path of website</returns>
    internal static String LocateWebsitePhysicalPath(String websiteName, Int32 instanceNumber)
    {
      // Returns the first value of the entry's Path property, or an empty string when no entry is
      // found. A Path value that is not a string becomes null through the as cast, so callers test
      // the result with IsNullOrEmpty.
      DirectoryEntry website = null;
      try
      {
        website = IIS5Configuration.LocateWebSiteEntry(websiteName, instanceNumber);
        if (website != null)
        {
          // The finally block still disposes the entry after this return.
          return website.Properties["Path"][0] as String;
        }
      }
      finally
      {
        if (website != null)
        {
          website.Dispose();
          website = null;
        }
      }
      return String.Empty;
    }

    #endregion Internal Methods

    #endregion - Methods -
    
    #region - Enum -

    /// <summary>
    /// What kind of action do we want
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    private enum IntegrationAction
    {
      /// <summary>
      /// The default value, meaning no recognised argument; ExecuteConsoleApplication throws when
      /// the action is still Unknown.
      /// </summary>
      Unknown = 0,
      Install = 1,
      Uninstall = 2
    }

    #endregion - Enums -
  }
}
