/*
 * Declares a disposable IPC server engine that callers start and stop.
 */
using System;
using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Platform.IPC.Server
{
	public interface IIPCServerInteractionEngine : ISingleton, IExDisposable, IDisposable
	{
		void Start();
		void Stop();
	}
}
