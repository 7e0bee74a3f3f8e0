using PellaLor.Common.Web;
using PellaLor.Common.Web.Dialogs;

namespace PellaLor.Enterprise.Administration.Dialogs
{
	/// <summary>
	/// A dialog of the administration console: it answers with its title, body, footer and i18
	/// strings as JSON, built from the template App\Templates\Dialogs\&lt;template name&gt;.html.
	/// The dialog manager finds every non-abstract subclass in the plug-in paths.
	/// </summary>
	public abstract class EnterpriseDialogHandler : BaseDialog<EnterpriseDialogContext>
	{
		/// <summary>
		/// A dialog whose template has its name.
		/// </summary>
		protected EnterpriseDialogHandler(string name)
			: base(name)
		{ }

		/// <summary>
		/// A dialog that shares a template with others (e.g. "contact" for the sales and support dialogs).
		/// </summary>
		protected EnterpriseDialogHandler(string name, string templateName)
			: base(name, templateName)
		{ }
	}
}
