namespace PellaLor.Enterprise.Tools.IO
{
	/// <summary>
	/// Summary description for LaunchScript.
	/// </summary>
	internal interface ILaunchScript
	{
		/// <summary>
		/// Meaningful only once HasExited is true.
		/// </summary>
		int ExitCode
		{
			get;
		}

		bool HasExited
		{
			get;
		}

		void Launch();
	}
}
