/*
 * Keeps one shared administration connection, built on first use of Current and retried on
 * failure, and reports the state of the "PellaLor" Windows service. Current and ReleaseObject
 * guard the static refObject with the same type lock. Current reads the ConnectToServer setting
 * into _servername only while building, so ServerName and GetServiceStatusInternal use the
 * loopback default until Current has run once. After ReleaseObject, the next Current call builds
 * and hooks a new object.
 */
using System;
using System.ServiceProcess;

namespace PellaLor.Enterprise.Administration
{
	/// <summary>
	/// Factory for the administration interface.
	/// </summary>
	public class AdminInterfaceFactory : System.IDisposable
	{
		/// <summary>
		/// Null means no live connection; Current sets it, and ReleaseObject or a failed attempt
		/// clears it.
		/// </summary>
		private static PellaLor.Enterprise.Administration.AdminInterface refObject = null ;
        private static string _servername = "127.0.0.1";

		#region Instance Values

		/// <summary>
		/// Getter
		/// </summary>
		public static string ServerName
		{
			get 
			{ 
                return _servername; 
			}
            
		}

		#endregion

		#region Getter interface
        /// <summary>
        /// Return the internal product interface
        /// </summary>
		public static PellaLor.Enterprise.Administration.Exchange.IAdminInteraction Current
		{
			get
			{
                lock(typeof(AdminInterfaceFactory))
                {
                // Ten attempts at most: each failure but the last disposes the object and sleeps
                // 500 ms, so nine sleeps (about 4.5 s) pass before the tenth failure rethrows.
                int tryCount = 10;
                do
                {
                    try
                    {

                        if(refObject == null)
                        {
                            if (Web.Controls.ASPNetHelper.AppSettings["ConnectToServer"] != null)
                            {
                                _servername = Web.Controls.ASPNetHelper.AppSettings["ConnectToServer"];
                                // A present but blank setting falls back to loopback, while a
                                // missing setting keeps the current value.
                                if (_servername.Trim() == "")
                                    _servername = "127.0.0.1";
                            }
                            refObject = new AdminInterface(_servername);
                            refObject.HookObject();
                        }
                        return refObject.InteractionObject;   
                    }
                    catch(Exception ex)
                    {
                        if (tryCount == 1)
                            throw ex;
                        // Dropping a half-built object, such as one whose HookObject threw, makes
                        // the next attempt construct a new one instead of returning it.
                        if(refObject != null)
                        {
                            refObject.Dispose();
                            refObject = null;
                        }
                        System.Threading.Thread.Sleep(500);
                    }
                } while(--tryCount > 0);
				return refObject.InteractionObject;
                }
			}
		}

        /// <summary>
        /// Release COM objects
        /// </summary>
        public static void ReleaseObject()
        {
            // Uses the same lock as Current, so a release cannot interleave with a connection
            // being built.
            lock(typeof(AdminInterfaceFactory))
            {
                if(refObject != null)
                {
                    refObject.ReleaseObject();
                    refObject = null;
                }
            }
        }
    #endregion

        /// <summary>
        /// Get status of the Enterprise server
        /// </summary>
        /// <returns>Service status</returns>
        public static string GetServiceStatusInternal()
        {
            ServiceControllerStatus serviceStatus = ServiceControllerStatus.Stopped;
            try
            {
                // Only the exact loopback string uses the local constructor; any other name, even
                // one for this machine, is queried as a remote host.
                if (_servername != "127.0.0.1")
                    using (ServiceController sc = new ServiceController("PellaLor", _servername))
                        serviceStatus = sc.Status;
                else
                    using (ServiceController sc = new ServiceController("PellaLor"))
                        serviceStatus = sc.Status;
                switch (serviceStatus)
                {
                    case ServiceControllerStatus.ContinuePending:
                        return "Continue pending";
                    case ServiceControllerStatus.Paused:
                        return "Paused";
                    case ServiceControllerStatus.PausePending:
                        return "Pause pending";
                    case ServiceControllerStatus.Running:
                        return "Running";
                    case ServiceControllerStatus.StartPending:
                        return "Starting";
                    case ServiceControllerStatus.Stopped:
                        return "Stopped";
                    case ServiceControllerStatus.StopPending:
                        return "Stopping";
                }
            }
            catch
            { }
            // Reached when the service query throws or the status is not one of the cases above.
            return "Unknown";
        }

        #region IDisposable Members

        public void Dispose()
        {
            
        }

        #endregion
    }
}
