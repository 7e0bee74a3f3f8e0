namespace PellaLor.Common.Update
{
	/// <summary>
	/// How a product's updates are started.
	/// </summary>
	public enum ProductUpdateInitiationTypeEnum
	{
		/// <summary>Updates are neither checked nor installed.</summary>
		Off = 0,
		/// <summary>Updates are installed only when the administrator starts them.</summary>
		Manual = 1,
		/// <summary>Updates are installed at the scheduled time.</summary>
		Automatic = 2,
		/// <summary>The name the Enterprise line uses for <see cref="Automatic"/>.</summary>
		Auto = Automatic,
		/// <summary>The name the enterprise administration's console gives <see cref="Off"/>.</summary>
		Disabled = Off,
		/// <summary>The name the enterprise administration's update dialog gives <see cref="Automatic"/> (installed at the scheduled time).</summary>
		Scheduled = Automatic,
		/// <summary>The name the enterprise administration's update settings list gives <see cref="Automatic"/> (installed daily at the update time).</summary>
		Daily = Automatic,
		/// <summary>The name the SMTP edition's update settings list gives <see cref="Automatic"/> (installed at the
		/// scheduled time, whose next run it shows).</summary>
		Schedule = Automatic,
		/// <summary>The names the SMTP edition's update settings list gives <see cref="Manual"/>: the update is only
		/// fetched or announced, and the administrator installs it.</summary>
		Download = Manual,
		Notification = Manual,
		/// <summary>The name the enterprise administration's update settings list gives <see cref="Off"/>.</summary>
		Never = Off,
		/// <summary>The names the enterprise administration's legacy product update dialog gives the three types.</summary>
		DISABLED = Off,
		MANUAL = Manual,
		AUTOMATIC = Automatic
	}
}
