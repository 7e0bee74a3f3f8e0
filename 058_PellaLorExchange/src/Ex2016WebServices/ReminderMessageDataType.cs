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
    public partial class ReminderMessageDataType
    {
        private string reminderTextField;

        private string locationField;

        private System.DateTime startTimeField;

        private bool startTimeFieldSpecified;

        private System.DateTime endTimeField;

        private bool endTimeFieldSpecified;

        private ItemIdType associatedCalendarItemIdField;

        /// <remarks />
        public string ReminderText
        {
            get
            {
                return reminderTextField;
            }
            set
            {
                reminderTextField = value;
            }
        }

        /// <remarks />
        public string Location
        {
            get
            {
                return locationField;
            }
            set
            {
                locationField = value;
            }
        }

        /// <remarks />
        public System.DateTime StartTime
        {
            get
            {
                return startTimeField;
            }
            set
            {
                startTimeField = value;
            }
        }

        /// <remarks />
        [XmlIgnore()]
        public bool StartTimeSpecified
        {
            get
            {
                return startTimeFieldSpecified;
            }
            set
            {
                startTimeFieldSpecified = value;
            }
        }

        /// <remarks />
        public System.DateTime EndTime
        {
            get
            {
                return endTimeField;
            }
            set
            {
                endTimeField = value;
            }
        }

        /// <remarks />
        [XmlIgnore()]
        public bool EndTimeSpecified
        {
            get
            {
                return endTimeFieldSpecified;
            }
            set
            {
                endTimeFieldSpecified = value;
            }
        }

        /// <remarks />
        public ItemIdType AssociatedCalendarItemId
        {
            get
            {
                return associatedCalendarItemIdField;
            }
            set
            {
                associatedCalendarItemIdField = value;
            }
        }
    }
}
