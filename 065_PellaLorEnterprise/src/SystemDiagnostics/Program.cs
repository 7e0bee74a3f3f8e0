/*
 * Starts a Windows Forms diagnostics tool, choosing between a process dump window and the main
 * collection form from command-line switches. Main registers the exception handler, parses the
 * arguments, and opens ProcessDumpForm for "/process" or "-process". Otherwise a cluster check may
 * refuse startup before Form1 runs. Exceptions raised inside the try, including those escaping the
 * message loop, end in an error box.
 */
using System;
using System.Windows.Forms;
using PellaLor.Enterprise.Windows;
using PellaLor.Enterprise.Windows.Controls;

namespace PellaLor.Enterprise.SystemDiagnostics
{
	/// <summary>
	/// Main entry class for the application
	/// </summary>
	public class Program
	{
		/// <summary>
		/// Private so the class is never instantiated; only the static Main is used.
		/// </summary>
		private Program()
		{
		}

		/// <summary>
		/// Main entry method of the application
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
            UnhandledExceptionManager.AddHandler(false);

			try
			{
				CommandArgs arguments = new CommandArgs(args);

				if ((arguments.GetArgument("/process")) ||
					(arguments.GetArgument("-process")))
				{
					ProcessDumpForm form = new ProcessDumpForm();
					Application.EnableVisualStyles();
					Application.Run(form);
				}
				else
				{
					bool startupOk = true;
					ClusterCheck clusterCheck = new ClusterCheck();
					// Outside a cluster both checks are skipped and startup proceeds. On a
					// cluster, active PellaLor cluster integration blocks startup first; otherwise
					// a passive node is refused.
					if (clusterCheck.IsCluster == true)
					{
						if (clusterCheck.PellaLorClusterActive == true)
						{
							System.Windows.Forms.MessageBox.Show(
							"This can only be run on a non-cluster PellaLor installation. " +
							"Please disable the Cluster integration and try again.",
							"PellaLor Cluster detected",
							System.Windows.Forms.MessageBoxButtons.OK,
							System.Windows.Forms.MessageBoxIcon.Hand);
							startupOk = false;
						}
						else if (clusterCheck.IsActiveNode == false)
						{
							System.Windows.Forms.MessageBox.Show(
							"This can only be run on a the active cluster node.",
							"PellaLor Cluster detected",
							System.Windows.Forms.MessageBoxButtons.OK,
							System.Windows.Forms.MessageBoxIcon.Hand);
							startupOk = false;
						}
					}

					if (startupOk)
					{
						Form1 form = new Form1();
						// The numbered component switches are read only when /priviliged is
						// present, so "/1 /3" alone selects nothing.
						form.IsPriviliged = arguments.GetArgument("/priviliged");

						if (form.IsPriviliged)
						{
							form.SetCheckBox(Components.Configuration, arguments.GetArgument("/1"));
							form.SetCheckBox(Components.Mail, arguments.GetArgument("/2"));
							form.SetCheckBox(Components.RegistryContent, arguments.GetArgument("/3"));
							form.SetCheckBox(Components.ServerEventLog, arguments.GetArgument("/4"));
							form.SetCheckBox(Components.Processes, arguments.GetArgument("/6"));
							form.SetCheckBox(Components.UserFolders, arguments.GetArgument("/7"));
							form.SetCheckBox(Components.Registry, arguments.GetArgument("/8"));
							form.SetCheckBox(Components.UploadFolderContent, arguments.GetArgument("/9"));
							form.SetCheckBox(Components.WindowsFolders, arguments.GetArgument("/10"));
						}

						form.BeginStartUp();
						Application.EnableVisualStyles();
						Application.Run(form);
					}
				}
			}
			catch (Exception Ex)
			{
				// Main returns after this box, ending the process without rethrowing.
				MessageBox.Show(
					Ex.Message + System.Environment.NewLine + Ex.StackTrace,
					"Error",
					System.Windows.Forms.MessageBoxButtons.OK,
					System.Windows.Forms.MessageBoxIcon.Hand);
			}
		}
	}
}
