/*
 * Answers the single web method "publickey", without authentication or caching, by writing
 * PublicKeyData.Create() as JSON. That is the shared key's exponent and modulus in hex, read from
 * EncryptionProvider on every request.
 */
namespace PellaLor.Common.Web.WebMethods.Security
{
	#region

	using Net.Http;
	using JSON;

	#endregion

	/// <summary>
	/// Handles WebMethod requests that are related to the security.
	/// </summary>
	internal sealed class SecurityWebMethodHandler<TREQUESTCONTEXT> : WebMethodRequestHandler<TREQUESTCONTEXT>
		where TREQUESTCONTEXT : RequestHandlerContext
	{
		public override string[] SupportedWebMethodNames { get { return(new string[] { "publickey", }); } }
		public override bool RequiresAuthentication { get { return (false); } }
		protected override bool SupportsCaching { get { return (false); } }

		protected override HttpErrorCodeEnum ProcessRequestCallback(TREQUESTCONTEXT handlerContext)
		{
			return (JSONHelper.OutputJSON(handlerContext, PublicKeyData.Create()));
		}
	}
}
