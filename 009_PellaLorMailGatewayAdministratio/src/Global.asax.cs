/*
 * Defines the ASP.NET application class that receives application, session and request lifecycle
 * events. None of its handlers has a body, so they add no behaviour, and construction only creates
 * a component Container through InitializeComponent.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;


namespace PellaLor.MailGateway.Administration
{
  public class Global : HttpApplication
  {
    private IContainer components;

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
