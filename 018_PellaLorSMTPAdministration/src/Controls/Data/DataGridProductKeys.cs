/*
 * Lists product keys in a data grid with seven columns built in a fixed order, where each column
 * can be left out through its entry in the column states. Each row is filled by item templates.
 * Every template adds one Image or Literal to its cell and hooks that control's DataBinding event.
 * The handler then reads the row's LicenseData.ProductKeyData and sets the control's value.
 * Headers and other texts come from DataGridProductKeysTextResources by language and numeric
 * index, and the expires-in column is the default sort.
 */
namespace PellaLor.SMTP.Administration.Controls.Data
{
  using System;
  using System.Web.UI;
  using System.Web.UI.WebControls;

  using PellaLor.Common;
  using PellaLor.Common.License;
  using PellaLor.Common.Resources.Text;
  using PellaLor.Common.Web.Controls;
  using PellaLor.Common.Web.Controls.Data;
  using PellaLor.SMTP.License;

  using PellaLor.SMTP.Administration.Resources.Text;
  using SortableColumn = PellaLor.Common.Web.Controls.SortableColumn;

  /// <summary>
  /// Column states are matched to columns by position, so the seven states given to the base
  /// constructor follow the same order as the blocks in CreateColumns.
  /// </summary>
  public sealed class DataGridProductKeys : PellaLor.Common.Web.Controls.Data.DataGrid
  {
    /// <summary>
    /// The grid as the pages create it: every one of its 7 columns shown.
    /// </summary>
    public DataGridProductKeys()
      : base(new ColumnState[] { ColumnState.ENABLED, ColumnState.ENABLED, ColumnState.ENABLED, ColumnState.ENABLED, ColumnState.ENABLED, ColumnState.ENABLED, ColumnState.ENABLED })
    {
    }

