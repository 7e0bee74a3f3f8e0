/*
 * Holds one process-wide SMTPLicenseManagement, created by the static constructor on first use of
 * the class and returned by Current. Disposing the factory disposes that shared object and clears
 * the field, so Current returns null afterwards.
 */
using System.Security.Cryptography;
using System.Data.SqlClient;
using System.ServiceProcess;
using System.Windows.Forms;

using PellaLor.Common;
using PellaLor.Common.Web;
using PellaLor.Common.License;
using PellaLor.Common.Datatypes;

using Resources = PellaLor.SMTP.Resources;

namespace PellaLor.SMTP.License
{
	public sealed class SMTPLicenseManagementFactory : ExDisposable
	{
	    private SMTPLicenseManagementFactory()
		{
			SingletonDisposer.Current.Register( this );
		}
        
        static SMTPLicenseManagementFactory()
        {
            // The null field initializer runs before this body, so this assignment wins and
            // Current is set before any caller can read it.
            _instance = new SMTPLicenseManagement();
        }

        /// <summary>
        /// Singelton
        /// </summary>
        internal static SMTPLicenseManagement Current
        {
            get {
                return _instance;
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062", Justification = "This is static method, results will not anyway depend on the argument, so no need to check for null")]
        protected override void Dispose( bool disposing )
        {
				// The null check makes a second Dispose call do nothing.
				if ( _instance != null )
				{
                    _instance.Dispose();
					_instance = null;
				}
		}

        private static SMTPLicenseManagement _instance = null;
	}
}
