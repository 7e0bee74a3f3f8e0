/*
 * Holds the event source name that diagnostic logs write under.
 */
using System;

namespace PellaLor.Common.Diagnostics
{
	static public class DiagnosticsLogEventSource
	{
		static public String EventSource = WhitelabelConfiguration.EventSource;
	}
}
