/*
 * Wraps one Exchange 2007 web-service item of type T and drives its MIME-level operations through
 * the shared service binding. The cached item in _item is the shared state: EnsureMimeContent
 * replaces it with a server copy that includes MIME content, SetMimeContent and MoveToFolder patch
 * it after a successful call, and GetMimeContentInternal decodes its base64 MIME into an ExchMail.
 * Each server operation sends a single item and reads only the first response message, throwing
 * with the server's message text on failure.
 */
using System;
using PellaLor.Common.Net.Mail;
using PellaLor.Exchange.Ex2007WebServices;

namespace PellaLor.Exchange.Platform.Exchange.Server.Operations.EWS.Exchange2007
{
	internal class EWSMimeItem<T> : EWSMailboxItem where T : ItemType
	{
      private T _item;

      /// <summary>
      /// The item must be non-null here, because its id string is read before the constructor body
      /// runs and is passed to the base class.
      /// </summary>
      protected EWSMimeItem(PellaLor.Common.Datatypes.ReferenceCountedObject<ExchangeServiceBinding> wrappedBinding, T item) : base(wrappedBinding, item.ItemId.Id)
      {
         _item = item;
      }

      protected T Item
      {
         get
         {
            return(_item);
         }
         set
         {
            _item = value;
         }
      }

		protected PellaLor.Exchange.Net.Mail.ExchMail GetMimeContentInternal()
		{
         // When the MIME is missing even after the fetch, or the cached item became null, this
         // returns null rather than throwing.
         EnsureMimeContent();

         if(_item != null && _item.MimeContent != null)
         {
            return(new PellaLor.Exchange.Net.Mail.ExchMail(Convert.FromBase64String(_item.MimeContent.Value)));
         }

         return(null);
      }

      public void SetMimeContent(PellaLor.Common.Net.Mail.IMail mail)
      {
         MessageType itemContent = new MessageType();

         using(PellaLor.Common.Datatypes.IASCIIStringBuffer buff = mail.GetMailBuffer())
         {
            itemContent.MimeContent = new MimeContentType();
            // Only the first Length bytes are encoded, so any spare capacity in the internal
            // buffer is left out.
            itemContent.MimeContent.Value = Convert.ToBase64String(buff.InternalBuffer, 0, buff.Length);
            itemContent.MimeContent.CharacterSet = "utf-8";
         }

         SetItemFieldType itemSetField = new SetItemFieldType();
         PathToUnindexedFieldType itemField = new PathToUnindexedFieldType();

         // Targeting the item's MIME content field makes this update replace the whole MIME body
         // rather than individual properties.
         itemField.FieldURI = UnindexedFieldURIType.itemMimeContent;

         itemSetField.Item = itemField;
         itemSetField.Item1 = itemContent;

         ItemChangeType itemChange = new ItemChangeType();
         itemChange.Updates = new ItemChangeDescriptionType[] { itemSetField };
         itemChange.Item = _item.ItemId;

         UpdateItemType updateMIE = new UpdateItemType();

         // SaveOnly stores the change without sending the message, and AlwaysOverwrite applies it
         // whatever the server's current version of the item is.
         updateMIE.MessageDisposition = MessageDispositionType.SaveOnly;
         updateMIE.MessageDispositionSpecified = true;
         updateMIE.ConflictResolution = ConflictResolutionType.AlwaysOverwrite;

         updateMIE.ItemChanges = new ItemChangeType[]{ itemChange };

         UpdateItemResponseType updateResp = WrappedBinding.Item.UpdateItem(updateMIE);

         if(updateResp.ResponseMessages.Items[0].ResponseClass == ResponseClassType.Success)
         {
            // The cache is updated only on success, so a later GetMimeContentInternal returns the
            // new content without another GetItem call.
            _item.MimeContent = itemContent.MimeContent;
         }
         else
         {
            throw(new Exception("EWSMimeItem :: SetMimeContent :: Failed ; \"" + updateResp.ResponseMessages.Items[0].MessageText + "\""));
         }
      }

