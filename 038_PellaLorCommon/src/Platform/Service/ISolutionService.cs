using System.Configuration.Install;
using System.ServiceProcess;

namespace PellaLor.Common.Platform.Service
{
	/// <summary>
	/// Contract with possibility to retrieve Solution service name
	/// </summary>
	public interface ISolutionService
	{
		/// <summary>
		/// Solution service name
		/// </summary>
		string ServiceName { get; }
	}

	/// <summary>
	/// Action taken when the service fails; None leaves the service stopped after a failure.
	/// </summary>
	public enum RecoverAction
	{
		None,
		Restart,
		Reboot,
		RunCommand
	}

}
