/*
 * Reads, deletes and locates Exchange mail and folders over EWS for one mailbox user. The
 * constructor builds a single ExchangeServiceBinding with credentials, endpoint, server version,
 * timeout and, except for shared-folder users, impersonation. Every later request goes through
 * that binding. Each EWSMailboxMail or EWSMailboxFolder handed out receives the same
 * reference-counted binding after one AddReference call. ID conversion, the junk-mail stamp read
 * and the recursive public-folder search are built from GetItem, GetFolder, FindFolder and
 * ConvertId calls. After Dispose the binding field is null, so any further request on this
 * instance would fail.
 */
namespace PellaLor.Exchange.Platform.Exchange.Server.Operations.EWS.Exchange2019
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Net;
    
    using PellaLor.Common;
    using PellaLor.Common.Datatypes;
    using PellaLor.Common.Datatypes.Collections;
    using PellaLor.Common.UserDirectory;

    using PellaLor.Exchange.Security;
    using PellaLor.Exchange.UserDirectory;
    using PellaLor.Exchange.UserDirectory.ExtendedProperties.EWS;

    using PellaLor.Exchange.Ex2019WebServices;

    using WS = PellaLor.Exchange.Ex2019WebServices;

    /// <summary>
    /// One instance serves one user and one EWS URL, both fixed at construction, and all of its
    /// methods share the binding held in _wrappedbinding.
    /// </summary>
    internal sealed class Exchange2019EWSInteraction : ExDisposable, IEWSInteraction
    {
        /// <summary>
        /// Shared, reference-counted SOAP binding; this instance holds one reference and each
        /// returned mail or folder wrapper adds another.
        /// </summary>
        private ReferenceCountedObject<ExchangeServiceBinding> _wrappedbinding;

        /// <summary>
        /// Private so the type can only be built through the constructor that configures the
        /// binding.
        /// </summary>
        private Exchange2019EWSInteraction()
        { }

        /// <summary>
        /// Configures the binding once; nothing is sent to the server here, so a bad URL or bad
        /// credentials only show up on the first request.
        /// </summary>
        internal Exchange2019EWSInteraction(SystemUserAccount account, IExchangeUser user, string ewsUrl)
        {
            ExchangeServiceBinding binding = new ExchangeServiceBinding();
            // The domain part of the credential is chosen by the account's EWSDomainNameType, so
            // the same account can log on with different domain name forms.
            binding.Credentials = new NetworkCredential(account.Username, account.Password.ConvertToUnsecureString(), account.GetDomainNameFromType(account.EWSDomainNameType));
            binding.Url = ewsUrl;
            binding.RequestServerVersionValue = new WS.RequestServerVersion();
            // Fixes the RequestServerVersion header sent with every request, so the server answers
            // using the schema of that version.
            binding.RequestServerVersionValue.Version = WS.ExchangeVersionType.V2017_07_11;
            // SoapHttpClientProtocol.Timeout is in milliseconds, so each request may run up to
            // five minutes before it is abandoned.
            binding.Timeout = 300000;

            // Shared-folder users get no impersonation header, so their requests run as the
            // service account itself; every other user is impersonated.
            if (user.UserType != UserTypeEnum.SharedFolderUser)
            {
                binding.ExchangeImpersonation = new WS.ExchangeImpersonationType();
                binding.ExchangeImpersonation.ConnectingSID = new WS.ConnectingSIDType();

                // A non-empty SID is preferred; only when the SID is null or empty does
                // impersonation fall back to the user's primary SMTP address.
                if (!String.IsNullOrEmpty(user.Sid))
                {
                    WS.SIDType sid = new WS.SIDType();
                    sid.Value = user.Sid;
                    WS.ConnectingSIDType connectSID = new WS.ConnectingSIDType();
                    connectSID.Item = sid;
                    binding.ExchangeImpersonation.ConnectingSID = connectSID;
                }
                else
                {
                    WS.PrimarySmtpAddressType primarySMTPaddress = new WS.PrimarySmtpAddressType();
                    primarySMTPaddress.Value = user.PrimarySMTPAddress;
                    WS.ConnectingSIDType connectSMTP = new WS.ConnectingSIDType();
                    connectSMTP.Item = primarySMTPaddress;
                    binding.ExchangeImpersonation.ConnectingSID = connectSMTP;
                }
            }

            // Wrapping happens last, so the reference this instance owns covers a fully configured
            // binding.
            this._wrappedbinding = new ReferenceCountedObject<ExchangeServiceBinding>(binding);
        }

        #region IMailboxInteraction 接口方法的实现
        /// <summary>
        /// Fetches every message in the given conversations with one GetConversationItems call and
        /// wraps each as an EWSMailboxMail; conversations whose response failed or came back empty
        /// are skipped without error, so the list can be shorter than expected or empty.
        /// </summary>
        public AutoDisposableList<IMailboxMail> GetMailsFromConversationIDs(string[] conversationIDs, bool includeMimeContent)
        {
            int count = conversationIDs.Length;

            ConversationRequestType[] conversations = new ConversationRequestType[count];
            for (int i = 0; i != count; ++i)
            {
                ItemIdType itemID = new ItemIdType();
                itemID.Id = conversationIDs[i];

                conversations[i] = new ConversationRequestType();
                conversations[i].ConversationId = itemID;
            }

            // Items stored in Sent Items are left out of the returned conversation nodes.
            DistinguishedFolderIdType[] ignoreFolderType = new DistinguishedFolderIdType[1];
            ignoreFolderType[0] = new DistinguishedFolderIdType();
            ignoreFolderType[0].Id = DistinguishedFolderIdNameType.sentitems;

            GetConversationItemsType request = new GetConversationItemsType();
            request.Conversations = conversations;
            request.ItemShape = new ItemResponseShapeType();
            request.ItemShape.BaseShape = DefaultShapeNamesType.AllProperties;
            request.FoldersToIgnore = ignoreFolderType;

            // MIME content is requested only on demand, because it adds the full raw message to
            // each item in the response.
            if (includeMimeContent == true)
            {
                request.ItemShape.IncludeMimeContent = true;
                request.ItemShape.IncludeMimeContentSpecified = true;
            }

            GetConversationItemsResponseType responce = _wrappedbinding.Item.GetConversationItems(request);

            // count is reused here for the number of response messages, which need not equal the
            // number of conversation IDs sent.
            count = responce.ResponseMessages.Items.Length;
            AutoDisposableList<IMailboxMail> mails = new AutoDisposableList<IMailboxMail>(count);
            for (int i = 0; i != count; ++i)
            {
                // A failed conversation is dropped silently; callers get no indication which IDs
                // failed.
                if (responce.ResponseMessages.Items[i].ResponseClass != ResponseClassType.Success)
                    continue;

                GetConversationItemsResponseMessageType conversationResponce = responce.ResponseMessages.Items[i] as GetConversationItemsResponseMessageType;

                ConversationNodeType[] nodes = conversationResponce.Conversation.ConversationNodes;
                if (nodes == null || nodes.Length == 0)
                    continue;

                foreach (ConversationNodeType conversationItem in nodes)
                {
                    // Nodes with no item list, or an empty one, add nothing to the result.
                    if (conversationItem == null || conversationItem.Items == null || conversationItem.Items.Items == null || conversationItem.Items.Items.Length == 0)
                        continue;

                    foreach (ItemType item in conversationItem.Items.Items)
                    {
                        // Each item is cast straight to MessageType, so a non-message item in a
                        // conversation raises an InvalidCastException and ends the whole call.
                        MessageType message = (MessageType)item;
                        // One reference is added per wrapper before it is built, so the binding
                        // count grows by one for every mail returned.
                        this._wrappedbinding.AddReference();
                        mails.Add(new EWSMailboxMail(this._wrappedbinding, message));
                    }
                }
            }

            return mails;
        }

        /// <summary>
        /// Batch-fetches items by EWS ID with one GetItem call; the result holds one wrapper per
        /// message from successful responses, in response order.
        /// </summary>
        public AutoDisposableList<IMailboxMail> GetMails(string[] msgIDs, bool includeMimeContent)
        {
            int count = msgIDs.Length;
            ItemIdType[] itemIDs = new ItemIdType[count];
            for (int i = 0; i != count; ++i)
            {
                itemIDs[i] = new ItemIdType();
                itemIDs[i].Id = msgIDs[i];
            }

            GetItemType request = new GetItemType();
            request.ItemIds = itemIDs;
            request.ItemShape = new ItemResponseShapeType();
            request.ItemShape.BaseShape = DefaultShapeNamesType.AllProperties;

            if (includeMimeContent == true)
            {
                request.ItemShape.IncludeMimeContent = true;
                request.ItemShape.IncludeMimeContentSpecified = true;
            }

            GetItemResponseType response = _wrappedbinding.Item.GetItem(request);

            count = response.ResponseMessages.Items.Length;
            AutoDisposableList<IMailboxMail> mails = new AutoDisposableList<IMailboxMail>(count);
            for (int i = 0; i != count; ++i)
            {
                // Failed IDs are skipped without error, so for three IDs where the second fails
                // the list holds two mails and their indexes no longer line up with msgIDs.
                if (response.ResponseMessages.Items[i].ResponseClass != ResponseClassType.Success)
                    continue;

                ItemInfoResponseMessageType itemResponse = response.ResponseMessages.Items[i] as ItemInfoResponseMessageType;

                ArrayOfRealItemsType arrayItems = itemResponse.Items;
                if (arrayItems == null || arrayItems.Items == null || arrayItems.Items.Length == 0)
                    continue;

                foreach (ItemType item in arrayItems.Items)
                {
                    // As with conversations, any item that is not a MessageType makes the cast
                    // throw.
                    MessageType message = (MessageType)item;
                    this._wrappedbinding.AddReference();
                    mails.Add(new EWSMailboxMail(this._wrappedbinding, message));
                }
            }

            return mails;
        }

        /// <summary>
        /// True only when every response message reports success.
        /// </summary>
        public bool DeleteMails(string[] msgIDs)
        {
            // All IDs go out in a single DeleteItem request, so one call can delete some items
            // even when it later returns false.
            int count = msgIDs.Length;
            ItemIdType[] itemIDs = new ItemIdType[count];
            for (int i = 0; i != count; ++i)
            {
                itemIDs[i] = new ItemIdType();
                itemIDs[i].Id = msgIDs[i];
            }

            DeleteItemType request = new DeleteItemType();
            // HardDelete removes the items permanently instead of moving them to Deleted Items.
            request.DeleteType = DisposalType.HardDelete;
            request.ItemIds = itemIDs;

            DeleteItemResponseType response = _wrappedbinding.Item.DeleteItem(request);
            // Scanning stops at the first failure; if the response holds no messages at all, the
            // method returns true.
            foreach (ResponseMessageType responseMessage in response.ResponseMessages.Items)
            {
                if (responseMessage.ResponseClass != ResponseClassType.Success)
                {
                    return false;
                }
            }
            return true;
        }
        #endregion

        #region IEWSInteraction 接口方法的实现
        /// <summary>
        /// Converts Outlook hex entry IDs to EWS IDs through ConvertIDFormat; the folder ID array
        /// is read only for shared-folder users.
        /// </summary>
        public string[] ConvertOutlookEntryidToEWSid(IExchangeUser user, string[] hexEntryIDs, string[] hexPublicFolderEntryIDs)
        {
            return ConvertIDFormat(user, hexEntryIDs, hexPublicFolderEntryIDs, IdFormatType.HexEntryId, IdFormatType.EwsId);
        }

        /// <summary>
        /// Returns the same array instance with no server call and no change.
        /// </summary>
        public string[] ConvertOWAidToEWSid(IExchangeUser user, string[] owaIDs)
        {
            return owaIDs;
        }
        #endregion

        /// <summary>
        /// Sends one ConvertId request for all source IDs and returns the converted IDs of the
        /// successful responses only, so the output can be shorter than sourceIDs and positions
        /// need not match.
        /// </summary>
        private string[] ConvertIDFormat(IExchangeUser user, string[] sourceIDs, string[] sourceFolderIDs, IdFormatType sourceFormat, IdFormatType destinationFormat)
        {
            #region 初始化转换请求
            // For shared-folder users sourceFolderIDs is indexed with the same i, so it must be at
            // least as long as sourceIDs.
            int count = sourceIDs.Length;

            ConvertIdType request = new ConvertIdType();
            request.DestinationFormat = destinationFormat;
            request.SourceIds = new AlternateIdBaseType[count];
            for (int i = 0; i != count; ++i)
            {
                // Public-folder items need both item and folder IDs; mailbox items are instead
                // scoped to the user's primary SMTP address.
                if (user.UserType == UserTypeEnum.SharedFolderUser)
                {
                    AlternatePublicFolderItemIdType idPubllicFolder = new AlternatePublicFolderItemIdType();
                    idPubllicFolder.Format = sourceFormat;
                    idPubllicFolder.ItemId = sourceIDs[i];
                    idPubllicFolder.FolderId = sourceFolderIDs[i];
                    request.SourceIds[i] = idPubllicFolder;
                }
                else
                {
                    AlternateIdType id = new AlternateIdType();
                    id.Format = sourceFormat;
                    id.Id = sourceIDs[i];
                    id.Mailbox = user.PrimarySMTPAddress;
                    request.SourceIds[i] = id;
                }
            }
            #endregion
            #region 请求转换
            ConvertIdResponseType responce = _wrappedbinding.Item.ConvertId(request);
            ResponseMessageType[] responsevalues = responce.ResponseMessages.Items;
            #endregion

            // The OWAIDs list exists only for an OwaId to EwsId conversion; for any other format
            // pair it stays null and failed responses are simply dropped.
            List<string> OWAIDs = null;
            if (sourceFormat == IdFormatType.OwaId && destinationFormat == IdFormatType.EwsId)
                OWAIDs = new List<string>(count);

            #region 获取转换后的值
            // count now covers the response messages, and ewsIDs collects successes in response
            // order.
            count = responsevalues.Length;
            List<string> ewsIDs = new List<string>(count);
            for (int i = 0; i != count; ++i)
            {
                if (responsevalues[i].ResponseClass == ResponseClassType.Success)
                {
                    // The alternate-ID type read back matches the type sent for this user kind:
                    // public-folder item IDs for shared-folder users, mailbox IDs for everyone
                    // else.
                    if (user.UserType == UserTypeEnum.SharedFolderUser)
                        ewsIDs.Add(((responsevalues[i] as ConvertIdResponseMessageType).AlternateId as AlternatePublicFolderItemIdType).ItemId);
                    else
                        ewsIDs.Add(((responsevalues[i] as ConvertIdResponseMessageType).AlternateId as AlternateIdType).Id);
                }
                else if (OWAIDs != null)
                {
                    #region 尝试强制转换
                    // Fallback for a failed OWA conversion: the source ID at the same index is
                    // Base64-decoded and, if its last byte is one of two accepted values, an entry
                    // ID is cut out of it; any exception, such as bad Base64 or a buffer shorter
                    // than the length byte claims, skips that ID.
                    try
                    {
                        byte[] owaid = Convert.FromBase64String(sourceIDs[i]);

                        byte headerFlags = owaid[owaid.Length - 1];
                        if (headerFlags == 9 || headerFlags == 22)
                        {
                            // The first byte gives the entry ID length; for a first byte of 70,
                            // bytes at offsets 1 through 70 are copied and hex-encoded.
                            int entryidlength = owaid[0];

                            byte[] entryid = new byte[entryidlength];
                            Buffer.BlockCopy(owaid, 1, entryid, 0, entryidlength);
                            OWAIDs.Add(entryid.ConvertToHexString(entryidlength));
                        }
                    }
                    catch (Exception)
                    { }
                    #endregion
                }
            }
            #endregion

            #region 如果存在强制转换出的Entryid则再次转换
            // Recovered entry IDs are converted again as hex entry IDs and appended after the
            // direct successes, so they always come at the end of the result.
            if (OWAIDs != null && OWAIDs.Count != 0)
                ewsIDs.AddRange(ConvertOutlookEntryidToEWSid(user, OWAIDs.ToArray(), new string[0]));
            #endregion

            return ewsIDs.ToArray();
        }

        #region IMailboxInteraction 接口方法的实现
        /// <summary>
        /// Reads the inbox's PidTagAdditionalRenEntryIds binary array and decodes an Int32 from its
        /// sixth value; returns false with Int32.MinValue when the request fails, the property is
        /// absent, fewer than six values exist, or decoding throws.
        /// </summary>
        public bool GetJunkEmailMoveStamp(out int junkEmailMoveStamp)
        {
            #region 初始化请求
            WS.DistinguishedFolderIdType[] folderIDs = new WS.DistinguishedFolderIdType[1];
            folderIDs[0] = new WS.DistinguishedFolderIdType();
            folderIDs[0].Id = WS.DistinguishedFolderIdNameType.inbox;

            PathToExtendedFieldType additionalRenEntryIDsType = new PathToExtendedFieldType();
            // The extended property is requested explicitly because the IdOnly base shape returns
            // nothing beyond the folder ID.
            additionalRenEntryIDsType.PropertyTag = EWSMapiPropertyDefinitions.PidTagAdditionalRenEntryIds;
            additionalRenEntryIDsType.PropertyType = WS.MapiPropertyTypeType.BinaryArray;

            FolderResponseShapeType folderShape = new FolderResponseShapeType();
            folderShape.BaseShape = DefaultShapeNamesType.IdOnly;
            folderShape.AdditionalProperties = new BasePathToElementType[] { additionalRenEntryIDsType };

            GetFolderType request = new GetFolderType();
            request.FolderIds = folderIDs;
            request.FolderShape = folderShape;
            #endregion

            #region 请求GetFolder
            GetFolderResponseType response = _wrappedbinding.Item.GetFolder(request);
            // Only the first response message is read, since exactly one folder was requested.
            FolderInfoResponseMessageType responseMSG = response.ResponseMessages.Items[0] as FolderInfoResponseMessageType;
            #endregion

            #region 根据值提取JunkEmailMoveStamp
            if (responseMSG.ResponseClass == ResponseClassType.Success)
            {
                BaseFolderType folder = responseMSG.Folders[0];
                if (folder.ExtendedProperty != null && folder.ExtendedProperty.Length != 0)
                {
                    ExtendedPropertyType[] props = folder.ExtendedProperty;
                    // The property is matched on its extended field URI through
                    // EWSHelperMethods.Compare rather than by position in the returned array.
                    ExtendedPropertyType additionalRenEntryIDs = Array.Find<ExtendedPropertyType>(props,
                        delegate(ExtendedPropertyType ep)
                        {
                            return EWSHelperMethods.Compare(additionalRenEntryIDsType, ep.ExtendedFieldURI);
                        });

                    if (additionalRenEntryIDs != null)
                    {
                        NonEmptyArrayOfPropertyValuesType items = additionalRenEntryIDs.Item as NonEmptyArrayOfPropertyValuesType;
                        // At least six values are needed because index 5 is read.
                        if (items != null && items.Items != null && items.Items.Length >= 6)
                        {
                            // Bytes from the sixth value go through ConvertToLittleEndian before
                            // BitConverter reads an Int32 at offset 0; a bad Base64 string or too
                            // few bytes throws and is swallowed, so control falls through to the
                            // false result.
                            try
                            {
                                junkEmailMoveStamp = BitConverter.ToInt32(Convert.FromBase64String(items.Items[5]).ConvertToLittleEndian(), 0);
                                return true;
                            }
                            catch { }
                        }
                    }
                }
            }
            #endregion

            // Int32.MinValue marks that no stamp was read; out parameters must be assigned on
            // every path.
            junkEmailMoveStamp = Int32.MinValue;
            return false;
        }

        /// <summary>
        /// Fetches one folder by EWS ID with its parent ID and display name; returns null when the
        /// server reports failure instead of throwing.
        /// </summary>
        public IMailboxFolder GetFolder(string folderID)
        {
            #region 初始化请求
            FolderIdType[] folderIDs = new FolderIdType[1];
            folderIDs[0] = new FolderIdType();
            folderIDs[0].Id = folderID;

            PathToUnindexedFieldType folderParentFolderIdType = new PathToUnindexedFieldType();
            folderParentFolderIdType.FieldURI = UnindexedFieldURIType.folderParentFolderId;

            PathToUnindexedFieldType folderDisplayNameType = new PathToUnindexedFieldType();
            folderDisplayNameType.FieldURI = UnindexedFieldURIType.folderDisplayName;

            FolderResponseShapeType folderShape = new FolderResponseShapeType();
            folderShape.BaseShape = DefaultShapeNamesType.IdOnly;
            folderShape.AdditionalProperties = new BasePathToElementType[] { folderParentFolderIdType, folderDisplayNameType };

            GetFolderType request = new GetFolderType();
            request.FolderIds = folderIDs;
            request.FolderShape = folderShape;
            #endregion

            #region 请求GetFolder
            GetFolderResponseType response = _wrappedbinding.Item.GetFolder(request);
            FolderInfoResponseMessageType responseMSG = response.ResponseMessages.Items[0] as FolderInfoResponseMessageType;
            #endregion

            #region 获取BaseFolderType
            if (responseMSG.ResponseClass == ResponseClassType.Success)
            {
                // Reference added before wrapping, as for every folder this class returns.
                this._wrappedbinding.AddReference();
                return new EWSMailboxFolder(this._wrappedbinding, responseMSG.Folders[0]);
            }
            #endregion

            return null;
        }

        /// <summary>
        /// Searches the public-folder tree below the public folders root for the user's folder;
        /// returns true with a wrapped folder and its backslash path on a match, false with null
        /// otherwise, and throws if the root cannot be read.
        /// </summary>
        public bool GetPublicFolder(IExchangeUser user, out IMailboxFolder publicFolder, out string fullpath)
        {
            // GetRootFolder throws on a failed response, so the null branch below is reached only
            // if the server reports success without a folder.
            BaseFolderType rootFolder = GetRootFolder(DistinguishedFolderIdNameType.publicfoldersroot);
            if (rootFolder != null)
            {
                // rootFolder is reused as the out target, so after this call it holds the matched
                // folder or null, not the root.
                GetPublicFolder(user, rootFolder.FolderId.Id, out rootFolder, out fullpath);
            }
            else
            {
                throw new Exception("Exchange2019EWSInteraction :: GetPublicFolder :: Failed to locate rootFolder");
            }

            if (rootFolder != null)
            {
                this._wrappedbinding.AddReference();
                publicFolder = new EWSMailboxFolder(this._wrappedbinding, rootFolder);
                return true;
            }
            else
            {
                publicFolder = null;
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Reads one well-known folder with parent ID and display name; unlike GetFolder(string) it
        /// throws with the server message text on failure.
        /// </summary>
        private BaseFolderType GetRootFolder(DistinguishedFolderIdNameType folderIdNameType)
        {
            #region 初始化请求
            DistinguishedFolderIdType[] folderIDs = new DistinguishedFolderIdType[1];
            folderIDs[0] = new DistinguishedFolderIdType();
            folderIDs[0].Id = folderIdNameType;

            PathToUnindexedFieldType folderParentFolderIdType = new PathToUnindexedFieldType();
            folderParentFolderIdType.FieldURI = UnindexedFieldURIType.folderParentFolderId;

            PathToUnindexedFieldType folderDisplayNameType = new PathToUnindexedFieldType();
            folderDisplayNameType.FieldURI = UnindexedFieldURIType.folderDisplayName;

            FolderResponseShapeType folderShape = new FolderResponseShapeType();
            folderShape.BaseShape = DefaultShapeNamesType.IdOnly;
            folderShape.AdditionalProperties = new BasePathToElementType[] { folderParentFolderIdType, folderDisplayNameType };

            GetFolderType request = new GetFolderType();
            request.FolderIds = folderIDs;
            request.FolderShape = folderShape;
            #endregion

            #region 请求GetFolder
            GetFolderResponseType response = _wrappedbinding.Item.GetFolder(request);
            FolderInfoResponseMessageType responseMSG = response.ResponseMessages.Items[0] as FolderInfoResponseMessageType;
            #endregion

            #region 获取BaseFolderType
            if (responseMSG.ResponseClass == ResponseClassType.Success)
            {
                return responseMSG.Folders[0];
            }
            #endregion

            throw new Exception("Exchange2019EWSInteraction :: GetRootFolder :: Failed ; \"" + responseMSG.MessageText + "\"");
        }

        /// <summary>
        /// Depth-first search of one public-folder level and its subfolders; a subfolder matches
        /// when its PidTagEntryId hex equals the user's stored public folder entry ID, or when the
        /// legacy DN inside its PidTagAddressBookEntryId equals the user's LegacyExchangeDN
        /// ignoring case.
        /// </summary>
        private void GetPublicFolder(IExchangeUser user, string parentFolderID, out BaseFolderType folder, out string fullpath)
        {
            // Both outputs start as null, so a search that finds nothing returns null for folder
            // and path.
            folder = null;
            fullpath = null;

            // An empty stored entry ID is treated like null, which turns off entry ID matching and
            // leaves only the legacy DN test.
            string publicFolderEntryID = (user.ExtendedProperties as ExchangeUserExtendedPropertiesEWS).PublicFolderEntryID;
            if (string.IsNullOrEmpty(publicFolderEntryID))
            {
                publicFolderEntryID = null;
            }
            

            // One FindFolder request is sent per visited folder, so the cost grows with the size
            // of the tree searched.
            BaseFolderType[] folders = GetPublicFolderSubFolders(parentFolderID);
            foreach (var sub in folders)
            {
                if (sub.ExtendedProperty != null)
                {
                    foreach (var prop in sub.ExtendedProperty)
                    {
                        // Entry IDs are compared as hex strings, so the stored ID must use the
                        // same hex form that ConvertToHexString produces.
                        if (publicFolderEntryID != null && EWSHelperMethods.ComparePropertyTags(prop.ExtendedFieldURI.PropertyTag, EWSMapiPropertyDefinitions.PidTagEntryId))
                        {
                            byte[] entryidBytes = Convert.FromBase64String(prop.Item.ToString());
                            String entryid = entryidBytes.ConvertToHexString();
                            if (entryid == publicFolderEntryID)
                            {
                                folder = sub;
                                fullpath = "\\" + folder.DisplayName;
                                // This break leaves only the property loop; the folder check after
                                // it ends the subfolder loop.
                                break;
                            }
                        }
                        else if (EWSHelperMethods.ComparePropertyTags(prop.ExtendedFieldURI.PropertyTag, EWSMapiPropertyDefinitions.PidTagAddressBookEntryId))
                        {
                            byte[] actualLegacyDN = Convert.FromBase64String(prop.Item.ToString());
                            // Scans backward from the second-to-last byte for a zero byte and
                            // decodes the ASCII text between it and the final byte; for bytes
                            // ending 0,'a','b',0 in an array of length n, the zero is found at n-4
                            // and the string read is the 2 bytes "ab".
                            for (int i = actualLegacyDN.Length - 2; i != -1; --i)
                            {
                                if (actualLegacyDN[i] == 0)
                                {
                                    String AlegacyDistinguishedName = Encoding.ASCII.GetString(actualLegacyDN, i + 1, actualLegacyDN.Length - i - 2);
                                    if (Functions.StringCompareIgnoreCase(AlegacyDistinguishedName, user.LegacyExchangeDN))
                                    {
                                        folder = sub;
                                        fullpath = "\\" + folder.DisplayName;
                                    }
                                    // Only the last zero-delimited segment is tested; the scan
                                    // stops after the first zero found, whether or not it matched.
                                    break;
                                }
                            }
                        }
                    }
                }

                // Matches at this level win over anything deeper, so siblings are checked before
                // their subtrees.
                if (folder != null)
                    break;

                BaseFolderType subfolder;
                // Recursion overwrites fullpath; when nothing is found below, the call leaves it
                // null again.
                GetPublicFolder(user, sub.FolderId.Id, out subfolder, out fullpath);

                if (subfolder != null)
                {
                    folder = subfolder;
                    // The path is built on the way back up: a match B inside A returns "\B", which
                    // this level turns into "\A\B"; the starting folder's own name is never added.
                    fullpath = "\\" + sub.DisplayName + fullpath;
                    return;
                }
            }
        }

        /// <summary>
        /// Lists the direct children of one folder, each with both entry-ID properties, parent ID
        /// and display name, for the match tests in the recursive search; throws with the server
        /// message on failure.
        /// </summary>
        private BaseFolderType[] GetPublicFolderSubFolders(string parentFolderId)
        {
            #region 初始化请求
            FolderIdType[] folderIDs = new FolderIdType[1];
            folderIDs[0] = new FolderIdType();
            folderIDs[0].Id = parentFolderId;

            FolderResponseShapeType folderShape = new FolderResponseShapeType();
            folderShape.BaseShape = DefaultShapeNamesType.IdOnly;

            PathToUnindexedFieldType folderParentFolderIdType = new PathToUnindexedFieldType();
            folderParentFolderIdType.FieldURI = UnindexedFieldURIType.folderParentFolderId;

            PathToUnindexedFieldType folderDisplayNameType = new PathToUnindexedFieldType();
            folderDisplayNameType.FieldURI = UnindexedFieldURIType.folderDisplayName;

            PathToExtendedFieldType folderEntryIDType = new PathToExtendedFieldType();
            folderEntryIDType.PropertyTag = EWSMapiPropertyDefinitions.PidTagAddressBookEntryId;
            folderEntryIDType.PropertyType = MapiPropertyTypeType.Binary;

            PathToExtendedFieldType folderEntryIDType2 = new PathToExtendedFieldType();
            folderEntryIDType2.PropertyTag = EWSMapiPropertyDefinitions.PidTagEntryId;
            folderEntryIDType2.PropertyType = MapiPropertyTypeType.Binary;

            BasePathToElementType[] additionalProperties = { folderEntryIDType2, folderEntryIDType, folderParentFolderIdType, folderDisplayNameType };

            folderShape.AdditionalProperties = additionalProperties;

            FindFolderType request = new FindFolderType();
            // Shallow traversal returns direct children only; the recursion in GetPublicFolder
            // walks the deeper levels.
            request.Traversal = FolderQueryTraversalType.Shallow;
            request.ParentFolderIds = folderIDs;
            request.FolderShape = folderShape;
            #endregion

            #region 请求FindFolder
            FindFolderResponseType response = _wrappedbinding.Item.FindFolder(request);
            ResponseMessageType responseMSG = response.ResponseMessages.Items[0];
            #endregion

            #region 获取BaseFolderType
            if (responseMSG.ResponseClass == ResponseClassType.Success)
            {
                return (responseMSG as FindFolderResponseMessageType).RootFolder.Folders;
            }
            #endregion

            throw new Exception("Exchange2019EWSInteraction :: GetPublicFolderSubFolders :: Failed ; \"" + responseMSG.MessageText + "\"");
        }

        /// <summary>
        /// Maps three folder kinds to their well-known folders; any other enum value returns null
        /// without a server call.
        /// </summary>
        public IMailboxFolder GetFolder(MailboxFolderTypeEnum type)
        {
            BaseFolderType rootFolder = null;
            switch (type)
            {
                case MailboxFolderTypeEnum.Inbox:
                    rootFolder = this.GetRootFolder(DistinguishedFolderIdNameType.inbox);
                    break;
                case MailboxFolderTypeEnum.JunkMailFolder:
                    rootFolder = this.GetRootFolder(DistinguishedFolderIdNameType.junkemail);
                    break;
                case MailboxFolderTypeEnum.DeletedItems:
                    rootFolder = this.GetRootFolder(DistinguishedFolderIdNameType.deleteditems);
                    break;
            }

            if (rootFolder != null)
            {
                this._wrappedbinding.AddReference();
                return new EWSMailboxFolder(this._wrappedbinding, rootFolder);
            }

            return null;
        }

        /// <summary>
        /// Finds a direct child of parentFolderID whose display name equals folderName ignoring
        /// case; returns the first match, null when none match, and throws when the request fails.
        /// </summary>
        public IMailboxFolder GetFolder(string parentFolderID, string folderName)
        {
            #region 初始化请求
            FolderIdType[] folderIDs = new FolderIdType[1];
            folderIDs[0] = new FolderIdType();
            folderIDs[0].Id = parentFolderID;

            PathToUnindexedFieldType folderParentFolderIdType = new PathToUnindexedFieldType();
            folderParentFolderIdType.FieldURI = UnindexedFieldURIType.folderParentFolderId;

            PathToUnindexedFieldType folderDisplayNameType = new PathToUnindexedFieldType();
            folderDisplayNameType.FieldURI = UnindexedFieldURIType.folderDisplayName;

            FolderResponseShapeType folderShape = new FolderResponseShapeType();
            folderShape.BaseShape = DefaultShapeNamesType.IdOnly;
            folderShape.AdditionalProperties = new BasePathToElementType[] { folderParentFolderIdType, folderDisplayNameType };

            PathToUnindexedFieldType folderDisplayNameType2 = new PathToUnindexedFieldType();
            folderDisplayNameType2.FieldURI = UnindexedFieldURIType.folderDisplayName;

            ConstantValueType searchFilter = new ConstantValueType();
            searchFilter.Value = folderName;

            FieldURIOrConstantType folderDisplayNameSearchConstant = new FieldURIOrConstantType();
            folderDisplayNameSearchConstant.Item = searchFilter;

            // FullString mode with IgnoreCase makes this an exact, case-insensitive name
            // comparison, not a substring search.
            ContainsExpressionType folderDisplayNameSearchType = new ContainsExpressionType();
            folderDisplayNameSearchType.Constant = searchFilter;
            folderDisplayNameSearchType.Item = folderDisplayNameType2;
            folderDisplayNameSearchType.ContainmentComparison = ContainmentComparisonType.IgnoreCase;
            folderDisplayNameSearchType.ContainmentComparisonSpecified = true;
            folderDisplayNameSearchType.ContainmentMode = ContainmentModeType.FullString;
            folderDisplayNameSearchType.ContainmentModeSpecified = true;

            RestrictionType folderRestrictionType = new RestrictionType();
            folderRestrictionType.Item = folderDisplayNameSearchType;

            FindFolderType request = new FindFolderType();
            request.Traversal = FolderQueryTraversalType.Shallow;
            request.ParentFolderIds = folderIDs;
            request.FolderShape = folderShape;
            request.Restriction = folderRestrictionType;
            #endregion

            #region 请求FindFolder
            FindFolderResponseType response = _wrappedbinding.Item.FindFolder(request);
            ResponseMessageType responseMSG = response.ResponseMessages.Items[0];
            #endregion

            #region 获取BaseFolderType
            if (responseMSG.ResponseClass == ResponseClassType.Success)
            {
                BaseFolderType[] folders = (responseMSG as FindFolderResponseMessageType).RootFolder.Folders;
                // With more than one folder of the same name, only the first returned is wrapped.
                if (folders.Length != 0)
                {
                    this._wrappedbinding.AddReference();
                    return new EWSMailboxFolder(this._wrappedbinding, folders[0]);
                }

                return null;
            }
            #endregion

            throw new Exception("Exchange2019EWSInteraction :: GetFolder :: Failed ; \"" + responseMSG.MessageText + "\"");
        }

        /// <summary>
        /// Releases this instance's reference only; wrappers returned earlier hold their own
        /// references to the binding.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this._wrappedbinding != null)
            {
                this._wrappedbinding.Dispose();
                // Setting the field to null makes a second Dispose call a no-op.
                this._wrappedbinding = null;
            }
        }
    }
}