    /// <summary>
    /// Calls base.InitializeColumns before adding any column, and sets _columnsCreated only after
    /// the last block has run.
    /// </summary>
    public override void CreateColumns()
    {
      base.InitializeColumns();
      // Each block advances columnIdx whether or not its column is added, so each state keeps
      // pointing at the same column. For example, if state 1 is Excluded, the type column is
      // skipped and the ProductKey block still reads state 2.
      int columnIdx = 0;

      // column: status image
      if (this._columnStates[columnIdx++] != ColumnState.Excluded)
      {
        TemplateColumn objCol = new TemplateColumn();
        // Text indexes 0 to 6 are the seven headers in column order, 7 to 9 are the status image
        // texts, and 10 is the expires-in format text.
        objCol.HeaderText = DataGridProductKeysTextResources.GetText(this.LanguageID, 0);
        objCol.HeaderStyle.Wrap = false;
        objCol.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
        objCol.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
        objCol.ItemStyle.VerticalAlign = VerticalAlign.Top;

        // The three texts are passed in the order in use, reserved for future use, expired,
        // matching the constructor's parameters.
        objCol.ItemTemplate =
          new CTemplateStatusColumn(
            DataGridProductKeysTextResources.GetText(this.LanguageID, 7),
            DataGridProductKeysTextResources.GetText(this.LanguageID, 8),
            DataGridProductKeysTextResources.GetText(this.LanguageID, 9));

        this.Columns.Add(objCol);
      }

      // column: type image
      if (this._columnStates[columnIdx++] != ColumnState.Excluded)
      {
        TemplateColumn objCol = new TemplateColumn();
        objCol.HeaderText = DataGridProductKeysTextResources.GetText(this.LanguageID, 1);
        objCol.HeaderStyle.Wrap = false;
        objCol.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
        objCol.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
        objCol.ItemStyle.VerticalAlign = VerticalAlign.Top;

        objCol.ItemTemplate = new CTemplateTypeColumn();

        this.Columns.Add(objCol);
      }

      // column: ProductKey
      if (this._columnStates[columnIdx++] != ColumnState.Excluded)
      {
        // The second argument is the sort name this column is registered under, alongside the
        // shared click handler and the SortableColumnsDictionary.
        SortableColumn objCol =
          new SortableColumn(
            DataGridProductKeysTextResources.GetText(this.LanguageID, 2),
            "ProductKey",
            this.OnSortColumnImageClick,
            this.SortableColumnsDictionary,
            this.LanguageID);

        objCol.HeaderStyle.Wrap = false;
        objCol.ItemStyle.VerticalAlign = VerticalAlign.Top;
        objCol.ItemStyle.Wrap = false;

        objCol.ItemTemplate = new CTemplateProductKeyColumn();

        this.Columns.Add(objCol);
      }

      // column: mailbox count
      if (this._columnStates[columnIdx++] != ColumnState.Excluded)
      {
        // A plain TemplateColumn rather than a SortableColumn, so the mailbox count, like the two
        // image columns, offers no sort header.
        TemplateColumn objCol = new TemplateColumn();
        objCol.HeaderText = DataGridProductKeysTextResources.GetText(this.LanguageID, 3);
        objCol.HeaderStyle.Wrap = false;
        objCol.ItemStyle.VerticalAlign = VerticalAlign.Top;

        objCol.ItemTemplate = new CTemplateMailboxCountColumn();

        this.Columns.Add(objCol);
      }

      // column: valid from
      if (this._columnStates[columnIdx++] != ColumnState.Excluded)
      {
        SortableColumn objCol =
          new SortableColumn(
            DataGridProductKeysTextResources.GetText(this.LanguageID, 4),
            "ValidFrom",
            this.OnSortColumnImageClick,
            this.SortableColumnsDictionary,
            this.LanguageID);
        // Assigns the same text index 4 that was already given to the constructor.
        objCol.HeaderText = DataGridProductKeysTextResources.GetText(this.LanguageID, 4);
        objCol.HeaderStyle.Wrap = false;

        objCol.ItemTemplate =
          new CTemplateValidDateColumn(
            CTemplateValidDateColumn.ValidDateTypeColumnEnum.ValidFrom,
            DataGridProductKeysTextResources.GetText(this.LanguageID, 10));

        objCol.ItemStyle.VerticalAlign = VerticalAlign.Top;
        objCol.ItemStyle.Wrap = false;

        this.Columns.Add(objCol);
      }

      // column: valid to
      if (this._columnStates[columnIdx++] != ColumnState.Excluded)
      {
        SortableColumn objCol =
          new SortableColumn(
            DataGridProductKeysTextResources.GetText(this.LanguageID, 5),
            "ValidTo",
            this.OnSortColumnImageClick,
            this.SortableColumnsDictionary,
            this.LanguageID);
        objCol.HeaderStyle.Wrap = false;

        objCol.ItemTemplate =
          new CTemplateValidDateColumn(
            CTemplateValidDateColumn.ValidDateTypeColumnEnum.ValidTo,
            DataGridProductKeysTextResources.GetText(this.LanguageID, 10));

        objCol.ItemStyle.VerticalAlign = VerticalAlign.Top;
        objCol.ItemStyle.Wrap = false;

        this.Columns.Add(objCol);
      }

      // column: expires in
      if (this._columnStates[columnIdx++] != ColumnState.Excluded)
      {
        SortableColumn objCol =
          new SortableColumn(
            DataGridProductKeysTextResources.GetText(this.LanguageID, 6),
            "ExpiresIn",
            this.OnSortColumnImageClick,
            this.SortableColumnsDictionary,
            this.LanguageID);
        // Only the expires-in column is marked as the default sort column.
        objCol.DefaultSortColumn = true;
        objCol.HeaderStyle.Wrap = false;

        objCol.ItemTemplate =
          new CTemplateValidDateColumn(
            CTemplateValidDateColumn.ValidDateTypeColumnEnum.ExpiresIn,
            DataGridProductKeysTextResources.GetText(this.LanguageID, 10));

        objCol.ItemStyle.VerticalAlign = VerticalAlign.Top;
        objCol.ItemStyle.Wrap = false;

        this.Columns.Add(objCol);
      }

      this._columnsCreated = true;
    }

    /// <summary>
    /// Chooses a coloured flag image and its alternate text from the key's validity dates and InUse
    /// flag.
    /// </summary>
    private sealed class CTemplateStatusColumn : PellaLor.Common.Web.Controls.Data.DataGrid.CDataGridTemplate
    {
      public CTemplateStatusColumn(string altInUse, string altReservedForFutureUse, string altExpired)
      {
        this._altInUse = altInUse;
        this._altReservedForFutureUse = altReservedForFutureUse;
        this._altExpired = altExpired;
      }

