/*
 * Declares byte enums for the database log level, ordered from Verbose 0 to Fatal 3, for the log
 * type and for the security action.
 */
namespace PellaLor.SMTP.Diagnostics
{
    public enum DatabaseLogLevelEnum : byte
    {
        Verbose = 0x00,
        Medium = 0x01,
        Important = 0x02,
        Fatal = 0x03
    }

    public enum DatabaseLogTypeEnum : byte
    {
        Notification = 0x00
    }

    public enum SecurityActionTypeEnum : byte
    {
        Login = 0x00
    }
}
