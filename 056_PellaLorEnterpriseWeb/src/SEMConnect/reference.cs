/*
 * A SOAP client: the class derives from SoapHttpClientProtocol, and every remote operation comes
 * as a blocking method plus a Begin/End pair that runs the same call in the asynchronous pattern.
 * Each method passes its arguments by position to Invoke or BeginInvoke under the operation's
 * name. Except for the void cancel operation, each then casts the first element of the returned
 * array to its result type. The classes and enums after the client are the message types,
 * serialized by XmlSerializer into the service namespace, and their public fields become the wire
 * elements. The endpoint address is read from application settings when an instance is built.
 */
namespace PellaLor.Enterprise.Web.SEMConnect {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="SEM Connection 2.5Soap", Namespace="http://www.pellalor.com/enterprise")]
    public partial class SEMConnection25 : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// The setting is read once, here, so each instance keeps the address it was built with,
        /// and a later change to the setting affects only new instances. Url and other call
        /// settings such as Timeout and Credentials come from the base protocol class.
        /// </summary>
        public SEMConnection25() {
            // Url is a public property, so a value assigned after construction replaces this
            // default for every call made on this instance.
            // The app setting LicenseServerUrl names the server; without it the placeholder stands.
            string licenseServerUrl = PellaLor.Common.Configuration.AppSettings["LicenseServerUrl"];
            // Only a null setting falls back to the default address; an empty string from
            // configuration is kept as the address.
            this.Url = licenseServerUrl ?? "http://license-server.example/enterprise/connect/license6.asmx";
        }
        
        /// <summary>
        /// Document/literal, wrapped: the request body is one element named after the operation in
        /// the service namespace, with each argument as a child element, and the first attribute
        /// value goes out as the SOAPAction header. Invoke blocks until the reply arrives and
        /// raises a SoapException when the service returns a fault, or a WebException on a
        /// transport failure.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.pellalor.com/enterprise/UnRegister", RequestNamespace="http://www.pellalor.com/enterprise", ResponseNamespace="http://www.pellalor.com/enterprise", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public CommunicationResultInfo UnRegister(InstallationInfo installation) {
            // The array order must match this method's parameter order, because Invoke serializes
            // the values by position against the metadata it finds under the name string; that
            // string must equal this method's C# name.
            object[] results = this.Invoke("UnRegister", new object[] {
                        installation});
            // The response wrapper holds the return value as its first element, so results[0] is
            // the unwrapped result; no out parameters follow it here.
            return ((CommunicationResultInfo)(results[0]));
        }
        
        /// <summary>
        /// Starts the same request without blocking; the callback, if given, runs when the reply or
        /// an error arrives, and asyncState comes back through the IAsyncResult.
        /// </summary>
        public System.IAsyncResult BeginUnRegister(InstallationInfo installation, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("UnRegister", new object[] {
                        installation}, callback, asyncState);
        }
        
        /// <summary>
        /// Takes the IAsyncResult returned by BeginUnRegister on this instance. It blocks while the
        /// call is still running, and any fault or transport error from the call is raised here
        /// rather than in Begin.
        /// </summary>
        public CommunicationResultInfo EndUnRegister(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((CommunicationResultInfo)(results[0]));
        }
        
        /// <summary>
        /// The two arguments travel as sibling child elements of the Register wrapper, installation
        /// first, in the order given to Invoke.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.pellalor.com/enterprise/Register", RequestNamespace="http://www.pellalor.com/enterprise", ResponseNamespace="http://www.pellalor.com/enterprise", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public CommunicationResultInfo Register(InstallationInfo installation, RegistrationInfo registration) {
            object[] results = this.Invoke("Register", new object[] {
                        installation,
                        registration});
            return ((CommunicationResultInfo)(results[0]));
        }
        
        public System.IAsyncResult BeginRegister(InstallationInfo installation, RegistrationInfo registration, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("Register", new object[] {
                        installation,
                        registration}, callback, asyncState);
        }
        
        /// <summary>
        /// Gives the same CommunicationResultInfo shape as UnRegister; Code, Message and
        /// Verification are left for the caller to interpret.
        /// </summary>
        public CommunicationResultInfo EndRegister(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((CommunicationResultInfo)(results[0]));
        }
        
        /// <summary>
        /// Returns a SignInResultInfo, which nests a CommunicationResultInfo in Results beside the
        /// product keys and partner data, instead of a bare result.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.pellalor.com/enterprise/SignIn", RequestNamespace="http://www.pellalor.com/enterprise", ResponseNamespace="http://www.pellalor.com/enterprise", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public SignInResultInfo SignIn(InstallationInfo installation) {
            object[] results = this.Invoke("SignIn", new object[] {
                        installation});
            return ((SignInResultInfo)(results[0]));
        }
        
        public System.IAsyncResult BeginSignIn(InstallationInfo installation, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SignIn", new object[] {
                        installation}, callback, asyncState);
        }
        
        public SignInResultInfo EndSignIn(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((SignInResultInfo)(results[0]));
        }
        
        /// <summary>
        /// Same argument and result types as SignIn, but with its own SOAPAction and wrapper name,
        /// so the service sees it as a separate operation.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.pellalor.com/enterprise/SignInEx", RequestNamespace="http://www.pellalor.com/enterprise", ResponseNamespace="http://www.pellalor.com/enterprise", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public SignInResultInfo SignInEx(InstallationInfo installation) {
            object[] results = this.Invoke("SignInEx", new object[] {
                        installation});
            return ((SignInResultInfo)(results[0]));
        }
        
        public System.IAsyncResult BeginSignInEx(InstallationInfo installation, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SignInEx", new object[] {
                        installation}, callback, asyncState);
        }
        
        public SignInResultInfo EndSignInEx(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((SignInResultInfo)(results[0]));
        }
        
        /// <summary>
        /// XmlArrayItem with IsNullable false on both arrays means null entries are skipped when
        /// serializing rather than sent as nil elements; a modules array of three with one null
        /// sends two items.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.pellalor.com/enterprise/UpdateProductInfo", RequestNamespace="http://www.pellalor.com/enterprise", ResponseNamespace="http://www.pellalor.com/enterprise", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public CommunicationResultInfo UpdateProductInfo(InstallationInfo installation, [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)] ModuleInfo[] presentModules, [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)] DependencyInfo[] dependencies) {
            object[] results = this.Invoke("UpdateProductInfo", new object[] {
                        installation,
                        presentModules,
                        dependencies});
            return ((CommunicationResultInfo)(results[0]));
        }
        
        public System.IAsyncResult BeginUpdateProductInfo(InstallationInfo installation, ModuleInfo[] presentModules, DependencyInfo[] dependencies, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("UpdateProductInfo", new object[] {
                        installation,
                        presentModules,
                        dependencies}, callback, asyncState);
        }
        
        public CommunicationResultInfo EndUpdateProductInfo(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((CommunicationResultInfo)(results[0]));
        }
        
        /// <summary>
        /// Both arrays follow the same null-entry rule as UpdateProductInfo; the counters inside
        /// each entry are long, so totals beyond int range are carried without loss.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.pellalor.com/enterprise/UpdateStatistics", RequestNamespace="http://www.pellalor.com/enterprise", ResponseNamespace="http://www.pellalor.com/enterprise", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public CommunicationResultInfo UpdateStatistics(InstallationInfo installation, [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)] FilterStatisticsInfo[] statistics, [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)] DomainStatistics[] domainStatistics) {
            object[] results = this.Invoke("UpdateStatistics", new object[] {
                        installation,
                        statistics,
                        domainStatistics});
            return ((CommunicationResultInfo)(results[0]));
        }
        
        public System.IAsyncResult BeginUpdateStatistics(InstallationInfo installation, FilterStatisticsInfo[] statistics, DomainStatistics[] domainStatistics, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("UpdateStatistics", new object[] {
                        installation,
                        statistics,
                        domainStatistics}, callback, asyncState);
        }
        
        public CommunicationResultInfo EndUpdateStatistics(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((CommunicationResultInfo)(results[0]));
        }
        
        /// <summary>
        /// productKeyType is sent as a plain xs:int with no enumeration attached; the reply has the
        /// same SignInResultInfo shape as SignIn.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.pellalor.com/enterprise/AddProductKey", RequestNamespace="http://www.pellalor.com/enterprise", ResponseNamespace="http://www.pellalor.com/enterprise", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public SignInResultInfo AddProductKey(InstallationInfo installation, string newProductkey, int productKeyType) {
            object[] results = this.Invoke("AddProductKey", new object[] {
                        installation,
                        newProductkey,
                        productKeyType});
            return ((SignInResultInfo)(results[0]));
        }
        
        public System.IAsyncResult BeginAddProductKey(InstallationInfo installation, string newProductkey, int productKeyType, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("AddProductKey", new object[] {
                        installation,
                        newProductkey,
                        productKeyType}, callback, asyncState);
        }
        
        public SignInResultInfo EndAddProductKey(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((SignInResultInfo)(results[0]));
        }
        
        /// <summary>
        /// resellerEmail is sent as given, beside the installation, under the AssignReseller
        /// wrapper.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.pellalor.com/enterprise/AssignReseller", RequestNamespace="http://www.pellalor.com/enterprise", ResponseNamespace="http://www.pellalor.com/enterprise", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public SignInResultInfo AssignReseller(InstallationInfo installation, string resellerEmail) {
            object[] results = this.Invoke("AssignReseller", new object[] {
                        installation,
                        resellerEmail});
            return ((SignInResultInfo)(results[0]));
        }
        
        public System.IAsyncResult BeginAssignReseller(InstallationInfo installation, string resellerEmail, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("AssignReseller", new object[] {
                        installation,
                        resellerEmail}, callback, asyncState);
        }
        
        public SignInResultInfo EndAssignReseller(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((SignInResultInfo)(results[0]));
        }
        
        /// <summary>
        /// Takes only the installation, like AssignReseller without the e-mail argument, and also
        /// answers with a SignInResultInfo.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.pellalor.com/enterprise/UnAssignReseller", RequestNamespace="http://www.pellalor.com/enterprise", ResponseNamespace="http://www.pellalor.com/enterprise", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public SignInResultInfo UnAssignReseller(InstallationInfo installation) {
            object[] results = this.Invoke("UnAssignReseller", new object[] {
                        installation});
            return ((SignInResultInfo)(results[0]));
        }
        
        public System.IAsyncResult BeginUnAssignReseller(InstallationInfo installation, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("UnAssignReseller", new object[] {
                        installation}, callback, asyncState);
        }
        
        public SignInResultInfo EndUnAssignReseller(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((SignInResultInfo)(results[0]));
        }
        
        /// <summary>
        /// Same arguments and result type as Register, sent under a separate operation name and
        /// SOAPAction.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.pellalor.com/enterprise/UpdateRegistrationDetails", RequestNamespace="http://www.pellalor.com/enterprise", ResponseNamespace="http://www.pellalor.com/enterprise", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public CommunicationResultInfo UpdateRegistrationDetails(InstallationInfo installation, RegistrationInfo registration) {
            object[] results = this.Invoke("UpdateRegistrationDetails", new object[] {
                        installation,
                        registration});
            return ((CommunicationResultInfo)(results[0]));
        }
        
        public System.IAsyncResult BeginUpdateRegistrationDetails(InstallationInfo installation, RegistrationInfo registration, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("UpdateRegistrationDetails", new object[] {
                        installation,
                        registration}, callback, asyncState);
        }
        
        public CommunicationResultInfo EndUpdateRegistrationDetails(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((CommunicationResultInfo)(results[0]));
        }
        
        /// <summary>
        /// The byte toolbarType is serialized as xs:unsignedByte, so values 0 to 255; this class
        /// passes both string arguments through unchanged, with no encoding of its own.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.pellalor.com/enterprise/CreateToolbarUser", RequestNamespace="http://www.pellalor.com/enterprise", ResponseNamespace="http://www.pellalor.com/enterprise", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int CreateToolbarUser(string encryptedClientID, string encryptedPwd, byte toolbarType, InstallationInfo installation) {
            object[] results = this.Invoke("CreateToolbarUser", new object[] {
                        encryptedClientID,
                        encryptedPwd,
                        toolbarType,
                        installation});
            return ((int)(results[0]));
        }
        
        /// <summary>
        /// Same four values in the same order as the blocking form, followed by the callback and
        /// state that BeginInvoke hands back on completion.
        /// </summary>
        public System.IAsyncResult BeginCreateToolbarUser(string encryptedClientID, string encryptedPwd, byte toolbarType, InstallationInfo installation, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("CreateToolbarUser", new object[] {
                        encryptedClientID,
                        encryptedPwd,
                        toolbarType,
                        installation}, callback, asyncState);
        }
        
        public int EndCreateToolbarUser(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <summary>
        /// Five values in wire order: the two strings, the toolbar type byte, the active flag, and
        /// the installation last, where most other operations put it first; the bool result is
        /// unboxed from results[0].
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.pellalor.com/enterprise/UpdateToolbarUser", RequestNamespace="http://www.pellalor.com/enterprise", ResponseNamespace="http://www.pellalor.com/enterprise", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool UpdateToolbarUser(string encryptedClientID, string encryptedPwd, byte toolbarType, bool isActive, InstallationInfo installation) {
            object[] results = this.Invoke("UpdateToolbarUser", new object[] {
                        encryptedClientID,
                        encryptedPwd,
                        toolbarType,
                        isActive,
                        installation});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginUpdateToolbarUser(string encryptedClientID, string encryptedPwd, byte toolbarType, bool isActive, InstallationInfo installation, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("UpdateToolbarUser", new object[] {
                        encryptedClientID,
                        encryptedPwd,
                        toolbarType,
                        isActive,
                        installation}, callback, asyncState);
        }
        
        public bool EndUpdateToolbarUser(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        /// <summary>
        /// Takes no arguments, so an empty array is passed and the request wrapper element stays
        /// empty; the reply is an array of strings.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.pellalor.com/enterprise/GetPublicKey", RequestNamespace="http://www.pellalor.com/enterprise", ResponseNamespace="http://www.pellalor.com/enterprise", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] GetPublicKey() {
            object[] results = this.Invoke("GetPublicKey", new object[0]);
            return ((string[])(results[0]));
        }
        
        /// <summary>
        /// Passes the same empty argument array as the blocking form.
        /// </summary>
        public System.IAsyncResult BeginGetPublicKey(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetPublicKey", new object[0], callback, asyncState);
        }
        
        public string[] EndGetPublicKey(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        /// <summary>
        /// The return attribute marks items of the response array as non-nillable; the request
        /// carries only the UpdateRequestInfo, which itself embeds the installation.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.pellalor.com/enterprise/GetUpdateInfo", RequestNamespace="http://www.pellalor.com/enterprise", ResponseNamespace="http://www.pellalor.com/enterprise", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public UpdateResponseInfo[] GetUpdateInfo(UpdateRequestInfo info) {
            object[] results = this.Invoke("GetUpdateInfo", new object[] {
                        info});
            return ((UpdateResponseInfo[])(results[0]));
        }
        
        public System.IAsyncResult BeginGetUpdateInfo(UpdateRequestInfo info, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetUpdateInfo", new object[] {
                        info}, callback, asyncState);
        }
        
        public UpdateResponseInfo[] EndGetUpdateInfo(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((UpdateResponseInfo[])(results[0]));
        }
        
        /// <summary>
        /// zipFile is sent as base64Binary text inside this one message, so the body grows by about
        /// a third over the raw bytes: 3,000 bytes become 4,000 characters. ID and finished go
        /// beside it as plain elements.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.pellalor.com/enterprise/ReceiveMiniDump", RequestNamespace="http://www.pellalor.com/enterprise", ResponseNamespace="http://www.pellalor.com/enterprise", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool ReceiveMiniDump(string ID, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] zipFile, bool finished) {
            object[] results = this.Invoke("ReceiveMiniDump", new object[] {
                        ID,
                        zipFile,
                        finished});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginReceiveMiniDump(string ID, byte[] zipFile, bool finished, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ReceiveMiniDump", new object[] {
                        ID,
                        zipFile,
                        finished}, callback, asyncState);
        }
        
        public bool EndReceiveMiniDump(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        /// <summary>
        /// Adds md5 as a second base64Binary element, where a 16-byte array becomes 24 characters
        /// with padding; the values go in the order ID, zipFile, md5, finished.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.pellalor.com/enterprise/ReceiveMiniDumpEx", RequestNamespace="http://www.pellalor.com/enterprise", ResponseNamespace="http://www.pellalor.com/enterprise", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool ReceiveMiniDumpEx(string ID, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] zipFile, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] md5, bool finished) {
            object[] results = this.Invoke("ReceiveMiniDumpEx", new object[] {
                        ID,
                        zipFile,
                        md5,
                        finished});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginReceiveMiniDumpEx(string ID, byte[] zipFile, byte[] md5, bool finished, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ReceiveMiniDumpEx", new object[] {
                        ID,
                        zipFile,
                        md5,
                        finished}, callback, asyncState);
        }
        
        public bool EndReceiveMiniDumpEx(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        /// <summary>
        /// A void operation: the result array from Invoke is ignored, and the call returns once the
        /// service answers, or throws on a fault.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.pellalor.com/enterprise/CancelMiniDumpReceive", RequestNamespace="http://www.pellalor.com/enterprise", ResponseNamespace="http://www.pellalor.com/enterprise", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void CancelMiniDumpReceive(string ID) {
            this.Invoke("CancelMiniDumpReceive", new object[] {
                        ID});
        }
        
        public System.IAsyncResult BeginCancelMiniDumpReceive(string ID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("CancelMiniDumpReceive", new object[] {
                        ID}, callback, asyncState);
        }
        
        /// <summary>
        /// Nothing is returned, but End must still be called to complete the call and surface any
        /// fault.
        /// </summary>
        public void EndCancelMiniDumpReceive(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pellalor.com/enterprise")]
    public partial class InstallationInfo {
        
        /// <summary>
        /// XmlSerializer writes these public fields as elements in declaration order; string fields
        /// left null are left out, while int and bool fields are always written, so an unset
        /// Clients goes out as 0.
        /// </summary>
        public string Identity;
        
        public string MachineKey;
        
        public string ContactEmail;
        
        public string ContactCompany;
        
        public string ContactName;
        
        public int Clients;
        
        public bool AntivirusInstalled;
        
        public int AntivirusClients;
        
        public bool OWAPluginInstalled;
        
        public string OWAPluginVersion;
        
        public bool Is64Bit;
        
        public string FrameworkVersion;
        
        public string Verification;
        
        public bool IsHosted;
    }
    
    /// <summary>
    /// XmlSerializer writes enum members by name, not number, so renaming a member changes the wire
    /// text while reordering does not; a received name not listed here makes deserialization fail.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pellalor.com/enterprise")]
    public enum ProductTypeEnum {
        
        SEM,
        
        SEMUpgrade,
        
        Core,
        
        CoreUpgrade,
        
        OWAToolbar,
        
        OWAToolbarUpgrade,
        
        SEMToolbar,
        
        SEMToolbarUpgrade,
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pellalor.com/enterprise")]
    public partial class UpdateResponseInfo {
        
        /// <summary>
        /// Value-type fields such as ProductType and AutoUpdate always appear when serialized; a
        /// reply with no ProductType element leaves the member whose value is 0.
        /// </summary>
        public ProductTypeEnum ProductType;
        
        public string MD5;
        
        public bool AutoUpdate;
        
        public string DownloadUrl;
        
        public string Filename;
        
        public string Description;
        
        public string ReleaseHistoryUrl;
        
        public UpdateTypeEnum UpdateType;
        
        public string Version;
    }
    
    /// <summary>
    /// Serialized by name like ProductTypeEnum; a reply with no UpdateType element leaves
    /// UpdateResponseInfo.UpdateType at None, the member whose value is 0.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pellalor.com/enterprise")]
    public enum UpdateTypeEnum {
        
        None,
        
        Optional,
        
        Recommended,
        
        Critical,
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pellalor.com/enterprise")]
    public partial class UpdateRequestInfo {
        
        /// <summary>
        /// Nests a whole InstallationInfo inside the request, so GetUpdateInfo carries the same
        /// installation fields as the other operations.
        /// </summary>
        public InstallationInfo Installation;
        
        public ProductTypeEnum ProductType;
        
        public string ProductVersion;
        
        public int UserLanguageLCID;
        
        public string FrameworkVersion;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pellalor.com/enterprise")]
    public partial class DomainStatistics {
        
        /// <summary>
        /// All counters are long. The field order here, which differs from FilterStatisticsInfo
        /// after UserBlocked, is the element order on the wire.
        /// </summary>
        public string Domain;
        
        public long Processed;
        
        public long Blocked;
        
        public long Ignored;
        
        public long UserBlocked;
        
        public long UserUnBlocked;
        
        public long UserIgnored;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pellalor.com/enterprise")]
    public partial class FilterStatisticsInfo {
        
        /// <summary>
        /// A string rather than a Guid, so its text is sent exactly as set; here UserIgnored comes
        /// before UserUnBlocked, the reverse of DomainStatistics.
        /// </summary>
        public string FilterGUID;
        
        public long Processed;
        
        public long Blocked;
        
        public long Ignored;
        
        public long UserBlocked;
        
        public long UserIgnored;
        
        public long UserUnBlocked;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pellalor.com/enterprise")]
    public partial class DependencyInfo {
        
        /// <summary>
        /// Name and Version are both plain strings; this type enforces no version format.
        /// </summary>
        public string Name;
        
        public string Version;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pellalor.com/enterprise")]
    public partial class ModuleInfo {
        
        public string Filename;
        
        public bool IsAssembly;
        
        public string Version;
        
        /// <summary>
        /// Serialized as xs:dateTime; the value's Kind decides the suffix, so a local time carries
        /// the machine's offset, a UTC time ends in Z, and an unspecified one has no zone.
        /// </summary>
        public System.DateTime Date;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pellalor.com/enterprise")]
    public partial class RegistrationInfo {
        
        /// <summary>
        /// Used by both Register and UpdateRegistrationDetails; any of the three strings left null
        /// is left out of the message.
        /// </summary>
        public string Company;
        
        public string Contact;
        
        public string Email;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pellalor.com/enterprise")]
    public partial class SignInResultInfo {
        
        /// <summary>
        /// Array items are non-nillable; a reply with no ProductKeys element leaves this field
        /// null, so test it before looping.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public ProductKeyInfo[] ProductKeys;
        
        /// <summary>
        /// The nested status block; callers read Code and Message here rather than from the
        /// enclosing SignInResultInfo.
        /// </summary>
        public CommunicationResultInfo Results;
        
        public PartnerInfo Partner;
        
        public string CustomerID;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pellalor.com/enterprise")]
    public partial class ProductKeyInfo {
        
        public string ProductKey;
        
        public string ProductKeyData;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pellalor.com/enterprise")]
    public partial class CommunicationResultInfo {
        
        /// <summary>
        /// A plain int; this type attaches no meaning to particular values.
        /// </summary>
        public int Code;
        
        public string Message;
        
        public string Verification;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pellalor.com/enterprise")]
    public partial class PartnerInfo {
        
        /// <summary>
        /// Carried in SignInResultInfo.Partner; when a reply has no Partner element, that field
        /// stays null.
        /// </summary>
        public string PartnerID;
        
        public string Company;
        
        public string Contact;
        
        public string Email;
    }
}
