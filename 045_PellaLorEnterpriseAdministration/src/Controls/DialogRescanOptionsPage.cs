namespace PellaLor.Enterprise.Administration.Controls
{
    using System;
    using System.Web;
    using System.Web.UI;
    using System.ComponentModel;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;

    using PellaLor.Enterprise.Tools.Security;
    using static PellaLor.Enterprise.Configuration;

    /// <summary>
    /// This class is the page displayed in the modal dialog to choose rescan options.
    /// </summary>
    public class DialogRescanOptionsPage : DialogSecurePage
    {
        /// <summary>
        /// Built in InitializeComponent, so they are null until OnInit has run.
        /// </summary>
        protected ExImageButton _btnSave = null;
        protected ExImageButton _btnCancel = null;
        
        private const string TEXT_SECTION = "DialogRescanOptionsPage";
        ///<summary>
        /// Language strings for the page. Create new entries for the page or reuse generic entries from the DialogWindowBase class.
        ///</summary>
		private static readonly string[] TEXT = new string[0];

        /// <summary>
        /// Implement to initialize controls to display.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected override void SFPage_Load(object sender, System.EventArgs e)
        {

        }

        /// <summary>
        /// Sets up the Language object for the subclass.
        /// </summary>
        protected override void GetLanguageText()
        {
            base.GetLanguageText(TEXT, TEXT_SECTION);
        }

        /// <summary>
        /// Sets the state of the controls on the page based on Administration AccessControl and the logged on user.
        /// </summary>
        /// <param name="adminAllowed"></param>
        protected override void SetPageAdministrationState(bool adminAllowed)
        {
            // Both buttons are enabled or disabled together, including Cancel.
            _btnSave.Enabled = adminAllowed;
            _btnCancel.Enabled = adminAllowed;
        }

        #region Web Form Designer generated code
        /// <summary>
        /// This call is required by the ASP.NET Web Form Designer.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInit(EventArgs e)
        {
            // Controls are built before base.OnInit so they exist for the base page's init
            // processing.
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Adds the choose and cancel buttons to the form.
        /// </summary>
        protected override void InitializeComponent()
        {
            ShouldPostback = false;
            base.InitializeComponent();

            // Panel design
            _theForm.Controls.Add(new LiteralControl("<br><div align=\"right\">"));

            _btnSave = new ExImageButton();
            _btnSave.ID = "btnchoose";
            _btnSave.Text = SecureQueryString["btnchoosetxt"];
            _btnSave.Click += new System.EventHandler(this._btnSave_Click);
            _theForm.Controls.Add(_btnSave);

            _theForm.Controls.Add(new LiteralControl("&nbsp;")); 

            _btnCancel = new ExImageButton();
            _btnCancel.ID = "btncancel";
            _btnCancel.Text = SecureQueryString["btncanceltxt"];
            _btnCancel.Click += new System.EventHandler(this._btnCancel_Click);
            _theForm.Controls.Add(_btnCancel);

            _theForm.Controls.Add(new LiteralControl("</div>"));
        }

		#endregion

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
        }

        protected virtual void _btnSave_Click(object sender, System.EventArgs e)
        {

        }

        /// <summary>
        /// Closes without a result value.
        /// </summary>
        private void _btnCancel_Click(object sender, System.EventArgs e)
        {
            Close(false);
        }
    }
}
