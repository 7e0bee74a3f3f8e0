/*
 * A SOAP client for registering an installation, signing in, managing product keys and resellers,
 * reporting statistics and modules, checking for updates and uploading dump files, plus the data
 * types those calls carry. Each remote operation appears three times: a blocking method that calls
 * Invoke, and a Begin/End pair that calls BeginInvoke and EndInvoke with the same operation name
 * and arguments. The first element of the reply array is cast to the declared return type. The
 * data classes hold only public fields, which XmlSerializer writes as elements in the service's
 * XML namespace. An InstallationInfo built once can therefore be passed to most calls. The only
 * state is what SoapHttpClientProtocol keeps, such as the endpoint Url set in the constructor.
 */
namespace PellaLor.Enterprise.Web.SEMConnect {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// Every call is a document/literal, wrapped SOAP request. The arguments become child elements
    /// of a wrapper element named after the operation, in the order of the object array, and the
    /// SOAPAction header is the first argument of each SoapDocumentMethod attribute. A fault
    /// returned by the server surfaces as SoapException, and transport failures surface as
    /// WebException. DebuggerStepThrough makes the debugger step over these members.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="SEM Connection 2.5Soap", Namespace="http://www.pellalor.com/enterprise")]
    public class SEMConnection25 : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public SEMConnection25() {
            // Sets the default endpoint. Callers can overwrite Url before a call to reach another
            // server, and the current value is used for every request this instance makes.
            this.Url = "http://203.0.113.10/enterprise/connect/license6.asmx";
        }
        
