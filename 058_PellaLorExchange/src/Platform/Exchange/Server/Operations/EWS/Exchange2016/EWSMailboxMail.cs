/*
 * Wraps an Exchange Web Services message so mailbox code can read its subject, sender and read
 * state and write changes back to the server. Each write builds one SetItemFieldType per field,
 * naming the field by path and carrying a MessageType with only that field set. The changes go
 * into one ItemChangeType for the item's id and are sent as a single UpdateItem call on the shared
 * binding, using SaveOnly and AlwaysOverwrite. If the first response message is not a success, an
 * exception carrying the server's text is thrown. Subject and Sender call EnsureMimeContent before
 * reading Item, and GetMimeContent attaches the sender to the MIME result.
 */
using System;
using System.Globalization;

using PellaLor.Exchange.Ex2016WebServices;

using PellaLor.Common.Datatypes;

namespace PellaLor.Exchange.Platform.Exchange.Server.Operations.EWS.Exchange2016
{
	internal sealed class EWSMailboxMail: EWSMimeItem<MessageType>, IMailboxMail
	{
		internal EWSMailboxMail(
				ReferenceCountedObject<ExchangeServiceBinding> wrappedBinding,
				MessageType msg)
			: base(wrappedBinding , msg)
		{
		}


		#region IMailboxMail Members

		public bool IsRead {
			get
			{
				return Item.IsRead;
			}
			set
			{
				// When the value is unchanged, the setter returns without making a server call.
				if (Item.IsRead != value)
				{
					ItemChangeType ict = new ItemChangeType();

						MessageType msg = new MessageType();
						// IsReadSpecified must be set, or the XML serializer leaves out the
						// boolean and the request carries no value.
						msg.IsRead = value;
						msg.IsReadSpecified = true;

					PathToUnindexedFieldType path = new PathToUnindexedFieldType();
					path.FieldURI =
						UnindexedFieldURIType.messageIsRead;

					SetItemFieldType changeF = new SetItemFieldType();
					changeF.Item = path;
					changeF.Item1 = msg;

					ict.Item = Item.ItemId;
					ict.Updates = new ItemChangeDescriptionType[] {
						changeF
					};

					UpdateItemType req = new UpdateItemType();
					// SaveOnly keeps the change on the stored message without sending it, and
					// AlwaysOverwrite applies it even if the item changed on the server in the
					// meantime.
					req.MessageDisposition = MessageDispositionType.SaveOnly;
					req.MessageDispositionSpecified = true;
					req.ConflictResolution =
							ConflictResolutionType.AlwaysOverwrite;
					req.ItemChanges = new ItemChangeType[] {
						ict
					};

					UpdateItemResponseType resp = WrappedBinding.Item.UpdateItem(req);

					// One item change is sent, so only the first response message is checked. The
					// cached flag is updated only on success, so it keeps matching the server.
					if (resp.ResponseMessages.Items[0].ResponseClass == ResponseClassType.Success) {
						Item.IsRead = value;
					} else {
						throw new Exception(
							"EWSMailboxMail :: IsRead :: Set :: Failed ; \"" +
							resp.ResponseMessages.Items[0].MessageText+"\""
							);
					}
				}
			}
		}

		public Net.Mail.ExchMail GetMimeContent()
		{
			Net.Mail.ExchMail result = GetMimeContentInternal();
			// A null MIME result is returned unchanged. The sender is added at index 0 only when
			// the message has one.
			if( result != null )
			{
				string sender = Sender;
				if( sender != null )
				{
					result.AddSender(0,sender);
				}
			}

			return result;
		}

