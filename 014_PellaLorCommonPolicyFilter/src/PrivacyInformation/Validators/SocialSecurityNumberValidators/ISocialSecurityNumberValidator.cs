using System;

namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators.SocialSecurityNumberValidators
{
    /// <summary>
    /// A validator of a country's social security or national identity numbers. The filter reports
    /// its matches as "Social Security Number" and the configuration lists it among the countries.
    /// </summary>
    internal interface ISocialSecurityNumberValidator : IValidator
    {
    }
}
