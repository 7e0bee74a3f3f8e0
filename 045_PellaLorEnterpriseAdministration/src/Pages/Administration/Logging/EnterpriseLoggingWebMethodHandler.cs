using PellaLor.Enterprise.Administration.WebMethods;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Web;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Web.Administration;
using PellaLor.Common.Web.Administration.Client;

namespace PellaLor.Enterprise.Administration.Pages.Administration.Logging
{
	/// <summary>
	/// Web method handler for logging.
	/// </summary>
	public abstract class EnterpriseLoggingWebMethodHandler<TLOGSETTINGSDATA> : EnterpriseWebMethodRequestHandler where TLOGSETTINGSDATA : IDiagnosticsSettings, new()
	{
		#region Constants

		private const string METHOD_LOG_SETTING = "logsettings";

		#endregion Constants

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="EnterpriseLoggingWebMethodHandler{TLOGSETTINGSDATA}"/> class.
		/// </summary>
		protected EnterpriseLoggingWebMethodHandler()
		{
		}

		#endregion Constructors

		#region Inherited Properties

		/// <summary>
		/// Gets the web method name(s) that the handler can serve.
		/// </summary>
		/// <value>The supported web method names.</value>
		public override string[] SupportedWebMethodNames
		{
			get
			{
				return new[] { METHOD_LOG_SETTING };
			}
		}

		/// <summary>
		/// Gets the required user security rights for this web method request handler.
		/// </summary>
		/// <value>the required security type.</value>
		public override SecurityTypeEnum RequiredSecurityType
		{
			get
			{
				return SecurityTypeEnum.AdministratorIDBasedManageLogging_MC;
			}
		}

		#endregion Inherited Properties

		#region Inherited Methods

		/// <summary>
		/// This method is called to have the handler process requests.
		/// </summary>
		/// <returns>The HTTP status code</returns>
		/// <param name="handlerContext">The <see cref="EnterpriseWebMethodContext"/>.</param>
		protected override HttpErrorCodeEnum ProcessRequestCallback(EnterpriseWebMethodContext handlerContext)
		{
			// The handler serves only the "logsettings" method, so any other context name falls
			// through to Not_Found below.
			switch (handlerContext.ContextName)
			{
				case METHOD_LOG_SETTING:
					{
						// Only GET and POST are handled; other verbs break out of the switch and
						// also get Not_Found.
						switch (handlerContext.HttpVerb)
						{
							case HttpVerbEnum.GET:
								{
									return GetLogSettings(handlerContext);
								}
							case HttpVerbEnum.POST:
								{
									return SetLogSettings(handlerContext);
								}
						}
						break;
					}
			}
			return HttpErrorCodeEnum.Not_Found;
		}

		#endregion Inherited Methods

		#region Methods

		/// <summary>
		/// Handler for getting log settings.
		/// </summary>
		/// <param name="handlerContext">The <see cref="EnterpriseWebMethodContext"/>.</param>
		/// <returns>The HTTP status code</returns>
		protected static HttpErrorCodeEnum GetLogSettings(EnterpriseWebMethodContext handlerContext)
		{
			// The settings come from the administration client on every request, not from a local
			// cache.
			return JSONHelper.OutputJSON((RequestHandlerContext)handlerContext, ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.GetDiagnosticsSettings());
		}

		/// <summary>
		/// Handler for setting log settings
		/// </summary>
		/// <param name="handlerContext">The <see cref="EnterpriseWebMethodContext"/>.</param>
		/// <returns>HTTP status code</returns>
		private static HttpErrorCodeEnum SetLogSettings(EnterpriseWebMethodContext handlerContext)
		{
			// TLOGSETTINGSDATA must have a parameterless constructor so the JSON body can be
			// deserialised into a concrete type.
			IDiagnosticsSettings settings = JSONHelper.FromJSON<TLOGSETTINGSDATA>(handlerContext);
			ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.SetDiagnosticsSettings(settings);
			// A successful save sends no body, so the client must not expect the stored settings
			// back.
			return HttpErrorCodeEnum.No_Content;
		}

		#endregion Methods
	}
}
