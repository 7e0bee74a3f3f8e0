/*
 * Wraps one Exchange Web Services binding, set up for Exchange 2010 with the account's credentials
 * and, for most users, impersonation, and runs mail, folder and id-conversion requests through it.
 * Every returned mail or folder object gets the same reference-counted wrapper around that
 * binding, and the reference count is raised just before each one is built. Id conversion can call
 * itself once more, going from the OWA format to the hex entry-id format. The public-folder lookup
 * walks the folder tree depth-first and matches each folder's address-book entry id against the
 * user's legacy DN. Dispose releases this object's own reference.
 */
using System;
using System.Net;
using System.Text;
using System.Collections.Generic;

using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Datatypes.Collections;
using PellaLor.Exchange.Security;
using PellaLor.Exchange.UserDirectory;
using PellaLor.Exchange.Ex2010WebServices;

namespace PellaLor.Exchange.Platform.Exchange.Server.Operations.EWS.Exchange2010
{
	internal sealed class Exchange2010EWSInteraction : ExDisposable, IEWSInteraction
	{
		// Private data
		private ReferenceCountedObject<ExchangeServiceBinding>	_wrappedbinding;


		/// <summary>
		/// Don't use default CTor - here for "Code Quality Assurance" only !!
		/// </summary>
		private Exchange2010EWSInteraction()
		{
		}


		/// <summary>
		/// Builds the binding once; every later call goes through it, so the credentials, target
		/// version and impersonation chosen here apply to all requests.
		/// </summary>
		internal Exchange2010EWSInteraction(SystemUserAccount account, IExchangeUser user, string ewsUrl)
		{
			ExchangeServiceBinding binding = new ExchangeServiceBinding();

			// The password is turned back into a plain string only to build the network
			// credential; the domain comes from the account's EWS domain-name type.
			binding.Credentials = new NetworkCredential(account.Username, 
				account.Password.ConvertToUnsecureString(), 
				account.GetDomainNameFromType(account.EWSDomainNameType));
			binding.Url = ewsUrl;
			binding.RequestServerVersionValue = new RequestServerVersion();
			// Each request states Exchange 2010 as its server version.
			binding.RequestServerVersionValue.Version = ExchangeVersionType.Exchange2010;
			
			// Time-out is in milli-seconds
			binding.Timeout = 300000;

			// Every user except the operational account is impersonated, so requests act on that
			// user's mailbox; the operational account acts under its own credentials.
			if (user.UserType != PellaLor.Common.UserDirectory.UserTypeEnum.ExpOperationalAccount)
			{
				binding.ExchangeImpersonation = new ExchangeImpersonationType();
				binding.ExchangeImpersonation.ConnectingSID = new ConnectingSIDType();
				// The SID is preferred when present; otherwise the primary SMTP address names the
				// mailbox, and ItemElementName must be set to match whichever value is placed in
				// Item.
				if (!String.IsNullOrEmpty(user.Sid))
				{
					binding.ExchangeImpersonation.ConnectingSID.Item = user.Sid;
					binding.ExchangeImpersonation.ConnectingSID.ItemElementName = ItemChoiceType.SID;
				}
				else
				{
					binding.ExchangeImpersonation.ConnectingSID.Item = user.PrimarySMTPAddress;
					binding.ExchangeImpersonation.ConnectingSID.ItemElementName = ItemChoiceType.PrimarySmtpAddress;
				}
			}
			_wrappedbinding = new ReferenceCountedObject<ExchangeServiceBinding>(binding);
		}

