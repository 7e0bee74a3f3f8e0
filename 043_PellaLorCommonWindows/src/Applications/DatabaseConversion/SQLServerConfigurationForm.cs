using System;
using System.Drawing;
using System.Windows.Forms;
using PellaLor.Common.Data;
using PellaLor.Common.Windows.Controls;

namespace PellaLor.Common.Windows.Applications.DatabaseConversion
{
    /// <summary>
    /// Configures the SQL Server database of a database type: server, database and login, stored through
    /// <see cref="SqlSecureConnectionString"/> when OK is pressed; Test tries the connection.
    /// </summary>
    public class SQLServerConfigurationForm : Form
    {
        private readonly DatabaseTypeEnum _databaseType;
        private readonly TextBox _txtServer = new TextBox();
        private readonly TextBox _txtDatabase = new TextBox();
        private readonly CheckBox _chkIntegratedSecurity = new CheckBox();
        private readonly TextBox _txtUserID = new TextBox();
        private readonly TextBox _txtPassword = new TextBox();

        public SQLServerConfigurationForm(DatabaseTypeEnum databaseType, string databaseTypeName, string databaseTypeDescription)
        {
            _databaseType = databaseType;

            this.Text = "Database configuration";
            this.ClientSize = new Size(531, 260);
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;

            Label name = new Label();
            name.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold);
            name.Location = new Point(12, 9);
            name.AutoSize = true;
            name.Text = databaseTypeName;
            Label description = new Label();
            description.Location = new Point(15, 28);
            description.Size = new Size(507, 44);
            description.Text = databaseTypeDescription;
            this.Controls.Add(name);
            this.Controls.Add(description);

            int top = 80;
            this.AddField("Server", _txtServer, ref top);
            this.AddField("Database", _txtDatabase, ref top);
            _chkIntegratedSecurity.Text = "Use Windows authentication";
            _chkIntegratedSecurity.Location = new Point(140, top);
            _chkIntegratedSecurity.AutoSize = true;
            _chkIntegratedSecurity.CheckedChanged += delegate { _txtUserID.Enabled = _txtPassword.Enabled = !_chkIntegratedSecurity.Checked; };
            this.Controls.Add(_chkIntegratedSecurity);
            top += 26;
            this.AddField("User name", _txtUserID, ref top);
            _txtPassword.UseSystemPasswordChar = true;
            this.AddField("Password", _txtPassword, ref top);

            GlassButton test = new GlassButton();
            test.Text = "Test";
            test.Location = new Point(252, 225);
            test.Size = new Size(86, 25);
            test.Click += this.Test_Click;
            GlassButton ok = new GlassButton();
            ok.Text = "Ok";
            ok.Location = new Point(344, 225);
            ok.Size = new Size(86, 25);
            ok.Click += this.Ok_Click;
            GlassButton cancel = new GlassButton();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.Location = new Point(436, 225);
            cancel.Size = new Size(86, 25);
            this.Controls.Add(test);
            this.Controls.Add(ok);
            this.Controls.Add(cancel);
            this.CancelButton = cancel;

            using (SqlSecureConnectionString connectionString = new SqlSecureConnectionString(_databaseType))
            {
                _txtServer.Text = connectionString.Server;
                _txtDatabase.Text = connectionString.Database;
                _chkIntegratedSecurity.Checked = connectionString.IntegratedSecurity;
                _txtUserID.Text = connectionString.UserID;
            }
        }

        private void AddField(string text, TextBox textBox, ref int top)
        {
            Label label = new Label();
            label.Text = text;
            label.Location = new Point(15, top + 3);
            label.AutoSize = true;
            textBox.Location = new Point(140, top);
            textBox.Size = new Size(380, 20);
            this.Controls.Add(label);
            this.Controls.Add(textBox);
            top += 26;
        }

        private SqlSecureConnectionString CreateConnectionString()
        {
            SqlSecureConnectionString connectionString = new SqlSecureConnectionString(_databaseType);
            connectionString.Server = _txtServer.Text;
            connectionString.Database = _txtDatabase.Text;
            connectionString.IntegratedSecurity = _chkIntegratedSecurity.Checked;
            connectionString.UserID = _txtUserID.Text;
            connectionString.SetPassword(_txtPassword.Text);
            return connectionString;
        }

        private void Test_Click(object sender, EventArgs e)
        {
            using (SqlSecureConnectionString connectionString = this.CreateConnectionString())
            {
                string exception;
                if (connectionString.TestConnection(out exception))
                {
                    MessageBox.Show(this, "The connection test succeeded.", "Connection test", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show(this, "An error occurred during the connection test. The error message was: " + exception, "Connection test failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void Ok_Click(object sender, EventArgs e)
        {
            using (SqlSecureConnectionString connectionString = this.CreateConnectionString())
            {
                connectionString.SaveToStore();
            }
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }
}
