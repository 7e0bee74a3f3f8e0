/*
 * Forwards a trace event to one of four delegate fields, chosen by how many string arguments
 * follow the message. With zero to three arguments, it calls the matching delegate with the
 * arguments spread out, but only if that delegate is set. More than three arguments, or an unset
 * delegate, makes the call do nothing, and a null args array throws when its Length is read.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;


namespace PellaLor.Common.Diagnostics
{
    [ComVisible(false)]
	public static class TraceManager
	{
        private static ForceEventTrace0 _forceEventTrace0 = null;
        private static ForceEventTrace1 _forceEventTrace1 = null;
        private static ForceEventTrace2 _forceEventTrace2 = null;
        private static ForceEventTrace3 _forceEventTrace3 = null;

        public static void ForceEventTrace(TraceEventType eventType, int id, string message, params string[] args)
        {
            switch (args.Length)
            {
                case 0:
                    if (_forceEventTrace0 != null)
                        _forceEventTrace0(eventType, id, message);

                    break;

                case 1:
                    if (_forceEventTrace1 != null)
                        _forceEventTrace1(eventType, id, message, args[0]);

                    break;

                case 2:
                    if (_forceEventTrace2 != null)
                        _forceEventTrace2(eventType, id, message, args[0], args[1]);

                    break;

                case 3:
                    if (_forceEventTrace3 != null)
                        _forceEventTrace3(eventType, id, message, args[0], args[1], args[2]);

                    break;

                default:
                    break;
            }
        }
	}
}
