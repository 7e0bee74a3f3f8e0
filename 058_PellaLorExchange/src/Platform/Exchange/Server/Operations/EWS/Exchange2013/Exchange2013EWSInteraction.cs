/*
 * Wraps one EWS service binding, set up for Exchange 2013 with service-account credentials and,
 * for mailbox users, impersonation. Through that binding it reads, deletes and finds mail items
 * and folders, converts item ids, and reads one Inbox property as a stamp. Each request method
 * builds a request object, sends it through the shared binding and checks ResponseClass on each
 * response message. Depending on the method, a failed message is skipped, returns false or null,
 * or throws. Returned mails and folders are wrapped in EWSMailboxMail or EWSMailboxFolder, and
 * AddReference is called on the shared binding just before each wrapper is built. Dispose disposes
 * the wrapped binding and clears the field, so no request method may be called after it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Datatypes.Collections;
using PellaLor.Common.Security;
using PellaLor.Common.UserDirectory;
using PellaLor.Exchange.Ex2013WebServices;
using PellaLor.Exchange.Security;
using PellaLor.Exchange.UserDirectory;

namespace PellaLor.Exchange.Platform.Exchange.Server.Operations.EWS.Exchange2013
{
    /// <summary>
    /// Instances are built only through the internal constructor, which fully configures the
    /// binding before any request method can use it.
    /// </summary>
    sealed internal class Exchange2013EWSInteraction
        : ExDisposable, IEWSInteraction
    {
        #region Fields (Private)
        
        // Wrapped ExchangeServiceBinding
        private ReferenceCountedObject<ExchangeServiceBinding> _wrappedbinding;

        #endregion


        #region Constructors (Private & Internal)
        
        /// <summary>
        /// Private and empty, so code outside this class cannot create an instance without a
        /// configured binding; nothing in this class calls it.
        /// </summary>
        private Exchange2013EWSInteraction() {}
        
        /// <summary>
        /// account supplies the credentials and the domain chosen by its EWSDomainNameType, and
        /// ewsUrl is the endpoint for every request. user decides whether requests impersonate a
        /// mailbox. Every setting is applied to the raw binding before it is wrapped, so the
        /// reference-counted wrapper exists only once setup has finished without throwing.
        /// </summary>
        internal Exchange2013EWSInteraction(SystemUserAccount account, IExchangeUser user, String ewsUrl)
        {
            // Construct wrappedbinding
            ExchangeServiceBinding wrappedbinding;
            
            // The password is turned into a plain string only to build the NetworkCredential for
            // this binding.
            wrappedbinding = new ExchangeServiceBinding();
            
            // Credentials
            wrappedbinding.Credentials = new NetworkCredential(account.Username, Conversion.ConvertToUnsecureString(account.Password), account.GetDomainNameFromType(account.EWSDomainNameType));
            
            // Url
            wrappedbinding.Url = ewsUrl;
            
            // Version
            wrappedbinding.RequestServerVersionValue = new RequestServerVersion();
            // Each request is tagged with the Exchange 2013 schema version. The timeout set next
            // is in milliseconds, so 300000 gives each call up to five minutes.
            wrappedbinding.RequestServerVersionValue.Version = ExchangeVersionType.Exchange2013;
            
            // Timeout
            wrappedbinding.Timeout = 300000;
            
            // Sid
            if (user.UserType != UserTypeEnum.PublicFolder)
            {
                // Public folder users get no impersonation header, so their requests run as the
                // service account itself; every other user type is impersonated.
                wrappedbinding.ExchangeImpersonation = new ExchangeImpersonationType();
                wrappedbinding.ExchangeImpersonation.ConnectingSID = new ConnectingSIDType();
                
                // The SID is used when present, and a null or empty Sid falls back to the primary
                // SMTP address. ItemElementName must name the same choice as the value placed in
                // Item, so both are always set together.
                if (!String.IsNullOrEmpty(user.Sid))
                {
                    wrappedbinding.ExchangeImpersonation.ConnectingSID.Item = user.Sid;
                    wrappedbinding.ExchangeImpersonation.ConnectingSID.ItemElementName = ItemChoiceType.SID;
                }
                else
                {
                    wrappedbinding.ExchangeImpersonation.ConnectingSID.Item = user.PrimarySMTPAddress;
                    wrappedbinding.ExchangeImpersonation.ConnectingSID.ItemElementName = ItemChoiceType.PrimarySmtpAddress;
                }
            }
            
            
            // This wrapper's own reference is the one disposed in Dispose; each mail or folder
            // handed out later adds a further reference to the same object.
            _wrappedbinding = new ReferenceCountedObject<ExchangeServiceBinding>(wrappedbinding);
        }
        #endregion

        #region Perform function
        /// <summary>
        /// Returns any mails with any of the given conversation ids.
        /// </summary>
        /// <param name="conversationIDs">
        /// Conversation ids (ItemIdType::Id).
        /// </param>
        /// <param name="includeMimeContent">
        /// true - When performing the operation, include message MIME  content.<br />
        /// false - Do not return message MIME content.<br />
        /// Only applies when returning mails.
        /// </param>
        /// <returns></returns>
        public AutoDisposableList<IMailboxMail> GetMailsFromConversationIDs(String[] conversationIDs, Boolean includeMimeContent)
        {
            // Builds one conversation request per id and sends them all in a single
            // GetConversationItems call. Every item of every node of every successful conversation
            // is flattened into one list of mail wrappers. An empty id array still sends a
            // request, just with no conversations.
            Int32 count;
            ConversationRequestType[] conversations;
            
            count = conversationIDs.Length;
            
            conversations = new ConversationRequestType[count];
            
            // Each id becomes the ConversationId of its own request entry, in the same order as
            // the input.
            for (Int32 a = 0; a != count; a++)
            {
                ItemIdType tempItemIdType;
                
                tempItemIdType = new ItemIdType();
                tempItemIdType.Id = conversationIDs[a];
                
                conversations[a] = new ConversationRequestType();
                conversations[a].ConversationId = tempItemIdType;
            }
            
            // Sent Items is listed as a folder to ignore, so conversation nodes do not return the
            // copies held in that folder.
            DistinguishedFolderIdType[] foldersToIgnore;
            foldersToIgnore = new DistinguishedFolderIdType[1];
            foldersToIgnore[0] = new DistinguishedFolderIdType();
            foldersToIgnore[0].Id = DistinguishedFolderIdNameType.sentitems;
            
            GetConversationItemsType tempGetConversationItemsType;
            
            tempGetConversationItemsType = new GetConversationItemsType();
            tempGetConversationItemsType.Conversations = conversations;
            // AllProperties is the base shape. MIME content is added only when includeMimeContent
            // is true; otherwise its Specified flag stays false and the element is not sent.
            tempGetConversationItemsType.ItemShape = new ItemResponseShapeType();
            tempGetConversationItemsType.ItemShape.BaseShape = DefaultShapeNamesType.AllProperties;
            tempGetConversationItemsType.FoldersToIgnore = foldersToIgnore;
            
            if (includeMimeContent)
            {
                tempGetConversationItemsType.ItemShape.IncludeMimeContent = true;
                tempGetConversationItemsType.ItemShape.IncludeMimeContentSpecified = true;
            }
            
            
            GetConversationItemsResponseType getConversationItemsResponse;
            
            getConversationItemsResponse = _wrappedbinding.Item.GetConversationItems(tempGetConversationItemsType);
            // count is reused for the number of response messages and sizes the list's initial
            // capacity. The list can end up larger, because one conversation can hold several
            // mails.
            count = getConversationItemsResponse.ResponseMessages.Items.Length;
            
            // Mails
            AutoDisposableList<IMailboxMail> mails;
            
            mails = new AutoDisposableList<IMailboxMail>(count);
            
            for (Int32 a = 0; a != count; a++)
            {
                // Failed conversations are skipped without error, so the caller gets mails only
                // from conversations that succeeded and cannot tell which ids failed.
                if (getConversationItemsResponse.ResponseMessages.Items[a].ResponseClass != ResponseClassType.Success)
                {
                    continue;
                }
                
                ConversationNodeType[] conversationNodes;
                
                // Each successful message carries one conversation, whose nodes each hold their
                // own array of items.
                conversationNodes = (getConversationItemsResponse.ResponseMessages.Items[a] as GetConversationItemsResponseMessageType).Conversation.ConversationNodes;
                
                if ((conversationNodes == null) || (conversationNodes.Length == 0))
                {
                    continue;
                }
                
                foreach (ConversationNodeType conversationNode in conversationNodes)
                {
                    // Null nodes and nodes with no item array, or an empty one, are skipped
                    // instead of being treated as errors.
                    if ((conversationNode == null)
                        || (conversationNode.Items == null)
                        || (conversationNode.Items.Items == null)
                        || (conversationNode.Items.Items.Length == 0))
                    {
                        continue;
                    }
                    foreach (ItemType item in conversationNode.Items.Items)
                    {
                        MessageType message;
                        
                        // Items are expected to be messages; this direct cast throws
                        // InvalidCastException for any other item type, and the exception leaves
                        // the method.
                        message = (MessageType)item;
                        
                        // Each wrapper gets its own reference on the shared binding, added just
                        // before it is built, so the count grows by one for every mail handed out.
                        _wrappedbinding.AddReference();
                        mails.Add(new EWSMailboxMail(_wrappedbinding, message));
                        
                        // Here we lose track of the message object, so need to release it in the EWSMail instance, which has come to rely on its completely independence from the message object!
                    }
                }
            }
            
            // The caller receives the list. It is empty when every response failed or held no
            // items.
            return mails;
        }


        /// <summary>
        /// Returns any mails with any of the given message ids.
        /// </summary>
        /// <param name="msgIDs">
        /// Message ids (ItemIdType::Id).
        /// </param>
        /// <param name="includeMimeContent">
        /// true - When performing the operation, include message MIME  content.<br />
        /// false - Do not return message MIME content.<br />
        /// Only applies when returning mails.
        /// </param>
        /// <returns></returns>
        public AutoDisposableList<IMailboxMail> GetMails(String[] msgIDs, Boolean includeMimeContent)
        {
            // Same flow as the conversation lookup, but with a single GetItem request. One
            // ItemIdType is built per message id, in input order, and every successful response
            // message is unpacked into mail wrappers.
            Int32 count;
            ItemIdType[] itemIds;
            
            count = msgIDs.Length;
            
            itemIds = new ItemIdType[count];
            
            for (Int32 a = 0; a != count; a++)
            {
                itemIds[a] = new ItemIdType();
                itemIds[a].Id = msgIDs[a];
            }
            
            GetItemType tempGetItemType;
            
            tempGetItemType = new GetItemType();
            tempGetItemType.ItemIds = itemIds;
            tempGetItemType.ItemShape = new ItemResponseShapeType();
            tempGetItemType.ItemShape.BaseShape = DefaultShapeNamesType.AllProperties;
            
            // MIME content is requested only on demand, exactly as in the conversation lookup.
            if (includeMimeContent)
            {
                tempGetItemType.ItemShape.IncludeMimeContent = true;
                tempGetItemType.ItemShape.IncludeMimeContentSpecified = true;
            }
            
            
            GetItemResponseType getItemResponse;
            
            // The whole batch goes out in one call; an exception from the binding leaves the
            // method before any wrapper is created.
            getItemResponse = _wrappedbinding.Item.GetItem(tempGetItemType);
            count = getItemResponse.ResponseMessages.Items.Length;
            
            // Mails
            AutoDisposableList<IMailboxMail> mails;
            
            mails = new AutoDisposableList<IMailboxMail>(count);
            
            for (Int32 a = 0; a != count; a++)
            {
                // A failed id is dropped without error, so the result can hold fewer mails than
                // msgIDs has entries.
                if (getItemResponse.ResponseMessages.Items[a].ResponseClass != ResponseClassType.Success)
                {
                    continue;
                }
                
                ArrayOfRealItemsType items;
                
                // Null or empty item arrays are skipped; when an array holds several items, every
                // one of them is processed.
                items = (getItemResponse.ResponseMessages.Items[a] as ItemInfoResponseMessageType).Items;
                
                if ((items == null)
                    || (items.Items == null)
                    || (items.Items.Length == 0))
                {
                    continue;
                }
                
                foreach (ItemType item in items.Items)
                {
                    MessageType message;
                    
                    // As with conversations, a non-message item makes this cast throw.
                    message = (MessageType)item;
                    
                    // One added reference per wrapper keeps the reference count equal to the
                    // number of wrappers holding the binding.
                    _wrappedbinding.AddReference();
                    mails.Add(new EWSMailboxMail(_wrappedbinding, message));
                    
                    // Here we lose track of the message object, so need to release it in the EWSMail instance, which has come to rely on its completely independence from the message object!
                }
            }
            
            return mails;
        }


        /// <summary>
        /// Deletes a number of specific messages.
        /// </summary>
        /// <param name="msgIDs">
        /// Message ids (ItemIdType::Id).
        /// </param>
        /// <returns></returns>
        public Boolean DeleteMails(String[] msgIDs)
        {
            // Sends all ids in one DeleteItem request and returns true only if every response
            // message succeeded. A single failure returns false without saying which id failed,
            // and nothing here reverses the other deletions from the same call.
            Int32 count;
            ItemIdType[] itemIds;
            
            count = msgIDs.Length;
            
            itemIds = new ItemIdType[count];
            
            for (Int32 a = 0; a != count; a++)
            {
                itemIds[a] = new ItemIdType();
                itemIds[a].Id = msgIDs[a];
            }
            
            DeleteItemType tempDeleteItemType;
            
            tempDeleteItemType = new DeleteItemType();
            
            // Action to perform on deleted items
            tempDeleteItemType.DeleteType = DisposalType.HardDelete;
            
            // HardDelete, set just above, removes the items permanently instead of moving them to
            // Deleted Items.
            tempDeleteItemType.ItemIds = itemIds;
            
            
            DeleteItemResponseType deleteItemResponse;
            
            // With an empty msgIDs array the request carries no ids, and the method returns true
            // unless the response holds a failing message.
            deleteItemResponse = _wrappedbinding.Item.DeleteItem(tempDeleteItemType);
            
            // Deleted?
            foreach (ResponseMessageType responseMessage in deleteItemResponse.ResponseMessages.Items)
            {
                // The first failing message ends the check, so later messages are not examined.
                if (responseMessage.ResponseClass != ResponseClassType.Success)
                {
                    return false;
                }
            }
            
            return true;
        }
        
        
        /// <summary>
        /// Converts ids between two formats:
        /// 1. Outlook entryids (hex strings)
        /// 2. Exchange Web Service ids
        /// </summary>
        /// <param name="user">
        /// 
        /// </param>
        /// <param name="hexEntryIDs">
        /// Outlook entryids; to convert into Exchange Web Service ids;
        /// </param>
        /// <param name="hexPublicFolderEntryIDs">
        /// Folder ids; used when the user is a public folder.
        /// </param>
        /// <returns>
        /// The method returns a string[] containing the ids that could be converted.
        /// </returns>
        public String[] ConvertOutlookEntryidToEWSid(IExchangeUser user, String[] hexEntryIDs, String[] hexPublicFolderEntryIDs)
        {
            // Uses hex entry ids as the source format and EWS ids as the target.
            // hexPublicFolderEntryIDs is read only when the user is a public folder, and then it
            // needs at least as many entries as hexEntryIDs.
            return ConvertIDFormat(user, hexEntryIDs, hexPublicFolderEntryIDs, IdFormatType.HexEntryId, IdFormatType.EwsId);
        }
        
        
        /// <summary>
        /// Convert OWA ids into EWS ids; the ids are returned as they are.
        /// </summary>
        /// <param name="user">
        /// 
        /// </param>
        /// <param name="owaIDs">
        /// 
        /// </param>
        /// <returns>
        /// The method returns the argument owaIDs.
        /// </returns>
        public String[] ConvertOWAidToEWSid(IExchangeUser user, String[] owaIDs)
        {
            // No request is sent; the same array instance is handed back unchanged.
            return owaIDs;
        }
        
        
        /// <summary>
        /// Common method for converting between eg. Entryids and EWS ids and viceversa.
        /// </summary>
        /// <param name="user">
        /// 
        /// </param>
        /// <param name="sourceIDs">
        /// 
        /// </param>
        /// <param name="sourceFolderIDs">
        /// Optional;
        /// </param>
        /// <param name="sourceFormat">
        /// IdFormatType enum value defining the format of the id to convert; 
        /// </param>
        /// <param name="destinationFormat">
        /// 
        /// </param>
        /// <returns>
        /// The method returns a string[] containing the ids that could be converted.
        /// </returns>
        private String[] ConvertIDFormat(IExchangeUser user, String[] sourceIDs, String[] sourceFolderIDs, IdFormatType sourceFormat, IdFormatType destinationFormat)
        {
            // Number of ids to convert
            Int32 count;
            
            // count first holds the number of source ids; after the call it is reused for the
            // number of response messages.
            count = sourceIDs.Length;
            
            
            ConvertIdType tempConvertIdType;
            
            tempConvertIdType = new ConvertIdType();
            tempConvertIdType.DestinationFormat = destinationFormat;
            // Each source id goes into SourceIds at the same index, so response message a answers
            // source id a. The OWA fallback below relies on this when it reads sourceIDs[a].
            tempConvertIdType.SourceIds = new AlternateIdBaseType[count];
            
            for (Int32 a = 0; a != count; a++)
            {
                // For public folder users, each id is paired with the folder id at the same index
                // of sourceFolderIDs. Other users have each id tied to their primary SMTP address
                // instead.
                if (user.UserType == UserTypeEnum.PublicFolder)
                {
                    AlternatePublicFolderItemIdType tempAlternateId;
                    
                    tempAlternateId = new AlternatePublicFolderItemIdType();
                    tempAlternateId.Format = sourceFormat;
                    tempAlternateId.ItemId = sourceIDs[a];
                    tempAlternateId.FolderId = sourceFolderIDs[a];
                    
                    tempConvertIdType.SourceIds[a] = tempAlternateId;
                }
                else
                {
                    AlternateIdType tempAlternateId;
                    
                    tempAlternateId = new AlternateIdType();
                    tempAlternateId.Format = sourceFormat;
                    tempAlternateId.Id = sourceIDs[a];
                    tempAlternateId.Mailbox = user.PrimarySMTPAddress;
                    
                    tempConvertIdType.SourceIds[a] = tempAlternateId;
                }
            }
            
            
            ConvertIdResponseType convertIdResponse;
            
            // All ids are converted in one ConvertId call.
            convertIdResponse = _wrappedbinding.Item.ConvertId(tempConvertIdType);
            
            
            ResponseMessageType[] responseMessages;
            
            responseMessages = convertIdResponse.ResponseMessages.Items;
            
            // When sourceFormat == IdFormatType.OwaId, we can retain the failed CRC hash id values as hex strings, in case later we can do a reverse lookup using Exchange Web Service Mail items
            List<String> owaIDs;
            
            // The fallback list exists only for OWA-to-EWS conversions. For any other pair of
            // formats it is null and failed ids are simply dropped.
            owaIDs = sourceFormat == IdFormatType.OwaId && destinationFormat == IdFormatType.EwsId ? new List<String>(count) : null;
            
            count = responseMessages.Length;
            
            // Alternate id's
            // ie. destination id's
            List<String> alternateIDs;
            
            // The final number of results can be lower than this capacity when conversions fail,
            // or higher when recovered ids are appended.
            alternateIDs = new List<String>(count);
            
            for (Int32 a = 0; a != count; a++)
            {
                if (responseMessages[a].ResponseClass == ResponseClassType.Success)
                {
                    // The AlternateId is read back as the same subtype that was sent, chosen again
                    // from the user type: public folder item id or mailbox id.
                    if (user.UserType == UserTypeEnum.PublicFolder)
                    {
                        alternateIDs.Add(((convertIdResponse.ResponseMessages.Items[a] as ConvertIdResponseMessageType).AlternateId as AlternatePublicFolderItemIdType).ItemId);
                    }
                    else
                    {
                        alternateIDs.Add(((convertIdResponse.ResponseMessages.Items[a] as ConvertIdResponseMessageType).AlternateId as AlternateIdType).Id);
                    }
                    
                    continue;
                }
                
                
                // Without the fallback list a failed id is skipped. The result can then be shorter
                // than sourceIDs, and its positions no longer line up with the input.
                if (owaIDs == null)
                {
                    continue;
                }
                
                
                // A source string that is not valid base64, or a length byte larger than the
                // decoded data, throws inside this try. The empty catch swallows the exception and
                // that id is dropped.
                try
                {
                    Byte[] bytes;
                    
                    // The failed id is decoded from base64. Its last byte decides whether it is
                    // kept, and its first byte gives the length of the payload that follows it.
                    bytes = Convert.FromBase64String(sourceIDs[a]);
                    
                    Byte owaIDType;
                    
                    owaIDType = bytes[bytes.Length - 1];
                    
                    // Only ids whose last byte is one of these two values are retried; any other
                    // id is dropped.
                    if ((owaIDType != 0x09) && (owaIDType != 0x16))
                    {
                        continue;
                    }
                    
                    Int32 byteCount;
                    Byte[] newBytes;
                    
                    // Example: decoded bytes 03 AA BB CC 09 give byteCount 3 and newBytes AA BB
                    // CC, so the hex string of those three bytes is queued for the second
                    // conversion.
                    byteCount = bytes[0];
                    newBytes = new Byte[byteCount];
                    
                    Buffer.BlockCopy(bytes, 1, newBytes, 0, byteCount);
                    owaIDs.Add(Conversion.ConvertToHexString(newBytes, byteCount));
                }
                catch (Exception)
                {
                    
                }
            }
            
            // We have ids from OWA, want EWS id, but could not compute it; let's find it in the normal way as well!
            if ((owaIDs != null) && (owaIDs.Count != 0))
            {
                // Recovered payloads are converted again as hex entry ids and appended after the
                // direct results. That nested call uses HexEntryId as its source format, so its
                // own fallback list is null and the recursion goes no deeper.
                alternateIDs.AddRange(ConvertOutlookEntryidToEWSid(user, owaIDs.ToArray(), new String[]{}));
            }
            
            
            // Order of the result: successful direct conversions in response order, followed by
            // any recovered ones.
            return alternateIDs.ToArray();
        }
        
        
        /// <summary>
        /// Returns an 32bit clock that is updated each time the JunkMail rules are modified.
        /// </summary>
        /// <param name="junkEmailMoveStamp"></param>
        /// <returns></returns>
        public Boolean GetJunkEmailMoveStamp(out Int32 junkEmailMoveStamp)
        {
            // Reads the Inbox with IdOnly plus one extended property, then turns one element of
            // that property into a 32-bit integer.
            PathToExtendedFieldType additionalRenEntryIDsType;
            
            additionalRenEntryIDsType = new PathToExtendedFieldType();
            additionalRenEntryIDsType.PropertyTag = EWSMapiPropertyDefinitions.PidTagAdditionalRenEntryIds;
            // BinaryArray makes the value come back as an array of base64 strings, which the code
            // below indexes into.
            additionalRenEntryIDsType.PropertyType = MapiPropertyTypeType.BinaryArray;
            
            
            DistinguishedFolderIdType[] folderIds;
            folderIds = new DistinguishedFolderIdType[1];
            folderIds[0] = new DistinguishedFolderIdType();
            folderIds[0].Id = DistinguishedFolderIdNameType.inbox;
            
            FolderResponseShapeType folderResponse;
            folderResponse = new FolderResponseShapeType();
            folderResponse.BaseShape = DefaultShapeNamesType.IdOnly;
            folderResponse.AdditionalProperties = new BasePathToElementType[]{additionalRenEntryIDsType};
            
            GetFolderType tempGetFolderType;
            tempGetFolderType = new GetFolderType();
            tempGetFolderType.FolderIds = folderIds;
            tempGetFolderType.FolderShape = folderResponse;
            
            GetFolderResponseType getFolderResponse;
            // Errors raised by the call itself are not caught here and leave the method; only the
            // response checks below lead to a false result.
            getFolderResponse = _wrappedbinding.Item.GetFolder(tempGetFolderType);
            
            FolderInfoResponseMessageType folderInfoResponseMessage;
            // Only one folder was requested, so only the first response message is read.
            folderInfoResponseMessage = getFolderResponse.ResponseMessages.Items[0] as FolderInfoResponseMessageType;
            
            if (folderInfoResponseMessage.ResponseClass == ResponseClassType.Success)
            {
                BaseFolderType baseFolder;
                baseFolder = folderInfoResponseMessage.Folders[0];
                
                if ((baseFolder.ExtendedProperty != null) && (baseFolder.ExtendedProperty.Length != 0))
                {
                    ExtendedPropertyType extendedProperty;
                    // The wanted property is found by comparing each ExtendedFieldURI with the
                    // requested path through EWSHelperMethods.Compare, not by its position in the
                    // array.
                    extendedProperty = Array.Find(baseFolder.ExtendedProperty, delegate(ExtendedPropertyType ep)
                    {
                        return EWSHelperMethods.Compare(additionalRenEntryIDsType, ep.ExtendedFieldURI);
                    });
                    
                    if (extendedProperty != null)
                    {
                        NonEmptyArrayOfPropertyValuesType nonEmptyArrayOfPropertyValues;
                        
                        nonEmptyArrayOfPropertyValues = extendedProperty.Item as NonEmptyArrayOfPropertyValuesType;
                        
                        if ((nonEmptyArrayOfPropertyValues != null)
                            && (nonEmptyArrayOfPropertyValues.Items != null)
                            && (nonEmptyArrayOfPropertyValues.Items.Length >= 6)) // In element at index 5, we should find the EntryID for the Junk E-mail Folder
                        {
                            // The element is decoded from base64 and passed through
                            // Conversion.ConvertToLittleEndian; the first four resulting bytes are
                            // then read as an Int32. A decoding error or fewer than four bytes
                            // lands in the empty catch, and the method reports failure.
                            try
                            {
                                // The length of nonEmptyArrayOfPropertyValues.Items[5] could exceed 4 in length, I suppose - but for now let's take the very basics
                                junkEmailMoveStamp = BitConverter.ToInt32(Conversion.ConvertToLittleEndian(Convert.FromBase64String(nonEmptyArrayOfPropertyValues.Items[5])), 0);
                                
                                return true;
                            }
                            catch {}
                        }
                    }
                }
            }
            
            
            // Int32.MinValue is returned together with false whenever the folder, the property or
            // the element is missing or cannot be read.
            junkEmailMoveStamp = Int32.MinValue;
            
            return false;
        }
        #endregion
        
        
        #region IMailboxInteraction
        /// <summary>
        /// Returns the folder by its id.
        /// </summary>
        /// <param name="folderID">
        /// 
        /// </param>
        /// <returns></returns>
        public IMailboxFolder GetFolder(String folderID)
        {
            // Fetches one folder by its server id, with IdOnly plus parent folder id and display
            // name. A successful result is wrapped with a new reference on the shared binding; a
            // failed response returns null instead of throwing.
            FolderIdType[] folderIds;
            
            folderIds = new FolderIdType[1];
            folderIds[0] = new FolderIdType();
            folderIds[0].Id = folderID; // The folder id assigned by the Exchange server.
            
            
            PathToUnindexedFieldType folderParentFolderId;
            
            folderParentFolderId = new PathToUnindexedFieldType();
            folderParentFolderId.FieldURI = UnindexedFieldURIType.folderParentFolderId;
            
            
            PathToUnindexedFieldType folderDisplayName;
            
            folderDisplayName = new PathToUnindexedFieldType();
            folderDisplayName.FieldURI = UnindexedFieldURIType.folderDisplayName;
            
            
            FolderResponseShapeType tempFolderResponseShapeType;
            
            tempFolderResponseShapeType = new FolderResponseShapeType();
            tempFolderResponseShapeType.BaseShape = DefaultShapeNamesType.IdOnly;
            tempFolderResponseShapeType.AdditionalProperties = new BasePathToElementType[]{folderParentFolderId, folderDisplayName};
            
            GetFolderType tempGetFolderType;
            
            tempGetFolderType = new GetFolderType();
            tempGetFolderType.FolderIds = folderIds;
            tempGetFolderType.FolderShape = tempFolderResponseShapeType;
            
            
            GetFolderResponseType getFolderResponse;
            
            getFolderResponse = _wrappedbinding.Item.GetFolder(tempGetFolderType);
            
            
            FolderInfoResponseMessageType folderInfoResponseMessage;
            
            folderInfoResponseMessage = getFolderResponse.ResponseMessages.Items[0] as FolderInfoResponseMessageType;
            
            // Only one folder id was sent, so the first response message and its first folder are
            // the result.
            if (folderInfoResponseMessage.ResponseClass == ResponseClassType.Success)
            {
                _wrappedbinding.AddReference();
                return new EWSMailboxFolder(_wrappedbinding, folderInfoResponseMessage.Folders[0]);
            }
            
            return null;
        }
        
        
        /// <summary>
        /// Returns any public folder, the user has access to; along with its full path.
        /// </summary>
        /// <param name="user">
        /// 
        /// </param>
        /// <param name="publicFolder">
        /// 
        /// </param>
        /// <param name="fullpath">
        /// 
        /// </param>
        /// <returns></returns>
        public Boolean GetPublicFolder(IExchangeUser user, out IMailboxFolder publicFolder, out String fullpath)
        {
            // Starts at the public folders root and hands the search to the recursive private
            // overload. rootFolder is then reused to receive the match, so after that call it no
            // longer refers to the root.
            BaseFolderType rootFolder;
            
            rootFolder = GetRootFolder(DistinguishedFolderIdNameType.publicfoldersroot);
            
            
            if (rootFolder != null)
            {
                // fullpath is filled by the recursive search, for example \Parent\Child for a
                // match one level below a top-level folder. It stays null when nothing matches.
                GetPublicFolder(user, rootFolder.FolderId.Id, out rootFolder, out fullpath);
                
                if (rootFolder != null)
                {
                    // The matched folder gets its own reference on the binding, the same as every
                    // other folder wrapper.
                    _wrappedbinding.AddReference();
                    publicFolder = new EWSMailboxFolder(_wrappedbinding, rootFolder);
                    
                    return true;
                }
                
                publicFolder = null;
                
                return false;
            }
            
            
            // GetRootFolder already throws on a failed response, so this line is reached only if
            // it returned a null folder.
            throw new Exception("Exchange2013EWSInteraction :: GetPublicFolder :: Failed to locate rootFolder");
        }
        
        
        /// <summary>
        /// Returns any of the following common folder types:
        /// Inbox
        /// JunkEmail
        /// DeletedItems
        /// </summary>
        /// <param name="type">
        /// 
        /// </param>
        /// <returns></returns>
        /// <remarks>
        /// Common folders are located via distinguished folder id, independent of the culture being used.
        /// </remarks>
        public IMailboxFolder GetFolder(MailboxFolderTypeEnum type)
        {
            // Distinguished ids find these folders whatever their localized names are. Any other
            // enum value leaves baseFolder null and the method returns null; a failed lookup for
            // one of these three throws from GetRootFolder instead.
            BaseFolderType baseFolder;
            
            baseFolder = null;
            
            switch (type)
            {
                case MailboxFolderTypeEnum.Inbox:
                {
                    baseFolder = GetRootFolder(DistinguishedFolderIdNameType.inbox);
                    
                    break;
                }
                case MailboxFolderTypeEnum.JunkMailFolder:
                {
                    baseFolder = GetRootFolder(DistinguishedFolderIdNameType.junkemail);
                    
                    break;
                }
                case MailboxFolderTypeEnum.DeletedItems:
                {
                    baseFolder = GetRootFolder(DistinguishedFolderIdNameType.deleteditems);
                    
                    break;
                }
            }
            
            
            if (baseFolder != null)
            {
                _wrappedbinding.AddReference();
                return new EWSMailboxFolder(_wrappedbinding, baseFolder);
            }
            
            return null;
        }
        
        
        /// <summary>
        /// Returns any folder directly below the specified folder (parent folder).
        /// </summary>
        /// <param name="parentFolderID">
        /// 
        /// </param>
        /// <param name="folderName">
        /// 
        /// </param>
        /// <returns></returns>
        public IMailboxFolder GetFolder(String parentFolderID, String folderName)
        {
            // Searches only the direct children of the parent folder (Shallow traversal) for a
            // folder whose display name equals folderName.
            FolderIdType[] parentFolderIds;
            
            parentFolderIds = new FolderIdType[1];
            parentFolderIds[0] = new FolderIdType();
            parentFolderIds[0].Id = parentFolderID; // The folder id assigned by the Exchange server.
            
            
            PathToUnindexedFieldType folderParentFolderId;
            
            folderParentFolderId = new PathToUnindexedFieldType();
            folderParentFolderId.FieldURI = UnindexedFieldURIType.folderParentFolderId;
            
            
            PathToUnindexedFieldType folderDisplayName;
            
            folderDisplayName = new PathToUnindexedFieldType();
            folderDisplayName.FieldURI = UnindexedFieldURIType.folderDisplayName;
            
            
            FolderResponseShapeType folderResponse;
            
            folderResponse = new FolderResponseShapeType();
            folderResponse.BaseShape = DefaultShapeNamesType.IdOnly;
            folderResponse.AdditionalProperties = new BasePathToElementType[]{folderParentFolderId, folderDisplayName};
            
            
            // The restriction uses its own path object for the display name, separate from the one
            // in the response shape.
            PathToUnindexedFieldType folderDisplayName2;
            
            folderDisplayName2 = new PathToUnindexedFieldType();
            folderDisplayName2.FieldURI = UnindexedFieldURIType.folderDisplayName;
            
            
            ConstantValueType constantValue;
            
            constantValue = new ConstantValueType();
            constantValue.Value = folderName;
            
            
            FieldURIOrConstantType fieldUriOrConstant;
            
            fieldUriOrConstant = new FieldURIOrConstantType();
            fieldUriOrConstant.Item = constantValue;
            
            
            ContainsExpressionType contains;
            
            contains = new ContainsExpressionType();
            contains.Constant = constantValue;
            contains.Item = folderDisplayName2;
            // IgnoreCase together with FullString means the whole name must match, ignoring case:
            // "inbox" matches a folder named "Inbox" but not one named "Inbox Archive".
            contains.ContainmentComparison = ContainmentComparisonType.IgnoreCase;
            contains.ContainmentComparisonSpecified = true;
            contains.ContainmentMode = ContainmentModeType.FullString;
            contains.ContainmentModeSpecified = true;
            
            
            RestrictionType restriction;
            restriction = new RestrictionType();
            restriction.Item = contains;
            
            
            FindFolderType tempFindFolderType;
            
            tempFindFolderType = new FindFolderType();
            tempFindFolderType.Traversal = FolderQueryTraversalType.Shallow;
            tempFindFolderType.ParentFolderIds = parentFolderIds;
            tempFindFolderType.FolderShape = folderResponse;
            tempFindFolderType.Restriction = restriction;
            
            
            FindFolderResponseType findFolderResponse;
            
            findFolderResponse = _wrappedbinding.Item.FindFolder(tempFindFolderType);
            
            ResponseMessageType message;
            message = findFolderResponse.ResponseMessages.Items[0];
            // Unlike the other GetFolder overloads, a failed request throws with the server's
            // message text, while finding no match returns null.
            if (message.ResponseClass != ResponseClassType.Success)
            {
                throw new Exception("Exchange2013EWSInteraction :: GetFolder :: Failed ; \"" + message.MessageText + "\"");
            }
            
            BaseFolderType[] folders;
            
            folders = (message as FindFolderResponseMessageType).RootFolder.Folders;
            
            // When several children match, only the first folder returned is used.
            if (folders.Length == 0)
            {
                return null;
            }

            _wrappedbinding.AddReference();
            return new EWSMailboxFolder(_wrappedbinding, folders[0]);
        }
        #endregion


        #region Method :: GetRootFolder
        /// <summary>
        /// Resolves a distinguished folder to its folder object, carrying its id, parent id and
        /// display name. In this class it is used for the public folders root, Inbox, Junk E-mail
        /// and Deleted Items. A failed response throws with the server's message text.
        /// </summary>
        private BaseFolderType GetRootFolder(DistinguishedFolderIdNameType folderIdNameType)
        {
            DistinguishedFolderIdType[] folderIds;
            
            folderIds = new DistinguishedFolderIdType[1];
            folderIds[0] = new DistinguishedFolderIdType();
            folderIds[0].Id = folderIdNameType;
            
            
            PathToUnindexedFieldType folderParentFolderId;
            
            folderParentFolderId = new PathToUnindexedFieldType();
            folderParentFolderId.FieldURI = UnindexedFieldURIType.folderParentFolderId;
            
            
            PathToUnindexedFieldType folderDisplayName;
            
            folderDisplayName = new PathToUnindexedFieldType();
            folderDisplayName.FieldURI = UnindexedFieldURIType.folderDisplayName;
            
            
            FolderResponseShapeType responseShape;
            
            responseShape = new FolderResponseShapeType();
            responseShape.BaseShape = DefaultShapeNamesType.IdOnly;
            responseShape.AdditionalProperties = new BasePathToElementType[]{folderParentFolderId, folderDisplayName};
            
            
            GetFolderType tempGetFolderType;
            
            tempGetFolderType = new GetFolderType();
            tempGetFolderType.FolderIds = folderIds;
            tempGetFolderType.FolderShape = responseShape;
            
            
            GetFolderResponseType getFolderResponse;
            
            // One folder is requested, so only the first response message and its first folder are
            // used.
            getFolderResponse = _wrappedbinding.Item.GetFolder(tempGetFolderType);
            
            
            FolderInfoResponseMessageType folderInfoResponseMessage;
            
            folderInfoResponseMessage = getFolderResponse.ResponseMessages.Items[0] as FolderInfoResponseMessageType;
            
            if (folderInfoResponseMessage.ResponseClass == ResponseClassType.Success)
            {
                return folderInfoResponseMessage.Folders[0];
            }
            
            throw new Exception("Exchange2013EWSInteraction :: GetRootFolder :: Failed ; \"" + folderInfoResponseMessage.MessageText + "\"");
        }
        #endregion


        #region Method :: GetPublicFolder
        /// <summary>
        /// Depth-first search below parentFolderID for the folder that belongs to the user. Both
        /// out values start as null and stay null when nothing matches at any depth. Every folder
        /// visited costs one FindFolder request for its children, so a large tree means many calls.
        /// </summary>
        private void GetPublicFolder(IExchangeUser user, String parentFolderID, out BaseFolderType folder, out String fullpath)
        {
            folder = null;
            fullpath = null;
            
            
            // Fullpath mode
            String publicFolderEntryid;
            
            // The as cast assumes the user's extended properties are the EWS kind. An empty stored
            // id becomes null, which turns off entry-id matching and leaves only the address-book
            // check below.
            publicFolderEntryid = (user.ExtendedProperties as PellaLor.Exchange.UserDirectory.ExtendedProperties.EWS.ExchangeUserExtendedPropertiesEWS).PublicFolderEntryID;
            
            if (String.IsNullOrEmpty(publicFolderEntryid))
            {
                publicFolderEntryid = null;
            }
            
            
            foreach (BaseFolderType publicFolder in GetPublicFolderSubFolders(parentFolderID))
            {
                if (publicFolder.ExtendedProperty != null)
                {
                    foreach (ExtendedPropertyType extendedProperty in publicFolder.ExtendedProperty)
                    {
                        // Entry-id check: the folder's binary entry id arrives as base64, is
                        // converted to a hex string and compared with !=, so the letter case of
                        // the hex digits must match the stored value exactly.
                        if ((publicFolderEntryid != null) && EWSHelperMethods.ComparePropertyTags(extendedProperty.ExtendedFieldURI.PropertyTag, EWSMapiPropertyDefinitions.PidTagEntryId))
                        {
                            if (Conversion.ConvertToHexString(Convert.FromBase64String(extendedProperty.Item.ToString())) != publicFolderEntryid)
                            {
                                continue;
                            }
                            
                            folder = publicFolder;
                            fullpath = "\\" + folder.DisplayName;
                            
                            // This break leaves only the property loop; the check after that loop
                            // then stops the folder loop.
                            break;
                        }
                        
                        if (EWSHelperMethods.ComparePropertyTags(extendedProperty.ExtendedFieldURI.PropertyTag, EWSMapiPropertyDefinitions.PidTagAddressBookEntryId))
                        {
                            // Email address mode
                            Byte[] entryid;
                            
                            // Address-book check: the last zero byte before the final byte is
                            // located, and the ASCII text between them is compared, ignoring case,
                            // with the user's LegacyExchangeDN.
                            entryid = Convert.FromBase64String(extendedProperty.Item.ToString());
                            
                            // The scan starts at the second-to-last byte, so the final byte is
                            // never part of the text. If no zero byte is found, the loop runs down
                            // to -1 and nothing matches.
                            for (Int32 a = entryid.Length - 2; a != -1; a--)
                            {
                                if (entryid[a] != 0)
                                {
                                    continue;
                                }
                                
                                String email;
                                
                                // Example: for a 10-byte id whose last zero before the final byte
                                // is at index 5, the loop checks indexes 8, 7 and 6 and stops at
                                // 5. The text then covers indexes 6 to 8, a length of 10 - 5 - 2 =
                                // 3.
                                email = Encoding.ASCII.GetString(entryid, a + 1, entryid.Length - a - 2);
                                
                                if (!Functions.StringCompareIgnoreCase(email, user.LegacyExchangeDN))
                                {
                                    // Only the text after the last zero is compared; a mismatch
                                    // ends the scan for this property and earlier segments are not
                                    // tried.
                                    break;
                                }
                                
                                folder = publicFolder;
                                fullpath = "\\" + folder.DisplayName;
                                
                                break;
                            }
                        }
                    }
                }
                
                // Each folder is checked before its children, so a match at a shallower level wins
                // over anything deeper.
                if (folder != null)
                {
                    break;
                }
                
                
                BaseFolderType folder2;
                
                // The recursive call overwrites fullpath with the child's result, which is null on
                // a miss. On a hit, this folder's name is put in front, so the path is built from
                // the root downward as the calls return.
                GetPublicFolder(user, publicFolder.FolderId.Id, out folder2, out fullpath);
                
                if (folder2 != null)
                {
                    folder = folder2;
                    fullpath = "\\" + publicFolder.DisplayName + fullpath;
                    
                    break;
                }
            }
            
            return;
        }
        #endregion


        #region Method :: GetPublicFolderSubFolders
        /// <summary>
        /// Lists the direct children of one public folder, with IdOnly plus parent id, display name
        /// and the two entry-id properties that the search compares. A failed response throws with
        /// the server's message text.
        /// </summary>
        private BaseFolderType[] GetPublicFolderSubFolders(String parentFolderId)
        {
            FolderIdType[] parentFolderIds;
            
            parentFolderIds = new FolderIdType[1];
            parentFolderIds[0] = new FolderIdType();
            parentFolderIds[0].Id = parentFolderId; // The folder id assigned by the Exchange server.
            
            
            FolderResponseShapeType folderResponse;
            
            folderResponse = new FolderResponseShapeType();
            folderResponse.BaseShape = DefaultShapeNamesType.IdOnly;
            
            
            PathToUnindexedFieldType folderParentFolderId;
            
            folderParentFolderId = new PathToUnindexedFieldType();
            folderParentFolderId.FieldURI = UnindexedFieldURIType.folderParentFolderId;


            PathToUnindexedFieldType folderDisplayName;
            
            folderDisplayName = new PathToUnindexedFieldType();
            folderDisplayName.FieldURI = UnindexedFieldURIType.folderDisplayName;
            
            
            PathToExtendedFieldType addressBookEntryId;
            
            addressBookEntryId = new PathToExtendedFieldType();
            addressBookEntryId.PropertyTag = EWSMapiPropertyDefinitions.PidTagAddressBookEntryId;
            addressBookEntryId.PropertyType = MapiPropertyTypeType.Binary;
            
            
            PathToExtendedFieldType entryId;
            
            entryId = new PathToExtendedFieldType();
            entryId.PropertyTag = EWSMapiPropertyDefinitions.PidTagEntryId;
            entryId.PropertyType = MapiPropertyTypeType.Binary;
            
            
            // Both extended properties are requested as Binary, so their values arrive as base64
            // strings; this is why the search decodes them with Convert.FromBase64String.
            folderResponse.AdditionalProperties = new BasePathToElementType[]{entryId, addressBookEntryId, folderParentFolderId, folderDisplayName};
            
            
            FindFolderType tempFindFolderType;
            
            tempFindFolderType = new FindFolderType();
            tempFindFolderType.Traversal = FolderQueryTraversalType.Shallow;
            tempFindFolderType.ParentFolderIds = parentFolderIds;
            tempFindFolderType.FolderShape = folderResponse;
            
            
            FindFolderResponseType findFolderResponse;
            
            // Only one parent id is sent, so the first response message holds all the children.
            findFolderResponse = _wrappedbinding.Item.FindFolder(tempFindFolderType);
            
            
            ResponseMessageType responseMessage;
            
            responseMessage = findFolderResponse.ResponseMessages.Items[0];
            
            if (responseMessage.ResponseClass == ResponseClassType.Success)
            {
                return (responseMessage as FindFolderResponseMessageType).RootFolder.Folders;
            }
            
            throw new Exception("Exchange2013EWSInteraction :: GetPublicFolderSubFolders :: Failed ; \"" + responseMessage.MessageText + "\"");
        }
        #endregion
        
        
        #region Dispose / Close
        /// <summary>
        /// The binding is disposed whether or not disposing is true, and the field is set to null
        /// so a second call does nothing. Any request method called afterwards would dereference
        /// the null field.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            if (_wrappedbinding != null)
            {
                _wrappedbinding.Dispose();
                _wrappedbinding = null;
            }
        }
        #endregion
    }
}
