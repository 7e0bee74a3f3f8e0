using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.PluginService.Pop3Connector.Data;
using PellaLor.Common.PluginService.Pop3Connector.Data.Schemas;
using Xunit;

namespace PellaLor.Tests.Pop3Greylist
{
	/// <summary>
	/// The POP3 connector, created by the plug-in manager and started as the host starts its
	/// services, collects a POP3 mailbox on 127.0.0.1 and hands the mails to the host.
	/// </summary>
	[Collection("Process state")]
	public class Pop3ConnectorTests : IDisposable
	{
		private static readonly Guid POP3_CONNECTOR_GUID = new Guid("{55B64F00-6020-4180-8598-835922DF4F21}");
		private static readonly Guid RecipientID = Guid.NewGuid();

		private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		private readonly string _originalDatabasePath = Configuration.DefaultDatabasePath;
		private readonly RecordingPluginHost _host = new RecordingPluginHost(RecipientID, "bob@local.example");
		private readonly TestPop3Server _server = new TestPop3Server("bob", "secret");
		private readonly IPluginService _service;

		public Pop3ConnectorTests()
		{
			Configuration.DefaultDatabasePath = Path.Combine(_folder, "db");
			DataManager.Current.Dispose();
			ObjectContainer.RegisterSingleton<IPluginHost>(_host);
			_service = new PluginManager(Configuration.PluginPaths).NewPluginServiceInstance(POP3_CONNECTOR_GUID);
			_service.Start(true);
		}

		public void Dispose()
		{
			_service.Dispose();
			ObjectContainer.RemoveSingleton<IPluginHost>();
			_server.Dispose();
			DataManager.Current.Dispose();
			Configuration.DefaultDatabasePath = _originalDatabasePath;
			Directory.Delete(_folder, true);
		}

		private static string Message(string subject)
		{
			return "From: alice@sender.example\r\nTo: bob@remote.example\r\nSubject: " + subject + "\r\n\r\nHello\r\n.dot line\r\n";
		}

		/// <summary>The mailbox as the administration sets it through the service's plug-in method.</summary>
		private void SetMailbox(string password, bool deleteMessages)
		{
			UserList list = new UserList();
			list.User.AddUserRow(Guid.NewGuid(), "127.0.0.1", (ushort) _server.Port, "bob", password, false, true, 15, DateTime.MinValue,
				deleteMessages, 0, RecipientID, RecordingPluginHost.UsergroupID);
			_service.PluginMethodInvocation("SetUserList", new object[] { list }, false);
		}

		private static void WaitFor(Func<bool> condition)
		{
			Stopwatch stopwatch = Stopwatch.StartNew();
			while (!condition() && stopwatch.Elapsed < TimeSpan.FromSeconds(30))
			{
				Thread.Sleep(50);
			}
			Assert.True(condition());
		}

		[Fact]
		public void TheMailsOfTheMailboxAreHandedToTheHostOnceEach()
		{
			_server.AddMessage("uid-1", Message("first"));
			_server.AddMessage("uid-2", Message("second"));
			SetMailbox("secret", false);

			_service.PluginMethodInvocation("ForceRetrieveAll", new object[0], false);
			WaitFor(() => _host.Mails.Count == 2);

			Tuple<string, string[], string> mail = _host.Mails.Find(m => m.Item3.Contains("Subject: first"));
			Assert.Equal(RecordingPluginHost.SystemFromAddress, mail.Item1);
			Assert.Equal(new string[] { "bob@local.example" }, mail.Item2);
			Assert.Contains("X-PellaLor-POP3Connector: Pop3Connector (bob)", mail.Item3);
			Assert.Contains("X-Original-From: alice@sender.example", mail.Item3);
			Assert.Contains("\r\n.dot line", mail.Item3);

			// the collected UIDLs are remembered: the next collection brings the new mail only
			// (a forced collection is skipped while a worker still holds the mailbox: it is asked again until it runs)
			_server.AddMessage("uid-3", Message("third"));
			Stopwatch asked = Stopwatch.StartNew();
			WaitFor(() =>
			{
				if (_host.Mails.Count < 3 && asked.ElapsedMilliseconds >= 500)
				{
					_service.PluginMethodInvocation("ForceRetrieveAll", new object[0], false);
					asked.Restart();
				}
				return _host.Mails.Count >= 3;
			});
			Thread.Sleep(500);
			Assert.Equal(3, _host.Mails.Count);
			Assert.Contains("Subject: third", _host.Mails[2].Item3);
			Assert.Equal(3, _server.Uidls.Count);
		}

		[Fact]
		public void CollectedMailsAreDeletedFromTheServerWhenTheMailboxSaysSo()
		{
			_server.AddMessage("uid-1", Message("first"));
			SetMailbox("secret", true);

			_service.PluginMethodInvocation("ForceRetrieveAll", new object[0], false);
			WaitFor(() => _server.Uidls.Count == 0);
			Assert.Single(_host.Mails);
		}

		[Fact]
		public void ARefusedLoginIsReportedAndTheMailsStayInTheMailbox()
		{
			_server.AddMessage("uid-1", Message("first"));
			SetMailbox("wrong", true);

			// (the collection that the service's start runs may meet the mailbox too: each reports the refusal)
			_service.PluginMethodInvocation("ForceRetrieveAll", new object[0], false);
			WaitFor(() => _host.Errors.Count >= 1);
			Assert.IsType<Pop3Exception>(_host.Errors[0]);
			Assert.Contains("invalid login", _host.Errors[0].Message);
			Assert.Empty(_host.Mails);
			Assert.Equal(new List<string> { "uid-1" }, _server.Uidls);
		}
	}
}
