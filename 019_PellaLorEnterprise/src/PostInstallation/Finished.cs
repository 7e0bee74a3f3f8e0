using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;

namespace PellaLor.Enterprise.PostInstallation
{
	/// <summary>The wizard's last page: the installation is complete.</summary>
	public class Finished : BaseControl
	{
		private const string TEXT_RESOURCE = "SEM-PI-Finished";

		private readonly Label _lblFinished = new Label();

		public Finished(ref StringDictionary sharedData) : base(ref sharedData)
		{
			Name = TextResourceHelper.GetTextResource(TEXT_RESOURCE, 0, "Finished");
			AddSubPage(Name, TextResourceHelper.GetTextResource(TEXT_RESOURCE, 1, "The post-installation is complete."));
			HeaderLabel = Name;
			_lblFinished.Text = TextResourceHelper.GetTextResource(TEXT_RESOURCE, 2, "PellaLor has been configured. Press Finish to close this wizard.");
			_lblFinished.SetBounds(10, 10, 400, 60);
			Controls.Add(_lblFinished);
		}

		public override bool IsFinished()
		{
			return true;
		}
	}
}
