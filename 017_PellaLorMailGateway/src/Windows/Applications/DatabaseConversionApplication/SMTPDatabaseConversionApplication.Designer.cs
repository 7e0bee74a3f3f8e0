namespace PellaLor.MailGateway.Windows.Applications.DatabaseConversionApplication
{
	partial class SMTPDatabaseConversionApplication
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SMTPDatabaseConversionApplication));
			this._uiDatabaseConversion = new PellaLor.Common.Windows.Applications.DatabaseConversion.UCDatabaseConversion();
			this._btnApply = new PellaLor.Common.Windows.Controls.GlassButton();
			this._btnCancel = new PellaLor.Common.Windows.Controls.GlassButton();
			this._btnOk = new PellaLor.Common.Windows.Controls.GlassButton();
			this.SuspendLayout();
			// 
			// _uiDatabaseConversion
			// 
			this._uiDatabaseConversion.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this._uiDatabaseConversion.Location = new System.Drawing.Point(0, 0);
			this._uiDatabaseConversion.Name = "_uiDatabaseConversion";
			this._uiDatabaseConversion.Size = new System.Drawing.Size(580, 310);
			this._uiDatabaseConversion.TabIndex = 0;
			// 
			// _btnApply
			// 
			this._btnApply.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._btnApply.Enabled = false;
			this._btnApply.Location = new System.Drawing.Point(506, 331);
			this._btnApply.Name = "_btnApply";
			this._btnApply.Size = new System.Drawing.Size(75, 23);
			this._btnApply.TabIndex = 4;
			this._btnApply.Text = "Apply";
			this._btnApply.Click += new System.EventHandler(this._btnApply_Click);
			// 
			// _btnCancel
			// 
			this._btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._btnCancel.Location = new System.Drawing.Point(425, 331);
			this._btnCancel.Name = "_btnCancel";
			this._btnCancel.Size = new System.Drawing.Size(75, 23);
			this._btnCancel.TabIndex = 3;
			this._btnCancel.Text = "Cancel";
			this._btnCancel.Click += new System.EventHandler(this._btnCancel_Click);
			// 
			// _btnOk
			// 
			this._btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._btnOk.Location = new System.Drawing.Point(344, 331);
			this._btnOk.Name = "_btnOk";
			this._btnOk.Size = new System.Drawing.Size(75, 23);
			this._btnOk.TabIndex = 2;
			this._btnOk.Text = "Ok";
			this._btnOk.Click += new System.EventHandler(this._btnOk_Click);
			// 
			// SMTPDatabaseConversionApplication
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(584, 362);
			this.Controls.Add(this._btnApply);
			this.Controls.Add(this._btnCancel);
			this.Controls.Add(this._btnOk);
			this.Controls.Add(this._uiDatabaseConversion);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "SMTPDatabaseConversionApplication";
			this.Text = "Database configuration";
			this.ResumeLayout(false);

		}

		#endregion

		private PellaLor.Common.Windows.Applications.DatabaseConversion.UCDatabaseConversion _uiDatabaseConversion;
		private PellaLor.Common.Windows.Controls.GlassButton _btnApply;
		private PellaLor.Common.Windows.Controls.GlassButton _btnCancel;
		private PellaLor.Common.Windows.Controls.GlassButton _btnOk;
	}
}
