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
    public partial class VotingInformationType
    {
        private VotingOptionDataType[] userOptionsField;

        private string votingResponseField;

        /// <remarks />
        [XmlArrayItem("VotingOptionData", IsNullable = false)]
        public VotingOptionDataType[] UserOptions
        {
            get
            {
                return userOptionsField;
            }
            set
            {
                userOptionsField = value;
            }
        }

        /// <remarks />
        public string VotingResponse
        {
            get
            {
                return votingResponseField;
            }
            set
            {
                votingResponseField = value;
            }
        }
    }

    /// <remarks />
    [GeneratedCode("System.Xml", "4.6.81.0")]
    [Serializable()]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Diagnostics.DebuggerStepThrough()]
    [XmlType(Namespace = "http://schemas.microsoft.com/exchange/services/2006/types")]
    public partial class VotingOptionDataType
    {
        private string displayNameField;

        private SendPromptType sendPromptField;

        private bool sendPromptFieldSpecified;

        /// <remarks />
        public string DisplayName
        {
            get
            {
                return displayNameField;
            }
            set
            {
                displayNameField = value;
            }
        }

        /// <remarks />
        public SendPromptType SendPrompt
        {
            get
            {
                return sendPromptField;
            }
            set
            {
                sendPromptField = value;
            }
        }

        /// <remarks />
        [XmlIgnore()]
        public bool SendPromptSpecified
        {
            get
            {
                return sendPromptFieldSpecified;
            }
            set
            {
                sendPromptFieldSpecified = value;
            }
        }
    }
}
