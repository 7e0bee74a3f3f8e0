using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Datatypes.Collections;
using PellaLor.Common.Net.Mail;
using PellaLor.Exchange.Ex2013WebServices;

namespace PellaLor.Exchange.Platform.Exchange.Server.Operations.EWS.Exchange2013
{
    /// <summary>
    /// Encapsulates an Exchange mailbox Exchange Web Services folder.
    /// </summary>
    sealed class EWSMailboxFolder : EWSMailboxItem, IMailboxFolder
    {
        private readonly BaseFolderType _folder;
        private readonly List<IMailboxFolder> _subFolders;

        /// <summary>
        /// Constructor.
        /// </summary>
        internal EWSMailboxFolder(ReferenceCountedObject<ExchangeServiceBinding> wrappedBinding, BaseFolderType folder)
            : base(wrappedBinding, folder.FolderId.Id)
        {
            _folder = folder;
        }

        public string DisplayName
        {
            get { return _folder.DisplayName; }
        }

        /// <summary>
        /// Counts IPM.Note items in this folder that are not hidden. Each read issues FindItem
        /// calls against the server, so the value is not cached and costs one round trip per 50
        /// items.
        /// </summary>
        public uint MailItemCount
        {
            get
            {
                FolderIdType[] folderIDs = new FolderIdType[1];
                folderIDs[0] = new FolderIdType();
                folderIDs[0].Id = _folder.FolderId.Id;

                // create the PathToUnindexedFieldType for the item class to use in the restriction.
                PathToUnindexedFieldType path = new PathToUnindexedFieldType();
                path.FieldURI = UnindexedFieldURIType.itemItemClass;

                // Create the ConstantValueType for the item class that can be used in the Restriction type. 
                ConstantValueType constant = new ConstantValueType();
                constant.Value = "IPM.Note";

                // Create the FieldURIOrConstantType for the search.
                FieldURIOrConstantType constantValue = new FieldURIOrConstantType();
                constantValue.Item = constant;

                // Create the IsEqualTo search to add to the restriction.
                IsEqualToType equalTo = new IsEqualToType();
                equalTo.FieldURIOrConstant = constantValue;
                equalTo.Item = path;

                // Create the search expression to use in the restriction.
                SearchExpressionType equalType = equalTo;

                // Create the Restriction type to use in the FindItem method request.
                RestrictionType restrictionType = new RestrictionType();

                // Add the search expression to the restriction type. 
                restrictionType.Item = equalType;

                // Create a property type for the attributeHidden property
                PathToExtendedFieldType attributeHiddenProperty = new PathToExtendedFieldType();
                attributeHiddenProperty.PropertyTag = EWSMapiPropertyDefinitions.PidTagAttributeHidden;
                attributeHiddenProperty.PropertyType = MapiPropertyTypeType.Boolean;

                // Create an ItemShape that includes the item id and the attributeHidden property.
                ItemResponseShapeType itemProperties = new ItemResponseShapeType();
                itemProperties.BaseShape = DefaultShapeNamesType.IdOnly;
                itemProperties.AdditionalProperties = new BasePathToElementType[] { attributeHiddenProperty };

                // Create an indexed page item view to get no more than 50 items.
                IndexedPageViewType pagingState = new IndexedPageViewType();
                pagingState.BasePoint = IndexBasePointType.Beginning;
                pagingState.MaxEntriesReturned = 50;
                pagingState.MaxEntriesReturnedSpecified = true;

                // Build the findItem request.
                FindItemType countMailItemsInFolderRequest = new FindItemType();
                countMailItemsInFolderRequest.ItemShape = itemProperties;
                countMailItemsInFolderRequest.ParentFolderIds = folderIDs;
                countMailItemsInFolderRequest.Restriction = restrictionType;

                // Add the paging state to the request.
                countMailItemsInFolderRequest.Item = pagingState;
                uint ret = 0;
                // Pages of 50 are requested until the server reports the last item in range. A
                // non-success response throws, so the count is never partial.
                for (int offset = 0; true; offset += 50)
                {
                    // Set the offset in the paging state and send the request.
                    pagingState.Offset = offset;
                    FindItemResponseType findItemResposne = WrappedBinding.Item.FindItem(countMailItemsInFolderRequest);

                    // Only the first response is used because only one folder is being requested.
                    if (findItemResposne.ResponseMessages.Items[0].ResponseClass == ResponseClassType.Success)
                    {
                        // Caste the response as a FindItemResponseMessageType to get to the correct response message.
                        FindItemResponseMessageType firstFindItemResponse = findItemResposne.ResponseMessages.Items[0] as FindItemResponseMessageType;

                        // Cast the RootFolderType.Item property as an ArrayOfRealItemsType, which contains the array of items returned in the response.
                        FindItemParentType rootFolder = firstFindItemResponse.RootFolder;
                        ArrayOfRealItemsType mailsInFolder = rootFolder.Item as ArrayOfRealItemsType;

                        if (mailsInFolder != null && mailsInFolder.Items != null && mailsInFolder.Items.Length > 0)
                        {
                            foreach (ItemType item in mailsInFolder.Items)
                            {
                                // Items without the hidden property count as visible; only items
                                // whose hidden flag converts to true are left out.
                                if (item.ExtendedProperty == null || item.ExtendedProperty.Length == 0)
                                {
                                    ret++;
                                    continue;
                                }

                                var etProp = Array.Find(item.ExtendedProperty,
                                    ep => EWSHelperMethods.Compare(attributeHiddenProperty,
                                            ep.ExtendedFieldURI));
                                if (etProp == null || !Convert.ToBoolean(etProp.Item))
                                {
                                    ret++;
                                }
                            }
                        }

                        // Is this the last mail item in the folder?
                        if (rootFolder.IncludesLastItemInRange)
                        {
                            return ret;
                        }
                    }
                    else
                    {
                        throw new Exception("EWSMailboxFolder :: MailItemCount : Failed ; \"" + findItemResposne.ResponseMessages.Items[0].MessageText + "\"");
                    }
                }
            }
        }

