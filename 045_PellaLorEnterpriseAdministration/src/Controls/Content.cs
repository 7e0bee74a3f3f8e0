/*
 * A placeholder whose TemplateSourceDirectory returns an internal field that code in the same
 * assembly sets, instead of deriving it itself.
 */
using System.Web.UI;
using System.Web.UI.WebControls;

namespace PellaLor.Enterprise.Administration.Controls
{
	[ToolboxData("<{0}:Content width=300 height=100 runat=server></{0}:Content>")]
	public class Content : PlaceHolder
	{
		internal string _templateSourceDirectory;
		public override string TemplateSourceDirectory 
		{
			get
			{
                return _templateSourceDirectory;
			}
		}
	}
}
