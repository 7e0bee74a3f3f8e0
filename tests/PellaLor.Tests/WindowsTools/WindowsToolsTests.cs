using System;
using System.Collections.Specialized;
using System.IO;
using PellaLor.Common;
using System.Windows.Forms;
using PellaLor.Common.Service;
using PellaLor.Common.Windows;
using Xunit;

namespace PellaLor.Tests.WindowsTools
{
	[Collection("Process state")]
	public class WindowsToolsTests : IDisposable
	{
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "windowstools-" + Guid.NewGuid().ToString("N"));

		public WindowsToolsTests()
		{
			Directory.CreateDirectory(_folder);
		}

		public void Dispose()
		{
			Directory.Delete(_folder, true);
		}

		[Theory]
		[InlineData("LogViewer", "LogViewerApplication")]
		[InlineData("MailDumper", "MailDumperForm")]
		[InlineData("ContactMailSender", "ContactMailSenderForm")]
		[InlineData("ConnectivityTest", "ConnectivityTestForm")]
		public void StartApplicationShowsTheWindowOfTheToolOfThatName(string name, string formType)
		{
			using (WindowedTool tool = WindowedTool.Start(name))
			{
				Assert.NotNull(tool);
				Assert.Equal(formType, tool.Form.GetType().Name);
			}
		}

		[Fact]
		public void StartApplicationOfAnUnknownNameStartsNothingAndEndsWithoutError()
		{
			Environment.ExitCode = 0;
			int formsBefore = WindowedTool.OpenForms().Count;

			NConsoler.Run(typeof(ServiceManager), new[] { "StartApplicationEx", "NoSuchTool", WindowedTool.Assembly, "/-isWindowApp" });

			Assert.Equal(0, Environment.ExitCode);
			Assert.Equal(formsBefore, WindowedTool.OpenForms().Count);
		}

		[Fact]
		public void TheLogViewerShowsTheLogItIsGivenAndFollowsItWhileItGrows()
		{
			string log = Path.Combine(_folder, "Error_20240101.log");
			File.WriteAllText(log, "first entry\r\n");

			using (WindowedTool tool = WindowedTool.Start("LogViewer", log))
			{
				TabControl tabs = tool.OnForm(() => (TabControl)tool.Form.Controls[0]);
				Assert.Equal(" Error_20240101.log   ", tool.OnForm(() => tabs.TabPages[0].Text));
				Assert.Equal("first entry\r\n", tool.OnForm(() => tabs.TabPages[0].Controls[0].Text));

				File.AppendAllText(log, "second entry\r\n");
				DateTime end = DateTime.UtcNow.AddSeconds(10);
				while (tool.OnForm(() => tabs.TabPages[0].Controls[0].Text) != "first entry\r\nsecond entry\r\n" && DateTime.UtcNow < end)
				{
					System.Threading.Thread.Sleep(100);
				}
				Assert.Equal("first entry\r\nsecond entry\r\n", tool.OnForm(() => tabs.TabPages[0].Controls[0].Text));
			}
		}

		[Fact]
		public void TheMailDumperWritesEachMailOfTheMailboxToTheFolder()
		{
			string mail = "From: sender@example.com\r\nTo: user@example.com\r\nSubject: Dumped\r\n\r\nThe body\r\n.dotted line\r\n";
			using (TestPop3Server server = new TestPop3Server(mail))
			using (WindowedTool tool = WindowedTool.Start("MailDumper"))
			{
				tool.OnForm(() => tool.Form.Controls.Find("_txtServer", true)[0].Text = server.Address);
				tool.OnForm(() => tool.Form.Controls.Find("_txtUsername", true)[0].Text = "user");
				tool.OnForm(() => tool.Form.Controls.Find("_txtPassword", true)[0].Text = "secret");
				tool.OnForm(() => tool.Form.Controls.Find("_txtPath", true)[0].Text = _folder);

				tool.Click("_btnRetrieve");

				Assert.Equal("Finished", tool.CloseMessageBox(TimeSpan.FromSeconds(20)));
				Assert.Equal(mail, File.ReadAllText(Path.Combine(_folder, "0.eml")));
			}
		}

		[Fact]
		public void TheContactMailSenderSendsTheMessageToTheMailExchangerOfTheChosenAddress()
		{
			using (PellaLor.Tests.Filters.TestDnsServer dns = new PellaLor.Tests.Filters.TestDnsServer())
			using (SmtpReceiver receiver = new SmtpReceiver(_folder))
			{
				dns.AddMx("mailsupport.example", 10, "127.0.0.1");
				Configuration.AppSettings = new NameValueCollection { { "DnsServers", dns.Address }, { "SmtpDeliveryPort", receiver.Port.ToString() } };
				try
				{
					using (WindowedTool tool = WindowedTool.Start("ContactMailSender", "1"))
					{
						tool.OnForm(() => tool.Form.Controls.Find("_tbxFrom", true)[0].Text = "admin@customer.example");
						tool.OnForm(() => tool.Form.Controls.Find("_tbxSubject", true)[0].Text = "Question");
						tool.OnForm(() => tool.Form.Controls.Find("_tbxMessageBody", true)[0].Text = "How do I add a domain?");

						tool.Click("_btnSend");

						Assert.NotNull(tool.CloseMessageBox(TimeSpan.FromSeconds(30)));
					}
				}
				finally
				{
					Configuration.AppSettings = null;
				}

				string mail = File.ReadAllText(Path.Combine(_folder, "1.eml"));
				Assert.Contains("X-Envelope-From: admin@customer.example\r\nX-Envelope-To: support@mailsupport.example\r\n", mail);
				Assert.Contains("Subject: Question", mail);
				Assert.Contains("How do I add a domain?", mail);
			}
		}
	}
}