		public void SetBypassSCL(int junkEmailMoveStamp, bool junkEmailMoveStampDefined) {
			// The first two slots are always filled and the third only for a defined stamp:
			// defined gives three changes, undefined gives two.
			ItemChangeDescriptionType[] itemChanges =
				new ItemChangeDescriptionType[junkEmailMoveStampDefined ? 3 : 2];

			// Generate Spam Bypass (SCL -1)
			{
				PathToExtendedFieldType path =
					new PathToExtendedFieldType();

				// This property is addressed by MAPI tag and integer type, and its value comes
				// from the shared constant.
				path.PropertyTag =
					EWSMapiPropertyDefinitions.PidTagContentFilterSpamConfidenceLevel;
				path.PropertyType = MapiPropertyTypeType.Integer;

				ExtendedPropertyType prop = new ExtendedPropertyType();
				prop.ExtendedFieldURI = path;
				prop.Item = EWSMapiPropertyDefinitions.NO_SPAM_SCL_VALUE;

				MessageType msg = new MessageType();
				msg.ExtendedProperty = new ExtendedPropertyType[] { prop };

				SetItemFieldType change = new SetItemFieldType();
				change.Item = path;
				change.Item1 = msg;

				itemChanges[0] = change;
			}

			// Generate Phishing Bypass (PCL -1)
			{
				PathToExtendedFieldType path =
					new PathToExtendedFieldType();

				path.PropertyTag =
					EWSMapiPropertyDefinitions.PidTagContentFilterPhishingConfidenceLevel;
				path.PropertyType = MapiPropertyTypeType.Integer;

				ExtendedPropertyType prop = new ExtendedPropertyType();
				prop.ExtendedFieldURI = path;
				prop.Item = EWSMapiPropertyDefinitions.NO_PHISHING_PCL_VALUE;

				MessageType msg = new MessageType();
				msg.ExtendedProperty = new ExtendedPropertyType[] { prop };

				SetItemFieldType change = new SetItemFieldType();
				change.Item = path;
				change.Item1 = msg;

				itemChanges[1] = change;
			}

			// Set Junk Email Move Stamp
			if (junkEmailMoveStampDefined) {
				PathToExtendedFieldType path =
					new PathToExtendedFieldType();

				// The move stamp is a named property in the public-strings set, addressed by name
				// rather than by tag.
				path.PropertySetId =
					EWSMapiPropertyDefinitions.PS_PUBLIC_STRINGS_NAMESPACE_STR;
				path.PropertyName =
					@"http://schemas.microsoft.com/exchange/junkemailmovestamp";
				path.PropertyType = MapiPropertyTypeType.Integer;

				ExtendedPropertyType prop = new ExtendedPropertyType();
				prop.ExtendedFieldURI = path;
				// The value is sent as text in the invariant culture, so 42 is always written "42"
				// whatever the thread's locale.
				prop.Item = junkEmailMoveStamp.ToString(CultureInfo.InvariantCulture);

				MessageType msg = new MessageType();
				msg.ExtendedProperty = new ExtendedPropertyType[] { prop };

				SetItemFieldType change = new SetItemFieldType();
				change.Item = path;
				change.Item1 = msg;

				itemChanges[2] = change;
			}

			{
				ItemChangeType ict = new ItemChangeType();
				ict.Item = Item.ItemId;
				// All two or three changes travel in one request against the same item id.
				ict.Updates = itemChanges;

				UpdateItemType req = new UpdateItemType();
				req.MessageDisposition = MessageDispositionType.SaveOnly;
				req.MessageDispositionSpecified = true;
				req.ConflictResolution =
						ConflictResolutionType.AlwaysOverwrite;
				req.ItemChanges = new ItemChangeType[] {
					ict
				};

				UpdateItemResponseType resp = WrappedBinding.Item.UpdateItem(req);

				// Unlike IsRead, nothing is cached locally, so success only means the server
				// accepted the changes.
				if (resp.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Success) {
					throw new Exception(
						"EWSMailboxMail :: SetBypassSCL() :: Failed ; \"" +
						resp.ResponseMessages.Items[0].MessageText+"\""
						);
				}
			}
		}

		public bool IsInternalEmail {
			// This class always reports a mail as not internal.
			get { return false; }
		}

		public string Subject {
			get
			{
				EnsureMimeContent();

				if( Item == null ) {
					return null;
				} else {
					return Item.Subject;
				}
			}
		}

		public string Sender
		{
			get
			{
				EnsureMimeContent();

				// If any link in this chain is missing, the getter returns null instead of
				// throwing.
				if (
						Item != null &&
						Item.Sender != null &&
						Item.Sender.Item != null &&
						Item.Sender.Item.EmailAddress != null) {
					return Item.Sender.Item.EmailAddress;
				} else {
					return null;
				}
			}
		}

		/// <summary>
		/// Always throws, as the other versions' mails over EWS: only the store of Exchange 2000/2003 moves a mail into
		/// another mailbox.
		/// </summary>
		public IMailboxMail MoveToOtherMailbox(IMailboxFolder folder)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
