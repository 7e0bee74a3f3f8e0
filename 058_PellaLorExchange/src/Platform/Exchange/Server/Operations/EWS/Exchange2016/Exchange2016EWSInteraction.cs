/*
 * Wraps one Exchange Web Services SOAP binding, set up for Exchange 2016 with the account's
 * credentials and, for mailbox users, impersonation of that user, and uses it to fetch, delete and
 * locate mail and folders. Each public method builds one typed request, sends it over the shared
 * binding, and turns success response messages into results while skipping or rejecting the rest.
 * Mails and folders handed back are EWSMailboxMail and EWSMailboxFolder objects that hold the same
 * reference-counted binding, and a reference is added for each one just before it is created. The
 * public-folder lookup walks the folder tree depth-first, with one FindFolder call per visited
 * folder, matching the user by a stored entry id or by legacy DN. Disposing the interaction
 * disposes its own binding reference and clears the field.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Datatypes.Collections;
using PellaLor.Exchange.UserDirectory.ExtendedProperties.EWS;
using PellaLor.Exchange.Ex2016WebServices;

namespace PellaLor.Exchange.Platform.Exchange.Server.Operations.EWS.Exchange2016
{
    internal sealed class Exchange2016EWSInteraction : ExDisposable, IEWSInteraction
    {
        #region private members

        /// <summary>
        /// Being private, this constructor keeps the type from being built without a configured
        /// binding; the internal constructor is the only way to create a usable instance.
        /// </summary>
        private Exchange2016EWSInteraction() { }

        /// <summary>
        /// The binding shared by this object and by every mail or folder wrapper it returns. Each
        /// wrapper gets an AddReference call right before construction, so the count reflects one
        /// hold per wrapper plus this object's own hold, which Dispose gives up.
        /// </summary>
        private ReferenceCountedObject<ExchangeServiceBinding> _wrappedbinding;

        #endregion

        #region constructor

        /// <summary>
        /// Configures the binding once, so every later call runs with the same credentials, URL,
        /// server version, timeout and impersonation target. Nothing is sent to the server here, so
        /// bad credentials or a bad URL only surface on the first request.
        /// </summary>
        internal Exchange2016EWSInteraction(Security.SystemUserAccount account, UserDirectory.IExchangeUser user, string ewsUrl)
        {
            ExchangeServiceBinding binding = new ExchangeServiceBinding();

            // The secure password is turned into a plain string because NetworkCredential is given
            // a string here. The domain part is chosen by the account's own EWS domain name type
            // rather than taken from the user being accessed.
            binding.Credentials = new NetworkCredential(account.Username, Conversion.ConvertToUnsecureString(account.Password), account.GetDomainNameFromType(account.EWSDomainNameType));
            binding.Url = ewsUrl;

            // Stamps every request with the Exchange 2016 schema version so the server answers in
            // the shape the generated proxy types expect.
            binding.RequestServerVersionValue = new RequestServerVersion();
            binding.RequestServerVersionValue.Version = ExchangeVersionType.Exchange2016;
            // SOAP client timeouts are in milliseconds, so 1000 * 60 * 5 = 300000 ms, five minutes
            // per call.
            binding.Timeout = 1000 * 60 * 5;

            // Public-folder users get no impersonation header; calls for them run as the service
            // account itself. All other user types act as the target mailbox.
            if (user.UserType != PellaLor.Common.UserDirectory.UserTypeEnum.PublicFolder)
            {
                binding.ExchangeImpersonation = new ExchangeImpersonationType();
                // The empty ConnectingSID set here is replaced in both branches below, so after
                // this block it always holds either a SID or an SMTP address.
                binding.ExchangeImpersonation.ConnectingSID = new ConnectingSIDType();
                // A SID is preferred when present; an empty or null SID falls back to the primary
                // SMTP address. If both are empty, the header is still sent with an empty SMTP
                // value.
                if (!string.IsNullOrEmpty(user.Sid))
                {
                    SIDType ewsUserSid = new SIDType();
                    ewsUserSid.Value = user.Sid;
                    ConnectingSIDType item = new ConnectingSIDType();
                    item.Item = ewsUserSid;
                    binding.ExchangeImpersonation.ConnectingSID = item;
                }
                else
                {
                    PrimarySmtpAddressType smtpAddress = new PrimarySmtpAddressType();
                    smtpAddress.Value = user.PrimarySMTPAddress;
                    ConnectingSIDType item = new ConnectingSIDType();
                    item.Item = smtpAddress;
                    binding.ExchangeImpersonation.ConnectingSID = item;
                }
            }

            // The binding is wrapped only after it is fully configured, so every holder of a
            // reference sees the same settings.
            this._wrappedbinding = new ReferenceCountedObject<ExchangeServiceBinding>(binding);
        }

        #endregion

        #region IEWSInteraction Members

        /// <summary>
        /// Fetches every message in the given conversations with one GetConversationItems call and
        /// returns them flattened into a single list, with no grouping by conversation.
        /// Conversations whose response is not Success contribute nothing and raise no error. The
        /// caller owns the returned list and the mails in it.
        /// </summary>
        public AutoDisposableList<IMailboxMail> GetMailsFromConversationIDs(string[] conversationIDs, bool includeMimeContent)
        {
            int numConversationIDs = conversationIDs.Length;

            // One request entry per conversation id, in the same order; an empty input array gives
            // an empty request.
            ConversationRequestType[] conversationRequests = new ConversationRequestType[numConversationIDs];

            {
                ItemIdType itemId;
                for (int iIndex = 0; iIndex != numConversationIDs; iIndex++)
                {
                    itemId = new ItemIdType();
                    itemId.Id = conversationIDs[iIndex];

                    conversationRequests[iIndex] = new ConversationRequestType();
                    conversationRequests[iIndex].ConversationId = itemId;
                }
            }

            // Sent Items is passed as a folder to ignore, so copies of a conversation's messages
            // that sit in Sent Items are left out of the result.
            DistinguishedFolderIdType[] parentFolderIds = new DistinguishedFolderIdType[1];
            parentFolderIds[0] = new DistinguishedFolderIdType();
            parentFolderIds[0].Id = DistinguishedFolderIdNameType.sentitems;

            GetConversationItemsType request = new GetConversationItemsType();
            request.Conversations = conversationRequests;
            request.ItemShape = new ItemResponseShapeType();
            request.ItemShape.BaseShape = DefaultShapeNamesType.AllProperties;
            request.FoldersToIgnore = parentFolderIds;
            // MIME content is requested only on demand, because it adds the full raw message to
            // each item in the response.
            if (includeMimeContent)
            {
                request.ItemShape.IncludeMimeContent = true;
                request.ItemShape.IncludeMimeContentSpecified = true;
            }

            GetConversationItemsResponseType response = this._wrappedbinding.Item.GetConversationItems(request);

            // The loop bound comes from the number of response messages, not the number of ids
            // sent, so the loop follows whatever the server returned.
            numConversationIDs = response.ResponseMessages.Items.Length;
            AutoDisposableList<IMailboxMail> retVal = new AutoDisposableList<IMailboxMail>(numConversationIDs);

            for (int iIndex = 0; iIndex != numConversationIDs; iIndex++)
            {
                if (response.ResponseMessages.Items[iIndex].ResponseClass == ResponseClassType.Success)
                {
                    MessageType message;

                    // Each conversation is split into nodes and each node can hold several items,
                    // so one conversation id can yield many mails.
                    ConversationNodeType[] conversations = (response.ResponseMessages.Items[iIndex] as GetConversationItemsResponseMessageType).Conversation.ConversationNodes;
                    if (conversations != null && conversations.Length != 0)
                    {
                        foreach (ConversationNodeType nodeType in conversations)
                        {
                            if (nodeType != null && nodeType.Items != null && nodeType.Items.Items != null && nodeType.Items.Items.Length != 0)
                            {
                                foreach (ItemType itemType in nodeType.Items.Items)
                                {
                                    // The direct cast throws InvalidCastException if an item is
                                    // not a MessageType, which ends the whole call and leaves
                                    // already-built mails in the list that is never returned.
                                    message = (MessageType)itemType;
                                    // The reference is added before the wrapper is created so the
                                    // wrapper owns one hold on the binding from the moment it
                                    // exists.
                                    this._wrappedbinding.AddReference();
                                    retVal.Add(new EWSMailboxMail(this._wrappedbinding, message));
                                }
                            }
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Fetches items by EWS item id in one GetItem call and wraps each returned message. Ids
        /// whose response is not Success are dropped silently, so the list can be shorter than the
        /// input and carries no record of which ids failed.
        /// </summary>
        public AutoDisposableList<IMailboxMail> GetMails(string[] msgIDs, bool includeMimeContent)
        {
            int numIds = msgIDs.Length;

            ItemIdType[] itemIds = new ItemIdType[numIds];

            for (int iIndex = 0; iIndex != numIds; iIndex++)
            {
                itemIds[iIndex] = new ItemIdType();
                itemIds[iIndex].Id = msgIDs[iIndex];
            }

            // AllProperties is requested so the mail wrappers get their full property set without
            // a second round trip.
            GetItemType request = new GetItemType();
            request.ItemIds = itemIds;
            request.ItemShape = new ItemResponseShapeType();
            request.ItemShape.BaseShape = DefaultShapeNamesType.AllProperties;
            if (includeMimeContent)
            {
                request.ItemShape.IncludeMimeContent = true;
                request.ItemShape.IncludeMimeContentSpecified = true;
            }

            GetItemResponseType response = this._wrappedbinding.Item.GetItem(request);

            numIds = response.ResponseMessages.Items.Length;
            AutoDisposableList<IMailboxMail> retVal = new AutoDisposableList<IMailboxMail>(numIds);

            for (int iIndex = 0; iIndex != numIds; iIndex++)
            {
                if (response.ResponseMessages.Items[iIndex].ResponseClass == ResponseClassType.Success)
                {
                    // A successful response message carries an array of real items; if it is
                    // missing or empty, that id adds nothing.
                    ArrayOfRealItemsType itemsArray = ((response.ResponseMessages.Items[iIndex] as ItemInfoResponseMessageType).Items as ArrayOfRealItemsType);
                    if (itemsArray != null && itemsArray.Items != null && itemsArray.Items.Length != 0)
                    {
                        MessageType message;
                        foreach (ItemType item in itemsArray.Items)
                        {
                            // As in the conversation fetch, a non-message item makes this cast
                            // throw and aborts the call.
                            message = (MessageType)item;
                            this._wrappedbinding.AddReference();
                            retVal.Add(new EWSMailboxMail(this._wrappedbinding, message));
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Hard-deletes all given items in one DeleteItem call. True means every response message
        /// reported Success; false means at least one did not. The result does not say which ids
        /// failed, and nothing here undoes the ids that did succeed.
        /// </summary>
        public bool DeleteMails(string[] msgIDs)
        {
            int numIds = msgIDs.Length;

            ItemIdType[] itemIds = new ItemIdType[numIds];

            for (int iIndex = 0; iIndex != numIds; iIndex++)
            {
                itemIds[iIndex] = new ItemIdType();
                itemIds[iIndex].Id = msgIDs[iIndex];
            }

            DeleteItemType request = new DeleteItemType();
            // HardDelete is used rather than a move to Deleted Items, so the items do not pass
            // through the Deleted Items folder.
            request.DeleteType = DisposalType.HardDelete;
            request.ItemIds = itemIds;

            DeleteItemResponseType response = this._wrappedbinding.Item.DeleteItem(request);
            // An empty input produces no response messages, so the loop is skipped and the method
            // returns true.
            foreach (ResponseMessageType responseMessage in response.ResponseMessages.Items)
            {
                if (responseMessage.ResponseClass != ResponseClassType.Success)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Converts Outlook hex entry ids to EWS ids for the given user. The folder id array is
        /// read only when the user is a public-folder user, where it must be at least as long as
        /// the item id array.
        /// </summary>
        public string[] ConvertOutlookEntryidToEWSid(UserDirectory.IExchangeUser user, string[] hexEntryIDs, string[] hexPublicFolderEntryIDs)
        {
            return this.ConvertIDFormat(user, hexEntryIDs, hexPublicFolderEntryIDs, IdFormatType.HexEntryId, IdFormatType.EwsId);
        }

        /// <summary>
        /// Returns the given array as is, with no server call and no copy.
        /// </summary>
        public string[] ConvertOWAidToEWSid(UserDirectory.IExchangeUser user, string[] owaIDs)
        {
            return owaIDs;
        }

        /// <summary>
        /// Converts ids between formats with one ConvertId call. Public-folder users send
        /// item-plus-folder ids; other users send ids tied to their primary SMTP address. Only
        /// successful conversions are returned, so the result can be shorter than the input and a
        /// position in it need not line up with the same position in the input.
        /// </summary>
        private string[] ConvertIDFormat(UserDirectory.IExchangeUser user, string[] sourceIDs, string[] sourceFolderIDs, IdFormatType sourceFormat, IdFormatType destinationFormat)
        {
            // numIds first sizes the request from the input; it is reused later for the response
            // count.
            int numIds = sourceIDs.Length;

            ConvertIdType request = new ConvertIdType();
            request.DestinationFormat = destinationFormat;
            request.SourceIds = new AlternateIdBaseType[numIds];

            for (int iIndex = 0; iIndex != numIds; iIndex++)
            {
                // The user type is checked per id, but it is the same for the whole call, so all
                // ids take one branch.
                if (user.UserType == PellaLor.Common.UserDirectory.UserTypeEnum.PublicFolder)
                {

                    AlternatePublicFolderItemIdType publicFolderId = new AlternatePublicFolderItemIdType();
                    publicFolderId.Format = sourceFormat;
                    publicFolderId.ItemId = sourceIDs[iIndex];
                    publicFolderId.FolderId = sourceFolderIDs[iIndex];
                    request.SourceIds[iIndex] = publicFolderId;
                }
                else
                {
                    AlternateIdType id = new AlternateIdType();
                    id.Format = sourceFormat;
                    id.Id = sourceIDs[iIndex];
                    id.Mailbox = user.PrimarySMTPAddress;
                    request.SourceIds[iIndex] = id;
                }
            }

            ConvertIdResponseType response = this._wrappedbinding.Item.ConvertId(request);
            ResponseMessageType[] responseMessages = response.ResponseMessages.Items;

            // This list is created only for OWA-to-EWS conversions; for any other pair of formats
            // it stays null, and failed ids are simply dropped.
            List<string> owaBase64PreVersion15 = (sourceFormat == IdFormatType.OwaId && destinationFormat == IdFormatType.EwsId) ? new List<string>(numIds) : null;
            // From here the loop runs over the response messages, and sourceIDs is indexed with
            // the response position.
            numIds = responseMessages.Length;
            List<string> remoteIds = new List<string>(numIds);
            for (int iIndex = 0; iIndex != numIds; iIndex++)
            {
                if (responseMessages[iIndex].ResponseClass == ResponseClassType.Success)
                {
                    // The result is read from the same alternate-id shape that was sent: the item
                    // id for public folders, the plain id otherwise.
                    if (user.UserType == PellaLor.Common.UserDirectory.UserTypeEnum.PublicFolder)
                    {
                        remoteIds.Add((((responseMessages[iIndex] as ConvertIdResponseMessageType).AlternateId) as AlternatePublicFolderItemIdType).ItemId);
                    }
                    else
                    {
                        remoteIds.Add((((responseMessages[iIndex] as ConvertIdResponseMessageType).AlternateId) as AlternateIdType).Id);
                    }
                    
                }else if(owaBase64PreVersion15!=null)
                {
                    // For a failed OWA id, the id is base64-decoded locally. When its last byte is
                    // either of the two checked values, the first byte is taken as a length and
                    // that many bytes after it are copied out as an entry id. Example: decoded
                    // bytes starting with 3 give the 3 bytes at positions 1 to 3, written as hex.
                    // A length longer than the data, bad base64, or any other error lands in the
                    // empty catch and that id is skipped.
                    try
                    {
                        byte[] owaIDbytes = Convert.FromBase64String(sourceIDs[iIndex]);
                        byte lastByte = owaIDbytes[owaIDbytes.Length - 1];
                        if (lastByte == 0x09 || lastByte == 0x16)
                        {
                            int owaIDlen = owaIDbytes[0];
                            byte[] entryID = new byte[owaIDlen];
                            Buffer.BlockCopy(owaIDbytes, 1, entryID, 0, owaIDlen);
                            owaBase64PreVersion15.Add(Conversion.ConvertToHexString(entryID, owaIDlen));
                        }
                    }
                    catch (Exception)
                    {
                        /*This means that the OWA ID provided is not converted to hexEntryID using Exchange API due
                         *to bad ID provided or some issue related to connecting to exchange.
                         *Will automatically be handled by using regular method*/
                    }
                }
            }
            // Recovered hex entry ids are converted in a second, recursive call with an empty
            // folder id array and appended after the ids that converted directly. That second call
            // uses HexEntryId as its source, so it never takes this fallback again.
            if (owaBase64PreVersion15 != null && owaBase64PreVersion15.Count != 0)
            {
                remoteIds.AddRange(this.ConvertOutlookEntryidToEWSid(user, owaBase64PreVersion15.ToArray(), new string[0]));
            }

            return remoteIds.ToArray();
        }

        /// <summary>
        /// Reads an integer stamp from the Inbox's additional REN entry ids property. It returns
        /// true with the value on success and false with Int32.MinValue in every other case,
        /// including a failed response, a missing property, fewer than six values, or bad data.
        /// </summary>
        public bool GetJunkEmailMoveStamp(out int junkEmailMoveStamp)
        {
            DistinguishedFolderIdType[] parentFolderIds = new DistinguishedFolderIdType[1];
            parentFolderIds[0] = new DistinguishedFolderIdType();
            parentFolderIds[0].Id = DistinguishedFolderIdNameType.inbox;

            // The property is requested as a binary array, so its values come back as base64
            // strings in a NonEmptyArrayOfPropertyValuesType.
            PathToExtendedFieldType additionalRenEntryIDsType = new PathToExtendedFieldType();
            additionalRenEntryIDsType.PropertyTag = EWSMapiPropertyDefinitions.PidTagAdditionalRenEntryIds;
            additionalRenEntryIDsType.PropertyType = MapiPropertyTypeType.BinaryArray;

            FolderResponseShapeType responseShapeType = new FolderResponseShapeType();
            // IdOnly plus this single extended property keeps the response to the folder id and
            // the one value needed.
            responseShapeType.BaseShape = DefaultShapeNamesType.IdOnly;
            responseShapeType.AdditionalProperties = new BasePathToElementType[] { additionalRenEntryIDsType };

            GetFolderType request = new GetFolderType();
            request.FolderIds = parentFolderIds;
            request.FolderShape = responseShapeType;

            GetFolderResponseType response = this._wrappedbinding.Item.GetFolder(request);
            FolderInfoResponseMessageType folderInfoResponseMessageType = response.ResponseMessages.Items[0] as FolderInfoResponseMessageType;
            if (folderInfoResponseMessageType.ResponseClass == ResponseClassType.Success)
            {
                BaseFolderType folderType = folderInfoResponseMessageType.Folders[0];
                if (folderType.ExtendedProperty != null && folderType.ExtendedProperty.Length != 0)
                {
                    // The matching property is found by comparing its field path with the
                    // requested one, so other extended properties the server returns are ignored.
                    ExtendedPropertyType extendedPropertyType = Array.Find<ExtendedPropertyType>(folderType.ExtendedProperty, delegate(ExtendedPropertyType ep)
                    {
                        return EWSHelperMethods.Compare(additionalRenEntryIDsType, ep.ExtendedFieldURI);
                    });

                    if (extendedPropertyType != null)
                    {
                        NonEmptyArrayOfPropertyValuesType propertyValuesType = extendedPropertyType.Item as NonEmptyArrayOfPropertyValuesType;
                        // The sixth value (index 5) is read, so at least six values are required;
                        // with fewer, the method falls through to false.
                        if (propertyValuesType != null && propertyValuesType.Items != null && propertyValuesType.Items.Length >= 6)
                        {
                            try
                            {
                                // The base64 value is decoded, passed through
                                // ConvertToLittleEndian, and its first four bytes are read as an
                                // Int32. A value shorter than four bytes or bad base64 throws, and
                                // the empty catch turns that into a false return.
                                junkEmailMoveStamp = BitConverter.ToInt32(Conversion.ConvertToLittleEndian(Convert.FromBase64String(propertyValuesType.Items[5])), 0);
                                return true;
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }

            junkEmailMoveStamp = Int32.MinValue;
            return false;
        }

        /// <summary>
        /// Binds to one folder by its EWS id, asking for its parent id and display name. A failed
        /// response returns null rather than throwing, unlike the name lookup and root folder
        /// lookup.
        /// </summary>
        public IMailboxFolder GetFolder(string folderID)
        {
            FolderIdType[] parentFolderIds = new FolderIdType[1];
            parentFolderIds[0] = new FolderIdType();
            parentFolderIds[0].Id = folderID;

            PathToUnindexedFieldType parentFolderPath = new PathToUnindexedFieldType();
            parentFolderPath.FieldURI = UnindexedFieldURIType.folderParentFolderId;

            PathToUnindexedFieldType folderNamePath = new PathToUnindexedFieldType();
            folderNamePath.FieldURI = UnindexedFieldURIType.folderDisplayName;

            FolderResponseShapeType responseShapeType = new FolderResponseShapeType();
            responseShapeType.BaseShape = DefaultShapeNamesType.IdOnly;
            responseShapeType.AdditionalProperties = new BasePathToElementType[] { parentFolderPath, folderNamePath };

            GetFolderType request = new GetFolderType();
            request.FolderIds = parentFolderIds;
            request.FolderShape = responseShapeType;

            GetFolderResponseType response = this._wrappedbinding.Item.GetFolder(request);
            FolderInfoResponseMessageType folderInfoResponseMessageType = response.ResponseMessages.Items[0] as FolderInfoResponseMessageType;
            if (folderInfoResponseMessageType.ResponseClass == ResponseClassType.Success)
            {
                // The reference is taken only on success, so a null return leaves the count
                // unchanged.
                this._wrappedbinding.AddReference();
                return new EWSMailboxFolder(this._wrappedbinding, folderInfoResponseMessageType.Folders[0]);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Finds the public folder that belongs to the user by searching the whole tree below the
        /// public folders root. It returns true with a wrapped folder and its backslash-separated
        /// path, or false with a null folder. A failed root lookup throws from GetRootFolder before
        /// this point.
        /// </summary>
        public bool GetPublicFolder(UserDirectory.IExchangeUser user, out IMailboxFolder publicFolder, out string fullpath)
        {
            BaseFolderType rootFolder = this.GetRootFolder(DistinguishedFolderIdNameType.publicfoldersroot);
            if (rootFolder != null)
            {
                // rootFolder is reused as the out target, so after this call it holds the match,
                // or null if nothing matched; the root itself is no longer referenced.
                this.GetPublicFolder(user, rootFolder.FolderId.Id, out rootFolder, out fullpath);

                if (rootFolder != null)
                {
                    this._wrappedbinding.AddReference();
                    publicFolder = new EWSMailboxFolder(this._wrappedbinding, rootFolder);
                    return true;
                }

                publicFolder = null;
                return false;
            }

            throw new Exception("Exchange2013EWSInteraction :: GetPublicFolder :: Failed to locate rootFolder");
        }

        /// <summary>
        /// Maps three folder kinds to their distinguished folders; any other enum value leaves
        /// response null and returns null without a server call. Server errors for the mapped kinds
        /// come back as exceptions from GetRootFolder.
        /// </summary>
        public IMailboxFolder GetFolder(MailboxFolderTypeEnum type)
        {
            BaseFolderType response = null;

            switch (type)
            {
                case MailboxFolderTypeEnum.Inbox:
                    response = this.GetRootFolder(DistinguishedFolderIdNameType.inbox);
                    break;

                case MailboxFolderTypeEnum.JunkMailFolder:
                    response = this.GetRootFolder(DistinguishedFolderIdNameType.junkemail);
                    break;

                case MailboxFolderTypeEnum.DeletedItems:
                    response = this.GetRootFolder(DistinguishedFolderIdNameType.deleteditems);
                    break;
            }

            if (response != null)
            {
                this._wrappedbinding.AddReference();
                return new EWSMailboxFolder(this._wrappedbinding, response);
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// Finds a direct child of the given folder by display name. The restriction uses
        /// FullString containment with IgnoreCase, so it acts as a case-insensitive exact match,
        /// and a shallow traversal keeps it to one level. The first match is returned, null if
        /// none, and a failed response throws with the server's message text.
        /// </summary>
        public IMailboxFolder GetFolder(string parentFolderID, string folderName)
        {
            FolderIdType[] parentFolderIds = new FolderIdType[1];
            parentFolderIds[0] = new FolderIdType();
            parentFolderIds[0].Id = parentFolderID;

            PathToUnindexedFieldType parentFolderPath = new PathToUnindexedFieldType();
            parentFolderPath.FieldURI = UnindexedFieldURIType.folderParentFolderId;

            PathToUnindexedFieldType folderNamePath = new PathToUnindexedFieldType();
            folderNamePath.FieldURI = UnindexedFieldURIType.folderDisplayName;

            FolderResponseShapeType responseShapeType = new FolderResponseShapeType();
            responseShapeType.BaseShape = DefaultShapeNamesType.IdOnly;
            responseShapeType.AdditionalProperties = new BasePathToElementType[] { parentFolderPath, folderNamePath };

            PathToUnindexedFieldType path = new PathToUnindexedFieldType();
            path.FieldURI = UnindexedFieldURIType.folderDisplayName;
            ConstantValueType displayNameValue = new ConstantValueType();
            displayNameValue.Value = folderName;
            FieldURIOrConstantType constant = new FieldURIOrConstantType();
            constant.Item = displayNameValue;
            ContainsExpressionType restrick = new ContainsExpressionType();
            restrick.Constant = displayNameValue;
            restrick.Item = path;
            restrick.ContainmentComparison = ContainmentComparisonType.IgnoreCase;
            restrick.ContainmentComparisonSpecified = true;
            restrick.ContainmentMode = ContainmentModeType.FullString;
            restrick.ContainmentModeSpecified = true;
            RestrictionType restrictioType = new RestrictionType();
            restrictioType.Item = restrick;

            FindFolderType request = new FindFolderType();
            // Shallow traversal means grandchildren with the same name are not found.
            request.Traversal = FolderQueryTraversalType.Shallow;
            request.ParentFolderIds = parentFolderIds;
            request.FolderShape = responseShapeType;
            request.Restriction = restrictioType;

            FindFolderResponseType response = this._wrappedbinding.Item.FindFolder(request);
            ResponseMessageType responseMessageType = response.ResponseMessages.Items[0];
            if (responseMessageType.ResponseClass == ResponseClassType.Success)
            {
                BaseFolderType[] folderTypes = (responseMessageType as FindFolderResponseMessageType).RootFolder.Folders;
                // When several children share the name, whichever the server lists first is
                // returned.
                if (folderTypes.Length != 0)
                {
                    this._wrappedbinding.AddReference();
                    return new EWSMailboxFolder(this._wrappedbinding, folderTypes[0]);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                throw new Exception("Exchange2013EWSInteraction :: GetFolder :: Failed ; \"" + responseMessageType.MessageText + "\"");
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Binds to a distinguished folder and returns its raw proxy object with parent id and
        /// display name. A non-Success response throws with the server's message text, so callers
        /// never get null for a failed lookup.
        /// </summary>
        private BaseFolderType GetRootFolder(DistinguishedFolderIdNameType folderIdNameType)
        {
            DistinguishedFolderIdType[] parentFolderIds = new DistinguishedFolderIdType[1];
            parentFolderIds[0] = new DistinguishedFolderIdType();
            parentFolderIds[0].Id = folderIdNameType;

            PathToUnindexedFieldType parentFolderPath = new PathToUnindexedFieldType();
            parentFolderPath.FieldURI = UnindexedFieldURIType.folderParentFolderId;

            PathToUnindexedFieldType folderNamePath = new PathToUnindexedFieldType();
            folderNamePath.FieldURI = UnindexedFieldURIType.folderDisplayName;

            FolderResponseShapeType responseShapeType = new FolderResponseShapeType();
            responseShapeType.BaseShape = DefaultShapeNamesType.IdOnly;
            responseShapeType.AdditionalProperties = new BasePathToElementType[] { parentFolderPath, folderNamePath };

            GetFolderType request = new GetFolderType();
            request.FolderIds = parentFolderIds;
            request.FolderShape = responseShapeType;

            GetFolderResponseType response = this._wrappedbinding.Item.GetFolder(request);
            FolderInfoResponseMessageType folderInfoResponseMessageType = response.ResponseMessages.Items[0] as FolderInfoResponseMessageType;
            if (folderInfoResponseMessageType.ResponseClass == ResponseClassType.Success)
            {
                return folderInfoResponseMessageType.Folders[0];
            }
            else
            {
                throw new Exception("Exchange2013EWSInteraction :: GetRootFolder :: Failed ; \"" + folderInfoResponseMessageType.MessageText + "\"");
            }
        }

        /// <summary>
        /// Depth-first search below parentFolderID for the folder that matches the user. At each
        /// level every child's properties are checked before recursing into that child, and the
        /// first hit stops the search. fullpath is built on the way back up, so a match at Root\A\B
        /// yields "\B" in the inner call and "\A\B" in the outer one.
        /// </summary>
        private void GetPublicFolder(UserDirectory.IExchangeUser user, string parentFolderID, out BaseFolderType folder, out string fullpath)
        {
            folder = null;
            fullpath = null;

            // An empty stored entry id is turned into null so that the entry id branch below is
            // skipped and only the legacy DN match can succeed.
            string publicFolderEntryID = (user.ExtendedProperties as ExchangeUserExtendedPropertiesEWS).PublicFolderEntryID;
            if (string.IsNullOrEmpty(publicFolderEntryID))
                publicFolderEntryID = null;

            // Each call costs one FindFolder request, and recursion visits child subtrees in the
            // order the server returns them, so a large tree means many round trips.
            foreach (BaseFolderType subFolder in this.GetPublicFolderSubFolders(parentFolderID))
            {
                if (subFolder.ExtendedProperty != null)
                {
                    foreach (ExtendedPropertyType extendedProperty in subFolder.ExtendedProperty)
                    {
                        // When an entry id is stored, the folder's entry id bytes are written as
                        // hex and compared with ordinal, case-sensitive equality, so the stored
                        // value must use the letter case that ConvertToHexString produces. Other
                        // properties still fall through to the address-book check.
                        if (publicFolderEntryID != null && EWSHelperMethods.ComparePropertyTags(extendedProperty.ExtendedFieldURI.PropertyTag, EWSMapiPropertyDefinitions.PidTagEntryId))
                        {
                            byte[] entryIDbytes = Convert.FromBase64String(extendedProperty.Item.ToString());
                            if (Conversion.ConvertToHexString(entryIDbytes) == publicFolderEntryID)
                            {
                                folder = subFolder;
                                fullpath = "\\" + folder.DisplayName;
                                break;
                            }
                        }
                        else if (EWSHelperMethods.ComparePropertyTags(extendedProperty.ExtendedFieldURI.PropertyTag, EWSMapiPropertyDefinitions.PidTagAddressBookEntryId))
                        {
                            byte[] entryIDbytes = Convert.FromBase64String(extendedProperty.Item.ToString());
                            // The scan runs backward from the second-to-last byte to the last zero
                            // byte, and the text between that zero and the final byte is read as
                            // ASCII. Example: 10 bytes with a zero at index 3 give a 5-byte string
                            // from indexes 4 to 8, leaving out the final byte at index 9.
                            for (int iLength = entryIDbytes.Length - 2; iLength != -1; iLength--)
                            {
                                if (entryIDbytes[iLength] == 0)
                                {
                                    //found a null char
                                    string entryIDlegacyDN = Encoding.ASCII.GetString(entryIDbytes, iLength + 1, (entryIDbytes.Length - iLength - 2));
                                    if (Common.Functions.StringCompareIgnoreCase(entryIDlegacyDN, user.LegacyExchangeDN))
                                    {
                                        folder = subFolder;
                                        fullpath = "\\" + folder.DisplayName;
                                    }
                                    // Only the last zero byte is used: the scan stops there
                                    // whether or not the DN matched.
                                    break;
                                }
                            }

                        }
                    }
                    // A match on this folder ends the search at this level before recursing into
                    // the folder.
                    if (folder != null)
                    {
                        break;
                    }
                }

                BaseFolderType subFolderFound;
                // Recursing into each child that did not match itself means the whole subtree is
                // searched before the next sibling is looked at.
                this.GetPublicFolder(user, subFolder.FolderId.Id, out subFolderFound, out fullpath);

                if (subFolderFound != null)
                {
                    folder = subFolderFound;
                    // The child's display name is put in front of the path returned from deeper
                    // levels, building the full path from this level down.
                    fullpath = "\\" + subFolder.DisplayName + fullpath;
                    break;
                }
            }
        }

        /// <summary>
        /// Lists the direct children of one public folder in a single shallow FindFolder call. It
        /// asks for the entry id and address book entry id as binary extended properties, which the
        /// tree search needs, plus parent id and display name. A non-Success response throws with
        /// the server's message text.
        /// </summary>
        private BaseFolderType[] GetPublicFolderSubFolders(string parentFolderId)
        {
            FolderIdType[] parentFolderIds = new FolderIdType[1];
            parentFolderIds[0] = new FolderIdType();
            parentFolderIds[0].Id = parentFolderId;

            FolderResponseShapeType responseShapeType = new FolderResponseShapeType();
            responseShapeType.BaseShape = DefaultShapeNamesType.IdOnly;

            PathToUnindexedFieldType parentFolderPath = new PathToUnindexedFieldType();
            parentFolderPath.FieldURI = UnindexedFieldURIType.folderParentFolderId;

            PathToUnindexedFieldType folderNamePath = new PathToUnindexedFieldType();
            folderNamePath.FieldURI = UnindexedFieldURIType.folderDisplayName;

            PathToExtendedFieldType PR_ADDRESS_BOOK_ENTRYID = new PathToExtendedFieldType();
            PR_ADDRESS_BOOK_ENTRYID.PropertyTag = EWSMapiPropertyDefinitions.PidTagAddressBookEntryId;
            PR_ADDRESS_BOOK_ENTRYID.PropertyType = MapiPropertyTypeType.Binary;

            PathToExtendedFieldType PR_ENTRYID = new PathToExtendedFieldType();
            PR_ENTRYID.PropertyTag = EWSMapiPropertyDefinitions.PidTagEntryId;
            PR_ENTRYID.PropertyType = MapiPropertyTypeType.Binary;

            // These extended properties are requested on every call because the tree search reads
            // them on each child to decide whether it matches.
            BasePathToElementType[] additionalProperties = new BasePathToElementType[] { PR_ENTRYID, PR_ADDRESS_BOOK_ENTRYID, parentFolderPath, folderNamePath };
            responseShapeType.AdditionalProperties = additionalProperties;

            FindFolderType request = new FindFolderType();
            request.Traversal = FolderQueryTraversalType.Shallow;
            request.ParentFolderIds = parentFolderIds;
            request.FolderShape = responseShapeType;


            FindFolderResponseType response = this._wrappedbinding.Item.FindFolder(request);
            ResponseMessageType responseMessageType = response.ResponseMessages.Items[0];
            if (responseMessageType.ResponseClass == ResponseClassType.Success)
            {
                return (responseMessageType as FindFolderResponseMessageType).RootFolder.Folders;
            }
            else
            {
                throw new Exception("Exchange2013EWSInteraction :: GetPublicFolderSubFolders :: Failed ; \"" + responseMessageType.MessageText + "\"");
            }
        }

        #endregion

        #region ExDisposable Members

        /// <summary>
        /// Releases this object's hold on the shared binding. Wrappers already handed out keep
        /// their own references. Setting the field to null makes a second Dispose call do nothing
        /// here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this._wrappedbinding != null)
            {
                this._wrappedbinding.Dispose();
                this._wrappedbinding = null;
            }
        }

        #endregion
    }
}
