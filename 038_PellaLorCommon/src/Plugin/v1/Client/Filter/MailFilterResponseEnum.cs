namespace PellaLor.Common.Plugin.v1.Client.Filter
{
	/// <summary>
	/// The different kind of response the plug-in returns when
	/// analyzing an mail
	/// </summary>
	public enum MailFilterResponseEnum : byte
	{
		/// <summary>
		/// The plug-in has encountered some unknown error
		/// </summary>
		Unknown = 0x00,

		/// <summary>
		/// The plug-in has returned an unspecified value
		/// </summary>
		Unspecified = 0x01,

		/// <summary>
		/// The plug-in allows the mail to be delivered
		/// </summary>
		Ignore = 0x02,

		/// <summary>
		/// The plug-in doesn't allow the mail to be delivered
		/// from a security view
		/// </summary>
		Block = 0x03,

		/// <summary>
		/// The plug-in doesn't allow the mail to be delivered
		/// because of infected content in the mail
		/// </summary>
		Delete = 0x04,

		/// <summary>
		/// The plug-in has stopped analyzing the mail
		/// with the request to try again after a while
		/// </summary>
		Retry = 0x05,

		/// <summary>
		/// The plug-in analyzis of the email failed
		/// </summary>
		Failed = 0x06,
		/// <summary>
		/// The plug-in accepts the mail and no further filter needs to look at it
		/// (whitelisted sender, address or content)
		/// </summary>
		Whitelist = 0x07,
		/// <summary>
		/// The plug-in greylists the sender: the mail is refused for now and accepted when the
		/// sender retries after the greylisting time
		/// </summary>
		Greylist = 0x08,
		/// <summary>
		/// The plug-in ignores the mail but mail processing continues; the mail is handled like
		/// a blocked one when the policy actions are chosen
		/// </summary>
		IgnoreContinueMailProcessing = 0x09,
		/// <summary>
		/// The mail comes from a trusted sender (a recipient of earlier mails of the user)
		/// </summary>
		IsFromTrusted = 0x0A,
		/// <summary>
		/// The mail is held in quarantine
		/// </summary>
		Quarantine = 0x0B,
		/// <summary>
		/// The plug-in changed the mail (e.g. removed an infected attachment) and lets it pass
		/// </summary>
		EmailManipulated = 0x0C,

		// The names the plug-ins and engines use for the same responses.

		Accept = Ignore,
		Accepted = Ignore,
		ACCEPTED = Ignore,
		AcceptMail = Ignore,
		Allow = Ignore,
		Pass = Ignore,
		Ok = Ignore,
		Continue = Ignore,
		FilterNext = Ignore,
		NotFiltered = Ignore,
		NoAction = Ignore,
		IsFalsePositive = Ignore,
		CleanMail = Ignore,
		ValidMail = Ignore,
		DeliverEmail = Ignore,
		PassOnAsNeutral = Ignore,
		Undecided = Ignore,
		Ignored = Ignore,
		Safe = Ignore,

		Reject = Block,
		Rejected = Block,
		REJECTED = Block,
		RejectedPermanently = Block,
		Deny = Block,
		Blocked = Block,
		IsSpam = Block,
		Spam = Block,
		SpamMail = Block,
		Unwanted = Block,
		FilterBadMail = Block,
		CriticalBlock = Block,
		PendingRejected = Block,

		DeleteEmail = Delete,
		DELETED = Delete,
		IsVirus = Delete,
		SilentDiscard = Delete,
		DiscardWithSuccessfulDelivery = Delete,
		CompleteSilentSpam = Delete,

		RetryFilter = Retry,
		RejectedTemporary = Retry,
		Pending = Retry,

		// The sender and privacy information filters: a positive result is a good mail, a negative one a
		// caught mail; passed on as positive is a whitelisted sender.
		Positive = Ignore,
		Negative = Block,
		PassOnAsPositive = Whitelist,
		PassOnAsNegative = Block,
		UNKNOWN_ERROR = Unknown,

		WhitelistAccepted = Whitelist,
		Whitelisted = Whitelist,
		IsWhitelist = Whitelist,
		IsFromWhiteList = Whitelist,
		Bypass = Whitelist,
		STOP_PROCESSING = Whitelist,

		Greylisted = Greylist,

		QUARANTINED = Quarantine,

		PassWithModification = EmailManipulated,
		// The name the SMTP edition's statistics give a mail that passed
		OKMail = Ignore,
		// the names the Exchange edition gives a mail rejected by an earlier filter, a mail known to be spam, one known
		// to be good, one delivered as it is, and one changed with the processing going on
		SuccededAndReject = Block,
		EmailSpam = Block,
		EmailHam = Whitelist,
		ToBeDelivered = Ignore,
		ModifyAndContinue = EmailManipulated,
		// The names of the SMTP edition's older filter API (its mail processor): a verdict not given yet (the
		// response of a new result, NoAction until the filter decides), the mail let through (False) or caught (True),
		// the filter failed and the mail passes (False_SetError), try again later (False_SetRetry), and caught and taken
		// off its way, so it is not delivered (True_SetDestinationRouteding)
		Undefined = Ignore,
		False = Ignore,
		True = Block,
		False_SetError = Failed,
		False_SetRetry = Retry,
		True_SetDestinationRouteding = Delete
	}
}