        /// <summary>
        /// Stores a MIME mail as a new IPM.Note in this folder, with read state and message flags
        /// set to match markAsRead. Throws when the server's first response message is not a
        /// success.
        /// </summary>
        public void AddMail(IMail mail, bool markAsRead, bool setBypassSCL, int junkEmailMoveStamp, bool junkEmailMoveStampDefined)
        {
            CreateItemType createItemRequest = new CreateItemType();

            // Define the response setting for the CreateItem operation. 
            createItemRequest.MessageDisposition = MessageDispositionType.SaveOnly;
            createItemRequest.MessageDispositionSpecified = true;

            createItemRequest.SavedItemFolderId = new TargetFolderIdType();
            createItemRequest.SavedItemFolderId.Item = _folder.FolderId;

            // Create an ItemType array to contain information about each item to save.  
            // Normally, this array will contain only one item, but the CreateItemType
            // accepts an array of multiple items to save.
            createItemRequest.Items = new NonEmptyArrayOfAllItemsType();

            var extendedProperties = new List<ExtendedPropertyType>(4); // Default is 4!!

            // The submit flag is always set and the read flag is added only when markAsRead; for
            // example markAsRead = true gives 4 | 1 = 5, written as the integer property in
            // invariant culture.
            int messageFlags = 4; // MSGFLAG_SUBMIT
            messageFlags |= markAsRead ? 1 : 0; // MSGFLAG_READ
            var messageFlagsPropUri = new PathToExtendedFieldType();
            messageFlagsPropUri.PropertyTag = EWSMapiPropertyDefinitions.PidTagMessageFlags;
            messageFlagsPropUri.PropertyType = MapiPropertyTypeType.Integer;
            var messageFlagsProp = new ExtendedPropertyType();
            messageFlagsProp.ExtendedFieldURI = messageFlagsPropUri;
            messageFlagsProp.Item = messageFlags.ToString(CultureInfo.InvariantCulture);
            extendedProperties.Add(messageFlagsProp);

            // The spam and phishing confidence overrides, and the junk move stamp, are only
            // written when setBypassSCL is set; junkEmailMoveStampDefined has no effect otherwise.
            if (setBypassSCL)
            {
                var bypassSCLPropUri = new PathToExtendedFieldType();
                bypassSCLPropUri.PropertyTag = EWSMapiPropertyDefinitions.PidTagContentFilterSpamConfidenceLevel;
                bypassSCLPropUri.PropertyType = MapiPropertyTypeType.Integer;
                var bypassSCLProp = new ExtendedPropertyType();
                bypassSCLProp.ExtendedFieldURI = bypassSCLPropUri;
                bypassSCLProp.Item = EWSMapiPropertyDefinitions.NO_SPAM_SCL_VALUE;
                extendedProperties.Add(bypassSCLProp);

                var bypassPCLPropUri = new PathToExtendedFieldType();
                bypassPCLPropUri.PropertyTag = EWSMapiPropertyDefinitions.PidTagContentFilterPhishingConfidenceLevel;
                bypassPCLPropUri.PropertyType = MapiPropertyTypeType.Integer;
                var bypassPCLProp = new ExtendedPropertyType();
                bypassPCLProp.ExtendedFieldURI = bypassPCLPropUri;
                bypassPCLProp.Item = EWSMapiPropertyDefinitions.NO_PHISHING_PCL_VALUE;
                extendedProperties.Add(bypassPCLProp);

                if (junkEmailMoveStampDefined)
                {
                    var junkStampPropUri = new PathToExtendedFieldType();
                    junkStampPropUri.PropertySetId = EWSMapiPropertyDefinitions.PS_PUBLIC_STRINGS_NAMESPACE_STR;
                    junkStampPropUri.PropertyName = "http://schemas.microsoft.com/exchange/junkemailmovestamp";
                    junkStampPropUri.PropertyType = MapiPropertyTypeType.Integer;
                    var junkStampProp = new ExtendedPropertyType();
                    junkStampProp.ExtendedFieldURI = junkStampPropUri;
                    // The stamp is written as an integer in the public strings property set under
                    // the named junk-mail move stamp property.
                    junkStampProp.Item = junkEmailMoveStamp.ToString(CultureInfo.InvariantCulture);
                    extendedProperties.Add(junkStampProp);
                }
            }

            // Build the message item to create.
            MessageType message = new MessageType();
            message.MimeContent = new MimeContentType();
            // Only the first Length bytes of the internal buffer are encoded, because the buffer
            // can be larger than the mail it holds. The buffer is disposed as soon as the MIME
            // content is encoded.
            using (var mailBuffer = mail.GetMailBuffer())
            {
                message.MimeContent.Value = Convert.ToBase64String(mailBuffer.InternalBuffer, 0, mailBuffer.Length);
            }
            // Define the item class to specify the message type.
            message.ItemClass = "IPM.Note";
            message.IsRead = markAsRead;
            message.IsReadSpecified = true;
            if (extendedProperties.Count > 0)
            {
                message.ExtendedProperty = extendedProperties.ToArray();
            }

            //Add the message to the NonEmptyArrayofAllItemsType Item[] that will contain our CreateItem call
            createItemRequest.Items.Items = new ItemType[1] { message };

            // Send the CreateItem request and get the response.
            CreateItemResponseType createItemResponse = WrappedBinding.Item.CreateItem(createItemRequest);

            if (createItemResponse.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Success)
            {
                throw new Exception("EWSMailboxFolder :: AddMail(IMailboxMail mail, bool markAsRead) :: Failed ; \"" + createItemResponse.ResponseMessages.Items[0].MessageText + "\"");
            }
        }

        /// <summary>
        /// Creates a subfolder of this folder with the given display name and returns a wrapper for
        /// it. Throws with the server's message text on failure.
        /// </summary>
        public IMailboxFolder AddFolder(string folderName)
        {
            FolderType newFolder = new FolderType();
            newFolder.DisplayName = folderName;

            TargetFolderIdType parentFolderId = new TargetFolderIdType();
            parentFolderId.Item = _folder.FolderId;

            CreateFolderType createFolderRequest = new CreateFolderType();
            createFolderRequest.Folders = new BaseFolderType[] { newFolder };
            createFolderRequest.ParentFolderId = parentFolderId;

            var createFolderResponse = WrappedBinding.Item.CreateFolder(createFolderRequest);
            var responseMessage = createFolderResponse.ResponseMessages.Items[0] as FolderInfoResponseMessageType;

            if (responseMessage.ResponseClass == ResponseClassType.Success)
            {
                // The new folder wrapper shares the binding and takes its own reference on it.
                WrappedBinding.AddReference();
                IMailboxFolder ret = new EWSMailboxFolder(WrappedBinding, responseMessage.Folders[0]);
                // _subFolders is never assigned in this class, so wrappers are added to it only if
                // something sets it elsewhere. Without that, GetSubFolder always asks the server.
                if (_subFolders != null)
                {
                    _subFolders.Add(ret);
                }
                return ret;
            }

            throw new Exception("EWSMailboxFolder :: AddFolder :: Failed ; \"" + responseMessage.MessageText + "\"");
        }

