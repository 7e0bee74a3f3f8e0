/*
 * Modal dialog that edits the webserver's default IP access policy and its list of exception
 * addresses, both held by a WebserverConfigurationFileSectionFacade. The internal ShowDialog
 * overload localizes the captions, copies the facade's access type into the two radio buttons and
 * its addresses into the list box as strings, then shows the form. Add and Remove change only the
 * list box. Nothing reaches the facade until OK writes the radio choice and replaces the facade's
 * address list by parsing every list entry back into an IPAddress. Cancel closes without touching
 * the facade.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Windows.Forms;

using PellaLor.Common.Webserver.Resources.Text;
using PellaLor.Common.Windows.Controls;

namespace PellaLor.Common.Webserver.Windows.Applications.Configuration
{
	/// <summary>
	/// Summary description for WebserverConfigurationSecurityGrantDenyForm.
	/// </summary>
	public class WebserverConfigurationSecurityGrantDenyForm : System.Windows.Forms.Form
	{
		#region Fields

		/// <summary>
		/// Must be set through the ShowDialog overload before OK is clicked, because the OK handler
		/// writes through it.
		/// </summary>
		private WebserverConfigurationFileSectionFacade _configFacade;
		private System.ComponentModel.IContainer components;
		private GlassButton _btnOk;
		private GlassButton _btnCancel;
		private XPPanel _pnlMain;
		private OutlookGroupBox _grpIPAddresses;
		private GlassButton _btnRemove;
		private GlassButton _btnAddIPAddress;
		private ListBox _lstIPAddresses;
		private Label _lblSecurityHeader;
		private Label _lblEnterIPAddress;
		private PictureBox _picLock;
		private PictureBox _picLockOpen;
		private Label _lblSecurityListBoxHeader;
		private RadioButton _rdbDeniedAccess;
		private RadioButton _rdbGrantedAccess;
		private Controls.IPAddressCtrl _txtIPAddress;

		#endregion

		#region Initialization

		public WebserverConfigurationSecurityGrantDenyForm()
		{
			// Required for Windows Form Designer support.
			InitializeComponent();
			// Enable multi-buffering.
			this.SetStyle(ControlStyles.UserPaint |
				ControlStyles.AllPaintingInWmPaint |
				ControlStyles.OptimizedDoubleBuffer, true); 
		}

		#endregion

		#region Language handling

		internal int LanguageID
		{
			get { return _languageID; }
			set { _languageID = value; }
		}
		/// <summary>
		/// Default used when callers leave LanguageID unset before calling ShowDialog.
		/// </summary>
		private int _languageID = 2057;

		#endregion

		#region Public methods

		/// <summary>
		/// Shows the security grant deny form in dialog mode.
		/// </summary>
		/// <param name="parent">
		/// The parent window that owns this dialog.
		/// </param>
		/// <param name="configFacade">
		/// The data.
		/// </param>
		/// <returns>
		/// The result of the dialog.
		/// </returns>
		internal DialogResult ShowDialog(
			IWin32Window parent, WebserverConfigurationFileSectionFacade configFacade)
		{
			// Text is localized on each call, so a LanguageID set after construction still
			// applies.
			InitializeTextResources();

			_configFacade = configFacade;
			// Each radio is set on its own, so a stored value outside the two enum members leaves
			// both unchecked.
			_rdbGrantedAccess.Checked =
				(_configFacade.SecurityIPAccessType ==
				SecurityIPAccessTypeEnum.DefaultGrantedAccess);
			_rdbDeniedAccess.Checked =
				(_configFacade.SecurityIPAccessType ==
				SecurityIPAccessTypeEnum.DefaultDeniedAccess);
			// Clearing first stops entries from an earlier showing of the same form instance from
			// piling up.
			_lstIPAddresses.Items.Clear();
			foreach (IPAddress ipAddress in configFacade.SecurityIPAddressList)
			{
				_lstIPAddresses.Items.Add(ipAddress.ToString());
			}
			return ShowDialog(parent);
		}

		#endregion

		#region Resource handling

		/// <summary>
		/// Captions come from WebserverConfigurationTextResources by LanguageID. OK and Cancel
		/// share one comma-separated entry, so "Ok, Cancel, Apply" yields "Ok" at index 0 and
		/// "Cancel" at index 1. An entry with fewer than two non-empty parts throws
		/// IndexOutOfRangeException.
		/// </summary>
		private void InitializeTextResources()
		{
			// Form caption
			this.Text =
				WebserverConfigurationTextResources.GetText(LanguageID, WebserverConfigurationTextResources.TextIDSecurity);
			// Panel caption
			_pnlMain.CaptionText =
				WebserverConfigurationTextResources.GetText(LanguageID, WebserverConfigurationTextResources.TextIDGrantOrDenyAccess);
			// OK Button
			_btnOk.Text =
				WebserverConfigurationTextResources.GetText(LanguageID, WebserverConfigurationTextResources.TextIDOkCancelApply)
				.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)[0].Trim();
			// Cancel Button
			_btnCancel.Text =
				WebserverConfigurationTextResources.GetText(LanguageID, WebserverConfigurationTextResources.TextIDOkCancelApply)
				.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)[1].Trim();
		}

		#endregion

		#region Event handling

		private void _btnOk_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.OK;
			// If neither radio is checked, the facade's access type keeps its previous value.
			if (_rdbGrantedAccess.Checked)
			{
				_configFacade.SecurityIPAccessType =
					SecurityIPAccessTypeEnum.DefaultGrantedAccess;
			}
			else if (_rdbDeniedAccess.Checked)
			{
				_configFacade.SecurityIPAccessType =
					SecurityIPAccessTypeEnum.DefaultDeniedAccess;
			}
			// The facade's list is replaced rather than merged, so removals made in the list box
			// take effect. IPAddress.Parse expects every entry to be a valid address string, as
			// produced by ShowDialog or accepted by the Add handler.
			_configFacade.SecurityIPAddressList.Clear();
			foreach (string ipString in _lstIPAddresses.Items)
			{
				_configFacade.SecurityIPAddressList.Add(IPAddress.Parse(ipString));
			}
			this.Close();
		}

		private void _btnCancel_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			this.Close();
		}

		private void _btnAddIPAddress_Click(object sender, EventArgs e)
		{
			// Duplicates are caught by exact string comparison, so two different spellings of one
			// address can both be added. The input is cleared only on success, leaving a rejected
			// entry in place for correction.
			string ipToAdd = _txtIPAddress.IPAddress;
			if ((Common.Net.IPConfig.IsIPAddress(ipToAdd)) &&
				!_lstIPAddresses.Items.Contains(ipToAdd))
			{
				_lstIPAddresses.Items.Add(ipToAdd);
				_txtIPAddress.Clear();
			}
		}

		private void _btnRemove_Click(object sender, EventArgs e)
		{
			// SelectedIndex is -1 when nothing is selected, in which case the click does nothing.
			if (_lstIPAddresses.SelectedIndex != -1)
			{
				_lstIPAddresses.Items.RemoveAt(_lstIPAddresses.SelectedIndex);
			}
		}

		#endregion

		#region Windows Form Designer generated code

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

		/// <summary>
		/// The panel hosts the group box and OK/Cancel, and the group box holds the radios, list,
		/// input and Add/Remove. InitializeTextResources later replaces only the form,
		/// panel-caption and OK/Cancel texts set here.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources =
				new System.ComponentModel.ComponentResourceManager(typeof(WebserverConfigurationSecurityGrantDenyForm));
			this._btnOk = new GlassButton();
			this._btnCancel = new GlassButton();
			this._pnlMain = new XPPanel();
			this._grpIPAddresses = new OutlookGroupBox(this.components);
			this._txtIPAddress = new Controls.IPAddressCtrl();
			this._lblSecurityListBoxHeader = new Label();
			this._rdbDeniedAccess = new RadioButton();
			this._rdbGrantedAccess = new RadioButton();
			this._picLockOpen = new PictureBox();
			this._picLock = new PictureBox();
			this._lblEnterIPAddress = new Label();
			this._btnRemove = new GlassButton();
			this._btnAddIPAddress = new GlassButton();
			this._lstIPAddresses = new ListBox();
			this._lblSecurityHeader = new Label();
			this._pnlMain.SuspendLayout();
			this._grpIPAddresses.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._picLockOpen)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._picLock)).BeginInit();
			this.SuspendLayout();
			// 
			// _btnOk
			// 
			this._btnOk.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this._btnOk.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this._btnOk.Location = new System.Drawing.Point(431, 341);
			this._btnOk.Name = "_btnOk";
			this._btnOk.Size = new System.Drawing.Size(90, 26);
			this._btnOk.TabIndex = 1;
			this._btnOk.Text = "Ok";
			this._btnOk.Click += new System.EventHandler(this._btnOk_Click);
			// 
			// _btnCancel
			// 
			this._btnCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this._btnCancel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this._btnCancel.Location = new System.Drawing.Point(539, 341);
			this._btnCancel.Name = "_btnCancel";
			this._btnCancel.Size = new System.Drawing.Size(90, 26);
			this._btnCancel.TabIndex = 2;
			this._btnCancel.Text = "Cancel";
			this._btnCancel.Click += new System.EventHandler(this._btnCancel_Click);
			// 
			// _pnlMain
			// 
			this._pnlMain.BackgroundGradiant = true;
			this._pnlMain.BackgroundImage = null;
			this._pnlMain.Border = true;
			this._pnlMain.BorderColor = System.Drawing.SystemColors.ActiveCaption;
			this._pnlMain.BorderWidth = 1;
			this._pnlMain.Caption = true;
			this._pnlMain.CaptionBeginColor = System.Drawing.Color.FromArgb(255, 225, 155);
			this._pnlMain.CaptionEndColor = System.Drawing.Color.FromArgb(255, 165, 78);
			this._pnlMain.CaptionGradientDirection = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
			this._pnlMain.CaptionHeight = 24;
			this._pnlMain.CaptionText = "Grant or Deny access";
			this._pnlMain.CaptionTextAlignment = System.Drawing.StringAlignment.Near;
			this._pnlMain.CaptionTextColor = System.Drawing.Color.FromArgb(0, 0, 0);
			this._pnlMain.Controls.Add(this._grpIPAddresses);
			this._pnlMain.Controls.Add(this._btnCancel);
			this._pnlMain.Controls.Add(this._btnOk);
			this._pnlMain.Dock = DockStyle.Fill;
			this._pnlMain.Font = new System.Drawing.Font("Arial", 14F);
			this._pnlMain.GradientDirection = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
			this._pnlMain.GradientEnd = System.Drawing.Color.DarkGray;
			this._pnlMain.GradientStart = System.Drawing.Color.Gainsboro;
			this._pnlMain.IconVisible = true;
			this._pnlMain.Location = new System.Drawing.Point(0, 0);
			this._pnlMain.Name = "_pnlMain";
			this._pnlMain.Padding = new Padding(0, 24, 0, 0);
			this._pnlMain.PanelIcon = ((System.Drawing.Icon)(resources.GetObject("_pnlMain.PanelIcon")));
			this._pnlMain.Size = new System.Drawing.Size(641, 379);
			this._pnlMain.Style = XPPanel.BorderStyleEnum.Flat;
			this._pnlMain.TabIndex = 0;
			this._pnlMain.TextAntialias = true;
			// 
			// _grpIPAddresses
			// 
			this._grpIPAddresses.BackColor = System.Drawing.Color.Transparent;
			this._grpIPAddresses.Controls.Add(this._txtIPAddress);
			this._grpIPAddresses.Controls.Add(this._lblSecurityListBoxHeader);
			this._grpIPAddresses.Controls.Add(this._rdbDeniedAccess);
			this._grpIPAddresses.Controls.Add(this._rdbGrantedAccess);
			this._grpIPAddresses.Controls.Add(this._picLockOpen);
			this._grpIPAddresses.Controls.Add(this._picLock);
			this._grpIPAddresses.Controls.Add(this._lblEnterIPAddress);
			this._grpIPAddresses.Controls.Add(this._btnRemove);
			this._grpIPAddresses.Controls.Add(this._btnAddIPAddress);
			this._grpIPAddresses.Controls.Add(this._lstIPAddresses);
			this._grpIPAddresses.Controls.Add(this._lblSecurityHeader);
			this._grpIPAddresses.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this._grpIPAddresses.Icon = null;
			this._grpIPAddresses.Image = null;
			this._grpIPAddresses.IsTransparent = true;
			this._grpIPAddresses.LineColor = System.Drawing.SystemColors.Highlight;
			this._grpIPAddresses.Location = new System.Drawing.Point(12, 39);
			this._grpIPAddresses.Name = "_grpIPAddresses";
			this._grpIPAddresses.Padding = new Padding(4, 22, 4, 4);
			this._grpIPAddresses.Size = new System.Drawing.Size(617, 296);
			this._grpIPAddresses.TabIndex = 0;
			this._grpIPAddresses.Text = "IP address access restrictions";
			// 
			// _txtIPAddress
			// 
			this._txtIPAddress.IPAddress = "...";
			this._txtIPAddress.Location = new System.Drawing.Point(29, 257);
			this._txtIPAddress.MinimumSize = new System.Drawing.Size(182, 20);
			this._txtIPAddress.Name = "_txtIPAddress";
			this._txtIPAddress.Size = new System.Drawing.Size(182, 20);
			this._txtIPAddress.TabIndex = 2;
			// 
			// _lblSecurityListBoxHeader
			// 
			this._lblSecurityListBoxHeader.AutoSize = true;
			this._lblSecurityListBoxHeader.Location = new System.Drawing.Point(26, 101);
			this._lblSecurityListBoxHeader.Name = "_lblSecurityListBoxHeader";
			this._lblSecurityListBoxHeader.Size = new System.Drawing.Size(105, 13);
			this._lblSecurityListBoxHeader.TabIndex = 12;
			this._lblSecurityListBoxHeader.Text = "Except the following:";
			// 
			// _rdbDeniedAccess
			// 
			this._rdbDeniedAccess.AutoSize = true;
			this._rdbDeniedAccess.Location = new System.Drawing.Point(211, 45);
			this._rdbDeniedAccess.Name = "_rdbDeniedAccess";
			this._rdbDeniedAccess.Size = new System.Drawing.Size(96, 17);
			this._rdbDeniedAccess.TabIndex = 1;
			this._rdbDeniedAccess.TabStop = true;
			this._rdbDeniedAccess.Text = "Denied access";
			this._rdbDeniedAccess.UseVisualStyleBackColor = true;
			// 
			// _rdbGrantedAccess
			// 
			this._rdbGrantedAccess.AutoSize = true;
			this._rdbGrantedAccess.Location = new System.Drawing.Point(211, 22);
			this._rdbGrantedAccess.Name = "_rdbGrantedAccess";
			this._rdbGrantedAccess.Size = new System.Drawing.Size(100, 17);
			this._rdbGrantedAccess.TabIndex = 0;
			this._rdbGrantedAccess.TabStop = true;
			this._rdbGrantedAccess.Text = "Granted access";
			this._rdbGrantedAccess.UseVisualStyleBackColor = true;
			// 
			// _picLockOpen
			// 
			this._picLockOpen.Image = ((System.Drawing.Image)(resources.GetObject("_picLockOpen.Image")));
			this._picLockOpen.InitialImage = null;
			this._picLockOpen.Location = new System.Drawing.Point(189, 22);
			this._picLockOpen.Name = "_picLockOpen";
			this._picLockOpen.Size = new System.Drawing.Size(16, 16);
			this._picLockOpen.TabIndex = 9;
			this._picLockOpen.TabStop = false;
			// 
			// _picLock
			// 
			this._picLock.Image = ((System.Drawing.Image)(resources.GetObject("_picLock.Image")));
			this._picLock.InitialImage = null;
			this._picLock.Location = new System.Drawing.Point(189, 45);
			this._picLock.Name = "_picLock";
			this._picLock.Size = new System.Drawing.Size(16, 16);
			this._picLock.TabIndex = 8;
			this._picLock.TabStop = false;
			// 
			// _lblEnterIPAddress
			// 
			this._lblEnterIPAddress.AutoSize = true;
			this._lblEnterIPAddress.Location = new System.Drawing.Point(26, 241);
			this._lblEnterIPAddress.Name = "_lblEnterIPAddress";
			this._lblEnterIPAddress.Size = new System.Drawing.Size(134, 13);
			this._lblEnterIPAddress.TabIndex = 7;
			this._lblEnterIPAddress.Text = "Enter an IP Address to add";
			// 
			// _btnRemove
			// 
			this._btnRemove.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this._btnRemove.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this._btnRemove.Location = new System.Drawing.Point(520, 164);
			this._btnRemove.Name = "_btnRemove";
			this._btnRemove.Size = new System.Drawing.Size(90, 26);
			this._btnRemove.TabIndex = 4;
			this._btnRemove.Text = "Remove";
			this._btnRemove.Click += new System.EventHandler(this._btnRemove_Click);
			// 
			// _btnAddIPAddress
			// 
			this._btnAddIPAddress.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this._btnAddIPAddress.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this._btnAddIPAddress.Location = new System.Drawing.Point(221, 254);
			this._btnAddIPAddress.Name = "_btnAddIPAddress";
			this._btnAddIPAddress.Size = new System.Drawing.Size(90, 26);
			this._btnAddIPAddress.TabIndex = 3;
			this._btnAddIPAddress.Text = "Add";
			this._btnAddIPAddress.Click += new System.EventHandler(this._btnAddIPAddress_Click);
			// 
			// _lstIPAddresses
			// 
			this._lstIPAddresses.FormattingEnabled = true;
			this._lstIPAddresses.Location = new System.Drawing.Point(29, 117);
			this._lstIPAddresses.Name = "_lstIPAddresses";
			this._lstIPAddresses.Size = new System.Drawing.Size(485, 121);
			this._lstIPAddresses.TabIndex = 1;
			// 
			// _lblSecurityHeader
			// 
			this._lblSecurityHeader.AutoSize = true;
			this._lblSecurityHeader.Location = new System.Drawing.Point(26, 22);
			this._lblSecurityHeader.Name = "_lblSecurityHeader";
			this._lblSecurityHeader.Size = new System.Drawing.Size(157, 13);
			this._lblSecurityHeader.TabIndex = 0;
			this._lblSecurityHeader.Text = "By default, all computers will be:";
			// 
			// WebserverConfigurationSecurityGrantDenyForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(641, 379);
			this.Controls.Add(this._pnlMain);
			this.DoubleBuffered = true;
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "WebserverConfigurationSecurityGrantDenyForm";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Security";
			this._pnlMain.ResumeLayout(false);
			this._grpIPAddresses.ResumeLayout(false);
			this._grpIPAddresses.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this._picLockOpen)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._picLock)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion
	}
}
