namespace PellaLor.Enterprise.Diagnostics.WebS.ErrHandler {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ErrHandlerSoap", Namespace="http://www.pellalor.com/enterprise/debug/")]
    public class ErrHandler : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback PublishMessageOperationCompleted;
        
        private System.Threading.SendOrPostCallback PublishExceptionOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        /// <remarks/>
        public ErrHandler() {
            this.Url = "http://errors.example/enterprise/debug/errHandler.asmx";
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public event PublishMessageCompletedEventHandler PublishMessageCompleted;
        
        /// <remarks/>
        public event PublishExceptionCompletedEventHandler PublishExceptionCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.pellalor.com/enterprise/debug/PublishMessage", RequestNamespace="http://www.pellalor.com/enterprise/debug/", ResponseNamespace="http://www.pellalor.com/enterprise/debug/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void PublishMessage(string s) {
            this.Invoke("PublishMessage", new object[] {
                        s});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginPublishMessage(string s, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("PublishMessage", new object[] {
                        s}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndPublishMessage(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void PublishMessageAsync(string s) {
            this.PublishMessageAsync(s, null);
        }
        
        /// <remarks/>
        public void PublishMessageAsync(string s, object userState) {
            if ((this.PublishMessageOperationCompleted == null)) {
                this.PublishMessageOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPublishMessageOperationCompleted);
            }
            this.InvokeAsync("PublishMessage", new object[] {
                        s}, this.PublishMessageOperationCompleted, userState);
        }
        
        private void OnPublishMessageOperationCompleted(object arg) {
            if ((this.PublishMessageCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.PublishMessageCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.pellalor.com/enterprise/debug/PublishException", RequestNamespace="http://www.pellalor.com/enterprise/debug/", ResponseNamespace="http://www.pellalor.com/enterprise/debug/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void PublishException(System.Xml.XmlNode exception) {
            this.Invoke("PublishException", new object[] {
                        exception});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginPublishException(System.Xml.XmlNode exception, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("PublishException", new object[] {
                        exception}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndPublishException(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void PublishExceptionAsync(System.Xml.XmlNode exception) {
            this.PublishExceptionAsync(exception, null);
        }
        
        /// <remarks/>
        public void PublishExceptionAsync(System.Xml.XmlNode exception, object userState) {
            if ((this.PublishExceptionOperationCompleted == null)) {
                this.PublishExceptionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPublishExceptionOperationCompleted);
            }
            this.InvokeAsync("PublishException", new object[] {
                        exception}, this.PublishExceptionOperationCompleted, userState);
        }
        
        private void OnPublishExceptionOperationCompleted(object arg) {
            if ((this.PublishExceptionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.PublishExceptionCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
}