        /// <summary>
        /// Looks up a direct child folder whose display name equals folderName, ignoring case:
        /// first among cached wrappers, then with a shallow FindFolder. Returns null when none
        /// matches; if several match, the first one the server returns is used.
        /// </summary>
        public IMailboxFolder GetSubFolder(string folderName)
        {
            // First look into what have already been given to user, maybe theyre in use.
            if (_subFolders != null)
            {
                foreach (IMailboxFolder folder in _subFolders)
                {
                    if (Functions.StringCompareIgnoreCase(folder.DisplayName, folderName))
                    {
                        return folder;
                    }
                }
            }

            FolderIdType[] folderIDs = new FolderIdType[1];
            folderIDs[0] = new FolderIdType();
            folderIDs[0].Id = _folder.FolderId.Id;

            // Create the search path to search for the subfolders with the requested name.
            PathToUnindexedFieldType parentFolderPath = new PathToUnindexedFieldType();
            parentFolderPath.FieldURI = UnindexedFieldURIType.folderParentFolderId;

            PathToUnindexedFieldType path = new PathToUnindexedFieldType();
            path.FieldURI = UnindexedFieldURIType.folderDisplayName;

            FolderResponseShapeType folderShape = new FolderResponseShapeType();
            folderShape.BaseShape = DefaultShapeNamesType.IdOnly;
            folderShape.AdditionalProperties = new BasePathToElementType[] { parentFolderPath, path };

            // Create the restriction to match the display name.
            // Create the path to the display name.
            PathToUnindexedFieldType displayNameProperty = new PathToUnindexedFieldType();
            displayNameProperty.FieldURI = UnindexedFieldURIType.folderDisplayName;

            // Create the constant to compare to the display name.
            ConstantValueType constantValue = new ConstantValueType();
            constantValue.Value = folderName;

            // Create the search expression (whether the display name equals the value, ignoring case).
            ContainsExpressionType displayNameRestriction = new ContainsExpressionType();
            displayNameRestriction.Constant = constantValue;
            displayNameRestriction.Item = displayNameProperty;
            displayNameRestriction.ContainmentComparison = ContainmentComparisonType.IgnoreCase;
            displayNameRestriction.ContainmentComparisonSpecified = true;
            // FullString with IgnoreCase makes this an exact, case-insensitive name match, not a
            // substring search.
            displayNameRestriction.ContainmentMode = ContainmentModeType.FullString;
            displayNameRestriction.ContainmentModeSpecified = true;

            // Define the restriction. 
            RestrictionType restriction = new RestrictionType();
            restriction.Item = displayNameRestriction;

            // Create the find folder request and set the folder properties as follows:
            //   - Shallow traversal to perform a search only in the parent folder. 
            //   - An array of FolderIdType containing this folder to indicate the search scope.
            //   - A FolderResponseShapeType to indicate which properties to return for any found folders.
            FindFolderType findFolderRequest = new FindFolderType();
            findFolderRequest.Traversal = FolderQueryTraversalType.Shallow;
            findFolderRequest.ParentFolderIds = folderIDs;
            findFolderRequest.FolderShape = folderShape;
            findFolderRequest.Restriction = restriction;

            // Send the FindFolder request and get the response.
            FindFolderResponseType findFolderResponse = WrappedBinding.Item.FindFolder(findFolderRequest);

            ResponseMessageType folderResponseMessage = findFolderResponse.ResponseMessages.Items[0];
            if (folderResponseMessage.ResponseClass == ResponseClassType.Success)
            {
                // A FindFolder request can apply to multiple folder defined by a FolderIdType in an array or a DistinguishedFolderIdType.  
                // In this case we only requested a single folder so we only need to get the first responseMessage (which we know will 
                // be a FindFolderResponseMessageType since we don't currently support other requests in bulk in this way.
                FindFolderResponseMessageType subFolderResponse =
                folderResponseMessage as FindFolderResponseMessageType;

                BaseFolderType[] resultFolders = subFolderResponse.RootFolder.Folders;

                // Each call that reaches the server creates a new wrapper and a new binding
                // reference, even for a folder returned before.
                if (resultFolders.Length > 0)
                {
                    WrappedBinding.AddReference();
                    var ret = new EWSMailboxFolder(WrappedBinding, resultFolders[0]);
                    if (_subFolders != null)
                    {
                        _subFolders.Add(ret);
                    }
                    return ret;
                }

                // No folder to return
                return null;
            }
            throw new Exception("EWSMailboxFolder :: GetSubFolder :: Failed ; \"" + folderResponseMessage.MessageText + "\"");
        }

        public string ParentFolderID
        {
            get
            {
                // Returns null when the folder was built without a parent id, for example if the
                // server did not return one.
                if (_folder == null || _folder.ParentFolderId == null)
                {
                    return null;
                }
                return _folder.ParentFolderId.Id;
            }
        }

