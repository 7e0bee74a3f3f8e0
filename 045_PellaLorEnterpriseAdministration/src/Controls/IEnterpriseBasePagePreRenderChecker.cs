/*
 * Declares one method that takes an EnterpriseBasePage and a PopUpBoxManager to perform pre-render
 * checks.
 */
using PellaLor.Common.Web.Controls;

namespace PellaLor.Enterprise.Administration.Controls
{
    public interface IEnterpriseBasePagePreRenderChecker
    {
		  void PerformPreRenderChecks(EnterpriseBasePage page,PopUpBoxManager popUpManager);
    }
}
