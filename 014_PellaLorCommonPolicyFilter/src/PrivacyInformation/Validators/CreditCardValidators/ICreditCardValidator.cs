using System;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.CreditCardValidators
{
    /// <summary>
    /// A validator of credit card numbers. The filter reports its matches as "Credit card" and the
    /// configuration lists it among the card schemes.
    /// </summary>
    internal interface ICreditCardValidator : IValidator
    {
    }
}