        /// <summary>
        /// Lists summaries of all visible IPM.Note items in this folder: id, subject, sender,
        /// received time and attachment flag, without MIME content.
        /// </summary>
        public MailItemPrimitiveList GetMailItemPrimitives()
        {
            FolderIdType[] folderIDs = new FolderIdType[1];
            folderIDs[0] = new FolderIdType();
            folderIDs[0].Id = _folder.FolderId.Id;

            // create the PathToUnindexedFieldType for the item class to use in the restriction.
            PathToUnindexedFieldType path = new PathToUnindexedFieldType();
            path.FieldURI = UnindexedFieldURIType.itemItemClass;

            // Create the ConstantValueType for the item class that can be used in the Restriction type. 
            ConstantValueType constant = new ConstantValueType();
            constant.Value = "IPM.Note";

            // Create the FieldURIOrConstantType for the search.
            FieldURIOrConstantType constantValue = new FieldURIOrConstantType();
            constantValue.Item = constant;

            // Create the IsEqualTo search to add to the restriction.
            IsEqualToType equalTo = new IsEqualToType();
            equalTo.FieldURIOrConstant = constantValue;
            equalTo.Item = path;

            // Create the search expression to use in the restriction.
            SearchExpressionType equalType = equalTo;

            // Create the Restriction type to use in the FindItem method request.
            RestrictionType restrictionType = new RestrictionType();

            // Add the search expression to the restriction type. 
            restrictionType.Item = equalType;

            // Create a property type for the attributeHidden property
            PathToExtendedFieldType attributeHiddenProperty = new PathToExtendedFieldType();
            attributeHiddenProperty.PropertyTag = EWSMapiPropertyDefinitions.PidTagAttributeHidden;
            attributeHiddenProperty.PropertyType = MapiPropertyTypeType.Boolean;
            PathToUnindexedFieldType subjectProperty = new PathToUnindexedFieldType();
            subjectProperty.FieldURI = UnindexedFieldURIType.itemSubject;
            PathToUnindexedFieldType senderProperty = new PathToUnindexedFieldType();
            senderProperty.FieldURI = UnindexedFieldURIType.messageFrom;
            PathToExtendedFieldType attributeSenderSmtp = new PathToExtendedFieldType();
            attributeSenderSmtp.PropertyTag = EWSMapiPropertyDefinitions.PidTagSenderSmtpAddress;
            attributeSenderSmtp.PropertyType = MapiPropertyTypeType.String;
            PathToUnindexedFieldType receivedProperty = new PathToUnindexedFieldType();
            receivedProperty.FieldURI = UnindexedFieldURIType.itemDateTimeReceived;
            PathToUnindexedFieldType attachHasProperty = new PathToUnindexedFieldType();
            attachHasProperty.FieldURI = UnindexedFieldURIType.itemHasAttachments;

            // Create an ItemShape that includes the item id and the properties above.
            ItemResponseShapeType itemProperties = new ItemResponseShapeType();
            itemProperties.BaseShape = DefaultShapeNamesType.IdOnly;
            itemProperties.AdditionalProperties = new BasePathToElementType[] { attributeHiddenProperty, attributeSenderSmtp, subjectProperty, senderProperty, receivedProperty, attachHasProperty };
            itemProperties.IncludeMimeContent = false;
            itemProperties.IncludeMimeContentSpecified = false;

            // Create an indexed page item view to get no more than 40 items.
            IndexedPageViewType pagingState = new IndexedPageViewType();
            pagingState.BasePoint = IndexBasePointType.Beginning;
            pagingState.MaxEntriesReturned = 40;
            // Pages of 40 are requested.
            pagingState.MaxEntriesReturnedSpecified = true;

            // Build the findItem request.
            FindItemType findItemRequest = new FindItemType();
            findItemRequest.ItemShape = itemProperties;
            findItemRequest.ParentFolderIds = folderIDs;
            findItemRequest.Restriction = restrictionType;

            // Add the paging state to the request.
            findItemRequest.Item = pagingState;

            var mails = new MailItemPrimitiveList(40);
            FindItemResponseType findItemResponse = null;
            for (int offset = 0; true; offset += 40)
            {
                // Set the offset in the paging state and send the request.
                pagingState.Offset = offset;
                findItemResponse = WrappedBinding.Item.FindItem(findItemRequest);
                // A null or failed response breaks to the throws after the loop, which report the
                // first missing piece, so a partly read folder is never returned as complete.
                if (findItemResponse == null || findItemResponse.ResponseMessages == null ||
                    findItemResponse.ResponseMessages.Items == null ||
                    findItemResponse.ResponseMessages.Items.Length == 0 ||
                    findItemResponse.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Success)
                {
                    break;
                }
                // Only the first response is used because only one folder is being requested.

                // Caste the response as a FindItemResponseMessageType to get to the correct response message.
                FindItemResponseMessageType firstFindItemResponse =
                    findItemResponse.ResponseMessages.Items[0] as FindItemResponseMessageType;

                // The offset is not advanced on these continue paths, so the same page is
                // requested again.
                if (firstFindItemResponse == null)
                {
                    continue;
                }

                // Cast the RootFolderType.Item property as an ArrayOfRealItemsType, which contains the array of items returned in the response.
                FindItemParentType rootFolder = firstFindItemResponse.RootFolder;

                if (rootFolder == null)
                {
                    continue;
                }

                ArrayOfRealItemsType mailsInFolder = rootFolder.Item as ArrayOfRealItemsType;

                if (mailsInFolder != null && mailsInFolder.Items != null && mailsInFolder.Items.Length > 0)
                {
                    var length = mailsInFolder.Items.Length;
                    for (int i = 0; i != length; ++i)
                    {
                        MessageType item = mailsInFolder.Items[i] as MessageType;
                        if (item == null || item.ItemId == null || item.ItemId.Id == null)
                        {
                            continue;
                        }

                        bool fromCheck = true;

                        string realFrom = null;

                        if (item.ExtendedProperty != null && item.ExtendedProperty.Length != 0)
                        {
                            var etProp = Array.Find(item.ExtendedProperty,
                                ep => EWSHelperMethods.Compare(attributeHiddenProperty,
                                        ep.ExtendedFieldURI));
                            // Hidden items are left out of the list entirely.
                            if (etProp != null && Convert.ToBoolean(etProp.Item))
                            {
                                fromCheck = false;
                            }

                            if (fromCheck)
                            {
                                etProp = Array.Find(item.ExtendedProperty,
                                ep => EWSHelperMethods.Compare(attributeSenderSmtp,
                                        ep.ExtendedFieldURI));
                                if (etProp != null)
                                {
                                    // The sender's SMTP address property is preferred. When it is
                                    // missing or empty, the From display name is used, and "<>"
                                    // when that is missing too.
                                    realFrom = Convert.ToString(etProp.Item);
                                }
                            }
                        }

                        if (fromCheck)
                        {
                            if (String.IsNullOrEmpty(realFrom))
                            {
                                realFrom = item.From != null && item.From.Item != null && !String.IsNullOrEmpty(item.From.Item.Name)
                                    ? item.From.Item.Name
                                    : "<>";
                            }
                            mails.Add(new MailItemPrimitive(item.ItemId.Id,
                                        String.IsNullOrEmpty(item.Subject) ? "[NO SUBJECT]" : item.Subject,
                                        realFrom,
                                        item.DateTimeReceived,
                                        item.HasAttachments));
                        }
                    }
                }

                // Is this the last mail item in the folder?
                if (rootFolder.IncludesLastItemInRange)
                {
                    return mails;
                }
            }

            if (findItemResponse == null)
            {
                throw new Exception("EWSMailboxFolder :: GetMailItemPrimitives : Failed ; FindItemResponseType == null");
            }
            if (findItemResponse.ResponseMessages == null)
            {
                throw new Exception("EWSMailboxFolder :: GetMailItemPrimitives : Failed ; FindItemResponseType.ResponseMessages == null");
            }
            if (findItemResponse.ResponseMessages.Items == null)
            {
                throw new Exception("EWSMailboxFolder :: GetMailItemPrimitives : Failed ; FindItemResponseType.ResponseMessages.Items == null");
            }
            if (findItemResponse.ResponseMessages.Items.Length == 0)
            {
                throw new Exception("EWSMailboxFolder :: GetMailItemPrimitives : Failed ; FindItemResponseType.ResponseMessages.Items.Length == 0");
            }
            throw new Exception("EWSMailboxFolder :: GetMailItemPrimitives : Failed ; \"" + findItemResponse.ResponseMessages.Items[0].MessageText + "\"");
        }