      #region implemented CDataGridTemplate

      /// <summary>
      /// Runs for each row cell. The image stays empty until the row is data bound.
      /// </summary>
      public override void InstantiateIn(Control container)
      {
        Image objImage = new Image();
        objImage.ImageAlign = ImageAlign.Middle;
        objImage.Style["padding"] = "1px";
        objImage.DataBinding += new EventHandler(OnDataBinding);
        container.Controls.Add(objImage);
      }

      /// <summary>
      /// Checks run in this order: a start in the future gives yellow, an end in the past gives
      /// red, then InUse gives green. A key that is current but not in use also gets red with the
      /// expired text. For example, a key valid from yesterday to next month with InUse false shows
      /// red. Both dates are compared against DateTime.UtcNow.
      /// </summary>
      public void OnDataBinding(Object sender, EventArgs e)
      {
        Image imageStatus = sender as Image;
        // The image's NamingContainer is the grid row, and that row's DataItem holds the bound
        // record.
        DataGridItem container = imageStatus.NamingContainer as DataGridItem;

        // If the item is not a ProductKeyData, the as cast yields null and reading ValidFrom
        // throws a NullReferenceException.
        LicenseData.ProductKeyData data = container.DataItem as LicenseData.ProductKeyData;

        if (data.ValidFrom > DateTime.UtcNow)
        {
          imageStatus.ImageUrl = "/images/flag_yellow.gif";
          imageStatus.AlternateText = this._altReservedForFutureUse;
        }
        else
        {
          if (data.ValidTo < DateTime.UtcNow)
          {
            imageStatus.ImageUrl = "/images/flag_red.gif";
            imageStatus.AlternateText = this._altExpired;
          }
          else
          {
            if (data.InUse)
            {
              imageStatus.ImageUrl = "/images/flag_green.gif";
              imageStatus.AlternateText = this._altInUse;
            }
            else
            {
              imageStatus.ImageUrl = "/images/flag_red.gif";
              imageStatus.AlternateText = this._altExpired;
            }
          }
        }
      }

      #endregion

      #region fields

      private string _altInUse;
      private string _altReservedForFutureUse;
      private string _altExpired;

      #endregion
    }

    /// <summary>
    /// Picks a product icon from the key type flags.
    /// </summary>
    private sealed class CTemplateTypeColumn : PellaLor.Common.Web.Controls.Data.DataGrid.CDataGridTemplate
    {
      #region implemented CDataGridTemplate

      public override void InstantiateIn(Control container)
      {
        Image objImage = new Image();
        objImage.ImageAlign = ImageAlign.Middle;
        objImage.Style["padding"] = "1px";
        objImage.DataBinding += new EventHandler(OnDataBinding);
        container.Controls.Add(objImage);
      }

      /// <summary>
      /// KeyType is tested as a bit set, and the gateway flag is checked first. A key carrying both
      /// flags therefore shows the gateway icon, and a key with neither flag leaves ImageUrl unset.
      /// These paths are relative to the page, while the status flags use root paths.
      /// </summary>
      public void OnDataBinding(Object sender, EventArgs e)
      {
        Image imageStatus = sender as Image;
        DataGridItem container = imageStatus.NamingContainer as DataGridItem;

        PellaLor.Common.License.LicenseKeyTypeEnum type =
          (container.DataItem as LicenseData.ProductKeyData).KeyType;

        if ((type & SMTPLicenseKeyTypeEnum.SMTPGatewayServer) ==
          SMTPLicenseKeyTypeEnum.SMTPGatewayServer)
        {
          imageStatus.ImageUrl = @"images/PellaLorIcon.gif";
        }
        else
        {
          if ((type & SMTPLicenseKeyTypeEnum.VIRUSfighterServer) ==
            SMTPLicenseKeyTypeEnum.VIRUSfighterServer)
          {
            imageStatus.ImageUrl = @"images/VIRUSfighterIcon.gif";
          }
        }
      }

      #endregion
    }

