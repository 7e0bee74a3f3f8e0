/*
 * ASP.NET application class for the administration site. On start, it stops a folder monitor and
 * registers three bootstrappers in a fixed order inside a using block. On each authentication
 * event, when forms login is enabled, a readable forms-authentication cookie is turned into a
 * GenericPrincipal with no roles on Context.User. The remaining application and session handlers
 * are empty.
 */
using System;
using System.ComponentModel;
using System.Security.Principal;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;

using PellaLor.Common;
using PellaLor.Common.Web.Controls;
using PellaLor.SMTP.Resources.Text;
using PellaLor.SMTP.Administration.Controls.Plugin;

namespace PellaLor.SMTP.Administration
{
    /// <summary>
    /// This is the PellaLor Mail Gateway administration site
    /// </summary>
    public class Global : System.Web.HttpApplication
    {        
        /// <summary>
        /// Created by InitializeComponent.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="Global"/> class.
        /// </summary>
        public Global()
        {
            // Runs for every application instance ASP.NET creates, not only the first.
            InitializeComponent();
        }        
        #endregion

        #region Application on Start / End overrides

        /// <summary>
        /// Runs on the start of the web site hosting the administrative interface.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void Application_Start(Object sender, EventArgs e)
        {    
            // Make sure no watcher is active - that can lock up files.
            ASPNetHelper.StopMonitorFolderChange();

            // The Bootstrapper is disposed when the block ends, right after the three additions.
            using (Bootstrapper bootStrapper = new Bootstrapper())
            {
                // These must be run first in order so that the correct assemblies are fetched (important if client is updated).
                bootStrapper.AddBoostrapper(new SMTPTextResourceBootstrapper());
                bootStrapper.AddBoostrapper(new SolutionBootstrapper());
                // Added last; its RunBootstrapper calls AssemblyLoader.SafeGetAssembly with null.
                bootStrapper.AddBoostrapper(new PluginBootstrapper());
            }
        }

        protected void Session_Start(Object sender, EventArgs e)
        {
        }

        protected void Application_BeginRequest(Object sender, EventArgs e)
        {
            
        }

        protected void Application_EndRequest(Object sender, EventArgs e)
        {
        }

        protected void Application_AuthenticateRequest(Object sender, EventArgs e)
        {
            // Only forms login is handled here; otherwise Context.User is left untouched.
            if (SecurePage.IsFormsLogin)
            {
                HttpCookie cookie = Context.Request.Cookies[FormsAuthentication.FormsCookieName];
                FormsAuthenticationTicket ticket = null;

                // Ensure that the cookie exists.
                if (cookie == null)
                {
                    return;
                }

                // Decrypt the cookie in order to extract the user name.
                try
                {
                    // A null result and a thrown exception both leave the request without a
                    // principal, and no exception escapes this handler.
                    if ((ticket = FormsAuthentication.Decrypt(cookie.Value)) == null)
                    {
                        return;
                    }
                }
                catch (Exception)
                {
                    return;
                }

                // Create the roles array.
                // If additional user roles needed, a custom principal must be created.
                String[] roles = new string[] { };

                // Create the identity and principle objects.
                GenericIdentity id = new GenericIdentity(ticket.Name, "PellaLorFormsAuthentication");
                // With an empty roles array, every IsInRole check on this principal returns false;
                // only the user name from the ticket is carried.
                GenericPrincipal principal = new GenericPrincipal(id, roles);

                // Attach the new principle object to the current HttpContext object.
                Context.User = principal;
            }
        }

        protected void Application_Error(Object sender, EventArgs e)
        {
        }

        protected void Session_End(Object sender, EventArgs e)
        {
        }

        protected void Application_End(Object sender, EventArgs e)
        {
        }
        #endregion

        #region Web Form Designer generated code
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
