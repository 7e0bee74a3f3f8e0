namespace PellaLor.Enterprise.PostInstallation.SFConnect {
    
    
    /// <summary>The outcome of an asynchronous UnAssignConsultant call of the registration service's client, which its handler gets.</summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class UnAssignConsultantCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal UnAssignConsultantCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
    }
}