		/// <summary>
		/// Sends one FindItem request per conversation id, so n ids cost n round trips; an empty
		/// array returns an empty list without any request.
		/// </summary>
		public AutoDisposableList<IMailboxMail> GetMailsFromConversationIDs(string[] conversationIDs, bool includeMimeContent)
		{
			AutoDisposableList<IMailboxMail>	retVal = new AutoDisposableList<IMailboxMail>();

			foreach (string conversationID in conversationIDs)
			{
				PathToUnindexedFieldType unindexedFieldURIType = new PathToUnindexedFieldType();
				// The restriction is an equality test on the item's conversation id, with the
				// conversation id as the constant to compare against.
				unindexedFieldURIType.FieldURI = UnindexedFieldURIType.itemConversationId;
				ConstantValueType constantValueType = new ConstantValueType();
				constantValueType.Value = conversationID;
				FieldURIOrConstantType fieldURIOrConstantType = new FieldURIOrConstantType();
				fieldURIOrConstantType.Item = constantValueType;
				IsEqualToType isEqualToType = new IsEqualToType();
				isEqualToType.FieldURIOrConstant = fieldURIOrConstantType;
				isEqualToType.Item = unindexedFieldURIType;
				SearchExpressionType searchExpressionType = isEqualToType;

				RestrictionType restrictionType = new RestrictionType();
				restrictionType.Item = searchExpressionType;

				ItemResponseShapeType itemShape = new ItemResponseShapeType();
				// Returns all properties, plus the MIME content only on request, since including
				// MIME makes each response larger.
				itemShape.BaseShape = DefaultShapeNamesType.AllProperties;
				if (includeMimeContent)
				{
					itemShape.IncludeMimeContent = true;
					itemShape.IncludeMimeContentSpecified = true;
				}

				// The conversation's mails are looked for in the inbox and the junk e-mail folder,
				// where the mails that the toolbar blocks and unblocks lie.
				DistinguishedFolderIdType[] folderIds = new DistinguishedFolderIdType[2];
				folderIds[0] = new DistinguishedFolderIdType();
				folderIds[0].Id = DistinguishedFolderIdNameType.inbox;
				folderIds[1] = new DistinguishedFolderIdType();
				folderIds[1].Id = DistinguishedFolderIdNameType.junkemail;

				FindItemType findItem = new FindItemType();
				findItem.ItemShape = itemShape;
				findItem.Restriction = restrictionType;
				// Shallow traversal looks only at items directly in the two folders, not in their
				// subfolders.
				findItem.Traversal = ItemQueryTraversalType.Shallow;
				findItem.ParentFolderIds = folderIds;

				FindItemResponseType r = _wrappedbinding.Item.FindItem(findItem);

				// One response message comes for each folder. A failed lookup in one folder or
				// for one conversation is skipped, so the remaining ones are still processed.
				if (r == null || r.ResponseMessages == null || r.ResponseMessages.Items == null)
				{
					continue;
				}
				foreach (ResponseMessageType message in r.ResponseMessages.Items)
				{
					FindItemResponseMessageType responseMessage = message as FindItemResponseMessageType;
					// Messages that are not find-item responses, or that did not succeed, are
					// ignored without raising an error.
					if (responseMessage != null && responseMessage.ResponseClass == ResponseClassType.Success)
					{
						FindItemParentType folder = responseMessage.RootFolder;
						if (folder != null)
						{
							ArrayOfRealItemsType itemArray = folder.Item as ArrayOfRealItemsType;
							if (itemArray != null && itemArray.Items != null && itemArray.Items.Length > 0)
							{
								int numberOfItems = itemArray.Items.Length;
								for (int index = 0; index < numberOfItems; ++index)
								{
									// Only message items with a usable item id are wrapped; other
									// item kinds in the folders are skipped.
									MessageType responseType = itemArray.Items[index] as MessageType;
									if (responseType != null && responseType.ItemId != null && responseType.ItemId.Id != null)
									{
										// The reference is raised before the mail object takes the
										// wrapper, so the count always matches the number of
										// holders.
										_wrappedbinding.AddReference();
										((List<IMailboxMail>)retVal).Add(new EWSMailboxMail(_wrappedbinding, responseType));
									}
								}
							}
						}
					}
				}
			}

			return retVal;
		}

