/*
 * Wraps an EWS MessageType as a mailbox mail item: it reads fields from the cached item and writes
 * changes through UpdateItem calls on the shared service binding. IsRead and SetBypassSCL each
 * build a single ItemChange of SetItemField updates, send it with SaveOnly and AlwaysOverwrite,
 * and check the first response message. A non-success response becomes an Exception that carries
 * the server's message text. Subject and Sender call the base class's EnsureMimeContent before
 * reading the item, and GetMimeContent adds the sender to the MIME mail that the base class
 * produces.
 */
using System;
using PellaLor;
using PellaLor.Exchange.Net.Mail;
using PellaLor.Common.Plugin.v1;
using PellaLor.Exchange.Ex2019WebServices;
using PellaLor.Common.Datatypes;


namespace PellaLor.Exchange.Platform.Exchange.Server.Operations.EWS.Exchange2019
{
	/// <summary>
	/// Implementation of IMailboxMail.
	/// (EWS 2019 version)
	/// </summary>
    internal sealed class EWSMailboxMail : EWSMimeItem<MessageType>, IMailboxMail
	{

        /// <summary>
        /// Passes the reference-counted binding and the message to the EWSMimeItem base, which
        /// exposes them here as WrappedBinding and Item.
        /// </summary>
        internal EWSMailboxMail(ReferenceCountedObject<ExchangeServiceBinding> wrappedBinding, MessageType msg)
            : base(wrappedBinding, msg)
		{
		}

        public bool IsRead
        {
            get
            {
                return Item.IsRead;
            }

            set
            {
                // The server is contacted only when the value changes, so assigning the current
                // value makes no network call.
                if(Item.IsRead != value)
                {
                    // A fresh MessageType carries only the new flag; IsReadSpecified must be true
                    // for the serializer to emit the value at all.
                    MessageType msg = new MessageType();
                    msg.IsRead = value;
                    msg.IsReadSpecified = true;

                    // The field path tells EWS which property of the accompanying message to
                    // apply.
                    PathToUnindexedFieldType propPath = new PathToUnindexedFieldType();
                    propPath.FieldURI = UnindexedFieldURIType.messageIsRead;

                    SetItemFieldType setItemField = new SetItemFieldType();
                    setItemField.Item = propPath;
                    setItemField.Item1 = msg;

                    ItemChangeType itemChange = new ItemChangeType();
                    itemChange.Item = Item.ItemId;
                    itemChange.Updates = new ItemChangeDescriptionType[] { setItemField };

                    UpdateItemType ewsCall = new UpdateItemType();
                    // SaveOnly stores the change without sending the message, and AlwaysOverwrite
                    // applies it even if the item changed on the server since it was read.
                    ewsCall.MessageDisposition = MessageDispositionType.SaveOnly;
                    ewsCall.MessageDispositionSpecified = true;
                    ewsCall.ConflictResolution = ConflictResolutionType.AlwaysOverwrite;
                    ewsCall.ItemChanges = new ItemChangeType[] { itemChange };

                    UpdateItemResponseType response = WrappedBinding.Item.UpdateItem(ewsCall);
                    // Only one ItemChange is sent, so the first response message is the result for
                    // this item.
                    if(response.ResponseMessages.Items[0].ResponseClass == ResponseClassType.Success)
                    {
                        // The cached flag changes only after the server reports success, so a
                        // thrown failure leaves Item.IsRead at its old value.
                        Item.IsRead = value;
                    }
                    else
                    {
                        throw new Exception("EWSMailboxMail :: IsRead :: Set :: Failed ; \"" + response.ResponseMessages.Items[0].MessageText + "\"");
                    }
                }
            }
        }

        public ExchMail GetMimeContent()
        {
           // If the base returns null, null is passed straight back and no sender is added.
           ExchMail mail = this.GetMimeContentInternal();
           if (mail != null)
           {
               string sender = this.Sender;
               if (sender != null)
               {
                   // Reading Sender calls EnsureMimeContent, and the address is inserted at
                   // position 0.
                   mail.AddSender(0, sender);
               }
           }
           return mail;
        }

