/*
 * Adds localized validator messages to a name/value text collection. An entry is added only when
 * its flag is set in the validator bitmask and its key is not already present.
 */
using System;
using System.Collections.Specialized;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Web.Controls.FormValidation {
	public static class FormValidationTextManager {
		/// <summary>
		/// Adds the custom i18.
		/// </summary>
		/// <param name="i18">The i18.</param>
		/// <param name="languageID">The language ID.</param>
		/// <param name="fieldValidatorTypes">The field validator types.</param>
		public static void AddCustomI18(NameValueCollection i18, Int32 languageID, FormValidationFieldValidatorTypeEnum fieldValidatorTypes) {
			// Both tests are needed. The mask test checks whether this validator is requested. The
			// null check stops a second text from being added, because NameValueCollection.Add
			// joins values under an existing key.
			if ((fieldValidatorTypes & FormValidationFieldValidatorTypeEnum.NotEmpty) == FormValidationFieldValidatorTypeEnum.NotEmpty && i18["validatorNotEmpty"] == null) {
				i18.Add("validatorNotEmpty", CommonPhrases.GetText(languageID, 458));
			}

			if ((fieldValidatorTypes & FormValidationFieldValidatorTypeEnum.NumberBetween) == FormValidationFieldValidatorTypeEnum.NumberBetween && i18["validatorNumberBetween"] == null) {
				i18.Add("validatorNumberBetween", CommonPhrases.GetText(languageID, 460));
			}
		}
	}
}
