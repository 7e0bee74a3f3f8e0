/*
 * Talks to a mailbox through an Exchange Web Services SOAP binding that asks for the Exchange 2007
 * SP1 schema. The constructor builds the binding once from a system account's credentials and
 * picks delegate access, impersonation or neither from the target user's type. The binding sits in
 * a reference-counted wrapper: each mail or folder object handed out receives the same wrapper
 * right after an AddReference call. Instance methods build EWS requests (GetFolder, FindFolder,
 * GetItem, DeleteItem, ConvertId, AddDelegate), send them through the shared binding and turn the
 * response messages into results, booleans or exceptions. A static helper separately probes a
 * server with a short-lived binding of its own to learn its Exchange version.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Principal;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Datatypes.Collections;
using PellaLor.Common.UserDirectory;
using PellaLor.Exchange.Ex2007WebServices;
using PellaLor.Exchange.Security;
using PellaLor.Exchange.UserDirectory;

namespace PellaLor.Exchange.Platform.Exchange.Server.Operations.EWS.Exchange2007 {
	/// <exclude />
	internal sealed class Exchange2007EWSInteraction : ExDisposable, IEWSInteraction {
		/// <summary>
		/// Shared by this instance and every EWSMailboxMail or EWSMailboxFolder built from it; each
		/// hand-out is preceded by one AddReference. Disposed and set to null in Dispose.
		/// </summary>
		private ReferenceCountedObject<ExchangeServiceBinding> _wrappedbinding;
		/// <summary>
		/// True for management group, management, history and quarantine accounts; GetRootFolder
		/// then names the user's mailbox explicitly in each distinguished folder request.
		/// </summary>
		private readonly bool _needDelegateAccess;
		/// <summary>
		/// Set only in delegate mode, together with _account; in every other mode both stay null,
		/// so AddDelegate, which reads both, needs an instance built for a delegate user type.
		/// </summary>
		private IExchangeUser _user;
		private SystemUserAccount _account;

		/// <summary>
		/// Private, so instances come only from the internal constructor, which always creates the
		/// binding.
		/// </summary>
		private Exchange2007EWSInteraction() {
		}

		/// <exclude />
		internal Exchange2007EWSInteraction(SystemUserAccount account, IExchangeUser user, string ewsUrl) {
			// Create soap-binding
			ExchangeServiceBinding binding = new ExchangeServiceBinding();
			// The password is turned from its secure form into a plain string because
			// NetworkCredential is built from strings; the domain comes from the account's EWS
			// domain name type.
			binding.Credentials = new NetworkCredential(account.Username, Conversion.ConvertToUnsecureString(account.Password), account.GetDomainNameFromType(account.EWSDomainNameType));
			binding.Url = ewsUrl;
			binding.RequestServerVersionValue = new RequestServerVersion();
			// This version goes in the header of every request, so the server answers in the
			// Exchange 2007 SP1 schema even when it is newer.
			binding.RequestServerVersionValue.Version = ExchangeVersionType.Exchange2007_SP1;
			// The binding timeout is in milliseconds, so 300000 gives each call five minutes.
			binding.Timeout = 300000;
			// Three outcomes: the four listed types use delegate access, PublicFolder uses neither
			// delegate nor impersonation, and every other type impersonates the user by primary
			// SMTP address.
			if(user.UserType == UserTypeEnum.ManagementGroup || user.UserType == UserTypeEnum.ManagementAccount || user.UserType == UserTypeEnum.HistoryAccount || user.UserType == UserTypeEnum.QuarantineAccount) {
				// Need "Delegate" to access mailbox
				this._needDelegateAccess = true;
				this._user = user;
				this._account = account;
			} else if(user.UserType != UserTypeEnum.PublicFolder) {
				// Need "impersonation" to access mailbox
				binding.ExchangeImpersonation = new ExchangeImpersonationType();
				binding.ExchangeImpersonation.ConnectingSID = new ConnectingSIDType();
				binding.ExchangeImpersonation.ConnectingSID.PrimarySmtpAddress = user.PrimarySMTPAddress;
			}

			// Wrapped only after all settings are in place; the wrapper starts out owned by this
			// instance.
			this._wrappedbinding = new ReferenceCountedObject<ExchangeServiceBinding>(binding);
		}

		/// <exclude />
		public static void GetEWSExchangeServerVersion(SystemUserAccount account, SystemUserAccountDomainNameTypeEnum domainType, string ewsUrl, out ExchangeServerVersionEnum exchangeVersion) {
			ExchangeServiceBinding soapBinding = null;
			try {
				NTAccount contextMailboxNTAccount = new NTAccount(account.GetDomainNameFromType(domainType), account.Username);
				// NTAccount.Translate throws IdentityNotMappedException when the name cannot be
				// resolved, so an unknown account ends the probe before any request is sent.
				SecurityIdentifier contextMailboxSID = contextMailboxNTAccount.Translate(typeof(SecurityIdentifier)) as SecurityIdentifier;

				soapBinding = new ExchangeServiceBinding();
				soapBinding.Credentials = new NetworkCredential(account.Username, Conversion.ConvertToUnsecureString(account.Password), account.GetDomainNameFromType(domainType));
				soapBinding.Url = ewsUrl;
				soapBinding.RequestServerVersionValue = new RequestServerVersion();
				soapBinding.RequestServerVersionValue.Version = ExchangeVersionType.Exchange2007_SP1;
				soapBinding.Timeout = 300000;
				soapBinding.ExchangeImpersonation = new ExchangeImpersonationType();
				soapBinding.ExchangeImpersonation.ConnectingSID = new ConnectingSIDType();
				// Impersonating the account's own SID makes the request open that account's inbox.
				soapBinding.ExchangeImpersonation.ConnectingSID.SID = contextMailboxSID.ToString();

				// IdOnly keeps the reply small; the folder itself is never read, only the version
				// header the reply carries.
				DistinguishedFolderIdType[] folderIds = new DistinguishedFolderIdType[] { new DistinguishedFolderIdType() };
				folderIds[0].Id = DistinguishedFolderIdNameType.inbox;

				FolderResponseShapeType folderShape = new FolderResponseShapeType();
				folderShape.BaseShape = DefaultShapeNamesType.IdOnly;

				GetFolderType request = new GetFolderType();
				request.FolderIds = folderIds;
				request.FolderShape = folderShape;

				// The response object is discarded; ServerVersionInfoValue is populated from the
				// reply's SOAP header.
				soapBinding.GetFolder(request);

				// Major 8 maps to 2007 and 14 to 2010. Major 15 is split by minor version, e.g.
				// 15.1 gives Exchange2016. Any other major, or 15 with another minor, falls
				// through to the string checks below.
				if(soapBinding.ServerVersionInfoValue.MajorVersionSpecified) {
					switch(soapBinding.ServerVersionInfoValue.MajorVersion) {
						case 8:		// Exchange 2007 ( http://technet.microsoft.com/en-us/library/ms332322(v=exchg.80).aspx )
							exchangeVersion = ExchangeServerVersionEnum.Exchange2007;
							return;
						case 14:		// Exchange 2010 ( http://technet.microsoft.com/en-us/library/ff723834.aspx )
							exchangeVersion = ExchangeServerVersionEnum.Exchange2010;
							return;
						case 15:
							switch(soapBinding.ServerVersionInfoValue.MinorVersion) {
								case 0:		// Exchange 2013 ( http://technet.microsoft.com/en-us/library/ff933615.aspx )
									exchangeVersion = ExchangeServerVersionEnum.Exchange2013;
									return;
								case 1:		// Exchange 2016
									exchangeVersion = ExchangeServerVersionEnum.Exchange2016;
									return;
								case 2:		// Exchange 2019
									exchangeVersion = ExchangeServerVersionEnum.Exchange2019;
									return;
							}
							// Leaves the switch for an unmatched minor version so the Version
							// string gets a chance.
							break;
					}
				}
				// Missing required XML-tag MajorVersion / MinorVersion, lets fall back to Version instead
				if(Functions.StringStartsWith(soapBinding.ServerVersionInfoValue.Version, "exchange2007", true)) {
					exchangeVersion = ExchangeServerVersionEnum.Exchange2007;
					return;
				} else if(Functions.StringStartsWith(soapBinding.ServerVersionInfoValue.Version, "exchange2010", true)) {
					exchangeVersion = ExchangeServerVersionEnum.Exchange2010;
					return;
				} else if(Functions.StringStartsWith(soapBinding.ServerVersionInfoValue.Version, "exchange2013", true)) {
					exchangeVersion = ExchangeServerVersionEnum.Exchange2013;
					return;
				} else if(Functions.StringStartsWith(soapBinding.ServerVersionInfoValue.Version, "exchange2016", true)) {
					exchangeVersion = ExchangeServerVersionEnum.Exchange2016;
					return;
				} else if(Functions.StringStartsWith(soapBinding.ServerVersionInfoValue.Version, "V2017", true)) {
					exchangeVersion = ExchangeServerVersionEnum.Exchange2019;
					return;
				} else
					throw new Exception("Unknown Exchange Server Version \"" + soapBinding.ServerVersionInfoValue.Version + "\"");
			} finally {
				// Runs on every return and on any exception, so the probe binding never outlives
				// the call.
				if(soapBinding != null) {
					soapBinding.Dispose();
					soapBinding = null;
				}
			}
		}

		#region IEWSInteraction members

		/// <exclude />
		public bool NeedDelegateAccess {
			// Fixed in the constructor; true exactly for the four delegate user types.
			get { return this._needDelegateAccess; }
		}

		/// <exclude />
		internal bool AddDelegate() {
			AddDelegateType param = new AddDelegateType();
			param.Mailbox = new EmailAddressType();
			param.Mailbox.EmailAddress = this._user.PrimarySMTPAddress;

			DelegateUserType delegateUserType = new DelegateUserType();
			delegateUserType.UserId = new UserIdType();
			delegateUserType.UserId.SID = this._account.Sid;
			delegateUserType.DelegatePermissions = new DelegatePermissionsType();
			delegateUserType.DelegatePermissions.InboxFolderPermissionLevel = DelegateFolderPermissionLevelType.Editor;
			// The XML serializer writes a value-type field only when its matching Specified flag
			// is true, so without it the permission level would not be sent.
			delegateUserType.DelegatePermissions.InboxFolderPermissionLevelSpecified = true;

			param.DelegateUsers = new DelegateUserType[] { delegateUserType };
			AddDelegateResponseMessageType response = this._wrappedbinding.Item.AddDelegate(param);
			// The outer response class is checked first; a failure there throws with the server's
			// message.
			if(response.ResponseClass != ResponseClassType.Success)
				throw new Exception("Exchange2007EWSInteraction :: AddDelegate :: Failed ; \"" + response.MessageText + "\"");
			// One delegate user was sent, so only the first per-user message is read.
			DelegateUserResponseMessageType userDelegateResponse = response.ResponseMessages[0];
			if(userDelegateResponse.ResponseClass != ResponseClassType.Success && userDelegateResponse.ResponseCode != ResponseCodeType.ErrorDelegateAlreadyExists)
				throw new Exception("Exchange2007EWSInteraction :: AddDelegate :: Failed ; \"" + userDelegateResponse.MessageText + "\"");

			return true;
		}

		/// <exclude />
		public bool GetJunkEmailMoveStamp(out int junkEmailMoveStamp) {
			DistinguishedFolderIdType[] folderIds = new DistinguishedFolderIdType[] { new DistinguishedFolderIdType() };
			folderIds[0].Id = DistinguishedFolderIdNameType.inbox;

			PathToExtendedFieldType additionalRenEntryIDsType = new PathToExtendedFieldType();
			additionalRenEntryIDsType.PropertyTag = EWSMapiPropertyDefinitions.PidTagAdditionalRenEntryIds;
			additionalRenEntryIDsType.PropertyType = MapiPropertyTypeType.BinaryArray;

			FolderResponseShapeType folderShape = new FolderResponseShapeType();
			folderShape.BaseShape = DefaultShapeNamesType.IdOnly;
			folderShape.AdditionalProperties = new BasePathToElementType[] { additionalRenEntryIDsType };

			GetFolderType request = new GetFolderType();
			request.FolderIds = folderIds;
			request.FolderShape = folderShape;

			GetFolderResponseType response = this._wrappedbinding.Item.GetFolder(request);
			// One folder was requested, so its response is the first message.
			FolderInfoResponseMessageType folderResponse = response.ResponseMessages.Items[0] as FolderInfoResponseMessageType;
			if(folderResponse.ResponseClass == ResponseClassType.Success) {
				BaseFolderType folder = folderResponse.Folders[0];
				if(folder.ExtendedProperty != null && folder.ExtendedProperty.Length > 0) {
					// The property is found by comparing each returned extended field URI to the
					// requested path, not by position.
					ExtendedPropertyType extendedProperty = Array.Find<ExtendedPropertyType>(folder.ExtendedProperty, ep => {
						return (EWSHelperMethods.Compare(additionalRenEntryIDsType, ep.ExtendedFieldURI));
					});
					if(extendedProperty != null) {
						NonEmptyArrayOfPropertyValuesType arrayExtendedProperty = extendedProperty.Item as NonEmptyArrayOfPropertyValuesType;
						if(arrayExtendedProperty != null && arrayExtendedProperty.Items != null && arrayExtendedProperty.Items.Length >= 6) { // \recycle\junkemoveditemstamp
							try {
								// A decoded value shorter than four bytes makes
								// BitConverter.ToInt32 throw, and bad base64 throws
								// FormatException; both land in the empty catch and give the false
								// result.
								junkEmailMoveStamp = BitConverter.ToInt32(Conversion.ConvertToLittleEndian(Convert.FromBase64String(arrayExtendedProperty.Items[5])), 0);
								return true;
							} catch { } // Not found
						}
					}
				}
			}
			// Sentinel for "not found"; callers should rely on the false return rather than this
			// value.
			junkEmailMoveStamp = Int32.MinValue;
			return false;
		}

		/// <exclude />
		/// <summary>
		/// Exchange 2007 has no conversations (its web services know no conversation IDs).
		/// </summary>
		public AutoDisposableList<IMailboxMail> GetMailsFromConversationIDs(string[] conversationIDs, bool includeMimeContent) {
			// Always throws, whatever the arguments.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Fetches the given message IDs in one GetItem call with all properties, adding MIME
		/// content only on request. Failed responses are skipped silently, so the list can be
		/// shorter than the input and positions need not match. Every returned item is cast to
		/// MessageType, so the IDs must name messages.
		/// </summary>
		public AutoDisposableList<IMailboxMail> GetMails(string[] msgIDs, bool includeMimeContent) {
			int messageCount = msgIDs.Length;

			ItemIdType[] itemIds = new ItemIdType[messageCount];
			for(int i = 0; i != messageCount; i++) {
				itemIds[i] = new ItemIdType();
				itemIds[i].Id = msgIDs[i];
			}

			GetItemType request = new GetItemType();
			request.ItemIds = itemIds;
			request.ItemShape = new ItemResponseShapeType();
			request.ItemShape.BaseShape = DefaultShapeNamesType.AllProperties;
			if(includeMimeContent) {
				request.ItemShape.IncludeMimeContent = true;
				request.ItemShape.IncludeMimeContentSpecified = true;
			}
			GetItemResponseType response = this._wrappedbinding.Item.GetItem(request);
			// From here the count is the number of response messages, not of input IDs.
			messageCount = response.ResponseMessages.Items.Length;
			AutoDisposableList<IMailboxMail> messages = new AutoDisposableList<IMailboxMail>(messageCount);
			for(int i = 0; i != messageCount; i++) {
				if(response.ResponseMessages.Items[i].ResponseClass == ResponseClassType.Success) {
					ArrayOfRealItemsType items = (response.ResponseMessages.Items[i] as ItemInfoResponseMessageType).Items;
					if(items != null && items.Items != null && items.Items.Length != 0) {
						foreach(ItemType item in items.Items) {
							MessageType message = (MessageType)item;
							// One reference is added per mail before it takes the wrapper.
							this._wrappedbinding.AddReference();
							messages.Add(new EWSMailboxMail(this._wrappedbinding, message));
						}
					}
				}
			}
			return messages;
		}

		/// <exclude />
		public bool DeleteMails(string[] msgIDs) {
			int messageCount = msgIDs.Length;

			ItemIdType[] itemIds = new ItemIdType[messageCount];
			for(int i = 0; i != messageCount; i++) {
				itemIds[i] = new ItemIdType();
				itemIds[i].Id = msgIDs[i];
			}

			DeleteItemType request = new DeleteItemType();
			request.DeleteType = DisposalType.HardDelete;
			request.ItemIds = itemIds;
			DeleteItemResponseType response = this._wrappedbinding.Item.DeleteItem(request);
			// Every ID has its own response message; one failure makes the result false.
			foreach(ResponseMessageType responseMessage in response.ResponseMessages.Items) {
				// The server has already processed the whole batch by this point, so a false
				// result can still mean other items were deleted.
				if(responseMessage.ResponseClass != ResponseClassType.Success)
					return false;
			}
			return true;
		}

		/// <exclude />
		public string[] ConvertOutlookEntryidToEWSid(IExchangeUser user, string[] hexEntryIDs, string[] hexPublicFolderEntryIDs) {
			// For public folder users each entry ID is paired with the folder ID at the same
			// index; for other users the folder IDs are ignored.
			return ConvertIDFormat(user, hexEntryIDs, hexPublicFolderEntryIDs, IdFormatType.HexEntryId, IdFormatType.EwsId);
		}

		/// <exclude />
		public string[] ConvertOWAidToEWSid(IExchangeUser user, string[] owaIDs) {
			// OWA IDs carry no folder IDs, so a same-length array of nulls is passed.
			string[] sourceFolderIDs = new string[owaIDs.Length];
			return ConvertIDFormat(user, owaIDs, sourceFolderIDs, IdFormatType.OwaId, IdFormatType.EwsId);
		}

		#region Support methods

		/// <exclude />
		private string[] ConvertIDFormat(IExchangeUser user, string[] sourceIDs, string[] sourceFolderIDs, IdFormatType sourceFormat, IdFormatType destinationFormat) {
			int inputIDCount = sourceIDs.Length;
			ConvertIdType request = new ConvertIdType();
			request.DestinationFormat = destinationFormat;
			request.SourceIds = new AlternateIdBaseType[inputIDCount];
			for(int i = 0; i != inputIDCount; i++) {
				if(user.UserType == UserTypeEnum.PublicFolder) {
					AlternatePublicFolderItemIdType alternateId = new AlternatePublicFolderItemIdType();
					alternateId.Format = sourceFormat;
					alternateId.ItemId = sourceIDs[i];
					alternateId.FolderId = sourceFolderIDs[i];
					request.SourceIds[i] = alternateId;
				} else {
					AlternateIdType alternateId = new AlternateIdType();
					alternateId.Format = sourceFormat;
					alternateId.Id = sourceIDs[i];
					alternateId.Mailbox = user.PrimarySMTPAddress;
					request.SourceIds[i] = alternateId;
				}
			}
			ConvertIdResponseType response = this._wrappedbinding.Item.ConvertId(request);
			ResponseMessageType[] responseMessage = response.ResponseMessages.Items;
			// Non-null only for OWA-to-EWS; for other conversions a failed ID is simply dropped.
			List<string> entryIDs = (sourceFormat == IdFormatType.OwaId && destinationFormat == IdFormatType.EwsId) ? new List<string>(inputIDCount) : null;
			// The loop runs over response messages and uses the same index into sourceIDs, which
			// relies on the responses following request order.
			inputIDCount = responseMessage.Length;
			List<string> ewsIDs = new List<string>(inputIDCount);
			for(int i = 0; i != inputIDCount; i++) {
				if(responseMessage[i].ResponseClass == ResponseClassType.Success) {
					if(user.UserType == UserTypeEnum.PublicFolder) {
						ewsIDs.Add(((responseMessage[i] as ConvertIdResponseMessageType).AlternateId as AlternatePublicFolderItemIdType).ItemId);
					} else {
						ewsIDs.Add(((responseMessage[i] as ConvertIdResponseMessageType).AlternateId as AlternateIdType).Id);
					}
					continue;
				}
				if(entryIDs == null)
					continue;

				try {
					byte[] rgb = Convert.FromBase64String(sourceIDs[i]);
					// Only decoded IDs ending in one of the two accepted byte values are used for
					// the fallback; others are skipped.
					byte lastByte = rgb[rgb.Length - 1];
					if(lastByte != 9 && lastByte != 22)
						continue;

					// The first byte is the entry ID length. For example, decoded bytes 3, x, y,
					// z, … give a three-byte key x y z that is hex-encoded. A length beyond the
					// buffer, or an empty buffer, throws inside the try and the ID is dropped.
					int length = rgb[0];
					byte[] key = new byte[length];
					Buffer.BlockCopy(rgb, 1, key, 0, length);
					entryIDs.Add(Conversion.ConvertToHexString(key, length));
				} catch(Exception) { }
			}

			// Recovered entry IDs go through a second hex-to-EWS conversion. The results are
			// appended after the directly converted IDs, so the output order need not follow the
			// input order. The public folder list holds one null folder ID per entry ID, as in
			// ConvertOWAidToEWSid.
			if(entryIDs != null && entryIDs.Count > 0)
				ewsIDs.AddRange(this.ConvertOutlookEntryidToEWSid(user, entryIDs.ToArray(), new string[entryIDs.Count]));

			return ewsIDs.ToArray();
		}

		#endregion

		#region IMailboxFolder

		/// <exclude />
		public IMailboxFolder GetFolder(string folderID) {
			FolderIdType[] folderIds = new FolderIdType[1];
			folderIds[0] = new FolderIdType();
			folderIds[0].Id = folderID;

			PathToUnindexedFieldType folderParentFolderId = new PathToUnindexedFieldType();
			folderParentFolderId.FieldURI = UnindexedFieldURIType.folderParentFolderId;
			PathToUnindexedFieldType folderDisplayName = new PathToUnindexedFieldType();
			folderDisplayName.FieldURI = UnindexedFieldURIType.folderDisplayName;

			FolderResponseShapeType folderShape = new FolderResponseShapeType();
			folderShape.BaseShape = DefaultShapeNamesType.IdOnly;
			folderShape.AdditionalProperties = new BasePathToElementType[] { folderParentFolderId, folderDisplayName };

			GetFolderType request = new GetFolderType();
			request.FolderIds = folderIds;
			request.FolderShape = folderShape;

			GetFolderResponseType response = this._wrappedbinding.Item.GetFolder(request);
			FolderInfoResponseMessageType folderResponse = response.ResponseMessages.Items[0] as FolderInfoResponseMessageType;
			if(folderResponse.ResponseClass == ResponseClassType.Success) {
				// The returned folder takes a reference to the shared binding.
				this._wrappedbinding.AddReference();
				return new EWSMailboxFolder(this._wrappedbinding, folderResponse.Folders[0]);
			}
			return null;
		}

		/// <exclude />
		public bool GetPublicFolder(IExchangeUser user, out IMailboxFolder publicFolder, out string fullpath) {
			BaseFolderType rootFolder = this.GetRootFolder(DistinguishedFolderIdNameType.publicfoldersroot);
			if(rootFolder != null) {
				// rootFolder is reused as the out value and becomes the match or null.
				this.GetPublicFolder(user.LegacyExchangeDN, rootFolder.FolderId.Id, out rootFolder, out fullpath);
				if(rootFolder != null) {
					this._wrappedbinding.AddReference();
					publicFolder = new EWSMailboxFolder(this._wrappedbinding, rootFolder);
					return true;
				} else {
					publicFolder = null;
					return false;
				}
			} else
				throw new Exception("Exchange2007EWSInteraction :: GetPublicFolder :: Failed to locate rootFolder");
		}

		/// <exclude />
		public IMailboxFolder GetFolder(MailboxFolderTypeEnum type) {
			// Only Inbox, junk mail and Deleted Items are mapped; any other type leaves rootFolder
			// null and returns null. GetRootFolder throws rather than returning null, so null here
			// means only an unmapped type.
			BaseFolderType rootFolder = null;
			switch(type) {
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
			if(rootFolder != null) {
				this._wrappedbinding.AddReference();
				return new EWSMailboxFolder(this._wrappedbinding, rootFolder);
			}
			return null;
		}

		/// <exclude />
		public IMailboxFolder GetFolder(string parentFolderID, string folderName) {
			FolderIdType[] parentFolderIds = new FolderIdType[1];
			parentFolderIds[0] = new FolderIdType();
			parentFolderIds[0].Id = parentFolderID;

			PathToUnindexedFieldType folderParentFolderId = new PathToUnindexedFieldType();
			folderParentFolderId.FieldURI = UnindexedFieldURIType.folderParentFolderId;
			PathToUnindexedFieldType folderDisplayName = new PathToUnindexedFieldType();
			folderDisplayName.FieldURI = UnindexedFieldURIType.folderDisplayName;

			FolderResponseShapeType folderShape = new FolderResponseShapeType();
			folderShape.BaseShape = DefaultShapeNamesType.IdOnly;
			folderShape.AdditionalProperties = new BasePathToElementType[] { folderParentFolderId, folderDisplayName };

			PathToUnindexedFieldType item = new PathToUnindexedFieldType();
			item.FieldURI = UnindexedFieldURIType.folderDisplayName;

			ConstantValueType constant = new ConstantValueType();
			constant.Value = folderName;

			FieldURIOrConstantType item1 = new FieldURIOrConstantType();
			item1.Item = constant;

			ContainsExpressionType containsExpressionType = new ContainsExpressionType();
			containsExpressionType.Constant = constant;
			containsExpressionType.Item = item;
			containsExpressionType.ContainmentComparison = ContainmentComparisonType.IgnoreCase;
			containsExpressionType.ContainmentComparisonSpecified = true;
			containsExpressionType.ContainmentMode = ContainmentModeType.FullString;
			containsExpressionType.ContainmentModeSpecified = true;

			RestrictionType restriction = new RestrictionType();
			restriction.Item = containsExpressionType;

			FindFolderType request = new FindFolderType();
			request.Traversal = FolderQueryTraversalType.Shallow;
			request.ParentFolderIds = parentFolderIds;
			request.FolderShape = folderShape;
			request.Restriction = restriction;

			FindFolderResponseType response = this._wrappedbinding.Item.FindFolder(request);
			ResponseMessageType folderResponse = response.ResponseMessages.Items[0];
			if(folderResponse.ResponseClass == ResponseClassType.Success) {
				// With several matches, the first in the server's order is used.
				BaseFolderType[] folders = (folderResponse as FindFolderResponseMessageType).RootFolder.Folders;
				if(folders.Length != 0) {
					this._wrappedbinding.AddReference();
					return new EWSMailboxFolder(this._wrappedbinding, folders[0]);
				} else
					return null;
			} else
				throw new Exception("Exchange2007EWSInteraction :: GetFolder :: Failed ; \"" + folderResponse.MessageText + "\"");
		}

		#region Support methods

		/// <exclude />
		private BaseFolderType GetRootFolder(DistinguishedFolderIdNameType folderIdNameType) {
			DistinguishedFolderIdType[] folderIds = new DistinguishedFolderIdType[1];
			folderIds[0] = new DistinguishedFolderIdType();
			folderIds[0].Id = folderIdNameType;
			if(this._needDelegateAccess) {
				folderIds[0].Mailbox = new EmailAddressType();
				folderIds[0].Mailbox.EmailAddress = this._user.PrimarySMTPAddress;
			}

			PathToUnindexedFieldType folderParentFolderId = new PathToUnindexedFieldType();
			folderParentFolderId.FieldURI = UnindexedFieldURIType.folderParentFolderId;
			PathToUnindexedFieldType folderDisplayName = new PathToUnindexedFieldType();
			folderDisplayName.FieldURI = UnindexedFieldURIType.folderDisplayName;

			FolderResponseShapeType folderShape = new FolderResponseShapeType();
			folderShape.BaseShape = DefaultShapeNamesType.IdOnly;
			folderShape.AdditionalProperties = new BasePathToElementType[] { folderParentFolderId, folderDisplayName };

			GetFolderType request = new GetFolderType();
			request.FolderIds = folderIds;
			request.FolderShape = folderShape;

			GetFolderResponseType response = this._wrappedbinding.Item.GetFolder(request);
			FolderInfoResponseMessageType folderResponse = response.ResponseMessages.Items[0] as FolderInfoResponseMessageType;
			if(folderResponse.ResponseClass == ResponseClassType.Success) {
				return folderResponse.Folders[0];
			}

			throw new Exception("Exchange2007EWSInteraction :: GetRootFolder :: Failed ; \"" + folderResponse.MessageText + "\"");
		}

		/// <exclude />
		private void GetPublicFolder(string legacyDN, string parentFolderID, out BaseFolderType folder, out string fullpath) {
			folder = null;
			fullpath = null;
			BaseFolderType[] subFolders = this.GetPublicFolderSubFolders(parentFolderID);
			foreach(BaseFolderType candidateFolder in subFolders) {
				if(candidateFolder.ExtendedProperty != null && candidateFolder.ExtendedProperty.Length == 1) {
					byte[] entryId = Convert.FromBase64String(candidateFolder.ExtendedProperty[0].Item.ToString());
					// Scans backwards from the second-to-last byte for a zero byte and reads the
					// ASCII bytes between it and the final byte. For example, with 14 bytes ending
					// in 0, 'A', 'B', 0 at indices 10 to 13, the zero at 10 gives "AB".
					for(int i = entryId.Length - 2; i != -1; i--) {
						if(entryId[i] == 0) {
							string entryIdResult = System.Text.Encoding.ASCII.GetString(entryId, i + 1, entryId.Length - i - 2);
							// Only the text after the last zero byte is compared; a mismatch stops
							// the scan and the search goes on into this folder's children.
							if(!Functions.StringCompareIgnoreCase(entryIdResult, legacyDN))
								break;
							folder = candidateFolder;
							fullpath = "\\" + folder.DisplayName;
							break;
						}
					}
				}
				// A match at this level ends the loop with fullpath set to this folder's name.
				if(folder != null)
					break;

				BaseFolderType resultFolder;
				// fullpath is overwritten by each recursive call, so when no child matches, it
				// ends as the null set by the last call.
				this.GetPublicFolder(legacyDN, candidateFolder.FolderId.Id, out resultFolder, out fullpath);
				if(resultFolder != null) {
					folder = resultFolder;
					// Prefixes the parent's name as the recursion unwinds, e.g. "\Sales" plus
					// "\Team" gives "\Sales\Team".
					fullpath = "\\" + candidateFolder.DisplayName + fullpath;
					return;
				}
			}
		}

		/// <exclude />
		private BaseFolderType[] GetPublicFolderSubFolders(string parentFolderId) {
			FolderIdType[] parentFolderIds = new FolderIdType[1];
			parentFolderIds[0] = new FolderIdType();
			parentFolderIds[0].Id = parentFolderId;

			FolderResponseShapeType folderShape = new FolderResponseShapeType();
			folderShape.BaseShape = DefaultShapeNamesType.IdOnly;

			PathToUnindexedFieldType folderParentFolderId = new PathToUnindexedFieldType();
			folderParentFolderId.FieldURI = UnindexedFieldURIType.folderParentFolderId;
			PathToUnindexedFieldType folderDisplayName = new PathToUnindexedFieldType();
			folderDisplayName.FieldURI = UnindexedFieldURIType.folderDisplayName;
			PathToExtendedFieldType addressBookEntryId = new PathToExtendedFieldType();
			addressBookEntryId.PropertyTag = EWSMapiPropertyDefinitions.PidTagAddressBookEntryId;
			addressBookEntryId.PropertyType = MapiPropertyTypeType.Binary;
			BasePathToElementType[] bpte = new BasePathToElementType[] { addressBookEntryId, folderParentFolderId, folderDisplayName };

			folderShape.AdditionalProperties = bpte;

			FindFolderType request = new FindFolderType();
			request.Traversal = FolderQueryTraversalType.Shallow;
			request.ParentFolderIds = parentFolderIds;
			request.FolderShape = folderShape;

			FindFolderResponseType response = this._wrappedbinding.Item.FindFolder(request);
			ResponseMessageType folderResponse = response.ResponseMessages.Items[0];
			if(folderResponse.ResponseClass == ResponseClassType.Success) {
				return (folderResponse as FindFolderResponseMessageType).RootFolder.Folders;
			}

			throw new Exception("Exchange2007EWSInteraction :: GetPublicFolderSubFolders :: Failed ; \"" + folderResponse.MessageText + "\"");
		}

		#endregion

		#endregion

		#endregion

		/// <exclude />
		protected override void Dispose(bool disposing) {
			// Drops the user and account so they are no longer referenced after disposal.
			this._user = null;
			this._account = null;
			if(this._wrappedbinding != null) {
				// Disposes this instance's wrapper; setting it to null afterwards makes a second
				// Dispose skip this step.
				this._wrappedbinding.Dispose();
				this._wrappedbinding = null;
			}
		}
	}
}
