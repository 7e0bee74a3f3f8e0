using PellaLor.Common.Platform.IPC.Client;
using PellaLor.Enterprise.Platform.IIS.SMTP.IPC;
using PellaLor.Enterprise.Platform.IIS.SMTP.IPC.Client;

namespace PellaLor.Exchange.Platform.Exchange.Sink
{
	/// <summary>
	/// The store event sink's way to the service: the IPC client of the event sinks (the enterprise line's IPCEventSinkClientInteraction
	/// over the event sinks' IPC configuration), as the engine's state check of the sinks reaches it.
	/// </summary>
	internal static class IPCEventSinkClientInteractionAdapter
	{
		internal static IEventSinkInteraction Current
		{
			get
			{
				return IPCClientInteractionFactory<IEventSinkInteraction, IPCEventSinkClientInteractionConfiguration, IPCEventSinkClientInteraction>.Current;
			}
		}
	}
}
