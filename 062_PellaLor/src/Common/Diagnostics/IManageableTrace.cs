/*
 * Delegate shapes for forcing a trace event from an event type, id and message. The trailing digit
 * in each name counts the extra string arguments, from none to three.
 */
using System.Diagnostics;

namespace PellaLor.Common.Diagnostics
{
    using System.Runtime.InteropServices;
    [ComVisible(false)]
    public delegate void ForceEventTrace0(TraceEventType eventType, int id, string message);

    [ComVisible(false)]
    public delegate void ForceEventTrace1(TraceEventType eventType, int id, string message, string arg1);

    [ComVisible(false)]
    public delegate void ForceEventTrace2(TraceEventType eventType, int id, string message, string arg1, string arg2);

    [ComVisible(false)]
    public delegate void ForceEventTrace3(TraceEventType eventType, int id, string message, string arg1, string arg2, string arg3);
}
