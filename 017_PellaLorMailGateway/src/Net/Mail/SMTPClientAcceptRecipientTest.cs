/*
 * Asks an SMTP server whether it accepts one recipient by sending a shared empty message and
 * reading the replies stage by stage. A transient-negative reply leaves the result Unknown, any
 * other non-positive reply sets False, and a positive reply to RCPT TO sets True. After the RCPT
 * TO reply is handled, QUIT is sent.
 */
namespace PellaLor.MailGateway.Net.Mail
{
	using PellaLor.Common.Datatypes;
	using PellaLor.Common;
	using PellaLor.Common.Net.Mail;
	using System.Net;

	internal sealed class SMTPClientAcceptRecipientTest : SMTPClientEx
	{
		/// <summary>
		/// Shared by every instance; the extra reference taken at creation stops a failed session
		/// from releasing it.
		/// </summary>
		static readonly IMail EMPTY_MAIL = InitializeEmptyMail();
		TriState _testResult = TriState.Unknown;

		private static IMail InitializeEmptyMail()
		{
			IMail result = ObjectContainer.ResolveSingleton<MailFactory>(true).CreatePlainMail();

			// The extra reference keeps the shared mail alive when a failed connection releases it.
			((IReferenceCounter)result.Eml).AddReference();
			return result;
		}

		internal SMTPClientAcceptRecipientTest(IPAddress address, int port)
			: base(address, port)
		{
		}

		internal TriState TestConnection(string from, string recipient)
		{
			this.SendEmail(from, recipient, EMPTY_MAIL);
			return _testResult;
		}

		protected override bool ProcessResponse(int startIndex, int endIndex, byte markerCount, int resultCode)
		{
			// Reply classes drive the result. Positive replies before RCPT TO leave the result at
			// its initial Unknown.
			ReplyCodeTypeEnum replyCode = GetReplyType(resultCode);

			if (this.TransactionState == SMTPTransactionStateEnum.HeloCompleted)
			{
				if (replyCode != ReplyCodeTypeEnum.PositiveCompletion)
				{
					if (replyCode == ReplyCodeTypeEnum.TransientNegative)
					{
						_testResult = TriState.Unknown;
					}
					else
					{
						_testResult = TriState.False;
					}
				}
			}
			else if (this.TransactionState == SMTPTransactionStateEnum.MailFromCompleted)
			{
				if (replyCode != ReplyCodeTypeEnum.PositiveCompletion)
				{
					if (replyCode == ReplyCodeTypeEnum.TransientNegative)
					{
						_testResult = TriState.Unknown;
					}
					else
					{
						_testResult = TriState.False;
					}
				}
			}
			else if (this.TransactionState == SMTPTransactionStateEnum.RcptToCompleted)
			{
				if (replyCode == ReplyCodeTypeEnum.PositiveCompletion)
				{
					_testResult = TriState.True;
				}
				else if (replyCode == ReplyCodeTypeEnum.TransientNegative)
				{
					_testResult = TriState.Unknown;
				}
				else
				{
					_testResult = TriState.False;
				}
				// The reply is consumed here and QUIT follows at once, so the transaction ends
				// right after the recipient check.
				base.RecieveBuffer.Remove(startIndex, endIndex);
				startIndex = int.MinValue;
				this.SendQuit();
			}

			return base.ProcessResponse(startIndex, endIndex, markerCount, resultCode);
		}
	}
}
