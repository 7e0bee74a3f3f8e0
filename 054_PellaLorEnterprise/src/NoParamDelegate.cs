namespace PellaLor.Enterprise
{
	/// <summary>
	/// This delegate is used to load/unload a single Notification type.
	/// </summary>
	public delegate void NoParamDelegate();
}
