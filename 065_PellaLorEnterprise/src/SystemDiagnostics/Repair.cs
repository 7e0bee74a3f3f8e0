using System;
using PellaLor.Enterprise.Tools.IIS;
using PellaLor.Enterprise.Tools.Service;

namespace PellaLor.Enterprise.SystemDiagnostics
{
	/// <summary>
	/// The repairs the diagnostics offer for what their tests found: a service that does not run is started, a port that
	/// another program holds is moved to the next free one (its setting rewritten), and the service, which registers the
	/// administration module and its sinks when it starts, is restarted for an unregistered module or a ghost registration.
	/// </summary>
	internal sealed class Repair
	{
		private static readonly Repair _current = new Repair();

		private Repair()
		{
		}

		public static Repair Current
		{
			get { return _current; }
		}

		public void DoRepair(UnitTest.UnitTest_ErrorCodes error)
		{
			bool isFree;
			int[] takenPorts = new int[2];
			switch (error)
			{
				case UnitTest.UnitTest_ErrorCodes.Environment_Service_PellaLor_Not_Running:
					ServiceHelper.StartPellaLorService();
					break;
				case UnitTest.UnitTest_ErrorCodes.Environment_Service_MSExchangeIS_Not_Running:
					ServiceHelper.StartService("MSExchangeIS");
					break;
				case UnitTest.UnitTest_ErrorCodes.Environment_Service_COM_Not_Running:
					ServiceHelper.StartService("COMSysApp");
					break;
				case UnitTest.UnitTest_ErrorCodes.Environment_Service_SMTPSVC_Not_Running:
					ServiceHelper.StartService("SMTPSVC");
					break;
				case UnitTest.UnitTest_ErrorCodes.Environment_Service_W3SVC_Not_Running:
					ServiceHelper.StartService("W3SVC");
					break;
				case UnitTest.UnitTest_ErrorCodes.Environment_Service_IISAdmin_Not_Running:
					ServiceHelper.StartService("IISADMIN");
					break;
				case UnitTest.UnitTest_ErrorCodes.AdminModule_PortAlreadyUsed:
					IISHelper.CheckPort(2404, @"SOFTWARE\PellaLor\Installation", "AdministrationPort", takenPorts, true, out isFree);
					break;
				case UnitTest.UnitTest_ErrorCodes.AdminModule_Service_PortAlreadyUsed:
					IISHelper.CheckPort(2412, @"Software\PellaLor\Enterprise\Settings", "EnginePort", takenPorts, true, out isFree);
					ServiceHelper.RestartPellaLorService();
					break;
				case UnitTest.UnitTest_ErrorCodes.AdminModule_Sink_PortAlreadyUsed:
					IISHelper.CheckPort(2410, @"Software\PellaLor\Enterprise\Modules\E000835D-EEFB-41e2-AFEA-D77C7795C78D", "Remoting", takenPorts, true, out isFree);
					ServiceHelper.RestartPellaLorService();
					break;
				default:
					// the administration module's registration and the sinks' ghost registrations
					ServiceHelper.RestartPellaLorService();
					break;
			}
		}
	}
}
