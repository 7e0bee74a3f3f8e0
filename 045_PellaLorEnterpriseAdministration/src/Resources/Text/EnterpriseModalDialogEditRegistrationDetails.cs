/*
 * Supplies the eight default English texts of the registration-details edit dialog and fetches
 * each one by its index through TextResource, passing the section name, the index and the default
 * text from TEXT.
 */
using System;

using PellaLor.Common.Resources.Text;

namespace PellaLor.Enterprise.Administration.Resources.Text
{
    internal static class EnterpriseModalDialogEditRegistrationDetails
    {
        private const String TEXT_SECTION = "EnterpriseModalDialogEditRegistrationsDetails";

        public const Int32 TextIDChangeRegDetails = 0;

        public const Int32 TextIDCompany = 1;

        public const Int32 TextIDContact = 2;

        public const Int32 TextIDEmail = 3;

        public const Int32 TextIDInstallationId = 4;

        public const Int32 TextIDPleaseEnterTheNameOfTheCompany = 5;

        public const Int32 TextIDPleaseEnterTheContactPersonName = 6;

        public const Int32 TextIdPleaseEnterAValidEmailAddress = 7;

        /// <summary>
        /// TEXT[textID] is read before TextResource is called, so textID must be 0 to 7; any other
        /// value throws IndexOutOfRangeException.
        /// </summary>
        public static String GetText(Int32 languageID, Int32 textID)
        {
            return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
        }

        /// <summary>
        /// The position of each entry is its text ID, so a new text goes at the end, with a
        /// constant holding its index.
        /// </summary>
        public static readonly String[] TEXT =
        {
            "Change Registration Details",
            "Company",
            "Contact",
            "Email",
            "Installation ID",
            "Please enter the name of the company",
            "Please enter the contact person name",
            "Please enter a valid e-mail address"
        };

    } // EnterpriseModalDialogEditRegistrationDetails
}
