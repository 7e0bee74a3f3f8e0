using System;

namespace PellaLor.Enterprise.Administration
{
	public class Ajax : System.Web.UI.Page
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
			// All handling is delegated to the shared static handler, and this page adds no markup
			// of its own.
			PellaLor.Enterprise.Administration.Controls.AjaxAdministration.ProcessRequestStatic(this.Context);
		}

		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
