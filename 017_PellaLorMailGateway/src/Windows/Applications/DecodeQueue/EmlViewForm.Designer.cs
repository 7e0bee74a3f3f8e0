namespace PellaLor.MailGateway.Windows.Applications.DecodeQueue
{
    partial class EmlViewForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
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
            this._txtEML = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // _txtEML
            // 
            this._txtEML.Dock = System.Windows.Forms.DockStyle.Fill;
            this._txtEML.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._txtEML.Location = new System.Drawing.Point(0, 0);
            this._txtEML.Name = "_txtEML";
            this._txtEML.ReadOnly = true;
            this._txtEML.Size = new System.Drawing.Size(721, 439);
            this._txtEML.TabIndex = 0;
            this._txtEML.Text = "";
            // 
            // EmlViewForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(721, 439);
            this.Controls.Add(this._txtEML);
            this.Name = "EmlViewForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "EML view";
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.RichTextBox _txtEML;
    }
}
