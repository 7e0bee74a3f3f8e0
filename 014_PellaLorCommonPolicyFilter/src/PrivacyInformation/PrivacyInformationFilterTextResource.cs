/*
 * Supplies every user-facing string of the privacy information filter. TEXT holds the English
 * fallback, indexed by the TextID constants, and each entry is looked up per language through
 * TextResource under TEXT_SECTION. GetText builds composite HTML texts by calling itself for the
 * parts. Synthetic IDs near Int32.MaxValue map to other entries or to Fenvonix filter texts. The
 * classic and "Modern" variants differ in how the precision legend and the risk warning are put
 * together.
 */
using global::System;
using global::System.Collections.Generic;
using global::System.Text;
using global::PellaLor.Common;
using global::PellaLor.Common.Policy.Filter.PrivacyInformation.Validators;
using global::PellaLor.Common.Policy.Filter.Fenvonix;
using global::PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation {
internal static class PrivacyInformationFilterTextResource {
	/// <summary>
	/// The section name under which TextResource looks up translations for this filter's texts.
	/// </summary>
	internal const string TEXT_SECTION = "CommonMailFilterPrivacyInformationFilter";

	#region Text definition
	/// <summary>
	/// Each ID indexes this array directly, so the order of entries must match the TextID constants
	/// below.
	/// </summary>
	internal static readonly string[] TEXT = new string[] {
		/*00*/	"|SHORTNAME| Privacy Information Filter",
		/*01*/	"Filters e-mails based on privacy information.",
		/*02*/	"Credit cards",
		/*03*/	"Social Security Numbers",
		/*04*/	"Select the type of credit card numbers which should be filtered.",
		/*05*/	"Select the type of social security numbers which should be filtered.",
		/*06*/	"Validation of this type has an accuracy of approximately |PRECISION| %",
		/*07*/	"|FILTERNAME| filters e-mails based on their content. With this filter it is possible to block e-mails that contain either credit card numbers and / or social security numbers.|BR|In case a chosen credit card type or social security number type is found, the e-mail will be blocked.|BR|The accuracy of the detection of credit card and social security numbers depends on a number of factors. Next to each type of credit card or social security number a precision icon like following is shown:|PRECISION_ICON_DESCRIPTION|",
		/*08*/	"Due to a minor risk of some countries' social security number may resemble for example a telephone number from another country, only select relevant countries.",
		/*09*/	"Hide all with low accuracy",
		/*10*/	"Privacy management",
		/*11*/	"How should e-mails with private information be handled?",
		/*12*/	"Configure what should be done with the e-mail if private information is found",
		/*13*/	"Generic |MIN_LENGTH|-|MAX_LENGTH| cipher credit card",
		/*14*/	"Help",
		/*15*/	"Precision levels",
		/*16*/	"Very high precision",
		/*17*/	"Medium precision",
		/*18*/	"Low precision",
	};
	#endregion
	internal const int TextIDModuleFullName = 0;
	internal const int TextIDModuleDescription = 1;
	internal const int TextIDCreditCards = 2;
	internal const int TextIDSocialSecurityNumbers = 3;
	internal const int TextIDCreditCardHeader = 4;
	internal const int TextIDSocialSecurityNumberHeader = 5;
	internal const int TextIDValidationPrecisionInfo = 6;
	internal const int TextIDHelpDescription = 7;
	internal const int TextIDRiskWarning = 8;
	internal const int TextIDHideAllWithLowAccuracy = 9;
	internal const int TextIDPrivacyManagement = 10;
	internal const int TextIDHowShouldEmailsWithPrivateInformationBeHandled = 11;
	internal const int TextIDConfigureWhatShouldBeDoneWithTheEmailIfPrivateInformationIsFound = 12;
	internal const int TextIDGenericMinMaxCipherCreditCard = 13;
	internal const int TextIDHelp = 14;
	internal const int TextIDPrecisionLevels = 15;
	internal const int TextIDVeryHighPrecision = 16;
	internal const int TextIDMediumPrecision = 17;
	internal const int TextIDLowPrecision = 18;
	
	/// <summary>
	/// IDs near Int32.MaxValue are synthetic: they never index TEXT directly and are served from
	/// other entries or from the Fenvonix resources. Every other ID must be a valid TEXT index.
	/// </summary>
	internal static string GetText(int languageID, int textID) {
		// The special cases are tested first. Only an ID that matches none of them reaches the
		// final branch, which indexes TEXT.
		string text;
		if (textID == TextIDSocialSecurityNumberHeaderModern) {
			// The modern header is the plain entry 5. It does not get the risk warning that the
			// classic path appends.
			text = TextResource.GetText(languageID, TEXT_SECTION, TextIDSocialSecurityNumberHeader, TEXT[TextIDSocialSecurityNumberHeader]);
		} else if (textID == TextIDHelpDescriptionModern) {
			text = TextResource.GetText(languageID, TEXT_SECTION, TextIDHelpDescription, TEXT[TextIDHelpDescription]);
			// The four format arguments are the module name, two paragraph breaks and the modern
			// precision legend. They fill placeholders 0 to 3 of the help text.
			text = String.Format(text, GetText(languageID, TextIDModuleFullName), "<br/><br/>", "<br/><br/>", GetText(languageID, TextIDPrecisionIconDescriptionModern));
		} else if (textID == TextIDPrecisionIconDescriptionModern) {
			text = GetText(languageID, TextIDValidationPrecisionInfo);
			// The capacity is only a size estimate, twenty times the length of one precision line.
			StringBuilder options = new StringBuilder(text.Length * 20);
			options.Append("<br/>");
			// Runs from Precision_1 up to the member whose integer value is 10. Each step adds an
			// icon div whose CSS class ends in that number.
			for (ValidationPrecisionEnum item = ValidationPrecisionEnum.Precision_1; (Int32)item <= 10; ++item) {
				options.AppendFormat("<br/><div class='pull-left site-icon-precision site-icon-precision-{0}'></div>: ",
					(Int32)item);
				// The precision text serves as the format string, with the level times ten as its
				// argument, so level 8 passes 80.
				options.AppendFormat(text, (Int32)item * 10);
			}
			// The risk warning follows the whole legend.
			options.Append("<br/><br/>").Append(GetText(languageID, TextIDRiskWarning));
			text = options.ToString();
		} else if (textID == TextIDPrecisionIconDescription) {
			// The classic legend is just the raw precision text, with no icon list.
			text = GetText(languageID, TextIDValidationPrecisionInfo);
		} else if (textID == TextIDReplaceEmailWithSafeContent) {
			// Clean type labels reuse entries of Fenvonix multiple-entry text 3; index 1 is not
			// used here.
			text = FenvonixFilterTextResource.GetMultipleEntryText(languageID, 3)[0];
		} else if (textID == TextIDDeleteEmail) {
			text = FenvonixFilterTextResource.GetMultipleEntryText(languageID, 3)[2];
		} else if (textID == TextIDLeaveEmailIntact) {
			text = FenvonixFilterTextResource.GetMultipleEntryText(languageID, 3)[3];
		} else if (textID == TextIDReplaceWithSafeContentBody) {
			text = FenvonixFilterTextResource.GetText(languageID, 18);
		} else {
			// The fallback TEXT[textID] is evaluated before the call. Any ID outside 0 to 18 that
			// is not a synthetic one throws IndexOutOfRangeException.
			text = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
			if (textID == TextIDSocialSecurityNumberHeader) {
				// The classic social security number header always carries the risk warning after
				// a paragraph break.
				text += String.Concat("<br/><br/>", GetText(languageID, TextIDRiskWarning));
			} else if (textID == TextIDHelpDescription) {
				// The classic help text uses the same format arguments as the modern one, but with
				// the classic precision text in place of the icon legend.
				text = String.Format(text, GetText(languageID, TextIDModuleFullName), "<br/><br/>", "<br/><br/>", GetText(languageID, TextIDPrecisionIconDescription));
			} else if (textID == TextIDModuleFullName) {
				// The full module name is formatted with the partner short name as argument 0.
				text = String.Format(text, WhitelabelConfiguration.PartnerShortName);
			}
		}
		return text;
	}
	/// <summary>
	/// The synthetic IDs count down from Int32.MaxValue. They must stay distinct and far above the
	/// TEXT indices so that they never collide with a real entry.
	/// </summary>
	internal const int TextIDPrecisionIconDescription = Int32.MaxValue;
	internal const int TextIDReplaceEmailWithSafeContent = Int32.MaxValue - 1;
	internal const int TextIDDeleteEmail = Int32.MaxValue - 2;
	internal const int TextIDLeaveEmailIntact = Int32.MaxValue - 3;
	internal const int TextIDReplaceWithSafeContentBody = Int32.MaxValue - 4;
	internal const int TextIDHelpDescriptionModern = Int32.MaxValue - 5;
	internal const int TextIDPrecisionIconDescriptionModern = Int32.MaxValue - 6;
	internal const int TextIDSocialSecurityNumberHeaderModern = Int32.MaxValue - 7;
}
}
