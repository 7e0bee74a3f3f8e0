/*
 * Wraps one Exchange Web Services mailbox folder, described by the BaseFolderType passed in, and
 * turns folder operations into EWS requests sent through a shared, reference-counted
 * ExchangeServiceBinding. The mail count, mail summaries, rescan candidates and old-mail deletion
 * each build a FindItem request limited to items of class IPM.Note. Each pages through the folder
 * with an IndexedPageView until the server reports the last item in range, and each skips items
 * whose hidden-attribute property is true. Writes go through CreateItem, CreateFolder, UpdateItem
 * and DeleteItem, and every new folder or mail wrapper shares the binding, so its reference count
 * is raised once before each wrapper is built. Failed FindItem, CreateItem, CreateFolder and
 * FindFolder responses become an Exception carrying the server's message text.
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
using PellaLor.Exchange.Ex2010WebServices;

namespace PellaLor.Exchange.Platform.Exchange.Server.Operations.EWS.Exchange2010
{
    /// <summary>
    /// Implements IMailboxFolder on top of EWSMailboxItem, whose base constructor receives the
    /// folder's EWS id. All server calls go through WrappedBinding.Item.
    /// </summary>
    internal sealed class EWSMailboxFolder : EWSMailboxItem, IMailboxFolder
    {
        /// <summary>
        /// The folder description as the server returned it. It supplies the folder id for every
        /// request, plus DisplayName and ParentFolderID. It is never re-read here, so those values
        /// stay as they were at construction.
        /// </summary>
        private readonly BaseFolderType _folder;
        /// <summary>
        /// GetSubFolder searches this list, and AddFolder and GetSubFolder append to it, only when
        /// it is non-null.
        /// </summary>
        private readonly List<IMailboxFolder> _subFolders;

        /// <summary>
        /// The folder and its FolderId must be non-null, because the id is read to build the base
        /// object before the field is set. The caller owns one reference on wrappedBinding for this
        /// object.
        /// </summary>
        internal EWSMailboxFolder(ReferenceCountedObject<ExchangeServiceBinding> wrappedBinding, BaseFolderType folder)
            : base(wrappedBinding, folder.FolderId.Id)
        {
            _folder = folder;
        }

        /// <summary>
        /// Returns the name stored in the folder description at construction. No server call is
        /// made.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return _folder.DisplayName;
            }
        }

        /// <summary>
        /// Recomputed with one FindItem round trip per page of 50 on every read. Nothing is cached.
        /// Items whose class is exactly IPM.Note are counted unless their hidden attribute is true.
        /// </summary>
        public uint MailItemCount
        {
            get
            {
                // Restricts the search to this folder alone.
                var parentFolders = new FolderIdType[1];
                parentFolders[0] = new FolderIdType();
                parentFolders[0].Id = _folder.FolderId.Id;

                // IsEqualTo matches the item class exactly, so an item whose class only starts
                // with IPM.Note does not satisfy it.
                PathToUnindexedFieldType path = new PathToUnindexedFieldType();
                path.FieldURI = UnindexedFieldURIType.itemItemClass;

                ConstantValueType cv = new ConstantValueType();
                cv.Value = "IPM.Note";

                FieldURIOrConstantType fc = new FieldURIOrConstantType();
                fc.Item = cv;

                IsEqualToType restrictTo = new IsEqualToType();
                restrictTo.FieldURIOrConstant = fc;
                restrictTo.Item = path;

                SearchExpressionType searchExpT = restrictTo;
                RestrictionType restriction = new RestrictionType();
                restriction.Item = searchExpT;

                // The hidden-attribute MAPI property is requested alongside the id so each item
                // can be judged without a second call.
                PathToExtendedFieldType attributeHiddenProperty = new PathToExtendedFieldType();
                attributeHiddenProperty.PropertyTag = EWSMapiPropertyDefinitions.PidTagAttributeHidden;
                attributeHiddenProperty.PropertyType = MapiPropertyTypeType.Boolean;

                // Only ids and the hidden flag are needed to count, which keeps each page small.
                ItemResponseShapeType shape = new ItemResponseShapeType();
                shape.BaseShape = DefaultShapeNamesType.IdOnly;
                shape.AdditionalProperties = new BasePathToElementType[] { attributeHiddenProperty };

                // The same view object is reused for every page; only its Offset changes inside
                // the loop.
                IndexedPageViewType ipview = new IndexedPageViewType();
                ipview.BasePoint = IndexBasePointType.Beginning;
                ipview.MaxEntriesReturned = 50;
                ipview.MaxEntriesReturnedSpecified = true;

                FindItemType findItemReq = new FindItemType();
                findItemReq.ItemShape = shape;
                findItemReq.ParentFolderIds = parentFolders;
                findItemReq.Restriction = restriction;
                findItemReq.Item = ipview;

                uint itemCount = 0;
                int offset = 0;
                FindItemResponseType findItemRes;
                while (true)
                {
                    // The request holds a reference to ipview, so setting Offset here changes the
                    // page the next FindItem asks for.
                    ipview.Offset = offset;
                    findItemRes = WrappedBinding.Item.FindItem(findItemReq);
                    // Only the first response message is checked, since the request names a single
                    // parent folder. A failure leaves the loop and reaches the throw below.
                    if (findItemRes.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Success)
                    {
                        break;
                    }
                    var root = ((FindItemResponseMessageType)findItemRes.ResponseMessages.Items[0]).RootFolder;
                    var items = root.Item as ArrayOfRealItemsType;
                    // A page with no items adds nothing, but the last-item check below still runs.
                    if (items != null && items.Items != null && items.Items.Length > 0)
                    {
                        for (int ii = 0, endi = items.Items.Length; ii != endi; ii++)
                        {
                            ItemType item = items.Items[ii];
                            // An item returned without any extended property has no hidden flag,
                            // so it is counted.
                            if (item.ExtendedProperty == null || item.ExtendedProperty.Length == 0)
                            {
                                itemCount++;
                            }
                            else
                            {
                                // The hidden property is located by comparing each returned
                                // property path with the one requested.
                                ExtendedPropertyType epAttributeHidden = Array.Find(item.ExtendedProperty, ep => EWSHelperMethods.Compare(attributeHiddenProperty, ep.ExtendedFieldURI));
                                // An item counts when the flag is absent or converts to false.
                                // Only a true value excludes it.
                                if (epAttributeHidden == null || !Convert.ToBoolean(epAttributeHidden.Item))
                                {
                                    itemCount++;
                                }
                            }
                        }
                    }
                    // Example: with 120 matching items the pages start at 0, 50 and 100, and only
                    // the third reports the last item in range, so the count is returned there.
                    if (root.IncludesLastItemInRange)
                    {
                        return itemCount;
                    }
                    // Moves the offset by the page size of 50 set on ipview.
                    offset += 50;
                }
                // Reached only through the break above. It carries the text of the failed
                // response.
                throw new Exception("EWSMailboxFolder :: MailItemCount : Failed ; \"" + findItemRes.ResponseMessages.Items[0].MessageText + "\"");
            }
        }

        /// <summary>
        /// Saves one MIME message into this folder through a single CreateItem call and throws if
        /// the server rejects it. The SCL, PCL and junk stamp properties are only written when
        /// setBypassSCL is true. The junk stamp additionally needs junkEmailMoveStampDefined.
        /// </summary>
        public void AddMail(IMail mail, bool markAsRead, bool setBypassSCL, int junkEmailMoveStamp, bool junkEmailMoveStampDefined)
        {
            var createItem = new CreateItemType();
            // SaveOnly stores the item in the target folder without sending it.
            createItem.MessageDisposition = MessageDispositionType.SaveOnly;
            createItem.MessageDispositionSpecified = true;

            createItem.SavedItemFolderId = new TargetFolderIdType();
            createItem.SavedItemFolderId.Item = _folder.FolderId;

            createItem.Items = new NonEmptyArrayOfAllItemsType();

            // Capacity 4 covers the most properties this method adds: flags, SCL, PCL and the junk
            // move stamp.
            var extendedProperties = new List<ExtendedPropertyType>(4);

            // Starts from 4 and sets the low bit when markAsRead is true. For example, markAsRead
            // true gives 5 and false gives 4.
            int messageFlags = 4;
            messageFlags |= markAsRead ? 1 : 0;

            var path = new PathToExtendedFieldType();
            path.PropertyTag = EWSMapiPropertyDefinitions.PidTagMessageFlags;
            path.PropertyType = MapiPropertyTypeType.Integer;

            var property = new ExtendedPropertyType();
            property.ExtendedFieldURI = path;
            // Invariant culture keeps the integer text free of culture-specific formatting.
            property.Item = messageFlags.ToString(CultureInfo.InvariantCulture);

            extendedProperties.Add(property);

            // Two content filter properties are written with the fixed values from
            // EWSMapiPropertyDefinitions.
            if (setBypassSCL)
            {
                var pathNoSpamSCL = new PathToExtendedFieldType();
                pathNoSpamSCL.PropertyTag = EWSMapiPropertyDefinitions.PidTagContentFilterSpamConfidenceLevel;
                pathNoSpamSCL.PropertyType = MapiPropertyTypeType.Integer;

                var propertyNoSpamSCL = new ExtendedPropertyType();
                propertyNoSpamSCL.ExtendedFieldURI = pathNoSpamSCL;
                propertyNoSpamSCL.Item = EWSMapiPropertyDefinitions.NO_SPAM_SCL_VALUE;

                extendedProperties.Add(propertyNoSpamSCL);

                var pathNoPhishingPCL = new PathToExtendedFieldType();
                pathNoPhishingPCL.PropertyTag = EWSMapiPropertyDefinitions.PidTagContentFilterPhishingConfidenceLevel;
                pathNoPhishingPCL.PropertyType = MapiPropertyTypeType.Integer;

                var propertyNoPhishingPCL = new ExtendedPropertyType();
                propertyNoPhishingPCL.ExtendedFieldURI = pathNoPhishingPCL;
                propertyNoPhishingPCL.Item = EWSMapiPropertyDefinitions.NO_PHISHING_PCL_VALUE;

                extendedProperties.Add(propertyNoPhishingPCL);

                // The junk move stamp is nested inside the bypass branch, so
                // junkEmailMoveStampDefined has no effect unless setBypassSCL is also true.
                if (junkEmailMoveStampDefined)
                {
                    var JunkEmailMoveStampPath = new PathToExtendedFieldType();
                    // A named property in the public strings property set, addressed by name
                    // instead of a property tag.
                    JunkEmailMoveStampPath.PropertySetId = EWSMapiPropertyDefinitions.PS_PUBLIC_STRINGS_NAMESPACE_STR;
                    JunkEmailMoveStampPath.PropertyName = "http://schemas.microsoft.com/exchange/junkemailmovestamp";
                    JunkEmailMoveStampPath.PropertyType = MapiPropertyTypeType.Integer;

                    var JunkEmailMoveStamp = new ExtendedPropertyType();
                    JunkEmailMoveStamp.ExtendedFieldURI = JunkEmailMoveStampPath;
                    JunkEmailMoveStamp.Item = junkEmailMoveStamp.ToString(CultureInfo.InvariantCulture);

                    extendedProperties.Add(JunkEmailMoveStamp);
                }
            }

            var message = new MessageType();

            message.MimeContent = new MimeContentType();
            // The buffer is disposed as soon as its content is encoded, so nothing after this
            // block may touch it.
            using (var mailBuf = mail.GetMailBuffer())
            {
                // Only the first Length bytes of the internal buffer are encoded, because the
                // buffer can be larger than the message it holds.
                message.MimeContent.Value = Convert.ToBase64String(mailBuf.InternalBuffer, 0, mailBuf.Length);
            }
            // The stored item gets the IPM.Note class, the same class the search methods in this
            // class filter on.
            message.ItemClass = "IPM.Note";
            // IsRead is set explicitly, and IsReadSpecified makes the serializer send it,
            // alongside the message flags above.
            message.IsRead = markAsRead;
            message.IsReadSpecified = true;
            if (extendedProperties.Count != 0)
            {
                message.ExtendedProperty = extendedProperties.ToArray();
            }

            createItem.Items.Items = new ItemType[1];
            createItem.Items.Items[0] = message;

            // One item is sent, so only the first response message is inspected.
            CreateItemResponseType createItemResponse = WrappedBinding.Item.CreateItem(createItem);
            if (createItemResponse.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Success)
            {
                throw new Exception("EWSMailboxFolder :: AddMail(IMailboxMail mail, bool markAsRead) :: Failed ; \"" + createItemResponse.ResponseMessages.Items[0].MessageText + "\"");
            }
        }

        /// <summary>
        /// Creates a child folder with the given display name directly under this folder and
        /// returns a new wrapper for it. A failed response throws instead of returning.
        /// </summary>
        public IMailboxFolder AddFolder(string folderName)
        {
            // Only the display name is set, so every other folder property is left to the server's
            // defaults.
            var folder = new FolderType();
            folder.DisplayName = folderName;

            var parentFolderId = new TargetFolderIdType();
            parentFolderId.Item = _folder.FolderId;

            var createFolderRequest = new CreateFolderType();
            createFolderRequest.Folders = new BaseFolderType[] { folder };
            createFolderRequest.ParentFolderId = parentFolderId;

            var createFolderResponse = WrappedBinding.Item.CreateFolder(createFolderRequest);
            var createFolderResponseMessage = createFolderResponse.ResponseMessages.Items[0] as FolderInfoResponseMessageType;
            // The response is cast with as; its Folders array supplies the new folder's id for the
            // wrapper.
            if (createFolderResponseMessage.ResponseClass == ResponseClassType.Success)
            {
                ((ReferenceCounter)WrappedBinding).AddReference();
                // The reference count was raised just above because the new wrapper shares the
                // same binding and holds its own reference to it.
                IMailboxFolder newFolder = new EWSMailboxFolder(WrappedBinding, createFolderResponseMessage.Folders[0]);
                if (_subFolders != null)
                {
                    _subFolders.Add(newFolder);
                }
                return newFolder;
            }
            // Carries the server's message text from the failed create.
            throw new Exception("EWSMailboxFolder :: AddFolder :: Failed ; \"" + createFolderResponseMessage.MessageText + "\"");
        }

        /// <summary>
        /// Finds a direct child folder whose display name equals folderName, ignoring case. It
        /// returns null when there is none and throws when the search itself fails.
        /// </summary>
        public IMailboxFolder GetSubFolder(string folderName)
        {
            // When the in-memory list exists, it is checked first and a match there avoids the
            // server call.
            if (_subFolders != null)
            {
                foreach (IMailboxFolder subFolder in _subFolders)
                {
                    // Uses a case-insensitive comparison, matching the IgnoreCase rule of the
                    // server search below.
                    if (Functions.StringCompareIgnoreCase(subFolder.DisplayName, folderName))
                    {
                        return subFolder;
                    }
                }
            }

            var parentFolders = new FolderIdType[1];
            parentFolders[0] = new FolderIdType();
            parentFolders[0].Id = _folder.FolderId.Id;

            var parentFolderIDPath = new PathToUnindexedFieldType();
            parentFolderIDPath.FieldURI = UnindexedFieldURIType.folderParentFolderId;

            var displayNamePath = new PathToUnindexedFieldType();
            displayNamePath.FieldURI = UnindexedFieldURIType.folderDisplayName;

            // The parent id and display name are requested so the returned wrapper can answer
            // DisplayName and ParentFolderID from its own description.
            var folderShape = new FolderResponseShapeType();
            folderShape.BaseShape = DefaultShapeNamesType.IdOnly;
            folderShape.AdditionalProperties = new BasePathToElementType[] {parentFolderIDPath, displayNamePath};

            var path = new PathToUnindexedFieldType();
            path.FieldURI = UnindexedFieldURIType.folderDisplayName;

            var cv = new ConstantValueType();
            cv.Value = folderName;

            // Contains with FullString mode and IgnoreCase matches the whole display name,
            // ignoring case. For example, Archive matches ARCHIVE but not Archive 2024.
            ContainsExpressionType containsExpressionType = new ContainsExpressionType();
            containsExpressionType.Constant = cv;
            containsExpressionType.Item = path;
            containsExpressionType.ContainmentComparison = ContainmentComparisonType.IgnoreCase;
            containsExpressionType.ContainmentComparisonSpecified = true;
            containsExpressionType.ContainmentMode = ContainmentModeType.FullString;
            containsExpressionType.ContainmentModeSpecified = true;

            var restriction = new RestrictionType();
            restriction.Item = containsExpressionType;

            var findFolderRequest = new FindFolderType();
            // Shallow traversal searches only the immediate children of this folder, not deeper
            // levels.
            findFolderRequest.Traversal = FolderQueryTraversalType.Shallow;
            findFolderRequest.ParentFolderIds = parentFolders;
            findFolderRequest.FolderShape = folderShape;
            findFolderRequest.Restriction = restriction;

            var findFolderResponse = WrappedBinding.Item.FindFolder(findFolderRequest);

            var responseMessage = findFolderResponse.ResponseMessages.Items[0];

            if (responseMessage.ResponseClass == ResponseClassType.Success)
            {
                var folders = ((FindFolderResponseMessageType)responseMessage).RootFolder.Folders;
                // When several children match, only the first one returned is wrapped.
                if (folders.Length != 0)
                {
                    ((ReferenceCounter)WrappedBinding).AddReference();
                    // The reference count was raised just above because the wrapper shares this
                    // folder's binding.
                    EWSMailboxFolder newFolder = new EWSMailboxFolder(WrappedBinding, folders[0]);
                    if (_subFolders != null)
                    {
                        _subFolders.Add(newFolder);
                    }
                    return newFolder;
                }
                // A successful search with no match returns null rather than throwing.
                return null;
            }

            // Only a non-Success response reaches here.
            throw new Exception("EWSMailboxFolder :: GetSubFolder :: Failed ; \"" + responseMessage.MessageText + "\"");
        }

        /// <summary>
        /// Returns null when either the folder description or its parent id is missing, instead of
        /// throwing.
        /// </summary>
        public string ParentFolderID
        {
            get
            {
                return _folder == null || _folder.ParentFolderId == null ? null : _folder.ParentFolderId.Id;
            }
        }
        /// <summary>
        /// Pages through the folder 40 items at a time and collects a summary for each visible
        /// IPM.Note message. Each summary holds its id, subject, sender, received time and
        /// attachment flag, and the method returns once the server reports the last item in range.
        /// </summary>
        public MailItemPrimitiveList GetMailItemPrimitives()
        {
            // Used both as the page size and as the initial capacity of the result list.
            const int retrieveCount = 40;
            var parentFolders = new FolderIdType[1];
            parentFolders[0] = new FolderIdType();
            parentFolders[0].Id = _folder.FolderId.Id;

            PathToUnindexedFieldType path = new PathToUnindexedFieldType();
            path.FieldURI = UnindexedFieldURIType.itemItemClass;

            ConstantValueType cv = new ConstantValueType();
            cv.Value = "IPM.Note";

            FieldURIOrConstantType fc = new FieldURIOrConstantType();
            fc.Item = cv;

            IsEqualToType restrictTo = new IsEqualToType();
            restrictTo.FieldURIOrConstant = fc;
            restrictTo.Item = path;

            SearchExpressionType searchExpT = restrictTo;
            RestrictionType restriction = new RestrictionType();
            restriction.Item = searchExpT;

            var attributeHiddenProperty = new PathToExtendedFieldType();
            attributeHiddenProperty.PropertyTag = EWSMapiPropertyDefinitions.PidTagAttributeHidden;
            attributeHiddenProperty.PropertyType = MapiPropertyTypeType.Boolean;

            var pathSubject = new PathToUnindexedFieldType();
            pathSubject.FieldURI = UnindexedFieldURIType.itemSubject;

            var pathSender = new PathToUnindexedFieldType();
            pathSender.FieldURI = UnindexedFieldURIType.messageFrom;

            var attributeSenderSmtp = new PathToExtendedFieldType();
            attributeSenderSmtp.PropertyTag = EWSMapiPropertyDefinitions.PidTagSenderSmtpAddress;
            attributeSenderSmtp.PropertyType = MapiPropertyTypeType.String;

            var pathDate = new PathToUnindexedFieldType();
            pathDate.FieldURI = UnindexedFieldURIType.itemDateTimeReceived;
            var pathHasAttachments = new PathToUnindexedFieldType();
            pathHasAttachments.FieldURI = UnindexedFieldURIType.itemHasAttachments;

            // IdOnly plus the listed properties returns just what a summary needs, including the
            // sender's SMTP address as an extended property.
            ItemResponseShapeType shape = new ItemResponseShapeType();
            shape.BaseShape = DefaultShapeNamesType.IdOnly;
            shape.AdditionalProperties = new BasePathToElementType[] {
                attributeHiddenProperty,
                attributeSenderSmtp,
                pathSubject,
                pathSender,
                pathDate,
                pathHasAttachments
            };
            // With the Specified flag false the serializer omits IncludeMimeContent, so the
            // request does not ask for MIME content.
            shape.IncludeMimeContent = false;
            shape.IncludeMimeContentSpecified = false;

            IndexedPageViewType ipview = new IndexedPageViewType();
            ipview.BasePoint = IndexBasePointType.Beginning;
            ipview.MaxEntriesReturned = retrieveCount;
            ipview.MaxEntriesReturnedSpecified = true;

            FindItemType findItemReq = new FindItemType();
            findItemReq.ItemShape = shape;
            findItemReq.ParentFolderIds = parentFolders;
            findItemReq.Restriction = restriction;
            findItemReq.Item = ipview;

            // The list grows past the initial capacity of 40 as more pages arrive.
            MailItemPrimitiveList mailItemPrimitives = new MailItemPrimitiveList(retrieveCount);
            int offset = 0;
            FindItemResponseType findItemRes;
            while (true)
            {
                ipview.Offset = offset;
                findItemRes = WrappedBinding.Item.FindItem(findItemReq);
                // Any missing part of the response, or a non-Success class, leaves the loop. The
                // checks after the loop then report which part it was.
                if (findItemRes == null ||
                    findItemRes.ResponseMessages == null ||
                    findItemRes.ResponseMessages.Items == null ||
                    findItemRes.ResponseMessages.Items.Length == 0 ||
                    findItemRes.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Success)
                {
                    break;
                }
                // When the message is not a FindItemResponseMessageType or has no root folder,
                // nothing is added and the offset still advances to the next page.
                var findItemResponseMessageType = findItemRes.ResponseMessages.Items[0] as FindItemResponseMessageType;
                if (findItemResponseMessageType != null)
                {
                    var root = findItemResponseMessageType.RootFolder;
                    if (root != null)
                    {
                        var items = root.Item as ArrayOfRealItemsType;
                        if (items != null && items.Items != null && items.Items.Length > 0)
                        {
                            for (int ii = 0, endi = items.Items.Length; ii != endi; ii++)
                            {
                                bool addItem = true;
                                // Items that are not messages, or that lack an id, are skipped
                                // silently.
                                var item = items.Items[ii] as MessageType;
                                if (item != null && item.ItemId != null && item.ItemId.Id != null)
                                {
                                    string from = null;
                                    if (item.ExtendedProperty != null && item.ExtendedProperty.Length != 0)
                                    {
                                        // A hidden flag that converts to true drops the item. An
                                        // absent flag keeps it.
                                        var epAttributeHidden = Array.Find(item.ExtendedProperty, ep => EWSHelperMethods.Compare(attributeHiddenProperty, ep.ExtendedFieldURI));
                                        if (epAttributeHidden != null && Convert.ToBoolean(epAttributeHidden.Item))
                                        {
                                            addItem = false;
                                        }
                                        if (addItem)
                                        {
                                            // The SMTP sender address is only looked up for items
                                            // that are kept.
                                            var epSenderSmtp = Array.Find(item.ExtendedProperty, ep => EWSHelperMethods.Compare(attributeSenderSmtp, ep.ExtendedFieldURI));
                                            if (epSenderSmtp != null)
                                            {
                                                from = Convert.ToString(epSenderSmtp.Item);
                                            }
                                        }
                                    }
                                    if (addItem)
                                    {
                                        // Sender falls back from the SMTP extended property to the
                                        // From mailbox name, and then to the literal text <> when
                                        // neither is present.
                                        if (String.IsNullOrEmpty(from))
                                        {
                                            from = item.From != null && item.From.Item != null && !String.IsNullOrEmpty(item.From.Item.Name) ? item.From.Item.Name : "<>";
                                        }
                                        // An empty or null subject is stored as [NO SUBJECT], so
                                        // callers never see an empty subject.
                                        mailItemPrimitives.Add(new MailItemPrimitive(item.ItemId.Id, String.IsNullOrEmpty(item.Subject) ? "[NO SUBJECT]" : item.Subject, from, item.DateTimeReceived, item.HasAttachments));
                                    }
                                }
                            }
                        }
                        // Checked only when a root folder was returned. A page without one cannot
                        // end the loop by itself.
                        if (root.IncludesLastItemInRange)
                        {
                            return mailItemPrimitives;
                        }
                    }
                }
                // Example: pages start at offsets 0, 40, 80 and so on until one reports the last
                // item in range.
                offset += retrieveCount;
            }
            // These checks repeat the break condition in order, so the exception names the first
            // part of the response that was missing.
            if (findItemRes == null)
            {
                throw new Exception("EWSMailboxFolder :: GetMailItemPrimitives : Failed ; FindItemResponseType == null");
            }
            if (findItemRes.ResponseMessages == null)
            {
                throw new Exception("EWSMailboxFolder :: GetMailItemPrimitives : Failed ; FindItemResponseType.ResponseMessages == null");
            }
            if (findItemRes.ResponseMessages.Items == null)
            {
                throw new Exception("EWSMailboxFolder :: GetMailItemPrimitives : Failed ; FindItemResponseType.ResponseMessages.Items == null");
            }
            if (findItemRes.ResponseMessages.Items.Length == 0)
            {
                throw new Exception("EWSMailboxFolder :: GetMailItemPrimitives : Failed ; FindItemResponseType.ResponseMessages.Items.Length == 0");
            }
            // Reached when the response was complete but its class was not Success.
            throw new Exception("EWSMailboxFolder :: GetMailItemPrimitives : Failed ; \"" + findItemRes.ResponseMessages.Items[0].MessageText + "\"");
        }

        /// <summary>
        /// Selects up to maxMailCount IPM.Note messages for rescanning, loads each in full with
        /// MIME content, and raises a per-item rescan counter. The counter is a named integer
        /// property, and messages whose stored count has reached maxRescanCount are left out.
        /// Hidden items are skipped, and so are items carrying the internal-mail marker when
        /// onlyExternalEmails is set. All counter updates are sent in one UpdateItem call just
        /// before returning.
        /// </summary>
        public AutoDisposableList<IMailboxMail> GetMailsForRescan(bool onlyUnread, int maxMailCount, int maxRescanCount, bool isPublicFolder, bool onlyExternalEmails)
        {
            var parentFolders = new FolderIdType[1];
            parentFolders[0] = new FolderIdType();
            parentFolders[0].Id = _folder.FolderId.Id;

            PathToUnindexedFieldType path = new PathToUnindexedFieldType();
            path.FieldURI = UnindexedFieldURIType.itemItemClass;

            ConstantValueType cv = new ConstantValueType();
            cv.Value = "IPM.Note";

            FieldURIOrConstantType fc = new FieldURIOrConstantType();
            fc.Item = cv;

            IsEqualToType restrictTo = new IsEqualToType();
            restrictTo.FieldURIOrConstant = fc;
            restrictTo.Item = path;

            // Built only when onlyUnread is true. It stays null otherwise and is then never used.
            IsEqualToType restrictToIsRead = null;
            if (onlyUnread)
            {
                PathToUnindexedFieldType pathRead = new PathToUnindexedFieldType();
                pathRead.FieldURI = UnindexedFieldURIType.messageIsRead;

                FieldURIOrConstantType cvRead = new FieldURIOrConstantType();
                ConstantValueType cv2 = new ConstantValueType();
                // The constant 0 is compared with the boolean IsRead field, selecting unread
                // messages.
                cv2.Value = "0";
                cvRead.Item = cv2;

                restrictToIsRead = new IsEqualToType();
                restrictToIsRead.FieldURIOrConstant = cvRead;
                restrictToIsRead.Item = pathRead;
            }

            SearchExpressionType searchExpT = restrictTo;
            RestrictionType restriction = new RestrictionType();
            // With onlyUnread, both conditions must hold: class IPM.Note and unread.
            if (onlyUnread)
            {
                AndType and = new AndType();
                and.Items = new SearchExpressionType[2] { searchExpT, restrictToIsRead };
                restriction.Item = and;
            }
            else
            {
                restriction.Item = searchExpT;
            }

            // Named property holding how many times an item has been handed out for rescanning.
            var rescanCountProperty = new PathToExtendedFieldType();
            rescanCountProperty.PropertySetId = EWSMapiPropertyDefinitions.SEMNamespaceStr;
            rescanCountProperty.PropertyName = "http://www.pellalor.com/SEM/rescan/count";
            rescanCountProperty.PropertyType = MapiPropertyTypeType.Integer;

            var attributeHiddenProperty = new PathToExtendedFieldType();
            attributeHiddenProperty.PropertyTag = EWSMapiPropertyDefinitions.PidTagAttributeHidden;
            attributeHiddenProperty.PropertyType = MapiPropertyTypeType.Boolean;

            // Marker property for internal mail, requested only when onlyExternalEmails is set.
            var attributeSEMInternalProperty = new PathToExtendedFieldType();
            attributeSEMInternalProperty.PropertySetId = EWSMapiPropertyDefinitions.SEMNamespaceStr;
            attributeSEMInternalProperty.PropertyName = "SEMIsInternalEmail";
            attributeSEMInternalProperty.PropertyType = MapiPropertyTypeType.Boolean;

            ItemResponseShapeType shape = new ItemResponseShapeType();
            shape.BaseShape = DefaultShapeNamesType.IdOnly;
            // The internal marker is fetched only when it is needed for filtering, keeping the
            // shape smaller otherwise.
            if (onlyExternalEmails)
            {
                shape.AdditionalProperties = new BasePathToElementType[] { rescanCountProperty, attributeHiddenProperty, attributeSEMInternalProperty };
            }
            else
            {
                shape.AdditionalProperties = new BasePathToElementType[] { rescanCountProperty, attributeHiddenProperty };
            }

            // int.MaxValue means no limit. Pages are then 20 items, and the ret.Count >=
            // maxMailCount check below cannot end the loop. Any other value is used as the page
            // size directly; for example, 10 gives pages of 10.
            var getMaxMailCount = maxMailCount != int.MaxValue ? maxMailCount : 20;
            IndexedPageViewType ipview = new IndexedPageViewType();
            ipview.BasePoint = IndexBasePointType.Beginning;
            ipview.MaxEntriesReturned = getMaxMailCount;
            ipview.MaxEntriesReturnedSpecified = true;

            FindItemType findItemReq = new FindItemType();
            findItemReq.ItemShape = shape;
            findItemReq.ParentFolderIds = parentFolders;
            findItemReq.Restriction = restriction;
            findItemReq.Item = ipview;

            int offset = 0;
            // Holds the loaded mails. Each entry owns one reference on the shared binding.
            var ret = new AutoDisposableList<IMailboxMail>(getMaxMailCount);
            // Updates are collected across all pages and sent only once the loop is about to
            // return.
            var itemsToUpdate = new List<ItemChangeType>(getMaxMailCount);
            FindItemResponseType findItemRes;
            while (true)
            {
                // Offset moves by getMaxMailCount per page, as set at the bottom of the loop.
                ipview.Offset = offset;
                findItemRes = WrappedBinding.Item.FindItem(findItemReq);
                // Only the first response message is examined. A failure leaves the loop and
                // reaches the throw at the end.
                if (findItemRes.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Success)
                {
                    break;
                }

                var root = ((FindItemResponseMessageType)findItemRes.ResponseMessages.Items[0]).RootFolder;
                var items = root.Item as ArrayOfRealItemsType;
                if (items != null && items.Items != null && items.Items.Length != 0)
                {
                    int itemCount = items.Items.Length;
                    if (itemCount != 0)
                    {
                        // Ids chosen from this page only. They are fetched together with one
                        // GetItem call below.
                        var itemIDs = new List<BaseItemIdType>(itemCount);
                        for (int ii = 0; ii != itemCount; ii++)
                        {
                            ItemType item = items.Items[ii];
                            bool addItemId = true;
                            // Items with no extended properties pass every filter, since none of
                            // the checked properties can be present.
                            if (item.ExtendedProperty != null && item.ExtendedProperty.Length != 0)
                            {
                                ExtendedPropertyType epTemp = null;

                                if (onlyExternalEmails)
                                {
                                    // The mere presence of the internal marker excludes the item,
                                    // whatever its value.
                                    epTemp = Array.Find(item.ExtendedProperty, ep => EWSHelperMethods.Compare(attributeSEMInternalProperty, ep.ExtendedFieldURI));
                                    if (epTemp != null)
                                    {
                                        // internal e-mail, do not rescan!
                                        addItemId = false;
                                    }
                                }

                                if (addItemId)
                                {
                                    epTemp = Array.Find(item.ExtendedProperty, ep => EWSHelperMethods.Compare(attributeHiddenProperty, ep.ExtendedFieldURI));
                                    if (epTemp != null)
                                    {
                                        // An item stays selected unless the hidden flag converts
                                        // to true.
                                        addItemId = !Convert.ToBoolean(epTemp.Item);
                                    }
                                }

                                if (addItemId)
                                {
                                    epTemp = Array.Find(item.ExtendedProperty, ep => EWSHelperMethods.Compare(rescanCountProperty, ep.ExtendedFieldURI));
                                    if (epTemp != null)
                                    {
                                        int rescanCount;
                                        // An item with a stored count is kept only when the count
                                        // parses and is below maxRescanCount. For example, with
                                        // maxRescanCount 3, counts 0 to 2 pass and 3 does not.
                                        // Text that does not parse excludes the item.
                                        addItemId = int.TryParse(Convert.ToString(epTemp.Item), out rescanCount) && rescanCount < maxRescanCount;
                                    }
                                }
                            }
                            if (addItemId)
                            {
                                var itemId = new ItemIdType();
                                itemId.Id = item.ItemId.Id;
                                itemIDs.Add(itemId);

                                // The new count is 1 for an item without the property, otherwise
                                // the stored value plus one. For example, a stored 2 becomes 3.
                                int rescanCount = 1;
                                if (item.ExtendedProperty != null)
                                {
                                    var epTemp = Array.Find(item.ExtendedProperty, ep => EWSHelperMethods.Compare(rescanCountProperty, ep.ExtendedFieldURI));
                                    if (epTemp != null && int.TryParse(Convert.ToString(epTemp.Item), out rescanCount))
                                    {
                                        rescanCount++;
                                    }
                                }

                                // SetItemField needs a message carrying the new property value,
                                // next to the path of the property being set.
                                MessageType message = new MessageType();
                                message.ExtendedProperty = new ExtendedPropertyType[1];
                                message.ExtendedProperty[0] = new ExtendedPropertyType();
                                message.ExtendedProperty[0].ExtendedFieldURI = rescanCountProperty;
                                message.ExtendedProperty[0].Item = Convert.ToString(rescanCount);

                                SetItemFieldType setItemField = new SetItemFieldType();
                                setItemField.Item = rescanCountProperty;
                                setItemField.Item1 = message;

                                var updateItem = new ItemChangeType();
                                // The change targets the original item id, including its change
                                // key as returned by FindItem.
                                updateItem.Item = item.ItemId;
                                updateItem.Updates = new ItemChangeDescriptionType[] { setItemField };

                                // The update is queued whether or not GetItem later succeeds for
                                // this item.
                                itemsToUpdate.Add(updateItem);

                                // Stops choosing ids on this page once the mails already loaded
                                // plus those chosen reach maxMailCount. The rest of the page is
                                // not examined.
                                if (ret.Count + itemIDs.Count == maxMailCount)
                                {
                                    break;
                                }
                            }
                        }
                        if (itemIDs.Count != 0)
                        {
                            var getItemShape = new ItemResponseShapeType();
                            // AllProperties with MIME content gives each wrapper the full message.
                            getItemShape.BaseShape = DefaultShapeNamesType.AllProperties;
                            getItemShape.IncludeMimeContent = true;
                            getItemShape.IncludeMimeContentSpecified = true;

                            var itemRequest = new GetItemType();
                            itemRequest.ItemIds = itemIDs.ToArray();
                            itemRequest.ItemShape = getItemShape;

                            try
                            {
                                GetItemResponseType itemResponse = WrappedBinding.Item.GetItem(itemRequest);
                                // One response message comes back per requested id. Failed ones,
                                // and ones without a message, are skipped.
                                foreach (ResponseMessageType res in itemResponse.ResponseMessages.Items)
                                {
                                    // The double cast converts through object, so a response of
                                    // another type raises InvalidCastException rather than being
                                    // skipped.
                                    var msgInfo = (ItemInfoResponseMessageType)(object)res;
                                    if ((msgInfo.ResponseClass == ResponseClassType.Success) && ((msgInfo.Items != null) && msgInfo.Items.Items.Length != 0))
                                    {
                                        // we know the type
                                        var message = msgInfo.Items.Items[0] as MessageType;
                                        if (message != null)
                                        {
                                            ((ReferenceCounter)WrappedBinding).AddReference();
                                            // The reference count was raised just above, so each
                                            // new mail wrapper holds its own reference to the
                                            // binding.
                                            ret.Add(new EWSMailboxMail(WrappedBinding, message));
                                        }
                                    }
                                }
                            }
                            catch (InvalidOperationException ex)
                            {
                                // Only an InvalidOperationException wrapping an IOException
                                // triggers the one-by-one fallback. Any other exception
                                // propagates.
                                if (!(ex.InnerException is IOException))
                                {
                                    throw;
                                }
                                // reading the whole batch failed, read the mails one by one
                                foreach (BaseItemIdType singleItemId in itemIDs)
                                {
                                    // The same request object is reused, now holding a single id
                                    // per call.
                                    itemRequest.ItemIds = new BaseItemIdType[] { singleItemId };
                                    itemRequest.ItemShape = getItemShape;
                                    try
                                    {
                                        GetItemResponseType singleItemResponse = WrappedBinding.Item.GetItem(itemRequest);
                                        foreach (ResponseMessageType res in singleItemResponse.ResponseMessages.Items)
                                        {
                                            var msgInfo = (ItemInfoResponseMessageType)(object)res;
                                            if ((msgInfo.ResponseClass == ResponseClassType.Success) && ((msgInfo.Items != null) && msgInfo.Items.Items.Length != 0))
                                            {
                                                var message = msgInfo.Items.Items[0] as MessageType;
                                                if (message != null)
                                                {
                                                    ((ReferenceCounter)WrappedBinding).AddReference();
                                                    ret.Add(new EWSMailboxMail(WrappedBinding, message));
                                                }
                                            }
                                        }
                                    }
                                    catch (InvalidOperationException singleEx)
                                    {
                                        // A single item whose read fails with an IOException is
                                        // skipped. Any other exception still propagates.
                                        if (!(singleEx.InnerException is IOException))
                                        {
                                            throw;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Ends when the folder is exhausted or enough mails are loaded. Queued counter
                // updates are written in one call before returning.
                if (root.IncludesLastItemInRange || ret.Count >= maxMailCount)
                {
                    // we have reached the end of the items to check or the counter for the rescans is full!
                    if (itemsToUpdate.Count != 0)
                    {
                        var updateItemRequest = new UpdateItemType();
                        // AlwaysOverwrite applies the new counts even if the items changed since
                        // FindItem returned their change keys.
                        updateItemRequest.ConflictResolution = ConflictResolutionType.AlwaysOverwrite;
                        updateItemRequest.MessageDisposition = MessageDispositionType.SaveOnly;
                        updateItemRequest.MessageDispositionSpecified = true;
                        updateItemRequest.ItemChanges = itemsToUpdate.ToArray();

                        WrappedBinding.Item.UpdateItem(updateItemRequest);
                    }
                    return ret;
                }
                else
                {
                    // The next page starts after the rows just seen, whether or not they were
                    // selected.
                    offset += getMaxMailCount; // check the next rows
                }
            }
            // Reached only through the break on a non-Success FindItem response.
            throw new Exception("EWSMailboxFolder :: GetMailsForRescan : Failed ; \"" + findItemRes.ResponseMessages.Items[0].MessageText + "\"");
        }

        /// <summary>
        /// Hard-deletes visible IPM.Note items received more than days days ago. IDs are collected
        /// across pages of 20 and deleted in batches once 500 are gathered or the last page is
        /// reached.
        /// </summary>
        public void DeleteMailsOlderThanDays(int days)
        {
            var parentFolders = new FolderIdType[1];
            parentFolders[0] = new FolderIdType();
            parentFolders[0].Id = _folder.FolderId.Id;

            PathToUnindexedFieldType path = new PathToUnindexedFieldType();
            path.FieldURI = UnindexedFieldURIType.itemItemClass;

            ConstantValueType cv = new ConstantValueType();
            cv.Value = "IPM.Note";

            FieldURIOrConstantType fc = new FieldURIOrConstantType();
            fc.Item = cv;

            IsEqualToType restrictTo = new IsEqualToType();
            restrictTo.FieldURIOrConstant = fc;
            restrictTo.Item = path;

            PathToUnindexedFieldType pathDaysOld = new PathToUnindexedFieldType();
            pathDaysOld.FieldURI = UnindexedFieldURIType.itemDateTimeReceived;

            ConstantValueType cvDays = new ConstantValueType();
            // The cutoff is now minus days, in UTC and XML date format. For example, days 30
            // removes mail received before the same moment 30 days ago. A negative value puts the
            // cutoff in the future.
            cvDays.Value = XmlConvert.ToString(DateTime.UtcNow.AddDays(days * (-1)), XmlDateTimeSerializationMode.Utc);

            FieldURIOrConstantType fcDays = new FieldURIOrConstantType();
            fcDays.Item = cvDays;

            // IsLessThan on the received time selects mail strictly older than the cutoff.
            IsLessThanType restrictToIsRead = new IsLessThanType();
            restrictToIsRead.FieldURIOrConstant = fcDays;
            restrictToIsRead.Item = pathDaysOld;

            var attributeHiddenProperty = new PathToExtendedFieldType();
            attributeHiddenProperty.PropertyTag = EWSMapiPropertyDefinitions.PidTagAttributeHidden;
            attributeHiddenProperty.PropertyType = MapiPropertyTypeType.Boolean;

            // Both conditions must hold: class IPM.Note and received before the cutoff.
            RestrictionType restriction = new RestrictionType();
            AndType and = new AndType();
            and.Items = new SearchExpressionType[2];
            and.Items[0] = restrictTo;
            and.Items[1] = restrictToIsRead;
            restriction.Item = and;

            ItemResponseShapeType shape = new ItemResponseShapeType();
            shape.BaseShape = DefaultShapeNamesType.IdOnly;
            shape.AdditionalProperties = new BasePathToElementType[] { attributeHiddenProperty };

            IndexedPageViewType ipview = new IndexedPageViewType();
            ipview.BasePoint = IndexBasePointType.Beginning;
            // The page size of 20 here matches the step added to the offset at the bottom of the
            // loop.
            ipview.MaxEntriesReturned = 20;
            ipview.MaxEntriesReturnedSpecified = true;

            FindItemType findItemReq = new FindItemType();
            findItemReq.ItemShape = shape;
            findItemReq.ParentFolderIds = parentFolders;
            findItemReq.Restriction = restriction;
            findItemReq.Item = ipview;

            int offset = 0;
            // Ids accumulate across pages until the batch threshold below is reached.
            var itemIDs = new List<ItemIdType>(20);
            FindItemResponseType findItemRes;
            while (true)
            {
                ipview.Offset = offset;
                findItemRes = WrappedBinding.Item.FindItem(findItemReq);
                if (findItemRes.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Success)
                {
                    break;
                }

                var root = ((FindItemResponseMessageType)findItemRes.ResponseMessages.Items[0]).RootFolder;
                var items = root.Item as ArrayOfRealItemsType;
                if (items != null && items.Items != null && items.Items.Length != 0)
                {
                    for (int ii = 0, endi = items.Items.Length; ii != endi; ii++)
                    {
                        ItemType item = items.Items[ii];
                        bool delete = false;
                        // Items without extended properties carry no hidden flag and are deleted.
                        if (item.ExtendedProperty == null || item.ExtendedProperty.Length == 0)
                        {
                            delete = true;
                        }
                        else
                        {
                            foreach (ExtendedPropertyType ep in item.ExtendedProperty)
                            {
                                // The hidden flag is found by comparing property tags ignoring
                                // case. The first matching tag decides, and a true value spares
                                // the item.
                                if (attributeHiddenProperty.PropertyTag.Equals(ep.ExtendedFieldURI.PropertyTag, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    delete = !Convert.ToBoolean(ep.Item);
                                    break;
                                }
                            }
                        }
                        if (delete)
                        {
                            itemIDs.Add(items.Items[ii].ItemId);
                        }
                    }
                }
                // Example: if every item qualifies, pages at offsets 0 through 480 collect 500
                // ids, and the batch is deleted before reaching the end of the folder.
                if (root.IncludesLastItemInRange || itemIDs.Count >= 500)
                {
                    int deleted = 0;
                    if (itemIDs.Count != 0)
                    {
                        var request = new DeleteItemType();
                        request.ItemIds = new BaseItemIdType[itemIDs.Count];
                        // HardDelete removes the items outright rather than moving them to a
                        // deleted-items folder.
                        request.DeleteType = DisposalType.HardDelete;
                        request.ItemIds = itemIDs.ToArray();

                        // A failed hard delete does not throw here; the item stays in the folder
                        // and is not counted as deleted.
                        DeleteItemResponseType response = WrappedBinding.Item.DeleteItem(request);
                        // One response message per id; only successful ones count toward the
                        // offset correction below.
                        foreach (ResponseMessageType message in response.ResponseMessages.Items)
                        {
                            if (message.ResponseClass == ResponseClassType.Success)
                            {
                                deleted++;
                            }
                        }
                    }
                    // Returns only after the final batch has been sent.
                    if (root.IncludesLastItemInRange)
                    {
                        return;
                    }
                    // Deleted items no longer occupy rows, so the offset steps back by their
                    // number. In the example above, offset 480 minus 500 deleted gives -20, and
                    // adding 20 restarts at 0.
                    offset -= deleted;
                    itemIDs.Clear();
                }
                // The offset grows by 20, the page size set above, less the number of items
                // deleted in the batch.
                offset += 20; // check the next rows
            }
            // Reached only through the break on a non-Success FindItem response.
            throw new Exception("EWSMailboxFolder :: GetMailsOlderThanDays : Failed ; \"" + findItemRes.ResponseMessages.Items[0].MessageText + "\"");
        }

        /// <summary>
        /// Deletes every visible IPM.Note item through the age-based deletion.
        /// </summary>
        public void EmptyFolder()
        {
            // days -100 puts the cutoff 100 days in the future, so every item received before then
            // matches.
            DeleteMailsOlderThanDays(-100);
        }
    }
}
