/*
 * Shows a dialog that names a database type, gives its description and states that this type needs
 * no configuration. The caller supplies both texts, and the OK button closes the form.
 */
using System.ComponentModel;
using System.Windows.Forms;
using PellaLor.Common.Windows.Controls;

namespace PellaLor.Common.Windows.Applications.DatabaseConversion
{
    /// <summary>
    /// Informing that the database doesn't need any configuration
    /// </summary>
    public class NoDatabaseConfigurationForm : Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;
        private Label _lblDatabaseTypeDescription;
        private Label _lblDatabaseTypeName;
        private GlassButton _btnOk;
        private Label _lblNoConfiguration;

        public NoDatabaseConfigurationForm(string databaseTypeName, string databaseTypeDescription)
        {
            // Must run first, because it creates the labels that the next two lines fill in.
            InitializeComponent();

            this._lblDatabaseTypeName.Text = databaseTypeName;
            this._lblDatabaseTypeDescription.Text = databaseTypeDescription;
        }

        private void _btnOk_Click(object sender, System.EventArgs e)
        {
            // If the form was opened with ShowDialog, closing it also returns control to the
            // caller.
            this.Close();
        }

        protected override void Dispose( bool disposing )
        {
            if (disposing)
            {
                // InitializeComponent here never assigns components, so it stays null and this
                // check prevents a call on null.
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NoDatabaseConfigurationForm));
            this._lblDatabaseTypeDescription = new System.Windows.Forms.Label();
            this._lblDatabaseTypeName = new System.Windows.Forms.Label();
            this._btnOk = new PellaLor.Common.Windows.Controls.GlassButton();
            this._lblNoConfiguration = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // _lblDatabaseTypeDescription
            // 
            this._lblDatabaseTypeDescription.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
            this._lblDatabaseTypeDescription.Location = new System.Drawing.Point(15, 26);
            this._lblDatabaseTypeDescription.Name = "_lblDatabaseTypeDescription";
            this._lblDatabaseTypeDescription.Size = new System.Drawing.Size(507, 59);
            this._lblDatabaseTypeDescription.TabIndex = 3;
            this._lblDatabaseTypeDescription.Text = "Database type description";
            // 
            // _lblDatabaseTypeName
            // 
            this._lblDatabaseTypeName.AutoSize = true;
            this._lblDatabaseTypeName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this._lblDatabaseTypeName.Location = new System.Drawing.Point(12, 9);
            this._lblDatabaseTypeName.Name = "_lblDatabaseTypeName";
            this._lblDatabaseTypeName.Size = new System.Drawing.Size(138, 15);
            this._lblDatabaseTypeName.TabIndex = 2;
            this._lblDatabaseTypeName.Text = "Database type name";
            // 
            // _btnOk
            // 
            this._btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._btnOk.Location = new System.Drawing.Point(436, 136);
            this._btnOk.Name = "_btnOk";
            this._btnOk.Size = new System.Drawing.Size(86, 25);
            this._btnOk.TabIndex = 4;
            this._btnOk.Text = "Ok";
            this._btnOk.Click += new System.EventHandler(this._btnOk_Click);
            // 
            // _lblNoConfiguration
            // 
            this._lblNoConfiguration.AutoSize = true;
            this._lblNoConfiguration.Location = new System.Drawing.Point(18, 99);
            this._lblNoConfiguration.Name = "_lblNoConfiguration";
            this._lblNoConfiguration.Size = new System.Drawing.Size(229, 13);
            this._lblNoConfiguration.TabIndex = 5;
            this._lblNoConfiguration.Text = "This database does not need any configuration";
            // 
            // NoDatabaseConfigurationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(531, 172);
            this.Controls.Add(this._lblNoConfiguration);
            this.Controls.Add(this._btnOk);
            this.Controls.Add(this._lblDatabaseTypeDescription);
            this.Controls.Add(this._lblDatabaseTypeName);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "NoDatabaseConfigurationForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Database configuration";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
