/*
 * Plugin page that takes an unlock code and asks the server to unblock a forcefully blocked
 * installation. CreateChildControls builds a tall text box and a button. On click, the trimmed
 * code is sent through the remoting handle. If the server accepts it, the service is restarted and
 * polled until it runs and answers an administration test or two minutes pass; then the cache is
 * cleared. A message box reports the outcome either way. The GUID and names identify the module to
 * the plugin framework.
 */
using System;
using System.ServiceProcess;
using System.Threading;

using System.Web.UI;
using System.Web.UI.WebControls;

using PellaLor.Common;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Resources;

using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Administration;


namespace PellaLor.SMTP.Administration.Controls
{
    /// <summary>
    /// PellaLor Mail Gateway blocked message unblocker plugin control
    /// </summary>
    public sealed class SMTPSolutionBlockedUnblockerPluginPageControl : PluginPageControl
    {
        #region Private variable declarations
        private ExTextBox _txtUnlockCode;
        private ExImageButton _btnUnblock;
        #endregion

        #region Properties
        /// <summary>
        /// Gets a value indicating whether the module requires authentication.
        /// </summary>
        /// <value><c>true</c> if the module requires authentication; otherwise, <c>false</c>.</value>
        public override bool RequiresAuthentication
        {
            get
            {
                // Declares that this module has no login requirement.
                return false;
            }
        }

        /// <summary>
        /// Gets the description of the module.
        /// </summary>
        /// <value>Description of control module.</value>
        public override string ModuleDescription
        {
            get
            {
                return "Unblocks forcefully blocked solutions";
            }
        }

        /// <summary>
        /// Gets the full name of the module.
        /// </summary>
        /// <value>The full name of the module.</value>
        public override string ModuleFullName
        {
            get
            {
                return "Blocked solutions unblocker";
            }
        }

        /// <summary>
        /// Gets the module GUID.
        /// </summary>
        /// <value>The module GUID of module.</value>
        public override Guid ModuleGUID
        {
            get
            {
                // Builds a new Guid on each read, but always from the same literal, so the module
                // identity never changes.
                return new Guid("{EB7689BB-3D0B-4F19-95E7-9FA105B8DB71}");
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="SMTPSolutionBlockedUnblockerPluginPageControl"/> class.
        /// </summary>
        public SMTPSolutionBlockedUnblockerPluginPageControl()
        {
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Sets the control administration status.
        /// </summary>
        /// <param name="administrationAllowed">if set to <c>true</c> [administration is allowed].</param>
        protected override void SetControlAdministrationStatusCallback(bool administrationAllowed)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Initializes the plugin page control.
        /// </summary>
        protected override void InitializePluginPageControl()
        {
        }
        #endregion

        #region Child controls
        /// <summary>
        /// Creates child controls.
        /// </summary>
        protected override void CreateChildControls()
        {
            // The base children are created first, and this control's own controls are appended
            // after them.
            base.CreateChildControls();

            _txtUnlockCode = new ExTextBox();
            _txtUnlockCode.ID = "_txtUnlockCode";
            _txtUnlockCode.WaterMarkText = "Please enter the unlock code provided by PellaLor";
            _txtUnlockCode.Width = Unit.Pixel(300);
            // Multi-line sized box for the unlock code text.
            _txtUnlockCode.Height = Unit.Pixel(200);
            
            _btnUnblock = new ExImageButton();
            _btnUnblock.ID = "_btnUnblock";
            _btnUnblock.Text = "Unblock solution";
            _btnUnblock.Click += new EventHandler(_btnUnblock_Click);

            // The heading text is built from the ModuleFullName and ModuleDescription properties.
            this.Controls.Add(new LiteralControl(ModuleFullName + "<br/><br/>" + ModuleDescription + "<br/><br/>" + "Please enter the unlock code provided by PellaLor:" + "<br/><br/>"));
            this.Controls.Add(_txtUnlockCode);
            this.Controls.Add(new LiteralControl("<br/>"));
            this.Controls.Add(_btnUnblock);
        }
        #endregion

        private void _btnUnblock_Click(object sender, EventArgs e)
        {
            string message;

            // Returns whether the server accepted the trimmed code; only true leads to the
            // restart.
            bool unblockTriggered = (ServerInteraction.RemotingHandle as IAdminInteraction).UnblockForcefullyBlockedInstallation(_txtUnlockCode.Text.Trim());

            if (unblockTriggered)
            {
                
                SMTPAdministrationFactory.Current.RestartService();

                // Gives the restart two seconds before the first status check.
                Thread.Sleep(2000);
                bool keepOnTrying = true;
                // The deadline is measured in UTC from after the pause, so polling stops about two
                // minutes later even if the service never comes back.
                DateTime restartDeadline = DateTime.UtcNow.AddMinutes(2);

                // Any exception from reading the service status ends polling silently, and success
                // is still reported below.
                try
                {
                    // Each round reads the status. When the service is Running, only a successful
                    // connection test ends the loop; otherwise the round waits 500ms. That allows
                    // roughly 240 rounds before the deadline.
                    do
                    {            
                        ServiceControllerStatus serviceStatus = ServiceControllerStatus.Stopped;        
                        // A new controller is created and disposed each round, so Status is read
                        // fresh every time.
                        using (ServiceController sfsmtpController = new ServiceController("SFSMTP"))
                        {
                            serviceStatus = sfsmtpController.Status;            
                        }

                        if (serviceStatus == ServiceControllerStatus.Running)
                        {
                            try
                            {
                                SMTPAdministrationFactory.Current.TestAdministrationConnection();
                                keepOnTrying = false;
                            }
                            catch (Exception) { }
                        }

                        if (keepOnTrying)
                        {  
                            Thread.Sleep(500);
                        }
                    }
                    while (keepOnTrying && DateTime.UtcNow < restartDeadline);
                }
                catch (Exception) { }
                
                // The cache is cleared after the wait, whether the loop ended by a successful test
                // or by the deadline.
                CacheManager.ClearCache();
                // This message does not depend on whether the service answered within the
                // deadline.
                message = "Solution has been unblocked successfully";
            }
            else
            {
                message = "Failed to unblock solution - please verify that the code is valid";
            }

            // The result box is created during the click postback and added to this control's
            // children so that it renders in the response.
            ModalDialogMessageBox mdm = new ModalDialogMessageBox();
            mdm.Title = "Result";
            mdm.Message = message;
            mdm.ButtonType = ModalDialogMessageBox.ButtonTypeEnum.OkButton;
            this.Controls.Add(mdm);
        }
    }
}
