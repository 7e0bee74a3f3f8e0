/*
 * Wraps one Exchange Web Services item held in memory and reads or writes its MIME content,
 * soft-deletes it or moves it, all through the shared service binding from the base class. MIME
 * reads are lazy: GetMimeContentInternal first calls EnsureMimeContent, which fetches the item
 * again with its MIME body only when the cached copy lacks one, and then replaces the cached item
 * with the server's copy. SetMimeContent, Delete and MoveToFolder each send one request naming
 * this item and check only the first response message, throwing on anything but success. A
 * successful MIME write, or a move with id updating, patches the cached item so later calls see
 * the new state.
 */
using System;

namespace PellaLor.Exchange.Platform.Exchange.Server.Operations.EWS.Exchange2019
{
    /// <summary>
    /// T fixes the concrete item type that server responses are cast to with "as", so a returned
    /// item of another type becomes null.
    /// </summary>
    internal class EWSMimeItem<T> : EWSMailboxItem
        where T : Ex2019WebServices.ItemType
    {
        private T _item;


        /// <summary>
        /// The item's ItemId.Id is read for the base constructor before the field is assigned, so
        /// item and its ItemId must be non-null here.
        /// </summary>
        protected EWSMimeItem(Common.Datatypes.ReferenceCountedObject<Ex2019WebServices.ExchangeServiceBinding> wrappedBinding, T item)
            : base(wrappedBinding, item.ItemId.Id)
        {
            this._item = item;
        }


        /// <summary>
        /// The setter swaps the cached item without any server call.
        /// </summary>
        protected T Item
        {
            get { return _item; }
            set { _item = value; }
        }


        /// <summary>
        /// EWS returns MIME as base64 text, so it is decoded to raw bytes before being wrapped; the
        /// result is null when there is no item or the server supplied no MIME.
        /// </summary>
        protected Net.Mail.ExchMail GetMimeContentInternal()
        {
            this.EnsureMimeContent();
            if (_item != null
                && _item.MimeContent != null)
            {
                return new Net.Mail.ExchMail(Convert.FromBase64String(_item.MimeContent.Value));
            }
            return null;
        }


        /// <summary>
        /// Sends a single-field UpdateItem that replaces itemMimeContent, using SaveOnly so the
        /// item is stored rather than sent, and AlwaysOverwrite so conflicting server-side changes
        /// are discarded.
        /// </summary>
        public void SetMimeContent(Common.Net.Mail.IMail mail)
        {
            Ex2019WebServices.MessageType message = new Ex2019WebServices.MessageType();
            using (Common.Datatypes.IASCIIStringBuffer buf = mail.GetMailBuffer())
            {
                message.MimeContent = new Ex2019WebServices.MimeContentType();
                // Only the first buf.Length bytes are encoded because the internal buffer can be
                // longer than its content, and the encoding happens inside the using block before
                // the buffer is disposed.
                message.MimeContent.Value = Convert.ToBase64String(buf.InternalBuffer, 0, buf.Length);
                message.MimeContent.CharacterSet = "utf-8";
            }

            Ex2019WebServices.SetItemFieldType setMime = new Ex2019WebServices.SetItemFieldType();
            Ex2019WebServices.PathToUnindexedFieldType path = new Ex2019WebServices.PathToUnindexedFieldType();
            path.FieldURI = Ex2019WebServices.UnindexedFieldURIType.itemMimeContent;

            setMime = new Ex2019WebServices.SetItemFieldType();
            setMime.Item = path;
            setMime.Item1 = message;

            Ex2019WebServices.ItemChangeType change = new Ex2019WebServices.ItemChangeType();
            // The item is addressed by the cached ItemId object itself, including whatever change
            // key it carries.
            change.Item = _item.ItemId;

            change.Updates = new Ex2019WebServices.ItemChangeDescriptionType[] { setMime };

            Ex2019WebServices.UpdateItemType request = new Ex2019WebServices.UpdateItemType();
            request.MessageDisposition = Ex2019WebServices.MessageDispositionType.SaveOnly;
            request.MessageDispositionSpecified = true;
            request.ConflictResolution = Ex2019WebServices.ConflictResolutionType.AlwaysOverwrite;
            request.ItemChanges = new Ex2019WebServices.ItemChangeType[] { change };

            Ex2019WebServices.UpdateItemResponseType response = WrappedBinding.Item.UpdateItem(request);
            // One change is sent, so one response message is expected and only the first is
            // inspected.
            if (response.ResponseMessages.Items[0].ResponseClass == Ex2019WebServices.ResponseClassType.Success)
            {
                // Caching the uploaded MIME lets a following GetMimeContentInternal skip the
                // GetItem round trip.
                _item.MimeContent = message.MimeContent;
            }
            else
            {
                throw new Exception("EWSMimeItem :: SetMimeContent :: Failed ; \"" + response.ResponseMessages.Items[0].MessageText + "\"");
            }
        }

        /// <summary>
        /// Yields null when no item is cached or the cached item has no parent folder id.
        /// </summary>
        public string ParentFolderID
        {
            get
            {
                if (_item == null
                    || _item.ParentFolderId == null)
                {
                    return null;
                }
                return _item.ParentFolderId.Id;
            }
        }

        public void Delete()
        {
            Ex2019WebServices.DeleteItemType request = new Ex2019WebServices.DeleteItemType();
            request.ItemIds = new Ex2019WebServices.BaseItemIdType[] { Item.ItemId };
            // SoftDelete rather than a hard delete.
            request.DeleteType = Ex2019WebServices.DisposalType.SoftDelete;

            Ex2019WebServices.DeleteItemResponseType response = WrappedBinding.Item.DeleteItem(request);
            Ex2019WebServices.ResponseMessageType responseMessage = response.ResponseMessages.Items[0];
            if (responseMessage.ResponseClass != Ex2019WebServices.ResponseClassType.Success)
            {
                throw new Exception("EWSMimeItem :: Delete :: Failed ; \"" + responseMessage.MessageText + "\"");
            }
        }

        public void MoveToFolder(IMailboxFolder folder, bool updateItemIdAfterMove)
        {
            // A fresh ItemIdType is built that carries only the Id string and no change key.
            Ex2019WebServices.ItemIdType itemId = new Ex2019WebServices.ItemIdType();
            itemId.Id = Item.ItemId.Id;
            Ex2019WebServices.ItemIdType[] itemIds = new Ex2019WebServices.ItemIdType[] { itemId };

            Ex2019WebServices.FolderIdType folderId = new Ex2019WebServices.FolderIdType();
            folderId.Id = folder.ID;

            Ex2019WebServices.MoveItemType request = new Ex2019WebServices.MoveItemType();
            request.ItemIds = itemIds;
            request.ToFolderId = new Ex2019WebServices.TargetFolderIdType();
            request.ToFolderId.Item = folderId;

            Ex2019WebServices.MoveItemResponseType response = this.WrappedBinding.Item.MoveItem(request);
            if (response.ResponseMessages.Items[0].ResponseClass == Ex2019WebServices.ResponseClassType.Success)
            {
                Ex2019WebServices.ItemInfoResponseMessageType infoMessage = response.ResponseMessages.Items[0]
                    as Ex2019WebServices.ItemInfoResponseMessageType;
                // Stays null unless updateItemIdAfterMove is true and the response carries at
                // least one item of type T; otherwise the cached id is left as it was.
                T movedItem = (updateItemIdAfterMove && infoMessage != null && infoMessage.Items != null
                    && infoMessage.Items.Items != null && infoMessage.Items.Items.Length > 0)
                    ? infoMessage.Items.Items[0] as T : null;
                // Copy the new id and parent folder onto the existing object, because the server
                // can assign a new id to a moved item and the old one then no longer addresses it.
                // This happens only when updateItemIdAfterMove is set and the response carries the item.
                if (movedItem != null)
                {
                    Item.ItemId = movedItem.ItemId;
                    ID = movedItem.ItemId.Id;
                    Item.ParentFolderId = movedItem.ParentFolderId;
                }

            }
            else
            {
                throw new Exception("EWSMimeItem :: MoveToFolder :: Failed ; \"" + response.ResponseMessages.Items[0].MessageText + "\"");
            }
        }

        /// <summary>
        /// Does nothing when no item is cached or its MIME is already present. It requests
        /// AllProperties plus MIME so that the replacement item keeps its full property set, not
        /// just the body.
        /// </summary>
        protected void EnsureMimeContent()
        {
            if (_item != null
                && _item.MimeContent == null)
            {
                Ex2019WebServices.ItemResponseShapeType itemShape = new Ex2019WebServices.ItemResponseShapeType();
                itemShape.BaseShape = Ex2019WebServices.DefaultShapeNamesType.AllProperties;
                itemShape.IncludeMimeContent = true;
                itemShape.IncludeMimeContentSpecified = true;

                Ex2019WebServices.ItemIdType itemId = new Ex2019WebServices.ItemIdType();
                itemId.Id = _item.ItemId.Id;
                Ex2019WebServices.BaseItemIdType[] itemIdsToStat = new Ex2019WebServices.BaseItemIdType[1];
                itemIdsToStat[0] = itemId;


                Ex2019WebServices.GetItemType request = new Ex2019WebServices.GetItemType();
                request.ItemShape = itemShape;
                request.ItemIds = itemIdsToStat;

                Ex2019WebServices.GetItemResponseType response = WrappedBinding.Item.GetItem(request);
                // A failed response is not reported here; the cached item stays without MIME, and
                // GetMimeContentInternal then returns null.
                if (response.ResponseMessages.Items[0].ResponseClass == Ex2019WebServices.ResponseClassType.Success)
                {
                    Ex2019WebServices.ArrayOfRealItemsType itemsList = (response.ResponseMessages.Items[0]
                        as Ex2019WebServices.ItemInfoResponseMessageType).Items;
                    if (itemsList != null
                        && itemsList.Items != null
                        && itemsList.Items.Length > 0)
                    {
                        // If the returned item is not a T, the as-cast stores null, after which
                        // ParentFolderID and GetMimeContentInternal both return null.
                        this._item = (itemsList.Items[0] as T);
                    }
                }
            }
        }
    }
}
