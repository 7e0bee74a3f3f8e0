/*
 * Renders the "update" administration page and declares that it requires authentication and the
 * REGULAR_ADMINISTRATOR security type. Each request emits the default template and returns 200 OK.
 * The page embeds a productUpdateSettingsInfo JavaScript variable with one entry, localized for
 * the language, for each item returned by GetIncludeUpdateSettings from the cached update-manager
 * settings. GetProductUpdateSettingsInfoList is also called by the web method handler to answer
 * its list request, so the page and that request produce the same data.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Administration.Pages.Administration.Update.JSON;
using PellaLor.Enterprise.Administration.Resources.Text;

namespace PellaLor.Enterprise.Administration.Pages.Administration.Update
{
    internal sealed class EnterpriseUpdatePageHandler : EnterprisePageHandler
    {
        internal EnterpriseUpdatePageHandler() : base("update") { }

        #region EnterprisePageHandler overrides

        public override SecurityTypeEnum RequiredSecurityType
        {
            get { return SecurityTypeEnum.REGULAR_ADMINISTRATOR; }
        }

        public override bool RequiresAuthentication { get { return true; } }

        protected override PellaLor.Common.Net.Http.HttpErrorCodeEnum ProcessRequestCallback(EnterprisePageHandlerContext handlerContext)
        {
            EmitDefaultTemplate(handlerContext);
            return PellaLor.Common.Net.Http.HttpErrorCodeEnum.OK;// Return 200 OK, rendering the page
        }

        /// <summary>
        /// Any exception while building or emitting the list is swallowed, so the page still
        /// renders. If building the list throws, EmitJavaScriptVariable is never called, and client
        /// script has to cope with the variable being absent.
        /// </summary>
        protected override void InitializeCustomJavaScriptVariables(int languageID, CustomJavaScriptEmitter emitter)
        {
            try
            {
                emitter.EmitJavaScriptVariable("productUpdateSettingsInfo",
                                               GetProductUpdateSettingsInfoList(languageID));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The template's {0} receives the update-found text and {1} the configure-action text. A
        /// template with a higher placeholder index makes string.Format throw.
        /// </summary>
        protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
        {
            return string.Format(dialogTemplate,
                EnterpriseAdministrationUpdateTextResources.GetText(languageID, EnterpriseAdministrationUpdateTextEnum.EnterprisePageUpdateEngineUpdateFound),
                EnterpriseAdministrationUpdateTextResources.GetText(languageID, EnterpriseAdministrationUpdateTextEnum.EnterprisePageUpdateEngineConfigureAction)
                );
        }
        #endregion

        /// <summary>
        /// Creates a new list on each call and returns it empty when there are no settings.
        /// </summary>
        internal static List<ProductUpdateSettingInfo> GetProductUpdateSettingsInfoList(int languageID)
        {
            var productUpdateSettingsInfo = new List<ProductUpdateSettingInfo>();
            foreach(var updateManager in EnterpriseCacheManager.GetUpdateManagerSettings(true).GetIncludeUpdateSettings())
            {
                productUpdateSettingsInfo.Add(new ProductUpdateSettingInfo(updateManager, languageID));
            }
            return productUpdateSettingsInfo;
        }
    }
}
