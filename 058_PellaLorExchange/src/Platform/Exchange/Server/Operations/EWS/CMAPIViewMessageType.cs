namespace PellaLor.Exchange.Platform.Exchange.Server.Operations.EWS
{
    /// <summary>
    /// The message classes the edition looks for among a folder's items over Exchange Web Services.
    /// </summary>
    internal static class CMAPIViewMessageType
    {
        internal const string IPM_Note = "IPM.Note";
    }
}
