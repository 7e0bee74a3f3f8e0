/*
 * A ReportPanel whose items load icons from the SystemDiagnostics resource prefix.
 */
using System.Windows.Forms;

namespace PellaLor.Enterprise.Windows.Controls
{
	public class ReportPanelLinked : ReportPanel
	{
		public ReportPanelLinked()
			: base("PellaLor.Enterprise.SystemDiagnostics.Resources.")
		{
			
		}
	}
}
