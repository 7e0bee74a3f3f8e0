using System;
using System.Web;
using PellaLor.Common;

namespace PellaLor.Common.Web.Http
{
    /// <summary>
    /// Uses IHttpModule add URL rewrite to a ASP.NET application.
    /// </summary>
    public class UrlRewrite : IHttpModule
    {
        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public UrlRewrite()
        {
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~UrlRewrite()
        {
           Dispose(false);
        }

        #endregion

        #region IDisposable members

        /// <summary>
        /// In the implementation of IDisposable pattern this method calls the virtual
        /// Dispose method which does the dirty job.
        /// </summary>
        public void Dispose()
        {
           Dispose(true);
        }

        /// <summary>
        /// Implementation of IDisposable pattern.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Runs on both the Dispose and the finalizer path; after an explicit Dispose it stops
            // the finalizer from running as well.
            GC.SuppressFinalize(this);
        }

        #endregion

        #region IHttpModule members

        /// <summary>
        /// Initialization.
        /// </summary>
        /// <param name="context"></param>
        public void Init(HttpApplication context)
        {
            context.BeginRequest += new EventHandler(context_BeginRequest);
        }

        #endregion

        #region private

        /// <summary>
        /// The base RewriteUrl never rewrites, so a subclass must override it for this handler to
        /// do anything.
        /// </summary>
        void context_BeginRequest(object sender, EventArgs e)
        {
            // The sender of BeginRequest is the HttpApplication that raised it.
            var httpApp = sender as HttpApplication;
            var httpContext = httpApp.Context;

            string rewrittenUrl;
            bool serverSideRedirect;
            if (RewriteUrl(httpContext.Request, out rewrittenUrl, out serverSideRedirect))
            {
                if (serverSideRedirect)
                {
                    // preserveForm true keeps the query string and form values for the target
                    // page. Transfer normally ends the current request itself.
                    HttpContext.Current.Server.Transfer(rewrittenUrl, true);
                    httpContext.ApplicationInstance.CompleteRequest();
                }
                else
                {
                    // Buffering keeps output from being flushed before the redirect headers are
                    // set.
                    httpContext.Response.Buffer = true;
                    // endResponse false avoids the ThreadAbortException, and CompleteRequest then
                    // skips the rest of the pipeline so no handler runs.
                    httpContext.Response.Redirect(rewrittenUrl, false);
                    httpContext.ApplicationInstance.CompleteRequest();
                }
             
                return;
            }

            return;
        }


        /// <summary>
        /// Url Rewrite - This can be overidden by consumers of this object to do custom rewriting
        /// </summary>
        /// <param name="request"></param>
        /// <param name="rewrittenUrl"></param>
        /// <param name="useServerSideRedirect"></param>
        /// <returns></returns>
        /// <remarks>Default Implementation simply does no rewrite</remarks>
        protected virtual bool RewriteUrl(HttpRequest request, out string rewrittenUrl, out bool useServerSideRedirect)
        {
            // Out values must be assigned; returning false tells the caller to ignore them.
            rewrittenUrl = String.Empty;
            useServerSideRedirect = false;
            return false;
        }

        #endregion   
    }
}
