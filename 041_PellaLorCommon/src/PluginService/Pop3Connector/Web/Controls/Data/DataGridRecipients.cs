/*
 * Builds a grid of plugin users with four columns: a hidden unique ID, a radio-button chooser, a
 * username and a full name. The constructor hands the base class four column states. CreateColumns
 * walks them in the same order and skips any marked NonExisting. Each visible template fills its
 * cell at data-binding time from the row's DataItem, cast to IPluginUser.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

using PellaLor.Common.Web.Controls.Data;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.PluginService.Pop3Connector.Resources.Text;

namespace PellaLor.Common.PluginService.Pop3Connector.Web.Controls.Data
{
  public sealed class DataGridRecipients : PellaLor.Common.Web.Controls.Data.ExDataGrid
  {
    /// <summary>
    /// The order of this array must match the order of the blocks in CreateColumns, so adding a
    /// column means adding an entry in both places.
    /// </summary>
    public DataGridRecipients() : 
      base(new ColumnState[] { ColumnState.ReadOnly, //Unique ID column
                               ColumnState.Editable, //Choose user column
                               ColumnState.Editable, //Username column
                               ColumnState.Editable //Fullname column
                             })
    {}

    public override void CreateColumns()
    {
      base.InitializeColumns();

      // The index advances inside each condition even when a column is skipped, which keeps every
      // block reading its own state.
      int columnStateIndex = 0;

      //Unique ID column
      if (_columnStates[columnStateIndex++] != ColumnState.NonExisting)
      {
        BoundColumn colUniqueID = new BoundColumn();
        // Hidden, so the UniqueID stays with each row in the grid without being displayed.
        colUniqueID.Visible = false;
        colUniqueID.DataField = "UniqueID";
        colUniqueID.HeaderText = "UniqueID";
        this.Columns.Add(colUniqueID);
      }
      //Choose user column
      if (_columnStates[columnStateIndex++] != ColumnState.NonExisting)
      {
        TemplateColumn colChoose = new TemplateColumn();
        // This column's header shows an image instead of text.
        colChoose.HeaderTemplate = new CImageHeaderTemplate("img/pellaloricon.gif");
        colChoose.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
        colChoose.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
        colChoose.ItemTemplate = new CTemplateChooseUserColumn();
        this.Columns.Add(colChoose);
		  }
			//Username column
			if (_columnStates[columnStateIndex++] != ColumnState.NonExisting)
			{
				TemplateColumn colUsername = new TemplateColumn();
				colUsername.HeaderText = Pop3TextResource.GetText(this.LanguageID, (int)Pop3TextResources.Username);
				colUsername.ItemTemplate = new CTemplaceUsername();
				this.Columns.Add(colUsername);
			}
			//Fullname column
			if (_columnStates[columnStateIndex++] != ColumnState.NonExisting)
			{
				TemplateColumn colFullname = new TemplateColumn();
				colFullname.HeaderText = Pop3TextResource.GetText(this.LanguageID, (int)Pop3TextResources.Fullname);
				colFullname.ItemTemplate = new CTemplaceFullname();
				this.Columns.Add(colFullname);
			}

      _columnsCreated = true;
    }
    
    #region Templates

		private class CTemplateChooseUserColumn : ITemplate
		{
			public CTemplateChooseUserColumn() {}
			
			public void InstantiateIn(System.Web.UI.Control container)
			{
				// The text is set in the DataBinding handler because the row's DataItem is only
				// available while binding.
				LiteralControl lit = new LiteralControl();
				lit.DataBinding += new EventHandler(OnDataBinding);
				container.Controls.Add(lit);
			}

			private static void OnDataBinding(object sender, EventArgs e)
			{
				LiteralControl l = (LiteralControl)sender;
				// The naming container is the grid row. The cast throws if the template is used
				// outside a DataGrid.
				DataGridItem c = (DataGridItem)l.NamingContainer;
        IPluginUser user = c.DataItem as IPluginUser;
        // Every row's radio shares the name "rdbUserID", so the browser allows one selection and
        // posts only that user's UniqueID. A DataItem that is not an IPluginUser gives null and
        // throws here.
        l.Text = "<input type=\"radio\" value=\"" + ((IPluginUserDirectoryEntity) user).UniqueID + "\" " +
             "name=\"rdbUserID\"/>";
			}
		}
		
		private sealed class CTemplaceUsername : ITemplate
		{
			public CTemplaceUsername() {}
			public void InstantiateIn(Control container) 
			{
				Literal lbl = new Literal();
				lbl.DataBinding += new System.EventHandler(lbl_DataBinding);
				container.Controls.Add(lbl);
			}
			
			private static void lbl_DataBinding(object sender, System.EventArgs e)
			{
        Literal lbl = sender as Literal;
				DataGridItem c = lbl.NamingContainer as DataGridItem;
        IPluginUser user = c.DataItem as IPluginUser;
        // The username is HTML-encoded and padded with a leading non-breaking space.
        lbl.Text = "&nbsp;" + Functions.HtmlEncode(user.Username);
			}
		}
		
		private sealed class CTemplaceFullname : ITemplate
		{
			public CTemplaceFullname() {}
			public void InstantiateIn(Control container) 
			{
				Literal lbl = new Literal();
				lbl.DataBinding += new System.EventHandler(lbl_DataBinding);
				container.Controls.Add(lbl);
			}
			
			private static void lbl_DataBinding(object sender, System.EventArgs e)
			{
        Literal lbl = sender as Literal;
				DataGridItem c = lbl.NamingContainer as DataGridItem;
        IPluginUser user = c.DataItem as IPluginUser;
        // The full name is read as Name through the IPluginUserDirectoryEntity interface, encoded
        // and padded like the username column.
        lbl.Text = "&nbsp;" + Functions.HtmlEncode(((IPluginUserDirectoryEntity) user).Name);
			}
		}
    #endregion
  }
}
