/*
 * Web control showing one user's own sender-filter lists in four single-selection list boxes.
 * InitializeComponent builds a table with a bold white-list note, Email and Domain headings with
 * their two list boxes, a horizontal rule, then the same layout for the black lists. On Load, and
 * only when InitializeFilterAdmin is set, the user's settings go through
 * SenderFilterConfiguration.SortUserFilterProperties and fill the boxes with lower-cased, sorted
 * entries.
 */
using System;
using Filter = PellaLor.Enterprise.Filters.SenderFilter;

namespace PellaLor.Enterprise.Filters
{
    public class SenderFilterUserAdmin : PellaLor.Enterprise.Filters.SPAMfilterUserAdmin
    {
        /// <summary>
        /// Default texts shared with SenderFilter and indexed by FILTERTEXT values; each GetText
        /// call below passes the entry with the same index.
        /// </summary>
        internal static readonly string[] TEXT = PellaLor.Enterprise.Filters.SenderFilter.TEXT;
        internal const string TEXT_SECTION = "SenderFilter";
        private System.Web.UI.WebControls.ListBox _lstWhiteListEmails;
        private System.Web.UI.WebControls.ListBox _lstWhiteListDomains;
        private System.Web.UI.WebControls.ListBox _lstBlackListEmails;
        private System.Web.UI.WebControls.ListBox _lstBlackListDomains;
        private System.Web.UI.WebControls.Table _tblMain;

        public SenderFilterUserAdmin(System.Collections.Specialized.StringDictionary userSettings)
            : base(userSettings)
        {
        }

        public override string ModuleDescription
        {
            get
            {
                return PellaLor.Enterprise.Web.Text.TextResourceBase.GetText(
                    this.LanguageID, TEXT_SECTION, (int)Filter.FILTERTEXT.MODULE_USER_DESCRIPTION,
                    TEXT[(int)Filter.FILTERTEXT.MODULE_USER_DESCRIPTION]);
            }
        }

        public override string ModuleFullName
        {
            get
            {
                return PellaLor.Enterprise.Web.Text.TextResourceBase.GetText(
                    this.LanguageID, TEXT_SECTION, (int)Filter.FILTERTEXT.MODULE_FULL_NAME,
                    TEXT[(int)Filter.FILTERTEXT.MODULE_FULL_NAME]);
            }
        }

        protected override string NoUserConfigurationAvailableText
        {
            get
            { return ""; }
        }

        public override bool ConfigurationAvailable
        {
            get { return true; }
        }

