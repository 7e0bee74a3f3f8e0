using System;
using System.Collections.Generic;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Mail;
using Xunit;

namespace PellaLor.Tests.Pop3Greylist
{
	public class Pop3ConnectorTests
	{
		private const string Message = "From: alice@sender.example\r\nTo: bob@local.example\r\nSubject: Hello\r\n\r\nfirst line\r\n.dot line\r\n";

		[Fact]
		public void ARefusedLoginIsReportedAndTheMailsStayInTheMailbox()
		{
			using (TestPop3Server server = new TestPop3Server("bob", "secret"))
			using (Pop3Client client = new Pop3Client())
			{
				server.AddMessage("uid-1", Message);

				Pop3Exception refused = Assert.Throws<Pop3Exception>(() => client.Connect("127.0.0.1", "bob", "wrong", server.Port, false));
				Assert.Contains("invalid login", refused.Message);
				Assert.False(client.IsConnected);
				Assert.Equal(new List<string> { "uid-1" }, server.Uidls);

				// the right password then collects the mail, dot stuffing undone
				Assert.True(client.Connect("127.0.0.1", "bob", "secret", server.Port, false));
				Assert.Equal(new List<string> { "uid-1" }, client.GetUidlList());
				IASCIIStringBuffer mail;
				Assert.True(client.RetrieveMessage("uid-1", out mail));
				Assert.Equal(Message, mail.ToString());
				mail.Dispose();
			}
		}
	}
}
