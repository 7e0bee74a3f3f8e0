/*
 * Lays out the flag picture box and language checkbox, hooks the checkbox click to its handler,
 * and on disposal frees the flag bitmap loaded by the LCID setter before the designer components.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using PellaLor.Common.Resources;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.IO;

namespace PellaLor.Common.Policy.Filter.Language.Toolbar.Outlook
{
    partial class UICheckboxFlag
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
            // The bitmap is freed even when disposing is false, and the picture box reference is
            // cleared so it doesn't keep a disposed image.
            if (this._image != null)
            {
                this._image.Dispose();
                this._image = null;
                this._picFlag.Image = null;
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._picFlag = new System.Windows.Forms.PictureBox();
            this._chkFlag = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this._picFlag)).BeginInit();
            this.SuspendLayout();
            // 
            // _picFlag
            // 
            this._picFlag.Location = new System.Drawing.Point(5, 5);
            this._picFlag.Name = "_picFlag";
            this._picFlag.Size = new System.Drawing.Size(18, 12);
            this._picFlag.TabIndex = 0;
            this._picFlag.TabStop = false;
            // 
            // _chkFlag
            // 
            this._chkFlag.AutoSize = true;
            this._chkFlag.Location = new System.Drawing.Point(29, 3);
            this._chkFlag.Name = "_chkFlag";
            this._chkFlag.Size = new System.Drawing.Size(74, 17);
            this._chkFlag.TabIndex = 1;
            this._chkFlag.Text = "Language";
            this._chkFlag.UseVisualStyleBackColor = true;
            this._chkFlag.Click += new System.EventHandler(this._chkFlag_Click);
            // 
            // UICheckboxFlag
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._chkFlag);
            this.Controls.Add(this._picFlag);
            this.Name = "UICheckboxFlag";
            this.Size = new System.Drawing.Size(225, 26);
            ((System.ComponentModel.ISupportInitialize)(this._picFlag)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// Shows the flag bitmap that the LCID setter swaps in.
        /// </summary>
        private System.Windows.Forms.PictureBox _picFlag;
        /// <summary>
        /// Its text becomes the translated language name, and each click marks the parent's data as
        /// changed.
        /// </summary>
        private System.Windows.Forms.CheckBox _chkFlag;
    }
}
