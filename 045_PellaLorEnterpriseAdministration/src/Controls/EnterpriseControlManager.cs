/*
 * Sends GET requests for /ctrl/<name> URLs to plugin HTML controls. Each manager instance builds
 * its map when constructed, by scanning the plugin paths for DLLs with IHtmlControl types, and
 * keys each control by its Name. ProcessRequest finds the handler from the context name and checks
 * authentication and security type. It then runs the handler and assigns its result to the
 * response, writing any failure as a JSON error body with its status code.
 */
using System;
using System.Collections.Generic;
using System.Web;
using PellaLor.Common;
using PellaLor.Common.IO;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Web.Controls;

namespace PellaLor.Enterprise.Administration.Controls
{
	public abstract class EnterpriseControlManager
	{
		protected readonly Dictionary<string, BaseHtmlControl<EnterpriseControlContext>> _controlHandlerMap = EnterpriseControlManager.InitializeControlHandlerMap();

		protected EnterpriseControlManager()
		{ }

		private static Dictionary<string, BaseHtmlControl<EnterpriseControlContext>> InitializeControlHandlerMap()
		{
			Dictionary<string, BaseHtmlControl<EnterpriseControlContext>> controlHandlerMap = new Dictionary<string, BaseHtmlControl<EnterpriseControlContext>>();

			foreach (AssemblyInspector.AssemblyInformation assemblyInformation in AssemblyInspector.PerformSearch(Configuration.PluginPaths, new Type[] { typeof(IHtmlControl) }, "*.dll", false))
			{
				foreach (string typeName in assemblyInformation.TypeNames)
				{
					// The as cast yields null for types that are not
					// BaseHtmlControl<EnterpriseControlContext>, and those types are skipped.
					BaseHtmlControl<EnterpriseControlContext> control = AssemblyInspector.CreateGenericInstance<EnterpriseControlContext>(typeName, assemblyInformation.Filename) as BaseHtmlControl<EnterpriseControlContext>;
					// Dictionary.Add throws on a duplicate key, so two plugins exposing the same
					// control Name stop the map from being built.
					if (control != null)
						controlHandlerMap.Add(control.Name, control);
				}
			}

			return controlHandlerMap;
		}

		/// <returns>true if the control could be processed; otherwise false</returns>
		public bool ProcessRequest(HttpContext context)
		{
			switch (context.Request.HttpMethod)
			{
				case "GET":
					EnterpriseControlContext controlContext = new EnterpriseControlContext(context);
					BaseHtmlControl<EnterpriseControlContext> handler;

					// A null context name (not a /ctrl/ URL) or an unknown name falls through to
					// return false, as do all non-GET methods.
					if ((controlContext.ContextName != null) && _controlHandlerMap.TryGetValue(controlContext.ContextName, out handler))
					{
						JSONException error = null;

						// The security check compares enum values, so a higher SecurityTypeEnum
						// value counts as more privilege.
						if (handler.RequiresAuthentication)
						{
							if (!controlContext.IsAuthenticated)
								error = new JSONException("Authentication required", HttpErrorCodeEnum.Unauthorized, false);
							else if (handler.RequiredSecurityType > controlContext.UserSecurityType)
								error = new JSONException("Higher security type required", HttpErrorCodeEnum.Unauthorized, false);
						}

						if (error == null)
						{
							try
							{
								handler.ProcessRequest(controlContext).Assign(context);
							}
							catch (JSONException ex)
							{
								error = ex;
							}
							catch (Exception ex)
							{
								// Unexpected exceptions are wrapped as an internal server error;
								// JSONExceptions from the handler keep their own code.
								error = new JSONException("An unknown error occurred", ex, HttpErrorCodeEnum.Internal_Server_Error, true);
							}
						}

						if (error != null)
						{
							// The error's code sets the response status before the JSON body is
							// written.
							error.ErrorCode.Assign(context);

							controlContext.Response.ContentType = "application/json";
							controlContext.WriteContent(error.ToJSON());
						}

						// True even when an error body was written, because the control was found
						// and the request answered.
						return true;
					}
					break;
			}
			return false;
		}
	}
}
