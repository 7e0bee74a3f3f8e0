/*
 * Wraps one Exchange mailbox folder and reaches it through EWS SOAP calls on a shared,
 * reference-counted service binding held by the base class. The read methods each build a FindItem
 * request that matches only the IPM.Note item class. They page through the folder by moving the
 * offset of an indexed page view until the server reports that the page includes the last item,
 * then filter the results on the client by the hidden-attribute extended property. The write
 * methods create messages or subfolders under this folder's id, rewrite a rescan counter on
 * messages, or hard-delete messages. Every folder or mail wrapper created here first adds a
 * reference to the binding. A failed response message becomes a generic Exception carrying the
 * server's message text.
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
using PellaLor.Exchange.Ex2016WebServices;

namespace PellaLor.Exchange.Platform.Exchange.Server.Operations.EWS.Exchange2016
{
	/// <summary>
	/// Folder handle built from a BaseFolderType returned by the server. Every request it issues
	/// targets that folder's id and goes through the binding held by the base class.
	/// </summary>
	internal sealed class EWSMailboxFolder : EWSMailboxItem, IMailboxFolder
	{
		/// <summary>
		/// Folder data captured when this object was made. Its FolderId, DisplayName and
		/// ParentFolderId are read from here as captured and are not refreshed.
		/// </summary>
		private readonly BaseFolderType _folder;

		/// <summary>
		/// Cache of child folders that GetSubFolder checks before asking the server. AddFolder and
		/// GetSubFolder append to it only when it is not null.
		/// </summary>
		private readonly List<IMailboxFolder> _subFolders;

		/// <summary>
		/// Dereferences folder.FolderId.Id, so both folder and its id must be set. Callers in this
		/// file call AddReference on the binding before constructing, so each wrapper accounts for
		/// its own reference.
		/// </summary>
		internal EWSMailboxFolder(ReferenceCountedObject<ExchangeServiceBinding> wrappedBinding,
		                          BaseFolderType folder)
			: base(wrappedBinding, folder.FolderId.Id)
		{
			_folder = folder;
		}

		public string DisplayName
		{
			get { return _folder.DisplayName; }
		}

		/// <summary>
		/// Counts IPM.Note items in pages of 50, asking only for ids plus the hidden attribute. An
		/// item counts when it has no extended properties, lacks the hidden property, or has it
		/// false. Each read costs at least one round trip. For 120 messages the offsets are 0, 50
		/// and 100, and the third page reports the last item.
		/// </summary>
		public uint MailItemCount
		{
			get
			{
				var parents =
					new[]
						{
							new FolderIdType {Id = _folder.FolderId.Id}
						};

				var pathToUnindexedField = new PathToUnindexedFieldType
					{
						FieldURI = UnindexedFieldURIType.itemItemClass
					};
				var constantValue = new ConstantValueType
					{
						Value = "IPM.Note"
					};

				var fieldURIOrConstant = new FieldURIOrConstantType {Item = constantValue};
				var isEqualTo = new IsEqualToType
					{
						FieldURIOrConstant = fieldURIOrConstant,
						Item = pathToUnindexedField
					};
				// The equality test on ItemClass is exact, so items of any other class in the
				// folder are neither counted nor returned.
				SearchExpressionType searchExpression = isEqualTo;

				var restriction = new RestrictionType {Item = searchExpression};

				// Requested as an extra property so that hidden items can be filtered on the
				// client. An item that comes back without a matching entry is treated as visible.
				var attributeHiddenProperty = new PathToExtendedFieldType
					{
						PropertyTag = EWSMapiPropertyDefinitions.PidTagAttributeHidden,
						PropertyType = MapiPropertyTypeType.Boolean
					};

				var itemShape = new ItemResponseShapeType();
				itemShape.BaseShape = DefaultShapeNamesType.IdOnly;
				itemShape.AdditionalProperties = new BasePathToElementType[]
					{
						attributeHiddenProperty
					};

				var pageView = new IndexedPageViewType();
				pageView.BasePoint = IndexBasePointType.Beginning;
				pageView.MaxEntriesReturned = 50;
				pageView.MaxEntriesReturnedSpecified = true;

				var findItem = new FindItemType();
				findItem.ItemShape = itemShape;
				findItem.ParentFolderIds = parents;
				findItem.Restriction = restriction;
				findItem.Item = pageView;

				uint result = 0;

				var offset = 0;

				FindItemResponseType response;

				// The same request object is reused and only Offset changes per page. A
				// non-success first response message ends the loop and reaches the throw below.
				for (; ;)
				{
					pageView.Offset = offset;

					response = WrappedBinding.Item.FindItem(findItem);

					if (response.ResponseMessages.Items[0].ResponseClass == ResponseClassType.Success)
					{
						FindItemParentType parent =
							((FindItemResponseMessageType) response.ResponseMessages.Items[0]).RootFolder;

						var items = parent.Item as ArrayOfRealItemsType;

						if (items != null && items.Items != null && items.Items.Length > 0)
						{
							int count = items.Items.Length;
							for (int i = 0; i != count; ++i)
							{
								ItemType item = items.Items[i];

								if (item.ExtendedProperty == null || item.ExtendedProperty.Length == 0)
								{
									++result;
								}
								else
								{
									ExtendedPropertyType[] extendedProperties = item.ExtendedProperty;

									Predicate<ExtendedPropertyType> findPredicate =
										ep =>
											EWSHelperMethods.Compare(attributeHiddenProperty, ep.ExtendedFieldURI);
									ExtendedPropertyType result1 =
										Array.Find(extendedProperties, findPredicate);

									// Convert.ToBoolean parses the returned value, so only an item
									// whose hidden value reads true is left out of the count.
									if (result1 == null || !Convert.ToBoolean(result1.Item))
										++result;
								}
							}
						}

						// IncludesLastItemInRange is the only stop signal. Otherwise the offset
						// advances by the page size of 50 and the next page is requested.
						if (!parent.IncludesLastItemInRange)
						{
							offset += 50;
							continue;
						}
						return result;
					}
					break;
				}
				// Reached only after a failed FindItem; the text of the first response message is
				// embedded in the exception.
				throw
					new Exception("EWSMailboxFolder :: MailItemCount : Failed ; \"" +
					              response.ResponseMessages.Items[0].MessageText + "\"");
			}
		}

		/// <summary>
		/// Saves the mail's raw MIME into this folder with SaveOnly disposition, so it is stored
		/// and not sent. The message-flags property is always written. The spam and phishing
		/// confidence values are added only when setBypassSCL is true, and the junk move stamp only
		/// when both setBypassSCL and junkEmailMoveStampDefined are true.
		/// </summary>
		public void AddMail(IMail mail, bool markAsRead, bool setBypassSCL, int junkEmailMoveStamp,
		                    bool junkEmailMoveStampDefined)
		{
			var createItem = new CreateItemType();

			createItem.MessageDisposition = MessageDispositionType.SaveOnly;
			createItem.MessageDispositionSpecified = true;
			createItem.SavedItemFolderId = new TargetFolderIdType();
			createItem.SavedItemFolderId.Item = _folder.FolderId;
			createItem.Items = new NonEmptyArrayOfAllItemsType();

			var extendedProperties = new List<ExtendedPropertyType>(4);

			// Starts from 4 and ORs in 1 when markAsRead is true, giving 4 or 5. IsRead is also
			// set on the message further down.
			int messageFlags = 4;
			messageFlags |= markAsRead ? 1 : 0;

			var pidTagMessageFlags = new PathToExtendedFieldType
				{
					PropertyTag = EWSMapiPropertyDefinitions.PidTagMessageFlags,
					PropertyType = MapiPropertyTypeType.Integer
				};

			var propvalMessageFlags = new ExtendedPropertyType
				{
					ExtendedFieldURI = pidTagMessageFlags,
					Item = messageFlags.ToString(CultureInfo.InvariantCulture)
				};

			extendedProperties.Add(propvalMessageFlags);

			// The two confidence-level properties are written with fixed values from
			// EWSMapiPropertyDefinitions; nothing from the mail itself is used here.
			if (setBypassSCL)
			{
				var pidTagSCL = new PathToExtendedFieldType
					{
						PropertyTag =
							EWSMapiPropertyDefinitions.PidTagContentFilterSpamConfidenceLevel,
						PropertyType = MapiPropertyTypeType.Integer
					};

				var propvalSCL = new ExtendedPropertyType
					{
						ExtendedFieldURI = pidTagSCL,
						Item = EWSMapiPropertyDefinitions.NO_SPAM_SCL_VALUE
					};

				extendedProperties.Add(propvalSCL);

				var pidTagPhishingPCL = new PathToExtendedFieldType
					{
						PropertyTag =
							EWSMapiPropertyDefinitions.
								PidTagContentFilterPhishingConfidenceLevel,
						PropertyType = MapiPropertyTypeType.Integer
					};

				var propvalPhishingPCL = new ExtendedPropertyType
					{
						ExtendedFieldURI = pidTagPhishingPCL,
						Item = EWSMapiPropertyDefinitions.NO_PHISHING_PCL_VALUE
					};

				extendedProperties.Add(propvalPhishingPCL);

				// Nested inside the setBypassSCL branch, so junkEmailMoveStamp is ignored when
				// that flag is false. It is written as a named integer in the public strings
				// property set and formatted with invariant culture, so 7 becomes "7".
				if (junkEmailMoveStampDefined)
				{
					var junkEmailMoveStampProperty = new PathToExtendedFieldType
						{
							PropertySetId =
								EWSMapiPropertyDefinitions.PS_PUBLIC_STRINGS_NAMESPACE_STR,
							PropertyName =
								"http://schemas.microsoft.com/exchange/junkemailmovestamp",
							PropertyType = MapiPropertyTypeType.Integer
						};

					var prop = new ExtendedPropertyType
						{
							ExtendedFieldURI = junkEmailMoveStampProperty,
							Item =
								junkEmailMoveStamp.ToString(CultureInfo.InvariantCulture)
						};
					extendedProperties.Add(prop);
				}
			}

			var msg = new MessageType();
			msg.MimeContent = new MimeContentType();

			// Only the first Length bytes of InternalBuffer are Base64-encoded, so any spare
			// capacity beyond the mail is excluded. The buffer is disposed as soon as the encoding
			// is done.
			using (IASCIIStringBuffer sb = mail.GetMailBuffer())
			{
				msg.MimeContent.Value = Convert.ToBase64String(sb.InternalBuffer, 0, sb.Length);
			}

			msg.ItemClass = "IPM.Note";
			msg.IsRead = markAsRead;
			msg.IsReadSpecified = true;

			if (extendedProperties.Count > 0)
			{
				msg.ExtendedProperty = extendedProperties.ToArray();
			}

			createItem.Items.Items = new ItemType[1];
			createItem.Items.Items[0] = msg;

			// Only one item is sent, so only the first response message is checked; a failure
			// throws with the server's text.
			CreateItemResponseType response = WrappedBinding.Item.CreateItem(createItem);

			if (response.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Success)
				throw new Exception("EWSMailboxFolder :: AddMail(IMailboxMail mail, bool markAsRead) :: Failed ; \"" +
				                    response.ResponseMessages.Items[0].MessageText + "\"");
		}

		/// <summary>
		/// Creates a folder named folderName directly under this folder and wraps the folder the
		/// server returns. The binding gains a reference before the wrapper is built, and the
		/// wrapper is added to the cache when one exists.
		/// </summary>
		public IMailboxFolder AddFolder(string folderName)
		{
			var newFolder = new FolderType();

			newFolder.DisplayName = folderName;

			var targetFolderId = new TargetFolderIdType();
			targetFolderId.Item = _folder.FolderId;

			var createFolder = new CreateFolderType();

			createFolder.Folders = new[] {newFolder};
			createFolder.ParentFolderId = targetFolderId;

			var response = WrappedBinding.Item.CreateFolder(createFolder);

			var folderResponse =
				response.ResponseMessages.Items[0] as FolderInfoResponseMessageType;

			if (folderResponse.ResponseClass == ResponseClassType.Success)
			{
				// The new wrapper shares the binding, so its count is raised before construction.
				WrappedBinding.AddReference();
				IMailboxFolder result =
					new EWSMailboxFolder(WrappedBinding, folderResponse.Folders[0]);
				if (_subFolders != null)
				{
					_subFolders.Add(result);
				}

				return result;
			}
			throw new Exception("EWSMailboxFolder :: AddFolder :: Failed ; \"" +
			                    folderResponse.MessageText + "\"");
		}

		/// <summary>
		/// Looks up a direct child by display name. It first searches the local cache with a
		/// case-insensitive compare, then runs a shallow FindFolder on the server. Returns the
		/// first server match, null when nothing matches, and throws on a failed response.
		/// </summary>
		public IMailboxFolder GetSubFolder(string folderName)
		{
			if (_subFolders != null)
			{
				foreach (IMailboxFolder subFolder in _subFolders)
				{
					if (Functions.StringCompareIgnoreCase(subFolder.DisplayName, folderName))
						return subFolder;
				}
			}

			var parents =
				new[]
					{
						new FolderIdType {Id = _folder.FolderId.Id}
					};

			var pathToUnindexedField = new PathToUnindexedFieldType
				{
					FieldURI = UnindexedFieldURIType.folderParentFolderId
				};

			var folderName1 = new PathToUnindexedFieldType
				{
					FieldURI = UnindexedFieldURIType.folderDisplayName
				};


			var folderShape = new FolderResponseShapeType();
			folderShape.BaseShape = DefaultShapeNamesType.IdOnly;
			folderShape.AdditionalProperties = new BasePathToElementType[]
				{
					pathToUnindexedField,
					folderName1
				};

			var pathToUnindexedFieldType = new PathToUnindexedFieldType
				{
					FieldURI = UnindexedFieldURIType.folderDisplayName
				};

			var constantValue = new ConstantValueType {Value = folderName};

			// FullString with IgnoreCase makes this an exact, case-insensitive name match rather
			// than a substring search. "Inbox" would match "INBOX" but not "Inbox2".
			var containsExpression = new ContainsExpressionType();
			containsExpression.Constant = constantValue;
			containsExpression.Item = pathToUnindexedFieldType;
			containsExpression.ContainmentComparison = ContainmentComparisonType.IgnoreCase;
			containsExpression.ContainmentComparisonSpecified = true;
			containsExpression.ContainmentMode = ContainmentModeType.FullString;
			containsExpression.ContainmentModeSpecified = true;

			var restriction = new RestrictionType();
			restriction.Item = containsExpression;

			var findFolder = new FindFolderType();
			// Shallow traversal limits the search to immediate children of this folder.
			findFolder.Traversal = FolderQueryTraversalType.Shallow;
			findFolder.ParentFolderIds = parents;
			findFolder.FolderShape = folderShape;
			findFolder.Restriction = restriction;

			FindFolderResponseType response = WrappedBinding.Item.FindFolder(findFolder);

			ResponseMessageType responseMessage = response.ResponseMessages.Items[0];

			if (responseMessage.ResponseClass == ResponseClassType.Success)
			{
				BaseFolderType[] folders =
					((FindFolderResponseMessageType) responseMessage).RootFolder.Folders;
				// When several children match, only folders[0] is wrapped and cached.
				if (folders.Length > 0)
				{
					WrappedBinding.AddReference();
					var result = new EWSMailboxFolder(WrappedBinding, folders[0]);
					if (_subFolders != null)
					{
						_subFolders.Add(result);
					}
					return result;
				}
				return null;
			}
			throw
				new Exception("EWSMailboxFolder :: GetSubFolder :: Failed ; \"" +
				              responseMessage.MessageText + "\"");
		}

		/// <summary>
		/// Returns null when the captured folder data carries no parent id.
		/// </summary>
		public string ParentFolderID
		{
			get
			{
				if (_folder != null && _folder.ParentFolderId != null)
				{
					return _folder.ParentFolderId.Id;
				}
				return null;
			}
		}

		/// <summary>
		/// Builds a light listing of visible IPM.Note messages in pages of 40. It requests the id,
		/// subject, sender, SMTP sender address, received time and attachment flag, but no MIME
		/// content. It returns when a page reports the last item. A missing or failed response ends
		/// paging and is turned into an exception naming the part that was absent.
		/// </summary>
		public MailItemPrimitiveList GetMailItemPrimitives()
		{
			var parents =
				new[]
					{
						new FolderIdType {Id = _folder.FolderId.Id}
					};

			var pathToUnindexedField = new PathToUnindexedFieldType
				{
					FieldURI = UnindexedFieldURIType.itemItemClass
				};
			var constantValue = new ConstantValueType
				{
					Value = "IPM.Note"
				};

			var fieldURIOrConstant = new FieldURIOrConstantType {Item = constantValue};
			var isEqualTo = new IsEqualToType
				{
					FieldURIOrConstant = fieldURIOrConstant,
					Item = pathToUnindexedField
				};
			SearchExpressionType searchExpression = isEqualTo;

			var restriction = new RestrictionType {Item = searchExpression};

			var attributeHiddenProperty = new PathToExtendedFieldType
				{
					PropertyTag = EWSMapiPropertyDefinitions.PidTagAttributeHidden,
					PropertyType = MapiPropertyTypeType.Boolean
				};

			var subjectProperty = new PathToUnindexedFieldType
				{
					FieldURI = UnindexedFieldURIType.itemSubject
				};

			var senderProperty = new PathToUnindexedFieldType
				{
					FieldURI = UnindexedFieldURIType.messageFrom
				};

			var attributeSenderSmtp = new PathToExtendedFieldType
				{
					PropertyTag = EWSMapiPropertyDefinitions.PidTagSenderSmtpAddress,
					PropertyType = MapiPropertyTypeType.String
				};

			var receivedProperty = new PathToUnindexedFieldType
				{
					FieldURI = UnindexedFieldURIType.itemDateTimeReceived
				};

			var hasattachmentProperty = new PathToUnindexedFieldType
				{
					FieldURI = UnindexedFieldURIType.itemHasAttachments
				};

			var itemShape = new ItemResponseShapeType();
			itemShape.BaseShape = DefaultShapeNamesType.IdOnly;
			itemShape.AdditionalProperties = new BasePathToElementType[]
				{
					attributeHiddenProperty,
					attributeSenderSmtp,
					subjectProperty,
					senderProperty,
					receivedProperty,
					hasattachmentProperty
				};

			itemShape.IncludeMimeContent = false;
			itemShape.IncludeMimeContentSpecified = false;

			var pageView = new IndexedPageViewType();
			pageView.BasePoint = IndexBasePointType.Beginning;
			pageView.MaxEntriesReturned = 40;
			pageView.MaxEntriesReturnedSpecified = true;

			var findItem = new FindItemType();
			findItem.ItemShape = itemShape;
			findItem.ParentFolderIds = parents;
			findItem.Restriction = restriction;
			findItem.Item = pageView;

			MailItemPrimitiveList result = new MailItemPrimitiveList(40);

			var offset = 0;

			FindItemResponseType response;

			for (; ;)
			{
				pageView.Offset = offset;

				response = WrappedBinding.Item.FindItem(findItem);

				// Breaking here leaves response holding the last reply, and the checks after the
				// loop use it to choose the exception message.
				if (
					response == null ||
					response.ResponseMessages == null ||
					response.ResponseMessages.Items == null ||
					response.ResponseMessages.Items.Length == 0 ||
					response.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Success)
				{
					break;
				}

				var messageResult = response.ResponseMessages.Items[0] as FindItemResponseMessageType;
				if (messageResult != null)
				{
					FindItemParentType parent = messageResult.RootFolder;
					if (parent != null)
					{
						var items = parent.Item as ArrayOfRealItemsType;

						if (items != null && items.Items != null && items.Items.Length > 0)
						{
							int count = items.Items.Length;
							for (int i = 0; i != count; ++i)
							{
								bool toInclude = true;
								// Entries that are not MessageType, or that lack an item id, are
								// skipped silently.
								var item = items.Items[i] as MessageType;
								if (item != null && item.ItemId != null && item.ItemId.Id != null)
								{
									string from = null;

									if (item.ExtendedProperty != null && item.ExtendedProperty.Length > 0)
									{
										ExtendedPropertyType[] extendedProperties =
											item.ExtendedProperty;

										Predicate<ExtendedPropertyType> predicate =
											ep =>
												EWSHelperMethods.Compare(attributeHiddenProperty,
												                         ep.ExtendedFieldURI);
										ExtendedPropertyType property =
											Array.Find(extendedProperties, predicate);

										// A hidden item is dropped before its sender address is
										// looked up.
										if (property != null && Convert.ToBoolean(property.Item))
										{
											toInclude = false;
										}

										if (toInclude)
										{
											ExtendedPropertyType[] extendedProperties1 =
												item.ExtendedProperty;

											Predicate<ExtendedPropertyType> findPredicate1 =
												ep =>
													EWSHelperMethods.Compare(attributeSenderSmtp,
													                         ep.ExtendedFieldURI);
											property = Array.Find(extendedProperties1, findPredicate1);

											if (property != null)
											{
												from = Convert.ToString(property.Item);
											}
										}
									}

									if (toInclude)
									{
										// The sender falls back in order: the SMTP sender address
										// property, then the display name of the From mailbox,
										// then the literal "<>". An empty subject is reported as
										// "[NO SUBJECT]".
										if (string.IsNullOrEmpty(from))
										{
											from = item.From != null && item.From.Item != null &&
											       !string.IsNullOrEmpty(item.From.Item.Name)
											       	? item.From.Item.Name
											       	: "<>";
										}

										result.Add(
											new MailItemPrimitive(
												item.ItemId.Id,
												string.IsNullOrEmpty(item.Subject) ? "[NO SUBJECT]" : item.Subject,
												from,
												item.DateTimeReceived,
												item.HasAttachments));
									}
								}
							}
						}

						// Otherwise the offset advances by 40 below; this also happens when the
						// response carried no root folder.
						if (parent.IncludesLastItemInRange)
							return result;
					}
				}

				offset += 40;
			}

			// These checks mirror the break conditions above in the same order, so the message
			// names the first missing part. When all parts are present, the break came from a
			// non-success response class.
			if (response == null)
				throw
					new Exception(
						"EWSMailboxFolder :: GetMailItemPrimitives : Failed ; FindItemResponseType == null");

			if (response.ResponseMessages == null)
				throw
					new Exception(
						"EWSMailboxFolder :: GetMailItemPrimitives : Failed ; FindItemResponseType.ResponseMessages == null");

			if (response.ResponseMessages.Items == null)
				throw
					new Exception(
						"EWSMailboxFolder :: GetMailItemPrimitives : Failed ; FindItemResponseType.ResponseMessages.Items == null");

			if (response.ResponseMessages.Items.Length == 0)
				throw
					new Exception(
						"EWSMailboxFolder :: GetMailItemPrimitives : Failed ; FindItemResponseType.ResponseMessages.Items.Length == 0");

			throw
				new Exception("EWSMailboxFolder :: GetMailItemPrimitives : Failed ; \"" +
				              response.ResponseMessages.Items[0].MessageText + "\"");
		}

		/// <summary>
		/// Fetches full messages, with MIME content, that are eligible for another scan, and raises
		/// each one's rescan counter. Candidates come from id-only FindItem pages filtered on the
		/// client and are loaded with one GetItem per page. Counter updates are collected across
		/// pages and written in a single UpdateItem just before returning, overwriting any
		/// conflict. Each returned mail adds one reference to the binding.
		/// </summary>
		public AutoDisposableList<IMailboxMail> GetMailsForRescan(bool onlyUnread, int maxMailCount,
		                                                          int maxRescanCount, bool isPublicFolder,
		                                                          bool onlyExternalEmails)
		{
			var parents =
				new[]
					{
						new FolderIdType {Id = _folder.FolderId.Id}
					};

			var pathToUnindexedField = new PathToUnindexedFieldType
				{
					FieldURI = UnindexedFieldURIType.itemItemClass
				};
			var constantValue = new ConstantValueType
				{
					Value = "IPM.Note"
				};

			var fieldURIOrConstant = new FieldURIOrConstantType {Item = constantValue};
			var isEqualTo = new IsEqualToType
				{
					FieldURIOrConstant = fieldURIOrConstant,
					Item = pathToUnindexedField
				};

			SearchExpressionType search1 = isEqualTo;

			// With onlyUnread the restriction is IPM.Note AND IsRead equal to "0". Otherwise it is
			// the item-class test alone, and search2 stays null and is not used.
			IsEqualToType isEqualTo1 = null;
			if (onlyUnread)
			{
				var pathIsReadField = new PathToUnindexedFieldType
					{
						FieldURI = UnindexedFieldURIType.messageIsRead
					};
				var isRead = new FieldURIOrConstantType();
				var isReadProperty = new ConstantValueType();
				isReadProperty.Value = "0";
				isRead.Item = isReadProperty;

				isEqualTo1 = new IsEqualToType();
				isEqualTo1.FieldURIOrConstant = isRead;
				isEqualTo1.Item = pathIsReadField;
			}
			SearchExpressionType search2 = isEqualTo1;

			var andExpress = new RestrictionType();
			if (onlyUnread)
			{
				var andClause = new AndType();

				andClause.Items = new[]
					{
						search1,
						search2
					};
				andExpress.Item = andClause;
			}
			else
			{
				andExpress.Item = search1;
			}

			// The counter is a named integer property in the SEM property set. It is absent on a
			// mail that has never been rescanned.
			var rescanCountProperty = new PathToExtendedFieldType
				{
					PropertySetId = EWSMapiPropertyDefinitions.SEMNamespaceStr,
					PropertyName = "http://www.pellalor.com/SEM/rescan/count",
					PropertyType = MapiPropertyTypeType.Integer
				};

			var attributeHiddenProperty = new PathToExtendedFieldType
				{
					PropertyTag = EWSMapiPropertyDefinitions.PidTagAttributeHidden,
					PropertyType = MapiPropertyTypeType.Boolean
				};

			// Requested only when onlyExternalEmails is true. Below, its mere presence, whatever
			// its value, excludes the mail.
			var attributeSEMInternalProperty = new PathToExtendedFieldType
				{
					PropertySetId = EWSMapiPropertyDefinitions.SEMNamespaceStr,
					PropertyName = "SEMIsInternalEmail",
					PropertyType = MapiPropertyTypeType.Boolean
				};

			var itemShape = new ItemResponseShapeType();
			itemShape.BaseShape = DefaultShapeNamesType.IdOnly;
			if (onlyExternalEmails)
			{
				itemShape.AdditionalProperties = new BasePathToElementType[]
					{
						rescanCountProperty,
						attributeHiddenProperty,
						attributeSEMInternalProperty
					};
			}
			else
			{
				itemShape.AdditionalProperties = new BasePathToElementType[]
					{
						rescanCountProperty,
						attributeHiddenProperty
					};
			}

			// The page size equals maxMailCount, except that Int32.MaxValue falls back to 20. With
			// maxMailCount 5, each FindItem asks for 5 items and the offset advances by 5.
			var maxGetCount = maxMailCount != Int32.MaxValue ? maxMailCount : 20;

			var pageView = new IndexedPageViewType();
			pageView.BasePoint = IndexBasePointType.Beginning;
			pageView.MaxEntriesReturned = maxGetCount;
			pageView.MaxEntriesReturnedSpecified = true;

			var findItem = new FindItemType();
			findItem.ItemShape = itemShape;
			findItem.ParentFolderIds = parents;
			findItem.Restriction = andExpress;
			findItem.Item = pageView;

			var offset = 0;

			var result = new AutoDisposableList<IMailboxMail>(maxGetCount);
			var itemChanges = new List<ItemChangeType>(maxGetCount);

			FindItemResponseType findItemResponse;

			for (; ;)
			{
				pageView.Offset = offset;

				findItemResponse = WrappedBinding.Item.FindItem(findItem);

				if (findItemResponse.ResponseMessages.Items[0].ResponseClass == ResponseClassType.Success)
				{
					FindItemParentType parent =
						((FindItemResponseMessageType) findItemResponse.ResponseMessages.Items[0]).RootFolder;

					var items = parent.Item as ArrayOfRealItemsType;

					if (items != null && items.Items != null && items.Items.Length > 0)
					{
						int rawCount = items.Items.Length;

						if (rawCount > 0)
						{
							var itemIds = new List<BaseItemIdType>(rawCount);

							for (int i = 0; i < rawCount; i++)
							{
								ItemType item = items.Items[i];

								bool toInclude = true;

								// The filters run in order: internal marker, hidden flag, rescan
								// count. An item with no extended properties skips all three
								// checks and is included.
								if (item.ExtendedProperty != null && item.ExtendedProperty.Length > 0)
								{
									ExtendedPropertyType property = null;

									if (onlyExternalEmails)
									{
										ExtendedPropertyType[] extendedProperties = item.ExtendedProperty;

										Predicate<ExtendedPropertyType> findPredicate =
											ep =>
												EWSHelperMethods.Compare(attributeSEMInternalProperty,
												                         ep.ExtendedFieldURI);
										property = Array.Find(extendedProperties, findPredicate);
										// The continue moves straight to the next item, so the
										// hidden and count checks are not run for it.
										if (property != null)
										{
											toInclude = false;
											continue;
										}
									}

									if (toInclude)
									{
										ExtendedPropertyType[] extendedProperties1 = item.ExtendedProperty;

										Predicate<ExtendedPropertyType> findPredicate1 =
											ep =>
												EWSHelperMethods.Compare(attributeHiddenProperty,
												                         ep.ExtendedFieldURI);
										property = Array.Find(extendedProperties1, findPredicate1);

										if (property != null)
										{
											toInclude = !Convert.ToBoolean(property.Item);
										}
									}

									if (toInclude)
									{
										ExtendedPropertyType[] extendedProperties1 = item.ExtendedProperty;

										Predicate<ExtendedPropertyType> findPredicate1 =
											ep =>
												EWSHelperMethods.Compare(rescanCountProperty,
												                         ep.ExtendedFieldURI);
										// An existing counter must parse as an integer and be
										// below maxRescanCount. With maxRescanCount 3, a mail at
										// count 2 passes and is updated to 3; on the next call it
										// is excluded.
										property = Array.Find(extendedProperties1, findPredicate1);

										if (property != null)
										{
											int rescanCount;

											toInclude = Int32.TryParse(Convert.ToString(property.Item),
											                           out rescanCount) &&
											            rescanCount < maxRescanCount;
										}
									}
								}

								if (toInclude)
								{
									var itemIdType = new ItemIdType();
									itemIdType.Id = item.ItemId.Id;

									itemIds.Add(itemIdType);

									// A mail without the counter starts at 1; otherwise the stored
									// value plus one is written. A counter that fails to parse
									// never reaches here, because the filter above already
									// excluded it.
									int newRescanCount = 1;

									if (item.ExtendedProperty != null)
									{
										ExtendedPropertyType[] extendedProperties2 = item.ExtendedProperty;

										Predicate<ExtendedPropertyType> findPredicate2 =
											ep =>
												EWSHelperMethods.Compare(rescanCountProperty,
												                         ep.ExtendedFieldURI);
										ExtendedPropertyType rescanCountPropertyValue =
											Array.Find(extendedProperties2, findPredicate2);

										if (rescanCountPropertyValue != null &&
										    Int32.TryParse(
											    Convert.ToString(rescanCountPropertyValue.Item),
											    out newRescanCount))
										{
											++newRescanCount;
										}
									}

									var updatedItem = new MessageType();

									updatedItem.ExtendedProperty = new ExtendedPropertyType[1];
									updatedItem.ExtendedProperty[0] = new ExtendedPropertyType();
									updatedItem.ExtendedProperty[0].ExtendedFieldURI =
										rescanCountProperty;
									updatedItem.ExtendedProperty[0].Item =
										Convert.ToString(
											newRescanCount);

									// The update names the counter as the field to set and carries
									// a MessageType that holds only that property with its new
									// value.
									var fieldToUpdate = new SetItemFieldType();

									fieldToUpdate.Item = rescanCountProperty;

									fieldToUpdate.Item1 = updatedItem;

									var itemUpdate = new ItemChangeType();
									itemUpdate.Item = item.ItemId;
									itemUpdate.Updates = new ItemChangeDescriptionType[] {fieldToUpdate};

									itemChanges.Add(itemUpdate);

									// Stops reading this page once the mails already loaded plus
									// the ids queued reach maxMailCount. Only the item loop is
									// left; the queued ids are still fetched below.
									if (result.Count + itemIds.Count == maxMailCount)
									{
										break;
									}
								}
							}

							// Loads every queued id in one GetItem, with all properties and MIME
							// content. If that throws an InvalidOperationException wrapping an
							// IOException, the ids are retried one at a time, and any single id
							// that fails the same way is skipped. Other exceptions propagate.
							if (itemIds.Count > 0)
							{
								var responseShape = new ItemResponseShapeType();
								responseShape.BaseShape = DefaultShapeNamesType.AllProperties;
								responseShape.IncludeMimeContent = true;
								responseShape.IncludeMimeContentSpecified = true;
								var getItem = new GetItemType();
								getItem.ItemIds = itemIds.ToArray();
								getItem.ItemShape = responseShape;

								try
								{
									GetItemResponseType rawResult = WrappedBinding.Item.GetItem(getItem);

									foreach (ResponseMessageType item in rawResult.ResponseMessages.Items)
									{
										var typedItem =
											(ItemInfoResponseMessageType) item;

										if (typedItem.ResponseClass == ResponseClassType.Success &&
										    typedItem.Items != null && typedItem.Items.Items.Length > 0)
										{
											// Only the first item of a successful response message
											// is used, and only when it is a MessageType.
											var message = typedItem.Items.Items[0] as MessageType;

											if (message != null)
											{
												WrappedBinding.AddReference();

												result.Add(new EWSMailboxMail(WrappedBinding, message));
											}
										}
									}
								}
								catch (InvalidOperationException ioe)
								{
									if (ioe.InnerException is IOException)
									{
										foreach (BaseItemIdType i in itemIds)
										{
											getItem.ItemIds = new BaseItemIdType[] {i};

											getItem.ItemShape = responseShape;

											try
											{
												GetItemResponseType rawResult = WrappedBinding.Item.GetItem(getItem);

												foreach (ResponseMessageType item in rawResult.ResponseMessages.Items)
												{
													var typedItem =
														(ItemInfoResponseMessageType)
														item;

													if (typedItem.ResponseClass == ResponseClassType.Success &&
													    typedItem.Items != null && typedItem.Items.Items.Length > 0)
													{
														var message = typedItem.Items.Items[0] as MessageType;

														if (message != null)
														{
															WrappedBinding.AddReference();

															result.Add(new EWSMailboxMail(WrappedBinding, message));
														}
													}
												}
											}
											catch (InvalidOperationException ioe2)
											{
												if (ioe2.InnerException is IOException)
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

					// Stops when the server reports the last item or enough mails are loaded. Only
					// at this point are the counter updates for every queued mail, from all pages,
					// written in one request.
					if (parent.IncludesLastItemInRange || result.Count >= maxMailCount)
					{
						if (itemChanges.Count > 0)
						{
							var itemUpdaterequest = new UpdateItemType();

							itemUpdaterequest.ConflictResolution = ConflictResolutionType.AlwaysOverwrite;
							itemUpdaterequest.MessageDisposition = MessageDispositionType.SaveOnly;
							itemUpdaterequest.MessageDispositionSpecified = true;

							itemUpdaterequest.ItemChanges = itemChanges.ToArray();

							WrappedBinding.Item.UpdateItem(itemUpdaterequest);
						}
						return result;
					}

					// The offset advances by the page size, not by the number of mails taken from
					// the page.
					offset += maxGetCount;

					continue;
				}
				break;
			}
			// Reached after a non-success FindItem; counter updates collected up to this point are
			// not sent.
			throw
				new Exception("EWSMailboxFolder :: GetMailsForRescan : Failed ; \"" +
				              findItemResponse.ResponseMessages.Items[0].MessageText + "\"");
		}

		/// <summary>
		/// Hard-deletes visible IPM.Note items received before UtcNow minus days. Ids are gathered
		/// from id-only pages of 20 and deleted in batches once 500 are held or the last page has
		/// been seen.
		/// </summary>
		public void DeleteMailsOlderThanDays(int days)
		{
			var parents =
				new[]
					{
						new FolderIdType {Id = _folder.FolderId.Id}
					};

			var pathToUnindexedField = new PathToUnindexedFieldType
				{
					FieldURI = UnindexedFieldURIType.itemItemClass
				};

			var constantValue = new ConstantValueType
				{
					Value = "IPM.Note"
				};

			var fieldURIOrConstant = new FieldURIOrConstantType {Item = constantValue};
			var isEqualTo = new IsEqualToType
				{
					FieldURIOrConstant = fieldURIOrConstant,
					Item = pathToUnindexedField
				};
			SearchExpressionType search1 = isEqualTo;

			var andExpress = new RestrictionType();

			var pathIsReadField = new PathToUnindexedFieldType
				{
					FieldURI = UnindexedFieldURIType.itemDateTimeReceived
				};

			var poin = new ConstantValueType();

			// The cutoff is written as an XML UTC date-time. With days 30 it lies 30 days back,
			// and a negative value moves it into the future. The test is strictly less-than, so an
			// item received exactly at the cutoff is kept.
			poin.Value = XmlConvert.ToString(DateTime.UtcNow.AddDays(days*-1), XmlDateTimeSerializationMode.Utc);

			var isRead = new FieldURIOrConstantType();

			isRead.Item = poin;
			var isEqualTo1 = new IsLessThanType();
			isEqualTo1.FieldURIOrConstant = isRead;
			isEqualTo1.Item = pathIsReadField;
			SearchExpressionType search2 = isEqualTo1;

			var andClause = new AndType();

			andClause.Items = new SearchExpressionType[2];
			andClause.Items[0] = search1;
			andClause.Items[1] = search2;
			andExpress.Item = andClause;

			var property = new PathToExtendedFieldType
				{
					PropertyTag = EWSMapiPropertyDefinitions.PidTagAttributeHidden,
					PropertyType = MapiPropertyTypeType.Boolean
				};

			var itemShape = new ItemResponseShapeType();
			itemShape.BaseShape = DefaultShapeNamesType.IdOnly;
			itemShape.AdditionalProperties = new BasePathToElementType[]
				{
					property
				};

			var pageView = new IndexedPageViewType();
			pageView.BasePoint = IndexBasePointType.Beginning;
			pageView.MaxEntriesReturned = 20;
			pageView.MaxEntriesReturnedSpecified = true;

			var findItem = new FindItemType();
			findItem.ItemShape = itemShape;
			findItem.ParentFolderIds = parents;
			findItem.Restriction = andExpress;
			findItem.Item = pageView;

			var offset = 0;

			var itemIds = new List<ItemIdType>(20);

			FindItemResponseType findItemResponse;

			for (; ;)
			{
				pageView.Offset = offset;

				findItemResponse = WrappedBinding.Item.FindItem(findItem);

				if (findItemResponse.ResponseMessages.Items[0].ResponseClass == ResponseClassType.Success)
				{
					FindItemParentType parent =
						((FindItemResponseMessageType) findItemResponse.ResponseMessages.Items[0]).RootFolder;

					var items = parent.Item as ArrayOfRealItemsType;

					if (items != null && items.Items != null && items.Items.Length > 0)
					{
						int count = items.Items.Length;
						for (int i = 0; i != count; ++i)
						{
							ItemType it = items.Items[i];

							// Here an item starts excluded. It is kept only when it has no
							// extended properties, or when its hidden property is present and
							// false. An item that has properties but none with the hidden tag is
							// not deleted.
							bool toInclude = false;

							if (it.ExtendedProperty == null || it.ExtendedProperty.Length == 0)
							{
								toInclude = true;
							}
							else
							{
								foreach (ExtendedPropertyType ept in it.ExtendedProperty)
								{
									// The match compares PropertyTag strings only, ignoring case,
									// and does not use EWSHelperMethods.Compare.
									if (property.PropertyTag.Equals(ept.ExtendedFieldURI.PropertyTag,
									                                StringComparison.
										                                InvariantCultureIgnoreCase))
									{
										toInclude = !Convert.ToBoolean(ept.Item);
										break;
									}
								}
							}

							if (toInclude)
							{
								itemIds.Add(items.Items[i].ItemId);
							}
						}
					}

					// The 500 threshold is checked only after a whole page, so a batch can hold up
					// to 499 + 20 = 519 ids.
					if (parent.IncludesLastItemInRange || itemIds.Count >= 500)
					{
						int deleted = 0;
						if (itemIds.Count > 0)
						{
							var deleteRequest = new DeleteItemType();

							deleteRequest.ItemIds = new BaseItemIdType[itemIds.Count];
							// HardDelete removes the items permanently rather than moving them to
							// a deleted-items folder.
							deleteRequest.DeleteType = DisposalType.HardDelete;

							deleteRequest.ItemIds = itemIds.ToArray();

							DeleteItemResponseType deleteResponse = WrappedBinding.Item.DeleteItem(deleteRequest);
							foreach (ResponseMessageType deleteMessage in deleteResponse.ResponseMessages.Items)
							{
								if (deleteMessage.ResponseClass == ResponseClassType.Success)
									deleted++;
							}
						}

						if (parent.IncludesLastItemInRange)
							return;

						// Deleted items shift the remaining ones toward the start. For example, if
						// 500 ids collected up to the page at offset 480 are all deleted, then 480
						// − 500 + 20 = 0, and the next request starts from the beginning again.
						offset -= deleted;

						itemIds.Clear();
					}

					// The offset moves forward by the page size, less any items just deleted, so
					// paging follows the server's current view of the folder.
					offset += 20;

					continue;
				}
				break;
			}
			throw
				new Exception(
					"EWSMailboxFolder :: GetMailsOlderThanDays : Failed ; \"" +
					findItemResponse.ResponseMessages.Items[0].MessageText + "\"");
		}

		/// <summary>
		/// Passes -100, so the cutoff is UtcNow plus 100 days and every visible IPM.Note item
		/// received before then is hard-deleted. Other item classes are left in place.
		/// </summary>
		public void EmptyFolder()
		{
			this.DeleteMailsOlderThanDays(-100);
		}
	}
}
