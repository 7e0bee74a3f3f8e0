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
    public partial class ApprovalRequestDataType
    {

        private bool isUndecidedApprovalRequestField;

        private bool isUndecidedApprovalRequestFieldSpecified;

        private int approvalDecisionField;

        private bool approvalDecisionFieldSpecified;

        private string approvalDecisionMakerField;

        private System.DateTime approvalDecisionTimeField;

        private bool approvalDecisionTimeFieldSpecified;

        /// <remarks />
        public bool IsUndecidedApprovalRequest
        {
            get
            {
                return isUndecidedApprovalRequestField;
            }
            set
            {
                isUndecidedApprovalRequestField = value;
            }
        }

        /// <remarks />
        [XmlIgnore()]
        public bool IsUndecidedApprovalRequestSpecified
        {
            get
            {
                return isUndecidedApprovalRequestFieldSpecified;
            }
            set
            {
                isUndecidedApprovalRequestFieldSpecified = value;
            }
        }

        /// <remarks />
        public int ApprovalDecision
        {
            get
            {
                return approvalDecisionField;
            }
            set
            {
                approvalDecisionField = value;
            }
        }

        /// <remarks />
        [XmlIgnore()]
        public bool ApprovalDecisionSpecified
        {
            get
            {
                return approvalDecisionFieldSpecified;
            }
            set
            {
                approvalDecisionFieldSpecified = value;
            }
        }

        /// <remarks />
        public string ApprovalDecisionMaker
        {
            get
            {
                return approvalDecisionMakerField;
            }
            set
            {
                approvalDecisionMakerField = value;
            }
        }

        /// <remarks />
        public System.DateTime ApprovalDecisionTime
        {
            get
            {
                return approvalDecisionTimeField;
            }
            set
            {
                approvalDecisionTimeField = value;
            }
        }

        /// <remarks />
        [XmlIgnore()]
        public bool ApprovalDecisionTimeSpecified
        {
            get
            {
                return approvalDecisionTimeFieldSpecified;
            }
            set
            {
                approvalDecisionTimeFieldSpecified = value;
            }
        }
    }
}
