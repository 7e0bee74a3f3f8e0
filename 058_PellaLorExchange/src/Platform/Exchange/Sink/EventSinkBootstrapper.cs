/*
 * Sets up the event sink at startup: gets the assembly found beside the executing one under the
 * file name of the EngineStateVerificator assembly, redirects PellaLor.Enterprise bindings to it,
 * and, when logging is enabled, registers shared activity and exception loggers.
 */
namespace PellaLor.Exchange.Platform.Exchange.Sink
{
	#region using

	using System;
	using System.IO;

	using PellaLor.Common;
	using PellaLor.Common.Datatypes;
	using PellaLor.Common.IO;
	using PellaLor.Common.IO.Serialization;
	using PellaLor.Common.IO.Serialization.JSON;
	using PellaLor.Common.Diagnostics;
	using PellaLor.Exchange.Platform.Exchange.Sink.Diagnostics;

	#endregion

	internal sealed class EventSinkBootstrapper : IBootstrapper
	{
		#region IBootstrapper Membres

		public void RunBootstrapper()
		{
			// Get asm to bind to (the assembly that holds the enterprise line's classes).
			System.Reflection.Assembly asm = PellaLor.Common.IO.AssemblyLoader.GetAssembly(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), System.IO.Path.GetFileName(typeof(PellaLor.Enterprise.Platform.IIS.SMTP.EngineStateVerificator).Assembly.Location)), true); 

			// Assembly binding asm relocation.
			PellaLor.Common.IO.AssemblyLoader.AssemblyBindingRedirectInfo.Add(new PellaLor.Common.IO.AssemblyBindingRedirectInformation(@"^(PellaLor.Enterprise, Version=[0-9.]+.*)", asm.FullName));
			
			// With logging disabled, no loggers are registered here.
			if (EventSink.LoggingEnabled)
			{
				// Each logger is created once here and shared as a singleton.
				ObjectContainer.RegisterSingleton<ActivityLog>(
					ExchangeEventSinkActivityLog.CreateLogger());
				
				ObjectContainer.RegisterSingleton<ExceptionLog>(
					ExchangeEventSinkErrorLog.CreateLogger());
			}
		}

		#endregion
	}
}
