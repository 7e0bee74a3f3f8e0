/*
 * Byte-sized enum of security action types; Login, value 0, is its only member.
 */
namespace PellaLor.MailGateway.Diagnostics
{
    public enum SecurityActionTypeEnum : byte
    {
        Login,
    }
}