        /// <summary>
        /// Sends only the installation record. The single wrapped element of the reply is
        /// deserialized into CommunicationResultInfo and arrives as results[0], which the cast
        /// turns into the return value.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.pellalor.com/enterprise/UnRegister", RequestNamespace="http://www.pellalor.com/enterprise", ResponseNamespace="http://www.pellalor.com/enterprise", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public CommunicationResultInfo UnRegister(InstallationInfo installation) {
            object[] results = this.Invoke("UnRegister", new object[] {
                        installation});
            return ((CommunicationResultInfo)(results[0]));
        }
        
        /// <summary>
        /// Starts the same request without blocking. The callback runs when the reply arrives, and
        /// asyncState is handed back through the IAsyncResult.
        /// </summary>
        public System.IAsyncResult BeginUnRegister(InstallationInfo installation, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("UnRegister", new object[] {
                        installation}, callback, asyncState);
        }
        
        /// <summary>
        /// Must receive the IAsyncResult from BeginUnRegister. It waits if the call is still
        /// running and rethrows any error the request raised.
        /// </summary>
        public CommunicationResultInfo EndUnRegister(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((CommunicationResultInfo)(results[0]));
        }
        
        /// <summary>
        /// Sends installation then registration. The array must keep the same order as the
        /// parameters, because each entry is matched to the parameter in that position when the
        /// request is written.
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
        /// Like every End method here, it returns nothing useful until EndInvoke has the finished
        /// reply.
        /// </summary>
        public CommunicationResultInfo EndRegister(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((CommunicationResultInfo)(results[0]));
        }
        
        /// <summary>
        /// The reply carries product keys, partner and customer data alongside a nested
        /// CommunicationResultInfo, rather than the bare result that UnRegister returns.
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
        
        /// <summary>
        /// Casts the first result to SignInResultInfo, so a reply deserialized as any other type
        /// throws InvalidCastException.
        /// </summary>
        public SignInResultInfo EndSignIn(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((SignInResultInfo)(results[0]));
        }
        
        /// <summary>
        /// Takes the same argument and returns the same type as SignIn, but uses its own operation
        /// name and SOAPAction, so the server treats it as a separate method.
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
        /// With XmlArrayItem IsNullable=false, each array becomes a wrapper element with one child
        /// per item, and null entries are left out rather than written as nil elements. Both lists
        /// are sent in full on every call.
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
        /// Sends per-filter and per-domain counters as two arrays. As with UpdateProductInfo, null
        /// entries are left out, and an empty array gives an empty wrapper element.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.pellalor.com/enterprise/UpdateStatistics", RequestNamespace="http://www.pellalor.com/enterprise", ResponseNamespace="http://www.pellalor.com/enterprise", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public CommunicationResultInfo UpdateStatistics(InstallationInfo installation, [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)] FilterStatisticsInfo[] statistics, [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)] DomainStatistics[] domainStatistics) {
            object[] results = this.Invoke("UpdateStatistics", new object[] {
                        installation,
                        statistics,
                        domainStatistics});
            return ((CommunicationResultInfo)(results[0]));
        }
        
        /// <summary>
        /// The three request arguments must match those of UpdateStatistics in number and order.
        /// </summary>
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
        /// Passes the new key as a string and productKeyType as an int, neither checked here. The
        /// reply uses the SignInResultInfo shape, so product keys come back the same way as from
        /// SignIn.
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
        /// Sends resellerEmail unchanged alongside the installation. The reverse call,
        /// UnAssignReseller, takes only the installation, and both return SignInResultInfo.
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
        /// Takes the same two arguments as Register under its own operation name and returns only a
        /// CommunicationResultInfo.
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
        /// The ID and password strings are sent exactly as passed, with no transformation in this
        /// method. toolbarType goes on the wire as an unsigned byte (0 to 255).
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
        
        public System.IAsyncResult BeginCreateToolbarUser(string encryptedClientID, string encryptedPwd, byte toolbarType, InstallationInfo installation, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("CreateToolbarUser", new object[] {
                        encryptedClientID,
                        encryptedPwd,
                        toolbarType,
                        installation}, callback, asyncState);
        }
        
        /// <summary>
        /// Unboxes an int from results[0], so a null first result throws NullReferenceException
        /// instead of yielding zero.
        /// </summary>
        public int EndCreateToolbarUser(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <summary>
        /// Adds isActive to the CreateToolbarUser arguments, placed before installation. The
        /// service's bool reply is returned as is.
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
        /// Takes no arguments, so an empty object array is passed and the request wrapper has no
        /// children. The length and content of the returned string array come entirely from the
        /// server.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.pellalor.com/enterprise/GetPublicKey", RequestNamespace="http://www.pellalor.com/enterprise", ResponseNamespace="http://www.pellalor.com/enterprise", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] GetPublicKey() {
            object[] results = this.Invoke("GetPublicKey", new object[0]);
            return ((string[])(results[0]));
        }
        
        public System.IAsyncResult BeginGetPublicKey(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetPublicKey", new object[0], callback, asyncState);
        }
        
        public string[] EndGetPublicKey(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        /// <summary>
        /// The return attribute marks the reply's array items as non-nullable. The whole request
        /// travels as one UpdateRequestInfo, which nests its own InstallationInfo.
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
        /// zipFile is written as base64 text in the body, so the request grows by about a third: a
        /// 3,000-byte array becomes 4,000 characters. ID and finished go through unchanged.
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
        /// Adds an md5 byte array, also base64-encoded, between zipFile and finished. For example,
        /// a 16-byte array becomes 24 characters including padding.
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
        /// A void operation, so the result array from Invoke is ignored, but a fault from the
        /// server still throws.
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
        /// Must still be called, both to finish the request and to see any exception, even though
        /// nothing is returned.
        /// </summary>
        public void EndCancelMiniDumpReceive(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
    }
    
    /// <summary>
    /// XmlSerializer writes these public fields as elements in declaration order, so reordering
    /// them changes the element order on the wire. The int and bool fields are always written,
    /// while a null string field is left out.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pellalor.com/enterprise")]
    public class InstallationInfo {
        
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
    /// Filled only by deserializing GetUpdateInfo replies. A field with no matching element keeps
    /// its default: null for strings and false for AutoUpdate.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pellalor.com/enterprise")]
    public class UpdateResponseInfo {
        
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
    /// Carries an InstallationInfo inside it rather than as a separate argument. UserLanguageLCID
    /// is a Windows locale identifier held as an int.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pellalor.com/enterprise")]
    public class UpdateRequestInfo {
        
        public InstallationInfo Installation;
        
        public ProductTypeEnum ProductType;
        
        public string ProductVersion;
        
        public int UserLanguageLCID;
        
        public string FrameworkVersion;
    }
    
    /// <summary>
    /// The counters are long, so totals above the int limit of 2,147,483,647 still fit. Its user
    /// fields run UserBlocked, UserUnBlocked, UserIgnored, while FilterStatisticsInfo orders them
    /// UserBlocked, UserIgnored, UserUnBlocked, and each class keeps its own element order.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pellalor.com/enterprise")]
    public class DomainStatistics {
        
        public string Domain;
        
        public long Processed;
        
        public long Blocked;
        
        public long Ignored;
        
        public long UserBlocked;
        
        public long UserUnBlocked;
        
        public long UserIgnored;
    }
    
    /// <summary>
    /// FilterGUID is a plain string, so no GUID format is checked before sending.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pellalor.com/enterprise")]
    public class FilterStatisticsInfo {
        
        public string FilterGUID;
        
        public long Processed;
        
        public long Blocked;
        
        public long Ignored;
        
        public long UserBlocked;
        
        public long UserIgnored;
        
        public long UserUnBlocked;
    }
    
    /// <summary>
    /// Name and version pairs, both strings, sent as the dependencies array of UpdateProductInfo.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pellalor.com/enterprise")]
    public class DependencyInfo {
        
        public string Name;
        
        public string Version;
    }
    
    /// <summary>
    /// Date is written as an xs:dateTime value. IsAssembly and Date are value types, so they are
    /// always present even when unset, in which case Date is DateTime.MinValue.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pellalor.com/enterprise")]
    public class ModuleInfo {
        
        public string Filename;
        
        public bool IsAssembly;
        
        public string Version;
        
        public System.DateTime Date;
    }
    
    /// <summary>
    /// Received inside SignInResultInfo.Partner, and left null when the reply has no such element.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pellalor.com/enterprise")]
    public class PartnerInfo {
        
        public string PartnerID;
        
        public string Company;
        
        public string Contact;
        
        public string Email;
    }
    
    /// <summary>
    /// Each entry pairs a key string with its ProductKeyData string, both passed through as text.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pellalor.com/enterprise")]
    public class ProductKeyInfo {
        
        public string ProductKey;
        
        public string ProductKeyData;
    }
    
    /// <summary>
    /// ProductKeys items are non-nullable, so the array holds only entries that were present.
    /// Results nests the same CommunicationResultInfo that other operations return directly.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pellalor.com/enterprise")]
    public class SignInResultInfo {
        
        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public ProductKeyInfo[] ProductKeys;
        
        public CommunicationResultInfo Results;
        
        public PartnerInfo Partner;
        
        public string CustomerID;
    }
    
    /// <summary>
    /// Code, Message and Verification are kept exactly as the server sent them, and no code value
    /// is interpreted here.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pellalor.com/enterprise")]
    public class CommunicationResultInfo {
        
        public int Code;
        
        public string Message;
        
        public string Verification;
    }
    
    /// <summary>
    /// Company, contact and email strings sent with both Register and UpdateRegistrationDetails.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pellalor.com/enterprise")]
    public class RegistrationInfo {
        
        public string Company;
        
        public string Contact;
        
        public string Email;
    }
}
