/*
 * Subscribes to the application's Error event and hands the server's last error to a new
 * ASPXUnhandledException. Anything thrown while handling it is caught and dropped, so the error
 * path itself does not raise.
 */
using System;
using System.Web;
using PellaLor.Enterprise.Web.Controls;

namespace PellaLor.Enterprise.Administration.Controls.ErrorHandler
{
	/// <summary>
	/// Http module that passes unhandled application errors to the exception handler.
	/// </summary>
	public class ErrorHandlerModule : IHttpModule
	{
		public ErrorHandlerModule()
		{
		}

		#region IHttpModule Members

		public void Init(HttpApplication context)
		{
			context.Error += new EventHandler(this.OnError);
		}

		public void Dispose()
		{
		}

		#endregion

		protected virtual void OnError(object sender, EventArgs args)
		{
			if (sender != null)
			{
				try
				{
					HttpApplication app = sender as HttpApplication;

					ASPXUnhandledException exHandler = new ASPXUnhandledException();

					// GetLastError returns the exception that raised the Error event. If sender is
					// not an HttpApplication, app is null, and the resulting exception lands in
					// the catch.
					exHandler.HandleException(app.Server.GetLastError());

				}
				catch(Exception ex)
				{
					//catch errors that happen in the error handler itself

					string mg = ex.Message;
					string stk = ex.StackTrace;
				}
			}
				
		}
	}
}
