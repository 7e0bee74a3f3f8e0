using System;
using System.Diagnostics;
using System.Reflection;
using System.Security;
using System.Windows.Forms;

namespace PellaLor.Enterprise.SystemDiagnostics
{
	/// <summary>
	/// Asks for the account of an administrator and starts the diagnostics again under it, privileged (/priviliged), with
	/// the switches of the chosen test groups; Cancel when the user gives none or the start fails.
	/// </summary>
	internal class RunAsForm : Form
	{
		private readonly string[] _switches;
		private readonly TextBox _txtUser = new TextBox();
		private readonly TextBox _txtPassword = new TextBox();
		private readonly TextBox _txtDomain = new TextBox();

		public RunAsForm(string[] switches)
		{
			_switches = switches;
			Text = "Run as administrator";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new System.Drawing.Size(300, 150);
			_txtPassword.UseSystemPasswordChar = true;
			int top = 10;
			foreach (object[] field in new object[][] { new object[] { "User name", _txtUser }, new object[] { "Password", _txtPassword }, new object[] { "Domain", _txtDomain } })
			{
				Controls.Add(new Label { Text = (string)field[0], Left = 10, Top = top + 3, Width = 80 });
				TextBox box = (TextBox)field[1];
				box.SetBounds(95, top, 195, 20);
				Controls.Add(box);
				top += 30;
			}
			Button ok = new Button { Text = "OK", Left = 130, Top = top, DialogResult = DialogResult.None };
			Button cancel = new Button { Text = "Cancel", Left = 215, Top = top, DialogResult = DialogResult.Cancel };
			ok.Click += new EventHandler(_btnOk_Click);
			Controls.Add(ok);
			Controls.Add(cancel);
			AcceptButton = ok;
			CancelButton = cancel;
		}

		private void _btnOk_Click(object sender, EventArgs e)
		{
			try
			{
				ProcessStartInfo start = new ProcessStartInfo(Assembly.GetEntryAssembly().Location, "/priviliged " + string.Join(" ", _switches));
				start.UseShellExecute = false;
				start.UserName = _txtUser.Text;
				start.Domain = _txtDomain.Text;
				SecureString password = new SecureString();
				foreach (char c in _txtPassword.Text)
				{
					password.AppendChar(c);
				}
				start.Password = password;
				Process.Start(start).Dispose();
				DialogResult = DialogResult.OK;
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, "Run as administrator", MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
		}
	}
}