        public void SetBypassSCL(int junkEmailMoveStamp, bool junkEmailMoveStampDefined)
        {
            // The array holds one slot per update: two confidence levels, plus the move stamp when
            // it is defined. For example, when junkEmailMoveStampDefined is false the length is 2
            // and only indices 0 and 1 are filled.
            var updates = new ItemChangeDescriptionType[(junkEmailMoveStampDefined ? 3 : 2)];

            {
                // The MAPI property is addressed by tag and integer type, and the same path object
                // is used both in the property and as the field path, so EWS matches the value to
                // the field.
                PathToExtendedFieldType spamConfidenceLevelPath = new PathToExtendedFieldType();
                spamConfidenceLevelPath.PropertyTag = EWSMapiPropertyDefinitions.PidTagContentFilterSpamConfidenceLevel;
                spamConfidenceLevelPath.PropertyType = MapiPropertyTypeType.Integer;

                ExtendedPropertyType spamConfidenceLevel = new ExtendedPropertyType();
                spamConfidenceLevel.ExtendedFieldURI = spamConfidenceLevelPath;
                spamConfidenceLevel.Item = EWSMapiPropertyDefinitions.NO_SPAM_SCL_VALUE;

                MessageType msg = new MessageType();
                msg.ExtendedProperty = new ExtendedPropertyType[] { spamConfidenceLevel };

                SetItemFieldType setItemfield = new SetItemFieldType();
                setItemfield.Item = spamConfidenceLevelPath;
                setItemfield.Item1 = msg;

                updates[0] = setItemfield;
            }

            {
                PathToExtendedFieldType phishingConfidenceLevelPath = new PathToExtendedFieldType();
                phishingConfidenceLevelPath.PropertyTag = EWSMapiPropertyDefinitions.PidTagContentFilterPhishingConfidenceLevel;
                phishingConfidenceLevelPath.PropertyType = MapiPropertyTypeType.Integer;

                ExtendedPropertyType phishingConfidenceLevel = new ExtendedPropertyType();
                phishingConfidenceLevel.ExtendedFieldURI = phishingConfidenceLevelPath;
                phishingConfidenceLevel.Item = EWSMapiPropertyDefinitions.NO_PHISHING_PCL_VALUE;

                MessageType msg = new MessageType();
                msg.ExtendedProperty = new ExtendedPropertyType[] { phishingConfidenceLevel };

                SetItemFieldType setItemfield = new SetItemFieldType();
                setItemfield.Item = phishingConfidenceLevelPath;
                setItemfield.Item1 = msg;

                updates[1] = setItemfield;
            }

            if (junkEmailMoveStampDefined)
            {
                {
                    PathToExtendedFieldType junkEmailMoveStampPath = new PathToExtendedFieldType();
                    // This is a named property in the public strings set, unlike the two
                    // tag-addressed properties above.
                    junkEmailMoveStampPath.PropertySetId = EWSMapiPropertyDefinitions.PS_PUBLIC_STRINGS_NAMESPACE_STR;
                    junkEmailMoveStampPath.PropertyName = @"http://schemas.microsoft.com/exchange/junkemailmovestamp";
                    junkEmailMoveStampPath.PropertyType = MapiPropertyTypeType.Integer;

                    ExtendedPropertyType junkEmailMoveStamp1 = new ExtendedPropertyType();
                    junkEmailMoveStamp1.ExtendedFieldURI = junkEmailMoveStampPath;
                    // Extended property values are sent as strings, and the invariant culture
                    // keeps the digits and sign independent of the thread culture; for example, -5
                    // becomes "-5".
                    junkEmailMoveStamp1.Item = junkEmailMoveStamp.ToString(System.Globalization.CultureInfo.InvariantCulture);

                    MessageType msg = new MessageType();
                    msg.ExtendedProperty = new ExtendedPropertyType[] { junkEmailMoveStamp1 };

                    SetItemFieldType setItemfield = new SetItemFieldType();
                    setItemfield.Item = junkEmailMoveStampPath;
                    setItemfield.Item1 = msg;

                    updates[2] = setItemfield;
                }
            }

            // All updates go into one ItemChange, so they are applied in a single UpdateItem
            // request.
            ItemChangeType itemChange = new ItemChangeType();
            itemChange.Item = this.Item.ItemId;
            itemChange.Updates = updates;

            UpdateItemType ewsCall = new UpdateItemType();
            ewsCall.MessageDisposition = MessageDispositionType.SaveOnly;
            ewsCall.MessageDispositionSpecified = true;
            ewsCall.ConflictResolution = ConflictResolutionType.AlwaysOverwrite;
            ewsCall.ItemChanges = new ItemChangeType[] { itemChange };

            UpdateItemResponseType response = WrappedBinding.Item.UpdateItem(ewsCall);
            // Unlike IsRead, no local state is updated here on success.
            if (response.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Success)
            {
                throw new Exception("EWSMailboxMail :: SetBypassSCL() :: Failed ; \"" + response.ResponseMessages.Items[0].MessageText + "\"");
            }
        }

        public bool IsInternalEmail
        {
            get
            {
				return (false);
            }
        }

		public string Subject
		{
			get
			{
				// Loads the MIME content first; if Item is still null afterwards, the getter
				// returns null.
				EnsureMimeContent();

				if(this.Item == null)
				{
					return(null);
				}

				return(this.Item.Subject);
			}
		}

        public string Sender
        {
            get
            {
                // Get the MIME version of the message
                EnsureMimeContent();

                // Each link in the chain is checked, so a missing sender or mailbox yields null
                // rather than a NullReferenceException.
                if (this.Item != null && this.Item.Sender != null && this.Item.Sender.Item != null && this.Item.Sender.Item.EmailAddress != null)
                {
                    return this.Item.Sender.Item.EmailAddress;
                }

                return null;
            }
        }

        public IMailboxMail MoveToOtherMailbox(IMailboxFolder folder)
        {
            throw new NotImplementedException();
        }
    }
}
