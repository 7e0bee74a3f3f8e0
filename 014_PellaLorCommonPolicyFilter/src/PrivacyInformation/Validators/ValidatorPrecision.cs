namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators
{
    /// <summary>
    /// The precision levels the privacy information filter's web dialog offers to hide the validators
    /// below: very high (the validators of precision 9), medium (5) and low (3).
    /// </summary>
    public enum ValidatorPrecision
    {
        VeryHigh = ValidationPrecisionEnum.Precision_9,
        Medium = ValidationPrecisionEnum.Precision_5,
        Low = ValidationPrecisionEnum.Precision_3
    }
}
