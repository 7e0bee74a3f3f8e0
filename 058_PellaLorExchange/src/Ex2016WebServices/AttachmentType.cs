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
    [XmlInclude(typeof(ItemAttachmentType))]
    [XmlInclude(typeof(ReferenceAttachmentType))]
    [XmlInclude(typeof(FileAttachmentType))]
    public partial class AttachmentType
    {
        private AttachmentIdType attachmentIdField;

        private string nameField;

        private string contentTypeField;

        private string contentIdField;

        private string contentLocationField;

        private int sizeField;

        private bool sizeFieldSpecified;

        private System.DateTime lastModifiedTimeField;

        private bool lastModifiedTimeFieldSpecified;

        private bool isInlineField;

        private bool isInlineFieldSpecified;

        /// <remarks />
        public AttachmentIdType AttachmentId
        {
            get
            {
                return attachmentIdField;
            }
            set
            {
                attachmentIdField = value;
            }
        }

        /// <remarks />
        public string Name
        {
            get
            {
                return nameField;
            }
            set
            {
                nameField = value;
            }
        }

        /// <remarks />
        public string ContentType
        {
            get
            {
                return contentTypeField;
            }
            set
            {
                contentTypeField = value;
            }
        }

        /// <remarks />
        public string ContentId
        {
            get
            {
                return contentIdField;
            }
            set
            {
                contentIdField = value;
            }
        }

        /// <remarks />
        public string ContentLocation
        {
            get
            {
                return contentLocationField;
            }
            set
            {
                contentLocationField = value;
            }
        }

        /// <remarks />
        public int Size
        {
            get
            {
                return sizeField;
            }
            set
            {
                sizeField = value;
            }
        }

        /// <remarks />
        [XmlIgnore()]
        public bool SizeSpecified
        {
            get
            {
                return sizeFieldSpecified;
            }
            set
            {
                sizeFieldSpecified = value;
            }
        }

        /// <remarks />
        public System.DateTime LastModifiedTime
        {
            get
            {
                return lastModifiedTimeField;
            }
            set
            {
                lastModifiedTimeField = value;
            }
        }

        /// <remarks />
        [XmlIgnore()]
        public bool LastModifiedTimeSpecified
        {
            get
            {
                return lastModifiedTimeFieldSpecified;
            }
            set
            {
                lastModifiedTimeFieldSpecified = value;
            }
        }

        /// <remarks />
        public bool IsInline
        {
            get
            {
                return isInlineField;
            }
            set
            {
                isInlineField = value;
            }
        }

        /// <remarks />
        [XmlIgnore()]
        public bool IsInlineSpecified
        {
            get
            {
                return isInlineFieldSpecified;
            }
            set
            {
                isInlineFieldSpecified = value;
            }
        }
    }
}
