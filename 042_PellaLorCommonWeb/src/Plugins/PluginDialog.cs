/*
 * Base for plugin dialogs that passes the name, template and template type straight to BaseDialog
 * and sets their access rules.
 */
using System;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Web.Dialogs;

namespace PellaLor.Common.Web.Plugins
{
    public abstract class PluginDialog<TREQUESTCONTEXT> : BaseDialog<TREQUESTCONTEXT> where TREQUESTCONTEXT : RequestHandlerContext
    {
        protected PluginDialog(String dialogName, String templateName, TemplateTypeEnum templateType)
            : base(dialogName, templateName, templateType)
        {
        }

        #region Overridden properties

        public override SecurityTypeEnum RequiredSecurityType
        {
            get
            {
                // Delete security type, while RequiresAuthentication is false;
                // MailFilterConfigurationDialog switches authentication back on.
                return SecurityTypeEnum.Delete;
            }
        }

        public override bool RequiresAuthentication
        {
            get
            {
                return false;
            }
        }

        #endregion
    }
}
