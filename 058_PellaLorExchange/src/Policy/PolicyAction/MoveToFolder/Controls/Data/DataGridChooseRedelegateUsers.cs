/*
 * Shows users in a data grid so that one can be picked with a radio button, then reads the picked
 * user's ID back from the posted form. CreateColumns adds up to five columns: a hidden unique ID,
 * the radio selector, a type icon, the username and the full name. Each column is skipped when its
 * entry in _columnStates is Hidden. Every cell is filled by a nested ITemplate that adds a literal
 * and sets its text in a DataBinding handler from the row's DataItem. All radio inputs share the
 * name rdbUserID, which is the form field ChosenUserID reads.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using DataGrid = PellaLor.Common.Web.Controls.Data.DataGrid;

using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Web.Controls.Data;
using PellaLor.Common;
using PellaLor.Common.UserDirectory;
using PellaLor.Exchange.UserDirectory;
using PellaLor.Exchange.Plugin.v1.Client;

using Text = PellaLor.Common.Resources.Text;

namespace PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.Controls.Data
{
    public sealed class DataGridChooseRedelegateUsers : DataGrid
    {
        /// <summary>
        /// Radio inputs sharing one name post only the checked input's value, so this yields the
        /// chosen user's UniqueID. It returns Guid.Empty when nothing was checked, and a value that
        /// is not GUID text makes the Guid constructor throw FormatException.
        /// </summary>
        internal Guid ChosenUserID
        {
            get
            {
                string userID = this.Page.Request["rdbUserID"];
                return string.IsNullOrEmpty(userID) ? Guid.Empty : new Guid(userID);
            }
        }

        public override void CreateColumns()
        {
            // Called before _columnStates is read below.
            base.InitializeColumns();
            // idx advances on every check, hidden or not, so each column keeps a fixed slot: 0
            // UniqueID, 1 selector, 2 type icon, 3 username, 4 full name. For example, hiding slot
            // 2 still has the username read slot 3.
            int idx = 0;

            if (_columnStates[idx++] != DataGrid.ColumnState.Hidden)
            {
                BoundColumn uidColumn = new BoundColumn();
                // The column is added for binding but its cells are not rendered.
                uidColumn.Visible = false;
                uidColumn.DataField = "UniqueID";
                uidColumn.HeaderText = "UniqueID";
                this.Columns.Add(uidColumn);
            }

            if (_columnStates[idx++] != DataGrid.ColumnState.Hidden)
            {
                TemplateColumn templChooseColumn = new TemplateColumn();
                templChooseColumn.HeaderTemplate = new CImageHeaderTemplate(
                    "images/pellaloricon.gif");
                templChooseColumn.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
                templChooseColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                templChooseColumn.ItemStyle.Width = Unit.Pixel(30);
                // Renders the radio input that ChosenUserID later reads back.
                templChooseColumn.ItemTemplate = new CTemplateChooseUserColumn();
                this.Columns.Add(templChooseColumn);
            }

            if (_columnStates[idx++] != DataGrid.ColumnState.Hidden)
            {
                TemplateColumn typeCol = new TemplateColumn();
                typeCol.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                typeCol.ItemStyle.VerticalAlign = VerticalAlign.Top;
                typeCol.ItemStyle.Width = Unit.Pixel(30);

                typeCol.ItemTemplate = new CTemplateUserType();
                this.Columns.Add(typeCol);
            }

            if (_columnStates[idx++] != DataGrid.ColumnState.Hidden)
            {
                TemplateColumn usernameColumn = new TemplateColumn();
                usernameColumn.HeaderText = Text.CommonPhrases.GetText(this.LanguageID, 178);
                usernameColumn.ItemTemplate = new CTemplaceUsername();
                this.Columns.Add(usernameColumn);
            }

            if (_columnStates[idx++] != DataGrid.ColumnState.Hidden)
            {
                TemplateColumn fullnameColumn = new TemplateColumn();
                fullnameColumn.HeaderText = Text.CommonPhrases.GetText(this.LanguageID, 197);
                fullnameColumn.ItemTemplate = new CTemplaceFullname();
                this.Columns.Add(fullnameColumn);
            }

            // set flags
            _columnsCreated = true;
        }

        #region CTemplateChooseUserColumn

        /// <summary>
        /// Emits raw radio-input HTML whose value is the row user's UniqueID. Because this is not a
        /// server control, the selection comes back only through Request in ChosenUserID and not
        /// through control state.
        /// </summary>
        private sealed class CTemplateChooseUserColumn : ITemplate
        {
            //A simple control is created
            //with a DataBinding handler
            public void InstantiateIn(Control container)
            {
                LiteralControl l = new LiteralControl();
                l.DataBinding += new EventHandler(OnDataBinding);
                container.Controls.Add(l);
            }

            private static void OnDataBinding(Object sender, EventArgs e)
            {
                LiteralControl l = (LiteralControl)sender;
                // The literal's naming container is the row's DataGridItem, whose DataItem is the
                // object bound to that row.
                DataGridItem container = (DataGridItem)l.NamingContainer;

                // update user ID radio button
                IPluginUser pluginUser = container.DataItem as IPluginUser;
                l.Text = "<input type=\"radio\" value=\"" + pluginUser.UniqueID +
                    "\" name=\"rdbUserID\"/>";
            }
        }

        /// <summary>
        /// Maps the row's user type to a 16x16 icon under Configuration.WebResourcesPath.
        /// Mail-enabled usergroups and usergroups share users_16x16.png.
        /// </summary>
        private sealed class CTemplateUserType : ITemplate
        {
            //A simple control is created
            //with a DataBinding handler
            public void InstantiateIn(Control container)
            {
                LiteralControl l = new LiteralControl();
                l.DataBinding += new EventHandler(OnDataBinding);
                container.Controls.Add(l);
            }

            private static void OnDataBinding(Object sender, EventArgs e)
            {
                LiteralControl l = (LiteralControl)sender;
                DataGridItem container = (DataGridItem)l.NamingContainer;

                // This template reads the row as IExchangeUser for UserType, while the other
                // templates use IPluginUser.
                IExchangeUser user = container.DataItem as IExchangeUser;

                string imagePath = string.Empty;
                switch (user.UserType)
                {
                    case UserTypeEnum.UserMailbox:
                        imagePath = Configuration.WebResourcesPath + "web/images/user_16x16.png";
                        break;

                    case UserTypeEnum.MailEnabledContact:
                        imagePath = Configuration.WebResourcesPath + "web/images/user_contact_16x16.png";
                        break;

                    case UserTypeEnum.MailEnabledUser:
                        imagePath = Configuration.WebResourcesPath + "web/images/user_delete_16x16.png";
                        break;

                    case UserTypeEnum.MailEnabledUsergroup:
                        imagePath = Configuration.WebResourcesPath + "web/images/users_16x16.png";
                        break;

                    case UserTypeEnum.PublicFolder:
                        imagePath = Configuration.WebResourcesPath + "web/images/folder_16x16.png";
                        break;

                    case UserTypeEnum.Usergroup:
                        imagePath = Configuration.WebResourcesPath + "web/images/users_16x16.png";
                        break;

                    case UserTypeEnum.DisabledUserMailbox:
                        imagePath = Configuration.WebResourcesPath + "web/images/disableduser_16x16.png";
                        break;

                    case UserTypeEnum.RoomMailbox:
                        imagePath = Configuration.WebResourcesPath + "web/images/roommailbox_16x16.png";
                        break;

                    case UserTypeEnum.EquipmentMailbox:
                        imagePath = Configuration.WebResourcesPath + "web/images/equipmailbox_16x16.png";
                        break;

                    case UserTypeEnum.LinkedMailbox:
                        imagePath = Configuration.WebResourcesPath + "web/images/linkedmailbox_16x16.png";
                        break;
                }

                // A type with no case leaves imagePath empty, so no text is set and the cell stays
                // blank.
                if ( imagePath.Length > 0 )
                    l.Text = "<img src=\"" + imagePath + "\" style=\"border-width:0px;\" align=\"middle\" vspace=\"1\"/>";
            }

        }

        #endregion

        #region CTemplaceUsername

        /// <summary>
        /// Shows the username with a leading non-breaking space, HTML-encoded so that the name
        /// renders as text rather than markup.
        /// </summary>
        private sealed class CTemplaceUsername : ITemplate
        {
            //A simple control is created
            //with a DataBinding handler
            public void InstantiateIn(Control container)
            {
                Literal l = new Literal();
                l.DataBinding += new EventHandler(lbl_DataBinding);
                container.Controls.Add(l);
            }

            private static void lbl_DataBinding(object sender, EventArgs e)
            {
                Literal l = sender as Literal;
                DataGridItem container = l.NamingContainer as DataGridItem;
                IPluginUser user = container.DataItem as IPluginUser;
                l.Text = "&nbsp;" + Functions.HtmlEncode(user.Username);
            }
        }

        #endregion

        #region CTemplaceFullname

        /// <summary>
        /// Same as the username column, but binds the user's Name.
        /// </summary>
        private sealed class CTemplaceFullname : ITemplate
        {
            //A simple control is created
            //with a DataBinding handler
            public void InstantiateIn(Control container)
            {
                Literal l = new Literal();
                l.DataBinding += new EventHandler(lbl_DataBinding);
                container.Controls.Add(l);
            }

            private static void lbl_DataBinding(object sender, EventArgs e)
            {
                Literal l = sender as Literal;
                DataGridItem container = l.NamingContainer as DataGridItem;
                IPluginUser user = container.DataItem as IPluginUser;
                l.Text = "&nbsp;" + Functions.HtmlEncode(user.Name);
            }
        }

        #endregion
    }
}
