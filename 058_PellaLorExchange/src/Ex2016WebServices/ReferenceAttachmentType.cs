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
    public partial class ReferenceAttachmentType : AttachmentType
    {
        private string attachLongPathNameField;

        private string providerTypeField;

        private string providerEndpointUrlField;

        private string attachmentThumbnailUrlField;

        private string attachmentPreviewUrlField;

        private int permissionTypeField;

        private bool permissionTypeFieldSpecified;

        private bool attachmentIsFolderField;

        private bool attachmentIsFolderFieldSpecified;

        /// <remarks />
        public string AttachLongPathName
        {
            get
            {
                return attachLongPathNameField;
            }
            set
            {
                attachLongPathNameField = value;
            }
        }

        /// <remarks />
        public string ProviderType
        {
            get
            {
                return providerTypeField;
            }
            set
            {
                providerTypeField = value;
            }
        }

        /// <remarks />
        public string ProviderEndpointUrl
        {
            get
            {
                return providerEndpointUrlField;
            }
            set
            {
                providerEndpointUrlField = value;
            }
        }

        /// <remarks />
        public string AttachmentThumbnailUrl
        {
            get
            {
                return attachmentThumbnailUrlField;
            }
            set
            {
                attachmentThumbnailUrlField = value;
            }
        }

        /// <remarks />
        public string AttachmentPreviewUrl
        {
            get
            {
                return attachmentPreviewUrlField;
            }
            set
            {
                attachmentPreviewUrlField = value;
            }
        }

        /// <remarks />
        public int PermissionType
        {
            get
            {
                return permissionTypeField;
            }
            set
            {
                permissionTypeField = value;
            }
        }

        /// <remarks />
        [XmlIgnore()]
        public bool PermissionTypeSpecified
        {
            get
            {
                return permissionTypeFieldSpecified;
            }
            set
            {
                permissionTypeFieldSpecified = value;
            }
        }

        /// <remarks />
        public bool AttachmentIsFolder
        {
            get
            {
                return attachmentIsFolderField;
            }
            set
            {
                attachmentIsFolderField = value;
            }
        }

        /// <remarks />
        [XmlIgnore()]
        public bool AttachmentIsFolderSpecified
        {
            get
            {
                return attachmentIsFolderFieldSpecified;
            }
            set
            {
                attachmentIsFolderFieldSpecified = value;
            }
        }
    }
}
