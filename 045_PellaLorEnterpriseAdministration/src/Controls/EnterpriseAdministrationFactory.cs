using PellaLor.Common.Web.Administration.Client;

namespace PellaLor.Enterprise.Administration.Controls
{
	/// <summary>
	/// The object that constructs various implementations of Administration interface, requiring having SolutionTags set.
	/// </summary>
	public abstract class EnterpriseAdministrationFactory : ClientAdministrationFactory<IEnterpriseAdminInteraction>
	{
	}
}
