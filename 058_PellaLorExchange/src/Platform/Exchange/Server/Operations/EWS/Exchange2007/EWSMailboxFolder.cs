/*
 * Represents one mailbox folder reached through an Exchange Web Services binding, letting callers
 * count, list, add, rescan and purge its IPM_Note messages and find or create subfolders. Every
 * server call goes through the binding the base class exposes as WrappedBinding, and before a new
 * folder or mail wrapper is built on that binding, AddReference is called so each wrapper holds
 * its own reference. The listing methods share one pattern: a FindItem request restricted to the
 * IPM_Note item class, with an IdOnly shape plus a few extended properties, is read in indexed
 * pages from the beginning, and the offset advances until the server reports
 * IncludesLastItemInRange. Items whose hidden attribute is true are skipped. A non-success
 * response in those page loops ends the loop and raises an Exception carrying the server's
 * MessageText.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Datatypes.Collections;
using PellaLor.Common.Net.Mail;
using PellaLor.Exchange.Ex2007WebServices;

namespace PellaLor.Exchange.Platform.Exchange.Server.Operations.EWS.Exchange2007
{
    /// <summary>
    /// Keeps the folder description the server returned; only its FolderId, DisplayName and
    /// ParentFolderId are read here. The base class receives the folder's Id string and exposes the
    /// shared binding as WrappedBinding.
    /// </summary>
    internal sealed class EWSMailboxFolder : EWSMailboxItem, IMailboxFolder
    {
        /// <summary>
        /// The folder as delivered by FindFolder or CreateFolder. Its FolderId is the parent for
        /// every item query and the target for created items and folders, and the field is never
        /// replaced after construction.
        /// </summary>
        private readonly BaseFolderType _folder;
        /// <summary>
        /// Cache of subfolder wrappers that GetSubFolder checks before any server call and that
        /// AddFolder and GetSubFolder extend. Every access tests it for null first; while it is
        /// null, no caching happens and each lookup goes to the server.
        /// </summary>
        private readonly List<IMailboxFolder> _subFolders;

        /// <summary>
        /// The call sites in this class take a reference on wrappedBinding with AddReference just
        /// before constructing. folder and folder.FolderId must be non-null, because the Id is read
        /// for the base call before the field is assigned.
        /// </summary>
        internal EWSMailboxFolder(ReferenceCountedObject<ExchangeServiceBinding> wrappedBinding, BaseFolderType folder)
            : base(wrappedBinding, folder.FolderId.Id)
        {
            // Stored as given, so later reads of DisplayName and ParentFolderID reflect only what
            // this description carried when it was loaded.
            _folder = folder;
        }

        #region IMailboxFolder Members

        /// <summary>
        /// Returns the name captured when the folder was loaded and does not refresh it from the
        /// server. GetSubFolder's cache lookup compares against this value.
        /// </summary>
        public string DisplayName
        {
            get { return _folder.DisplayName; }
        }

        /// <summary>
        /// Each read sends fresh FindItem calls, so the count is computed on the server every time
        /// and costs one round trip per 50 messages.
        /// </summary>
        public uint MailItemCount
        {
            get
            {
                // The request is built once; only the page offset changes between calls in the
                // loop below.
                FindItemType request = new FindItemType();

                FolderIdType[] parentFolderIDs = new FolderIdType[1];
                parentFolderIDs[0] = new FolderIdType();
                parentFolderIDs[0].Id = _folder.FolderId.Id;
                request.ParentFolderIds = parentFolderIDs;

                // The item-class path and the constant below form an exact-equality test on
                // ItemClass, so items of any other class in the folder are not counted.
                PathToUnindexedFieldType itemClassPathToUnindexedField = new PathToUnindexedFieldType();
                itemClassPathToUnindexedField.FieldURI = UnindexedFieldURIType.itemItemClass;

                ConstantValueType itemClassConstantValueType = new ConstantValueType()
                {
                    Value = CMAPIViewMessageType.IPM_Note
                };

                FieldURIOrConstantType itemClassFieldURIOrConstantType = new FieldURIOrConstantType()
                {
                    Item = itemClassConstantValueType
                };

                // IsEqualTo pairs the field path (Item) with the constant (FieldURIOrConstant);
                // the same construction appears in each listing method of this class.
                IsEqualToType itemClassIsEqualToType = new IsEqualToType()
                {
                    FieldURIOrConstant = itemClassFieldURIOrConstantType,
                    Item = itemClassPathToUnindexedField
                };

                SearchExpressionType itemClassSearchExpression = itemClassIsEqualToType;

                RestrictionType restriction = new RestrictionType()
                {
                    Item = itemClassSearchExpression
                };
                request.Restriction = restriction;

                // Requesting the hidden attribute as an extra property lets the loop tell hidden
                // messages apart without fetching whole items.
                PathToExtendedFieldType attributeHiddenProperty = new PathToExtendedFieldType()
                {
                    PropertyTag = EWSMapiPropertyDefinitions.PidTagAttributeHidden,
                    PropertyType = MapiPropertyTypeType.Boolean
                };

                ItemResponseShapeType itemShape = new ItemResponseShapeType()
                {
                    BaseShape = DefaultShapeNamesType.IdOnly,
                    AdditionalProperties = new BasePathToElementType[] { attributeHiddenProperty }
                };

                request.ItemShape = itemShape;

                // Pages of 50 items counted from the beginning; the loop changes only Offset on
                // this object, which the request keeps referencing.
                IndexedPageViewType indexedPageView = new IndexedPageViewType();
                indexedPageView.BasePoint = IndexBasePointType.Beginning;
                indexedPageView.MaxEntriesReturned = 50;
                indexedPageView.MaxEntriesReturnedSpecified = true;
                request.Item = indexedPageView;

                uint mailCount = 0;
                int offset = 0;
                // Must equal MaxEntriesReturned above, or consecutive pages would overlap or leave
                // gaps.
                const int indexStep = 50;

                FindItemResponseType response;
                while (true)
                {
                    indexedPageView.Offset = offset;
                    // The same request object is sent each time, carrying the updated offset
                    // through the shared page view.
                    response = WrappedBinding.Item.FindItem(request);

                    // Only the first response message is inspected because the request names a
                    // single parent folder. A failed page leaves the loop and raises an error with
                    // that message's text.
                    if (response.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Success)
                    {
                        break;
                    }

                    // After a successful first message the cast to a find result is assumed;
                    // RootFolder holds both the page of items and the last-page flag.
                    FindItemParentType rootFolder = ((FindItemResponseMessageType)response.ResponseMessages.Items[0]).RootFolder;
                    // An empty page has no item array, so nothing is counted, but the last-page
                    // flag is still checked below.
                    ArrayOfRealItemsType ai = (rootFolder.Item as ArrayOfRealItemsType);
                    if (ai != null && ai.Items != null && ai.Items.Length != 0)
                    {
                        int itemsCount = ai.Items.Length;

                        for (int i = 0; i != itemsCount; ++i)
                        {
                            ItemType info = ai.Items[i];

                            // An item returned without extended properties did not carry the
                            // hidden attribute, so it counts as visible.
                            if (info.ExtendedProperty == null || info.ExtendedProperty.Length == 0)
                            {
                                ++mailCount;
                                continue;
                            }

                            // Example: on a page of 50 where 3 items carry the hidden attribute
                            // set to true and the rest have it false or missing, the count grows
                            // by 47.
                            ExtendedPropertyType extendedProperty = Array.Find(info.ExtendedProperty,
                                ep => EWSHelperMethods.Compare(attributeHiddenProperty, ep.ExtendedFieldURI));

                            // Convert.ToBoolean parses the property's string value such as "true"
                            // or "false"; an item where no matching property is found is also
                            // counted.
                            if (extendedProperty == null || !Convert.ToBoolean(extendedProperty.Item))
                            {
                                ++mailCount;
                            }
                        }
                    }

                    // The flag ends the count. Example: 120 matching items are read at offsets 0,
                    // 50 and 100, where the third page returns 20 items and sets the flag.
                    if (rootFolder.IncludesLastItemInRange)
                    {
                        return mailCount;
                    }

                    offset += indexStep;
                }

                // Reached only through the break above, so response holds the failing page.
                string error = "EWSMailboxFolder :: GetMailsForRescan : Failed ; \"" + response.ResponseMessages.Items[0].MessageText + "\"";
                throw new Exception(error);
            }
        }

        /// <summary>
        /// Stores a full MIME message as a new item in this folder without sending it. markAsRead
        /// sets both IsRead and the read flag bit. setBypassSCL adds the spam and phishing
        /// confidence properties, and only within that branch does junkEmailMoveStampDefined add
        /// the junk-mail move stamp with the value junkEmailMoveStamp. Throws when the server
        /// reports failure.
        /// </summary>
        public void AddMail(IMail mail, bool markAsRead, bool setBypassSCL,
            int junkEmailMoveStamp, bool junkEmailMoveStampDefined)
        {
            CreateItemType createItem = new CreateItemType();
            // SaveOnly makes CreateItem store the message in SavedItemFolderId instead of
            // submitting it for delivery.
            createItem.MessageDisposition = MessageDispositionType.SaveOnly;
            createItem.MessageDispositionSpecified = true;

            createItem.SavedItemFolderId = new TargetFolderIdType();
            // The target is this folder's own FolderId object, so the new item lands here.
            createItem.SavedItemFolderId.Item = _folder.FolderId;

            createItem.Items = new NonEmptyArrayOfAllItemsType();

            // A capacity of 4 covers the largest set: message flags, SCL, PCL and the move stamp.
            List<ExtendedPropertyType> extendedProperties = new List<ExtendedPropertyType>(4);

            // The flags combine the submit bit with the read bit when markAsRead is true. The
            // value is sent as invariant-culture decimal text because extended property values
            // travel as strings.
            int value = (int)CMAPIMFStates.MSGFLAG_SUBMIT;
            value |= (markAsRead ? (int)CMAPIMFStates.MSGFLAG_READ : 0);

            PathToExtendedFieldType flagProperty = new PathToExtendedFieldType()
            {
                PropertyTag = EWSMapiPropertyDefinitions.PidTagMessageFlags,
                PropertyType = MapiPropertyTypeType.Integer
            };

            ExtendedPropertyType propertyFlag = new ExtendedPropertyType()
            {
                ExtendedFieldURI = flagProperty,
                Item = value.ToString(CultureInfo.InvariantCulture)
            };
            extendedProperties.Add(propertyFlag);

            // With setBypassSCL false, none of the three filter properties are written, so
            // junkEmailMoveStamp is ignored as well.
            if (setBypassSCL)
            {
                // SCL

                PathToExtendedFieldType SCLProperty = new PathToExtendedFieldType()
                {
                    PropertyTag = EWSMapiPropertyDefinitions.PidTagContentFilterSpamConfidenceLevel,
                    PropertyType = MapiPropertyTypeType.Integer
                };

                ExtendedPropertyType propertySCL = new ExtendedPropertyType()
                {
                    ExtendedFieldURI = SCLProperty,
                    Item = EWSMapiPropertyDefinitions.NO_SPAM_SCL_VALUE
                };

                extendedProperties.Add(propertySCL);

                // PCL

                PathToExtendedFieldType PCLProperty = new PathToExtendedFieldType()
                {
                    PropertyTag = EWSMapiPropertyDefinitions.PidTagContentFilterPhishingConfidenceLevel,
                    PropertyType = MapiPropertyTypeType.Integer
                };

                ExtendedPropertyType propertyPCL = new ExtendedPropertyType()
                {
                    ExtendedFieldURI = PCLProperty,
                    Item = EWSMapiPropertyDefinitions.NO_PHISHING_PCL_VALUE
                };

                extendedProperties.Add(propertyPCL);

                // JunkEmailMoveStamp

                if (junkEmailMoveStampDefined)
                {
                    // The move stamp is a named property in the public strings property set,
                    // addressed by its name rather than by a tag.
                    PathToExtendedFieldType JunkEmailMoveStampProperty = new PathToExtendedFieldType()
                    {
                        PropertySetId = EWSMapiPropertyDefinitions.PS_PUBLIC_STRINGS_NAMESPACE_STR,
                        PropertyName = "http://schemas.microsoft.com/exchange/junkemailmovestamp",
                        PropertyType = MapiPropertyTypeType.Integer
                    };

                    ExtendedPropertyType propertyJunkEmailMoveStamp = new ExtendedPropertyType()
                    {
                        ExtendedFieldURI = JunkEmailMoveStampProperty,
                        Item = junkEmailMoveStamp.ToString(CultureInfo.InvariantCulture),
                    };

                    extendedProperties.Add(propertyJunkEmailMoveStamp);
                }
            }

            // The server builds the item from the MIME content, so headers, body and attachments
            // come from the mail buffer rather than from separate fields.
            MessageType message = new MessageType();
            message.MimeContent = new MimeContentType();
            // The buffer is disposed when the block ends, so encoding happens inside it. Only the
            // first Length bytes are encoded, since InternalBuffer can be larger than the content.
            using (IASCIIStringBuffer mailBufferOBJ = mail.GetMailBuffer())
            {
                message.MimeContent.Value = Convert.ToBase64String(
                    mailBufferOBJ.InternalBuffer, 0, mailBufferOBJ.Length);
            }
            // ItemClass is set to IPM_Note so the stored message matches the restriction used by
            // MailItemCount, GetMailItemPrimitives, GetMailsForRescan and
            // DeleteMailsOlderThanDays.
            message.ItemClass = CMAPIViewMessageType.IPM_Note;
            message.IsRead = markAsRead;
            message.IsReadSpecified = true;

            if (extendedProperties.Count != 0)
            {
                message.ExtendedProperty = extendedProperties.ToArray();
            }

            createItem.Items.Items = new ItemType[] { message };

            // One item per request, so the first response message carries its outcome.
            CreateItemResponseType response = WrappedBinding.Item.CreateItem(createItem);
            if (response.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Success)
            {
                string error = "EWSMailboxFolder :: AddMail(IMailboxMail mail, bool markAsRead) :: Failed ; \"" +
                    response.ResponseMessages.Items[0].MessageText + "\"";
                throw new Exception(error);
            }
        }

        /// <summary>
        /// Creates a subfolder named folderName directly under this folder and returns a wrapper
        /// built from the folder description the server sent back. Throws with the server's message
        /// text when creation fails; no reference is taken on that path.
        /// </summary>
        public IMailboxFolder AddFolder(string folderName)
        {
            FolderType folderToCreate = new FolderType();
            folderToCreate.DisplayName = folderName;

            TargetFolderIdType parent = new TargetFolderIdType();
            // The parent is this folder's FolderId object, which places the new folder one level
            // below it.
            parent.Item = _folder.FolderId;

            CreateFolderType request = new CreateFolderType();
            request.Folders = new BaseFolderType[] { folderToCreate };
            request.ParentFolderId = parent;

            CreateFolderResponseType response = WrappedBinding.Item.CreateFolder(request);
            // The outcome for the single requested folder is in the first response message, cast
            // to the folder-info type so its Folders array can be read.
            FolderInfoResponseMessageType folderResponse = (response.ResponseMessages.Items[0] as FolderInfoResponseMessageType);
            if (folderResponse.ResponseClass == ResponseClassType.Success)
            {
                // The new wrapper shares the binding, so one reference is added before it is
                // constructed.
                WrappedBinding.AddReference();
                IMailboxFolder mailboxFolder = new EWSMailboxFolder(WrappedBinding, folderResponse.Folders[0]);
                if (_subFolders != null)
                {
                    _subFolders.Add(mailboxFolder);
                }
                return mailboxFolder;
            }

            string error = "EWSMailboxFolder :: AddFolder :: Failed ; \"" + folderResponse.MessageText + "\"";
            throw new Exception(error);
        }

        /// <summary>
        /// Finds the direct child of this folder whose display name equals folderName, ignoring
        /// case. The cache is checked first; otherwise a shallow FindFolder asks the server and the
        /// first folder returned is wrapped. Returns null when nothing matches and throws on a
        /// failed response.
        /// </summary>
        public IMailboxFolder GetSubFolder(string folderName)
        {
            if (_subFolders != null)
            {
                foreach (IMailboxFolder subFolder in _subFolders)
                {
                    // A cached wrapper whose name passes this comparison is returned without any
                    // server call.
                    if (Functions.StringCompareIgnoreCase(subFolder.DisplayName, folderName))
                    {
                        return subFolder;
                    }
                }
            }

            FindFolderType folderQuery = new FindFolderType();
            // Shallow traversal limits the search to immediate children, so a folder with the same
            // name deeper in the tree is not returned.
            folderQuery.Traversal = FolderQueryTraversalType.Shallow;

            FolderIdType[] parentFolderIDs = new FolderIdType[1];
            parentFolderIDs[0] = new FolderIdType();
            parentFolderIDs[0].Id = _folder.FolderId.Id;
            folderQuery.ParentFolderIds = parentFolderIDs;

            PathToUnindexedFieldType parentFolderIdPath = new PathToUnindexedFieldType();
            parentFolderIdPath.FieldURI = UnindexedFieldURIType.folderParentFolderId;

            PathToUnindexedFieldType displayNamePath = new PathToUnindexedFieldType();
            displayNamePath.FieldURI = UnindexedFieldURIType.folderDisplayName;

            // The shape adds the parent id and display name so that the new wrapper's DisplayName
            // and ParentFolderID have values to return.
            FolderResponseShapeType folderResponseShape = new FolderResponseShapeType();
            folderResponseShape.BaseShape = DefaultShapeNamesType.IdOnly;
            folderResponseShape.AdditionalProperties = new BasePathToElementType[]
            {
                parentFolderIdPath,
                displayNamePath
            };
            folderQuery.FolderShape = folderResponseShape;

            // RESTRICTION: SUB FOLDER / REQUIRED FOLDERNAME.

            PathToUnindexedFieldType folderNamePathToUnindexedField = new PathToUnindexedFieldType();
            folderNamePathToUnindexedField.FieldURI = UnindexedFieldURIType.folderDisplayName;


            ConstantValueType folderNameConstantValueType = new ConstantValueType()
            {
                Value = folderName
            };

            // FullString with IgnoreCase turns Contains into a case-insensitive equality test:
            // "Archive" matches a folder named "archive" but not one named "Old Archive".
            ContainsExpressionType folderNameContainsExpressionType = new ContainsExpressionType()
            {
                Constant = folderNameConstantValueType,
                Item = folderNamePathToUnindexedField,
                ContainmentComparison = ContainmentComparisonType.IgnoreCase,
                ContainmentComparisonSpecified = true,
                ContainmentMode = ContainmentModeType.FullString,
                ContainmentModeSpecified = true
            };

            RestrictionType restriction = new RestrictionType()
            {
                Item = folderNameContainsExpressionType
            };

            folderQuery.Restriction = restriction;

            FindFolderType request = folderQuery;
            // Only the first response message is read, matching the single parent folder in the
            // query.
            FindFolderResponseType response = WrappedBinding.Item.FindFolder(request);
            ResponseMessageType folderResponse = response.ResponseMessages.Items[0];

            if (folderResponse.ResponseClass == ResponseClassType.Success)
            {
                // When several folders match, only the first one returned is used.
                BaseFolderType[] folders = (folderResponse as FindFolderResponseMessageType).RootFolder.Folders;
                if (folders.Length != 0)
                {
                    // As in AddFolder, the reference is taken only when a wrapper is actually
                    // built; the null and failure paths take none.
                    WrappedBinding.AddReference();
                    EWSMailboxFolder subFolder = new EWSMailboxFolder(WrappedBinding, folders[0]);
                    if (_subFolders != null)
                    {
                        _subFolders.Add(subFolder);
                    }

                    return subFolder;
                }
                return null;
            }

            string error = "EWSMailboxFolder :: GetSubFolder :: Failed ; \"" + folderResponse.MessageText + "\"";
            throw new Exception(error);
        }

        /// <summary>
        /// Returns null when the loaded folder description carried no parent id; otherwise it
        /// returns the id string as received.
        /// </summary>
        public string ParentFolderID
        {
            get
            {
                if (_folder == null || _folder.ParentFolderId == null)
                {
                    return null;
                }

                return _folder.ParentFolderId.Id;
            }
        }

        #endregion

        #region EWSMailboxItem Members

        #region GetMailItemPrimitives

        /// <summary>
        /// Lists every visible IPM_Note message in the folder as a light record of id, subject,
        /// sender, received time and attachment flag, without downloading bodies. Reads pages of 40
        /// until the server marks the last page. Throws a descriptive Exception when a response is
        /// missing or failed.
        /// </summary>
        public MailItemPrimitiveList GetMailItemPrimitives()
        {

            FindItemType request = new FindItemType();

            FolderIdType[] parentFolderIDs = new FolderIdType[1];
            parentFolderIDs[0] = new FolderIdType();
            parentFolderIDs[0].Id = _folder.FolderId.Id;
            request.ParentFolderIds = parentFolderIDs;



            PathToUnindexedFieldType itemClassPathToUnindexedField = new PathToUnindexedFieldType();
            itemClassPathToUnindexedField.FieldURI = UnindexedFieldURIType.itemItemClass;

            ConstantValueType itemClassConstantValueType = new ConstantValueType()
            {
                Value = CMAPIViewMessageType.IPM_Note
            };

            FieldURIOrConstantType itemClassFieldURIOrConstantType = new FieldURIOrConstantType()
            {
                Item = itemClassConstantValueType
            };

            IsEqualToType itemClassIsEqualToType = new IsEqualToType()
            {
                FieldURIOrConstant = itemClassFieldURIOrConstantType,
                Item = itemClassPathToUnindexedField
            };

            SearchExpressionType itemClassSearchExpression = itemClassIsEqualToType;


            RestrictionType restriction = new RestrictionType()
            {
                Item = itemClassSearchExpression
            };
            request.Restriction = restriction;

            // Of the extra properties requested below, the hidden attribute only filters, and the
            // others fill the record fields.
            PathToExtendedFieldType attributeHiddenProperty = new PathToExtendedFieldType()
            {
                PropertyTag = EWSMapiPropertyDefinitions.PidTagAttributeHidden,
                PropertyType = MapiPropertyTypeType.Boolean
            };

            PathToUnindexedFieldType itemSubjectProperty = new PathToUnindexedFieldType()
            {
                FieldURI = UnindexedFieldURIType.itemSubject
            };

            PathToUnindexedFieldType messageFromProperty = new PathToUnindexedFieldType()
            {
                FieldURI = UnindexedFieldURIType.messageFrom
            };

            // The SMTP sender address is an extended property fetched by tag; it is preferred over
            // the From mailbox name when both are present.
            PathToExtendedFieldType attributeSenderSmtp = new PathToExtendedFieldType()
            {
                PropertyTag = EWSMapiPropertyDefinitions.PidTagSenderSmtpAddress,
                PropertyType = MapiPropertyTypeType.String
            };

            PathToUnindexedFieldType itemDateTimeReceivedProperty = new PathToUnindexedFieldType()
            {
                FieldURI = UnindexedFieldURIType.itemDateTimeReceived
            };

            PathToUnindexedFieldType itemHasAttachmentsProperty = new PathToUnindexedFieldType()
            {
                FieldURI = UnindexedFieldURIType.itemHasAttachments
            };

            // With IncludeMimeContentSpecified false, the serializer leaves the MIME flag out of
            // the request, so only the listed properties come back.
            ItemResponseShapeType itemShape = new ItemResponseShapeType()
            {
                BaseShape = DefaultShapeNamesType.IdOnly,
                AdditionalProperties = new BasePathToElementType[] 
                { 
                    attributeHiddenProperty, 
                    attributeSenderSmtp,
                    itemSubjectProperty,
                    messageFromProperty,
                    itemDateTimeReceivedProperty,
                    itemHasAttachmentsProperty
                },
                IncludeMimeContent = false,
                IncludeMimeContentSpecified = false
            };

            request.ItemShape = itemShape;


            // Pages of 40, matching indexStep and the initial list capacity below.
            IndexedPageViewType indexedPageView = new IndexedPageViewType();
            indexedPageView.BasePoint = IndexBasePointType.Beginning;
            indexedPageView.MaxEntriesReturned = 40;
            indexedPageView.MaxEntriesReturnedSpecified = true;
            request.Item = indexedPageView;

            MailItemPrimitiveList retList = new MailItemPrimitiveList(40);
            int offset = 0;
            const int indexStep = 40;

            FindItemResponseType response = null;
            while (true)
            {
                indexedPageView.Offset = offset;
                response = WrappedBinding.Item.FindItem(request);

                // A null response, a null ResponseMessages or an empty message array ends the loop
                // and falls through to the specific exceptions below.
                if (response != null && response.ResponseMessages != null && response.ResponseMessages.Items.Length != 0)
                {
                    if (response.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Success)
                    {
                        break;
                    }

                    // If the first message is not a find result or has no root folder, nothing is
                    // added, the offset still advances and the next page is read.
                    FindItemResponseMessageType findResp = (response.ResponseMessages.Items[0] as FindItemResponseMessageType);
                    if (findResp != null)
                    {
                        FindItemParentType rootFolder = findResp.RootFolder;
                        if (rootFolder != null)
                        {
                            ArrayOfRealItemsType ai = (rootFolder.Item as ArrayOfRealItemsType);
                            if (ai != null && ai.Items != null && ai.Items.Length != 0)
                            {
                                int itemsCount = ai.Items.Length;

                                for (int i = 0; i != itemsCount; ++i)
                                {
                                    bool doAdd = true;
                                    // Items that are not MessageType or that lack an id are
                                    // skipped without error.
                                    MessageType item = ai.Items[i] as MessageType;

                                    if (item != null && item.ItemId != null &&
                                        item.ItemId.Id != null)
                                    {
                                        string realSender = null;

                                        if (item.ExtendedProperty != null && item.ExtendedProperty.Length != 0)
                                        {
                                            ExtendedPropertyType extendedProperty = Array.Find(item.ExtendedProperty,
                                                ep => EWSHelperMethods.Compare(attributeHiddenProperty, ep.ExtendedFieldURI));

                                            // A hidden item is dropped, and its sender is never
                                            // looked up.
                                            if (extendedProperty != null && Convert.ToBoolean(extendedProperty.Item))
                                            {
                                                doAdd = false;
                                            }

                                            if (doAdd == true)
                                            {
                                                // The SMTP sender may be absent or empty; in that
                                                // case the From mailbox name is used below, and "<>"
                                                // when that is missing too.
                                                extendedProperty = Array.Find(item.ExtendedProperty,
                                                    ep => EWSHelperMethods.Compare(attributeSenderSmtp, ep.ExtendedFieldURI));

                                                if (extendedProperty != null)
                                                {
                                                    realSender = Convert.ToString(extendedProperty.Item);
                                                }
                                            }
                                        }

                                        if (doAdd == true)
                                        {
                                            if (String.IsNullOrEmpty(realSender))
                                            {
                                                realSender = (item.From != null && item.From.Item != null && !String.IsNullOrEmpty(item.From.Item.Name) ? item.From.Item.Name : "<>");
                                            }
                                            // Example: an item with an empty subject, no SMTP
                                            // sender property and From name "Help Desk" becomes a
                                            // record with subject "[NO SUBJECT]" and sender "Help
                                            // Desk".
                                            retList.Add(new MailItemPrimitive(item.ItemId.Id, (String.IsNullOrEmpty(item.Subject) ? "[NO SUBJECT]" : item.Subject),
                                                realSender, item.DateTimeReceived, item.HasAttachments));

                                        }
                                    }
                                }
                            }

                            // This is the only normal return; the page that carries the flag
                            // returns everything gathered across all pages.
                            if (rootFolder.IncludesLastItemInRange)
                            {
                                return retList;
                            }
                        }
                    }
                    // Example: a folder of 100 items is read at offsets 0, 40 and 80, and the
                    // third page sets the flag.
                    offset += indexStep;
                }
                else
                {
                    break;
                }
            }

            // The checks run in order so the exception names the first missing piece; the final
            // case is a failed response, and its text is included.
            if (response == null)
            {
                throw new Exception("EWSMailboxFolder :: GetMailItemPrimitives : Failed ; FindItemResponseType == null");
            }
            if (response.ResponseMessages == null)
            {
                throw new Exception("EWSMailboxFolder :: GetMailItemPrimitives : Failed ; FindItemResponseType.ResponseMessages == null");
            }
            if (response.ResponseMessages.Items == null)
            {
                throw new Exception("EWSMailboxFolder :: GetMailItemPrimitives : Failed ; FindItemResponseType.ResponseMessages.Items == null");
            }
            if (response.ResponseMessages.Items.Length == 0)
            {
                throw new Exception("EWSMailboxFolder :: GetMailItemPrimitives : Failed ; FindItemResponseType.ResponseMessages.Items.Length == 0");
            }
            string error = "EWSMailboxFolder :: GetMailItemPrimitives : Failed ; \"" +
                response.ResponseMessages.Items[0].MessageText + "\"";
            throw new Exception(error);
        }

        #endregion

        #region GetMailsForRescan

        /// <summary>
        /// Selects up to maxMailCount IPM_Note messages that are eligible for another rescan,
        /// downloads them with full properties and MIME content, and increments a named rescan
        /// counter on each selected item. onlyUnread adds an IsRead-false test to the restriction,
        /// onlyExternalEmails skips items carrying the internal-mail marker, and maxRescanCount
        /// excludes items whose counter has reached it. Each returned mail wrapper holds one
        /// binding reference.
        /// </summary>
        public AutoDisposableList<IMailboxMail> GetMailsForRescan(bool onlyUnread, int maxMailCount,
            int maxRescanCount, bool isPublicFolder, bool onlyExternalEmails)
        {
            FindItemType request = new FindItemType();

            FolderIdType[] parentFolderIDs = new FolderIdType[1];
            parentFolderIDs[0] = new FolderIdType();
            parentFolderIDs[0].Id = _folder.FolderId.Id;
            request.ParentFolderIds = parentFolderIDs;

            PathToUnindexedFieldType itemClassPathToUnindexedField = new PathToUnindexedFieldType();
            itemClassPathToUnindexedField.FieldURI = UnindexedFieldURIType.itemItemClass;

            ConstantValueType itemClassConstantValueType = new ConstantValueType()
            {
                Value = CMAPIViewMessageType.IPM_Note
            };

            FieldURIOrConstantType itemClassFieldURIOrConstantType = new FieldURIOrConstantType()
            {
                Item = itemClassConstantValueType
            };

            IsEqualToType itemClassIsEqualToType = new IsEqualToType()
            {
                FieldURIOrConstant = itemClassFieldURIOrConstantType,
                Item = itemClassPathToUnindexedField
            };


            PathToUnindexedFieldType messageIsReadPathToUnindexedField = new PathToUnindexedFieldType()
            {
                FieldURI = UnindexedFieldURIType.messageIsRead
            };

            FieldURIOrConstantType messageIsReadFalseIsEqualField = new FieldURIOrConstantType()
            {
                Item = new ConstantValueType()
                {
                    Value = "0"
                }
            };

            IsEqualToType messageIsReadFalseIsEqual = new IsEqualToType()
            {
                FieldURIOrConstant = messageIsReadFalseIsEqualField,
                Item = messageIsReadPathToUnindexedField
            };


            SearchExpressionType itemClassSearchExpression = itemClassIsEqualToType;
            RestrictionType restriction = new RestrictionType();

            // With onlyUnread, both tests must hold: the IPM_Note class and IsRead equal to the
            // constant "0". Otherwise only the class test applies.
            if (onlyUnread == true)
            {
                AndType messageClassAndMessageIsRead = new AndType()
                {
                    Items = new SearchExpressionType[] { itemClassSearchExpression, messageIsReadFalseIsEqual }
                };

                restriction.Item = messageClassAndMessageIsRead;
            }
            else
            {
                restriction.Item = itemClassSearchExpression;
            }

            request.Restriction = restriction;




            // The rescan counter is a named integer property in the set given by SEMNamespaceStr.
            // It is read here to filter items and written back after selection.
            PathToExtendedFieldType rescanCountProperty = new PathToExtendedFieldType()
            {
                PropertySetId = EWSMapiPropertyDefinitions.SEMNamespaceStr,
                PropertyName = "http://www.pellalor.com/SEM/rescan/count",
                PropertyType = MapiPropertyTypeType.Integer
            };

            PathToExtendedFieldType attributeHiddenProperty = new PathToExtendedFieldType()
            {
                PropertyTag = EWSMapiPropertyDefinitions.PidTagAttributeHidden,
                PropertyType = MapiPropertyTypeType.Boolean
            };

            // The internal-mail marker is a named boolean; only its presence is tested below, not
            // its value.
            PathToExtendedFieldType attributeSEMInternalProperty = new PathToExtendedFieldType()
            {
                PropertySetId = EWSMapiPropertyDefinitions.SEMNamespaceStr,
                PropertyName = "SEMIsInternalEmail",
                PropertyType = MapiPropertyTypeType.Boolean
            };

            ItemResponseShapeType itemShape = new ItemResponseShapeType();
            itemShape.BaseShape = DefaultShapeNamesType.IdOnly;
            // The marker is requested only when onlyExternalEmails is true, because it is not
            // consulted otherwise.
            if (onlyExternalEmails == true)
            {
                itemShape.AdditionalProperties = new BasePathToElementType[] { rescanCountProperty,
                    attributeHiddenProperty, attributeSEMInternalProperty };
            }
            else
            {
                itemShape.AdditionalProperties = new BasePathToElementType[] { rescanCountProperty,
                    attributeHiddenProperty };
            }

            request.ItemShape = itemShape;





            // The page size equals maxMailCount, except that int.MaxValue falls back to pages of
            // 20. Example: maxMailCount 10 reads 10 items per page, while int.MaxValue reads 20
            // per page and the loop runs to the end of the folder.
            int mailsToRescanCount = (maxMailCount != int.MaxValue ? maxMailCount : 20);

            IndexedPageViewType indexedPageView = new IndexedPageViewType();
            indexedPageView.BasePoint = IndexBasePointType.Beginning;
            indexedPageView.MaxEntriesReturned = mailsToRescanCount;
            indexedPageView.MaxEntriesReturnedSpecified = true;
            request.Item = indexedPageView;

            int offsetStep = 0;
            // retList holds the fetched mails. changes collects one counter update per selected
            // item across all pages and is sent only once, when the call returns.
            AutoDisposableList<IMailboxMail> retList = new AutoDisposableList<IMailboxMail>(mailsToRescanCount);
            List<ItemChangeType> changes = new List<ItemChangeType>(mailsToRescanCount);

            FindItemResponseType response;
            while (true)
            {
                indexedPageView.Offset = offsetStep;
                response = WrappedBinding.Item.FindItem(request);

                if (response.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Success)
                {
                    break;
                }

                FindItemParentType rootFolder = ((FindItemResponseMessageType)response.ResponseMessages.Items[0]).RootFolder;
                ArrayOfRealItemsType ai = (rootFolder.Item as ArrayOfRealItemsType);
                if (ai != null && ai.Items != null && ai.Items.Length != 0)
                {
                    int itemsCount = ai.Items.Length;

                    if (itemsCount != 0)
                    {
                        // tmpItemIds holds only this page's selected ids, so each GetItem call
                        // covers one page.
                        List<BaseItemIdType> tmpItemIds = new List<BaseItemIdType>(itemsCount);

                        for (int i = 0; i != itemsCount; ++i)
                        {
                            ItemType item = ai.Items[i];
                            bool doProcess = true;

                            if (item.ExtendedProperty != null && item.ExtendedProperty.Length != 0)
                            {
                                if (onlyExternalEmails == true)
                                {
                                    ExtendedPropertyType extendedProperty = Array.Find(item.ExtendedProperty,
                                        ep => EWSHelperMethods.Compare(attributeSEMInternalProperty, ep.ExtendedFieldURI));

                                    // A marker of any value makes the item count as internal;
                                    // continue skips it before the hidden and counter checks.
                                    if (extendedProperty != null)
                                    {
                                        // MAIL IS INTERNAL. JUST CONTINUE.

                                        doProcess = false;
                                        continue;
                                    }
                                }

                                if (doProcess == true)
                                {
                                    ExtendedPropertyType extendedProperty = Array.Find(item.ExtendedProperty,
                                        ep => EWSHelperMethods.Compare(attributeHiddenProperty, ep.ExtendedFieldURI));

                                    if (extendedProperty != null)
                                    {
                                        // A hidden attribute of true excludes the item; false or
                                        // missing keeps it.
                                        doProcess = (!Convert.ToBoolean(extendedProperty.Item));
                                    }
                                }

                                if (doProcess == true)
                                {
                                    ExtendedPropertyType extendedProperty = Array.Find(item.ExtendedProperty,
                                        ep => EWSHelperMethods.Compare(rescanCountProperty, ep.ExtendedFieldURI));

                                    if (extendedProperty != null)
                                    {
                                        int rescanCount = 0;
                                        // An unparsable counter also excludes the item. Example: a
                                        // counter of 2 with maxRescanCount 3 passes and is written
                                        // back as 3; on the next call 3 is not below 3, so the
                                        // item is skipped.
                                        doProcess = (Int32.TryParse(Convert.ToString(extendedProperty.Item), out rescanCount) &&
                                            rescanCount < maxRescanCount);
                                    }
                                }
                            }

                            if (doProcess == true)
                            {
                                ItemIdType tmpItemId = new ItemIdType();
                                tmpItemId.Id = item.ItemId.Id;
                                tmpItemIds.Add(tmpItemId);

                                // A message without the counter starts at 1; otherwise the stored
                                // value plus one is written.
                                int rescanCount = 1;

                                if (item.ExtendedProperty != null)
                                {
                                    ExtendedPropertyType extendedProperty = Array.Find(item.ExtendedProperty,
                                        ep => EWSHelperMethods.Compare(rescanCountProperty, ep.ExtendedFieldURI));

                                    if (extendedProperty != null)
                                    {
                                        if (Int32.TryParse(Convert.ToString(extendedProperty.Item), out rescanCount))
                                        {
                                            ++rescanCount;
                                        }
                                    }
                                }

                                // The update carries a stub message whose only extended property
                                // is the new counter value, paired with the same property path in
                                // SetItemField.
                                MessageType message = new MessageType();
                                message.ExtendedProperty = new ExtendedPropertyType[1];
                                message.ExtendedProperty[0] = new ExtendedPropertyType();
                                message.ExtendedProperty[0].ExtendedFieldURI = rescanCountProperty;
                                message.ExtendedProperty[0].Item = Convert.ToString(rescanCount);

                                SetItemFieldType setItemField = new SetItemFieldType();
                                setItemField.Item = rescanCountProperty;
                                setItemField.Item1 = message;

                                ItemChangeType itemChange = new ItemChangeType();
                                // The change targets the item's own ItemId as returned by
                                // FindItem.
                                itemChange.Item = item.ItemId;
                                itemChange.Updates = new ItemChangeDescriptionType[] { setItemField };

                                changes.Add(itemChange);

                                // Adds mails already fetched on earlier pages to ids queued on
                                // this page. Reaching maxMailCount stops selection, so later items
                                // on the page get neither a fetch nor a counter update. Example:
                                // with maxMailCount 10 and 7 mails already fetched, the loop stops
                                // after queuing 3 more.
                                if (retList.Count + tmpItemIds.Count == maxMailCount)
                                {
                                    break;
                                }
                            }
                        }

                        if (tmpItemIds.Count != 0)
                        {
                            // The fetch asks for all properties plus MIME content, so each
                            // EWSMailboxMail receives the full message.
                            ItemResponseShapeType tmpItemShape = new ItemResponseShapeType();
                            tmpItemShape.BaseShape = DefaultShapeNamesType.AllProperties;
                            tmpItemShape.IncludeMimeContent = true;
                            tmpItemShape.IncludeMimeContentSpecified = true;

                            GetItemType getItemRequest = new GetItemType();
                            getItemRequest.ItemIds = tmpItemIds.ToArray();
                            getItemRequest.ItemShape = tmpItemShape;

                            try
                            {
                                GetItemResponseType getItemResponse = WrappedBinding.Item.GetItem(getItemRequest);

                                // The server returns one response message per requested id. Failed
                                // ones are skipped without raising, so fewer mails than ids can
                                // come back.
                                foreach (ResponseMessageType tmpRespMes in getItemResponse.ResponseMessages.Items)
                                {
                                    ItemInfoResponseMessageType tmpItemInfoResp = (ItemInfoResponseMessageType)tmpRespMes;

                                    if (tmpItemInfoResp.ResponseClass == ResponseClassType.Success)
                                    {
                                        if (tmpItemInfoResp.Items != null && tmpItemInfoResp.Items.Items.Length != 0)
                                        {
                                            MessageType message = tmpItemInfoResp.Items.Items[0] as MessageType;
                                            if (message != null)
                                            {
                                                // Each wrapper takes its own reference on the shared
                                                // binding before construction.
                                                WrappedBinding.AddReference();
                                                retList.Add(new EWSMailboxMail(WrappedBinding, message));
                                            }
                                        }
                                    }
                                }
                            }
                            catch (InvalidOperationException ex)
                            {
                                // An InvalidOperationException wrapping an IOException during the
                                // batch call triggers a retry one id at a time, so one failing id
                                // does not lose the whole page. Other exceptions propagate.
                                if (ex.InnerException is IOException)
                                {
                                    foreach (BaseItemIdType itemId in tmpItemIds)
                                    {
                                        // The same request object is reused with a single-id array
                                        // for each retry.
                                        getItemRequest.ItemIds = new BaseItemIdType[] { itemId };
                                        getItemRequest.ItemShape = tmpItemShape;

                                        try
                                        {
                                            GetItemResponseType getItemResponse = WrappedBinding.Item.GetItem(getItemRequest);

                                            foreach (ResponseMessageType tmpRespMes in getItemResponse.ResponseMessages.Items)
                                            {
                                                ItemInfoResponseMessageType tmpItemInfoResp = (ItemInfoResponseMessageType)tmpRespMes;

                                                if (tmpItemInfoResp.ResponseClass == ResponseClassType.Success)
                                                {
                                                    if (tmpItemInfoResp.Items != null && tmpItemInfoResp.Items.Items.Length != 0)
                                                    {
                                                        MessageType message = tmpItemInfoResp.Items.Items[0] as MessageType;
                                                        if (message != null)
                                                        {
                                                            WrappedBinding.AddReference();
                                                            retList.Add(new EWSMailboxMail(WrappedBinding, message));
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        catch (InvalidOperationException ex2)
                                        {
                                            // An id that fails the same way on its own is skipped;
                                            // any other exception still propagates.
                                            if (ex2.InnerException is IOException)
                                            {
                                                continue;
                                            }
                                            else
                                            {
                                                throw;
                                            }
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

                // The call ends when the folder is exhausted or enough mails were fetched. All
                // counter updates go out in one UpdateItem call that overwrites conflicts and
                // saves without sending; its response is not read, so a failed update does not
                // raise.
                if (rootFolder.IncludesLastItemInRange || retList.Count >= maxMailCount)
                {
                    if (changes.Count != 0)
                    {
		                UpdateItemType updateItem = new UpdateItemType();
		                updateItem.ConflictResolution = ConflictResolutionType.AlwaysOverwrite;
		                updateItem.MessageDisposition = MessageDispositionType.SaveOnly;
		                updateItem.MessageDispositionSpecified = true;
		                updateItem.ItemChanges = changes.ToArray();
                        WrappedBinding.Item.UpdateItem(updateItem);
                    }

                    return retList;
                }
                // The offset advances by the page size. Example with pages of 10: offsets 0, 10
                // and 20 are read until the flag or the limit stops the loop.
                offsetStep += mailsToRescanCount;
            }

            // Reached only after a failed FindItem page; counter updates queued so far are not
            // sent, and the mails already gathered are not returned.
            string error = "EWSMailboxFolder :: GetMailsForRescan : Failed ; \"" + response.ResponseMessages.Items[0].MessageText + "\"";
            throw new Exception(error);
        }

        #endregion

        #region DeleteMailsOlderThanDays

        /// <summary>
        /// Hard-deletes every visible IPM_Note message received before the current UTC time minus
        /// days. Ids are queued page by page and deleted in batches. Throws when a find page fails.
        /// </summary>
        public void DeleteMailsOlderThanDays(int days)
        {
            // Restrict mails from a specific time period

            FolderIdType[] parentFolderIDs = new FolderIdType[1];
            parentFolderIDs[0] = new FolderIdType();
            parentFolderIDs[0].Id = _folder.FolderId.Id;
            

            PathToUnindexedFieldType itemClassPathToUnindexedField = new PathToUnindexedFieldType();
            itemClassPathToUnindexedField.FieldURI = UnindexedFieldURIType.itemItemClass;

            ConstantValueType itemClassConstantValueType = new ConstantValueType() {
                Value = CMAPIViewMessageType.IPM_Note
            };

            FieldURIOrConstantType itemClassFieldURIOrConstantType = new FieldURIOrConstantType() {
                Item = itemClassConstantValueType
            };

            IsEqualToType itemClassIsEqualToType = new IsEqualToType() {
                FieldURIOrConstant = itemClassFieldURIOrConstantType,
                Item = itemClassPathToUnindexedField
            };

            PathToUnindexedFieldType itemReceivedPathToUnindexedField = new PathToUnindexedFieldType();
            itemReceivedPathToUnindexedField.FieldURI = UnindexedFieldURIType.itemDateTimeReceived;

            // Example: days 30 gives a cutoff 30 days before the current UTC time, serialized as
            // an XML UTC timestamp. A negative value moves the cutoff into the future.
            ConstantValueType itemReceivedConstantValueType = new ConstantValueType() {
                Value = XmlConvert.ToString(DateTime.UtcNow.AddDays(days * -1), XmlDateTimeSerializationMode.Utc)
            };

            FieldURIOrConstantType itemReceivedFieldURIOrConstantTypeType = new FieldURIOrConstantType() {
                Item = itemReceivedConstantValueType
            };

            // IsLessThan is strict, so a message received exactly at the cutoff is kept.
            IsLessThanType itemReceivedIsLessThanType = new IsLessThanType() {
                FieldURIOrConstant = itemReceivedFieldURIOrConstantTypeType,
                Item = itemReceivedPathToUnindexedField
            };

            PathToExtendedFieldType attributeHiddenProperty = new PathToExtendedFieldType()
            {
                PropertyTag = EWSMapiPropertyDefinitions.PidTagAttributeHidden,
                PropertyType = MapiPropertyTypeType.Boolean
            };
           
            // The And requires both the IPM_Note class and a received time before the cutoff.
            RestrictionType restriction = new RestrictionType();
            AndType itemClassAndItemReceived = new AndType();
            itemClassAndItemReceived.Items = new SearchExpressionType[2];
            itemClassAndItemReceived.Items[0] = itemClassIsEqualToType;
            itemClassAndItemReceived.Items[1] = itemReceivedIsLessThanType;
            restriction.Item = itemClassAndItemReceived;

            ItemResponseShapeType itemShape = new ItemResponseShapeType();
            itemShape.BaseShape = DefaultShapeNamesType.IdOnly;
            itemShape.AdditionalProperties = new BasePathToElementType[] { attributeHiddenProperty };
            
            IndexedPageViewType indexedPageView = new IndexedPageViewType();
            indexedPageView.BasePoint = IndexBasePointType.Beginning;
            // Pages of 20, matching the step added at the end of each pass.
            indexedPageView.MaxEntriesReturned = 20;
            indexedPageView.MaxEntriesReturnedSpecified = true;

            FindItemType request = new FindItemType();
            request.ItemShape = itemShape;
            request.ParentFolderIds = parentFolderIDs;
            request.Restriction = restriction;
            request.Item = indexedPageView;

            int offsetStep = 0;
            List<ItemIdType> tmpItemIDs = new List<ItemIdType>(20);

            FindItemResponseType response = null;
            while (true)
            {
                indexedPageView.Offset = offsetStep;
                response = WrappedBinding.Item.FindItem(request);

                if (response.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Success)
                {
                    break;
                }

                // As in the other loops, a successful first message is taken to be a find result
                // holding the page and the last-page flag.
                FindItemParentType rootFolder = ((FindItemResponseMessageType)response.ResponseMessages.Items[0]).RootFolder;
                ArrayOfRealItemsType ai = (rootFolder.Item as ArrayOfRealItemsType);
                if (ai != null && ai.Items != null && ai.Items.Length != 0)
                {
                    int itemsCount = ai.Items.Length;

                    for (int i = 0; i != itemsCount; ++i)
                    {
                        ItemType item = ai.Items[i];
                        bool doDelete = false;

                        if (item.ExtendedProperty == null || item.ExtendedProperty.Length == 0)
                        {
                            doDelete = true;
                        }
                        else
                        {
                            // Here the hidden attribute is found by comparing PropertyTag strings
                            // ignoring case, and the first match decides. An item whose extended
                            // properties include none with that tag stays, because doDelete starts
                            // false.
                            foreach (ExtendedPropertyType extendedProperty in item.ExtendedProperty)
                            {
                                if (attributeHiddenProperty.PropertyTag.Equals(
                                    extendedProperty.ExtendedFieldURI.PropertyTag, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    doDelete = (!Convert.ToBoolean(extendedProperty.Item));
                                    break;
                                }
                            }
                        }

                        if (doDelete == true)
                        {
                            // Only the ids are queued; nothing is removed yet, so later pages
                            // still see these items at their original positions.
                            tmpItemIDs.Add(ai.Items[i].ItemId);
                        }
                    }
                }

                // Queued IDs are flushed once 500 or more have built up, or at the end of the
                // folder. Because hard-deleted items shrink the result set, the offset is pulled
                // back by the number of deleted items before the next page is read.
                if (rootFolder.IncludesLastItemInRange || tmpItemIDs.Count >= 500)
                {
                    // Only per-item successes are counted, so the offset correction matches the
                    // items that actually left the folder.
                    int deletedCount = 0;
                    if (tmpItemIDs.Count != 0)
                    {
                        DeleteItemType deleteItem = new DeleteItemType();
                        deleteItem.ItemIds = new BaseItemIdType[tmpItemIDs.Count];
                        // HardDelete removes items permanently rather than moving them to Deleted
                        // Items.
                        deleteItem.DeleteType = DisposalType.HardDelete;

                        deleteItem.ItemIds = tmpItemIDs.ToArray();

                        DeleteItemResponseType tmpDeleteItemResp = WrappedBinding.Item.DeleteItem(deleteItem);
                        // A failed delete does not raise; the item stays in the folder and is not
                        // counted as deleted.
                        foreach (ResponseMessageType tmpItemDeleteResp in tmpDeleteItemResp.ResponseMessages.Items)
                        {
                            if (tmpItemDeleteResp.ResponseClass == ResponseClassType.Success)
                            {
                                deletedCount++;
                            }
                        }
                    }

                    if (rootFolder.IncludesLastItemInRange)
                    {
                        return;
                    }
                    else
                    {
                        // Example: 25 full pages of eligible items queue 500 ids while offsets 0
                        // to 480 are read. If all 500 are deleted, the offset becomes 480 - 500 =
                        // -20, and the step below brings it back to 0, which is now the first
                        // remaining page.
                        offsetStep -= deletedCount;
                        tmpItemIDs.Clear();
                    }
                }
                // Advances past the page just read, or, after a flush, to the position the
                // deletions shifted it to.
                offsetStep += 20;
            }

            // Reached only through a failed find; ids queued but not yet flushed are not deleted.
            string error = "EWSMailboxFolder :: GetMailsOlderThanDays : Failed ; \"" +
                response.ResponseMessages.Items[0].MessageText + "\"";
            throw new Exception(error);
        }

        #endregion

        #region EmptyFolder

        /// <summary>
        /// Passing -100 puts the cutoff 100 days after the current UTC time, so every visible
        /// IPM_Note message received before then is hard-deleted, while hidden items and other item
        /// classes remain.
        /// </summary>
        public void EmptyFolder()
        {
            DeleteMailsOlderThanDays(-100);
        }


        #endregion

        #endregion
    }
}
