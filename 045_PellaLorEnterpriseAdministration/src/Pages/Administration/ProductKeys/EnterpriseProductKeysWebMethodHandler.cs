/*
 * Serves the product-key web methods of the administration pages: listing keys for the data grid,
 * adding a key, extending a license's mailbox count, checking an extension token and forcing a new
 * log-on. Requests are dispatched by context name alone, and each method writes JSON, returns a
 * bare status code or throws a JSONException carrying a message and a status. Data is read from
 * and invalidated in EnterpriseCacheManager, so methods that change licenses clear the caches that
 * later reads depend on. Mailbox counts per license type come from the EnterpriseLicenseHelper
 * that a subclass passes to the constructor.
 */
using System;
using System.Web;
using System.Collections.Generic;
using PellaLor.Enterprise.Administration.WebMethods;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Administration;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Common.Web.Controls.Datagrid.JSON;
using PellaLor.Enterprise.Administration.Pages.Administration.ProductKeys.JSON;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Common.License;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Common.UserDirectory;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Enterprise.Administration.Pages.Administration.ProductKeys
{
	/// <summary>
	/// Web method handler for product keys.
	/// </summary>
	public abstract class EnterpriseProductKeysWebMethodHandler : EnterpriseWebMethodRequestHandler
	{
		#region Constants
		private const string METHOD_ADD_PRODUCTKEY = "addproductkey";
		private const string METHOD_FORCE_LOGIN = "forcelogin";
		private const string METHOD_GET_PRODUCTKEYS = "productkeys";
		private const string METHOD_EXTEND_MAILBOX_COUNT = "extendmailboxcount";
		private const string METHOD_CHECK_FORCE_EXTEND_MAILBOX_COUNT = "checkforceextendmailboxcount";
		
		/// <summary>
		/// Generated once when the type is initialized and shared by every instance, so it stays
		/// fixed for the life of the process and changes on restart; CheckForceExtendMailboxCount
		/// accepts only a request whose "emc" value equals it.
		/// </summary>
		internal readonly static string EXTEND_MAILBOX_COUNT_QUERYSTRING_PARAMETER_VALUE = Guid.NewGuid().ToString("N");

		#endregion Constants

		#region Methods

		/// <summary>
		/// Handler for Add Product Key.
		/// </summary>
		/// <param name="handlerContext">The <see cref="EnterpriseWebMethodContext"/>.</param>
		/// <returns>The HTTP status code</returns>
		private static HttpErrorCodeEnum AddProductKey(EnterpriseWebMethodContext handlerContext)
		{
			// get the data from the querystring:
			PellaLor.Common.License.LicenseData.ProductKeyData productKeyData = JSONHelper.FromJSON<PellaLor.Common.License.LicenseData.ProductKeyData>(handlerContext);
			// A body that deserializes to null is answered with 500 instead of a validation
			// message.
			if (productKeyData != null)
			{
				Guid licenseID = Guid.Empty;
				string message;

				// licenseID is passed by value, so it is still Guid.Empty when it reaches the
				// upgrade check below.
				bool success = ((IAdminInteraction)ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current).UseProductKey(productKeyData.KeyType,
																				productKeyData.ProductKey,
																				handlerContext.LanguageID,
																				licenseID,
																				out message);
				if (success)
				{
					// Reads license data with the cache bypassed, so the upgrade check sees the
					// key that was just added.
					LicenseDataList licenseDataList = EnterpriseCacheManager.GetLicenseData(false);
					uint extendableMailboxCount;
					uint currentMailboxCount;
					uint candidateMailboxCount ;
					uint extendableMailboxCountUpgradeOption;
					// When the new key makes the license eligible for a larger mailbox count, the
					// current, candidate and extendable counts go back as JSON so the client can
					// offer the extension, and the installation-details cache is left as it is.
					if (licenseDataList.IsCandidateForMailboxCountUpgrade(productKeyData.KeyType, licenseID, out extendableMailboxCountUpgradeOption, out currentMailboxCount, out candidateMailboxCount, out extendableMailboxCount))
					{
						IsCandidateForMailboxCountUpgradeData isCandidateForMailboxCountUpgradeData = new IsCandidateForMailboxCountUpgradeData(productKeyData.KeyType, currentMailboxCount, candidateMailboxCount, extendableMailboxCount, extendableMailboxCountUpgradeOption);
                        return JSONHelper.OutputJSON(handlerContext, isCandidateForMailboxCountUpgradeData);
					}
					EnterpriseCacheManager.ClearInstallationDetails();
					return HttpErrorCodeEnum.No_Content;
				}

				// Failure is reported as 406 with the message from UseProductKey, or with a fixed
				// text when that message is null or empty.
				throw new JSONException(
					!string.IsNullOrEmpty(message)
						? message
						: "Invalid product key",
						HttpErrorCodeEnum.Not_Acceptable,
						false);
			}
			return HttpErrorCodeEnum.Internal_Server_Error;
		}

		private static HttpErrorCodeEnum CheckForceExtendMailboxCount(EnterpriseWebMethodContext handlerContext)
		{
			// A missing "emc" value yields null, which never equals the token, so such requests
			// get 406.
			string isValid = handlerContext.GetRequestValue("emc", null);
			if (isValid == EXTEND_MAILBOX_COUNT_QUERYSTRING_PARAMETER_VALUE)
			{
				return HttpErrorCodeEnum.No_Content;
			}
			return HttpErrorCodeEnum.Not_Acceptable;
		}

		private static HttpErrorCodeEnum ExtendMailboxCount(EnterpriseWebMethodContext handlerContext)
		{
			IsCandidateForMailboxCountUpgradeData data = JSONHelper.FromJSON<IsCandidateForMailboxCountUpgradeData>(handlerContext);
			// Only data that passes Validate reaches ConvertLicense; anything else gets 406
			// without a message.
			if (data.Validate())
			{
				string resultMessage;
				// Convert.ToInt32 throws OverflowException for a count above int.MaxValue; a
				// conversion that reports failure becomes a 406 JSONException carrying its result
				// message.
				if (!ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.ConvertLicense(data.LicenseKeyType, Convert.ToInt32(data.CurrentLicenseMailboxCount), handlerContext.LanguageID, handlerContext.UsergroupID, out resultMessage))
				{
					throw new JSONException(resultMessage, HttpErrorCodeEnum.Not_Acceptable, false);
				}
				return HttpErrorCodeEnum.No_Content;
			}
			else
			{
				return HttpErrorCodeEnum.Not_Acceptable;
			}
		}


		/// <summary>
		/// Forces a new log on.
		/// </summary>
		/// <param name="handlerContext">The <see cref="EnterpriseWebMethodContext"/>.</param>
		/// <returns>The HTTP status code</returns>
		private static HttpErrorCodeEnum ForceLogin(EnterpriseWebMethodContext handlerContext)
		{
			((IAdminInteraction)ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current).ForceLogin(Guid.Empty);
			// After the forced log-on, the cached installation details, license data and user list
			// are all cleared, so the next reads fetch fresh values.
			EnterpriseCacheManager.ClearInstallationDetails();
			EnterpriseCacheManager.ClearLicenseData();
			EnterpriseCacheManager.ClearUserList();
			return HttpErrorCodeEnum.No_Content;
		}

		/// <summary>
		/// Gets the product keys.
		/// </summary>
		/// <param name="handlerContext">The <see cref="EnterpriseWebMethodContext"/>.</param>
		/// <returns>The HTTP status code</returns>
		private HttpErrorCodeEnum GetProductKeys(EnterpriseWebMethodContext handlerContext)
		{
			DataGridDataRequest dataGridDataRequest = DataGridDataRequest.Create<DataGridDataRequest>(handlerContext);
			List<LicenseData.ProductKeyData> filteredProductKeys = new List<LicenseData.ProductKeyData>();

			// A grid request with ForceRefresh set bypasses the license cache; keys from every
			// license are gathered into one list with no filtering here.
			bool useCache = !dataGridDataRequest.ForceRefresh;
			foreach (LicenseData licenseData in EnterpriseCacheManager.GetLicenseData(useCache))
			{
				filteredProductKeys.AddRange(licenseData.ProductKeys);
			}

			InstallationDetails installationDetails = EnterpriseCacheManager.GetInstallationDetails(true);
			// Installation details count as available only when a VIRUSfighterVersion is present;
			// a null or empty one marks them unavailable.
			bool isInstallationDetailsAvailable = !(string.IsNullOrEmpty(installationDetails.VIRUSfighterVersion));
			
			long defaultLicenseMailboxCount = 0;
			long virusLicenseMailboxCount = 0;
			long[] licenseCountList;
			_licenseHelper.GetProductMailboxCount(filteredProductKeys, out licenseCountList);
			// Slot 0 is reported as the default mailbox count and slot 1 as the virus count, so
			// the helper must hold at least two license types or the indexing throws
			// IndexOutOfRangeException.
			defaultLicenseMailboxCount = licenseCountList[0];
			virusLicenseMailboxCount = licenseCountList[1];

			long activationCount = 0;
			long deactivationCount = 0;
			foreach (IEnterpriseUser user in  EnterpriseCacheManager.GetUserList(true))
			{
				UserStateEnum userState = user.UserState;

				// The states are flags tested separately, so a user that carries both Activated
				// and DeActivated is counted in both totals.
				if ((userState & UserStateEnum.Activated) == UserStateEnum.Activated)
				{
					activationCount++;
				}

				if ((userState & UserStateEnum.DeActivated) == UserStateEnum.DeActivated)
				{
					deactivationCount++;
				}
			}

			return JSONHelper.OutputJSON(handlerContext, ProductKeyGridDataList.Create(filteredProductKeys, dataGridDataRequest, defaultLicenseMailboxCount, activationCount, virusLicenseMailboxCount, deactivationCount, isInstallationDetailsAvailable));
		}
		#endregion Methods

		#region Inherited Properties

		/// <summary>
		/// Gets the web method name(s) that the handler can serve.
		/// </summary>
		/// <value>The supported web method names.</value>
		public override string[] SupportedWebMethodNames
		{
			get
			{
				// Lists the five context names that ProcessRequestCallback dispatches on; a name
				// added to one must be added to the other.
				return new[] { METHOD_ADD_PRODUCTKEY, METHOD_FORCE_LOGIN, METHOD_GET_PRODUCTKEYS, METHOD_EXTEND_MAILBOX_COUNT, METHOD_CHECK_FORCE_EXTEND_MAILBOX_COUNT };
			}
		}

		/// <summary>
		/// Gets the required user security right for this web method request handler.
		/// </summary>
		/// <value>The required security type.</value>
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
			// Only the context name selects the method; the HTTP verb is not checked, and an
			// unknown name yields 404.
			switch (handlerContext.ContextName)
			{
				case METHOD_GET_PRODUCTKEYS:
					return GetProductKeys(handlerContext);
				case METHOD_ADD_PRODUCTKEY:
					return AddProductKey(handlerContext);
				case METHOD_FORCE_LOGIN:
					return ForceLogin(handlerContext);
				case METHOD_EXTEND_MAILBOX_COUNT:
					return ExtendMailboxCount(handlerContext);
				case METHOD_CHECK_FORCE_EXTEND_MAILBOX_COUNT:
					return CheckForceExtendMailboxCount(handlerContext);
			}
			return HttpErrorCodeEnum.Not_Found;
		}

		#endregion Inherited Methods

		/// <summary>
		/// Set once through the constructor by the subclass and read only by GetProductKeys for
		/// per-type mailbox totals.
		/// </summary>
		private readonly EnterpriseLicenseHelper _licenseHelper;


		/// <summary>
		/// Initializes a new instance of the <see cref="EnterpriseProductKeysWebMethodHandler"/> class.
		/// </summary>
		/// <param name="licenseHelper">The license helper.</param>
		protected EnterpriseProductKeysWebMethodHandler(EnterpriseLicenseHelper licenseHelper)
		{
			_licenseHelper = licenseHelper;
		}
	}
}
