/*
 * Wraps a multiline text box so that its stored text never contains angle brackets or double
 * quotes. Each of those characters is swapped for a placeholder token. The Text setter encodes and
 * the getter decodes, so server code always sees the real characters. A script registered for each
 * instance does the same in the browser: it decodes the field once the document is ready and
 * encodes it again when any form is submitted.
 */
#region Imports

using PellaLor.Common.Datatypes;
using System.Web.UI;
using System.Web.UI.WebControls;

#endregion

namespace PellaLor.Common.Web.Controls {
	/// <summary>
	/// Renders a very simple HTML editor.
	/// </summary>
	public sealed class HtmlTextEditor: TextBox {
		/// <summary>
		/// Constructor.
		/// </summary>
		public HtmlTextEditor() {
			// Assigns the base property directly because the override below throws away every
			// assignment.
			base.TextMode = TextBoxMode.MultiLine;
		}

		#region Public properties

		/// <summary>
		/// Text editor mode. (This is always multiline!)
		/// </summary>
		public override TextBoxMode TextMode {
			get {
				return TextBoxMode.MultiLine;
			}

			// Assignments are ignored, so the editor can't be switched out of multiline mode.
			set {
			}
		}

		/// <summary>
		/// Gets or sets the contents of the editor.
		/// </summary>
		public override string Text {
			get {
				return FormatContentForDisplay(base.Text);
			}

			set {
				// For example, "a<b>" is stored as "a[![b]!]", and the getter turns it back into
				// "a<b>".
				base.Text = FormatContentForStorage(value);
			}
		}
		#endregion

		#region Private members

		private static string FormatContentForStorage(string content) {
			return Functions.Replace(content, new Pair<string, string>("<", "[!["),
				new Pair<string, string>(">", "]!]"),
				new Pair<string, string>("\"", "%&%"));
		}

		private static string FormatContentForDisplay(string content) {
			return Functions.Replace(content, new Pair<string, string>("[![", "<"),
				new Pair<string, string>("]!]", ">"),
				new Pair<string, string>("%&%", "\""));
		}
		#endregion

		/// <summary>
		/// Create child controls.
		/// </summary>
		protected override void CreateChildControls() {
			base.CreateChildControls();
			// ClientID goes into both function names and the registration key, so several editors
			// on one page don't overwrite each other's functions. The brackets in the decode
			// regexes are escaped because they are special characters in a JavaScript regex.
			string script =
				"<script type=\"text/javascript\">\n<!--\n"
					+ "function HtmlTextEditorEncode" + ClientID + "(){var obj=jQuery('#" + ClientID + "');var value=obj.val();"
					+ "obj.val(value.replace(/</g, '[!['"
					+ ").replace(/>/g, ']!]').replace(/\"/g,'%&%'));}"
					+ "function HtmlTextEditorDecode" + ClientID + "(){var obj=jQuery('#" + ClientID + "');var value=obj.val();"
					+ "obj.val(value.replace(/\\[!\\[/g, '<'"
					+ ").replace(/\\]!\\]/g, '>').replace(/%&%/g,'\"'));}"
					+ "jQuery(document).ready(function(){HtmlTextEditorDecode" + ClientID + "();jQuery('form').submit(function(){"
					+ "HtmlTextEditorEncode" + ClientID + "();});});"
					+ "\n// -->\n</script>";
			ASPNetHelper.RegisterClientScriptBlock(Page, "JS_HtmlTextEditorGlobal" + ClientID, script);
		}
	}
}
