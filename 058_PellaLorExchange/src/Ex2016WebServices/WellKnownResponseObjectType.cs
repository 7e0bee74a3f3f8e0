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
    [XmlInclude(typeof(MeetingRegistrationResponseObjectType))]
    [XmlInclude(typeof(AcceptItemType))]
    public partial class WellKnownResponseObjectType : ResponseObjectType
    {
    }
}
