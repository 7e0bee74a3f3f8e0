/*
 * Names the kinds of template: page, control, and four dialog variants.
 */
namespace PellaLor.Common.Web
{
	public enum TemplateTypeEnum
	{
		Page,

		Dialog,

		MailFilterDialog,

		PolicyActionDialog,

		PluginServiceDialog,

		Control,
	}
}