    /// <summary>
    /// Implements ITemplate directly instead of deriving from CDataGridTemplate like the other
    /// templates.
    /// </summary>
    private sealed class CTemplateProductKeyColumn : ITemplate
    {
      #region implemented ITemplate

      public void InstantiateIn(Control container)
      {
        Literal literal = new Literal();
        literal.DataBinding += new EventHandler(this.lit_DataBinding);
        container.Controls.Add(literal);
      }

      private void lit_DataBinding(object sender, EventArgs e)
      {
        Literal literal = sender as Literal;
        DataGridItem container = literal.NamingContainer as DataGridItem;

        LicenseData.ProductKeyData data = container.DataItem as LicenseData.ProductKeyData;

        // The key string is written as the Literal's text without change.
        literal.Text = data.ProductKey;
      }

      #endregion
    }

    /// <summary>
    /// Shows the key's mailbox count as text.
    /// </summary>
    private sealed class CTemplateMailboxCountColumn : ITemplate
    {
      #region implemented ITemplate

      public void InstantiateIn(Control container)
      {
        Literal literal = new Literal();
        literal.DataBinding += new EventHandler(this.lit_DataBinding);
        container.Controls.Add(literal);
      }

      private void lit_DataBinding(object sender, EventArgs e)
      {
        Literal literal = sender as Literal;
        DataGridItem container = literal.NamingContainer as DataGridItem;

        LicenseData.ProductKeyData data = container.DataItem as LicenseData.ProductKeyData;

        // Convert.ToString formats the count with the current culture.
        literal.Text = Convert.ToString(data.Mailboxes);
      }

      #endregion
    }

    /// <summary>
    /// A single template class serves the valid from, valid to and expires-in columns, chosen by
    /// the type given at construction.
    /// </summary>
    private sealed class CTemplateValidDateColumn :
    PellaLor.Common.Web.Controls.Data.DataGrid.CDataGridTemplate
    {
      /// <summary>
      /// The values are compared in OnDataBinding to pick which field to show.
      /// </summary>
      internal enum ValidDateTypeColumnEnum : byte
      {
        ValidFrom = 0,
        ValidTo = 1,
        ExpiresIn = 2
      }

      /// <summary>
      /// expiresInTxt is used only by the ExpiresIn column, as a format string.
      /// </summary>
      public CTemplateValidDateColumn(ValidDateTypeColumnEnum type, string expiresInTxt)
      {
        this._type = type;
        this._expiresInTxt = expiresInTxt;
      }

      #region implemented CDataGridTemplate

      public override void InstantiateIn(Control container)
      {
        Literal objLiteral = new Literal();
        objLiteral.DataBinding += new EventHandler(OnDataBinding);
        container.Controls.Add(objLiteral);
      }

      public void OnDataBinding(Object sender, EventArgs e)
      {
        Literal objLiteral = sender as Literal;
        DataGridItem objContainer = objLiteral.NamingContainer as DataGridItem;

        LicenseData.ProductKeyData objData = objContainer.DataItem as LicenseData.ProductKeyData;

        if (this._type == ValidDateTypeColumnEnum.ValidFrom)
        {
          // The stored value is converted with ToLocalTime to the server's local time zone and
          // shown in 24-hour form to the minute.
          objLiteral.Text = objData.ValidFrom.ToLocalTime().ToString("yyyy-MM-dd HH:mm");
        }
        else
        {
          if (this._type == ValidDateTypeColumnEnum.ValidTo)
          {
            objLiteral.Text = objData.ValidTo.ToLocalTime().ToString("yyyy-MM-dd HH:mm");
          }
          else
          {
            if (this._type == ValidDateTypeColumnEnum.ExpiresIn)
            {
              // ExpiresIn is inserted at the placeholder of the format text from index 10. If the
              // type matches none of the three branches, the Literal stays empty.
              objLiteral.Text = String.Format(this._expiresInTxt, objData.ExpiresIn);
            }
          }
        }
      }

      #endregion

      #region fields

      /// <summary>
      /// Both fields are set once in the constructor and shared by every row this template renders.
      /// </summary>
      private ValidDateTypeColumnEnum _type;
      private string _expiresInTxt;

      #endregion
    }
  }
}
