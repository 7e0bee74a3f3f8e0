using System;
using System.Web;

namespace PellaLor.Common.Web.Controls.ErrorHandler
{
    /// <summary>
    /// HTTP module that passes the last unhandled application error to ASPXUnhandledException and
    /// then lets ASP.NET carry on with its normal error handling.
    /// </summary>
    public sealed class ErrorHandlerModule : IHttpModule
    {
        //In the Init function, register for HttpApplication
        //events by adding your handlers.
        public void Init(HttpApplication context)
        {
            context.Error += new EventHandler(OnError);
        }

        //Unused method and required for implementing IHttpModule interface  
        public void Dispose() {}

        private static void OnError(object sender, EventArgs args)
        {
            if (sender != null)
            {
                try
                {
                    // If sender is not an HttpApplication, app is null and the next line throws
                    // into the catch below.
                    HttpApplication app = sender as HttpApplication;
                    ASPXUnhandledException aspEx = new ASPXUnhandledException();
                    // The error is not cleared, so the normal error page and any custom error
                    // settings still apply after this.
                    aspEx.HandleException(app.Server.GetLastError());
                }
                catch (Exception)
                {
                    // If an error occure while the exception handle
                    // is working, we can ignore it. Such an exception
                    // should never occure. But if it happens, we should not
                    // care about it and continue with the exception handling
                    // identically to the behavior without this exception handler
                }
            }
            // Do nothing, but let the default handling proceed
        }
    }
}
