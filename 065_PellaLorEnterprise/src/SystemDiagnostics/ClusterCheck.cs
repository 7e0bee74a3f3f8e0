using System;
using Microsoft.Win32;
using System.Diagnostics;
using PellaLor.Enterprise.Resources;

namespace PellaLor.Enterprise.SystemDiagnostics
{
	using Environment = System.Environment;

    /// <summary>
    /// Help to determine if the server is a cluster
    /// </summary>
  public class ClusterCheck
  {
    public ClusterCheck()
    {
    }

    #region Variables
    /// <summary>
    /// -1 means the state is not yet checked or the check failed. Any other value is the helper's
    /// exit code, read as bit flags.
    /// </summary>
    private int _clusterCheckState = -1; // result of the cluster check
    private string _extractDir = null; // folder the embedded engine is extracted to
    #endregion

    #region Properties
    /// <summary>
    /// Property shows if the machine running the Diagnostics is Cluster or not
    /// </summary>
    public bool IsCluster
    {
      get
      {
        bool returnValue = false;
        // A failed check leaves -1, so the next property read runs the helper again instead of
        // caching the failure.
        if (_clusterCheckState == -1)
        {
            _clusterCheckState = GetClusterState();
        }

        // The -1 test is required because -1 has every bit set and would report all three flags
        // true. Bit 2 marks a cluster. Exit code 6 sets this and IsActiveNode but not
        // PellaLorClusterActive.
        if ((_clusterCheckState != -1) && ((_clusterCheckState & 2) == 2))
        {
            returnValue = true;
        }

        return returnValue;
      }
    }

    /// <summary>
    /// Property shows if the PellaLor Clustering services are installed and running
    /// </summary>
    public bool PellaLorClusterActive
    {
        get
        {
            bool returnValue = false;
            if (_clusterCheckState == -1)
            {
                _clusterCheckState = GetClusterState();
            }

            // Bit 1 marks the clustering service as installed and running.
            if ((_clusterCheckState != -1) && ((_clusterCheckState & 1) == 1))
            {
                returnValue = true;
            }

            return returnValue;
        }
    }

    /// <summary>
    /// Property shows if the server is an active node in a cluster (no matter if it is the active or the backup node)
    /// </summary>
    public bool IsActiveNode
    {
      get
      {
        bool returnValue = false;
        if (_clusterCheckState == -1)
        {
            _clusterCheckState = GetClusterState();
        }

        // Bit 4 marks an active node.
        if ((_clusterCheckState != -1) && ((_clusterCheckState & 4) == 4))
        {
            returnValue = true;
        }

        return returnValue;
      }
    }

    #endregion

    #region Methods
    private int GetClusterState()
    {
        _clusterCheckState = -1;

        try
        {
            if (ExtractResources())
            {
                string tempdir = ExtractDirectory;
                // This file name must match the one ExtractResources writes into the same
                // ExtractDirectory.
                string sfOOPEnginefilename = "\"" + tempdir + "SEMUpgrade-CF35351B-C70A-4a8c-B8F2-BBB28D46D66C.exe" + "\"";
                Process process = new Process();
                process.EnableRaisingEvents = false;
                process.StartInfo.FileName = sfOOPEnginefilename;
                process.StartInfo.Arguments = "/cluster:checkstate";
                process.Start();
                // The counter drops once per 500 ms sleep, so the wait lasts up to 60000 × 0.5 s,
                // about 8.3 hours. If the helper is still running after that, the state stays -1.
                int timelimit = 60000;
                while ((!process.HasExited) && (--timelimit > 0))
                    System.Threading.Thread.Sleep(500);
                if (process.HasExited)
                    _clusterCheckState = process.ExitCode;
            }
        }
        catch (Exception)
        {
            // Any failure, including a failed start, makes all three properties report false.
            _clusterCheckState = -1;
        }
        return _clusterCheckState;
    }

    /// <summary>
    /// Extracts the embedded engine, its config and dlls to the temp folder.
    /// </summary>
    /// <returns>True means it is successful of the extract process.</returns>
    private bool ExtractResources()
    {
        bool result = true;
        try
        {
            string tempdir = ExtractDirectory;
            string sfOOPEnginefilename = "\"" + tempdir + "SEMUpgrade-CF35351B-C70A-4a8c-B8F2-BBB28D46D66C.exe" + "\"";
            // The config name is the exe name plus ".config", which is the name the .NET runtime
            // looks for beside an executable.
            string sfOOPEngineConfigfilename = "\"" + tempdir + "SEMUpgrade-CF35351B-C70A-4a8c-B8F2-BBB28D46D66C.exe.config" + "\"";
            string sfProcessdll = "\"" + tempdir + "SFProcess.dll" + "\"";
            string clusterDll = "\"" + tempdir + "Microsoft.COM.Cluster.dll" + "\"";
            // The engine and its config are shared by both paths. Only SFProcess.dll and
            // Microsoft.COM.Cluster.dll differ between x64 and x86.
            if (Is64Bit)
            {
                // The && chain stops at the first extraction that fails and returns false.
                result = (ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.SystemDiagnostics.Resources.sfOOPEngine.exe", sfOOPEnginefilename, System.Reflection.Assembly.GetExecutingAssembly()) &&
                          ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.SystemDiagnostics.Resources.sfOOPEngine.exe.config", sfOOPEngineConfigfilename, System.Reflection.Assembly.GetExecutingAssembly()) &&
                          ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.SystemDiagnostics.Resources.x64.SFProcess.dll", sfProcessdll, System.Reflection.Assembly.GetExecutingAssembly()) &&
                          ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.SystemDiagnostics.Resources.x64.Microsoft.COM.Cluster.dll", clusterDll, System.Reflection.Assembly.GetExecutingAssembly()) );
            }
            else 
            {
                result = (ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.SystemDiagnostics.Resources.sfOOPEngine.exe", sfOOPEnginefilename, System.Reflection.Assembly.GetExecutingAssembly()) &&
                          ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.SystemDiagnostics.Resources.sfOOPEngine.exe.config", sfOOPEngineConfigfilename, System.Reflection.Assembly.GetExecutingAssembly()) &&
                          ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.SystemDiagnostics.Resources.x86.SFProcess.dll", sfProcessdll, System.Reflection.Assembly.GetExecutingAssembly()) &&
                          ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.SystemDiagnostics.Resources.x86.Microsoft.COM.Cluster.dll", clusterDll, System.Reflection.Assembly.GetExecutingAssembly()) );
            }
        }
        catch(Exception)
        {
            result = false;
        }
        return result;
    }

    private string ExtractDirectory
    {
        get
        {
            if (_extractDir == null)
            {
                // A random folder under TEMP is made once per instance and reused, so both methods
                // see the same path. The trailing backslash lets file names be appended directly.
                string dir = Environment.GetEnvironmentVariable("TEMP") + '\\' + System.IO.Path.GetRandomFileName() + '\\';
                System.IO.Directory.CreateDirectory(dir);
                _extractDir = dir;
            }
            return _extractDir;
        }
    }

    private bool Is64Bit
    {
        get
        {
            bool result = false;
            // Bitness comes from the product's registry setting, not from the operating system. A
            // missing key or value selects the x86 files.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\PellaLor\Enterprise\Settings");
            if(key != null)
            {
                result = Convert.ToBoolean(key.GetValue("Is64Bit", false));
                key.Close();
                key = null;
            }
            return result;
        }
    }
    #endregion
  }
}
