/*
 * Checks only whether an SMTP server answers the greeting stage positively. A fixed address serves
 * as both sender and recipient, and the message is a shared empty mail kept alive by an extra
 * reference. ProcessResponse sets the result to true on a positive EHLO or HELO reply and then
 * ends the session with QUIT.
 */
namespace PellaLor.MailGateway.Net.Mail
{
	using PellaLor.Common;
	using PellaLor.Common.Datatypes;
	using PellaLor.Common.Net.Mail;
	using System.Net;

	internal sealed class SMTPClientConnectionTest : SMTPClientEx
	{
		private const string DEFAULT_MAIL_ADDRESS = @"<noreply_testconnection@gateway.example>";
		private static readonly IMail EMPTY_MAIL = InitializeEmptyMail();
		private bool _testResult = false;

		private static IMail InitializeEmptyMail()
		{
			IMail result = ObjectContainer.ResolveSingleton<MailFactory>(true).CreatePlainMail();

			// Avoid delete the object on connection failed.
			((IReferenceCounter)result.Eml).AddReference();
			return result;
		}

		internal SMTPClientConnectionTest(string server, int port)
			: base(server, port)
		{
		}

		internal SMTPClientConnectionTest(IPAddress address, int port)
			: base(address, port)
		{

		}

		internal bool TestConnection()
		{
			this.SendEmail(DEFAULT_MAIL_ADDRESS, DEFAULT_MAIL_ADDRESS, EMPTY_MAIL);
			return _testResult;
		}

		protected override bool ProcessResponse(int startIndex, int endIndex, byte markerCount, int resultCode)
		{
			// Set when the test has an answer. After a non-positive EHLO reply it stays false, so
			// the base client keeps handling the session.
			bool _sendQuit = false;
			if (this.TransactionState == SMTPTransactionStateEnum.EhloCompleted)
			{
				if (SMTPClientEx.GetReplyType(resultCode) == ReplyCodeTypeEnum.PositiveCompletion)
				{
					_testResult = true;
					_sendQuit = true;
				}
			}
			else if (this.TransactionState == SMTPTransactionStateEnum.HeloCompleted)
			{
				if (SMTPClientEx.GetReplyType(resultCode) == ReplyCodeTypeEnum.PositiveCompletion)
				{
					_testResult = true;
				}
				// The HELO stage ends the test whatever the reply, so a negative HELO reply leaves
				// _testResult false.
				_sendQuit = true;
			}
			if (_sendQuit)
			{
				base.RecieveBuffer.Remove(startIndex, endIndex);
				startIndex = int.MinValue;
				this.SendQuit();
			}

			return base.ProcessResponse(startIndex, endIndex, markerCount, resultCode);
		}
	}
}
