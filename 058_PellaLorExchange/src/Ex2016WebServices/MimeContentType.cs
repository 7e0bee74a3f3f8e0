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
    public partial class MimeContentType
    {
        private string characterSetField;

        private string valueField;

        /// <remarks />
        [XmlAttribute]
        public string CharacterSet
        {
            get
            {
                return characterSetField;
            }
            set
            {
                characterSetField = value;
            }
        }

        /// <remarks />
        [XmlText]
        public string Value
        {
            get
            {
                return valueField;
            }
            set
            {
                valueField = value;
            }
        }
    }
}
