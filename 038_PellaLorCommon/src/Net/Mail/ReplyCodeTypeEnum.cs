namespace PellaLor.Common.Net.Mail
{
    /// <summary>
    /// The kind of an SMTP reply by its first digit (RFC 5321, 4.2.1)
    /// </summary>
    public enum ReplyCodeTypeEnum : byte
    {
        PositivePreliminary = 1,
        PositiveCompletion = 2,
        PositiveIntermediate = 3,
        TransientNegative = 4,
        PermanentNegative = 5,
        // The name of the SMTP edition's connection test
        CompletionPositive = PositiveCompletion,
        // and of its recipient test, which takes a transient failure for a transmit error, as the Mail Gateway's does
        ePositiveImmidiate = PositiveCompletion,
        eTransmitError = TransientNegative
    }
}
