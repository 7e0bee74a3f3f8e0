/*
 * Contract for running an external script and then reading whether it has exited and its exit
 * code.
 */
using System.Security.Principal;

namespace PellaLor.Enterprise.Tools.IO
{
    #region interface ILaunchScript

    /// <summary>
    /// interface ILaunchScript.
    /// </summary>
    internal interface ILaunchScript
    {
        void Launch();
        int ExitCode { get;	}
        bool HasExited { get;	}
    }

	#endregion
}
