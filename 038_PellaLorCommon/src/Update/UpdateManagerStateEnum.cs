namespace PellaLor.Common.Update
{
	/// <summary>
	/// State of the update manager service, as the administration asks for it.
	/// </summary>
	public enum UpdateManagerStateEnum
	{
		/// <summary>The state cannot be told (the service could not be asked).</summary>
		Undefined = 0,
		/// <summary>The name the Enterprise administration uses for <see cref="Undefined"/>.</summary>
		Unknown = Undefined,
		/// <summary>No update runs.</summary>
		Idle = 1,
		/// <summary>The name the Enterprise administration uses for <see cref="Idle"/>.</summary>
		NoUpdateInProgress = Idle,
		/// <summary>An update is being downloaded, prepared or run.</summary>
		UpdateInProgress = 2,
		/// <summary>The last update failed.</summary>
		Error = 3,
		/// <summary>The name the SMTP administration uses for <see cref="Error"/>.</summary>
		FinishedFailed = Error
	}
}
