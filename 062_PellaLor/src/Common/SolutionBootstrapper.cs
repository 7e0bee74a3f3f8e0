using System.Runtime.InteropServices;
using PellaLor.Common.IO;

namespace PellaLor.Common
{
	/// <summary>
	/// The first start-up step of every program of the solution (services, tools, administration
	/// sites): hooks the assembly resolver of <see cref="AssemblyLoader"/>, so that an assembly asked
	/// for under another version (an updated client, a redirect that a later bootstrapper adds to
	/// <see cref="AssemblyLoader.AssemblyBindingRedirectInfo"/>) is found among the loaded ones.
	/// </summary>
	[ComVisible(false)]
	public sealed class SolutionBootstrapper : IBootstrapper
	{
		public void RunBootstrapper()
		{
			// A call with null only makes sure the resolver is hooked for the current domain.
			AssemblyLoader.SafeGetAssembly(null);
		}
	}
}
