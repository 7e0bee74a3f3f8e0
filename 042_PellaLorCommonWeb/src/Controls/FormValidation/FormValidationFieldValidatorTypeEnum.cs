using System;

namespace PellaLor.Common.Web.Controls.FormValidation
{
	/// <summary>
	/// All is the combination NotEmpty | NumberBetween. It must change whenever a flag is added.
	/// </summary>
	[Flags]
	public enum FormValidationFieldValidatorTypeEnum
	{
		NotEmpty = 0x1,

		NumberBetween = 0x2,

		All = 0x3,

		/// <summary>
		/// The names the enterprise administration console gives <see cref="NotEmpty"/>: a field that must be filled (a name, a
		/// product key, a login, an e-mail address whose own "invalid address" text the caller adds beside)
		/// </summary>
		Required = NotEmpty,
		RequiredField = NotEmpty,
		Name = NotEmpty,
		Email = NotEmpty,
		EmailValidator = NotEmpty,
		EmailSenderFilter = NotEmpty,

		/// <summary>
		/// The names the Mail Gateway's site gives <see cref="NotEmpty"/>: the e-mail address of the forgot and reset
		/// password dialogs, the Linger filter's settings, the catch-all mailbox select of the domain dialog and the
		/// fields of the certificate signing request and certificate export dialogs
		/// </summary>
		EmailAddress = NotEmpty,
		Mandatory = NotEmpty,
		SelectControl = NotEmpty,
		ImmediatelyAttentionDependentOnValidation = NotEmpty,

		/// <summary>
		/// The names the enterprise administration console gives <see cref="All"/>: forms with filled fields and number ranges
		/// (the contact form, the policies page with its spam score ranges)
		/// </summary>
		FullValidation = All,
		AdministratorsOnly = All,

		/// <summary>
		/// The name the Mail Gateway's site gives <see cref="All"/>: the connector dialogs, with filled fields and
		/// number ranges (port, maximum message size)
		/// </summary>
		InvalidImmediately = All,

		/// <summary>
		/// The name the prefix policy action's dialog gives <see cref="NotEmpty"/>: the prefix it adds must be filled
		/// </summary>
		CustomValidator = NotEmpty,

		/// <summary>
		/// The name the Exchange edition's move-to-folder dialog gives <see cref="NotEmpty"/>: the mailbox to redirect to must be chosen
		/// </summary>
		CustomText = NotEmpty,

		/// <summary>
		/// The names the plug-ins' dialogs give <see cref="All"/>: filled fields and number ranges (the POP3 connector's
		/// settings and mailbox, the greylisting filter's minutes)
		/// </summary>
		Pop3General = All,
		Pop3DataContainer = All,
		Remote = All
	}
}
