namespace PellaLor.Enterprise.Tools.IO
{
    /// <summary>
    /// The interface is internal, so only this assembly can implement it.
    /// </summary>
    interface ILaunchScript
    {

        /// <summary>
        /// Launch() launches the script as configured by properties of the specific
        /// implementation
        /// </summary>
        void Launch();

        /// <summary>
        /// retrieves the exit code for the process that was last launched
        /// </summary>
        int ExitCode { get; }

        /// <summary>
        /// a bool indicating if the process Has Exited or not
        /// </summary>
        bool HasExited { get; }

    }
}