		/// <summary>
		/// Fetches all ids in a single GetItem request and wraps every message that comes back; ids
		/// whose response failed are dropped, so the result can be shorter than the input.
		/// </summary>
		public AutoDisposableList<IMailboxMail> GetMails(string[] msgIDs, bool includeMimeContent)
		{
			int numberOfItems = msgIDs.Length;
			ItemIdType[] itemIDs = new ItemIdType[numberOfItems];
			for (int index = 0; index < numberOfItems; ++index)
			{
				itemIDs[index] = new ItemIdType();
				itemIDs[index].Id = msgIDs[index];
			}

			GetItemType item = new GetItemType();
			item.ItemIds = itemIDs;
			item.ItemShape = new ItemResponseShapeType();
			item.ItemShape.BaseShape = DefaultShapeNamesType.AllProperties;
			if (includeMimeContent)
			{
				item.ItemShape.IncludeMimeContent = true;
				item.ItemShape.IncludeMimeContentSpecified = true;
			}
			GetItemResponseType r = _wrappedbinding.Item.GetItem(item);

			// The list capacity is the number of response messages, normally one per requested id.
			numberOfItems = r.ResponseMessages.Items.Length;
			AutoDisposableList<IMailboxMail> retVal = new AutoDisposableList<IMailboxMail>(numberOfItems);
			for (int index = 0; index < numberOfItems; ++index)
			{
				// A failed response for one id is skipped and the rest are still wrapped.
				if (r.ResponseMessages.Items[index].ResponseClass == ResponseClassType.Success)
				{
					ItemInfoResponseMessageType responseMessage = r.ResponseMessages.Items[index] as ItemInfoResponseMessageType;
					ArrayOfRealItemsType items = responseMessage.Items;

					if (items != null && items.Items != null && items.Items.Length > 0)
					{
						foreach (ItemType type in items.Items)
						{
							// A direct cast, so each returned item is expected to be a message.
							MessageType responseType = (MessageType) type;
							_wrappedbinding.AddReference();
							((List<IMailboxMail>)retVal).Add(new EWSMailboxMail(_wrappedbinding, responseType));
						}
					}
				}
			}
			return retVal;
		}

