namespace PellaLor.Enterprise.UserDirectory
{
	/// <summary>
	/// Constants of the usergroups of an Enterprise installation, as the Exchange administration's WebForms mailboxes page reads them.
	/// </summary>
	public static class EnterpriseUsergroupConstants
	{
		/// <summary>
		/// The usergroups an installation has before any is created: the global usergroup.
		/// </summary>
		public const int MINIMUM_USERGROUPS = 1;
	}
}
