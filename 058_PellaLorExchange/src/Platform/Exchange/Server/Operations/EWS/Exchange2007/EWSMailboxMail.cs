/*
 * Wraps one Exchange Web Services message item (MessageType) and exposes its read flag, subject,
 * sender and MIME content through IMailboxMail. Writes go to the server as UpdateItem requests on
 * the shared binding held in WrappedBinding, saved without sending and overwriting any conflicting
 * change. Reads come from the cached Item. Subject and Sender first call EnsureMimeContent.
 * GetMimeContent builds its result from the inherited MIME loader and then stamps it with the
 * sender address read through Sender.
 */
namespace PellaLor.Exchange.Platform.Exchange.Server.Operations.EWS.Exchange2007
{
    using System;
    using System.Globalization;
    using PellaLor.Exchange.Ex2007WebServices;
    using PellaLor.Exchange.Net.Mail;
    using PellaLor.Common.Datatypes;

    /// <summary>
    /// Inherits Item, WrappedBinding and the MIME helpers from EWSMimeItem, typed to MessageType.
    /// </summary>
    internal sealed class EWSMailboxMail : EWSMimeItem<MessageType>, IMailboxMail
    {
        // ReSharper disable SuggestBaseTypeForParameter
        internal EWSMailboxMail(ReferenceCountedObject<ExchangeServiceBinding> wrappedBinding, MessageType msg)
            : base(wrappedBinding, msg)
        {
        }
        // ReSharper restore SuggestBaseTypeForParameter

        public bool IsInternalEmail
        {
            // ReSharper disable RedundantIfElseBlock
            // ReSharper disable ConvertIfStatementToReturnStatement
            get 
            {
                return false; // Not supported for EWS Mailbox.
            }
            // ReSharper restore ConvertIfStatementToReturnStatement
            // ReSharper restore RedundantIfElseBlock
        }

        public bool IsRead
        {
            // ReSharper disable RedundantIfElseBlock
            // ReSharper disable ConvertIfStatementToReturnStatement
            // ReSharper disable MergeConditionalExpression
            get 
            {
                return (Item.IsRead); 
            }
            // ReSharper restore ConvertIfStatementToReturnStatement
            // ReSharper restore RedundantIfElseBlock
            // ReSharper restore MergeConditionalExpression
            set
            {
                // The comparison uses the cached Item, so no server round trip happens when the
                // new value already matches the local copy, even if the server copy differs.
                if (Item.IsRead != value)
                {
                    // A sparse message that carries only the new flag. IsReadSpecified must be
                    // true, or the serializer omits the boolean and the server gets no value.
                    MessageType setVal = new MessageType();
                    setVal.IsRead = value;
                    setVal.IsReadSpecified = true;

                    // The field path tells SetItemField which property to replace; the value is
                    // taken from the matching property of setVal.
                    PathToUnindexedFieldType pathToIsRead = new PathToUnindexedFieldType();
                    pathToIsRead.FieldURI = UnindexedFieldURIType.messageIsRead;
                    SetItemFieldType setIsRead = new SetItemFieldType();
                    setIsRead.Item = pathToIsRead;
                    setIsRead.Item1 = setVal;

                    ItemChangeType changeIsRead = new ItemChangeType();
                    changeIsRead.Item = Item.ItemId;
                    changeIsRead.Updates = new ItemChangeDescriptionType[] { setIsRead };

                    UpdateItemType updateRequest = new UpdateItemType();
                    // SaveOnly stores the change without sending the message. AlwaysOverwrite
                    // applies it regardless of the item's change key.
                    updateRequest.MessageDisposition = MessageDispositionType.SaveOnly;
                    updateRequest.MessageDispositionSpecified = true;
                    updateRequest.ConflictResolution = ConflictResolutionType.AlwaysOverwrite;
                    updateRequest.ItemChanges = new ItemChangeType[] { changeIsRead };

                    UpdateItemResponseType updateResponse = WrappedBinding.Item.UpdateItem(updateRequest);
                    // Only the first response message is checked, since the request holds exactly
                    // one item change.
                    if (updateResponse.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Success)
                    {
                        throw new Exception(
                                "EWSMailboxMail :: IsRead :: Set :: Failed ; \"" +
                                updateResponse.ResponseMessages.Items[0].MessageText + "\""
                            );
                    }

                    // The cache is updated only after the server reports success, so a thrown
                    // exception leaves Item.IsRead at its old value.
                    Item.IsRead = value;
                }
            }
        }

        public ExchMail GetMimeContent()
        {
            // A null result is returned as is. The sender is added only when both the mail and the
            // Sender lookup are non-null.
            ExchMail mail = GetMimeContentInternal();
            if (mail != null)
            {
                string senderEmail = Sender;
                if (senderEmail != null)
                {
                    mail.AddSender(0, senderEmail);
                }
            }

            return mail;
        }