      public string ParentFolderID
      {
         get
         {
            if(_item == null || _item.ParentFolderId == null) { return(null); }

            return(_item.ParentFolderId.Id);
         }
      }

      public void Delete()
      {
         DeleteItemType deleteMIE = new DeleteItemType();

         deleteMIE.ItemIds = new BaseItemIdType[] { this._item.ItemId };
         deleteMIE.DeleteType = DisposalType.SoftDelete;
         
         DeleteItemResponseType deleteIERT = WrappedBinding.Item.DeleteItem(deleteMIE);

         ResponseMessageType message = deleteIERT.ResponseMessages.Items[0];

         if(message.ResponseClass != ResponseClassType.Success)
         {
            throw(new Exception("EWSMimeItem :: Delete :: Failed ; \"" + message.MessageText + "\""));
         }         
      }

      public void MoveToFolder(IMailboxFolder folder, bool updateItemIdAfterMove)
      {
         // A fresh id is built from the Id string alone, without reusing the cached id object.
         ItemIdType itemId = new ItemIdType();
         itemId.Id = _item.ItemId.Id;

         ItemIdType[] itemIDs = new ItemIdType[]{ itemId };
         FolderIdType folderId = new FolderIdType();

         folderId.Id = folder.ID;

         MoveItemType mimt = new MoveItemType();

         mimt.ItemIds = itemIDs;
         mimt.ToFolderId = new TargetFolderIdType();
         mimt.ToFolderId.Item = folderId;

         MoveItemResponseType resp = WrappedBinding.Item.MoveItem(mimt);

         if(resp.ResponseMessages.Items[0].ResponseClass == ResponseClassType.Success)
         {
            ItemInfoResponseMessageType respMess = resp.ResponseMessages.Items[0] as ItemInfoResponseMessageType;

            // The server may return a new id for the moved item; it is adopted only when the
            // response holds at least one item of type T, otherwise the old id stays cached.
            if(respMess != null && respMess.Items != null && respMess.Items.Items != null && respMess.Items.Items.Length != 0 && respMess.Items.Items[0] is T)
            {
               T	newItem = (resp.ResponseMessages.Items[0] as ItemInfoResponseMessageType).Items.Items[0] as T;

               _item.ItemId = newItem.ItemId;
               // Keeps the base class id in step with the cached item id.
               ID = newItem.ItemId.Id;
               _item.ParentFolderId = newItem.ParentFolderId;
            }
         }
         else
         {
            throw(new Exception("EWSMimeItem :: MoveToFolder :: Failed ; \"" + resp.ResponseMessages.Items[0].MessageText + "\""));
         }
      }

      protected void EnsureMimeContent()
      {
         // No request is made when MIME content is already cached.
         if(_item != null && _item.MimeContent == null)
         {
            ItemResponseShapeType responseShape = new ItemResponseShapeType();

            // AllProperties plus MIME is asked for because the whole cached item is replaced by
            // the result.
            responseShape.BaseShape = DefaultShapeNamesType.AllProperties;
            responseShape.IncludeMimeContent = true;
            responseShape.IncludeMimeContentSpecified = true;

            ItemIdType itemID1 = new ItemIdType();
            itemID1.Id = _item.ItemId.Id;

            BaseItemIdType[] itemIDs = new BaseItemIdType[] { itemID1 };

            GetItemType get = new GetItemType();

            get.ItemShape = responseShape;
            get.ItemIds = itemIDs;

            GetItemResponseType getResp = WrappedBinding.Item.GetItem(get);

            if(getResp.ResponseMessages.Items[0].ResponseClass == ResponseClassType.Success)
            {
               ArrayOfRealItemsType items = (getResp.ResponseMessages.Items[0] as ItemInfoResponseMessageType).Items;

               if(items != null && items.Items != null && items.Items.Length != 0)
               {
                  // If the returned item is not of type T, the cast yields null and the cache
                  // becomes null; on a failed response the cache is left unchanged.
                  _item = items.Items[0] as T;
               }
            }
         }
      }
	}
}
