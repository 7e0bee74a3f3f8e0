/*
 * Wraps one Exchange Web Services item of type T in a local copy that is fetched with its MIME
 * content on demand and patched after server updates. EnsureMimeContent sends a GetItem call only
 * when the copy lacks MIME content, and GetMimeContentInternal calls it before decoding the base64
 * body into an ExchMail. SetMimeContent, Delete and MoveToFolder each send one request through the
 * base class's binding, check only the first response message, and throw when it is not a success.
 */
using System;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Datatypes;
using PellaLor.Exchange.Net.Mail;
using PellaLor.Exchange.Ex2016WebServices;


namespace PellaLor.Exchange.Platform.Exchange.Server.Operations.EWS.Exchange2016
{
	internal class EWSMimeItem<T> : EWSMailboxItem where T : ItemType
	{
		/// <summary>
		/// Cached server copy; EnsureMimeContent may replace it wholesale, while SetMimeContent and
		/// MoveToFolder patch its fields in place.
		/// </summary>
		private T _item = null;


		/// <summary>
		/// The item and its ItemId must be non-null, since the id string is read here to seed the
		/// base class ID.
		/// </summary>
		protected EWSMimeItem( ReferenceCountedObject<ExchangeServiceBinding> wrappedBinding, T item )
		: base( wrappedBinding, item.ItemId.Id )
		{
			_item = item;
		}


		protected T Item
		{
			get { return _item; }
			set { _item = value; }
		}


		#region IMailboxItem Members

		protected ExchMail GetMimeContentInternal()
		{
			EnsureMimeContent();
			if ( _item != null && _item.MimeContent != null )
			{
				// The EWS MimeContent value is base64 text, so it is decoded back to raw message
				// bytes.
				return new ExchMail( Convert.FromBase64String( _item.MimeContent.Value ) );
			}

			return null;
		}

		public void SetMimeContent( IMail mail )
		{
			MessageType message = new MessageType();

			using ( IASCIIStringBuffer mailBuffer = mail.GetMailBuffer() )
			{
				message.MimeContent = new MimeContentType();
				// Only the first Length bytes of the buffer are encoded, not the whole backing
				// array.
				message.MimeContent.Value = Convert.ToBase64String( mailBuffer.InternalBuffer, 0, mailBuffer.Length );
				message.MimeContent.CharacterSet = "utf-8";
			}

			SetItemFieldType setFieldValue = new SetItemFieldType();
			PathToUnindexedFieldType path = new PathToUnindexedFieldType();
			path.FieldURI = UnindexedFieldURIType.itemMimeContent;
			setFieldValue = new SetItemFieldType();
			setFieldValue.Item = path;
			setFieldValue.Item1 = message;

			ItemChangeType itemChange = new ItemChangeType();
			itemChange.Item = _item.ItemId;
			itemChange.Updates = new ItemChangeDescriptionType[] { setFieldValue };

			UpdateItemType updateItem = new UpdateItemType();
			// SaveOnly stores the change without sending the message, and AlwaysOverwrite applies
			// it even if the item changed on the server since it was read.
			updateItem.MessageDisposition = MessageDispositionType.SaveOnly;
			updateItem.MessageDispositionSpecified = true;
			updateItem.ConflictResolution = ConflictResolutionType.AlwaysOverwrite;
			updateItem.ItemChanges = new ItemChangeType[] { itemChange };

			UpdateItemResponseType updateResponse = WrappedBinding.Item.UpdateItem( updateItem );
			if ( updateResponse.ResponseMessages.Items[ 0 ].ResponseClass == ResponseClassType.Success )
			{
				// Caching the new content lets a later GetMimeContentInternal return it without
				// another GetItem call.
				_item.MimeContent = message.MimeContent;
			}
			else
			{
				throw new Exception( "EWSMimeItem :: SetMimeContent :: Failed ; \"" +
					updateResponse.ResponseMessages.Items[ 0 ].MessageText + "\"" );
			}
		}


