/*
 * Defines an HTML control that passes the fixed name "htmleditor" to its base control.
 */
namespace PellaLor.Common.Web.Controls.HtmlEditor {
	public sealed class HtmlEditorHtmlControl<TREQUESTCONTEXT> : BaseHtmlControl<TREQUESTCONTEXT>
		where TREQUESTCONTEXT : RequestHandlerContext {

		public HtmlEditorHtmlControl()
			: base("htmleditor") {
		}
	}
}
