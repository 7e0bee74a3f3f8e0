using System.Collections.Specialized;
using System.Windows.Forms;

namespace PellaLor.Enterprise.PostInstallation
{
	/// <summary>
	/// The wizard's page after the installation step: the service is configured through its administration, which the
	/// page reaches first (its texts are those of the connection, which the installation step shows too).
	/// </summary>
	public class Configuration : BaseControl
	{
		public const string TEXT_RESOURCE = "SEM-PI-Configuration";

		public static readonly string[] TEXT =
		{
			"Configuration",												//0
			"Configure PellaLor.",											//1
			"PellaLor is configured through its service.",					//2
			"The service could not be reached.",							//3
			null, null, null, null, null, null, null, null,					//4-11
			"Connecting to the PellaLor server ..."						//12
		};

		private readonly Label _lblStatus = new Label();

		public Configuration(ref StringDictionary sharedData) : base(ref sharedData)
		{
			Name = TextResourceHelper.GetTextResource(TEXT_RESOURCE, 0, TEXT[0]);
			AddSubPage(Name, TextResourceHelper.GetTextResource(TEXT_RESOURCE, 1, TEXT[1]));
			HeaderLabel = Name;
			_lblStatus.Text = TextResourceHelper.GetTextResource(TEXT_RESOURCE, 2, TEXT[2]);
			_lblStatus.SetBounds(10, 10, 400, 60);
			Controls.Add(_lblStatus);
		}

		/// <summary>The page's work: the service's administration answers.</summary>
		public override bool DoWork()
		{
			ShowWaitForm(TextResourceHelper.GetTextResource(TEXT_RESOURCE, 12, TEXT[12]));
			bool connected = AdminInterface.EnsureConnection();
			HideWaitForm();
			if (!connected)
			{
				_lblStatus.Text = TextResourceHelper.GetTextResource(TEXT_RESOURCE, 3, TEXT[3]);
			}
			return connected;
		}
	}
}
