namespace PellaLor.Exchange.Administration {
    public partial class HelpDiagnostics {
        protected global::PellaLor.Common.Web.Controls.ContentContainer SFContainer;
        protected global::PellaLor.Common.Web.Controls.Content MasterContent;
        protected global::PellaLor.Enterprise.Administration.Controls.ContentTitleControl _ctrlContentTitle;
        protected global::PellaLor.Common.Web.Controls.TabCtrl _tabCtrl;
        protected global::PellaLor.Enterprise.Administration.Controls.AutocompleteUsergroupSelector _autocompleteUsergroupSelector;
        protected global::System.Web.UI.Control _plcTestSpamMail;
        protected global::System.Web.UI.LiteralControl _litTestSpamMailDescription;
        protected global::PellaLor.Enterprise.Administration.Controls.MailboxSearchControl _ctrlTestSpamMailSearchMailbox;
        protected global::System.Web.UI.WebControls.TextBox _txtTestSpamMailAddress;
        protected global::PellaLor.Common.Web.Controls.ExImageButton _btnTestSpamMailChooseExistingUser;
        protected global::PellaLor.Common.Web.Controls.ExImageButton _btnTestSpamMailSendTestSpam;
        protected global::PellaLor.Enterprise.Administration.Controls.ModalDialog.ModalDialogChooseMailbox _dlgTestSpamMailChooseMailbox;
        protected global::PellaLor.Common.Web.Controls.ModalDialogMessageBox _dlgSendTestSpamMessage;
        protected global::System.Web.UI.Control _plcExchangeDiagnostics;
        protected global::PellaLor.Common.Web.Controls.TabCtrl _tabCtrlExchangeDiagnostics;
        protected global::System.Web.UI.Control _plcExchangeDiagnosticsVersionInfo;
        protected global::System.Web.UI.WebControls.Label _lblPlatformTypeHeader;
        protected global::System.Web.UI.LiteralControl _litExchangeServerTypeNameHeader;
        protected global::System.Web.UI.LiteralControl _litExchangeServerTypeName;
        protected global::System.Web.UI.LiteralControl _litExchangeServerTypeVersionHeader;
        protected global::System.Web.UI.LiteralControl _litExchangeServerTypeVersion;
        protected global::System.Web.UI.LiteralControl _litExchangeServerTypeReleaseDateHeader;
        protected global::System.Web.UI.LiteralControl _litExchangeServerTypeReleaseDate;
        protected global::System.Web.UI.WebControls.Label _lblRecommendedActionsHeader;
        protected global::System.Web.UI.LiteralControl _litRecommendedActions;
        protected global::PellaLor.Common.Web.Controls.TogglePanelsCtrl _pnlExchangeRecommendedActions;
        protected global::System.Web.UI.WebControls.Label _lblExchangeReleaseHistory;
        protected global::PellaLor.Common.Web.Controls.TabCtrl _tabCtrlExchangeDiagnosticsVersionInfoReleaseHistory;
        protected global::System.Web.UI.LiteralControl _litExchangeVersionsSimple;
        protected global::PellaLor.Common.Web.Controls.TogglePanelsCtrl _pnlExchangeVersions;
        protected global::System.Web.UI.Control _plcWindowsUpdate;
        protected global::System.Web.UI.WebControls.Label _lblWindowsUpdate;
        protected global::PellaLor.Common.Web.Controls.TogglePanelsCtrl _ctrlWindowsUpdateEntries;
        protected global::System.Web.UI.LiteralControl _litWindowsUpdateNoEntries;
    }
}
