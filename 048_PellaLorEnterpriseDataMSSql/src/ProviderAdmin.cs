/*
 * Builds a four-step ASP.NET wizard that collects SQL Server connection details, lets the user
 * pick a database, checks or recreates its schema from a script file, and writes the chosen values
 * into a settings DataSet. Controls are created in code during Init; the current step is kept in
 * view state, and BuidPage shows the matching placeholder and sets the title and the shared action
 * button's text. The Next and Previous handlers move between steps, and each forward move depends
 * on a connection test or a schema check. Every database call builds its connection string from
 * the current text boxes and drop-down. Settings are read into the controls on the first request,
 * and the Settings getter copies the edited values back.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace PellaLor.Enterprise.Data.MSSql
{
    public class ProviderAdmin : PellaLor.Enterprise.Data.DataProviderAdmin
    {
        /// <summary>
        /// Header markup opens a bordered box and a bold title, mTitleLit holds the step title, and
        /// mHeadEndLit closes the title.
        /// </summary>
        protected System.Web.UI.LiteralControl mHeadLit;
        protected System.Web.UI.LiteralControl mTitleLit;
        protected System.Web.UI.LiteralControl mHeadEndLit;
        /// <summary>
        /// One placeholder per wizard step; only the placeholder for the current step is visible.
        /// </summary>
        protected System.Web.UI.WebControls.PlaceHolder mPlStep1;
        protected System.Web.UI.WebControls.PlaceHolder mPlStep2;
        protected System.Web.UI.WebControls.PlaceHolder mPlStep3;
        protected System.Web.UI.WebControls.PlaceHolder mPlStep4;
        //Step 1
        protected System.Web.UI.WebControls.TextBox txtServername;
        protected System.Web.UI.WebControls.TextBox txtUsername;
        protected System.Web.UI.WebControls.TextBox txtPassword;
        protected System.Web.UI.WebControls.CheckBox cbAlllowPooling;
        //Step 3
        protected System.Web.UI.WebControls.Button btnFunction;

        protected System.Web.UI.WebControls.Label lblMessage;

        protected System.Web.UI.WebControls.Button btnPrevious;
        protected System.Web.UI.WebControls.Button btnNext;

        protected System.Web.UI.WebControls.DropDownList ddlDatabases;


        protected System.Web.UI.LiteralControl mFootLit;

        public ProviderAdmin(DataSet pSettings)
            : base(pSettings)
        {
        }		
		
        /// <summary>
        /// Controls must exist and their handlers must be attached before view state and postback
        /// events are processed, so they are built in OnInit rather than in Load.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            this.Load += new System.EventHandler(this.ProviderAdmin_Load);
            base.OnInit(e);
        }

        /// <summary>
        /// Builds the whole control tree in render order: header, the four step placeholders, the
        /// centred message label, then the Previous/Next bar and the closing div. Only step 1
        /// starts visible.
        /// </summary>
        private void InitializeComponent()
        {
            mPlStep1 = new System.Web.UI.WebControls.PlaceHolder();
            mPlStep2 = new System.Web.UI.WebControls.PlaceHolder();
            mPlStep3 = new System.Web.UI.WebControls.PlaceHolder();
            mPlStep4 = new System.Web.UI.WebControls.PlaceHolder();

            mPlStep2.Visible = false;
            mPlStep3.Visible = false;
            mPlStep4.Visible = false;

            mHeadLit = new System.Web.UI.LiteralControl();
            mHeadLit.Text = "<div style=\"BORDER-RIGHT:2px outset;PADDING-RIGHT:4px;BORDER-TOP:2px outset;PADDING-LEFT:4px;PADDING-BOTTOM:4px;BORDER-LEFT:2px outset;WIDTH:300px;PADDING-TOP:4px;BORDER-BOTTOM:2px outset;BACKGROUND-COLOR:#d4d0c8\" align=\"left\"><b>";

            mHeadEndLit = new System.Web.UI.LiteralControl();
            mHeadEndLit.Text = "</b><br /><br />";
            mTitleLit = new LiteralControl();

            ddlDatabases = new DropDownList();
            ddlDatabases.EnableViewState = true;

            btnFunction = new Button();
            btnFunction.Click += new EventHandler(btnFunction_Click);

            txtServername = new TextBox();
            txtServername.Width = new Unit("100%");

            txtUsername = new TextBox();
            txtUsername.Width = new Unit("100%");

            txtPassword = new TextBox();
            txtPassword.Width = new Unit("100%");
            txtPassword.TextMode = TextBoxMode.Password;
            cbAlllowPooling = new CheckBox();
            cbAlllowPooling.Text = "Connection pooling";

            lblMessage = new Label();
            lblMessage.ForeColor = System.Drawing.Color.Red;

            btnPrevious = new Button();
            btnPrevious.Text = "<< Previous";
            btnPrevious.Click += new EventHandler(btnPrevious_Click);
            btnNext = new Button();
            btnNext.Text = "Next >>";
            btnNext.Click += new EventHandler(btnNext_Click);

            mFootLit = new System.Web.UI.LiteralControl();
            mFootLit.Text = "</div>";

            Controls.Add(mHeadLit);
            Controls.Add(mTitleLit);
            Controls.Add(mHeadEndLit);

            mPlStep1.Controls.Add(new LiteralControl("<table border=\"0\" width=\"100%\" cellspacing=\"2\" cellpadding=\"4\"><tr><td width=\"60\">Server:</td><td>"));
            mPlStep1.Controls.Add(txtServername);
            mPlStep1.Controls.Add(new LiteralControl("</td></tr><tr><td>User Id:</td><td>"));
            mPlStep1.Controls.Add(txtUsername);
            mPlStep1.Controls.Add(new LiteralControl("</td></tr><tr><td>Password:</td><td>"));
            mPlStep1.Controls.Add(txtPassword);
            mPlStep1.Controls.Add(new LiteralControl("</td></tr><tr><td></td><td>"));
            mPlStep1.Controls.Add(cbAlllowPooling);
            mPlStep1.Controls.Add(new LiteralControl("</td></tr></table>"));

            mPlStep2.Controls.Add(new LiteralControl("<table border=\"0\" width=\"100%\" cellspacing=\"2\" cellpadding=\"4\"><tr><td width=\"60\">Database:</td><td>"));
            mPlStep2.Controls.Add(ddlDatabases);
            mPlStep2.Controls.Add(new LiteralControl("</td></tr></table>"));

            mPlStep3.Controls.Add(new LiteralControl("<table border=\"0\" width=\"100%\" cellspacing=\"2\" cellpadding=\"4\"><tr><td width=\"60\">Database:</td><td>"));
            mPlStep3.Controls.Add(btnFunction);
            mPlStep3.Controls.Add(new LiteralControl("</td></tr></table>"));

            Controls.Add(mPlStep1);
            Controls.Add(mPlStep2);
            Controls.Add(mPlStep3);
            Controls.Add(mPlStep4);

            this.Controls.Add(new System.Web.UI.LiteralControl("<div align=\"center\">"));
            Controls.Add(lblMessage);
            Controls.Add(new System.Web.UI.LiteralControl("</div>"));
            Controls.Add(new System.Web.UI.LiteralControl("<div align=\"right\"><hr width=\"100%\" size=\"1\" noshade>"));
            btnPrevious.Enabled = (Step > 1);
            Controls.Add(btnPrevious);
            Controls.Add(new System.Web.UI.LiteralControl("&nbsp;&nbsp;"));
            btnNext.Enabled = (Step < 4);
            Controls.Add(btnNext);
            Controls.Add(new System.Web.UI.LiteralControl("</div>"));
            this.Controls.Add(mFootLit);
        }



        /// <summary>
        /// Applies the current Step to the UI. Step 2 gets an empty action text because its
        /// placeholder holds no action button.
        /// </summary>
        private void BuidPage()
        {
            mPlStep1.Visible = (Step == 1);
            mPlStep2.Visible = (Step == 2);
            mPlStep3.Visible = (Step == 3);
            mPlStep4.Visible = (Step == 4);

            btnFunction.Text = Step == 1 ? "Test connection" : Step == 2 ? "" : "Recreate schema";
            mTitleLit.Text = Step == 1 ? "Connect to server" : Step == 2 ? "Select database" : Step == 3 ? "Create tables" : "Finished";

            btnNext.Enabled = (Step < 4);
            btnPrevious.Enabled = (Step > 1);
        }

        /// <summary>
        /// The step is stored under a key prefixed with UniqueID, so several instances on one page
        /// keep separate steps; it is 1 when nothing is stored yet.
        /// </summary>
        private int Step
        {
            get
            {
                if (ViewState[UniqueID + ":STEP"] == null)
                    return 1;
                else
                    return Convert.ToInt32(ViewState[UniqueID + ":STEP"]);
            }
            set
            {
                ViewState[UniqueID + ":STEP"] = value;
            }
        }

        /// <summary>
        /// Updates the first row whose Property matches, or appends a new row with the property
        /// name and value as its two columns.
        /// </summary>
        private void SetProperty(ref DataSet ds, string property, object value)
        {
            DataRow[] rows = ds.Tables[0].Select("Property='" + property + "'");
            if (rows.Length > 0)
                rows[0]["Value"] = value;
            else
                ds.Tables[0].Rows.Add(new object[2] { property, value });
        }

        /// <summary>
        /// Reads from the base settings and returns an empty string when no row matches.
        /// </summary>
        private string GetProperty(string property)
        {
            DataSet ds = base.Settings;
            DataRow[] rows = ds.Tables[0].Select("Property='" + property + "'");
            if (rows.Length > 0)
                return rows[0]["Value"].ToString();
            else
                return "";
        }



        /// <summary>
        /// Built from the live control values on each call. InitialCatalog is set only when a
        /// database is selected, so in step 1, before the list is filled, the connection uses the
        /// server's default database.
        /// </summary>
        private string GetConnectionString()
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = txtServername.Text;
            builder.UserID = txtUsername.Text;
            builder.Password = txtPassword.Text;
            builder.Pooling = cbAlllowPooling.Checked;
            builder.IntegratedSecurity = false;
            if (ddlDatabases.SelectedIndex > -1)
                builder.InitialCatalog = ddlDatabases.SelectedValue;
            return builder.ConnectionString;
        }


        /// <summary>
        /// Blank or whitespace-only server or user names are rejected before any connection is
        /// tried. Otherwise, a failure to open puts the exception message in lblMessage and returns
        /// false. The using block closes the connection in both cases.
        /// </summary>
        private bool TestConnection()
        {
            if ("" == txtServername.Text.Trim() || "" == txtUsername.Text.Trim())
            {
                lblMessage.Text = "Missing servername or username";
                return false;
            }
            using (SqlConnection objConn = new SqlConnection(GetConnectionString()))
            {
                try
                {
                    objConn.Open();
                }
                catch (Exception err)
                {
                    lblMessage.Text = err.Message;
                    return false;
                }
            }
            return true;
        }

        private void btnFunction_Click(object sender, EventArgs e)
        {
            if (Step == 1)
            {
                if (TestConnection())
                    lblMessage.Text = "Connection Successfull";
            }
            else if (Step == 3)
            {
                // An empty return string means every batch ran; otherwise it holds the collected
                // HTML error text.
                string strMessage = RecreateTables();
                if (strMessage != "")
                    lblMessage.Text = strMessage;
                else
                    lblMessage.Text = "Recreation sucessfull";
                // The step is set again and BuidPage is called so the page stays on step 3 and the
                // title and buttons match it after the script runs.
                Step = 3;
                BuidPage();
            }
        }

        /// <summary>
        /// Runs MSSQLSetup.sql from the current request's folder, split into batches. If the file
        /// cannot be opened, its error is returned and no connection is made.
        /// </summary>
        private string RecreateTables()
        {
            string strMessage = "";
            string strSQL;
            System.IO.StreamReader objStreamReader = null;
            try
            {
                objStreamReader = new System.IO.StreamReader(System.Web.HttpContext.Current.Server.MapPath("MSSQLSetup.sql"));
            }
            catch (Exception err)
            {
                strMessage = strMessage + "<br>" + err.Message;
            }

            if (objStreamReader != null)
            {
                strSQL = objStreamReader.ReadToEnd();
                objStreamReader.Close();


                int intPos = 0;
                int intNewPos = 0;

                SqlConnection objConn = new SqlConnection(GetConnectionString());
                objConn.Open();

                // The script is split on "\r\nGO", and the cursor moves 4 characters past each
                // separator. For "A\r\nGO\r\nB\r\nGO" the first batch is "A" and the cursor moves
                // to 5. The next separator is at 8, so the batch is "\r\nB" and the cursor moves
                // to 12. No later separator is found, so the loop stops. Only text that is
                // followed by a separator is executed.
                do
                {
                    intNewPos = strSQL.IndexOf("\r\nGO", intPos);
                    if (intNewPos > -1)
                    {
                        string strSQLCommand = strSQL.Substring(intPos, intNewPos - intPos);
                        intPos = intNewPos + 4;

                        SqlCommand objCommand = new SqlCommand(strSQLCommand, objConn);
                        objCommand.CommandType = CommandType.Text;
                        try
                        {
                            objCommand.ExecuteNonQuery();
                        }
                        catch (Exception err)
                        {
                            // The failing batch text and its error are added to the message, and
                            // the loop stops, so later batches are not run.
                            strMessage = strMessage + "<br>SQL DB Error executing command: " + strSQLCommand + "<br>ERROR Reported: " + err.Message;
                            break;
                        }
                    }
                }
                while (intNewPos > -1);

                objConn.Close();
            }

            return strMessage;
        }

        /// <summary>
        /// Fills the list only when nothing is selected, so a list already bound and kept in view
        /// state is not queried again when the user returns to step 2.
        /// </summary>
        private void PopulateDatabases()
        {
            if (ddlDatabases.SelectedIndex == -1)
            {
                DataSet ds = new DataSet();
                // Lists the databases on the server from the master catalogue, leaving out the
                // four system databases.
                using (SqlDataAdapter objComm = new SqlDataAdapter("select * from [master].dbo.sysdatabases where [name] not in ('tempdb', 'master', 'model', 'msdb')", GetConnectionString()))
                {
                    objComm.Fill(ds);
                }
                ddlDatabases.DataSource = ds;
                ddlDatabases.DataTextField = "name";
                ddlDatabases.DataValueField = "name";
                ddlDatabases.DataBind();

                string strDatabase = "";
                try { strDatabase = GetProperty("DataBase"); }
                catch { }
                // Preselect the stored database, but only when the stored value is non-empty and
                // listed on this server.
                if (strDatabase != "" && ddlDatabases.Items.FindByValue(strDatabase) != null)
                    ddlDatabases.SelectedValue = strDatabase;
            }
        }

        /// <summary>
        /// The schema counts as valid only when exactly four objects with the listed names exist in
        /// the selected database. Each outcome, including a connection error, sets lblMessage.
        /// </summary>
        private bool SearchForTables()
        {
            using (SqlConnection objConn = new SqlConnection(GetConnectionString()))
            {
                try
                {
                    objConn.Open();
                    using (SqlCommand objComm = new SqlCommand("SELECT COUNT ( * ) FROM sysobjects WHERE [NAME] in ('SEM_Statistic','SEM_UserSetting','SEM_User','SEM_Domain')", objConn))
                    {
                        int intCount = Convert.ToInt32(objComm.ExecuteScalar());
                        if (intCount != 4)
                        {
                            lblMessage.Text = "Database scheme failed to validate. Press recreate scheme.";
                            return false;
                        }
                        else
                        {
                            lblMessage.Text = "Database scheme was validated, press next to continue.";
                            return true;
                        }
                    }
                }
                catch (Exception err)
                {
                    lblMessage.Text = err.Message;
                    return false;
                }
                finally
                {
                    objConn.Close();
                }
            }
        }

        /// <summary>
        /// Each Next press clears the message first. Step 1 moves on only after a successful
        /// connection test. Step 2 always moves on and shows the schema check result on step 3.
        /// Step 3 moves to step 4 only if the check passes.
        /// </summary>
        private void btnNext_Click(object sender, EventArgs e)
        {
            lblMessage.Text = "";
            if (Step == 1)
            {
                if (TestConnection())
                {
                    PopulateDatabases();
                    Step = 2;
                    BuidPage();
                }
            }
            else if (Step == 2)
            {
                SearchForTables();
                Step = 3;
                BuidPage();
            }
            else if (Step == 3)
            {
                //Test tables
                if (SearchForTables())
                {

                    lblMessage.Text = "Configuration Complete - Press Save Changes to commit configuration";
                    Step = 4;
                    BuidPage();
                }
            }
        }

        /// <summary>
        /// Step is never decreased below 1. Going back repeats no connection test or schema check.
        /// </summary>
        private void btnPrevious_Click(object sender, EventArgs e)
        {
            if (Step > 1)
                Step--;
            lblMessage.Text = "";
            BuidPage();
        }

        /// <summary>
        /// The title is set on every load, because BuidPage runs only from event handlers, which
        /// run after Load.
        /// </summary>
        private void ProviderAdmin_Load(object sender, EventArgs e)
        {
            mTitleLit.Text = Step == 1 ? "Connect to server" : Step == 2 ? "Select database" : Step == 3 ? "Create tables" : "Finished";

            // Only the first request loads stored settings into the controls. On postbacks the
            // controls keep the values the user posted or that view state restored.
            if (!Page.IsPostBack)
            {
                txtServername.Text = GetProperty("server");
                txtUsername.Text = GetProperty("user id");
                txtPassword.Text = GetProperty("password");
                cbAlllowPooling.Checked = GetProperty("pooling").ToLower().Trim() == "true";
                ddlDatabases.SelectedValue = GetProperty("database");
            }

            // A password box posts nothing while step 1 is hidden and keeps no view state of its
            // own, so its text is kept in encrypted view state between steps.
            Page.RegisterRequiresViewStateEncryption();
            // On the first request, or when step 1 posts a non-empty password, the password is
            // stored. On any other postback the stored copy is put back into the box, so later
            // steps can still build a full connection string.
            if (!Page.IsPostBack || (Step == 1 && txtPassword.Text != ""))
                ViewState[UniqueID + ":PASSWORD"] = txtPassword.Text;
            else if (ViewState[UniqueID + ":PASSWORD"] != null)
                txtPassword.Text = (string)ViewState[UniqueID + ":PASSWORD"];
        }


        #region Overridden layer specific code

        /// <summary>
        /// Each read writes the current control values into the base settings DataSet, then accepts
        /// the changes so the updated rows are no longer marked as modified.
        /// </summary>
        public override DataSet Settings
        {
            get
            {
                DataSet ds = base.Settings;
                SetProperty(ref ds, "Server", txtServername.Text);
                SetProperty(ref ds, "User Id", txtUsername.Text);
                SetProperty(ref ds, "Password", txtPassword.Text);
                SetProperty(ref ds, "Pooling", (cbAlllowPooling.Checked ? "True" : "False"));
                SetProperty(ref ds, "Database", ddlDatabases.SelectedValue);
                ds.AcceptChanges();
                return ds;
            }
        }

        #endregion

    }
}
