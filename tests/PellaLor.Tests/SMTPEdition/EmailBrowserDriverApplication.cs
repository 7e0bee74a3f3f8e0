using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PellaLor.Tests.WindowsTools;

namespace PellaLor.Tests.SMTPEdition
{
	/// <summary>
	/// Works the e-mail browser of SYNENOR.dll in this process: pauses the outbound queue, tells so, and once its standard
	/// input gives a line refreshes the list until it shows a mail (at most a minute), writes the listed names, picks the
	/// first, writes the recipients and the lines of the mail the window shows, and closes the window once its standard
	/// input gives another line.
	/// </summary>
	public sealed class EmailBrowserDriverApplication : PellaLor.Common.Windows.IApplicationEntryPoint
	{
		public const string Paused = "outbound queue paused";
		public const string End = "end of the list";

		public PellaLor.Common.Windows.ApplicationTypeEnum ApplicationType
		{
			get { return PellaLor.Common.Windows.ApplicationTypeEnum.ConsoleApplication; }
		}

		public int LanguageID { get; set; }

		public string ApplicationName
		{
			get { return "EmailBrowserDriver"; }
		}

		public bool Started { get; set; }

		public bool ShowSplashScreen { get; set; }

		public int Execute(string[] args)
		{
			using (WindowedTool tool = WindowedTool.StartFrom(Path.Combine(Environment.CurrentDirectory, "SYNENOR.dll"), "EmailBrowser"))
			{
				tool.Click("_btnPauseOutbound");
				Button resume = tool.Control<Button>("_btnResumeOutbound");
				for (int attempt = 0; attempt != 300 && !tool.OnForm(() => resume.Enabled); attempt++)
				{
					Thread.Sleep(200);
				}
				Console.WriteLine(Paused);
				Console.ReadLine();

				ListBox list = tool.Control<ListBox>("_lbOutbound");
				string[] names = new string[0];
				for (int attempt = 0; attempt != 60 && names.Length == 0; attempt++)
				{
					tool.Click("_btnRefreshOutboundQueue");
					Thread.Sleep(1000);
					names = tool.OnForm(() =>
					{
						string[] items = new string[list.Items.Count];
						list.Items.CopyTo(items, 0);
						return items;
					});
				}
				foreach (string name in names)
				{
					Console.WriteLine(name);
				}
				// a click on a mail of the list (which selects it)
				Label mailTo = tool.Control<Label>("_lblMailTo");
				RichTextBox content = tool.Control<RichTextBox>("_rtbEmailContent");
				string[] shown = tool.OnForm(() =>
				{
					list.SelectedIndex = 0;
					typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(list, new object[] { EventArgs.Empty });
					return (mailTo.Text + "\n" + content.Text).Split('\n');
				});
				foreach (string line in shown)
				{
					Console.WriteLine(line.TrimEnd('\r'));
				}
				Console.WriteLine(End);
				Console.ReadLine();
				tool.OnForm(() =>
				{
					tool.Form.Close();
					return 0;
				});
			}
			return 0;
		}
	}
}
