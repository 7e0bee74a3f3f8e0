using System;

using PellaLor.Common.Policy.PolicyAction.Quarantine.Service;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Net.Http;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Policy.PolicyAction.Quarantine.Service.Security;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Web.Plugins.PageControl.QuarantineUnlock.JSON;

namespace PellaLor.Common.Web.Plugins.PageControl.QuarantineUnlock.WebMethods
{
	#region QuarantineUnlockPageControlWebMethodHandler
	/// <summary>
	/// Handles web method requests for the QuarantineUnlock page control.
	/// </summary>
	public sealed partial class QuarantineUnlockPageControlWebMethodHandler<TREQUESTCONTEXT, TADMININTERACTION> :
		PluginPageControlWebMethodHandler<TREQUESTCONTEXT, TADMININTERACTION>
		where TREQUESTCONTEXT : RequestHandlerContext where TADMININTERACTION : Administration.IAdminInteraction
	{
		#region Constant
		private const string METHOD_QUARANTINE_UNLOCK = "quarantineunlock";
		#endregion Constant

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="QuarantineUnlockPageControlWebMethodHandler"/> class.
		/// </summary>
		public QuarantineUnlockPageControlWebMethodHandler() :
			base(QuarantinePolicyActionService.MODULE_GUID)
		{
			// Left blank intentionally
		}
		#endregion Constructors

		#region Private
		#region Method
		/// <summary>
		/// Unlocks the quarantined email. The email is either removed from the quarantine and relayed to the recipient. Or the quarantined email is 
		/// deleted, but not relayed.
		/// </summary>
		/// <param name="handlerContext">The request handler context.</param>
		/// <returns>The HTTP request status codes <see cref="HttpErrorCodeEnum.No_Content"/> or <see cref="HttpErrorCodeEnum.Bad_Request"/>.</returns>
		private HttpErrorCodeEnum QuarantineUnlock(TREQUESTCONTEXT handlerContext)
		{
			// Deserialize the request data into a request object
			QuarantineUnlockRequestData data = JSONHelper.FromJSON<QuarantineUnlockRequestData>(handlerContext);
      byte[] byteFrom;
      byte[] byteGuid;

			// Verify that the request type is valid
			if(!String.IsNullOrEmpty(data.Data) && !String.IsNullOrEmpty(data.Sec))
			{
				// Validate the provided security token
				if(!UnauthenticatedValidator.ValidateToken(data.Sec, data.Data))
				{
					throw new JSONException("Failed to validate security token", HttpErrorCodeEnum.Forbidden, false);
				}

				// Get the bytes ...
        byteFrom = Conversion.ConvertHexToBytes(data.Data);
				// ... to retrieve ..
				byteGuid = new byte[16];

				// ... the two guids
				Buffer.BlockCopy(byteFrom, 0, byteGuid, 0, 16);
				Guid mailId = new Guid(byteGuid);
				Buffer.BlockCopy(byteFrom, 16, byteGuid, 0, 16);
				Guid userId = new Guid(byteGuid);

				// Verify that we have found a valid user id
				if(userId != Guid.Empty)
				{
					// Perform the unlock and downgrade the score
					UnlockMail(mailId, userId);
					return HttpErrorCodeEnum.No_Content;
				}
        throw new JSONException("Failed to validate userID", HttpErrorCodeEnum.Bad_Request, false);
			}

			//Check for logged in user
			if (!String.IsNullOrEmpty(data.MailID) && !String.IsNullOrEmpty(data.UserID))
			{
				Guid mailId = new Guid(data.MailID);
				Guid userId = new Guid(data.UserID);

				// Without a security token only the logged in user unlocks his own mail
				if (!handlerContext.IsAuthenticated || userId != handlerContext.UniqueUserID)
				{
					throw new JSONException("Authentication required", HttpErrorCodeEnum.Unauthorized, false);
				}

				if (userId != Guid.Empty)
				{
					// Perform the unlock and downgrade the score
					UnlockMail(mailId, userId);
					return HttpErrorCodeEnum.No_Content;
				}
        throw new JSONException("Failed to validate userID", HttpErrorCodeEnum.Bad_Request, false);
			}

      throw new JSONException("Failed to validate request", HttpErrorCodeEnum.Bad_Request, false);
		}
		#endregion Method
		#endregion Private

		#region Public
		/// <summary>
		/// Gets a value that indicates whether this handler requires authentication.
		/// </summary>
		/// <value></value>
		/// <returns>True if authentication is required; otherwise, false.</returns>
		public override bool RequiresAuthentication
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Gets the supported web method sequences, the handler provides.
		/// As a rule the web method name always have to be all lowercased, to facilitate
		/// simple signature generation.
		/// </summary>
		/// <value>The supported web method names.</value>
		public override string[] SupportedWebMethodNames
		{
			get
			{
				return
					new string[] {
						METHOD_QUARANTINE_UNLOCK
					};
			}
		}
		#endregion Public

		#region Protected
		/// <summary>
		/// Processes the requests incoming via the <see cref="Session"/> instance.
		/// In general, the inheriting class of the abstract handler only should
		/// perform validation and deserialization into the domain model.
		/// </summary>
		/// <param name="handlerContext">The request handler context.</param>
		/// <returns>The outgoing stream.</returns>
		protected override HttpErrorCodeEnum ProcessRequestCallback(TREQUESTCONTEXT handlerContext)
		{
			switch(handlerContext.ContextName.Substring(32))
			{
				case METHOD_QUARANTINE_UNLOCK:
					{
						return this.QuarantineUnlock(handlerContext);
					}
			}

			return HttpErrorCodeEnum.Not_Found;
		}
		#endregion Protected
	}
	#endregion QuarantineUnlockPageControlWebMethodHandler
}
