/*
 * A topmost tool window with a message label and an activity bar. Show sets the wait cursor and
 * Hide restores the default, but only when called through a WaitForm reference, since both hide
 * the Form methods. Message repaints the label immediately and shows null as empty.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace PellaLor.Enterprise.Windows.Controls
{
	public class WaitForm : Form
	{
		private ActivityBar _activityBar;
		private Label _lblMessage;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// With this constructor private, callers must supply a header.
		/// </summary>
		private WaitForm()
		{}

		public WaitForm(string header)
		{
			InitializeComponent();
			this.Text = header;
			TopMost = true;
		}

		public string Message
		{
			set
			{ 
				_lblMessage.Text = (value == null) ? "" : value;
				_lblMessage.Refresh();
			}
		}

		public new void Show()
		{
			base.Show ();
			Cursor.Current = Cursors.WaitCursor;
		}

		public new void Hide()
		{
			Cursor.Current = Cursors.Default;
			base.Hide ();
		}
		
		// clean up any resources being used
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}

			base.Dispose(disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this._activityBar = new ActivityBar();
			this._lblMessage = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// _activityBar
			// 
			this._activityBar.BackColor = System.Drawing.Color.White;
			this._activityBar.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this._activityBar.FillColor = System.Drawing.Color.FromArgb(((System.Byte)(170)), ((System.Byte)(240)), ((System.Byte)(170)));
			this._activityBar.ForeColor = System.Drawing.SystemColors.ControlText;
			this._activityBar.Location = new System.Drawing.Point(10, 56);
			this._activityBar.Name = "_activityBar";
			this._activityBar.Size = new System.Drawing.Size(272, 8);
			this._activityBar.TabIndex = 0;
			this._activityBar.TabStop = false;
			// 
			// _lblMessage
			// 
			this._lblMessage.Location = new System.Drawing.Point(10, 16);
			this._lblMessage.Name = "_lblMessage";
			this._lblMessage.Size = new System.Drawing.Size(272, 24);
			this._lblMessage.TabIndex = 1;
			// 
			// WaitForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(292, 80);
			this.ControlBox = false;
			this.Controls.Add(this._lblMessage);
			this.Controls.Add(this._activityBar);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "WaitForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Please wait";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
