using System.Security.Principal;

namespace PellaLor.Common.Security.Windows
{
	/// <summary>
	/// The rights of the user who runs the tools.
	/// </summary>
	public static class UserSecurity
	{
		/// <summary>
		/// True when the current user is an administrator of this machine (under Mono on Linux: root).
		/// </summary>
		public static bool IsAdministrator()
		{
			using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
			{
				return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
			}
		}
	}
}
