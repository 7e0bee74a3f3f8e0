/*
 * Wraps one EWS item of type T and runs server operations on it through the inherited binding:
 * reading and replacing its MIME content, soft-deleting it and moving it. The local _item works as
 * a cache. GetMimeContentInternal first calls EnsureMimeContent, which fetches the full item with
 * MIME only when it is missing. SetMimeContent and MoveToFolder update the cached fields only
 * after the server reports success. Each request checks only the first response message, and a
 * failure raises a plain Exception carrying the server's message text.
 */
using System;
using PellaLor.Exchange.Ex2010WebServices;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Datatypes;
using PellaLor.Exchange.Net.Mail;

namespace PellaLor.Exchange.Platform.Exchange.Server.Operations.EWS.Exchange2010
{
    class EWSMimeItem<T> : EWSMailboxItem where T : PellaLor.Exchange.Ex2010WebServices.ItemType
    {
        /// <summary>
        /// The base constructor reads item.ItemId.Id, so item and its ItemId must be non-null here.
        /// </summary>
        protected EWSMimeItem(ReferenceCountedObject<ExchangeServiceBinding> wrappedBinding, T item)
            : base(wrappedBinding, item.ItemId.Id)
        {
            _item = item;
        }

        T _item;
        protected T Item
        {
            get { return _item; }
            set { _item = value; }
        }

        /// <summary>
        /// Returns null when there is no cached item or the server sent no MIME content; otherwise
        /// the base64 MIME text is decoded into bytes for ExchMail.
        /// </summary>
        protected ExchMail GetMimeContentInternal()
        {
            EnsureMimeContent();

            if (_item != null && _item.MimeContent != null)
            {
                return new ExchMail(Convert.FromBase64String(_item.MimeContent.Value));
            }

            return null;
        }

        /// <summary>
        /// Replaces the item's whole MIME content with SaveOnly, so the item is stored but not
        /// sent, and with AlwaysOverwrite, so conflicting server changes are overwritten.
        /// </summary>
        public void SetMimeContent(IMail mail)
        {
            MessageType message = new MessageType();
            // The buffer is disposed once copied, and only its first Length bytes are encoded, not
            // the full InternalBuffer.
            using (IASCIIStringBuffer buffer = mail.GetMailBuffer())
            {
                message.MimeContent = new MimeContentType();
                message.MimeContent.Value = Convert.ToBase64String(buffer.InternalBuffer, 0, buffer.Length);
                message.MimeContent.CharacterSet = "utf-8";
            }

            SetItemFieldType fieldUpdate = new SetItemFieldType();
            PathToUnindexedFieldType path = new PathToUnindexedFieldType();
            path.FieldURI = UnindexedFieldURIType.itemMimeContent;
            fieldUpdate = new SetItemFieldType();
            fieldUpdate.Item = path;
            fieldUpdate.Item1 = message;

            ItemChangeType itemChange = new ItemChangeType()
            {
                Item = _item.ItemId,
                Updates = new ItemChangeDescriptionType[] { fieldUpdate }
            };
            UpdateItemType request = new UpdateItemType()
            {
                MessageDisposition = MessageDispositionType.SaveOnly,
                MessageDispositionSpecified = true,
                ConflictResolution = ConflictResolutionType.AlwaysOverwrite,

                ItemChanges = new ItemChangeType[] { itemChange }
            };
            UpdateItemResponseType response = WrappedBinding.Item.UpdateItem(request);

            // Caching the sent MimeContent means a later GetMimeContentInternal finds it non-null
            // and skips the GetItem round trip.
            if (response.ResponseMessages.Items[0].ResponseClass == ResponseClassType.Success)
            {
                _item.MimeContent = message.MimeContent;
            }
            else
            {
                throw new Exception("EWSMimeItem :: SetMimeContent :: Failed ; \""
                    + response.ResponseMessages.Items[0].MessageText + "\"");
            }
        }

        /// <summary>
        /// Reflects only the cached item, so after a move without the ID refresh it still reports
        /// the old folder.
        /// </summary>
        public string ParentFolderID
        {
            get { return _item != null && _item.ParentFolderId != null ? _item.ParentFolderId.Id : null; }
        }

