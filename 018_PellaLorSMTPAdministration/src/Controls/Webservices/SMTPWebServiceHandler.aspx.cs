/*
 * Checks each web service request before handing it to the base handler factory. The response is
 * marked non-cacheable. The service name is resolved from the URL segments, and the request is
 * refused unless cached security settings exist and the service is enabled. When IP checking is
 * on, the caller's host address must also be in the allow list. Any HttpException or other
 * exception is written as status text and status code, and the method then returns null instead of
 * a handler.
 */
using System;
using System.Web;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Web.Controls.WebServices;
using HttpException = PellaLor.Common.Net.Http.HttpException;

namespace PellaLor.SMTP.Administration.Controls.Webservices
{
	public sealed class SMTPWebServiceHandler : WebServiceHandler
	{
		#region [-- Public Methods --]

		public override IHttpHandler GetHandler(HttpContext context, string requestType, string url, string pathTranslated)
		{
			context.Response.Cache.SetCacheability(HttpCacheability.NoCache);

			try
			{
				string webServiceName = GetWebServiceName(context.Request.Url.Segments);
				string hostAddress = context.Request.UserHostAddress;

				if (String.IsNullOrEmpty(webServiceName))
				{
					// An empty or missing service name gets the same Not_Found result as an
					// unknown or disabled service.
					throw new HttpException(HttpErrorCodeEnum.Not_Found);
				}

				Common.Web.Controls.WebServices.WebServiceSecuritySettingsList webServiceSecuritySettingsList =
					CacheManager.GetWebServiceSecuritySettingsList(false);

				if (webServiceSecuritySettingsList == null)
				{
					// If no security settings list is cached, every service is refused with
					// Forbidden.
					throw new HttpException(HttpErrorCodeEnum.Forbidden);
				}

				Common.Web.Controls.WebServices.WebServiceSecuritySettings webServiceSecuritySettings =
					webServiceSecuritySettingsList[webServiceName];

				if (webServiceSecuritySettings == null || !webServiceSecuritySettings.ServiceEnabled)
				{
					throw new HttpException(HttpErrorCodeEnum.Not_Found);
				}

				// The address list is checked only when the AllowIpAddress flag is set; otherwise
				// any host address passes.
				if ((webServiceSecuritySettings.SecurityType & Common.Web.Controls.WebServices.WebServiceSecurityTypeEnum.AllowIpAddress) == Common.Web.Controls.WebServices.WebServiceSecurityTypeEnum.AllowIpAddress &&
					(!webServiceSecuritySettings.IpAddressList.Contains(hostAddress)))
				{
					throw new HttpException(HttpErrorCodeEnum.Forbidden);
				}

				return base.GetHandler(context, requestType, url, pathTranslated);
			}
			catch (HttpException ex)
			{
				// Writes the status code and description to the body, and adds the message after "
				// ; " when it is not empty.
				context.Response.Write(ex.StatusCode + " " + ex.StatusDescription);

				if (!String.IsNullOrEmpty(ex.Message))
				{
					context.Response.Write(" ; " + ex.Message);
				}

				context.Response.StatusCode = ex.StatusCode;
				context.Response.StatusDescription = ex.StatusDescription;
			}
			catch (Exception ex)
			{
				// Any other exception is reported as Internal_Server_Error and always includes its
				// message.
				context.Response.Write(HttpErrorCodeEnum.Internal_Server_Error + " " + HttpErrorCodeEnum.Internal_Server_Error.ToString() + " ; " +
					ex.Message);
				context.Response.StatusCode = (int) HttpErrorCodeEnum.Internal_Server_Error;
				context.Response.StatusDescription = HttpErrorCodeEnum.Internal_Server_Error.ToString();
			}

			return null;
		}

		#endregion
	}
}
