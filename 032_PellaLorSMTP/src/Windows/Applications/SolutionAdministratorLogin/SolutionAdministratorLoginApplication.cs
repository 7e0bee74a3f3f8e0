/*
 * GUI entry point that lets an administrator open the solution's administration website in the
 * default browser, routed through a login handler. Execute shows a splash screen, sets a library
 * license key, loads the assembly's .config file and makes sure the website is running. It then
 * builds a URL that carries an encrypted timestamp token, its hex-encoded salt and the
 * command-line arguments. The finally block closes the splash screen on every exit from the try,
 * including exceptions. Execute returns 0 when the browser launches, and 1 when the user is not an
 * administrator or no browser is found.
 */
using System;
using System.Windows.Forms;
using System.DirectoryServices;
using System.Reflection;

using PellaLor.Common;
using PellaLor.Common.Web;
using PellaLor.Common.Windows;
using PellaLor.Common.Security;
using PellaLor.Common.Security.Windows;
using PellaLor.Common.Windows.Controls;
using PellaLor.Common.Platform.Webserver;

namespace PellaLor.SMTP.Windows.Applications.SolutionAdministratorLogin
{
	public sealed class SolutionAdministratorLoginApplication : IApplicationEntryPoint
	{
		
		#region // Constants //
		public const String APPLICATION_NAME = "SolutionAdministratorLogin";
		#endregion

		#region // Fields //
		private bool _started;
		#endregion

		#region // Constructors //
		public SolutionAdministratorLoginApplication()
		{
			//nop
		}
		#endregion

		#region // Properties //
		/// <summary>
		/// Always true, and the setter ignores its value, so Execute always shows and later closes
		/// the splash screen.
		/// </summary>
		public bool ShowSplashScreen
		{
			get { return true; }
			set { /* nop */ }
		}
		
		#region // Properties from BaseService //
		public bool Started
		{
			get { return _started; }
			set { _started = value; }
		}
		
		public ApplicationTypeEnum ApplicationType
		{
			get { return ApplicationTypeEnum.GUI; }
		}

		public int LanguageID
		{
			get {return 2057;}
			set { /* nop */ }
		}
		
	    
	    
	    public string ApplicationName
	    {
	    	get { return APPLICATION_NAME; }
	    }
	   
		#endregion
		#endregion

		#region // Methods //
		public int Execute(string[] args)
		{
			if(UserSecurity.IsAdministrator())
			{
				try
				{
					if(this.ShowSplashScreen)
					{
						SplashscreenForm.ShowSplashScreen(5000);
					}
					
					string license = "<SECUREBLACKBOX_LICENSE_KEY>";
					SBUtils.__Global.SetLicenseKey(license);
					
        			// The settings path is the executing assembly's location with ".config"
        			// appended, so "X.exe" becomes "X.exe.config".
        			Configuration.SetAppSettingsFile(System.Reflection.Assembly.GetExecutingAssembly().Location + ".config");

					IWebserverConfiguration wc = WebserverConfigurationFactory.Current.GetWebserverConfiguration();
					int port = wc.GetSolutionWebsitePort();
					string address = wc.GetSolutionWebsiteLocation();
					wc.EnsureSolutionWebsiteRunning();

					string salt = Cryptography.GenerateSalt(8);
					// The plaintext is the current UTC time as a Windows file time followed by
					// ":SolutionAdministratorLogin", encrypted with a freshly generated salt that
					// travels in the s parameter.
					string encrypted_string = Cryptography.SymmetricEncryptStringSF( DateTime.UtcNow.ToFileTimeUtc()+":SolutionAdministratorLogin", salt );

					string parameters_string = String.Empty;
					// The arguments are joined with "&", so {"a=1","b=2"} becomes "a=1&b=2". The
					// result is then hex-encoded into one p parameter so its ampersands do not
					// split the outer query.
					foreach(string arg in args)
					{
						parameters_string += ((parameters_string.Length != 0) ? "&" : "") + arg;
					}
					if(parameters_string.Length != 0)
					{
						parameters_string = "&p=" + Conversion.ConvertStringToHexString(parameters_string);
					}
					
					string url = "PellaLor.axd?sfh=SolutionAdministratorLoginHttpHandler&e="+encrypted_string+"&s="+Conversion.ConvertStringToHexString(salt) + parameters_string;
					// The whole handler URL is URL-encoded and passed as the redir value to
					// default.aspx at the website's address and port.
					url = String.Format("http://{0}:{1}/default.aspx?redir={2}", address, port, Functions.UrlEncode( url ) );
					
					// If no browser can be launched, the full URL is shown so the user can open it
					// by hand, and the method returns 1.
					if(!Common.Platform.Process.ProcessHelper.LaunchBrowser(url))
					{
						MessageBox.Show("Could not locate path of browser." + System.Environment.NewLine +
						                "Please open the Administration Module manually by typing the following url in a browser:" + System.Environment.NewLine +
						                System.Environment.NewLine + url ,"Could not find default default browser", MessageBoxButtons.OK, MessageBoxIcon.Error);
						return 1;
					}
					
					return 0;
				}
				finally
				{
					if(this.ShowSplashScreen)
					{
						SplashscreenForm.CloseForm();
					}
				}
			}
			
			// Non-administrators reach this point without any setup being done and receive 1.
			MessageBox.Show("Access denied - must be an administrator to access this function", "Access denied", MessageBoxButtons.OK, MessageBoxIcon.Error);
			return 1;
		}
		#endregion
	}
}
