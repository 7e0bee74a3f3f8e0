/*
 * Shows mailboxes inside ModalDialogIntelligentRoutingChooseUsers and adds a checkbox column for
 * picking the mailboxes that take part in intelligent routing. At data binding, each checkbox is
 * ticked when its mailbox's UniqueID is in the dialog's IntelligentRoutingMailboxIDs. Each
 * checkbox also carries that ID as its input value. The grid's column set comes from the base
 * class through DataGridTypeEnum.IntelligentRoutingChooseUsers.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Data;
using PellaLor.Enterprise.Administration.Controls.Data;
using PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.Web.Controls.ModalDialogs;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.Web.Controls.Data
{
    public sealed class DataGridIntelligentRoutingChooseUsers : DataGridMailboxesBase
    {
        #region Internal members

        /// <summary>
        /// Owning dialog; it holds the selection list that the checkbox template reads.
        /// </summary>
        private readonly ModalDialogIntelligentRoutingChooseUsers _parent;

        /// <summary>
        /// Read through to the dialog on every access, so each binding pass sees the dialog's
        /// current selection.
        /// </summary>
        internal List<Guid> IntelligentRoutingMailboxIDs
        {
            get
            {
                return _parent.IntelligentRoutingMailboxIDs;
            }
        }

        #endregion

        #region Public members

        public DataGridIntelligentRoutingChooseUsers(ModalDialogIntelligentRoutingChooseUsers parent)
            : base(DataGridTypeEnum.IntelligentRoutingChooseUsers)
        {
            _parent = parent;
        }

        /// <summary>
        /// Passes the enabled state of the choose-mailboxes checkbox column, located by its column
        /// index, to the base grid's checkbox helpers in both directions.
        /// </summary>
        public List<string> ChooseUserEnabled
        {
            get
            {
                return CheckboxEnabled(
                    GetColumnTypeIndex(ColumnTypeEnum.IntelligentRoutingChooseMailboxes));
            }
            set
            {
                SetCheckboxEnabled(GetColumnTypeIndex(ColumnTypeEnum.IntelligentRoutingChooseMailboxes), value);
            }
        }

        #endregion

        #region Overriden members

        /// <summary>
        /// Builds the checkbox column only for the IntelligentRoutingChooseMailboxes type.
        /// Invisible columns and all other types go to the base implementation.
        /// </summary>
        protected override DataGridColumn CreateColumn(ColumnInfo columnInfo)
        {
            if (columnInfo.State != ExDataGrid.ColumnState.Invisible)
            {
                var colInfo = columnInfo.Type;
                if (colInfo == ColumnTypeEnum.IntelligentRoutingChooseMailboxes)
                {
                    return new TemplateColumn
                    {
                        ItemStyle =
                        {
                            HorizontalAlign = HorizontalAlign.Center,
                            VerticalAlign = VerticalAlign.Top,
                            Width = Unit.Pixel(30)
                        },
                        ItemTemplate = new CTemplateIntelligentRoutingChooseUsersCheckBoxColumn(this)
                    };
                }
            }
            return base.CreateColumn(columnInfo);
        }

        #endregion

        #region Private classes

        /// <summary>
        /// Creates one CheckBox per cell and keeps a reference to the grid so binding can reach the
        /// dialog's selected IDs.
        /// </summary>
        private sealed class CTemplateIntelligentRoutingChooseUsersCheckBoxColumn : ITemplate
        {
            private readonly DataGridIntelligentRoutingChooseUsers _parent;

            public CTemplateIntelligentRoutingChooseUsersCheckBoxColumn(DataGridIntelligentRoutingChooseUsers parent)
            {
                _parent = parent;
            }

            public void InstantiateIn(Control container)
            {
                var chk = new CheckBox();
                chk.DataBinding += chk_DataBinding;
                container.Controls.Add(chk);
            }

            private void chk_DataBinding(object sender, EventArgs e)
            {
                var chk = sender as CheckBox;
                var dgrdItem = chk.NamingContainer as DataGridItem;

                var mailBox = ExDataGrid.GetObject<IPluginUser>(dgrdItem);
                // A linear Contains over the list, so the box is ticked only if this row's
                // UniqueID appears in it.
                chk.Checked = _parent.IntelligentRoutingMailboxIDs.Contains(mailBox.UniqueID);
                // InputAttributes renders on the input element itself, so a checked box posts the
                // mailbox Guid string as its form value instead of the default "on".
                chk.InputAttributes.Add("value", mailBox.UniqueID.ToString());
            }
        }

        #endregion
    }
}
