/*
 * Declares the site's HttpApplication. Its application, request, authentication, error and session
 * handlers are empty, so none of these events does any work here. The site's startup registrations
 * run in ExchangeUrlRewrite's static constructor instead.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using PellaLor.Enterprise.Administration;


namespace PellaLor.Exchange.Administration
{
    /// <summary>
    /// Summary description for Global.
    /// </summary>
    public class Global : System.Web.HttpApplication
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// The constructor only creates the component container through InitializeComponent.
        /// </summary>
        public Global()
        {
            InitializeComponent();
        }

        protected void Application_Start(Object sender, EventArgs e)
        {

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

        }

        /// <summary>
        /// Empty, so nothing is done at this level with an unhandled request error.
        /// </summary>
        protected void Application_Error(Object sender, EventArgs e)
        {

        }

        protected void Session_End(Object sender, EventArgs e)
        {

        }

        protected void Application_End(Object sender, EventArgs e)
        {

        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }
}