        /// <summary>
        /// Picks up to maxMailCount visible IPM.Note messages for a new spam scan, optionally only
        /// unread or only ones without the internal-mail marker, and skips those whose rescan
        /// counter has reached maxRescanCount. The caller owns the returned list and the binding
        /// references held by its mails. isPublicFolder is not read here.
        /// </summary>
        public AutoDisposableList<IMailboxMail> GetMailsForRescan(bool onlyUnread, int maxMailCount, int maxRescanCount, bool isPublicFolder, bool onlyExternalEmails)
        {
            FolderIdType[] folderIDs = new FolderIdType[1];
            folderIDs[0] = new FolderIdType();
            folderIDs[0].Id = _folder.FolderId.Id;

            // create the PathToUnindexedFieldType for the item class to use in the restriction.
            PathToUnindexedFieldType path = new PathToUnindexedFieldType();
            path.FieldURI = UnindexedFieldURIType.itemItemClass;

            // Create the ConstantValueType for the item class that can be used in the Restriction type. 
            ConstantValueType constant = new ConstantValueType();
            constant.Value = "IPM.Note";

            // Create the FieldURIOrConstantType for the search.
            FieldURIOrConstantType constantValue = new FieldURIOrConstantType();
            constantValue.Item = constant;

            // Create the IsEqualTo search to add to the restriction.
            IsEqualToType equalTo = new IsEqualToType();
            equalTo.FieldURIOrConstant = constantValue;
            equalTo.Item = path;
            
            IsEqualToType equalToRead = null;
            if (onlyUnread)
            {
                PathToUnindexedFieldType pathToUnreadField = new PathToUnindexedFieldType();
                pathToUnreadField.FieldURI = UnindexedFieldURIType.messageIsRead;
                FieldURIOrConstantType constantUnread = new FieldURIOrConstantType();
                ConstantValueType cTypeUnread = new ConstantValueType();
                // The constant "0" compares messageIsRead against false, so only unread messages
                // match.
                cTypeUnread.Value = "0";
                constantUnread.Item = cTypeUnread;
                equalToRead = new IsEqualToType();
                equalToRead.FieldURIOrConstant = constantUnread;
                equalToRead.Item = pathToUnreadField;
            }

            // Create the search expression to use in the restriction.
            SearchExpressionType equalType = equalTo;

            // Create the Restriction type to use in the FindItem method request.
            RestrictionType restrictionType = new RestrictionType();

            // Add the search expression to the restriction type. 
            if (onlyUnread)
            {
                AndType andTest = new AndType();
                andTest.Items = new SearchExpressionType[] {equalType, equalToRead};
                restrictionType.Item = andTest;
            }
            else
            {
                restrictionType.Item = equalType;
            }

            // Create a property type for the rescanCountProperty
            PathToExtendedFieldType rescanCountProperty = new PathToExtendedFieldType();
            rescanCountProperty.PropertySetId = EWSMapiPropertyDefinitions.SEMNamespaceStr;
            rescanCountProperty.PropertyName = "http://www.pellalor.com/SEM/rescan/count";
            rescanCountProperty.PropertyType = MapiPropertyTypeType.Integer;

            // Create a property type for the attributeHidden property
            PathToExtendedFieldType attributeHiddenProperty = new PathToExtendedFieldType();
            attributeHiddenProperty.PropertyTag = EWSMapiPropertyDefinitions.PidTagAttributeHidden;
            attributeHiddenProperty.PropertyType = MapiPropertyTypeType.Boolean;
            
            PathToExtendedFieldType attributeSEMInternalProperty = new PathToExtendedFieldType();
            attributeSEMInternalProperty.PropertySetId = EWSMapiPropertyDefinitions.SEMNamespaceStr;
            attributeSEMInternalProperty.PropertyName = "SEMIsInternalEmail";
            attributeSEMInternalProperty.PropertyType = MapiPropertyTypeType.Boolean;
            
            // Create an ItemShape that includes the item id and the properties above.
            ItemResponseShapeType itemProperties = new ItemResponseShapeType();
            itemProperties.BaseShape = DefaultShapeNamesType.IdOnly;
            // The internal-mail marker is requested only when it is used as a filter; otherwise
            // the response stays smaller.
            if (onlyExternalEmails)
            {
                itemProperties.AdditionalProperties = new BasePathToElementType[] { rescanCountProperty, attributeHiddenProperty, attributeSEMInternalProperty };
            }
            else
            {
                itemProperties.AdditionalProperties = new BasePathToElementType[] { rescanCountProperty, attributeHiddenProperty };
            }

            // Create an indexed page item view to get no more than mailsPerCall items.
            int mailsPerCall = maxMailCount != Int32.MaxValue ? maxMailCount : 20;
            IndexedPageViewType pagingState = new IndexedPageViewType();
            pagingState.BasePoint = IndexBasePointType.Beginning;
            pagingState.MaxEntriesReturned = mailsPerCall;
            pagingState.MaxEntriesReturnedSpecified = true;

            // Build the findItem request.
            FindItemType findItemRequest = new FindItemType();
            findItemRequest.ItemShape = itemProperties;
            findItemRequest.ParentFolderIds = folderIDs;
            findItemRequest.Restriction = restrictionType;

            // Add the paging state to the request.
            findItemRequest.Item = pagingState;
            int offset = 0;
            AutoDisposableList<IMailboxMail> ret = new AutoDisposableList<IMailboxMail>(mailsPerCall);

            List<ItemChangeType> rescanChanges = new List<ItemChangeType>(mailsPerCall);

            FindItemResponseType findItemResponse = null;
            while (true)
            {
                // Set the offset in the paging state and send the request.
                pagingState.Offset = offset;
                findItemResponse = WrappedBinding.Item.FindItem(findItemRequest);
                if (findItemResponse.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Success)
                {
                    break;
                }
                // Only the first response is used because only one folder is being requested.

                // Caste the response as a FindItemResponseMessageType to get to the correct response message.
                FindItemResponseMessageType firstFindItemResponse = findItemResponse.ResponseMessages.Items[0] as FindItemResponseMessageType;

                // Cast the RootFolderType.Item property as an ArrayOfRealItemsType, which contains the array of items returned in the response.
                FindItemParentType rootFolder = firstFindItemResponse.RootFolder;
                ArrayOfRealItemsType mailsInFolder = rootFolder.Item as ArrayOfRealItemsType;

                if (mailsInFolder != null && mailsInFolder.Items != null && mailsInFolder.Items.Length > 0)
                {
                    int mailsInFolderLength = mailsInFolder.Items.Length;
                    if (mailsInFolderLength > 0)
                    {
                        List<BaseItemIdType> itemIds = new List<BaseItemIdType>(mailsInFolderLength);

                        for (int i = 0; i!= mailsInFolderLength; ++i )
                        {
                            ItemType item = mailsInFolder.Items[i];
                            bool isValidRescanItem = true;
                            // An item with no extended properties at all, meaning no counter, no
                            // hidden flag and no internal marker, is always taken for rescan.
                            if (item.ExtendedProperty != null && item.ExtendedProperty.Length != 0)
                            {
                                ExtendedPropertyType etProp = null;

                                if (onlyExternalEmails)
                                {
                                    etProp = Array.Find(item.ExtendedProperty,
                                        ep => EWSHelperMethods.Compare(attributeSEMInternalProperty,
                                                ep.ExtendedFieldURI));
                                    // With onlyExternalEmails, the mere presence of the
                                    // SEMIsInternalEmail property excludes the item, whatever its
                                    // boolean value; the continue skips the later checks and the
                                    // counter update.
                                    if(etProp != null)
                                    {
                                        isValidRescanItem = false;
                                        continue;
                                    }
                                }
                                
                                if (isValidRescanItem)
                                {
                                    etProp = Array.Find(item.ExtendedProperty,
                                                ep => EWSHelperMethods.Compare(attributeHiddenProperty,
                                                        ep.ExtendedFieldURI));
                                    if (etProp != null)
                                    {
                                        isValidRescanItem = !Convert.ToBoolean(etProp.Item);
                                    }
                                }

                                if (isValidRescanItem)
                                {
                                    etProp = Array.Find(item.ExtendedProperty,
                                                ep => EWSHelperMethods.Compare(rescanCountProperty,
                                                        ep.ExtendedFieldURI));
                                    if (etProp != null)
                                    {
                                        int currentCount;
                                        // An unparseable counter or one already at maxRescanCount
                                        // or above excludes the message. With maxRescanCount = 3,
                                        // a message whose counter is 2 is taken and rewritten as
                                        // 3, and is skipped next time.
                                        isValidRescanItem = Int32.TryParse(Convert.ToString(etProp.Item), out currentCount) &&
                                                            currentCount < maxRescanCount;
                                    }
                                }
                            }

                            if (isValidRescanItem)
                            {
                                ItemIdType nitem = new ItemIdType();
                                nitem.Id = item.ItemId.Id;

                                itemIds.Add(nitem);

                                // A message without a rescan counter starts at 1. If the stored
                                // value cannot be parsed, TryParse leaves newRescanCount at 0, so
                                // the counter is rewritten as 0 instead of being incremented.
                                int newRescanCount = 1;
                                if (item.ExtendedProperty != null)
                                {
                                    var etProp = Array.Find(item.ExtendedProperty,
                                        ep => EWSHelperMethods.Compare(rescanCountProperty,
                                                ep.ExtendedFieldURI));
                                    if (etProp != null)
                                    {
                                        if (Int32.TryParse(Convert.ToString(etProp.Item), out newRescanCount))
                                        {
                                            ++newRescanCount;
                                        }
                                    }
                                }

                                MessageType meTmp = new MessageType();
                                meTmp.ExtendedProperty = new ExtendedPropertyType[1];
                                meTmp.ExtendedProperty[0] = new ExtendedPropertyType();
                                meTmp.ExtendedProperty[0].ExtendedFieldURI = rescanCountProperty;
                                // Convert.ToString(int) formats with the current culture, unlike
                                // the InvariantCulture formatting used in AddMail.
                                meTmp.ExtendedProperty[0].Item = Convert.ToString(newRescanCount);

                                SetItemFieldType rescanCountSetType = new SetItemFieldType();
                                rescanCountSetType.Item = rescanCountProperty;
                                // The change item carries only the counter property, and its path
                                // must match rescanCountProperty so that the SetItemField writes
                                // that one named property.
                                rescanCountSetType.Item1 = meTmp;

                                ItemChangeType itemPropertyChangeSpamType = new ItemChangeType();
                                itemPropertyChangeSpamType.Item = item.ItemId;
                                itemPropertyChangeSpamType.Updates = new ItemChangeDescriptionType[] { rescanCountSetType };

                                rescanChanges.Add(itemPropertyChangeSpamType);

                                // The quota check counts both mails already fetched in earlier
                                // pages and ids picked in this page, so the GetItem below never
                                // asks for more than maxMailCount in total. If a GetItem for some
                                // ids fails, ret ends up smaller than the quota and paging
                                // continues.
                                if (ret.Count + itemIds.Count == maxMailCount)
                                {
                                    // Leaves only the per-item loop; the ids collected so far in
                                    // this page are still fetched below.
                                    break; // The mailresult loop
                                }
                            }
                        }

                        if (itemIds.Count > 0)
                        {
                            ItemResponseShapeType gitemProperties = new ItemResponseShapeType();

                            gitemProperties.BaseShape = DefaultShapeNamesType.AllProperties;
                            gitemProperties.IncludeMimeContent = true;
                            gitemProperties.IncludeMimeContentSpecified = true;

                            // Build the GetItem request.

                            // mailIds must have been populated.
                            GetItemType getItem = new GetItemType();
                            getItem.ItemIds = itemIds.ToArray();
                            getItem.ItemShape = gitemProperties;

                            // A batched GetItem can fail with an InvalidOperationException
                            // wrapping an IOException while reading the response. In that case
                            // every id of the page is fetched one by one, and ids that fail the
                            // same way are skipped so one bad message does not cancel the whole
                            // page. Any other exception is rethrown.
                            try
                            {
                                // Send the GetMail request and get the response.
                                GetItemResponseType getItemResponse = WrappedBinding.Item.GetItem(getItem);

                                foreach (ItemInfoResponseMessageType imr in
                                    getItemResponse.ResponseMessages.Items)
                                {
                                    if (imr.ResponseClass != ResponseClassType.Success || imr.Items == null ||
                                        imr.Items.Items.Length == 0)
                                    {
                                        continue;
                                    }

                                    MessageType mitem = imr.Items.Items[0] as MessageType;
                                    if (mitem != null)
                                    {
                                        // Every mail wrapper takes its own reference on the shared
                                        // binding; the AddReference must come before the wrapper
                                        // is created so that disposing the list releases exactly
                                        // one reference per mail.
                                        WrappedBinding.AddReference();
                                        // transfer ownership of WrappedBinding to ret
                                        ret.Add(new EWSMailboxMail(WrappedBinding, mitem));
                                    }
                                }
                            }
                            catch (InvalidOperationException ioe)
                            {
                                IOException innerIOE = ioe.InnerException as IOException;
                                if (innerIOE != null)
                                {
                                    // Here we are probably having an issue with that a mail currently is set to RTF format,
                                    // and the message bigger than 16k, not questioning any Microsoft KB info about its:
                                    // Works with Ex2010 SP2 in all cases.
                                    foreach (var item in itemIds)
                                    {
                                        getItem.ItemIds = new BaseItemIdType[1] { item };
                                        getItem.ItemShape = gitemProperties;

                                        try
                                        {
                                            // Send the GetMail request and get the response.
                                            GetItemResponseType getItemResponse = WrappedBinding.Item.GetItem(getItem);

                                            foreach (ItemInfoResponseMessageType imr in
                                                getItemResponse.ResponseMessages.Items)
                                            {
                                                if (imr.ResponseClass != ResponseClassType.Success ||
                                                    imr.Items == null ||
                                                    imr.Items.Items.Length == 0)
                                                {
                                                    continue;
                                                }

                                                MessageType mitem = imr.Items.Items[0] as MessageType;
                                                if (mitem != null)
                                                {
                                                    WrappedBinding.AddReference();
                                                    // transfer ownership of WrappedBinding to ret
                                                    ret.Add(new EWSMailboxMail(WrappedBinding, mitem));
                                                }
                                            }
                                        }
                                        catch (InvalidOperationException ioe2)
                                        {
                                            IOException innerIOE2 = ioe2.InnerException as IOException;
                                            if (innerIOE2 != null)
                                            {
                                                continue;
                                            }
                                            throw;
                                        }
                                    }
                                }
                                else
                                {
                                    throw;
                                }
                            }
                        }
                    }
                }

                // Is this the last mail item in the folder?
                if (rootFolder.IncludesLastItemInRange || ret.Count >= maxMailCount )
                {
                    // Finally save the ones that should be rescanned
                    if (rescanChanges.Count != 0)
                    {
                        // Build the UpdateItem request.
                        UpdateItemType update = new UpdateItemType();

                        // Define how conflicts are resolved.
                        update.ConflictResolution = ConflictResolutionType.AlwaysOverwrite;

                        // Define the response setting for the UpdateItem operation. 
                        update.MessageDisposition = MessageDispositionType.SaveOnly;
                        update.MessageDispositionSpecified = true;
                        // Identify the changes to make to the item.
                        update.ItemChanges = rescanChanges.ToArray();

                        // Send the UpdateItem request and get the response.
                        WrappedBinding.Item.UpdateItem(update);
                    }
                    return ret;
                }
                // Paging moves forward by the page size. The server is not asked to exclude items
                // already picked, so the next page starts right after the previous one.
                offset += mailsPerCall;
            }

            // Had some issue retrieving the mail
            throw new Exception("EWSMailboxFolder :: GetMailsForRescan : Failed ; \"" + findItemResponse.ResponseMessages.Items[0].MessageText + "\"");
        }



