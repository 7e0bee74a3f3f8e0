using System;
using System.Diagnostics;
using System.Text;
using System.Web;

namespace PellaLor.Common.Web.Controls.ErrorHandler
{
    /// <summary>
    /// Records an error that no page of the web administration handled: an entry in the product's event log
    /// source (WhitelabelConfiguration.EventSource, as the service's other unexpected errors) with the request
    /// and the whole exception chain. It leaves the error itself to ASP.NET's normal handling.
    /// </summary>
    public sealed class ASPXUnhandledException
    {
        /// <summary>
        /// Writes the exception (and the URL of the current request, if there is one) to the event log.
        /// </summary>
        /// <param name="exception">The last error of the application; nothing is written for null.</param>
        public void HandleException(Exception exception)
        {
            if (exception == null)
                return;

            // ASP.NET wraps the page's exception in an HttpUnhandledException; the inner one is the cause.
            if (exception is HttpUnhandledException && exception.InnerException != null)
                exception = exception.InnerException;

            StringBuilder message = new StringBuilder(1024);
            message.Append("Unhandled web administration error");
            HttpContext context = HttpContext.Current;
            if (context != null)
            {
                try
                {
                    message.Append(" (").Append(context.Request.HttpMethod).Append(' ').Append(context.Request.RawUrl).Append(')');
                }
                catch (HttpException)
                {
                    // no request in this context (application start)
                }
            }
            message.Append("::");
            for (Exception current = exception; current != null; current = current.InnerException)
            {
                message.Append(current.GetType().FullName).Append(": ").Append(current.Message).Append("\n\n").Append(current.StackTrace).Append("\n\n");
            }

            EventLog.WriteEntry(WhitelabelConfiguration.EventSource, message.ToString(), EventLogEntryType.Error);
        }
    }
}
