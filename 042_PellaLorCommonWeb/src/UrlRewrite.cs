/*
 * Acts as a base HTTP module that subscribes to BeginRequest in Init. It then calls the subclass's
 * AttemptRewriteUrl with each request's HttpContext, before the later pipeline stages run.
 */
using System;
using System.Web;

namespace PellaLor.Common.Web
{
	/// <summary>
	/// This class may be overridden to rewrite urls safely from HttpApplications
	/// </summary>
	public abstract class UrlRewrite : IHttpModule
	{
		protected abstract void AttemptRewriteUrl(HttpContext context);

		~UrlRewrite()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			// Both the finalizer path and the Dispose path call SuppressFinalize, so once Dispose
			// has run the finalizer is skipped.
			GC.SuppressFinalize(this);
		}

		public virtual void Init(HttpApplication context)
		{
			context.BeginRequest += context_BeginRequest;
		}

		private void context_BeginRequest(object sender, EventArgs e)
		{
			// The sender is the HttpApplication that Init attached this handler to.
			HttpContext context = (sender as HttpApplication).Context;
			AttemptRewriteUrl(context);
		}
	}
}
