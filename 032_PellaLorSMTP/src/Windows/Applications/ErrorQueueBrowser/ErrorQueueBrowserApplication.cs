/*
 * Provides a Windows Forms window that acts as a utility application entry point. Execute enables
 * visual styles, runs the message loop on this form until it closes and then returns 0. The form
 * sets only its size, icon and title and holds no child controls. LanguageID, ShowSplashScreen and
 * Started are plain stored values that this class does not read itself.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections;
using System.Net.Mail;

using PellaLor.Common.Resources.Text;
using Microsoft.Win32;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net.Mail;

namespace PellaLor.SMTP.Windows.Applications.ErrorQueueBrowser
{
    public class ErrorQueueBrowserApplication : Form, PellaLor.Common.Windows.IApplicationEntryPoint
    {
        private const string APPLICATION_NAME = "ErrorQueueBrowser";

        private System.ComponentModel.IContainer components;
        private Int32 _languageID;
        private bool _isStarted;
        private Boolean _showSplashScreen;
        /// <summary>
        /// Disposes the components container when called from Dispose, then lets the Form base
        /// release the window.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ErrorQueueBrowserApplication));

            this.SuspendLayout();
            // 
            // ErrorQueueBrowserApplication
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(662, 508);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ErrorQueueBrowserApplication";
            this.Text = "Error Queue Browser";
            this.ResumeLayout(false);
        }

        public ErrorQueueBrowserApplication()
        {
            // Default language ID, replaceable through LanguageID.
            this._languageID = 2057;
            InitializeComponent();
        }

        #region Public properties

        public Boolean ShowSplashScreen
        {
            get
            {
                return this._showSplashScreen;
            }
            set
            {
                this._showSplashScreen = value;
            }
        }

        public PellaLor.Common.Windows.ApplicationTypeEnum ApplicationType
        {
            get
            {
                return PellaLor.Common.Windows.ApplicationTypeEnum.Utility;
            }
        }

        public Int32 LanguageID
        {
            get
            {
                return this._languageID;
            }
            set
            {
                this._languageID = value;
            }
        }

        public String ApplicationName
        {
            get
            {
                return APPLICATION_NAME;
            }
        }

        public Int32 Execute(String[] args)
        {
            Application.EnableVisualStyles();
            // Processes pending window messages before Run starts the loop.
            Application.DoEvents();
            // Blocks until the form closes, so the return below runs only afterwards and always
            // yields 0.
            Application.Run(this);

            return 0;
        }

        public bool Started
        {
            get { return _isStarted; }
            set { _isStarted = value; }
        }
        #endregion
    }
}
