/*
 * Renders a list of usergroups as a grid with name, company and system mail address columns plus
 * configure and delete buttons, and passes button clicks on to the page through two public events.
 * The base grid gets one state per column, and CreateColumns walks those states in the same order
 * it builds the columns, adding a column only when its state is not Hidden. Each cell is drawn by
 * a small template that, on data binding, reads the row's data item as an IUsergroup. The button
 * templates store the usergroup ID in the button's CommandArgument, so click subscribers can tell
 * which row was clicked.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Web.Controls.Data;
using SortableColumn = PellaLor.Common.Web.Controls.Data.SortableColumn;
using PellaLor.Common.UserDirectory;
using PellaLor.Common;
using PellaLor.Common.Resources.Text;
using PellaLor.Enterprise.Resources.Text;

namespace PellaLor.Enterprise.Administration.Controls.Data
{
    public sealed class DataGridUsergroups : ExDataGrid, IEnterpriseTextSection
    {
        #region Private Constants
        /// <summary>
        /// Section key under which this grid's translated header texts are looked up.
        /// </summary>
        private const string TEXT_SECTION = "EnterpriseDataGridUsergroups";
        #endregion

        #region Text constants
        /// <summary>
        /// Built-in header texts, indexed by the TextID constants below; an entry's position must
        /// match its constant.
        /// </summary>
        private static readonly string[] TEXT = new[]
                {
                    "Name", 
                    "System mail address", 
                    "Company" 
                };

        private const int TextIDName = 0;
        private const int TextIDSystemMailAddress = 1;
        private const int TextIDCompany = 2;

        #endregion

        #region Constructor
        /// <summary>
        /// One state per column, in the order CreateColumns checks them: the usergroup ID column
        /// first, then name, company, system mail address, configure and delete. Adding or
        /// reordering a column means changing this array and CreateColumns together.
        /// </summary>
        public DataGridUsergroups()
            :
                base(
                    new ColumnState[]
                        {
                            ColumnState.Hidden,
                            ColumnState.Optional,
                            ColumnState.Optional,
                            ColumnState.Optional,
                            ColumnState.Optional,
                            ColumnState.Optional
                        })
        {

        }
        #endregion

        #region IEnterpriseTextSection Members
        private string GetText(int textID)
        {
            // The TEXT entry at the same index is evaluated before the call, so a textID outside
            // 0..2 throws IndexOutOfRangeException before any lookup happens.
            return TextResource.GetText(LanguageID, TEXT_SECTION, textID, TEXT[textID]);
        }
        #endregion

        #region Events

        /// <summary>
        /// Raised when a row's configure button is clicked; sender is that ExImageButton, whose
        /// CommandArgument holds the row's UsergroupID as a string.
        /// </summary>
        public event EventHandler ConfigureUsergroupClick;
        /// <summary>
        /// Raised for a row's delete button, with the same sender and CommandArgument as
        /// ConfigureUsergroupClick.
        /// </summary>
        public event EventHandler DeleteUsergroupClick;

        #endregion

        #region ExDataGrid Overrides
        public override void CreateColumns()
        {
            // Called before _columnStates is read below.
            InitializeColumns();
            // Position in _columnStates. Every block increments it exactly once, whether or not it
            // adds its column, so later blocks stay aligned with their states.
            int index = 0;

            // Hidden
            if (_columnStates[index++] != ColumnState.Hidden)
            {
                // Kept invisible even when added; it only carries the UsergroupID field.
                Columns.Add(
                    new BoundColumn
                        {
                            Visible = false,
                            DataField = "UsergroupID",
                            HeaderText = "UsergroupID"
                        });
            }

            // Optional
            if (_columnStates[index++] != ColumnState.Hidden)
            {
                // The header comes from the translated Name text, and the column sorts by the
                // "Name" key; it is the only column flagged as the default sort.
                SortableColumn sortableColumn = SortableColumn.CreateTextColumn(GetText(TextIDName), "Name", OnSortColumnImageClick, SortableColumnsDictionary, LanguageID);
                sortableColumn.DefaultSortColumn = true;
                sortableColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
                sortableColumn.ItemStyle.VerticalAlign = VerticalAlign.Middle; 
                sortableColumn.ItemTemplate = new CTemplateUsergroupName();
                Columns.Add(sortableColumn);
            }

            // Optional
            if (_columnStates[index++] != ColumnState.Hidden)
            {
                // Sorts by the "CompanyName" key; the template fills each cell with
                // IUsergroup.CompanyName.
                SortableColumn sortableColumn = SortableColumn.CreateTextColumn(GetText(TextIDCompany), "CompanyName", OnSortColumnImageClick, SortableColumnsDictionary, LanguageID);
                sortableColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
                sortableColumn.ItemStyle.VerticalAlign = VerticalAlign.Middle; 
                sortableColumn.ItemTemplate = new CTemplateUsergroupCompanyName();
                Columns.Add(sortableColumn);
            }

            // Optional
            if (_columnStates[index++] != ColumnState.Hidden)
            {
                // A plain TemplateColumn, so unlike name and company this column offers no
                // sorting.
                TemplateColumn templateColumn = new TemplateColumn();
                templateColumn.HeaderText = GetText(TextIDSystemMailAddress);
                templateColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
                templateColumn.ItemStyle.VerticalAlign = VerticalAlign.Middle;
                templateColumn.ItemTemplate = new CTemplateUsergroupSystemFromAddress();
                Columns.Add(templateColumn);
            }

            // Optional
            if (_columnStates[index++] != ColumnState.Hidden)
            {
                TemplateColumn templateColumn = new TemplateColumn();
                templateColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                templateColumn.ItemStyle.VerticalAlign = VerticalAlign.Middle;
                // The same translated word serves as the header and as the button's text.
                templateColumn.HeaderText = CommonPhrases.GetText(LanguageID, CommonPhrases.Configure);
                // Every row's button shares this handler, so the clicked row is known only from
                // the button's CommandArgument.
                templateColumn.ItemTemplate =
                    new CTemplateUsergroupButton(templateColumn.HeaderText, OnConfigureUsergroupClick);
                Columns.Add(templateColumn);
            }

            // Optional
            if (_columnStates[index++] != ColumnState.Hidden)
            {
                TemplateColumn templateColumn = new TemplateColumn();
                templateColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                templateColumn.ItemStyle.VerticalAlign = VerticalAlign.Middle;
                templateColumn.HeaderText = CommonPhrases.GetText(LanguageID, CommonPhrases.Delete);
                // The delete template also disables the button on the default usergroup's row.
                templateColumn.ItemTemplate =
                    new CTemplateDeleteUsergroupButton(templateColumn.HeaderText, OnDeleteUsergroupClick);

                Columns.Add(templateColumn);
            }
            // Base-grid flag, set only after every column block has run.
            _columnsCreated = true;
        }
        #endregion

        #region Event Handlers
        private void OnConfigureUsergroupClick(object sender, EventArgs e)
        {
            // Clicks are forwarded only when sender is an ExImageButton and at least one handler
            // is attached; otherwise they are dropped silently. The sender and arguments are
            // passed on as received.
            ExImageButton button = sender as ExImageButton;
            if (button != null && ConfigureUsergroupClick != null)
                ConfigureUsergroupClick(sender, e);
        }

        private void OnDeleteUsergroupClick(object sender, EventArgs e)
        {
            // Same rule as the configure handler.
            ExImageButton button = sender as ExImageButton;
            if (button != null && DeleteUsergroupClick != null)
                DeleteUsergroupClick(sender, e);
        }
        #endregion

        #region Inner Class - CTemplateUsergroupName
        /// <summary>
        /// Cell template for the name column: adds one Literal per cell and fills it during data
        /// binding.
        /// </summary>
        private sealed class CTemplateUsergroupName : ITemplate
        {
            public CTemplateUsergroupName()
            {
            }

            public void InstantiateIn(Control container)
            {
                Literal lit = new Literal();
                lit.DataBinding += lbl_DataBinding;
                container.Controls.Add(lit);
            }

            private static void lbl_DataBinding(Object sender, EventArgs e)
            {
                Literal lit = (Literal)sender;
                // The Literal's naming container is the row's DataGridItem, whose DataItem is the
                // bound object.
                DataGridItem container = (DataGridItem)lit.NamingContainer;
                // Bound items must be IUsergroup; for anything else the as-cast gives null, and
                // reading Name below throws NullReferenceException.
                IUsergroup usergroup = container.DataItem as IUsergroup;
                
                // HTML-encoded because a Literal writes its Text into the page as is.
                lit.Text = Functions.HtmlEncode(usergroup.Name);
            }
        }
        #endregion

        #region Inner Class - CTemplateUsergroupCompanyName
        /// <summary>
        /// Same pattern as the name template, applied to CompanyName.
        /// </summary>
        private sealed class CTemplateUsergroupCompanyName : ITemplate
        {
            public CTemplateUsergroupCompanyName()
            {
            }

            public void InstantiateIn(Control container)
            {
                Literal lit = new Literal();
                lit.DataBinding += lbl_DataBinding;
                container.Controls.Add(lit);
            }

            private static void lbl_DataBinding(Object sender, EventArgs e)
            {
                Literal lit = (Literal)sender;
                DataGridItem container = (DataGridItem)lit.NamingContainer;
                IUsergroup usergroup = container.DataItem as IUsergroup;

                lit.Text = Functions.HtmlEncode(usergroup.CompanyName);
            }
        }
        #endregion

        #region Inner Class - CTemplateUsergroupSystemFromAddress
        /// <summary>
        /// Same pattern again, for the usergroup's SystemFromAddress shown under the system mail
        /// address header.
        /// </summary>
        private sealed class CTemplateUsergroupSystemFromAddress : ITemplate
        {
            public CTemplateUsergroupSystemFromAddress()
            {
            }

            public void InstantiateIn(Control container)
            {
                Literal lit = new Literal();
                lit.DataBinding += lbl_DataBinding;
                container.Controls.Add(lit);
            }

            private static void lbl_DataBinding(Object sender, EventArgs e)
            {
                Literal lit = (Literal)sender;
                DataGridItem container = (DataGridItem)lit.NamingContainer;
                IUsergroup usergroup = container.DataItem as IUsergroup;

                lit.Text = Functions.HtmlEncode(usergroup.SystemFromAddress);
            }
        }
        #endregion

        #region Inner Class - CTemplateUsergroupButton
        /// <summary>
        /// Button template for the configure column and base of the delete template. It keeps the
        /// text and click handler given by CreateColumns and applies them to each new
        /// ExImageButton.
        /// </summary>
        private class CTemplateUsergroupButton : CDataGridTemplate
        {
            private readonly string _text;
            private readonly EventHandler _evtHandler;

            public CTemplateUsergroupButton(string text, EventHandler evtHandler)
            {
                _text = text;
                _evtHandler = evtHandler;
            }

            #region ITemplate Members

            public override void InstantiateIn(Control container)
            {
                ExImageButton lit = new ExImageButton();
                lit.Text = _text;
                lit.Click += _evtHandler;
                lit.DataBinding += OnDataBinding;
                container.Controls.Add(lit);
            }
            #endregion

            /// <summary>
            /// Virtual so the delete template can add its own rule while binding.
            /// </summary>
            protected virtual void OnDataBinding(Object sender, EventArgs e)
            {
                ExImageButton lit = (ExImageButton)sender;
                DataGridItem container = (DataGridItem)lit.NamingContainer;
                IUsergroup usergroup = container.DataItem as IUsergroup;
                // The ID is stored as a string, so subscribers must parse it back from
                // CommandArgument.
                lit.CommandArgument = Convert.ToString(usergroup.UsergroupID);
            }
        }
        #endregion

        #region Inner Class - CTemplateDeleteUsergroupButton
        /// <summary>
        /// Delete button template: binds like its base class and also disables the button on the
        /// default usergroup's row.
        /// </summary>
        private sealed class CTemplateDeleteUsergroupButton : CTemplateUsergroupButton
        {
            public CTemplateDeleteUsergroupButton(string text, EventHandler evtHandler)
                :
                    base(text, evtHandler)
            {
            }

            /// <summary>
            /// Repeats the base binding instead of calling it, so any change to how the base sets
            /// CommandArgument must be made here too.
            /// </summary>
            protected override void OnDataBinding(object sender, EventArgs e)
            {
                ExImageButton lit = (ExImageButton)sender;
                DataGridItem container = (DataGridItem)lit.NamingContainer;
                IUsergroup usergroup = container.DataItem as IUsergroup;
                lit.CommandArgument = Convert.ToString(usergroup.UsergroupID);
                // The default usergroup cannot be deleted from this grid, because its button is
                // rendered disabled.
                if (usergroup.UsergroupID == PluginUsergroupConstants.DEFAULT_USERGROUPID)
                    lit.Enabled = false;
            }
        }
        #endregion
    }
}