        /// <summary>
        /// The list boxes keep view state enabled so their items survive postbacks.
        /// SetControlAdministrationStatus runs only after the table has been added to Controls.
        /// </summary>
        protected override void InitializeComponent()
        {
            this.Load += new EventHandler(SenderFilterUserAdmin_Load);

            _tblMain = new System.Web.UI.WebControls.Table();
            _lstWhiteListEmails = new System.Web.UI.WebControls.ListBox();
            _lstWhiteListEmails.EnableViewState = true;
            _lstWhiteListEmails.Width = new System.Web.UI.WebControls.Unit(150);
            _lstWhiteListEmails.SelectionMode = System.Web.UI.WebControls.ListSelectionMode.Single;
            _lstWhiteListEmails.ID = "_lstWhiteListEmails";
            _lstWhiteListDomains = new System.Web.UI.WebControls.ListBox();
            _lstWhiteListDomains.EnableViewState = true;
            _lstWhiteListDomains.Width = new System.Web.UI.WebControls.Unit(150);
            _lstWhiteListDomains.SelectionMode = System.Web.UI.WebControls.ListSelectionMode.Single;
            _lstWhiteListDomains.ID = "_lstWhiteListDomains";
            _lstBlackListEmails = new System.Web.UI.WebControls.ListBox();
            _lstBlackListEmails.EnableViewState = true;
            _lstBlackListEmails.Width = new System.Web.UI.WebControls.Unit(150);
            _lstBlackListEmails.SelectionMode = System.Web.UI.WebControls.ListSelectionMode.Single;
            _lstBlackListEmails.ID = "_lstBlackListEmails";
            _lstBlackListDomains = new System.Web.UI.WebControls.ListBox();
            _lstBlackListDomains.EnableViewState = true;
            _lstBlackListDomains.Width = new System.Web.UI.WebControls.Unit(150);
            _lstBlackListDomains.SelectionMode = System.Web.UI.WebControls.ListSelectionMode.Single;
            _lstBlackListDomains.ID = "_lstBlackListDomains";

            _tblMain.CellPadding = 2;
            _tblMain.CellSpacing = 2;
            _tblMain.BorderWidth = 0;
            System.Web.UI.WebControls.TableRow r;
            System.Web.UI.WebControls.TableCell c;
            r = new System.Web.UI.WebControls.TableRow();
            c = new System.Web.UI.WebControls.TableCell();
            c.ColumnSpan = 3;
            c.Controls.Add(new System.Web.UI.LiteralControl("<b>" + PellaLor.Enterprise.Web.Text.TextResourceBase.GetText(
                        this.LanguageID, TEXT_SECTION, (int)Filter.FILTERTEXT.WHITE_LIST_NOTE, TEXT[(int)Filter.FILTERTEXT.WHITE_LIST_NOTE]) + "</b>"));
            r.Cells.Add(c);
            _tblMain.Rows.Add(r);

            r = new System.Web.UI.WebControls.TableRow();
            c = new System.Web.UI.WebControls.TableCell();
            c.Controls.Add(new System.Web.UI.LiteralControl(PellaLor.Enterprise.Web.Text.TextResourceBase.GetText(
                        this.LanguageID, TEXT_SECTION, (int)Filter.FILTERTEXT.EMAIL, TEXT[(int)Filter.FILTERTEXT.EMAIL])));
            r.Controls.Add(c);
            c = new System.Web.UI.WebControls.TableCell();
            c.RowSpan = 7;
            c.Width = new System.Web.UI.WebControls.Unit(100);
            c.Controls.Add(new System.Web.UI.LiteralControl("&nbsp;&nbsp;&nbsp;"));
            r.Controls.Add(c);
            c = new System.Web.UI.WebControls.TableCell();
            c.ColumnSpan = 2;
            c.Controls.Add(new System.Web.UI.LiteralControl(PellaLor.Enterprise.Web.Text.TextResourceBase.GetText(
                        this.LanguageID, TEXT_SECTION, (int)Filter.FILTERTEXT.DOMAIN, TEXT[(int)Filter.FILTERTEXT.DOMAIN])));
            r.Controls.Add(c);
            _tblMain.Controls.Add(r);

            r = new System.Web.UI.WebControls.TableRow();
            c = new System.Web.UI.WebControls.TableCell();
            c.Width = new System.Web.UI.WebControls.Unit(100);
            c.Controls.Add(_lstWhiteListEmails);
            r.Controls.Add(c);

            c = new System.Web.UI.WebControls.TableCell();
            c.Width = new System.Web.UI.WebControls.Unit(100);
            c.Controls.Add(_lstWhiteListDomains);
            r.Controls.Add(c);
            _tblMain.Controls.Add(r);

            r = new System.Web.UI.WebControls.TableRow();
            c = new System.Web.UI.WebControls.TableCell();
            c.ColumnSpan = 3;
            c.Controls.Add(new System.Web.UI.LiteralControl("<hr width=\"100%\" size=1 noshade />"));
            r.Cells.Add(c);
            _tblMain.Rows.Add(r);

            r = new System.Web.UI.WebControls.TableRow();
            c = new System.Web.UI.WebControls.TableCell();
            c.ColumnSpan = 3;
            c.Controls.Add(new System.Web.UI.LiteralControl("<b>" + PellaLor.Enterprise.Web.Text.TextResourceBase.GetText(
                        this.LanguageID, TEXT_SECTION, (int)Filter.FILTERTEXT.BLACK_LIST_NOTE, TEXT[(int)Filter.FILTERTEXT.BLACK_LIST_NOTE]) + "</b>"));
            r.Cells.Add(c);
            _tblMain.Rows.Add(r);

            r = new System.Web.UI.WebControls.TableRow();
            c = new System.Web.UI.WebControls.TableCell();
            c.Controls.Add(new System.Web.UI.LiteralControl(PellaLor.Enterprise.Web.Text.TextResourceBase.GetText(
                this.LanguageID, TEXT_SECTION, (int)Filter.FILTERTEXT.EMAIL, TEXT[(int)Filter.FILTERTEXT.EMAIL])));
            r.Controls.Add(c);
            c = new System.Web.UI.WebControls.TableCell();
            c.ColumnSpan = 2;
            c.Controls.Add(new System.Web.UI.LiteralControl(PellaLor.Enterprise.Web.Text.TextResourceBase.GetText(
                this.LanguageID, TEXT_SECTION, (int)Filter.FILTERTEXT.DOMAIN, TEXT[(int)Filter.FILTERTEXT.DOMAIN])));
            r.Controls.Add(c);
            _tblMain.Controls.Add(r);

            r = new System.Web.UI.WebControls.TableRow();
            c = new System.Web.UI.WebControls.TableCell();
            c.Width = new System.Web.UI.WebControls.Unit(100);
            c.Controls.Add(_lstBlackListEmails);
            r.Controls.Add(c);

            c = new System.Web.UI.WebControls.TableCell();
            c.Width = new System.Web.UI.WebControls.Unit(100);
            c.Controls.Add(_lstBlackListDomains);
            r.Controls.Add(c);
            _tblMain.Controls.Add(r);

            this.Controls.Add(_tblMain);

            this.SetControlAdministrationStatus();
        }

        private void SenderFilterUserAdmin_Load(object sender, EventArgs e)
        {
            if (this.InitializeFilterAdmin)
            {
                string[] userWhiteListEmail;
                string[] userWhiteListDomain;
                string[] userBlackListEmail;
                string[] userBlackListDomain;

                SenderFilterConfiguration.SortUserFilterProperties(this.UserSettings, out userWhiteListEmail, out userWhiteListDomain, out userBlackListEmail, out userBlackListDomain);
                // The boxes are cleared before refilling so items restored from view state are not
                // added twice.
                this._lstWhiteListDomains.Items.Clear();
                this._lstWhiteListEmails.Items.Clear();
                this._lstBlackListDomains.Items.Clear();
                this._lstBlackListEmails.Items.Clear();

                AddEntriesToListbox(userWhiteListEmail, this._lstWhiteListEmails);
                AddEntriesToListbox(userWhiteListDomain, this._lstWhiteListDomains);
                AddEntriesToListbox(userBlackListEmail, this._lstBlackListEmails);
                AddEntriesToListbox(userBlackListDomain, this._lstBlackListDomains);
            }
        }

        /// <summary>
        /// Skips empty strings, because splitting an empty setting yields a single "" entry.
        /// </summary>
        private void AddEntriesToListbox(string[] entries, System.Web.UI.WebControls.ListBox ctrl)
        {
            foreach (String email in entries)
            {
                if (email.Length != 0)
                {
                    ctrl.Items.Add(email);
                }
            }
        }
    }
}
