using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Diagnostics;

namespace PellaLor.Exchange.Ex2016WebServices
{
    [GeneratedCode("System.Xml", "4.6.81.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://schemas.microsoft.com/exchange/services/2006/types")]
    [XmlInclude(typeof(SuppressReadReceiptType))]
    [XmlInclude(typeof(CancelCalendarItemType))]
    [XmlInclude(typeof(ResponseObjectType))]
    [XmlInclude(typeof(PostReplyItemBaseType))]
    [XmlInclude(typeof(PostReplyItemType))]
    [XmlInclude(typeof(AddItemToMyCalendarType))]
    [XmlInclude(typeof(RemoveItemType))]
    [XmlInclude(typeof(ProposeNewTimeType))]
    [XmlInclude(typeof(ReferenceItemResponseType))]
    [XmlInclude(typeof(AcceptSharingInvitationType))]
    [XmlInclude(typeof(SmartResponseBaseType))]
    [XmlInclude(typeof(SmartResponseType))]
    [XmlInclude(typeof(DeclineItemType))]
    [XmlInclude(typeof(ReplyAllToItemType))]
    [XmlInclude(typeof(ReplyToItemType))]
    [XmlInclude(typeof(WellKnownResponseObjectType))]
    [XmlInclude(typeof(MeetingRegistrationResponseObjectType))]
    [XmlInclude(typeof(ForwardItemType))]
    [XmlInclude(typeof(TentativelyAcceptItemType))]
    [XmlInclude(typeof(AcceptItemType))]
    public abstract class ResponseObjectCoreType : MessageType
    {
        private ItemIdType referenceItemIdField;
        public ItemIdType ReferenceItemId
        {
            get { return referenceItemIdField; }
            set { referenceItemIdField = value; }
        }
    }

    [GeneratedCode("System.Xml", "4.6.81.0")]
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "http://schemas.microsoft.com/exchange/services/2006/types")]
    [XmlInclude(typeof(ReplyAllToItemType))]
    [XmlInclude(typeof(PostReplyItemBaseType))]
    [XmlInclude(typeof(PostReplyItemType))]
    [XmlInclude(typeof(ForwardItemType))]
    [XmlInclude(typeof(AddItemToMyCalendarType))]
    [XmlInclude(typeof(ReplyToItemType))]
    [XmlInclude(typeof(WellKnownResponseObjectType))]
    [XmlInclude(typeof(MeetingRegistrationResponseObjectType))]
    [XmlInclude(typeof(DeclineItemType))]
    [XmlInclude(typeof(TentativelyAcceptItemType))]
    [XmlInclude(typeof(AcceptItemType))]
    [XmlInclude(typeof(RemoveItemType))]
    [XmlInclude(typeof(ProposeNewTimeType))]
    [XmlInclude(typeof(ReferenceItemResponseType))]
    [XmlInclude(typeof(AcceptSharingInvitationType))]
    [XmlInclude(typeof(SuppressReadReceiptType))]
    [XmlInclude(typeof(SmartResponseBaseType))]
    [XmlInclude(typeof(SmartResponseType))]
    [XmlInclude(typeof(CancelCalendarItemType))]
    public abstract class ResponseObjectType : ResponseObjectCoreType
    {
        private string objectNameField;

        [XmlAttribute]
        public string ObjectName
        {
            get { return objectNameField; }
            set { objectNameField = value; }
        }
    }
}
