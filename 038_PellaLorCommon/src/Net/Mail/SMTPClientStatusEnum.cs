using System;

namespace PellaLor.Common.Net.Mail
{
	/// <summary>
	/// The status of the SMTP client
	/// </summary>
	[Flags]
	public enum SMTPClientStatusEnum : byte
	{
		/// <summary>
		/// Not sent yet
		/// </summary>
		NotSend = 1,
		/// <summary>
		/// Successfull send
		/// </summary>
		Successfull = 2,
		/// <summary>
		/// No Reciepient to send the email to
		/// </summary>
		NoReciepient = 4,
		/// <summary>
		/// Sending failed, but retry is possible later (connection refused, timeout et.c.
		/// </summary>
		Retry = 8,
		/// <summary>
		/// Unknown error
		/// </summary>
		UnknownError = 16,
		/// <summary>
		/// Sending the email failed and retries is not possible (The server permanently refused the email)
		/// </summary>
		DoNotRetry = 0x20,
		/// <summary>
		/// Successfull send (as the mail senders of the tools name it)
		/// </summary>
		SendOk = Successfull,
		/// <summary>
		/// Successfull send (as the Exchange edition's server instances name it)
		/// </summary>
		EmailSentSuccesfully = Successfull,
		/// <summary>
		/// Successfull send (as the mail senders of the tools name it)
		/// </summary>
		OperationSucceed = Successfull,
		/// <summary>
		/// The names the gateway's outbound queue gives the results of a delivery: the mail was taken
		/// (<see cref="Successfull"/>), the transaction went through to its end and the refused recipients are listed
		/// apart (FAILEDRECIPIENTS), the server refused the sender's authentication, the delivery failed before or in
		/// the transaction (<see cref="UnknownError"/>), no recipient took the mail (<see cref="NotSend"/>), the
		/// server closed the connection (<see cref="Retry"/>)
		/// </summary>
		OK = Successfull,
		FAILEDRECIPIENTS = 0x40,
		AUTHENTICATIONFAILURE = 0x80,
		GENERALFAILURE = UnknownError,
		SENDFAIL = NotSend,
		ConnectionClosed = Retry,
		// The names of the SMTP edition's outbound client and queue: the mail was taken (ConnectionSuccessful, OperationOk), it was not sent (Failed), no recipient was taken (RelayDenied), retry for the recipients the server refused (RecipientRejected), do not retry (Canceled)
		ConnectionSuccessful = Successfull,
		OperationOk = Successfull,
		Failed = NotSend,
		RelayDenied = NoReciepient,
		RecipientRejected = Retry,
		Canceled = DoNotRetry
	}
}