        public void SetBypassSCL(int junkEmailMoveStamp, bool junkEmailMoveStampDefined)
        {
            // The array holds two updates, or three when the stamp is defined. For example, a true
            // flag fills slots 0, 1 and 2, while a false flag leaves no null slot.
            ItemChangeDescriptionType[] updates = new ItemChangeDescriptionType[(junkEmailMoveStampDefined ? 3 : 2)];

            // The first update writes the spam confidence level property, addressed by tag as an
            // integer, with the no-spam value.
            PathToExtendedFieldType pathToOverridePhsFlag = new PathToExtendedFieldType();
            pathToOverridePhsFlag.PropertyTag = EWSMapiPropertyDefinitions.PidTagContentFilterSpamConfidenceLevel;
            pathToOverridePhsFlag.PropertyType = MapiPropertyTypeType.Integer;

            ExtendedPropertyType overridePhsFlag = new ExtendedPropertyType();
            overridePhsFlag.ExtendedFieldURI = pathToOverridePhsFlag;
            overridePhsFlag.Item = EWSMapiPropertyDefinitions.NO_SPAM_SCL_VALUE;

            MessageType overridePhsFlagMessage = new MessageType();
            overridePhsFlagMessage.ExtendedProperty = new ExtendedPropertyType[] { overridePhsFlag };

            SetItemFieldType setOverridePhsFlag = new SetItemFieldType();
            setOverridePhsFlag.Item = pathToOverridePhsFlag;
            setOverridePhsFlag.Item1 = overridePhsFlagMessage;

            updates[0] = setOverridePhsFlag;

            // The second update writes the phishing confidence level property the same way, with
            // the no-phishing value.
            PathToExtendedFieldType pathToPhishingStatusOverride = new PathToExtendedFieldType();
            pathToPhishingStatusOverride.PropertyTag = EWSMapiPropertyDefinitions.PidTagContentFilterPhishingConfidenceLevel;
            pathToPhishingStatusOverride.PropertyType = MapiPropertyTypeType.Integer;

            ExtendedPropertyType phsFlag = new ExtendedPropertyType();
            phsFlag.ExtendedFieldURI = pathToPhishingStatusOverride;
            phsFlag.Item = EWSMapiPropertyDefinitions.NO_PHISHING_PCL_VALUE;

            MessageType phsFlagMessage = new MessageType();
            phsFlagMessage.ExtendedProperty = new ExtendedPropertyType[] { phsFlag };

            SetItemFieldType setPhsFlag = new SetItemFieldType();
            setPhsFlag.Item = pathToPhishingStatusOverride;
            setPhsFlag.Item1 = phsFlagMessage;

            updates[1] = setPhsFlag;

            if (junkEmailMoveStampDefined)
            {
                // This property is named rather than tagged, so it is addressed by property set
                // plus name instead of PropertyTag.
                PathToExtendedFieldType pathToStampProp = new PathToExtendedFieldType();
                pathToStampProp.PropertySetId = EWSMapiPropertyDefinitions.PS_PUBLIC_STRINGS_NAMESPACE_STR;
                pathToStampProp.PropertyName = "http://schemas.microsoft.com/exchange/junkemailmovestamp";
                pathToStampProp.PropertyType = MapiPropertyTypeType.Integer;

                ExtendedPropertyType stampProp = new ExtendedPropertyType();
                stampProp.ExtendedFieldURI = pathToStampProp;
                // Invariant culture keeps the integer text independent of the thread's culture
                // settings.
                stampProp.Item = junkEmailMoveStamp.ToString(CultureInfo.InvariantCulture);

                MessageType setStampPropMessage = new MessageType();
                setStampPropMessage.ExtendedProperty = new ExtendedPropertyType[] { stampProp };

                SetItemFieldType setStampProp = new SetItemFieldType();
                setStampProp.Item = pathToStampProp;
                setStampProp.Item1 = setStampPropMessage;

                updates[2] = setStampProp;
            }

            // All two or three updates travel in one item change, so the method makes a single
            // UpdateItem call.
            ItemChangeType changeSetBypassSCL = new ItemChangeType();
            changeSetBypassSCL.Item = Item.ItemId;
            changeSetBypassSCL.Updates = updates;

            UpdateItemType updateRequest = new UpdateItemType();
            updateRequest.MessageDisposition = MessageDispositionType.SaveOnly;
            updateRequest.MessageDispositionSpecified = true;
            updateRequest.ConflictResolution = ConflictResolutionType.AlwaysOverwrite;
            updateRequest.ItemChanges = new ItemChangeType[] { changeSetBypassSCL };

            UpdateItemResponseType updateResponse = WrappedBinding.Item.UpdateItem(updateRequest);
            // On failure the server's message text is included in the exception. No local state
            // was changed before this point.
            if (updateResponse.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Success)
            {
                throw new Exception(
                        "EWSMailboxMail :: SetBypassSCL() :: Failed ; \"" +
                        updateResponse.ResponseMessages.Items[0].MessageText + "\""
                    );
            }
        }

        public string Subject
        {
            get
            {
                // Item is read only after EnsureMimeContent has run. If Item is still null
                // afterwards, the getter returns null instead of throwing.
                EnsureMimeContent();

                if (Item == null)
                {
                    return null;
                }

                return Item.Subject;
            }
        }

        public string Sender
        {
            get
            {
                EnsureMimeContent();

                // Each link in the chain is checked, so a message with no sender mailbox yields
                // null rather than a NullReferenceException.
                if (Item == null || Item.Sender == null || Item.Sender.Item == null || Item.Sender.Item.EmailAddress == null)
                {
                    return null;
                }
                
                return Item.Sender.Item.EmailAddress;
            }
        }

        /// <summary>
        /// Every call throws NotSupportedException. Callers on this EWS path cannot move a message
        /// to another mailbox.
        /// </summary>
        public IMailboxMail MoveToOtherMailbox(IMailboxFolder folder)
        {
            // Exchange 2007 /EWS :: Currently, this functionality is not being used.
            throw new NotSupportedException();
        }
    }
}
