namespace PellaLor.Enterprise.PostInstallation.SFConnect {
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void UnAssignConsultantCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
}
