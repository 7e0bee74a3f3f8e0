using System;

using PellaLor.Common.Plugin.v1.Client.Web.HttpHandler;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Enterprise.Administration.Controls;

namespace PellaLor.Enterprise.Administration
{
	/// <summary>
	/// Rewrite URLs for 'SolutionBlocked' administrator.
	/// </summary>
	public sealed class EnterpriseSolutionBlockedUnblockerUrlRewriter : IUrlRewriteConfig
	{
		#region IUrlRewriteConfig Members
		/// <summary>
		/// ASPX files to retrieve the pluginID from.
		/// </summary>
		public string[] UrlRewriteList
		{
			get { return URL_REWRITE_LIST; }
		}

		/// <summary>
		/// Returns the complete URL for a given rewrite index and it's parameters.
		/// </summary>
		/// <param name="rewriteIndex">Index to the rewrite list.</param>
		/// <param name="parameters">Parameters to pass on to the rewriter.</param>
		/// <returns>A valid complete URL containing all mandatory parameters requested by the given rewriter index.</returns>
		public string RewriteUrl(int rewriteIndex, params string[] parameters)
		{
			if (rewriteIndex == 0)
				return PluginPageControl.GetPluginPageUrl(new EnterpriseSolutionBlockedUnblockerPluginPageControl());

			return String.Empty;
		}
		#endregion

		#region Private Constants
		/// <summary>
		/// Order matters: each entry's position is the rewriteIndex that RewriteUrl expects.
		/// </summary>
		static readonly string[] URL_REWRITE_LIST = new string[] { "UnblockSolution.aspx" };
		#endregion
	}
}
