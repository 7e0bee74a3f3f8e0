/*
 * Windows form that drives a database conversion. The embedded conversion control does the work.
 * The form only enables Apply after a configuration change, and it closes or disables Apply
 * depending on whether the conversion succeeded.
 */
using System;

using PellaLor.Common;
using PellaLor.Common.Windows;
using PellaLor.Common.Windows.Controls;
using PellaLor.Common.Windows.Applications.DatabaseConversion;

namespace PellaLor.MailGateway.Windows.Applications.DatabaseConversionApplication
{
	public partial class SMTPDatabaseConversionApplication : WindowsApplicationEntryPoint
	{
		private const string APPLICATION_NAME = "DatabaseConversion";

		#region Contructors
        /// <summary>
		/// This method is used to initialize a new instance of the <see cref="SMTPDatabaseConversionApplication"/> class.
		/// </summary>
		public SMTPDatabaseConversionApplication()
			: base(APPLICATION_NAME, ApplicationTypeEnum.ConfigurationApplication)
		{
            // The serialization and conversion bootstrappers are added before InitializeComponent
            // creates the conversion control.
            InitializeApplication();
            InitializeComponent();

			_uiDatabaseConversion.ConfigurationChanged += new EventHandler(_uiDatabaseConversion_ConfigurationChanged);
        }
		#endregion

        protected override string GetApplicationName()
        {
            return APPLICATION_NAME;
        }

		#region Methods
        private void InitializeApplication()
        {
            using (Bootstrapper bootstrapper = new Bootstrapper())
            {
                bootstrapper.AddBoostrapper(new SerializationBoostrapper(Configuration.AssemblyPath));
                bootstrapper.AddBoostrapper(new SMTPDatabaseConversionBootstrapper());
            }
        }
		#endregion

		#region Events
		private void _uiDatabaseConversion_ConfigurationChanged(object sender, EventArgs e)
		{
			_btnApply.Enabled = true;
		}

		private void _btnOk_Click(object sender, EventArgs e)
		{
		    // The form closes only when the conversion reports success. On failure it stays open
		    // with the current settings.
		    if (_uiDatabaseConversion.PerformConversion())
            {
                this.Close();
            }
		}

		private void _btnCancel_Click(object sender, EventArgs e)
		{
			// Closes without running a conversion, even if Apply is still enabled.
			this.Close();
		}

		private void _btnApply_Click(object sender, EventArgs e)
		{
		    if (_uiDatabaseConversion.PerformConversion())
            {
                // Apply is disabled after a successful conversion and is enabled again by the next
                // ConfigurationChanged event.
                _btnApply.Enabled = false;
            }
		}
		#endregion
	}
}
