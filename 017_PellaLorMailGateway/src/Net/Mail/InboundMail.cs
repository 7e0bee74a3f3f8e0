namespace PellaLor.MailGateway.Net.Mail
{
	using PellaLor.Common;
	using PellaLor.Common.Datatypes;
	using PellaLor.Common.Net.Mail;
	using static PellaLor.Common.Net.Mail.MailStrategy;
	using PellaLor.Common.Core.Mail;
	using PellaLor.Common.Plugin.v1;
	using PellaLor.MailGateway.UserDirectory;
	using PellaLor.MailGateway.UserDirectory.DatabaseDirectory;
	using PellaLor.Common.Diagnostics;
	using PellaLor.Common.Threading;
	using System;

	/// <summary>
	/// Contains the representation of an inbound mail.
	/// </summary>
	public sealed class InboundMail : CoreMail, IInboundMail
	{
		#region Constructor

		private InboundMail(MailDirectionEnum mailDirection)
		{
			// Clone passes the same direction, so a copy keeps the direction of the mail it came
			// from.
			_mailDirection = mailDirection;
		}

		/// <summary>
		/// Creates a new Mail object. YOU SHOULD DISPOSE THIS OBJECT!
		/// </summary>
		/// <param name="eml">The EML source of the mail.</param>
		/// <param name="mailDirection">The MailDirection property to use.</param>
		public static IInboundMail Create(IASCIIStringBuffer eml, MailDirectionEnum mailDirection)
		{
			InboundMail result = new InboundMail(mailDirection);
			// When initialization fails the half-built mail is disposed here and null is returned,
			// so callers must check for null and never receive an undisposed instance.
			if (!result.CreateInternal(eml))
			{
				result.Dispose();
				result = null;
			}
			return result;
		}

		private bool CreateInternal(IASCIIStringBuffer eml)
		{
			// After SetEml call, eml may modify. Please don't call Eml in this method.
			this.SetEml(eml);

			return this.Initialize();
		}

		#endregion

		#region ICloneable implementation

		/// <summary>
		/// Clones this variable.
		/// </summary>
		/// <returns>The clone of this object.</returns>
		public override IMail Clone()
		{
			InboundMail result = new InboundMail(_mailDirection);
			CloneInternal(result);

			return result;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Retrieves the SMTP-address the mail was sent from.
		/// </summary>
		public string SMTPMailFrom
		{
			get
			{
				// With no senders recorded there is no envelope sender, so null is returned rather
				// than indexing an empty collection.
				if (_senderEmailAddressCollection.Count == 0) return null;
				// The last added sender is taken as the SMTP MAIL FROM; AddSender with an index
				// can change which one that is.
				return _senderEmailAddressCollection[_senderEmailAddressCollection.Count - 1];
			}
		}
		#endregion

		#region IInboundMail Members

		void IInboundMail.AddSender(string senderEmailAddress)
		{
			base.AddSender(senderEmailAddress);
		}

		void IInboundMail.AddSender(int index, string senderEmailAddress)
		{
			base.AddSender(index, senderEmailAddress);
		}

		#endregion
	}
}
