/*
 * Ten validation precision levels numbered 1 to 10, each name's suffix equal to its value; no
 * member has the value 0.
 */
namespace PellaLor.Common.Policy.Filter.PrivacyInformation.Validators
{
    public enum ValidationPrecisionEnum : int
    {
        Precision_1 = 1,
        Precision_2 = 2,
        Precision_3 = 3,
        Precision_4 = 4,
        Precision_5 = 5,
        Precision_6 = 6,
        Precision_7 = 7,
        Precision_8 = 8,
        Precision_9 = 9,
        Precision_10 = 10
    }
}
