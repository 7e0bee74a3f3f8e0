using System;
using PellaLor.Tests.WindowsTools;

namespace PellaLor.Tests.SMTPEdition
{
	/// <summary>
	/// Works the sender-list exporter of SYNENOR.dll in this process (started as `SFService.exe StartApplication
	/// SenderListExporterDriver`, with the registry and desktop the test gave it): starts the exporter through the launcher,
	/// begins the export and writes the text of the message box that ends it.
	/// </summary>
	public sealed class SenderListExporterDriverApplication : PellaLor.Common.Windows.IApplicationEntryPoint
	{
		public PellaLor.Common.Windows.ApplicationTypeEnum ApplicationType
		{
			get { return PellaLor.Common.Windows.ApplicationTypeEnum.ConsoleApplication; }
		}

		public int LanguageID { get; set; }

		public string ApplicationName
		{
			get { return "SenderListExporterDriver"; }
		}

		public bool Started { get; set; }

		public bool ShowSplashScreen { get; set; }

		public int Execute(string[] args)
		{
			using (WindowedTool tool = WindowedTool.StartFrom(SMTPEditionWindowedToolsTests.Assembly, "SMTPServerSenderListExporter"))
			{
				tool.Click("_btnStep1Export");
				Console.WriteLine(tool.CloseMessageBox(TimeSpan.FromSeconds(60)));
			}
			return 0;
		}
	}
}
