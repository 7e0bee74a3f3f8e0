/*
 * Base for mail filter configuration dialogs. It uses the MailFilterDialog template type and
 * requires authentication, unlike PluginDialog. ModuleGuids is left to each filter.
 */
using System;

namespace PellaLor.Common.Web.Plugins.Filters
{
    public abstract class MailFilterConfigurationDialog<TREQUESTCONTEXT> : PolicyPluginConfigurationDialog<TREQUESTCONTEXT>, IMailFilterDialog where TREQUESTCONTEXT : RequestHandlerContext
    {
        #region Constructors and destructors

        protected MailFilterConfigurationDialog(string dialogName, string templateName)
            : base(dialogName, templateName, TemplateTypeEnum.MailFilterDialog)
        {
            
        }

        #endregion

        #region Overridden members

        public abstract Guid[] ModuleGuids { get; }


        /// <summary>
        /// Overrides PluginDialog's false; the Delete security type is kept.
        /// </summary>
        public override bool RequiresAuthentication
        {
            get
            {
                return true;
            }
        }

        #endregion
    }
}