        /// <summary>
        /// The delete is a soft delete, and neither the local ID nor the cached item is cleared
        /// afterwards.
        /// </summary>
        public void Delete()
        {
            DeleteItemType request = new DeleteItemType();
            request.ItemIds = new BaseItemIdType[] { _item.ItemId };
            request.DeleteType = DisposalType.SoftDelete;

            DeleteItemResponseType response = WrappedBinding.Item.DeleteItem(request);
            ResponseMessageType message = response.ResponseMessages.Items[0];
            if (message.ResponseClass != ResponseClassType.Success)
            {
                throw new Exception("EWSMimeItem :: Delete :: Failed ; \"" + message.MessageText + "\"");
            }
        }

        public void MoveToFolder(IMailboxFolder folder, bool updateItemIdAfterMove)
        {
            // Only the Id string is copied into a fresh ItemIdType, so no change key is sent with
            // the move.
            ItemIdType itemId = new ItemIdType();
            itemId.Id = _item.ItemId.Id;

            ItemIdType[] itemIds = new ItemIdType[] { itemId };

            FolderIdType folderId = new FolderIdType();
            folderId.Id = folder.ID;

            MoveItemType request = new MoveItemType()
            {
                ItemIds = itemIds,
                ToFolderId = new TargetFolderIdType() { Item = folderId }
            };
            MoveItemResponseType response = WrappedBinding.Item.MoveItem(request);

            if (response.ResponseMessages.Items[0].ResponseClass == ResponseClassType.Success)
            {
                // The move gives the item a new ID and parent folder, so both are taken from the
                // returned item when the caller asks for it and the response carries the item.
                ItemInfoResponseMessageType infoMessage = response.ResponseMessages.Items[0] as ItemInfoResponseMessageType;
                // i stays null when updateItemIdAfterMove is false, when the response carries no
                // items, or when the returned item is not a T; in each of these cases the old ID
                // and parent folder are kept.
                T i = (updateItemIdAfterMove && infoMessage != null && infoMessage.Items != null
                    && infoMessage.Items.Items != null && infoMessage.Items.Items.Length > 0)
                    ? infoMessage.Items.Items[0] as T : null;
                if (i != null)
                {
                    _item.ItemId = i.ItemId;
                    // Setting ID updates the base field, so ID and _item.ItemId stay in step.
                    ID = i.ItemId.Id;
                    _item.ParentFolderId = i.ParentFolderId;
                }
            }
            else
                throw new Exception("EWSMimeItem :: MoveToFolder :: Failed ; \""
                    + response.ResponseMessages.Items[0].MessageText + "\"");
        }

        /// <summary>
        /// Does nothing when MIME is already cached or there is no item. On success, the whole
        /// cached item is replaced by the returned one, with all properties plus MIME. If that item
        /// is not a T, the `as` cast leaves _item null. A failed GetItem throws nothing and leaves
        /// _item as it was, so GetMimeContentInternal then returns null.
        /// </summary>
        protected void EnsureMimeContent()
        {
            if (_item != null && _item.MimeContent == null)
            {
                ItemResponseShapeType shape = new ItemResponseShapeType();
                shape.BaseShape = DefaultShapeNamesType.AllProperties;
                shape.IncludeMimeContent = true;
                shape.IncludeMimeContentSpecified = true;

                ItemIdType itemId = new ItemIdType();
                itemId.Id = _item.ItemId.Id;

                BaseItemIdType[] itemIds = new BaseItemIdType[] { itemId };
                GetItemType request = new GetItemType()
                {
                    ItemShape = shape,
                    ItemIds = itemIds
                };
                GetItemResponseType response = WrappedBinding.Item.GetItem(request);

                if (response.ResponseMessages.Items[0].ResponseClass == ResponseClassType.Success)
                {
                    ArrayOfRealItemsType ir = (response.ResponseMessages.Items[0] as ItemInfoResponseMessageType).Items;
                    if (ir != null && ir.Items != null && ir.Items.Length > 0)
                    {
                        _item = ir.Items[0] as T;
                    }
                }
            }
        }
    }
}
