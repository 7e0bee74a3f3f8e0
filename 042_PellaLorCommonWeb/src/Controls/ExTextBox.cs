/*
 * Text box whose watermark text is stored in ToolTip; during pre-render, a visible box with a
 * watermark registers a per-control script that applies a jQuery watermark plugin.
 */
using System;

namespace PellaLor.Common.Web.Controls
{
	public sealed class ExTextBox : System.Web.UI.WebControls.TextBox
	{
		public ExTextBox()
		{
		}

		public string WaterMarkText
		{
			get { return ToolTip; }
			set { ToolTip = value; }
		}

		public bool IsEmpty
		{
			get
			{
				// Treats the box as empty when its text equals the watermark or is blank after
				// trimming.
				return Text == WaterMarkText || Text.Trim().Length == 0;
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
			if (Visible && !string.IsNullOrEmpty(WaterMarkText))
			{
				string watermarkScript = "<script type=\"text/javascript\">"
					+ "\n<!--"
					+ "\njQuery(document).ready(function(){jQuery('#" + ClientID + "').watermark({watermarkClass:'WaterMarkedTextBox'});});"
					+ "\n// -->"
					+ "\n</script>";

				ASPNetHelper.RegisterClientScriptBlock(Page, "WaterMark" + ClientID, watermarkScript);
			}

			base.OnPreRender(e);
		}
	}
}
