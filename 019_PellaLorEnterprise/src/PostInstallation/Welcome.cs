/*
 * Shows the first page of the post-installation wizard: a welcome header, an explanatory line and
 * three pictures loaded from embedded resources. The constructor passes the shared string
 * dictionary to the base control, builds the designer layout, registers one tab with one sub-page,
 * selects both at index 0, and then fills the labels with localized text.
 */
using System;
using System.Collections.Specialized;
using System.Reflection;
using System.Drawing;

using System.ComponentModel;
using System.Windows.Forms;

using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.Resources;
using PellaLor.Enterprise.PostInstallation.SFConnect;
using static PellaLor.Enterprise.Configuration;

namespace PellaLor.Enterprise.PostInstallation
{
	public class Welcome : BaseControl
	{
		private System.Windows.Forms.PictureBox _picNetConnected;
		private System.Windows.Forms.PictureBox _picMSCertified;
		private System.Windows.Forms.PictureBox _picPellaLor;
		private System.Windows.Forms.Label _lblHeader1;
		private System.Windows.Forms.Label _lblHeader2;
        
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public Welcome(ref StringDictionary sharedData) : base(ref sharedData)
		{
			// Must run first, because the image, label and position changes below act on the
			// controls it creates.
			InitializeComponent();

			_picPellaLor.Image = 
				(Image) PellaLor.Enterprise.Resources.ResourceExtractor.LoadBitmap("PellaLor.Enterprise.Resources.PostInstallation.PellaLor.bmp");
			_picMSCertified.Image = (Image) PellaLor.Enterprise.Resources.ResourceExtractor.LoadBitmap("PellaLor.Enterprise.Resources.PostInstallation.mscertified.jpg");
			_picNetConnected.Image = (Image) PellaLor.Enterprise.Resources.ResourceExtractor.LoadBitmap("PellaLor.Enterprise.Resources.PostInstallation.msnetconnected.gif");

			// The same localized text becomes the control name, the tab added below and that tab's
			// only sub-page.
			Name = Name = TextResourceHelper.GetTextResource("SEM-PI-Welcome",10,"Welcome");
			AddTab(Name);
			AddSubPage(Name, TextResourceHelper.GetTextResource("SEM-PI-Welcome", 10, "Welcome"));
			SetSelected(0);
			SetSubPage(0);

			// Without tabs, every child control moves up 30 pixels to fill the space; for example,
			// _lblHeader1 moves from Y 56 to Y 26.
			if (!UseTabs)
			{
				foreach (System.Windows.Forms.Control ctrl in Controls)
				{
					Point pnt = ctrl.Location;
					pnt.Y -= 30;
					ctrl.Location = pnt;
				}
			}

			// Each lookup passes a section key, an index and English text that matches the
			// designer default.
			_lblHeader1.Text = TextResourceHelper.GetTextResource("SEM-PI-Welcome", 10, "Welcome");
			_lblHeader2.Text = TextResourceHelper.GetTextResource("SEM-PI-Welcome", 11, "Before you can use PellaLor you need to go through a few steps to complete the installation");
            HeaderLabel = TextResourceHelper.GetTextResource("SEM-PI-Welcome", 12,"PellaLor Exchange Module");


		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this._lblHeader1 = new System.Windows.Forms.Label();
			this._lblHeader2 = new System.Windows.Forms.Label();
			this._picNetConnected = new System.Windows.Forms.PictureBox();
			this._picMSCertified = new System.Windows.Forms.PictureBox();
			this._picPellaLor = new System.Windows.Forms.PictureBox();
			this.SuspendLayout();
			// 
			// _lblHeader1
			// 
			this._lblHeader1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this._lblHeader1.Location = new System.Drawing.Point(24, 56);
			this._lblHeader1.Name = "_lblHeader1";
			this._lblHeader1.TabIndex = 0;
			this._lblHeader1.Text = "Welcome";
			// 
			// _lblHeader2
			// 
			this._lblHeader2.Location = new System.Drawing.Point(24, 88);
			this._lblHeader2.Name = "_lblHeader2";
			this._lblHeader2.Size = new System.Drawing.Size(416, 56);
			this._lblHeader2.TabIndex = 1;
			this._lblHeader2.Text = "Before you can use PellaLor you need to go through a few steps to complete the" +
				" installation";
			// 
			// _picNetConnected
			// 
			this._picNetConnected.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this._picNetConnected.Location = new System.Drawing.Point(368, 168);
			this._picNetConnected.Name = "_picNetConnected";
			this._picNetConnected.Size = new System.Drawing.Size(94, 84);
			this._picNetConnected.TabIndex = 2;
			this._picNetConnected.TabStop = false;
			// 
			// _picMSCertified
			// 
			this._picMSCertified.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this._picMSCertified.Location = new System.Drawing.Point(344, 288);
			this._picMSCertified.Name = "_picMSCertified";
			this._picMSCertified.Size = new System.Drawing.Size(120, 55);
			this._picMSCertified.TabIndex = 3;
			this._picMSCertified.TabStop = false;
			// 
			// _picPellaLor
			// 
			this._picPellaLor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this._picPellaLor.Location = new System.Drawing.Point(24, 262);
			this._picPellaLor.Name = "_picPellaLor";
			this._picPellaLor.Size = new System.Drawing.Size(260, 81);
			this._picPellaLor.TabIndex = 4;
			this._picPellaLor.TabStop = false;
			// 
			// Welcome
			// 
			this.Controls.Add(this._picPellaLor);
			this.Controls.Add(this._picMSCertified);
			this.Controls.Add(this._picNetConnected);
			this.Controls.Add(this._lblHeader2);
			this.Controls.Add(this._lblHeader1);
			this.ForeColor = System.Drawing.SystemColors.ControlText;
			this.Name = "Welcome";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
