namespace PellaLor.Enterprise.Diagnostics
{
    /// <summary>
    /// Both enums are stored as a byte, so values must stay between 0 and 255.
    /// </summary>
    public enum DatabaseLogTypeEnum : byte
    {
        Notification = 0
    }

    public enum DatabaseLogLevelEnum : byte
    {
        Verbose = 0,
        Medium = 1,
        Important = 2,
        Fatal = 3
    }
}
