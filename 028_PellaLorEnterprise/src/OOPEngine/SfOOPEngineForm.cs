/*
 * Main reads command-line switches through CommandArgs and carries out only the first branch that
 * matches. The branches restart, stop or start services through ServiceHelper, run an installer or
 * update file silently and wait for it, create or remove a cluster resource, report the cluster
 * state as the process exit code, or start a given program. Update branches build a log file path
 * stamped with the time under Logs\Update of the folder that GetInstallationPath returns, and pass
 * it to the installer through /LOG. RunFile quotes the arguments, starts the file and polls until
 * it exits. Main never shows the form; its InitializeComponent only sets window properties.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Diagnostics;
using System.Reflection;
using PellaLor.Enterprise.Tools.Service;
using PellaLor.Enterprise.Tools.Service.Cluster;
using PellaLor.Enterprise.Windows;
using Microsoft.Win32;

namespace PellaLor.Enterprise.OOPEngine
{
   public class SfOOPEngineForm : System.Windows.Forms.Form
   {
      /// <summary>
      /// Both imports send the name as an ANSI string and read the native return value as a
      /// one-byte bool.
      /// </summary>
      [DllImport("SFProcess.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
      [return: MarshalAs(UnmanagedType.I1)]
      internal static extern bool ProcessExist(string processName);
      [DllImport("SFProcess.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
      [return: MarshalAs(UnmanagedType.I1)]
      internal static extern bool KillProcess(string processName);

      /// <summary>
      /// The checkstate branch uses these values only as the numbers 1 and 2 in the exit-code sum;
      /// the values 4 and 8 there are literals.
      /// </summary>
      private enum CLUSTER_STATE
      {
         NOCLUSTER = 0,
         ISCLUSTER = 0x01,
         ISACTIVENODE = 0x02,
      }

      /// <summary>
      /// Required designer variable.
      /// </summary>
      private System.ComponentModel.Container components=null;

      public SfOOPEngineForm()
      {
         //
         // Required for Windows Form Designer support
         //
         InitializeComponent();
      }

      /// <summary>
      /// Clean up any resources being used.
      /// </summary>
      protected override void Dispose( bool disposing )
      {
         // disposing is true only when Dispose() is called directly, and only then are the managed
         // designer components released; the base class is cleaned up in both cases.
         if( disposing )
         {
            if (components != null) 
            {
               components.Dispose();
            }
         }
         base.Dispose( disposing );
      }

      private void InitializeComponent()
      {
         System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SfOOPEngineForm));
         this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
         this.ClientSize = new System.Drawing.Size(292, 266);
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
         this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "SfOOPEngineForm";
         this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
         this.Text = "PellaLor Exchange Module";
      }

      /// <summary>
      /// The main entry point for the application.
      /// </summary>
      [STAThread]
      static void Main(string[] args)
      {
         // Any exception is written to the event log under source "PellaLor" as a warning, and the
         // process then ends normally.
         try
         {
            ClusterSafePellaLorServiceAdministration ca = null;
            CommandArgs p = new CommandArgs(args);

            // The branches are tested in order and only the first match runs, so for example /r
            // together with /stopsrv only restarts.
            if( p.GetArgument("/r") )
            {
               if(p.GetArgument("/exchange"))
               {
                  ServiceHelper.RestartExchangeInformationStoreService();
               }
               else
               {
                  ServiceHelper.RestartPellaLorService();
               }
            }
            else if(p.GetArgument("/stopsrv"))
            {
               ServiceHelper.StopPellaLorService();
            }

            else if(p.GetArgument("/startsrv"))
            {
               ServiceHelper.StartPellaLorService();
            }

            else if(args.Length >= 2 && p.GetArgument("/rc"))
            {
               // The path and the three forwarded values are read by position from args[1] to
               // args[4], not through CommandArgs, so they must follow /rc in that order; the file
               // receives /ic and then those three values.
               string path = args[1];
               string[] rcArguments = new string[] { "/ic",args[2],args[3], args[4]};
               // The service is stopped before the file runs and started again only after RunFile
               // has waited for the file to exit; RunFile returns false rather than throwing, so
               // the restart still happens if the file cannot be started.
               ServiceHelper.StopPellaLorService();
               RunFile(path,rcArguments,true);
               ServiceHelper.StartPellaLorService();

            }
            else if(args.Length >= 2 && p.GetArgument("/uowa"))
            {
               string path = null;
               // If /updatefile is absent, path stays null, Process.Start throws inside RunFile,
               // RunFile returns false, and nothing is logged.
               p.GetArgument("/updatefile",out path);
               string logPath = GetInstallationPath() + @"\Logs\Update";
               if( !Directory.Exists(logPath))
               {
                  // If the folder cannot be created the error is ignored, and the installer still
                  // gets a log path in that folder.
                  try
                  {
                     Directory.CreateDirectory(logPath);
                  }
                  catch {}
               }
               // The 14-digit timestamp, down to the second, gives each run its own log file name.
               logPath += @"\SEMOWA" + DateTime.Now.ToString("yyyyMMddHHmmss")+ ".log";

               // RunFile wraps each switch in quotes unless it already holds a quote, so the /LOG
               // value keeps the quotes set here.
               string[] fileArguments = {
                                           "/VERYSILENT",
                                           "/NORESTART",
                                           "/SUPPRESSMSGBOXES",
                                           "/LOG=\"" + logPath + "\"" 
                                        };

               RunFile(path,fileArguments,true);
            }
            else if(p.GetArgument("/ucore"))
            {
               string logPath = GetInstallationPath() + @"\Logs\Update";
               if( !Directory.Exists(logPath))
               {
                  try
                  {
                     Directory.CreateDirectory(logPath);
                  }
                  catch{}
               }
               logPath += @"\SFSEUpdate" + DateTime.Now.ToString("yyyyMMddHHmmss")+ ".log";

               string[] fileArguments = {
                                           "/VERYSILENT",
                                           "/NORESTART",
                                           "/SUPPRESSMSGBOXES",
                                           "/LOG=\"" + logPath + "\"" 
                                        };
                                                              
               string path = null;
               p.GetArgument("/updatefile",out path);
               RunFile(path,fileArguments,true);
            }
            else if(args.Length >= 2 && (p.GetArgument("/u") || p.GetArgument("/repair")))
            {
               string logPath = Path.Combine(GetInstallationPath(),@"Logs\Update");
               if( !Directory.Exists(logPath))
               {
                  try
                  {
                     Directory.CreateDirectory(logPath);
                  }
                  catch
                  {}
               }
               logPath = Path.Combine(logPath, "SEMUpdate" + DateTime.Now.ToString("yyyyMMddHHmmss")+ ".log");

               ArrayList fileArguments = new ArrayList();     
               // /u takes precedence when both /u and /repair are given.
               if(p.GetArgument("/u"))
               {
                  fileArguments.Add("/update");
               }
               else
               {
                  fileArguments.Add("/repair");
               }

               fileArguments.Add("/VERYSILENT");
               fileArguments.Add("/NORESTART");
               fileArguments.Add("/SUPPRESSMSGBOXES");
               fileArguments.Add("/LOG=\"" + logPath + "\"");

               string value;
               // Values that are present are forwarded as name=value. For /cluster and /activenode
               // only the bare switch is forwarded and their values are dropped.
               if(p.GetArgument("/username", out value))
               {
                  fileArguments.Add("/username=" + value);
               }
               if(p.GetArgument("/password", out value))
               {
                  fileArguments.Add("/password=" + value);
               }
               if(p.GetArgument("/domain", out value))
               {
                  fileArguments.Add("/domain=" + value);
               }
               if(p.GetArgument("/salt", out value))
               {
                  fileArguments.Add("/salt=" + value);
               }
               if(p.GetArgument("/cluster", out value))
               {
                  fileArguments.Add("/cluster");
               }
               if(p.GetArgument("/activenode", out value))
               {
                  fileArguments.Add("/activenode");
               }

               string path = null;
               p.GetArgument("/updatefile",out path);
               // ToArray(typeof(string)) builds a real string[], so the as cast yields the array
               // and not null.
               RunFile(path,fileArguments.ToArray(typeof(string)) as string[],true);
            }
            else if( p.GetArgument("/cluster:install") )
            {
               ca = new ClusterSafePellaLorServiceAdministration(Environment.ExchangeVersion);
               // The resource is put online only if CreateClusterResource returns true.
               if (ca.CreateClusterResource())
               {
                  ca.PutOnline();
               }
            }
            else if( p.GetArgument("/cluster:uninstall") )
            {
               ca = new ClusterSafePellaLorServiceAdministration(Environment.ExchangeVersion);
               // The resource is taken offline before it is deleted.
               ca.PutOffline();
               ca.DeleteClusterResource();
            }
            else if( p.GetArgument("/cluster:checkstate") )
            {
               // The exit code is a sum: 1 if PellaLorClusterActive, 2 if IsCluster, 4 if
               // IsActiveClusterNode is True, 8 if it is Unknown. An active node in a cluster with
               // the resource active gives 1+2+4 = 7.
               int clusterState=(int)CLUSTER_STATE.NOCLUSTER;
               ca = new ClusterSafePellaLorServiceAdministration(Environment.ExchangeVersion);
               if(ca.PellaLorClusterActive)
               {
                  clusterState = (int)CLUSTER_STATE.ISCLUSTER;
               }
               if (ca.IsCluster)
               {
                  clusterState +=(int)CLUSTER_STATE.ISACTIVENODE;
               }
               // True and Unknown are exclusive, so at most one of 4 or 8 is added; False adds
               // nothing.
               if (ca.IsActiveClusterNode == TriState.True)
               {
                  clusterState += 4;
               }
               else if (ca.IsActiveClusterNode == TriState.Unknown)
               {
                  clusterState += 8;
               }
               // A calling process reads the state from this exit code; the other branches leave
               // it at 0.
               System.Environment.ExitCode=clusterState;
            }
            else if(p.GetArgument("/run") && p.GetArgument("/filepath", out string filePath) 
               && p.GetArgument("/dir", out string dir))
            {
               ProcessStartInfo info = new ProcessStartInfo();
               // With UseShellExecute off, FileName is started directly as an executable in
               // WorkingDirectory, and Main does not wait for it.
               info.UseShellExecute = false;
               info.WorkingDirectory = dir;
               info.FileName = filePath;
               Process process = new Process();
               process.StartInfo = info;
               process.Start();
            }
         }
         catch (Exception ex)
         {
            System.Diagnostics.EventLog.WriteEntry("PellaLor","Out-Of-Process engine failed::"
               + ex.Message + "\n\n" 
               + ex.StackTrace + "\n\n" 
               , System.Diagnostics.EventLogEntryType.Warning);
         }
      }


      /// <summary>
      /// Every element must be a string, or ToArray throws InvalidCastException, which reaches the
      /// caller outside RunFile's try.
      /// </summary>
      private static bool RunFile(string path, ArrayList args, bool waitForExit)
      {
         return RunFile(path, args.ToArray(typeof(string)) as string[],waitForExit);
      }


      /// <summary>
      /// Returns true once the process has started (and, if waitForExit is set, has exited), and
      /// false on any exception. The child's exit code is never examined.
      /// </summary>
      private static bool RunFile(string path, string[] args, bool waitForExit)
      {
         bool retVal = false;
         string arguments = "";

         try
         {       
           Process p = new Process();
           // The path is passed as it is: Process quotes a path with spaces itself (quotes of its own make it no
           // file under Mono).
           p.StartInfo.FileName = path;
           foreach ( string s in args )
           {
              // Example: the arguments /VERYSILENT and /LOG="x.log" become "/VERYSILENT"
              // /LOG="x.log", because an argument that already holds a quote is left as it is.
              if ( s.IndexOf( '"' ) != -1 )
              {
                 // The separating space is added only when text is already present, so the string
                 // has no leading space.
                 arguments += string.Format( "{0}{1}", (arguments.Length == 0 ? "" : " "), s );
              }
              else
              {
                 arguments += string.Format( "{0}\"{1}\"", (arguments.Length == 0 ? "" : " "), s );
              }
           }

           p.StartInfo.Arguments = arguments;
           p.Start();

           if ( waitForExit )
           {
              do
              {
                 // The polling interval is 2 seconds, so the return can lag the process exit by up
                 // to 2 seconds, and with no timeout it blocks for as long as the process runs.
                 Thread.Sleep( 2000 );
              } while ( !p.HasExited );
           }
           retVal = true;
         }
         catch(Exception)
         {
            retVal = false;
         }
         return retVal;
      }

      /// <summary>
      /// Defaults to the PellaLor folder under Program Files, with a trailing backslash. A
      /// Directory value under HKLM Software\PellaLor\Installation replaces it exactly as stored,
      /// so the trailing backslash is not guaranteed.
      /// </summary>
      private static string GetInstallationPath()
      {
         string installationPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles)+@"\PellaLor\";
         RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\PellaLor\Installation");
         if(key != null)
         {
            // GetValue returns the default passed in when the Directory value is missing, so the
            // result is never null here.
            installationPath = System.Convert.ToString(key.GetValue("Directory", installationPath));
            key.Close();
         }
         return installationPath;
      }
   }
}
