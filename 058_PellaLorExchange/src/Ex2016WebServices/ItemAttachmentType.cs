using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace PellaLor.Exchange.Ex2016WebServices
{
    /// <remarks />
    [GeneratedCode("System.Xml", "4.6.81.0")]
    [Serializable()]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Diagnostics.DebuggerStepThrough()]
    [XmlType(Namespace = "http://schemas.microsoft.com/exchange/services/2006/types")]
    public partial class ItemAttachmentType : AttachmentType
    {
        private ItemType itemField;

        /// <remarks />
        [XmlElement("MeetingCancellation", typeof(MeetingCancellationMessageType))]
        [XmlElement("MeetingResponse", typeof(MeetingResponseMessageType))]
        [XmlElement("Message", typeof(MessageType))]
        [XmlElement("Network", typeof(NetworkItemType))]
        [XmlElement("Person", typeof(AbchPersonItemType))]
        [XmlElement("PostItem", typeof(PostItemType))]
        [XmlElement("Booking", typeof(BookingItemType))]
        [XmlElement("CalendarItem", typeof(CalendarItemType))]
        [XmlElement("RoleMember", typeof(RoleMemberItemType))]
        [XmlElement("Task", typeof(TaskType))]
        [XmlElement("Item", typeof(ItemType))]
        [XmlElement("MeetingMessage", typeof(MeetingMessageType))]
        [XmlElement("Contact", typeof(ContactItemType))]
        [XmlElement("MeetingRequest", typeof(MeetingRequestMessageType))]
        public ItemType Item
        {
            get
            {
                return itemField;
            }
            set
            {
                itemField = value;
            }
        }
    }
}
