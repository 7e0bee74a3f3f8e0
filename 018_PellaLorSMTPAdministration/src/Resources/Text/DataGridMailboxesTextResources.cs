/*
 * Supplies the localized column headers of the mailbox grids from the "SMTPDataGridMailboxes"
 * section, with English fallbacks in TEXT. TextIDEmail and TextIDName are aliases for indexes 1
 * and 2, so they share those texts.
 */
namespace PellaLor.SMTP.Administration.Resources.Text {
	using PellaLor.SMTP.Resources.Text;
	using PellaLor.Common.Resources.Text;


	public sealed class DataGridMailboxesTextResources : ISMTPTextSection {
		private  DataGridMailboxesTextResources() {
		}

		private const string TEXT_SECTION = "SMTPDataGridMailboxes";

		internal const int TextIDUsername = 0;
		internal const int TextIDEmailAddresses = 1;
		internal const int TextIDFullName = 2;
		// the names the policy change grid gives the e-mail address and full name columns' headers
		internal const int TextIDEmail = TextIDEmailAddresses;
		internal const int TextIDName = TextIDFullName;

		/// <summary>
		/// textID must be 0 to 2; any other value throws IndexOutOfRangeException when the fallback
		/// is read.
		/// </summary>
		internal static string GetText(int languageID, int textID) {
			return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
		}

		private static readonly string[] TEXT = {
			"Username",
			"E-mail addresses",
			"Full name"
		};
	}
}
