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
    public partial class BodyType
    {
        private BodyTypeType bodyType1Field;

        private bool isTruncatedField;

        private bool isTruncatedFieldSpecified;

        private string valueField;

        /// <remarks />
        [XmlAttribute("BodyType")]
        public BodyTypeType BodyType1
        {
            get
            {
                return bodyType1Field;
            }
            set
            {
                bodyType1Field = value;
            }
        }

        /// <remarks />
        [XmlAttribute]
        public bool IsTruncated
        {
            get
            {
                return isTruncatedField;
            }
            set
            {
                isTruncatedField = value;
            }
        }

        /// <remarks />
        [XmlIgnore()]
        public bool IsTruncatedSpecified
        {
            get
            {
                return isTruncatedFieldSpecified;
            }
            set
            {
                isTruncatedFieldSpecified = value;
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