		public string ParentFolderID
		{
			get
			{
				if ( _item == null || _item.ParentFolderId == null )
				{
					return null;
				}
				return _item.ParentFolderId.Id;
			}
		}


		public void Delete()
		{
			DeleteItemType request = new DeleteItemType();
			request.ItemIds = new BaseItemIdType[] { _item.ItemId };
			// A soft delete leaves the item recoverable instead of purging it at once.
			request.DeleteType = DisposalType.SoftDelete;

			DeleteItemResponseType response = WrappedBinding.Item.DeleteItem( request );
			ResponseMessageType message = response.ResponseMessages.Items[ 0 ];
			if ( message.ResponseClass != ResponseClassType.Success )
			{
				throw new Exception( "EWSMimeItem :: Delete :: Failed ; \"" + message.MessageText + "\"" );
			}
		}

		public void MoveToFolder( IMailboxFolder folder, bool updateItemIdAfterMove )
		{
			ItemIdType itemId = new ItemIdType();
			// A fresh id carrying only the Id string is sent, without the change key held on
			// _item.
			itemId.Id = _item.ItemId.Id;
			ItemIdType[] itemIds = new ItemIdType[] { itemId };

			FolderIdType folderId = new FolderIdType();
			folderId.Id = folder.ID;

			MoveItemType moveRequest = new MoveItemType();
			moveRequest.ItemIds = itemIds;
			moveRequest.ToFolderId = new TargetFolderIdType();
			moveRequest.ToFolderId.Item = folderId;

			MoveItemResponseType moveResponse = WrappedBinding.Item.MoveItem( moveRequest );
			if ( moveResponse.ResponseMessages.Items[ 0 ].ResponseClass == ResponseClassType.Success )
			{
				// The server returns a new item id after a move. The old id stops being valid, so
				// when the caller asks for it and the response carries the item, the id and parent
				// folder are copied back into _item.
				ItemInfoResponseMessageType infoMessage = moveResponse.ResponseMessages.Items[ 0 ] as ItemInfoResponseMessageType;
				T movedItem = ( updateItemIdAfterMove && infoMessage != null && infoMessage.Items != null
					&& infoMessage.Items.Items != null && infoMessage.Items.Items.Length > 0 )
					? infoMessage.Items.Items[ 0 ] as T : null;
				if ( movedItem != null )
				{
					_item.ItemId = movedItem.ItemId;
					// The base ID is updated too, so it matches the new server id.
					ID = movedItem.ItemId.Id;
					_item.ParentFolderId = movedItem.ParentFolderId;
				}
			}
			else
			{
				throw new Exception( "EWSMimeItem :: MoveToFolder :: Failed ; \"" +
					moveResponse.ResponseMessages.Items[ 0 ].MessageText + "\"" );
			}
		}

		#endregion


		protected void EnsureMimeContent()
		{
			// Runs only when content is missing, so calls after one successful fetch send no
			// request.
			if ( _item != null && _item.MimeContent == null )
			{
				ItemResponseShapeType shape = new ItemResponseShapeType();
				shape.BaseShape = DefaultShapeNamesType.AllProperties;
				shape.IncludeMimeContent = true;
				shape.IncludeMimeContentSpecified = true;

				ItemIdType itemId = new ItemIdType();
				itemId.Id = _item.ItemId.Id;

				GetItemType getItem = new GetItemType();
				getItem.ItemShape = shape;
				getItem.ItemIds = new BaseItemIdType[] { itemId, };

				GetItemResponseType getResponse = WrappedBinding.Item.GetItem( getItem );
				if ( getResponse.ResponseMessages.Items[ 0 ].ResponseClass == ResponseClassType.Success )
				{
					ArrayOfRealItemsType items = ( getResponse.ResponseMessages.Items[ 0 ] as ItemInfoResponseMessageType ).Items;
					if ( items != null && items.Items != null && items.Items.Length > 0 )
					{
						// The whole cached item is replaced by the fetched one, and if the result
						// is not a T the cast yields null.
						_item = items.Items[ 0 ] as T;
					}
				}
			}
		}
	}
}
