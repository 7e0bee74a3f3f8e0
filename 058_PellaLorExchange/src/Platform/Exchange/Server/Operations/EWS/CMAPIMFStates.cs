namespace PellaLor.Exchange.Platform.Exchange.Server.Operations.EWS
{
    /// <summary>
    /// The flags of a message's PidTagMessageFlags (MS-OXCMSG) that the edition sets on the mails it stores.
    /// </summary>
    internal enum CMAPIMFStates
    {
        MSGFLAG_READ = 0x0001,
        MSGFLAG_UNMODIFIED = 0x0002,
        MSGFLAG_SUBMIT = 0x0004,
        MSGFLAG_UNSENT = 0x0008,
        MSGFLAG_HASATTACH = 0x0010,
        MSGFLAG_FROMME = 0x0020
    }
}