        /// <summary>
        /// Hard-deletes every visible IPM.Note in this folder received before now minus days.
        /// Matches are listed in pages of 20 and deleted in batches of up to 500 ids. A failed
        /// FindItem response breaks the loop and throws with the server's message text.
        /// </summary>
        public void DeleteMailsOlderThanDays(int days)
        {
            FolderIdType[] folderIDs = new FolderIdType[1];
            folderIDs[0] = new FolderIdType();
            folderIDs[0].Id = _folder.FolderId.Id;

            // create the PathToUnindexedFieldType for the item type to use in the restriction.
            PathToUnindexedFieldType path = new PathToUnindexedFieldType();
            path.FieldURI = UnindexedFieldURIType.itemItemClass;

            // Create the ConstantValueType for the item class that can be used in the Restriction type. 
            ConstantValueType constant = new ConstantValueType();
            constant.Value = "IPM.Note";

            // Create the FieldURIOrConstantType for the search.
            FieldURIOrConstantType constantValue = new FieldURIOrConstantType();
            constantValue.Item = constant;

            // Create the IsEqualTo search to add to the restriction.
            IsEqualToType equalTo = new IsEqualToType();
            equalTo.FieldURIOrConstant = constantValue;
            equalTo.Item = path;



            // create the PathToUnindexedFieldType for the received to use in the restriction.
            PathToUnindexedFieldType dtPath = new PathToUnindexedFieldType();
            dtPath.FieldURI = UnindexedFieldURIType.itemDateTimeReceived;

            // Translate the cut-off date to a ConstantValueType that can be used in the Restriction type. 
            ConstantValueType dtConstant = new ConstantValueType();
            // The cut-off is days before now in UTC, serialized as an xs:dateTime such as the one
            // shown; with days = 30 the restriction keeps only items received more than 30 days
            // ago. A negative days value moves the cut-off into the future.
            dtConstant.Value = XmlConvert.ToString(DateTime.UtcNow.AddDays(days * -1), XmlDateTimeSerializationMode.Utc); // 2009-02-06T04:22:21Z

            // Create the FieldURIOrConstantType for the search.
            FieldURIOrConstantType dtConstantValue = new FieldURIOrConstantType();
            dtConstantValue.Item = dtConstant;

            // Create the IsLessThan search to add to the restriction.
            IsLessThanType lessThan = new IsLessThanType();
            lessThan.FieldURIOrConstant = dtConstantValue;
            lessThan.Item = dtPath;



            // Create a property type for the attributeHidden property
            PathToExtendedFieldType attributeHiddenProperty = new PathToExtendedFieldType();
            attributeHiddenProperty.PropertyTag = EWSMapiPropertyDefinitions.PidTagAttributeHidden;
            attributeHiddenProperty.PropertyType = MapiPropertyTypeType.Boolean;
            
            // Create the AndType to add our two previous criterias.
            AndType complexAndCriteria = new AndType();
            // Both conditions must hold: the item class is exactly IPM.Note and it was received
            // strictly before the cut-off.
            complexAndCriteria.Items = new SearchExpressionType[] { equalTo, lessThan };

            // Create the Restriction type to use in the FindItem method request.
            RestrictionType restrictionType = new RestrictionType();

            restrictionType.Item = complexAndCriteria;



            // Create an ItemShape that includes the item id and the attributeHidden property.
            ItemResponseShapeType itemProperties = new ItemResponseShapeType();
            itemProperties.BaseShape = DefaultShapeNamesType.IdOnly;

            itemProperties.AdditionalProperties = new BasePathToElementType[] { attributeHiddenProperty };

            // Create an indexed page item view to get no more than 20 items.
            IndexedPageViewType pagingState = new IndexedPageViewType();
            pagingState.BasePoint = IndexBasePointType.Beginning;
            pagingState.MaxEntriesReturned = 20;
            pagingState.MaxEntriesReturnedSpecified = true;

            // Build the findItem request.
            FindItemType findItemRequest = new FindItemType();
            findItemRequest.ItemShape = itemProperties;
            findItemRequest.ParentFolderIds = folderIDs;
            findItemRequest.Restriction = restrictionType;

            // Add the paging state to the request.
            findItemRequest.Item = pagingState;
            int offset = 0;
            List<ItemIdType> deleteItemIds = new List<ItemIdType>(20);
            FindItemResponseType findItemResponse = null;
            while (true)
            {
                // Set the offset in the paging state and send the request.
                pagingState.Offset = offset;
                findItemResponse = WrappedBinding.Item.FindItem(findItemRequest);

                if (findItemResponse.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Success)
                {
                    break;
                }

                // Caste the response as a FindItemResponseMessageType to get to the correct response message.
                FindItemResponseMessageType firstFindItemResponse = findItemResponse.ResponseMessages.Items[0] as FindItemResponseMessageType;

                // Cast the RootFolderType.Item property as an ArrayOfRealItemsType, which contains the array of items returned in the response.
                FindItemParentType rootFolder = firstFindItemResponse.RootFolder;
                ArrayOfRealItemsType mailsInFolder = rootFolder.Item as ArrayOfRealItemsType;

                if (mailsInFolder != null && mailsInFolder.Items != null && mailsInFolder.Items.Length > 0)
                {
                    foreach (ItemType item in mailsInFolder.Items)
                    {
                        bool addToDelete = false;

                        // Items that come back without the hidden property are treated as visible
                        // and are deleted.
                        if (item.ExtendedProperty == null || item.ExtendedProperty.Length == 0)
                        {
                            addToDelete = true;
                        }
                        else
                        {
                            foreach (ExtendedPropertyType etp in item.ExtendedProperty)
                            {
                                // The hidden flag is matched here by property tag alone,
                                // case-insensitively, not through EWSHelperMethods.Compare as the
                                // other methods do; the first matching tag decides and stops the
                                // scan.
                                if (attributeHiddenProperty.PropertyTag.Equals(etp.ExtendedFieldURI.PropertyTag,
                                                                                StringComparison.
                                                                                    InvariantCultureIgnoreCase))
                                {
                                    addToDelete = !Convert.ToBoolean(etp.Item);
                                    break;
                                }
                            }
                        }

                        if (addToDelete)
                        {
                            deleteItemIds.Add(item.ItemId);
                        }
                    }
                }

                // Is this the last mail item in the folder?
                if (rootFolder.IncludesLastItemInRange || deleteItemIds.Count >= 500) // 500 is set to save IIS resourses and ~150k ram
                {
                    // Yes, delete
                    // Build the delete request.
                    int deletedCount = 0;
                    if (deleteItemIds.Count > 0)
                    {
                        DeleteItemType deleteItem = new DeleteItemType();

                        // This array is replaced two lines below by ToArray, so only the later
                        // assignment reaches the request.
                        deleteItem.ItemIds = new BaseItemIdType[deleteItemIds.Count];
                        // HardDelete removes the items permanently instead of moving them to
                        // Deleted Items, so purged messages are not recoverable through the
                        // client.
                        deleteItem.DeleteType = DisposalType.HardDelete;

                        deleteItem.ItemIds = deleteItemIds.ToArray();
                        
                        DeleteItemResponseType deleteItemResponse = WrappedBinding.Item.DeleteItem(deleteItem);
                        foreach (ResponseMessageType deleteResponseMessage in deleteItemResponse.ResponseMessages.Items)
                        {
                            if (deleteResponseMessage.ResponseClass == ResponseClassType.Success)
                            {
                                deletedCount++;
                            }
                        }
                    }
                    if (rootFolder.IncludesLastItemInRange)
                    {
                        return;
                    }
                    // The deleted items no longer occupy positions, so the offset moves back by
                    // their count and continues after the items that remain.
                    offset -= deletedCount;
                    deleteItemIds.Clear();
                }
                // Deletion only happens once 500 ids are gathered or the range ends, so between
                // two delete batches the offset keeps advancing over still-present items; after a
                // batch is deleted the offset is moved back by the number of deleted items.
                offset += 20;
            }
            throw new Exception("EWSMailboxFolder :: GetMailsOlderThanDays : Failed ; \"" + findItemResponse.ResponseMessages.Items[0].MessageText + "\"");
        }

        public void EmptyFolder()
        {
            // Passing -100 moves the cut-off 100 days into the future (UtcNow.AddDays(100)), so
            // every hard-deletable message received before then matches and the folder is emptied
            // of visible IPM.Note items.
            DeleteMailsOlderThanDays(-100);
        }
    }
}
