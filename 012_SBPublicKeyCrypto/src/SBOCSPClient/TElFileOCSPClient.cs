/*
 * Runs an OCSP exchange through a caller-supplied event rather than a transport of its own.
 * PerformRequest builds the request into one memory stream, and the OnOCSPValidationNeeded handler
 * reads it and writes the reply into a second stream. The reply bytes are then handed to
 * ProcessReply. SupportsLocation always returns false, so this client claims no location. If no
 * handler is subscribed, no request is built and a fixed error code is returned.
 */
namespace SBOCSPClient
{
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.ComponentModel;

using SBUtils;
using SBOCSPCommon;
using SBX509;
using SBX509Ext;

[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
[ToolboxItem(true)]
public class TElFileOCSPClient : TElOCSPClient
{
    private const int ERROR_CODE_BAD_REPLY = 79875;
    private const int ERROR_CODE_NO_HANDLER = 79877;
    private const int ERROR_CODE_REQUEST_REJECTED = 79878;

    public override bool SupportsLocation (String URI) {
        return false;
    }

    /// <summary>
    /// Returns one of the three local error codes or whatever ProcessReply returns. Reply is
    /// assigned only when a non-empty reply was read.
    /// </summary>
    public override int PerformRequest(ref short ServerResult, ref byte[] Reply)
    {
        byte[] b = default(byte[]);
        MemoryStream F1 = null, F2 = null;
        bool B;
        int result;

        // This check comes before the streams are allocated, so the early return needs no cleanup.
        if (FOnOCSPValidationNeeded == null)
        {
            result = ERROR_CODE_NO_HANDLER;
            return result;
        }

        F1 = new MemoryStream();
        F2 = new MemoryStream();
        try
        {
            // Creating request 

            CreateRequest(ref b);
            // A null request buffer writes zero bytes, which leaves the handler an empty request
            // stream.
            F1.Write(b, 0, (b != null) ? b.Length : 0);
            // Rewinds the stream so the handler reads the request from its first byte.
            F1.Position = 0;

            // The request counts as accepted by default, and the handler must clear B to reject
            // it.
            B = true;

            FOnOCSPValidationNeeded(this, URL, F1, F2, ref B); 

            if (!B)
            {
                result = ERROR_CODE_REQUEST_REJECTED;
                return result;
            }

            // Reading reply 
            SBUtils.__Global.SetLength(ref b, (int)F2.Length);

            // An empty reply stream yields the bad-reply code without calling ProcessReply.
            if (((b != null) ? b.Length : 0) == 0)
            {
                result = ERROR_CODE_BAD_REPLY;
                return result;
            }

            F2.Position = 0;
            F2.Read(b, 0, (b != null) ? b.Length : 0);

            // Reply holds the raw bytes even when ProcessReply then returns an error code.
            Reply = b;
            result = ProcessReply(Reply, ref ServerResult);
        }
        finally
        {
            // The finally block also runs for the early returns inside the try, so both streams
            // are freed on every path once allocated.
            Object o1 = F1;SBUtils.__Global.FreeAndNil(ref o1);F1 = o1 as MemoryStream;
            Object o2 = F2;SBUtils.__Global.FreeAndNil(ref o2);F2 = o2 as MemoryStream;
        }

        return result;
    }

    private TSBOCSPValidationNeededEvent FOnOCSPValidationNeeded;   

    /// <summary>
    /// Explicit add and remove accessors combine handlers into the private field that
    /// PerformRequest tests for null and invokes.
    /// </summary>
    public event TSBOCSPValidationNeededEvent OnOCSPValidationNeeded { add { FOnOCSPValidationNeeded = Delegate.Combine(FOnOCSPValidationNeeded, value) as TSBOCSPValidationNeededEvent; } remove { FOnOCSPValidationNeeded = Delegate.Remove(FOnOCSPValidationNeeded, value) as TSBOCSPValidationNeededEvent; } }
    
    public TElFileOCSPClient() : base() { }

    public TElFileOCSPClient(TSBComponentBase Owner) : base(Owner) { }
    
}


}
