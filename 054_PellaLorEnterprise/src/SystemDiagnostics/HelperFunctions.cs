// the administration connection of the line's site (PellaLor.Enterprise.Administration.dll), under an alias: that assembly
// defines a CommonFunc too
extern alias administration;
using System;
using System.Data;

using PellaLor.Enterprise.Administration;
using PellaLor.Enterprise.Administration.Exchange;

using PellaLor.Enterprise.Tools.Service;
using System.Threading;
using AdminInterfaceFactory = administration::PellaLor.Enterprise.Administration.AdminInterfaceFactory;

namespace PellaLor.Enterprise.SystemDiagnostics
{
	public class HelperFunctions
	{
        #region Constructors

		private HelperFunctions()
		{
		}

        #endregion

        #region Methods

		/// <summary>
		/// Returns true only if the process started and its exit code could be read. exitCode stays
		/// -1000 when the start fails.
		/// </summary>
		public static bool RunFile(string path, string[] args, bool waitForExit, out int exitCode)
		{
			bool r = false;
			exitCode = -1000;
			
			try
			{
				System.Diagnostics.Process p = new System.Diagnostics.Process();
				// The path is passed as it is: Process quotes a path with spaces itself (quotes of its own make it no
				// file under Mono).
				p.StartInfo.FileName = path;
                string strArgs = "";
                
                //
                // Write arguments inside " "
                //
                foreach (string s in args)
                {
				    //
				    // If argument already have " " inside dont place "" around argument
				    // (Since parameter can have multiple params inside "" they are counted as one argument)
				    //
    				if(s.IndexOf('"') != -1)
    				{
				        //
				        // Dont place "" around the arguments
				        //
                        strArgs += string.Format("{0}{1}", (strArgs.Length == 0? "": " "), s);
                    }
                    else
                    {
				        //
				        // Place "" around the arguments
				        //
                        strArgs += string.Format("{0}\"{1}\"", (strArgs.Length == 0? "": " "), s);
                    }
                }
				// Example: args {a b, "x" y} become "a b" "x" y. An argument that already contains
				// a quote is passed through as written.
				p.StartInfo.Arguments = strArgs;
				p.StartInfo.CreateNoWindow = true;
				p.StartInfo.UseShellExecute = false;
				//
				// Error Dialog is false. This avoids getting prompted if file not found
				//
				p.StartInfo.ErrorDialog = false;
				
				p.Start();
				if (waitForExit)
				{
				    // The process state is polled every 2 seconds, so the call can return up to 2
				    // seconds after the process ends.
				    do
				    {
					    Thread.Sleep(2000);
				    } while (!p.HasExited);
				}

				exitCode = p.ExitCode;
				r = true;
			}
			catch (Exception)
			{
				//
				// Error starting proccess
				//
				r = false;
			}

			return r;
		}

		/// <summary>
		/// The first row holds encrypted username, password and domain in columns 0, 1 and 2. A
		/// missing row or a decrypt failure yields false with all three set to null.
		/// </summary>
		internal static bool GetPellaLorUserAccountCredentials(out string username, out string password, out string domain)
		{
			bool	result	= true;

			username	= null;
			password	= null;
			domain = null;

			try
			{
				//
				// Data set to get information from database
				//
				DataSet userAccountDS	= IDataManager.Current.GetUserAccountCredentials();

				DataTable	dataTable		= userAccountDS.Tables[0];
				DataRow		dataRow			= dataTable.Rows[0];

				ISecurity	securityInterface	= EngineBase.Current.Security;

				username	= securityInterface.AsymmetricDecryptString(dataRow[0].ToString());
				password	= securityInterface.AsymmetricDecryptString(dataRow[1].ToString());
				domain = securityInterface.AsymmetricDecryptString(dataRow[2].ToString());

				//
				// Empty strings should be null
				//
				if (username != null && username.Length == 0)
					username = null;
				if (password != null && password.Length == 0)
					password = null;
				if (domain != null && domain.Length == 0)
					domain = null;

				//
				// All values must be initialized.
				//
				if (username == null || password == null || domain == null)
					result = false;
			}
			catch (Exception)
			{
				result = false;
				//
				// Clear username, password and domain if exception
				//
				username	= null;
				password	= null;
				domain		= null;
			}

			return result;
		}

		/// <summary>
		/// The result reflects only the service start. The method still returns even if the admin
		/// connection never answers.
		/// </summary>
		public static bool	StartSEMService()
		{
			bool started = ServiceHelper.StartPellaLorService();
			try 
			{
				IAdminInteraction admin = AdminInterfaceFactory.Current;
				// Up to 90 tests with 89 half-second sleeps between them, about 44.5 seconds in
				// total.
				int cnt = 90;
				while ( !admin.TestAdministrationConnection() && ( --cnt != 0 ) )
					Thread.Sleep( 500 );
			}
			catch
			{
			}
			finally
			{
				// Runs on every path, including when the connection test throws.
				AdminInterfaceFactory.ReleaseObject();
			}

			return started;
		}

        internal static bool RestartExchInfStore()
        {
            return ServiceHelper.RestartExchangeInformationStoreService();
        }

        #endregion
	}
}
