/*
 * Supplies the wording for the forgot-password dialog by id through TextResource. Only the
 * explanatory entry is formatted: it gets the whitelabel product name. The confirmation entry is
 * returned with its address slot still open for the caller to fill.
 */
using PellaLor.MailGateway.Resources.Text;
using PellaLor.Common.Resources.Text;

namespace PellaLor.MailGateway.Administration.Resources.Text
{
	internal sealed class MailGatewayForgotPasswordTextResource : IMailGatewayTextSection
	{
		private const string TEXT_SECTION = "MailGatewayModalDialogForgotPassword";
		private static readonly string[] TEXT =
			new string[]
			{
				"Enter your e-mail address",										// 0 - TxtIDEnterYourEmailAddress
				"Send password",													// 1 - TextIDSendPassword
				"Resend password",													// 2 - TextIDResendPassword
				"Enter your e-mail address below and |SOLUTIONNAME| will generate a new password and send it by e-mail.",	// 3 - TextIDEnterYourEmailAddressBelowAndSolutionWillGenerateANewPasswordAndSendItByEmail
				"E-mail address",													// 4 - TextIDEmailAddress
				"Invalid e-mail address",											// 5 - TextIDInvalidEmailAddress
				"An e-mail has been sent to |EMAILADDRESS| with the new login credentials." // 6 - TextIDAnEmailHasBeenSentToEmailAddressWithTheNewLoginCredentials
			};

		internal const int TxtIDEnterYourEmailAddress = 0;
		internal const int TextIDSendPassword = 1;
		internal const int TextIDResendPassword = 2;
		internal const int TextIDEnterYourEmailAddressBelowAndSolutionWillGenerateANewPasswordAndSendItByEmail = 3;
		internal const int TextIDEmailAddress = 4;
		internal const int TextIDInvalidEmailAddress = 5;
		internal const int TextIDAnEmailHasBeenSentToEmailAddressWithTheNewLoginCredentials = 6;

		internal static string GetText(int languageID, int textID)
		{
			string text = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
			// The literal 3 is
			// TextIDEnterYourEmailAddressBelowAndSolutionWillGenerateANewPasswordAndSendItByEmail,
			// whose single |SOLUTIONNAME| slot takes the product name.
			if (textID == 3)
			{
				text = string.Format(text, Common.WhitelabelConfiguration.ProductName);
			}
			return text;
		}
	}
}
