/*
 * Shows a modal dialog listing plugin users in a paged grid and closes with the ID of the user
 * chosen. BuildPage creates the grid, a pager and Save and Cancel buttons inside a table. Opening
 * the dialog or changing the page only sets a flag; OnPreRender then binds the grid once, after
 * the postback events have set the page index. Save reads the selected value straight from the
 * posted form and passes it back through Close, or closes with no result when nothing was chosen.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.PluginService.Pop3Connector.Web.Controls.Data;
using PellaLor.Common.PluginService.Pop3Connector.Resources.Text;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Data;
using DataPager = PellaLor.Common.Web.Controls.Data.DataPager;

namespace PellaLor.Common.PluginService.Pop3Connector.Web.Controls.ModalDialog
{
    /// <summary>
    /// Modal for handling choosing recipient
    /// </summary>
    public sealed class ModalDialogChooseRecipient : PellaLor.Common.Web.Controls.ModalDialog
    {
        #region Private members and constants
        private const int DEFAULT_WIDTH = 620;
        private const int DEFAULT_HEIGHT = 415;
        /// <summary>
        /// Used both as rows per page and as the number of page buttons.
        /// </summary>
        private const int _pageSize = 10;

        private readonly Pop3ConnectorAdministration _pop3Admin = null;
        private DataGridRecipients _dgRecipients;
        private DataPager _pagerMailboxes;        
        private ExImageButton _btnSaveChanges;
        private ExImageButton _btnCancelChanges;
        /// <summary>
        /// Set by dialog start and by page changes, and checked in OnPreRender so binding happens
        /// only when needed.
        /// </summary>
        private bool _doDataBind = false;

        private bool DoDataBind
        {
            get
            {
                return _doDataBind;
            }
            set
            {
                _doDataBind = value;
            }
        }
        #endregion

        /// <summary>
        /// Constructor for the modal dialog
        /// </summary>
        /// <param name="pop3Admin">Parent administration for the dialog</param>
        public ModalDialogChooseRecipient(Pop3ConnectorAdministration pop3Admin)
            : base()
        {
            _pop3Admin = pop3Admin;

            this.Width = Unit.Pixel(DEFAULT_WIDTH);
            this.Height = Unit.Pixel(DEFAULT_HEIGHT);
        }

        #region Control explicit methods

        protected override void CreateChildControls()
        {
            Title = Pop3TextResource.GetText(LanguageID, 28);

            base.CreateChildControls();
            ChildControlsCreated = true;
        }

        protected override void BuildPage()
        {
            _dgRecipients = new DataGridRecipients();
            _dgRecipients.ID = "_dgRecipients";
            _dgRecipients.LanguageID = LanguageID;

            _pagerMailboxes = new DataPager();
            _pagerMailboxes.ID = "_pagerMailboxes";
            _pagerMailboxes.PageInfoText = PellaLor.Common.Resources.Text.CommonPhrases.GetText(LanguageID, 59);
            _pagerMailboxes.Command += new CommandEventHandler(PagerMailboxes_PageChanged);

            _btnSaveChanges = new ExImageButton();
            _btnSaveChanges.ID = "_btnSaveChanges";
            _btnSaveChanges.Text = Pop3TextResource.GetText(LanguageID, 24);
            _btnSaveChanges.Click += new EventHandler(btnSaveChanges_Click);

            _btnCancelChanges = new ExImageButton();
            _btnCancelChanges.ID = "_btnCancelChanges";
            _btnCancelChanges.Text = Pop3TextResource.GetText(LanguageID, 26);
            _btnCancelChanges.Click += new EventHandler(btnCancelChanges_Click);

            this.Controls.Add(new LiteralControl(""
                                                 + "<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\">"
                                                 + "<tr>"
                                                 + "<td>"
                                                 ));
            this.Controls.Add(_dgRecipients);
            this.Controls.Add(new LiteralControl("<br/>"));
            this.Controls.Add(_pagerMailboxes);
            this.Controls.Add(new LiteralControl(""
                                                 + "</td>"
                                                 + "</tr>"
                                                 + "<tr>"
                                                 + "<td><div align=\"right\">"
                                                ));
            this.Controls.Add(_btnSaveChanges);
            this.Controls.Add(new LiteralControl("&nbsp;"));
            this.Controls.Add(_btnCancelChanges);
            this.Controls.Add(new LiteralControl(""
                                                 + "</td>"
                                                 + "</tr>"
                                                 + "</table>"
                                                 ));
        }

        protected override void OnInitializeDialog()
        {
            DoDataBind = true;
        }

        private void PagerMailboxes_PageChanged(object sender, CommandEventArgs e)
        {
            // The pager's argument counts pages from 1 while the grid counts from 0, so page 3
            // sets CurrentPageIndex to 2.
            int pageIndex = Convert.ToInt32(e.CommandArgument);

            _dgRecipients.CurrentPageIndex = pageIndex - 1;

            _pagerMailboxes.CurrentIndex = pageIndex;

            DoDataBind = true;
        }

        #region Events

        private void btnCancelChanges_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnSaveChanges_Click(object sender, EventArgs e)
        {
            // The selection arrives as the raw form field "rdbUserID", not through a server
            // control.
            string userID = Page.Request.Form["rdbUserID"];
            if (!string.IsNullOrEmpty(userID))
            {
                // A missing or empty value closes the dialog without a result, just as Cancel
                // does.
                Close(userID);
            }
            else
            {
                Close();
            }
        }
        #endregion

        private void BindData()
        {
            // The paging setup runs only while the page size still differs, in practice on the
            // first bind, and resets to page 0 then; later binds keep the page the pager chose.
            if (_dgRecipients.PageSize != _pageSize)
            {
                _dgRecipients.AllowPaging = true;
                _dgRecipients.PagerStyle.PageButtonCount = _pageSize;
                _dgRecipients.PageSize = _pageSize;
                _dgRecipients.CurrentPageIndex = 0;
            }

            // The full user list is fetched on each bind, and the grid's paging shows the current
            // page from it.
            _dgRecipients.DataSource = _pop3Admin.GetPluginUserList();
            _dgRecipients.DataBind();

            // Copied after DataBind, because the grid's page count is only known once it has been
            // bound.
            _pagerMailboxes.PageCount = _dgRecipients.PageCount;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Binding here, rather than in the event handlers, uses the page index set by any
            // pager click in this request.
            if (DoDataBind)
            {
                BindData();
            }
        }
        #endregion
    } // ModalDialogChooseRecipient
} // ModalDialog
