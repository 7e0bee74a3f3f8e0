/*
 * Wraps one Exchange Web Services folder and runs mailbox operations on it by building EWS request
 * objects and sending them through the shared, reference-counted service binding held by the base
 * class. The read operations (counting mail, listing item summaries, picking mails for rescan,
 * deleting old mail) share one pattern: restrict FindItem to items of class IPM.Note in this
 * folder, ask for IDs plus a few extended properties, and page through the results with an indexed
 * view until the server reports the last item in range. Items whose hidden attribute is true are
 * left out along the way. Each new folder or mail wrapper handed out here is created right after
 * an AddReference call on the binding, so each wrapper accounts for one reference. Non-success
 * server responses become plain exceptions carrying the server's message text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Datatypes.Collections;
using PellaLor.Common.Net.Mail;
using PellaLor.Exchange.Ex2019WebServices;


namespace PellaLor.Exchange.Platform.Exchange.Server.Operations.EWS.Exchange2019
{
	/// <summary>
	/// Folder-level implementation of IMailboxFolder for the EWS binding; item-level state (binding
	/// and ID) lives in the EWSMailboxItem base, which receives this folder's ID.
	/// </summary>
	internal sealed class EWSMailboxFolder : EWSMailboxItem, IMailboxFolder
	{
		/// <summary>
		/// Folder description as received from the server at construction; its FolderId scopes
		/// every request below, and DisplayName and ParentFolderId are read from it without a new
		/// server call.
		/// </summary>
		private readonly BaseFolderType _folder;
		/// <summary>
		/// Local list of child folder wrappers; GetSubFolder searches it before querying the
		/// server, and AddFolder and GetSubFolder append new wrappers to it, each step only when
		/// the list is not null.
		/// </summary>
		private readonly List<IMailboxFolder> _subFolders;


	#region "constructors / destructor"

		/// <summary>
		/// Constructor
		/// </summary>
		internal EWSMailboxFolder(ReferenceCountedObject<ExchangeServiceBinding> wrappedBinding, BaseFolderType folder)
			: base(wrappedBinding, folder.FolderId.Id)
		{
			// folder must be non-null with a FolderId, because the base constructor call already
			// reads folder.FolderId.Id; in this file every construction is preceded by
			// WrappedBinding.AddReference, so the new wrapper accounts for one binding reference.
			_folder = folder;
		}

	#endregion


	#region "public methods & properties"

		/// <summary>
		/// Gets display name of folder
		/// </summary>
		public string DisplayName
		{
			get
			{
				// Served from the stored folder description, so no request reaches the server.
				return _folder.DisplayName;
			}
		}


		/// <summary>
		/// Mails items count in folder
		/// </summary>
		public uint MailItemCount
		{
			get
			{
				// Counts the visible mail items by paging FindItem over this folder; a
				// single-element ID array scopes the search to this folder only.
				FolderIdType[] parentFolderId = new FolderIdType[1];
				parentFolderId[0] = new FolderIdType();
				parentFolderId[0].Id = _folder.FolderId.Id;

				PathToUnindexedFieldType itemClassField = new PathToUnindexedFieldType();
				itemClassField.FieldURI = UnindexedFieldURIType.itemItemClass;
				ConstantValueType itemClass = new ConstantValueType();
				// IsEqualTo compares the item class exactly, so only items whose class is exactly
				// IPM.Note match; classes that add a suffix to it are not counted.
				itemClass.Value = "IPM.Note";
				FieldURIOrConstantType itemClassConstant = new FieldURIOrConstantType();
				itemClassConstant.Item = itemClass;

				IsEqualToType searchExpression = new IsEqualToType();
				searchExpression.FieldURIOrConstant = itemClassConstant;
				searchExpression.Item = itemClassField;

				RestrictionType restriction = new RestrictionType();
				restriction.Item = searchExpression;

				// The hidden attribute is requested as an extended property so hidden items can be
				// excluded on the client, since the restriction only filters by class.
				PathToExtendedFieldType attributeHiddenProperty = new PathToExtendedFieldType();
				attributeHiddenProperty.PropertyTag = EWSMapiPropertyDefinitions.PidTagAttributeHidden;
				attributeHiddenProperty.PropertyType = MapiPropertyTypeType.Boolean;

				ItemResponseShapeType itemShape = new ItemResponseShapeType();
				// IdOnly plus the one extended property keeps each page small; nothing beyond the
				// hidden flag is needed to count.
				itemShape.BaseShape = DefaultShapeNamesType.IdOnly;
				itemShape.AdditionalProperties = new BasePathToElementType[] { attributeHiddenProperty };

				// Page size for the indexed view; the offset below advances by this amount per
				// round trip.
				const int MaxEntriesReturned = 50;
				IndexedPageViewType itemView = new IndexedPageViewType();
				itemView.BasePoint = IndexBasePointType.Beginning;
				itemView.MaxEntriesReturned = MaxEntriesReturned;
				itemView.MaxEntriesReturnedSpecified = true;

				FindItemType findItemRequest = new FindItemType();
				findItemRequest.ItemShape = itemShape;
				findItemRequest.ParentFolderIds = parentFolderId;
                findItemRequest.Restriction = restriction;
				findItemRequest.Item = itemView;

				// Running total; uint because the count cannot be negative and is returned as
				// uint.
				uint mailItemCount = 0;
				int offset = 0;
				
				while (true)
				{
					// The same request object is reused for every page, so only the offset changes
					// between calls.
					itemView.Offset = offset;
					FindItemResponseType findItemResponse = WrappedBinding.Item.FindItem(findItemRequest);

					// Any non-success page aborts the whole count with an exception, so a partial
					// total is never returned.
					if (findItemResponse.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Success)
						throw new Exception("EWSMailboxFolder :: MailItemCount : Failed ; \"" + findItemResponse.ResponseMessages.Items[0].MessageText + "\"");

					FindItemParentType findItemParent = (findItemResponse.ResponseMessages.Items[0] as FindItemResponseMessageType).RootFolder;
					ArrayOfRealItemsType items = findItemParent.Item as ArrayOfRealItemsType;
					// An empty or missing item array still falls through to the
					// IncludesLastItemInRange check, so an empty folder returns 0 after one
					// request.
					if (items != null && items.Items != null && items.Items.Length != 0)
					{
						for (int itemsIndex = items.Items.Length, i = 0; i != itemsIndex; ++i)
						{
							ItemType item = items.Items[i];

							// The server leaves out extended properties that are not set on the
							// item, so an item with none has no hidden flag and is counted.
							if (item.ExtendedProperty == null || item.ExtendedProperty.Length == 0)
							{
								++mailItemCount;
								continue;
							}

							ExtendedPropertyType[] extProps = item.ExtendedProperty;

							// Locates the hidden attribute among the returned properties by
							// comparing each property path with the requested one through
							// EWSHelperMethods.Compare.
							ExtendedPropertyType attribHiddenExtProp = Array.Find(
								extProps,
								delegate(ExtendedPropertyType ep)
								{
									return EWSHelperMethods.Compare(attributeHiddenProperty, ep.ExtendedFieldURI);
								});
							// Convert.ToBoolean parses the textual value sent by the server; an
							// item is skipped only when the flag is present and true, otherwise it
							// is counted.
							if (attribHiddenExtProp != null && System.Convert.ToBoolean(attribHiddenExtProp.Item))
								continue;

							++mailItemCount;
						}
					}

					// we are ready if IncludesLastItemInRange equals true
					if (findItemParent.IncludesLastItemInRange)
						break;

					// Example: with 120 matching items the loop requests offsets 0, 50 and 100;
					// the third page holds 20 items and reports the last item in range, ending
					// with a count of at most 120.
					offset += MaxEntriesReturned;
				}

				return mailItemCount;
			}
		}


		/// <summary>
		/// Add e-mail to folder
		/// </summary>
		/// <param name="mail">IMail</param>
		/// <param name="markAsRead">bool</param>
		public void AddMail(IMail mail, bool markAsRead, bool setBypassSCL, int junkEmailMoveStamp, bool junkEmailMoveStampDefined)
		{
			// Saves one MIME message as a new item in this folder, with optional extended
			// properties that set message flags and spam-filter stamps.
			CreateItemType createMail = new CreateItemType();
			// SaveOnly stores the message in SavedItemFolderId without sending it to any
			// recipient.
			createMail.MessageDisposition = MessageDispositionType.SaveOnly;
			createMail.MessageDispositionSpecified = true;
			createMail.SavedItemFolderId = new TargetFolderIdType();
			createMail.SavedItemFolderId.Item = _folder.FolderId;
			createMail.Items = new NonEmptyArrayOfAllItemsType();

			// Message-flags value: a base of 4 with the lowest bit set when markAsRead is true.
			// Example: markAsRead = true gives 4 | 1 = 5, written as "5"; false leaves "4".
			int extPropCount = 4;
			extPropCount |= (markAsRead ? 1 : 0);

			// Capacity 4 covers the most properties this method can add: message flags, spam
			// level, phishing level and the junk move stamp.
			List<ExtendedPropertyType> extProps = new List<ExtendedPropertyType>(4);

			PathToExtendedFieldType messageFlagsProperty = new PathToExtendedFieldType();
			messageFlagsProperty.PropertyTag = EWSMapiPropertyDefinitions.PidTagMessageFlags;
			messageFlagsProperty.PropertyType = MapiPropertyTypeType.Integer;
			ExtendedPropertyType messageFlagsProp = new ExtendedPropertyType();
			messageFlagsProp.ExtendedFieldURI = messageFlagsProperty;
			// The invariant culture keeps the number free of culture-specific formatting in the
			// request.
			messageFlagsProp.Item = extPropCount.ToString(CultureInfo.InvariantCulture);
			extProps.Add(messageFlagsProp);

			// The spam and phishing confidence levels are written only when setBypassSCL is true,
			// using the constant values defined in EWSMapiPropertyDefinitions.
			if (setBypassSCL)
			{
				PathToExtendedFieldType contentFilterSpamConfidenceLevelProperty = new PathToExtendedFieldType();
				contentFilterSpamConfidenceLevelProperty.PropertyTag = EWSMapiPropertyDefinitions.PidTagContentFilterSpamConfidenceLevel;
				contentFilterSpamConfidenceLevelProperty.PropertyType = MapiPropertyTypeType.Integer;
				ExtendedPropertyType contentFilterSpamConfidenceLevelProp = new ExtendedPropertyType();
				contentFilterSpamConfidenceLevelProp.ExtendedFieldURI = contentFilterSpamConfidenceLevelProperty;
				contentFilterSpamConfidenceLevelProp.Item = EWSMapiPropertyDefinitions.NO_SPAM_SCL_VALUE;
				extProps.Add(contentFilterSpamConfidenceLevelProp);

				PathToExtendedFieldType contentFilterPhishingConfidenceLevelProperty = new PathToExtendedFieldType();
				contentFilterPhishingConfidenceLevelProperty.PropertyTag = EWSMapiPropertyDefinitions.PidTagContentFilterPhishingConfidenceLevel;
				contentFilterPhishingConfidenceLevelProperty.PropertyType = MapiPropertyTypeType.Integer;
				ExtendedPropertyType contentFilterPhishingConfidenceLevelProp = new ExtendedPropertyType();
				contentFilterPhishingConfidenceLevelProp.ExtendedFieldURI = contentFilterPhishingConfidenceLevelProperty;
				contentFilterPhishingConfidenceLevelProp.Item = EWSMapiPropertyDefinitions.NO_PHISHING_PCL_VALUE;
				extProps.Add(contentFilterPhishingConfidenceLevelProp);

				// The junk move stamp is nested inside the setBypassSCL branch, so
				// junkEmailMoveStampDefined has no effect when setBypassSCL is false.
				if (junkEmailMoveStampDefined)
				{
					//////////////////////////////////////////////////////////////////
					//	We must set only one JunkEmailMoveStamp				 			
					//	http://mapi.3m.com/?view=flat#mapi-PR_INTERNET_MAIL_OVERRIDE_FORMAT_W
					//	https://docs.microsoft.com/en-us/exchange/troubleshoot/antispam-and-antimalware/antispam-stamps-on-email-message-headers

			
					PathToExtendedFieldType junkEmailMoveStampProperty = new PathToExtendedFieldType();
					// Named property in the public-strings property set, addressed by name and not
					// by tag, unlike the tagged properties above.
					junkEmailMoveStampProperty.PropertySetId = EWSMapiPropertyDefinitions.PS_PUBLIC_STRINGS_NAMESPACE_STR;
					junkEmailMoveStampProperty.PropertyName = "http://schemas.microsoft.com/exchange/junkemailmovestamp";
					junkEmailMoveStampProperty.PropertyType = MapiPropertyTypeType.Integer;

					ExtendedPropertyType junkEmailMoveStampProp = new ExtendedPropertyType();
					junkEmailMoveStampProp.ExtendedFieldURI = junkEmailMoveStampProperty;
					// Written as an invariant-culture integer string, as with the message flags.
					junkEmailMoveStampProp.Item = junkEmailMoveStamp.ToString(CultureInfo.InvariantCulture);
					extProps.Add(junkEmailMoveStampProp);
				}
			}


			// The message body is sent as base64 MIME, so the server builds the item from the raw
			// message, including its headers and attachments.
			MessageType message = new MessageType();
			message.MimeContent = new MimeContentType();
			// Only the first Length bytes of InternalBuffer are encoded; the buffer is disposed by
			// the using statement as soon as the string is built.
			using(IASCIIStringBuffer mailBuffer = mail.GetMailBuffer())
				message.MimeContent.Value = System.Convert.ToBase64String(mailBuffer.InternalBuffer, 0, mailBuffer.Length);

			// Setting the class to IPM.Note lets the item match the IPM.Note restriction used by
			// the search methods in this class.
			message.ItemClass = "IPM.Note";
			message.IsRead = markAsRead;
			// IsReadSpecified must be true or the serializer leaves IsRead out of the request.
			message.IsReadSpecified = true;
			if (extProps.Count != 0)
				message.ExtendedProperty = extProps.ToArray();

			createMail.Items.Items = new ItemType[] { message };
			// Only the first response message is checked, which matches the single item sent in
			// this request.
			CreateItemResponseType createMailResponse = WrappedBinding.Item.CreateItem(createMail);
			if (createMailResponse.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Success)
				throw new Exception("EWSMailboxFolder :: AddMail(IMailboxMail mail, bool markAsRead) :: Failed ; \"" + createMailResponse.ResponseMessages.Items[0].MessageText + "\"");
		}


		/// <summary>
		/// Add folder to exchange mailbox
		/// </summary>
		/// <param name="folderName">string</param>
		/// <returns><see cref="IMailboxFolder"></see></returns>
		public IMailboxFolder AddFolder(string folderName)
		{
            // Creates a child folder of this folder with the given display name and returns a
            // wrapper for it.
            FolderType folder = new FolderType();
            folder.DisplayName = folderName;

            TargetFolderIdType targetFolderID = new TargetFolderIdType();
			// The new folder's parent is this folder's ID, taken from the stored description.
			targetFolderID.Item = _folder.FolderId;

			CreateFolderType newFolder = new CreateFolderType();
			newFolder.Folders = new BaseFolderType[] { folder };
			newFolder.ParentFolderId = targetFolderID;

			CreateFolderResponseType createFolderResponse = WrappedBinding.Item.CreateFolder(newFolder);
			// The response is cast with as, so its Folders array supplies the new folder's server
			// ID for the wrapper.
			FolderInfoResponseMessageType folderResponseMessage = createFolderResponse.ResponseMessages.Items[0] as FolderInfoResponseMessageType;
			if (folderResponseMessage.ResponseClass != ResponseClassType.Success)
				throw new Exception("EWSMailboxFolder :: AddFolder :: Failed ; \"" + folderResponseMessage.MessageText + "\"");

			// The reference is taken only after the server reports success, so a failed create
			// leaves the binding's count unchanged.
			WrappedBinding.AddReference();
			
			// The wrapper is built from the folder object returned by the server, which carries
			// the new folder's ID.
			IMailboxFolder subFolder = new EWSMailboxFolder(WrappedBinding, folderResponseMessage.Folders[0]);
			if (_subFolders != null)
				_subFolders.Add(subFolder);

            // The returned wrapper holds its own binding reference, taken above.
            return subFolder;
		}


		/// <summary>
		/// Returns sub folder by folder name
		/// </summary>
		/// <param name="folderName">string</param>
		/// <returns>IMailboxFolder</returns>
		public IMailboxFolder GetSubFolder(string folderName)
		{
			// Looks in the local list first with a case-insensitive display-name match and returns
			// the first hit without a server call.
			if (_subFolders != null)
			{
				foreach (IMailboxFolder folder in _subFolders)
				{
					if (Functions.StringCompareIgnoreCase(folder.DisplayName, folderName))
						return folder;
				}
			}

			// Server lookup path: a shallow FindFolder under this folder filtered by display name.
			FolderIdType[] parentFolderId = new FolderIdType[1];
			parentFolderId[0] = new FolderIdType();
			parentFolderId[0].Id = _folder.FolderId.Id;

			PathToUnindexedFieldType parentFolderIdField = new PathToUnindexedFieldType();
			parentFolderIdField.FieldURI = UnindexedFieldURIType.folderParentFolderId;

			PathToUnindexedFieldType displayNameField = new PathToUnindexedFieldType();
			displayNameField.FieldURI = UnindexedFieldURIType.folderDisplayName;

			FolderResponseShapeType findFolderShape = new FolderResponseShapeType();
			findFolderShape.BaseShape = DefaultShapeNamesType.IdOnly;
			// The parent ID and display name are requested with the IDs so the returned folder
			// description can serve ParentFolderID and DisplayName on the new wrapper.
			findFolderShape.AdditionalProperties = new BasePathToElementType[] { parentFolderIdField, displayNameField };

			PathToUnindexedFieldType findFolderField = new PathToUnindexedFieldType();
			findFolderField.FieldURI = UnindexedFieldURIType.folderDisplayName;

			ConstantValueType folderNameConstValue = new ConstantValueType();
			folderNameConstValue.Value = folderName;

			ContainsExpressionType containsType = new ContainsExpressionType();
			containsType.Constant = folderNameConstValue;
			containsType.Item = findFolderField;
			// IgnoreCase together with FullString mode matches the whole display name without
			// regard to case, the same rule as the local list lookup above.
			containsType.ContainmentComparison = ContainmentComparisonType.IgnoreCase;
			containsType.ContainmentComparisonSpecified = true;
			containsType.ContainmentMode = ContainmentModeType.FullString;
			containsType.ContainmentModeSpecified = true;

			RestrictionType restriction =  new RestrictionType();
			restriction.Item = containsType;

			FindFolderType findFolder = new FindFolderType();
			// Shallow traversal limits the search to direct children, so a folder of the same name
			// deeper in the tree is not found.
			findFolder.Traversal = FolderQueryTraversalType.Shallow;
			findFolder.ParentFolderIds = parentFolderId;
			findFolder.FolderShape = findFolderShape;
			findFolder.Restriction = restriction;

			FindFolderResponseType findFolderResponse = WrappedBinding.Item.FindFolder(findFolder);

			ResponseMessageType responseMessage = findFolderResponse.ResponseMessages.Items[0];
			if (responseMessage.ResponseClass != ResponseClassType.Success)
				throw new Exception("EWSMailboxFolder :: GetSubFolder :: Failed ; \"" + responseMessage.MessageText + "\"");
			
			BaseFolderType[] folders = (responseMessage as FindFolderResponseMessageType).RootFolder.Folders;
			// No match returns null and takes no binding reference.
			if(folders.Length == 0)
				return null;

			WrappedBinding.AddReference();

			// When several children match, the first one returned by the server is used.
			EWSMailboxFolder subFolder = new EWSMailboxFolder(WrappedBinding, folders[0]);
			if (_subFolders != null)
				_subFolders.Add(subFolder);

			return subFolder;
		}


		/// <summary>
		/// Gets the id of the parent folder
		/// </summary>
		public string ParentFolderID
		{
			get
			{
				// Returns null when the stored description or its parent ID is missing, instead of
				// throwing.
				return (_folder == null || _folder.ParentFolderId == null ? null : _folder.ParentFolderId.Id);
			}
		}


		/// <summary>
		/// Returns mail item primitives for the current folder items
		/// </summary>
		/// <returns><see cref="MailItemPrimitiveList"/></returns>
		public MailItemPrimitiveList GetMailItemPrimitives()
		{
			////////////////////////////////////////////////////////////////////////
			// declaring template parameters

			// we need to limit our search parameters to our mail box folder
			FolderIdType[] parentFolderId = new FolderIdType[1];
			// Builds a summary (ID, subject, sender, received time, attachment flag) for each
			// visible IPM.Note item in this folder, paging 40 items per request.
			parentFolderId[0] = new FolderIdType();
			parentFolderId[0].Id = _folder.FolderId.Id;
			
			//////////////////////////////
			// we need search parameters for information store objects => we need to declare our search parameters
			// at first the resctrictions (FindItemType.Restriction) => PathToUnindexedFieldType, can not be a PathToExtendedFieldType?
			// we can also use DistinguishedPropertySetType = { PublicStrings, InternetHeaders, CalendarAssistant, UnifiedMessaging, Common, Appointment, Meeting, Log, Messaging, Note, PostRss, Task, Address, UnifiedMessaging, PersonDocument, RecipientProperties }
			// or CommonPropertySetIdType (https://msdn.microsoft.com/en-us/library/office/aa563812%28v=exchg.140%29.aspx) = { Address, Appointement, Common, InternetHeaders, PublicStrings }
			// or MapiPropertyTypeType (http://msdn.microsoft.com/en-us/library/exchange/office/aa565261%28v=exchg.150%29.aspx) = { ApplicationTime, Binary, Boolean, CLSID, Currency, Double, Float, Integer, Long, SystemTime, String, ... }
			// to create our ExtendedProperty => http://msdn.microsoft.com/en-us/library/exchange/office/aa580790%28v=exchg.150%29.aspx
			PathToUnindexedFieldType itemClassField = new PathToUnindexedFieldType();
			itemClassField.FieldURI = UnindexedFieldURIType.itemItemClass;
			ConstantValueType itemClass = new ConstantValueType();
			itemClass.Value = "IPM.Note";
			FieldURIOrConstantType itemClassConstant = new FieldURIOrConstantType();
			itemClassConstant.Item = itemClass;

			//////////////////////////////////////////////////
			// creating the FindItemType objects
			IsEqualToType searchExpression = new IsEqualToType();
			searchExpression.FieldURIOrConstant = itemClassConstant;
			searchExpression.Item = itemClassField;

			RestrictionType restriction = new RestrictionType();
			restriction.Item = searchExpression;

			PathToExtendedFieldType attributeHiddenProperty = new PathToExtendedFieldType();
			attributeHiddenProperty.PropertyTag = EWSMapiPropertyDefinitions.PidTagAttributeHidden;
			attributeHiddenProperty.PropertyType = MapiPropertyTypeType.Boolean;

			// Subject, From, DateTimeReceived and HasAttachments are requested with the ID so no
			// second fetch per item is needed.
			PathToUnindexedFieldType itemSubjectField = new PathToUnindexedFieldType();
			itemSubjectField.FieldURI = UnindexedFieldURIType.itemSubject;

			PathToUnindexedFieldType messageFromField = new PathToUnindexedFieldType();
			messageFromField.FieldURI = UnindexedFieldURIType.messageFrom;

			PathToExtendedFieldType attributeSenderSmtp = new PathToExtendedFieldType();
			// The sender's SMTP address is asked for as an extended property, because the From
			// element may carry only a display name.
			attributeSenderSmtp.PropertyTag = EWSMapiPropertyDefinitions.PidTagSenderSmtpAddress;
			attributeSenderSmtp.PropertyType = MapiPropertyTypeType.String;

			PathToUnindexedFieldType itemDateTimeReceivedField = new PathToUnindexedFieldType();
			itemDateTimeReceivedField.FieldURI = UnindexedFieldURIType.itemDateTimeReceived;

			PathToUnindexedFieldType itemHasAttachments = new PathToUnindexedFieldType();
			itemHasAttachments.FieldURI = UnindexedFieldURIType.itemHasAttachments;

			ItemResponseShapeType itemShape = new ItemResponseShapeType();
			itemShape.BaseShape = DefaultShapeNamesType.IdOnly;
			itemShape.AdditionalProperties = 
				new BasePathToElementType[] { 
					attributeHiddenProperty,
					attributeSenderSmtp,
					itemSubjectField,
					messageFromField,
					itemDateTimeReceivedField,
					itemHasAttachments
				};
			// MIME content is neither requested nor marked as specified, so message bodies are not
			// part of the page.
			itemShape.IncludeMimeContent = false;
			itemShape.IncludeMimeContentSpecified = false;
			
			//extension of FindItemType to determine the range of entrys
			const int MaxEntriesReturned = 40;
			IndexedPageViewType itemView = new IndexedPageViewType();
			itemView.BasePoint = IndexBasePointType.Beginning;
			itemView.MaxEntriesReturned = MaxEntriesReturned;
			itemView.MaxEntriesReturnedSpecified = true;

			FindItemType findItemRequest = new FindItemType();
			findItemRequest.ItemShape = itemShape;
			findItemRequest.ParentFolderIds = parentFolderId;
			findItemRequest.Restriction = restriction;
			findItemRequest.Item = itemView;

			MailItemPrimitiveList mailItems = new MailItemPrimitiveList(40);
			int offset = 0;

			FindItemResponseType findItemResponse;
			while (true)
			{
				// The request object is reused, so only the offset is reset for each page.
				itemView.Offset = offset;
				findItemResponse = WrappedBinding.Item.FindItem(findItemRequest);
				// Any missing part of the response or a non-success class leaves the loop; the
				// checks after the loop then throw with a message naming which condition was hit.
				if (findItemResponse == null ||
					findItemResponse.ResponseMessages == null ||
					findItemResponse.ResponseMessages.Items == null ||
					findItemResponse.ResponseMessages.Items.Length == 0 ||
					findItemResponse.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Success)
					break;
				
				FindItemResponseMessageType findItemResponseMessage = findItemResponse.ResponseMessages.Items[0] as FindItemResponseMessageType;
				// If the first message is not a FindItemResponseMessageType, or has no root
				// folder, nothing is collected from that round and the offset still advances.
				if (findItemResponseMessage != null)
				{

					FindItemParentType findItemParent = findItemResponseMessage.RootFolder;
					if (findItemParent != null)
					{
						ArrayOfRealItemsType realItemsArray = findItemParent.Item as ArrayOfRealItemsType;
						if (realItemsArray != null && realItemsArray.Items != null && realItemsArray.Items.Length != 0)
						{
							for (int itemsIndex = realItemsArray.Items.Length, i = 0; i != itemsIndex; ++i)
							{
								// loop around the items to pick out all items, not explicitly shown in the outlook sent folder 
								// (= http://msdn.microsoft.com/en-us/library/office/ff829318.aspx => ArrayOfRealItemsType, if not shown, attribute will be true)

								bool isItemShown = true;
								// Items that are not messages or that lack an ID are skipped and
								// do not appear in the result.
								MessageType item = realItemsArray.Items[i] as MessageType;
								if (item != null && item.ItemId != null && item.ItemId.Id != null)
								{
									string sender = null;

									// First try to get SMTP address from all extended properties
									if (item.ExtendedProperty != null && item.ExtendedProperty.Length != 0)
									{
										ExtendedPropertyType[] extProps = item.ExtendedProperty;

										// An item whose hidden flag is true is marked not shown
										// and skipped; an item without the flag counts as shown.
										ExtendedPropertyType hiddenExtProp = Array.Find(
											extProps,
											delegate(ExtendedPropertyType ep)
											{
												return EWSHelperMethods.Compare(attributeHiddenProperty, ep.ExtendedFieldURI);
											});
										// Hidden objects are skipped
										if (hiddenExtProp != null && Convert.ToBoolean(hiddenExtProp.Item))
											isItemShown = false;

										if (isItemShown)
										{
											ExtendedPropertyType senderSmtp = Array.Find(
												extProps,
												delegate(ExtendedPropertyType ep)
												{
													return EWSHelperMethods.Compare(attributeSenderSmtp, ep.ExtendedFieldURI);
												});
											// The SMTP address is taken from the extended property
											// when present; otherwise sender stays null for the
											// fallback below.
											if (senderSmtp != null)
												sender = Convert.ToString(senderSmtp.Item);
										}
									}

									// try to get sender address from "from" element
									if (isItemShown)
									{
										// Sender fallback order: SMTP extended property, then the
										// From mailbox's Name, then the literal "<>". Example: no
										// SMTP property and From name "Sales" gives "Sales";
										// neither present gives "<>".
										if (string.IsNullOrEmpty(sender))
											sender = item.From != null && item.From.Item != null && !string.IsNullOrEmpty(item.From.Item.Name) ? item.From.Item.Name : "<>";

										// An empty or null subject is replaced with "[NO
										// SUBJECT]", so every summary carries a non-empty subject.
										mailItems.Add(
											new MailItemPrimitive(
												item.ItemId.Id,
												string.IsNullOrEmpty(item.Subject) ? "[NO SUBJECT]" : item.Subject,
												sender,
												item.DateTimeReceived,
												item.HasAttachments));
									}
								}
							}
						}// if (realItemsArray != null && realItemsArray.Items != null && realItemsArray.Items.Length != 0)

						// we are ready if IncludesLastItemInRange equals true
						if (findItemParent.IncludesLastItemInRange)
							return mailItems;
					} // if (findItemParent != null)
				} // if (findItemResponseMessage != null)

				// Example: with 90 matching items the pages start at 0, 40 and 80, and the third
				// one ends the listing.
				offset += MaxEntriesReturned;
			}

			// Reached only through the break above; the checks run in the same order as the break
			// conditions, so the first one that holds decides the message.
			if (findItemResponse == null)
				throw new Exception("EWSMailboxFolder :: GetMailItemPrimitives : Failed ; FindItemResponseType == null");

			if (findItemResponse.ResponseMessages == null)
				throw new Exception("EWSMailboxFolder :: GetMailItemPrimitives : Failed ; FindItemResponseType.ResponseMessages == null");

			if (findItemResponse.ResponseMessages.Items == null)
				throw new Exception("EWSMailboxFolder :: GetMailItemPrimitives : Failed ; FindItemResponseType.ResponseMessages.Items == null");

			if (findItemResponse.ResponseMessages.Items.Length == 0)
				throw new Exception("EWSMailboxFolder :: GetMailItemPrimitives : Failed ; FindItemResponseType.ResponseMessages.Items.Length == 0");

			// All structural checks passed, so the break was caused by a non-success response
			// class and the server's text is reported.
			throw new Exception("EWSMailboxFolder :: GetMailItemPrimitives : Failed ; \"" + findItemResponse.ResponseMessages.Items[0].MessageText + "\"");
		}


		/// <summary>
		/// Returns mails for rescan
		/// </summary>
		public AutoDisposableList<IMailboxMail> GetMailsForRescan(bool onlyUnread, int maxMailCount, int maxRescanCount, bool isPublicFolder, bool onlyExternalEmails)
		{
			////////////////////////////////////////////////////////////////////////
			// declaring template parameters

			// we need to limit our search parameters to our mail box folder
			FolderIdType[] parentFolderId = new FolderIdType[1];
			// Picks up to maxMailCount visible IPM.Note mails whose rescan counter is below
			// maxRescanCount, fetches them in full with MIME content, and raises each picked
			// mail's counter by one on the server.
			parentFolderId[0] = new FolderIdType();
			parentFolderId[0].Id = _folder.FolderId.Id;

			//////////////////////////////
			// we need search parameters for information store objects => we need to declare our search parameters
			// at first the resctrictions (FindItemType.Restriction) => PathToUnindexedFieldType, can not be a PathToExtendedFieldType?
			// we can also use DistinguishedPropertySetType = { PublicStrings, InternetHeaders, CalendarAssistant, UnifiedMessaging, Common, Appointment, Meeting, Log, Messaging, Note, PostRss, Task, Address, UnifiedMessaging, PersonDocument, RecipientProperties }
			// or CommonPropertySetIdType (https://msdn.microsoft.com/en-us/library/office/aa563812%28v=exchg.140%29.aspx) = { Address, Appointement, Common, InternetHeaders, PublicStrings }
			// or MapiPropertyTypeType (http://msdn.microsoft.com/en-us/library/exchange/office/aa565261%28v=exchg.150%29.aspx) = { ApplicationTime, Binary, Boolean, CLSID, Currency, Double, Float, Integer, Long, SystemTime, String, ... }
			// to create our ExtendedProperty => http://msdn.microsoft.com/en-us/library/exchange/office/aa580790%28v=exchg.150%29.aspx
			PathToUnindexedFieldType itemClassField = new PathToUnindexedFieldType();
			itemClassField.FieldURI = UnindexedFieldURIType.itemItemClass;
			ConstantValueType itemClass = new ConstantValueType();
			itemClass.Value = "IPM.Note";
			FieldURIOrConstantType itemClassConstant = new FieldURIOrConstantType();
			itemClassConstant.Item = itemClass;

			IsEqualToType searchExpression = new IsEqualToType();
			searchExpression.FieldURIOrConstant = itemClassConstant;
			searchExpression.Item = itemClassField;

			// Unread - item is a message and not read
			// we need to consider wether the user wanted to scan unread objects
			// => create PathToUnindexedFieldType to reset availability status of objects,
			// => create FieldURIOrConstantType to create the constant
			// => create IsEqualToType, which extends SearchExpressionType = http://msdn.microsoft.com/en-us/library/office/aa580180%28v=exchg.150%29.aspx
			IsEqualToType resultSearchExpression = null;
			// With onlyUnread, a second condition IsRead == "0" is built and joined with the class
			// condition below.
			if (onlyUnread)
			{
				PathToUnindexedFieldType isReadField = new PathToUnindexedFieldType();
				isReadField.FieldURI = UnindexedFieldURIType.messageIsRead;
				FieldURIOrConstantType isReadConstant = new FieldURIOrConstantType();
				ConstantValueType isReadValue = new ConstantValueType();
				isReadValue.Value = "0";
				isReadConstant.Item = isReadValue;

				resultSearchExpression = new IsEqualToType();
				resultSearchExpression.FieldURIOrConstant = isReadConstant;
				resultSearchExpression.Item = isReadField;
			}

			// we need SearchExpressionType to search for all items of a class
			SearchExpressionType matchClassType = searchExpression;
			SearchExpressionType matchUnreadType = resultSearchExpression;

			RestrictionType restriction = new RestrictionType();

			// we need to regard AndType to give multiple search parameter => http://msdn.microsoft.com/en-us/library/office/aa462493%28v=exchg.140%29.aspx
			if (onlyUnread)
			{
				// AndType requires both conditions, so only unread IPM.Note items are returned.
				AndType searchParameters = new AndType();
				searchParameters.Items = new SearchExpressionType[2] { matchClassType, matchUnreadType };
				restriction.Item = searchParameters;
			}
			else
			{
				restriction.Item = matchClassType;
			}

			//////////////////////////////
			// we need to define ExtendedProperty => SEM namespace and property name for the information store because of custom arguments
			PathToExtendedFieldType rescanCountProperty = new PathToExtendedFieldType();
			// Per-item rescan counter stored as a named integer property in the SEM property set;
			// this method reads it to filter and writes it back raised by one.
			rescanCountProperty.PropertySetId = EWSMapiPropertyDefinitions.SEMNamespaceStr;
			rescanCountProperty.PropertyName = "http://www.pellalor.com/SEM/rescan/count";
			rescanCountProperty.PropertyType = MapiPropertyTypeType.Integer;

			PathToExtendedFieldType attributeHiddenProperty = new PathToExtendedFieldType();
			attributeHiddenProperty.PropertyTag = EWSMapiPropertyDefinitions.PidTagAttributeHidden;
			attributeHiddenProperty.PropertyType = MapiPropertyTypeType.Boolean;

			// Named boolean property in the SEM set; when onlyExternalEmails is true, any item
			// that carries it is skipped, whatever its value.
			PathToExtendedFieldType attributeSEMInternalProperty = new PathToExtendedFieldType();
			attributeSEMInternalProperty.PropertySetId = EWSMapiPropertyDefinitions.SEMNamespaceStr;
			attributeSEMInternalProperty.PropertyName = "SEMIsInternalEmail";
			attributeSEMInternalProperty.PropertyType = MapiPropertyTypeType.Boolean;

			//////////////////////////////
			//we need to create the ItemResponseShapeType for the FindItemType
			ItemResponseShapeType itemShape = new ItemResponseShapeType();
			itemShape.BaseShape = DefaultShapeNamesType.IdOnly;
			// The internal-mail property is requested only when it is used for filtering.
			if (onlyExternalEmails)
				itemShape.AdditionalProperties = new BasePathToElementType[] { rescanCountProperty, attributeHiddenProperty, attributeSEMInternalProperty };
			else
				itemShape.AdditionalProperties = new BasePathToElementType[] { rescanCountProperty, attributeHiddenProperty };

			//extension of FindItemType to determine the range of entrys
			int pageCount = (maxMailCount != int.MaxValue ? maxMailCount : 20);

			IndexedPageViewType itemView = new IndexedPageViewType();
			itemView.BasePoint = IndexBasePointType.Beginning;
			itemView.MaxEntriesReturned = pageCount;
			itemView.MaxEntriesReturnedSpecified = true;

			FindItemType findItemRequest = new FindItemType();
			findItemRequest.ItemShape = itemShape;
			findItemRequest.ParentFolderIds = parentFolderId;
			findItemRequest.Restriction = restriction;
			findItemRequest.Item = itemView;
			
			int offset = 0;
			// Both lists live across all pages: mails collects the fetched wrappers and
			// modifyRescanCount collects the counter updates sent in one batch at the end.
			AutoDisposableList<IMailboxMail> mails = new AutoDisposableList<IMailboxMail>(pageCount);
			List<ItemChangeType> modifyRescanCount = new List<ItemChangeType>(pageCount);

			//////////////////////////////
			// beginning of the loop
			while (true)
			{
				// we need to identify offset in our FindItemType
				itemView.Offset = offset;

				FindItemResponseType findItemResponse = WrappedBinding.Item.FindItem(findItemRequest);
				// A non-success page throws; counter updates queued so far are then not sent, and
				// wrappers already collected are not returned.
				if (findItemResponse.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Success)
					throw new Exception("EWSMailboxFolder :: GetMailsForRescan : Failed ; \"" + findItemResponse.ResponseMessages.Items[0].MessageText + "\"");

				FindItemParentType findItemParent = (findItemResponse.ResponseMessages.Items[0] as FindItemResponseMessageType).RootFolder;
				ArrayOfRealItemsType items = findItemParent.Item as ArrayOfRealItemsType;
				if (items != null && items.Items != null && items.Items.Length != 0)
				{
					int itemsCount = items.Items.Length;
					if (itemsCount != 0)
					{
						// IDs chosen from this page, fetched in full after the page has been
						// scanned.
						List<BaseItemIdType> nextSearch = new List<BaseItemIdType>(itemsCount);
						for (int i = 0; i != itemsCount; ++i)
						{
							ItemType item = items.Items[i];

							// An item with no extended properties stays suitable: not internal,
							// not hidden, and never rescanned before.
							bool isItemSuitable = true;
							if (item.ExtendedProperty != null && item.ExtendedProperty.Length != 0)
							{
								ExtendedPropertyType extProp = null;

								if (onlyExternalEmails)
								{
									ExtendedPropertyType[] extProps = item.ExtendedProperty;

									extProp = Array.Find(
										extProps,
										delegate(ExtendedPropertyType ep)
										{
											return EWSHelperMethods.Compare(attributeSEMInternalProperty, ep.ExtendedFieldURI);
										});
									// Presence alone excludes the item; the loop moves on without
									// queuing a fetch or a counter update.
									if (extProp != null)
										continue;
								}

								if (isItemSuitable)
								{
									ExtendedPropertyType[] extProps = item.ExtendedProperty;

									extProp = Array.Find(
										extProps,
										delegate(ExtendedPropertyType ep)
										{
											return EWSHelperMethods.Compare(attributeHiddenProperty, ep.ExtendedFieldURI);
										});
									// A hidden flag that is true makes the item unsuitable; a
									// missing flag leaves it suitable.
									if (extProp != null)
										isItemSuitable = !Convert.ToBoolean(extProp.Item);
								}

								if (isItemSuitable)
								{
									ExtendedPropertyType[] extProps = item.ExtendedProperty;

									extProp = Array.Find(
										extProps,
										delegate(ExtendedPropertyType ep)
										{
											return EWSHelperMethods.Compare(rescanCountProperty, ep.ExtendedFieldURI);
										});
									// A counter that is present must parse as an integer below
									// maxRescanCount; a value that does not parse makes the item
									// unsuitable. Example: stored "2" with maxRescanCount 3
									// passes, stored "3" does not.
									if (extProp != null)
									{
										int rescanCount;
										isItemSuitable =
											int.TryParse(Convert.ToString(extProp.Item), out rescanCount) &&
											rescanCount < maxRescanCount;
									}
								}
							}

							if (isItemSuitable)
							{
								ItemIdType itemId = new ItemIdType();
								itemId.Id = item.ItemId.Id;
								nextSearch.Add(itemId);

								// New counter value: 1 when no counter exists, otherwise the
								// parsed value plus one. Example: stored "2" becomes 3, written as
								// "3"; after that, with maxRescanCount 3, the item is no longer
								// picked.
								int rescanCount = 1;
								if (item.ExtendedProperty != null)
								{
									ExtendedPropertyType rescanCountExtProp = Array.Find(
										item.ExtendedProperty,
										delegate(ExtendedPropertyType ep)
										{
											return EWSHelperMethods.Compare(rescanCountProperty, ep.ExtendedFieldURI);
										});
									if (rescanCountExtProp != null && int.TryParse(Convert.ToString(rescanCountExtProp.Item), out rescanCount))
										++rescanCount;
								}

								// The update carries a message holding only the counter property,
								// so SetItemField changes just that one field.
								MessageType mailItem = new MessageType();
								mailItem.ExtendedProperty = new ExtendedPropertyType[1];
								mailItem.ExtendedProperty[0] = new ExtendedPropertyType();
								mailItem.ExtendedProperty[0].ExtendedFieldURI = rescanCountProperty;
								mailItem.ExtendedProperty[0].Item = Convert.ToString(rescanCount);

								SetItemFieldType setField = new SetItemFieldType();
								setField.Item = rescanCountProperty;
								setField.Item1 = mailItem;

								ItemChangeType itemChange = new ItemChangeType();
								itemChange.Item = item.ItemId;
								itemChange.Updates = new ItemChangeDescriptionType[1] { setField };

								// The update is queued when the item is chosen, before and
								// independent of the full fetch below.
								modifyRescanCount.Add(itemChange);

								// Stops scanning this page once already fetched mails plus chosen
								// IDs reach maxMailCount. Example: maxMailCount 10 with 7 mails
								// fetched stops after 3 more IDs are chosen.
								if (mails.Count + nextSearch.Count == maxMailCount)
									break;
							}
						}
						
						if (nextSearch.Count != 0)
						{
							ItemResponseShapeType itemResponseShape = new ItemResponseShapeType();
							// The full fetch requests all properties plus MIME content, unlike the
							// ID-only search.
							itemResponseShape.BaseShape = DefaultShapeNamesType.AllProperties;
							itemResponseShape.IncludeMimeContent = true;
							itemResponseShape.IncludeMimeContentSpecified = true;

							GetItemType getItems = new GetItemType();
							getItems.ItemIds = nextSearch.ToArray();
							getItems.ItemShape = itemResponseShape;

							try
							{
								GetItemResponseType itemResponse = WrappedBinding.Item.GetItem(getItems);
								foreach (ResponseMessageType item in itemResponse.ResponseMessages.Items)
								{
									// Each response message is cast to
									// ItemInfoResponseMessageType; non-success entries and
									// non-message items are skipped without an exception.
									ItemInfoResponseMessageType messageItem = (ItemInfoResponseMessageType)item;
									if (messageItem.ResponseClass == ResponseClassType.Success && messageItem.Items != null && messageItem.Items.Items.Length != 0)
									{
										MessageType message = messageItem.Items.Items[0] as MessageType;
										if (message != null)
										{
											// Each returned mail wrapper gets its own binding
											// reference, taken just before the wrapper is created.
											WrappedBinding.AddReference();
											mails.Add(new EWSMailboxMail(WrappedBinding, message));
										}
									}
								}
							}
							catch (InvalidOperationException e)
							{
								// An InvalidOperationException wrapping an IOException makes the
								// method retry the IDs one at a time, so one unreadable mail does
								// not stop the rest; any other cause is rethrown.
								if (e.InnerException is IOException)
								{
									foreach (BaseItemIdType item in nextSearch)
									{
										// The same request object is reused with a single-ID array
										// on each retry.
										getItems.ItemIds = new BaseItemIdType[] { item };
										getItems.ItemShape = itemResponseShape;

										try
										{
											GetItemResponseType itemResponse = WrappedBinding.Item.GetItem(getItems);
											foreach (ResponseMessageType item2 in itemResponse.ResponseMessages.Items)
											{
												ItemInfoResponseMessageType messageItem = (ItemInfoResponseMessageType)item2;
												if (messageItem.ResponseClass == ResponseClassType.Success && messageItem.Items != null && messageItem.Items.Items.Length != 0)
												{
													MessageType message = messageItem.Items.Items[0] as MessageType;
													if (message != null)
													{
														WrappedBinding.AddReference();
														mails.Add(new EWSMailboxMail(WrappedBinding, message));
													}
												}
											}
										}
										catch (InvalidOperationException ex)
										{
											// An item that fails again with an IOException is
											// skipped; other failures end the method with the
											// exception.
											if (ex.InnerException is IOException)
												continue;
											else
												throw;
										}
									}
								}
								else
									throw;
							}
						}
					}
				}

				//////////////////////////////
				// update method => http://msdn.microsoft.com/en-us/library/office/aa580723%28v=exchg.140%29.aspx
				// to modify messages => http://msdn.microsoft.com/en-us/library/office/aa564023%28v=exchg.140%29.aspx
				// we are ready if IncludesLastItemInRange equals true

				//////////////////////////////
				// end of the loop
				if (findItemParent.IncludesLastItemInRange || mails.Count >= maxMailCount)
				{
					if (modifyRescanCount.Count != 0)
					{
						UpdateItemType modify = new UpdateItemType();
						// AlwaysOverwrite applies the counter update even if the item changed on
						// the server since it was read; SaveOnly keeps the items in place without
						// sending them.
						modify.ConflictResolution = ConflictResolutionType.AlwaysOverwrite;
						modify.MessageDisposition = MessageDispositionType.SaveOnly;
						modify.MessageDispositionSpecified = true;
						modify.ItemChanges = modifyRescanCount.ToArray();

						UpdateItemResponseType modifyResponse = WrappedBinding.Item.UpdateItem(modify);
					}

					return mails;
				}

				// Advances by the page size; the rescan counters are unchanged on the server until
				// the end, so each later page lines up with the results the server has not yet
				// returned.
				offset += pageCount;
			}
		}


		/// <summary>
		/// Deletes mails older than specified number of days
		/// </summary>
		/// <param name="days"></param>
		public void DeleteMailsOlderThanDays(int days)
		{
			////////////////////////////////////////////////////////////////////////
			// declaring template parameters

			// search parameters for mailbox folder
			FolderIdType[] parentFolderId = new FolderIdType[1];
			// Hard-deletes visible IPM.Note items in this folder received more than days days ago,
			// collecting IDs across pages and deleting them in batches.
			parentFolderId[0] = new FolderIdType();
			parentFolderId[0].Id = _folder.FolderId.Id;

			// we need to limit the search parameters to information store objects
			PathToUnindexedFieldType itemClassField = new PathToUnindexedFieldType();
			itemClassField.FieldURI = UnindexedFieldURIType.itemItemClass;
			ConstantValueType itemClass = new ConstantValueType();
			itemClass.Value = "IPM.Note";
			FieldURIOrConstantType itemClassConstant = new FieldURIOrConstantType();
			itemClassConstant.Item = itemClass;

			IsEqualToType itemClassExpression = new IsEqualToType();
			itemClassExpression.FieldURIOrConstant = itemClassConstant;
			itemClassExpression.Item = itemClassField;

			// received at least "days" ago
			PathToUnindexedFieldType itemReceivedField = new PathToUnindexedFieldType();
			itemReceivedField.FieldURI = UnindexedFieldURIType.itemDateTimeReceived;
			ConstantValueType dateConstant = new ConstantValueType();
			// Cutoff is the current UTC time minus days, written as an XML UTC timestamp. Example:
			// days = 30 gives the moment 30 days ago; a negative days moves the cutoff into the
			// future.
			dateConstant.Value = XmlConvert.ToString(DateTime.UtcNow.AddDays(((-1) * days)), XmlDateTimeSerializationMode.Utc);
			FieldURIOrConstantType dateConstantItem = new FieldURIOrConstantType();
			dateConstantItem.Item = dateConstant;
			
			// IsLessThan keeps items received strictly before the cutoff.
			IsLessThanType lessThanExpression = new IsLessThanType();
			lessThanExpression.FieldURIOrConstant = dateConstantItem;
			lessThanExpression.Item = itemReceivedField;

			// we need to check attribute - hidden items are not deleted
			PathToExtendedFieldType itemAttributeHidden = new PathToExtendedFieldType();
			itemAttributeHidden.PropertyTag = EWSMapiPropertyDefinitions.PidTagAttributeHidden;
			itemAttributeHidden.PropertyType = MapiPropertyTypeType.Boolean;

			RestrictionType restriction = new RestrictionType();

			AndType searchParameters = new AndType();
			// Both the class condition and the date condition must hold.
			searchParameters.Items = new SearchExpressionType[2] { itemClassExpression, lessThanExpression };
			restriction.Item = searchParameters;

			// we need to create the ItemResponseShapeType for the FindItemType
			ItemResponseShapeType itemShape = new ItemResponseShapeType();
			itemShape.BaseShape = DefaultShapeNamesType.IdOnly;
			itemShape.AdditionalProperties = new BasePathToElementType[] { itemAttributeHidden };

			// we need to create a FindItemType to find all items
			FindItemType findItemRequest = new FindItemType();
			findItemRequest.ItemShape = itemShape;
			findItemRequest.ParentFolderIds = parentFolderId;
			findItemRequest.Restriction = restriction;

			//////////////////////////////
			// extension of FindItemType to determine the range of entrys
			const int MaxEntriesReturned = 20;
			IndexedPageViewType itemView = new IndexedPageViewType();
			itemView.BasePoint = IndexBasePointType.Beginning;
			itemView.MaxEntriesReturned = MaxEntriesReturned;
			itemView.MaxEntriesReturnedSpecified = true;
			
			findItemRequest.Item = itemView;
			
			// we need to declare the object for offsets
			int offset = 0;
			// IDs waiting for deletion; this one list is filled over pages and cleared after each
			// batch delete.
			List<ItemIdType> nextSearch = new List<ItemIdType>(MaxEntriesReturned);
			//////////////////////////////


			////////////////////////////////////////////////////////////////////////
			// beginning of the loop
			while (true)
			{
				// we need to identify offset in our FindItemType
				itemView.Offset = offset;

				// we finally need to call the FindItem method + get a result
				FindItemResponseType findItemResponse = WrappedBinding.Item.FindItem(findItemRequest);
				if (findItemResponse.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Success)
					throw new Exception("EWSMailboxFolder :: GetMailsOlderThanDays : Failed ; \"" + findItemResponse.ResponseMessages.Items[0].MessageText + "\"");

				FindItemParentType findItemParent = (findItemResponse.ResponseMessages.Items[0] as FindItemResponseMessageType).RootFolder;
				ArrayOfRealItemsType items = findItemParent.Item as ArrayOfRealItemsType;
				if (items != null && items.Items != null && items.Items.Length != 0)
				{
					for (int itemsIndex = items.Items.Length, i = 0; i != itemsIndex; ++i)
					{

						ItemType item = items.Items[i];

						bool isItemForDeletion = false;

						// An item without extended properties has no hidden flag and is deleted.
						if (item.ExtendedProperty == null || item.ExtendedProperty.Length == 0)
						{
							// if items has no extended property then item should be deleted
							isItemForDeletion = true;
						}
						else
						{
							// go through extended properties to check if some one of them has indicator H for hidden item
							// only not hidden item should be deleted.
							foreach (ExtendedPropertyType extProp in item.ExtendedProperty)
							{
								// Only the property tag is compared, case-insensitively; the first
								// matching property decides, and a true flag keeps the item.
								if (itemAttributeHidden.PropertyTag.Equals(extProp.ExtendedFieldURI.PropertyTag, StringComparison.InvariantCultureIgnoreCase))
								{
									isItemForDeletion = !Convert.ToBoolean(extProp.Item);
									break;
								}
							}
						}

						if (isItemForDeletion)
						{
							nextSearch.Add(items.Items[i].ItemId);
						}
					}
				}
				
				// we are ready if IncludesLastItemInRange equals true
				if (findItemParent.IncludesLastItemInRange || nextSearch.Count >= 500)
				{
					int deletedCount = 0;
					if (nextSearch.Count != 0)
					{
						DeleteItemType deleteItemType = new DeleteItemType();
						deleteItemType.ItemIds = new BaseItemIdType[nextSearch.Count];
						// HardDelete removes the items without keeping a copy in Deleted Items.
						deleteItemType.DeleteType = DisposalType.HardDelete;
						deleteItemType.ItemIds = nextSearch.ToArray();

						DeleteItemResponseType deleteItemResponse = WrappedBinding.Item.DeleteItem(deleteItemType);

						// Only successful responses are counted; items that failed to delete
						// remain in the folder and keep their view positions.
						foreach (ResponseMessageType responseMessage in deleteItemResponse.ResponseMessages.Items)
						{
							if (responseMessage.ResponseClass == ResponseClassType.Success)
								deletedCount++;
						}
					}

					// After the last page the final batch has been deleted and the method ends.
					if (findItemParent.IncludesLastItemInRange)
						return;
					
					// Deleted items no longer occupy positions in the view, so the offset moves
					// back by the number of deleted items.
					offset -= deletedCount;

					nextSearch.Clear();
				}

				// Moves to the next page; after a batch delete this lands right after the items
				// still left before the old position.
				offset += MaxEntriesReturned;
			}
		}


		/// <summary>
		/// Empty whole folder
		/// </summary>
		public void EmptyFolder()
		{
			// With -100 the cutoff is 100 days in the future, so every visible IPM.Note item
			// received before then matches and is hard-deleted; hidden items and items of other
			// classes remain.
			DeleteMailsOlderThanDays(-100);
		}

	#endregion

	}
}
