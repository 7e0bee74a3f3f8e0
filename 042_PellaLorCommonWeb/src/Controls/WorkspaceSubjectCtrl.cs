/*
 * Renders a full-width one-row table with Text in the first cell and the bluedot.png solution
 * image as the second cell's background.
 */
using System.Resources;

using System.Web.UI;

namespace PellaLor.Common.Web.Controls
{
	public sealed class WorkspaceSubjectCtrl : Control
	{
        #region Constructor

        public WorkspaceSubjectCtrl()
		{
        }

        #endregion

		#region Properties

		public string Text
		{
			get
			{
				return ViewState["Text"] as string;
			}
			set
			{
				ViewState["Text"] = value;                
			}
		}

		#endregion

		#region Rendering Method

		protected override void Render(HtmlTextWriter writer)
		{
			base.Render(writer);
			writer.Write(@"<table cellpadding=""0"" cellspacing=""0"" border=""0"" width=""100%""><tr><td class=""WorkSpaceSubjectCtrl"">");
			// Text is written as is, so markup in it is emitted unencoded; null writes nothing.
			writer.Write(Text);
			writer.Write(@"</td><td class=""WorkSpaceSubjectImgCtrl"" style=""background-image:url(");
			writer.Write(ASPNetHelper.GetSolutionWebImage("bluedot.png"));
			writer.Write(@");""></td></tr></table>");
		}

		#endregion
	}
}
