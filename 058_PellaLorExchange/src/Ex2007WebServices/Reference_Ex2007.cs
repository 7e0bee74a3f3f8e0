#pragma warning disable 1591

namespace PellaLor.Exchange.Ex2007WebServices {
    using System;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.4016")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/exchange/services/2006/types")]
    public enum AffectedTaskOccurrencesType {
        
        /// <remarks/>
        AllOccurrences,
        
        /// <remarks/>
        SpecifiedOccurrenceOnly,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.4016")]
    public delegate void AddDelegateCompletedEventHandler(object sender, AddDelegateCompletedEventArgs e);
}

#pragma warning restore 1591
