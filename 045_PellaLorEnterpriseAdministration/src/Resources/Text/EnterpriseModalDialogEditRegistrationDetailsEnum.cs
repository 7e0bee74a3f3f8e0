using System;

namespace PellaLor.Enterprise.Administration.Resources.Text
{
    /// <summary>
    /// The texts of <see cref="EnterpriseModalDialogEditRegistrationDetails"/> under the names the advanced page gives
    /// them.
    /// </summary>
    internal static class EnterpriseModalDialogEditRegistrationDetailsEnum
    {
        public const Int32 InvalidEmailAddress = EnterpriseModalDialogEditRegistrationDetails.TextIdPleaseEnterAValidEmailAddress;
    }
}
