namespace PellaLor.Enterprise.PostInstallation.SFConnect {
    using System.CodeDom.Compiler;
    using System.Xml.Serialization;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void TestLoginCompletedEventHandler(object sender, TestLoginCompletedEventArgs e);
}
