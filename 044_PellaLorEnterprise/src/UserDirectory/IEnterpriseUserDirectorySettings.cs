using PellaLor.Common.Plugin.v1;

namespace PellaLor.Enterprise.UserDirectory
{
	/// <summary>
	/// The settings of a user directory (Active Directory, database …) as the settings provider
	/// keeps them and the administration reads and writes them; callers cast to the concrete type.
	/// </summary>
	public interface IEnterpriseUserDirectorySettings : ISettings
	{
	}
}
