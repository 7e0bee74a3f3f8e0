using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web;
using PellaLor.SMTP.Resources.Text;

namespace PellaLor.SMTP.Administration.Resources.Text
{
	/// <summary>
	/// Provides access to texts in the modal dialog common phrases text section.
	/// </summary>
	sealed internal class SMTPModalDialogCommonPhrases : ISMTPTextSection
	{
		#region Constants

		/// <summary>
		/// Unique name of the text section.
		/// </summary>
		private const string TEXT_SECTION = "SMTPModalDialogCommonPhrases";

		/// <summary>
		/// Text ID for phrase: 'You can not move this user to the selected 
		/// usergroup. |BR| This e-mail address: |EMAIL| is not in the allowed 
		/// domains of the selected usergroup'.
		/// </summary>
		internal const int TextIDCannotMoveEmailAddress = 0;

		/// <summary>
		/// Text ID for phrase: 'You can not move this user to the selected 
		/// usergroup. |BR| These e-mail addresses: |EMAIL| are not in the 
		/// allowed domains of the selected usergroup'.
		/// </summary>
		internal const int TextIDCannotMoveEmailAddresses = 1;

		#endregion

		#region Private variables

		/// <summary>
		/// Contains the default texts.
		/// </summary>
		private static readonly string[] TEXT = 
		{
			"You can not move this user to the selected usergroup. " +
			"|BR| This e-mail address: |EMAIL| is not in the allowed " + 
			"domains of the selected usergroup",

			"You can not move this user to the selected usergroup. " +
			"|BR| These e-mail addresses: |EMAIL| are not in the " +
			"allowed domains of the selected usergroup",
		};

		#endregion

		#region Public methods

		/// <summary>
		/// Gets the specified text.
		/// The supplied parameter will be substituted for the placeholder 
		/// 'EMAIL' in the text.
		/// </summary>
		/// <param name="languageID">Language ID.</param>
		/// <param name="textID">Text ID.</param>
		/// <param name="parameter">Parameter to substitute.</param>
		/// <returns>The requested text.</returns>
		internal static string GetText(
			int languageID, 
			int textID, 
			string parameter)
		{
			// TEXT[textID] is evaluated before the lookup, so only IDs 0 and 1 are valid; any
			// other value throws IndexOutOfRangeException.
			string text = TextResource.GetText(
				languageID, 
				TEXT_SECTION, 
				textID, 
				TEXT[textID]);

			// Only the two move-user phrases are passed through string.Format; any other text is
			// returned exactly as looked up.
			if (textID == TextIDCannotMoveEmailAddress
				|| textID == TextIDCannotMoveEmailAddresses)
			{
				// Format argument 0 is a double line break and argument 1 is the parameter wrapped
				// in bold tags, with the parameter inserted as given.
				text = string.Format(text, "<br/><br/>", "<b>" + parameter + "</b>");
			}

			return text;
		}

		/// <summary>
		/// Copies the text section, unique name, and texts inside the text section 
		/// to the supplied references.
		/// Required for displaying unlocalized text in the text editor.
		/// </summary>
		/// <param name="textSection">Target variable for the text section 
		/// strings.</param>
		/// <param name="text">Target variable for the text strings.</param>
		public void DebugOnlyGetTextSectionStrings(
			out string textSection, 
			out string[] text)
		{
			textSection = TEXT_SECTION;
			// This hands out the same array instance, not a copy, so writing to it changes the
			// default texts for every caller.
			text = TEXT;
		}

		#endregion
	}
}
