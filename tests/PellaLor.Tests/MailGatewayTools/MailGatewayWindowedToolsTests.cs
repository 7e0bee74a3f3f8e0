using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.MailGateway.Processing.Transaction;
using PellaLor.Tests.WindowsTools;
using Xunit;

namespace PellaLor.Tests.MailGatewayTools
{
	/// <summary>
	/// The Mail Gateway's windowed tools, started through the launcher from bin/SFSMTP.dll
	/// (`SFService.exe StartApplication name SFSMTP.dll`) in this process, on the X display of the tests, for an
	/// installation of the test's own (the tools read and write its configuration).
	/// </summary>
	[Collection("Process state")]
	public class MailGatewayWindowedToolsTests : IDisposable
	{
		public static readonly string Assembly = Path.Combine(TestEnvironment.BinPath, "SFSMTP.dll");

		private readonly string _root = Path.Combine(Path.GetTempPath(), "gatewaytools-" + Guid.NewGuid().ToString("N"));

		public MailGatewayWindowedToolsTests()
		{
			Configuration.InstallationPath = _root;
			Directory.CreateDirectory(Configuration.ConfigurationPath);
		}

		public void Dispose()
		{
			Configuration.InstallationPath = null;
			Configuration.AppSettings = null;
			Directory.Delete(_root, true);
		}

		[Theory]
		[InlineData("ServiceManager")]
		[InlineData("DecodeQueue")]
		[InlineData("DatabaseConversionApplication")]
		[InlineData("WebServiceSecurityConfiguration")]
		public void TheLauncherShowsTheToolsWindow(string name)
		{
			using (WindowedTool tool = WindowedTool.StartFrom(Assembly, name))
			{
				Assert.NotNull(tool);
				Assert.True(tool.OnForm(() => tool.Form.Visible));
			}
		}

		/// <summary>
		/// A queue folder of the test's installation holding one inbound mail, as the gateway's SMTP server fills it.
		/// </summary>
		private string QueueWithAMail()
		{
			// the settings the gateway's programs read (its configuration file's name), as the tool loads them
			Configuration.SetAppSettingsFile(Assembly + ".config");
			string queue = Path.Combine(_root, "Queue");
			Directory.CreateDirectory(queue);
			using (InboundTransactionData transaction = new InboundTransactionData(new IPEndPoint(IPAddress.Loopback, 25)))
			{
				// as the gateway's SMTP server fills it: the client's HELO, MAIL FROM, RCPT TO and DATA
				transaction.ClientName = "sender.test";
				transaction.SenderData.HeloName = "sender.test";
				transaction.AddMailFrom("someone@sender.test");
				transaction.AddReceipient("user@local.test");
				transaction.SetContent(new ASCIIStringBuffer("From: someone@sender.test\r\nTo: user@local.test\r\nSubject: queued\r\n\r\nWaiting in the queue.\r\n"));
				Assert.True(TransactionDataProvider.StoreInboundTransactionData(transaction, queue));
			}
			return queue;
		}

		[Fact]
		public void DecodeQueueReadsAMailOfTheQueueAsTheGatewaysQueueWritesIt()
		{
			string queue = QueueWithAMail();
			using (WindowedTool tool = WindowedTool.StartFrom(Assembly, "DecodeQueue"))
			{
				tool.OnForm(() => tool.Control<TextBox>("_txtQueueDirectory").Text = queue);
				tool.Click("_btnSearch");
				DataGridView grid = tool.Control<DataGridView>("_dgTransactionView");
				IList found = null;
				for (int attempt = 0; attempt != 100 && found == null; attempt++)
				{
					Thread.Sleep(100);
					found = tool.OnForm(() => grid.DataSource as IList);
				}

				Assert.NotNull(found);
				object mail = Assert.Single(found);
				Assert.Equal("<someone@sender.test>", mail.GetType().GetProperty("MailFrom").GetValue(mail, null));
			}
		}

		[Fact]
		public void DecodeQueueShowsTheHeloNameOfAnInboundMail()
		{
			string queue = QueueWithAMail();
			using (WindowedTool tool = WindowedTool.StartFrom(Assembly, "DecodeQueue"))
			{
				tool.OnForm(() => tool.Control<TextBox>("_txtQueueDirectory").Text = queue);
				tool.Click("_btnSearch");
				DataGridView grid = tool.Control<DataGridView>("_dgTransactionView");
				object helo = null;
				for (int attempt = 0; attempt != 100 && helo == null; attempt++)
				{
					Thread.Sleep(100);
					helo = tool.OnForm(() =>
					{
						foreach (DataGridViewColumn column in grid.Columns)
						{
							if (column.HeaderText == "HELO name" && grid.Rows.Count != 0)
							{
								return grid.Rows[0].Cells[column.Index].FormattedValue;
							}
						}
						return null;
					});
				}

				Assert.Equal("sender.test", helo);
			}
		}

		[Fact]
		public void ATransactionFileOfTheOlderQueueFormatThatCannotBeWrittenIsNotReportedAsSaved()
		{
			Configuration.SetAppSettingsFile(Assembly + ".config");
			// a queue folder that is gone (the tests run as root, so a write-denied folder would not refuse the file)
			string path = Path.Combine(_root, "RemovedQueue", Guid.NewGuid().ToString("N") + ".dat");
			using (InboundTransactionData inbound = new InboundTransactionData(new IPEndPoint(IPAddress.Loopback, 25)))
			using (OutboundTransactionData outbound = new OutboundTransactionData())
			{
				inbound.SenderData.HeloName = "sender.test";
				inbound.AddMailFrom("someone@sender.test");
				inbound.AddReceipient("user@local.test");
				Assert.False(inbound.Legacy_SaveTransactionInfoToStore(path));
				Assert.False(outbound.Legacy_SaveTransactionInfoToStore(path));
			}
		}
	}
}
