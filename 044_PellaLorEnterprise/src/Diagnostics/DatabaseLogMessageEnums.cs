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
        Fatal = 3,
        // the names the Mail Gateway's licence managements give the level of an important information: an error
        // (all users disabled by a licence violation) and a message of the licence server
        Error = Fatal,
        MajorStateInformations = Important,
        // the name the Exchange edition's licence management gives the level of an error (users disabled, login failed)
        Ciritical = Fatal
    }
}
