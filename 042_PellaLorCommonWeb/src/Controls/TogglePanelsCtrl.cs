/*
 * Accordion variant with its own wrapper id suffix and a script that builds toggle panels, then
 * clicks every header marked togglePanelExpand so those sections start open.
 */
namespace PellaLor.Common.Web.Controls
{
	public sealed class TogglePanelsCtrl : Accordion
	{
		#region Constructors

		public TogglePanelsCtrl()
		{
		}

		#endregion

		#region Methods (Functions)

		protected override string OuterClientID { get { return ClientID + "_togglePanel"; } }

		protected override void ApplyJQueryUI()
		{
			string script = "<script type=\"text/javascript\">"
				+ "\n<!--"
				+ "\njQuery(document).ready(function(){jQuery('#" + OuterClientID + "').togglepanels().find('.togglePanelExpand').click();});"
				+ "\n// -->"
				+ "\n</script>";

			ASPNetHelper.RegisterClientScriptBlock(Page, OuterClientID, script);
		}
		#endregion
	}
}
