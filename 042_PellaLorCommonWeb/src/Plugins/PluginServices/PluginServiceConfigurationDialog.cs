/*
 * Serves as the base for plugin service configuration dialogs. It loads its template with the
 * plugin service dialog template type, always requires authentication and leaves ModuleGuids to
 * subclasses. Its footer puts a state-toggle button on the left and localized Save and Cancel
 * buttons on the right. Every button carries data-dismiss, so any of them closes the modal.
 */
using System;

using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Plugins;
using PellaLor.Common.Web.Resources.Text;

namespace PellaLor.Common.Web.Plugins.PluginServices
{
	public abstract class PluginServiceConfigurationDialog<TREQUESTCONTEXT>: PluginDialog<TREQUESTCONTEXT>, IPluginServiceDialog
			where TREQUESTCONTEXT : RequestHandlerContext
	{
		/// <summary>
		/// With one argument, the dialog name is also used as the template name.
		/// </summary>
		protected PluginServiceConfigurationDialog(string dialogName) : this(dialogName, dialogName) { }

		protected PluginServiceConfigurationDialog(string dialogName, string templateName) :
				base(dialogName, templateName, TemplateTypeEnum.PluginServiceDialog) { }

		public abstract Guid[] ModuleGuids { get; }

		public override bool RequiresAuthentication
		{
			get { return true; }
		}

		protected override string InitializeFooterTemplate(int languageID)
		{
			return
					"<div class='modal-footer site_modal_dialog_footer_bothsides_buttons'>" +
					"<div class='pull-left text-left'>" +
					"<button type='button' class='btn btn-default site-btn-toggleservicestate' data-dismiss='modal'></button>" +
					"</div>" +
					"<div class='pull-right text-right'>" +
					"<button type='button' class='btn btn-primary site-btn-save' data-dismiss='modal'>" + CommonPhrases.GetText(languageID, CommonPhrases.Save) + "</button>" +
					"<button type='button' class='btn btn-default site-btn-cancel site-btn-margin-left' data-dismiss='modal'>" + CommonPhrases.GetText(languageID, CommonPhrases.Cancel) + "</button>" +
					"</div>" +
					"</div>";
		}
	}
}
