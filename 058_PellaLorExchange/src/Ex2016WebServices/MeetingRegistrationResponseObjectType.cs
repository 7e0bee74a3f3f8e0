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
    [XmlInclude(typeof(TentativelyAcceptItemType))]
    [XmlInclude(typeof(DeclineItemType))]
    [XmlInclude(typeof(AcceptItemType))]
    public partial class MeetingRegistrationResponseObjectType : WellKnownResponseObjectType
    {
        private System.DateTime proposedStartField;
        private bool proposedStartFieldSpecified;

        private System.DateTime proposedEndField;
        private bool proposedEndFieldSpecified;

        /// <remarks />
        public System.DateTime ProposedStart
        {
            get
            {
                return proposedStartField;
            }
            set
            {
                proposedStartField = value;
            }
        }

        /// <remarks />
        [XmlIgnore()]
        public bool ProposedStartSpecified
        {
            get
            {
                return proposedStartFieldSpecified;
            }
            set
            {
                proposedStartFieldSpecified = value;
            }
        }

        /// <remarks />
        public System.DateTime ProposedEnd
        {
            get
            {
                return proposedEndField;
            }
            set
            {
                proposedEndField = value;
            }
        }

        /// <remarks />
        [XmlIgnore()]
        public bool ProposedEndSpecified
        {
            get
            {
                return proposedEndFieldSpecified;
            }
            set
            {
                proposedEndFieldSpecified = value;
            }
        }
    }
}