		/// <summary>
		/// Removes all given ids in one DeleteItem request and returns true only if every response
		/// succeeded.
		/// </summary>
		public bool DeleteMails(string[] msgIDs)
		{
			int numberOfItems = msgIDs.Length;
			ItemIdType[] itemIDs = new ItemIdType[numberOfItems];
			for (int index = 0; index < numberOfItems; ++index)
			{
				itemIDs[index] = new ItemIdType();
				itemIDs[index].Id = msgIDs[index];
			}

			DeleteItemType item = new DeleteItemType();
			// A hard delete removes the items for good instead of moving them to Deleted Items.
			item.DeleteType = DisposalType.HardDelete;
			item.ItemIds = itemIDs;

			DeleteItemResponseType r = _wrappedbinding.Item.DeleteItem(item);

			// Every id has its own response message; one failure makes the result false.
			foreach (ResponseMessageType responseMessage in r.ResponseMessages.Items)
			{
				if (responseMessage.ResponseClass != ResponseClassType.Success)
				{
					// Returns at the first failure; the other deletions in the same request have
					// already been carried out by the server.
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Hex entry ids go to EWS ids; the public-folder ids are used only when the user is the
		/// operational account.
		/// </summary>
		public string[] ConvertOutlookEntryidToEWSid(IExchangeUser user, string[] hexEntryIDs, string[] hexPublicFolderEntryIDs)
		{
			return ConvertIDFormat(user, hexEntryIDs, hexPublicFolderEntryIDs, IdFormatType.HexEntryId, IdFormatType.EwsId);
		}

		public string[] ConvertOWAidToEWSid(IExchangeUser user, string[] owaIDs)
		{
			// All entries are null; the array exists only so both arrays have the same length and
			// ConvertIDFormat can index it in the public-folder branch.
			string[] publicFolderIDs = new string[owaIDs.Length];
			return ConvertIDFormat(user, owaIDs, publicFolderIDs, IdFormatType.OwaId, IdFormatType.EwsId);
		}

		/// <summary>
		/// Sends one ConvertId request for all source ids; response messages are read in the same
		/// order as the source ids, so message i belongs to sourceIDs[i].
		/// </summary>
		private string[] ConvertIDFormat(
			IExchangeUser user, 
			string[] sourceIDs, 
			string[] sourceFolderIDs, 
			IdFormatType sourceFormat, 
			IdFormatType destinationFormat)
		{
			int numberOfSourceIDs = sourceIDs.Length;

			ConvertIdType convertIdType = new ConvertIdType();
			convertIdType.DestinationFormat = destinationFormat;
			convertIdType.SourceIds = new AlternateIdBaseType[numberOfSourceIDs];
			for (int index = 0; index < numberOfSourceIDs; ++index)
			{
				// The operational account converts public-folder item ids that carry their folder
				// id; other users convert ids within their own mailbox, named by primary SMTP
				// address.
				if (user.UserType == PellaLor.Common.UserDirectory.UserTypeEnum.ExpOperationalAccount)
				{
					AlternatePublicFolderItemIdType itemIDType = new AlternatePublicFolderItemIdType();
					itemIDType.Format = sourceFormat;
					itemIDType.ItemId = sourceIDs[index];
					itemIDType.FolderId = sourceFolderIDs[index];
					convertIdType.SourceIds[index] = itemIDType;
				}
				else
				{
					AlternateIdType idType = new AlternateIdType();
					idType.Format = sourceFormat;
					idType.Id = sourceIDs[index];
					idType.Mailbox = user.PrimarySMTPAddress;
					convertIdType.SourceIds[index] = idType;
				}
			}

			ConvertIdResponseType r = _wrappedbinding.Item.ConvertId(convertIdType);
			ResponseMessageType[] messageTypes = r.ResponseMessages.Items;

			// Retries are collected only for OWA-to-EWS conversions; the retry call below converts
			// from hex entry ids, so there retryIds stays null and the recursion ends after one
			// level.
			List<string> retryIds = (sourceFormat == IdFormatType.OwaId && destinationFormat == IdFormatType.EwsId)
										? new List<string>(numberOfSourceIDs)
										: null;

			// From here on the count is taken from the response, not from the input.
			numberOfSourceIDs = messageTypes.Length;
			List<string> retVal = new List<string>(numberOfSourceIDs);
			for (int index = 0; index < numberOfSourceIDs; ++index)
			{
				if (messageTypes[index].ResponseClass == ResponseClassType.Success)
				{
					if (user.UserType == PellaLor.Common.UserDirectory.UserTypeEnum.ExpOperationalAccount)
					{
						// The id comes out of the same kind of alternate id that was sent:
						// public-folder item id for the operational account, plain id for other
						// users.
						retVal.Add((
							((ConvertIdResponseMessageType) messageTypes[index]).AlternateId
								as AlternatePublicFolderItemIdType).ItemId);
					}
					else
					{
						retVal.Add((
							((ConvertIdResponseMessageType) messageTypes[index]).AlternateId
								as AlternateIdType).Id);
					}
				}
				else if (retryIds != null)
				{
					// If we're mapping OWAids to EWSids and we failed 
					// it most propably means that the OWAid passed was
					// owaId-but-formated-differently, so we need to
					// retry with the Hex EntryId

					try
					{
						// OWAid is base64 encoded
						byte[] owaId = Convert.FromBase64String(sourceIDs[index]);

						// The id-type posted by the last byte
						byte idType = owaId[owaId.Length - 1];

						// Types 09 and 22 are special:
						// 09 => irm-encrypted message
						// 22 => irm-decrypted common message
						if (idType == 0x09 || idType == 0x22)
						{
							// The first byte gives the length of the entry id that follows; for
							// example, a first byte of 4 copies bytes 1 to 4 and turns them into
							// an 8-character hex string.
							int hexlenght = owaId[0];
							byte[] hexFormatedId = new byte[hexlenght];
							Buffer.BlockCopy(owaId, 1, hexFormatedId, 0, hexlenght);
							// Any decoding or copying error, such as bad base64 or a length past
							// the end of the array, is swallowed below, so that id is dropped from
							// the result.
							retryIds.Add(hexFormatedId.ConvertToHexString(hexlenght));
						}
					}
					catch (Exception) {}
				}
			}
			// Retried ids are added after all first-pass results, so they are not in the same
			// positions as their source ids.
			if (retryIds != null && retryIds.Count > 0)
			{
				retVal.AddRange(ConvertOutlookEntryidToEWSid(user, retryIds.ToArray(), new string[retryIds.Count]));
			}
			return retVal.ToArray();
		}

		/// <summary>
		/// Returns true with the stamp when it can be read; otherwise returns false and sets the
		/// stamp to Int32.MinValue.
		/// </summary>
		public bool GetJunkEmailMoveStamp(out Int32 junkEmailMoveStamp)
		{
			// Because calculating the value of the move-stamp is complicated - all we really want to know is whether
			// it has changed since last we asked - then we get the move-stamp from the raw mapi property.
			DistinguishedFolderIdType[] folderIds = new DistinguishedFolderIdType[1];
			folderIds[0] = new DistinguishedFolderIdType();
			folderIds[0].Id = DistinguishedFolderIdNameType.inbox;

			PathToExtendedFieldType additionalRenEntryIDsType = new PathToExtendedFieldType();
			// Only the inbox id plus this binary-array MAPI property is requested.
			additionalRenEntryIDsType.PropertyTag = EWSMapiPropertyDefinitions.PidTagAdditionalRenEntryIds;
			additionalRenEntryIDsType.PropertyType = MapiPropertyTypeType.BinaryArray;

			FolderResponseShapeType folderShape = new FolderResponseShapeType();
			folderShape.BaseShape = DefaultShapeNamesType.IdOnly;
			folderShape.AdditionalProperties = new BasePathToElementType[] { additionalRenEntryIDsType };

			GetFolderType folder = new GetFolderType();
			folder.FolderIds = folderIds;
			folder.FolderShape = folderShape;
			GetFolderResponseType r = _wrappedbinding.Item.GetFolder(folder);
			// One folder is asked for, so only the first response message is read.
			FolderInfoResponseMessageType responseMessage = r.ResponseMessages.Items[0] as FolderInfoResponseMessageType;

			if (responseMessage.ResponseClass == ResponseClassType.Success)
			{
				BaseFolderType testFolder = responseMessage.Folders[0];
				if (testFolder.ExtendedProperty != null && testFolder.ExtendedProperty.Length > 0)
				{
					ExtendedPropertyType[] extendedProperties = testFolder.ExtendedProperty;

					// Picks the returned extended property whose path matches the one requested,
					// as decided by EWSHelperMethods.Compare.
					ExtendedPropertyType extendedProperty = Array.Find(
						extendedProperties,
						delegate(ExtendedPropertyType ep)
						{
							return EWSHelperMethods.Compare(additionalRenEntryIDsType, ep.ExtendedFieldURI);
						});
					if (extendedProperty != null)
					{
						NonEmptyArrayOfPropertyValuesType nonEmptyArray = extendedProperty.Item as NonEmptyArrayOfPropertyValuesType;
						// The stamp is taken from the sixth value, so arrays with fewer than six
						// values count as unreadable.
						if (nonEmptyArray != null && nonEmptyArray.Items != null && nonEmptyArray.Items.Length >= 6)
						{
							try
							{
								// The sixth value is base64-decoded, put into little-endian order
								// and read as an Int32 from its first four bytes; a decoding error
								// falls through to the false return.
								junkEmailMoveStamp = BitConverter.ToInt32(
									Convert.FromBase64String(nonEmptyArray.Items[5]).ConvertToLittleEndian(), 0);
								return true;
							}
							catch {}
						}
					}
				}
			}
			junkEmailMoveStamp = Int32.MinValue;
			return false;
		}

		/// <summary>
		/// Looks up one folder by id along with its parent id and display name; returns null when
		/// the server reports failure.
		/// </summary>
		public IMailboxFolder GetFolder(string folderID)
		{
			FolderIdType[] folderIds = new FolderIdType[1];
			folderIds[0] = new FolderIdType();
			folderIds[0].Id = folderID;

			PathToUnindexedFieldType pathToUnindexedFieldType = new PathToUnindexedFieldType();
			pathToUnindexedFieldType.FieldURI = UnindexedFieldURIType.folderParentFolderId;

			PathToUnindexedFieldType pathToUnindexedFieldType2 = new PathToUnindexedFieldType();
			pathToUnindexedFieldType2.FieldURI = UnindexedFieldURIType.folderDisplayName;

			FolderResponseShapeType folderShape = new FolderResponseShapeType();
			folderShape.BaseShape = DefaultShapeNamesType.IdOnly;
			folderShape.AdditionalProperties = new BasePathToElementType[] { pathToUnindexedFieldType, pathToUnindexedFieldType2 };

			GetFolderType folder = new GetFolderType();
			folder.FolderIds = folderIds;
			folder.FolderShape = folderShape;
			GetFolderResponseType r = _wrappedbinding.Item.GetFolder(folder);
			FolderInfoResponseMessageType responseMessage = r.ResponseMessages.Items[0] as FolderInfoResponseMessageType;

			if (responseMessage.ResponseClass == ResponseClassType.Success)
			{
				// As with mails, the reference is raised before the folder object takes the shared
				// wrapper.
				_wrappedbinding.AddReference();
				return new EWSMailboxFolder(_wrappedbinding, responseMessage.Folders[0]);
			}
			return null;
		}

		/// <summary>
		/// Starts at the public-folders root and searches for the folder tied to the user's legacy
		/// DN; fullpath is the backslash-joined display names from the root down.
		/// </summary>
		public bool GetPublicFolder(IExchangeUser user, out IMailboxFolder publicFolder, out string fullpath)
		{
			BaseFolderType publicFolderBaseFolderType = GetRootFolder(DistinguishedFolderIdNameType.publicfoldersroot);
			if (publicFolderBaseFolderType != null)
			{
				// The overload reuses publicFolderBaseFolderType as its out argument, replacing
				// the root with the match or with null.
				GetPublicFolder(user, publicFolderBaseFolderType.FolderId.Id, out publicFolderBaseFolderType, out fullpath);
				if (publicFolderBaseFolderType != null)
				{
					_wrappedbinding.AddReference();
					publicFolder = new EWSMailboxFolder(_wrappedbinding, publicFolderBaseFolderType);
					return true;
				}
			}
			else
			{
				// GetRootFolder already throws when the server reports failure, so this branch is
				// hit only when it returns a null folder.
				throw new Exception(@"Exchange2010EWSInteraction :: GetPublicFolder :: Failed to locate rootFolder");
			}
			publicFolder = null;
			return false;
		}

		/// <summary>
		/// Only inbox, junk mail and deleted items are mapped; any other value returns null without
		/// a request.
		/// </summary>
		public IMailboxFolder GetFolder(MailboxFolderTypeEnum type)
		{
			BaseFolderType folderType = null;

			switch (type)
			{
				case MailboxFolderTypeEnum.Inbox:
					folderType = GetRootFolder(DistinguishedFolderIdNameType.inbox);
					break;

				case MailboxFolderTypeEnum.JunkMailFolder:
					folderType = GetRootFolder(DistinguishedFolderIdNameType.junkemail);
					break;

				case MailboxFolderTypeEnum.DeletedItems:
					folderType = GetRootFolder(DistinguishedFolderIdNameType.deleteditems);
					break;
			}

			if (folderType != null)
			{
				_wrappedbinding.AddReference();
				return new EWSMailboxFolder(_wrappedbinding, folderType);
			}
			return null;
		}

		/// <summary>
		/// Finds a direct child of the parent whose display name equals folderName, ignoring case,
		/// and returns the first match or null; a failed request throws with the server's message
		/// text.
		/// </summary>
		public IMailboxFolder GetFolder(string parentFolderID, string folderName)
		{
			FolderIdType[] parentFolderIds = new FolderIdType[1];
			parentFolderIds[0] = new FolderIdType();
			parentFolderIds[0].Id = parentFolderID;

			PathToUnindexedFieldType pathToUnindexedFieldType = new PathToUnindexedFieldType();
			pathToUnindexedFieldType.FieldURI = UnindexedFieldURIType.folderParentFolderId;

			PathToUnindexedFieldType pathToUnindexedFieldType2 = new PathToUnindexedFieldType();
			pathToUnindexedFieldType2.FieldURI = UnindexedFieldURIType.folderDisplayName;

			FolderResponseShapeType folderShape = new FolderResponseShapeType();
			folderShape.BaseShape = DefaultShapeNamesType.IdOnly;
			folderShape.AdditionalProperties = new BasePathToElementType[] { pathToUnindexedFieldType, pathToUnindexedFieldType2 };

			PathToUnindexedFieldType fieldURIType = new PathToUnindexedFieldType();
			fieldURIType.FieldURI = UnindexedFieldURIType.folderDisplayName;

			ConstantValueType constant = new ConstantValueType();
			constant.Value = folderName;

			FieldURIOrConstantType fieldURIOrConstantType = new FieldURIOrConstantType();
			fieldURIOrConstantType.Item = constant;

			ContainsExpressionType containsExpressionType = new ContainsExpressionType();
			containsExpressionType.Constant = constant;
			containsExpressionType.Item = fieldURIType;
			containsExpressionType.ContainmentComparison = ContainmentComparisonType.IgnoreCase;
			containsExpressionType.ContainmentComparisonSpecified = true;
			// FullString mode makes this containment test an exact whole-name match rather than a
			// substring match.
			containsExpressionType.ContainmentMode = ContainmentModeType.FullString;
			containsExpressionType.ContainmentModeSpecified = true;

			RestrictionType restrictionType = new RestrictionType();
			restrictionType.Item = containsExpressionType;

			FindFolderType findFolder = new FindFolderType();
			findFolder.Traversal = FolderQueryTraversalType.Shallow;
			findFolder.ParentFolderIds = parentFolderIds;
			findFolder.FolderShape = folderShape;
			findFolder.Restriction = restrictionType;

			FindFolderResponseType r = _wrappedbinding.Item.FindFolder(findFolder);
			// One parent folder is searched, so only the first response message is read.
			ResponseMessageType folderResponseMessage = r.ResponseMessages.Items[0];

			if (folderResponseMessage.ResponseClass == ResponseClassType.Success)
			{
				BaseFolderType[] folders = (folderResponseMessage as FindFolderResponseMessageType).RootFolder.Folders;
				if (folders.Length > 0)
				{
					_wrappedbinding.AddReference();
					return new EWSMailboxFolder(_wrappedbinding, folders[0]);
				}
				return null;
			}
			throw new Exception(@"Exchange2010EWSInteraction :: GetFolder :: Failed ; """ + folderResponseMessage.MessageText + @"""");
		}

		/// <summary>
		/// Fetches a well-known folder with its id, parent id and display name; a failed request
		/// throws with the server's message text.
		/// </summary>
		private BaseFolderType GetRootFolder(DistinguishedFolderIdNameType folderIdNameType)
		{
			DistinguishedFolderIdType[] folderIds = new DistinguishedFolderIdType[1];
			folderIds[0] = new DistinguishedFolderIdType();
			folderIds[0].Id = folderIdNameType;

			PathToUnindexedFieldType pathToUnindexedFieldType = new PathToUnindexedFieldType();
			pathToUnindexedFieldType.FieldURI = UnindexedFieldURIType.folderParentFolderId;

			PathToUnindexedFieldType pathToUnindexedFieldType2 = new PathToUnindexedFieldType();
			pathToUnindexedFieldType2.FieldURI = UnindexedFieldURIType.folderDisplayName;

			FolderResponseShapeType folderShape = new FolderResponseShapeType();
			folderShape.BaseShape = DefaultShapeNamesType.IdOnly;
			folderShape.AdditionalProperties = new BasePathToElementType[] { pathToUnindexedFieldType, pathToUnindexedFieldType2 };

			GetFolderType folder = new GetFolderType();
			folder.FolderIds = folderIds;
			folder.FolderShape = folderShape;
			GetFolderResponseType r = _wrappedbinding.Item.GetFolder(folder);
			FolderInfoResponseMessageType responseMessage = r.ResponseMessages.Items[0] as FolderInfoResponseMessageType;

			if (responseMessage.ResponseClass == ResponseClassType.Success)
			{
				return responseMessage.Folders[0];
			}
			throw new Exception(@"Exchange2010EWSInteraction :: GetRootFolder :: Failed ; """ + responseMessage.MessageText + @"""");
		}

		/// <summary>
		/// Depth-first search below parentFolderID; the outer loop stops at the first match, and
		/// folder stays null when nothing under this parent matches.
		/// </summary>
		private void GetPublicFolder(IExchangeUser user, string parentFolderID, out BaseFolderType folder, out string fullpath)
		{
			folder = null;
			fullpath = null;

			BaseFolderType[] folders = GetPublicFolderSubFolders(parentFolderID);
			foreach (BaseFolderType subfolder in folders)
			{
				// Only folders that carry exactly one extended property, the address-book entry id
				// requested by GetPublicFolderSubFolders, are checked.
				if (subfolder.ExtendedProperty != null && subfolder.ExtendedProperty.Length == 1)
				{
					// Parse the extended property value (which is a base64 String) byte-by-byte to check 
					// whether this is the folder we want - we do this by reading it back to front (last is first)
					// until the first byte of 0 this will read to is the end of the dn String (as they are NULL-terminated) 
					// from there forwards the the length of the dn String should be read. Though the NullTerminator 
					// char is top byte of the last Unicode char in the property - the C# String implementation removes 
					// it for us - hence the -1 in the offset and 2 in the length adjustment calculations.
					byte[] value = Convert.FromBase64String(subfolder.ExtendedProperty[0].Item.ToString());
					// Worked example: for a 10-byte value the scan starts at index 8; if value[5]
					// is the first zero met, the DN is read from bytes 6 to 8, a length of 10 - 5
					// - 2 = 3.
					for (int index = value.Length - 2; index >= 0; --index)
					{
						if (value[index] == 0)
						{
							string dn = Encoding.ASCII.GetString(value, index + 1, value.Length - index - 2);
							// Only the first zero byte met is checked, so a DN mismatch ends the
							// check of this folder at once.
							if (!Functions.StringCompareIgnoreCase(dn, user.LegacyExchangeDN))
							{
								// Not a match - complete check of folder
								break;
							}

							// We have a dn match - Store the folder and fullpath
							folder = subfolder;
							fullpath = @"\" + folder.DisplayName;
							break;
						}
					}
				}
				// A direct match stops the search before any subfolders are examined.
				if (folder != null)
				{
					break;
				}

				// Not found - so search subfolders...
				BaseFolderType subSubFolder;
				// When nothing is found below, this call leaves fullpath as null, which later
				// siblings then overwrite.
				GetPublicFolder(user, subfolder.FolderId.Id, out subSubFolder, out fullpath);
				if (subSubFolder != null)
				{
					folder = subSubFolder;
					// Each level prefixes its own name as it unwinds; a match "B" under "A" yields
					// "\A\B".
					fullpath = @"\" + subfolder.DisplayName + fullpath;
					break;
				}
			}
		}

		/// <summary>
		/// Lists the direct children of a folder with their id, parent id, display name and
		/// address-book entry id, which GetPublicFolder matches on; a failed request throws with
		/// the server's message text.
		/// </summary>
		private BaseFolderType[] GetPublicFolderSubFolders(string parentFolderId)
		{
			FolderIdType[] parentFolderIds = new FolderIdType[1];
			parentFolderIds[0] = new FolderIdType();
			parentFolderIds[0].Id = parentFolderId;

			FolderResponseShapeType folderShape = new FolderResponseShapeType();
			folderShape.BaseShape = DefaultShapeNamesType.IdOnly;

			PathToUnindexedFieldType pathToUnindexedFieldType = new PathToUnindexedFieldType();
			pathToUnindexedFieldType.FieldURI = UnindexedFieldURIType.folderParentFolderId;

			PathToUnindexedFieldType pathToUnindexedFieldType2 = new PathToUnindexedFieldType();
			pathToUnindexedFieldType2.FieldURI = UnindexedFieldURIType.folderDisplayName;

			PathToExtendedFieldType pathToExtendedFieldType = new PathToExtendedFieldType();
			pathToExtendedFieldType.PropertyTag = EWSMapiPropertyDefinitions.PidTagAddressBookEntryId;
			pathToExtendedFieldType.PropertyType = MapiPropertyTypeType.Binary;

			BasePathToElementType[] additionalProperties = new BasePathToElementType[]{
				pathToExtendedFieldType, 
				pathToUnindexedFieldType,
				pathToUnindexedFieldType2
			};
			folderShape.AdditionalProperties = additionalProperties;

			FindFolderType findFolder = new FindFolderType();
			findFolder.Traversal = FolderQueryTraversalType.Shallow;
			findFolder.ParentFolderIds = parentFolderIds;
			findFolder.FolderShape = folderShape;

			FindFolderResponseType r = _wrappedbinding.Item.FindFolder(findFolder);
			ResponseMessageType folderResponseMessage = r.ResponseMessages.Items[0];
			if (folderResponseMessage.ResponseClass == ResponseClassType.Success)
			{
				return (folderResponseMessage as FindFolderResponseMessageType).RootFolder.Folders;
			}
			throw new Exception(@"Exchange2010EWSInteraction :: GetPublicFolderSubFolders :: Failed ; """ + folderResponseMessage.MessageText + @"""");
		}

		/// <summary>
		/// Drops only this object's reference; mails and folders that still hold the wrapper keep
		/// their own references. Clearing the field makes a second Dispose do nothing.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (_wrappedbinding != null)
			{
				_wrappedbinding.Dispose();
				_wrappedbinding = null;
			}
		}
	}
}
