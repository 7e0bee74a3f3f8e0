/*
 * Builds a product-key data grid from seven optional template columns and fills each cell as a row
 * binds to a LicenseData.ProductKeyData item. CreateColumns checks each column's slot in the base
 * class's _columnStates array and adds a TemplateColumn with localized header text only when that
 * slot is not Deactivated. Each nested template's InstantiateIn puts one Literal or Image into the
 * cell and hooks its DataBinding event. That handler reaches the row's DataItem through the
 * control's NamingContainer. The status and date columns compare the key's ValidFrom and ValidTo
 * with the current UTC time, so both are treated as UTC values.
 */
namespace PellaLor.Enterprise.Administration.Controls.Data
{
  using System;
  using System.Web.UI;
  using System.Web.UI.WebControls;
  using PellaLor.Common.License;
  using PellaLor.Enterprise.Administration.Pages.Administration.ProductKeys;
  using PellaLor.Common.Web.Controls;
  using PellaLor.Common.Web.Controls.Data;
  using PellaLor.Enterprise.Administration.Resources.Text;

  /// <summary>
  /// Displays a data grid with product keys.
  /// </summary>
  public sealed class DataGridProductKeys : ExDataGrid
  {
    #region ColumnIndexes
    /// <summary>
    /// Status column index.
    /// </summary>
    private const int _ICOLUMN_STATUS = 0;

    /// <summary>
    /// Key type column index.
    /// </summary>
    private const int _ICOLUMN_TYPE = 1;

    /// <summary>
    /// Product key column index.
    /// </summary>
    private const int _ICOLUMN_PRODUCTKEY = 2;

    /// <summary>
    /// Number of mailboxes column index.
    /// </summary>
    private const int _ICOLUMN_MAILBOXCOUNT = 3;

    /// <summary>
    /// Valid from column index.
    /// </summary>
    private const int _ICOLUMN_VALIDFROM = 4;

    /// <summary>
    /// Valid to column index.
    /// </summary>
    private const int _ICOLUMN_VALIDTO = 5;

    /// <summary>
    /// Expires in column index.
    /// </summary>
    private const int _ICOLUMN_EXPIRES = 6;
    #endregion
    #region Constructors
    /// <summary>
    /// Initializes a new instance of the DataGridProductKeys class.
    /// </summary>
    public DataGridProductKeys()
      : base(new ColumnState[8])
    {
    }
    #endregion

    #region CreateColumns
    /// <summary>
    /// Initializes the data grid columns (default columns unless restored from saved settings).
    /// </summary>
    public override void CreateColumns()
    {
      // Runs before any _columnStates check below, so the state array the checks read is the one
      // the base class has just set up, whether defaults or restored settings.
      base.InitializeColumns();

      #region Status column
      // A column is added only when its slot is not Deactivated, so the _ICOLUMN_ constants index
      // the state array and not positions in Columns. If the status column is skipped, for
      // example, the key type column becomes Columns[0].
      if (_columnStates[_ICOLUMN_STATUS] != ColumnState.Deactivated)
      {
        TemplateColumn column = new TemplateColumn();
        // The three alternate texts (IDs 7, 8 and 9) must stay in the constructor's order of
        // in-use, reserved-for-future-use and expired, because the status template assigns them by
        // position.
        column.ItemTemplate = new CTemplateStatusColumn(
          DataGridProductKeysTextResources.GetText(LanguageID, 7),
          DataGridProductKeysTextResources.GetText(LanguageID, 8),
          DataGridProductKeysTextResources.GetText(LanguageID, 9));
        // Header text IDs 0 to 6 follow the same order as the _ICOLUMN_ constants.
        column.HeaderText = DataGridProductKeysTextResources.GetText(LanguageID, 0);
        column.HeaderStyle.Wrap = false;
        column.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
        column.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
        column.ItemStyle.VerticalAlign = VerticalAlign.Top;

        Columns.Add(column);
      }
      #endregion

      #region Key type column
      if (_columnStates[_ICOLUMN_TYPE] != ColumnState.Deactivated)
      {
        TemplateColumn column = new TemplateColumn();
        column.ItemTemplate = new CTemplateTypeColumn();
        column.HeaderText = DataGridProductKeysTextResources.GetText(LanguageID, 1);
        column.HeaderStyle.Wrap = false;
        column.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
        column.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
        column.ItemStyle.VerticalAlign = VerticalAlign.Top;

        Columns.Add(column);
      }
      #endregion

      #region Product key column
      // Unlike the status and type columns, this column keeps default left alignment.
      // ItemStyle.Wrap is false so a product key is never broken across lines.
      if (_columnStates[_ICOLUMN_PRODUCTKEY] != ColumnState.Deactivated)
      {
        TemplateColumn column = new TemplateColumn();
        column.ItemTemplate = new CTemplateProductKeyColumn();
        column.HeaderText = DataGridProductKeysTextResources.GetText(LanguageID, 2);
        column.HeaderStyle.Wrap = false;
        column.ItemStyle.VerticalAlign = VerticalAlign.Top;
        column.ItemStyle.Wrap = false;

        Columns.Add(column);
      }
      #endregion

      #region Number of mailboxes column
      if (_columnStates[_ICOLUMN_MAILBOXCOUNT] != ColumnState.Deactivated)
      {
        TemplateColumn column = new TemplateColumn();
        column.ItemTemplate = new CTemplateMailboxCountColumn();
        column.HeaderText = DataGridProductKeysTextResources.GetText(LanguageID, 3);
        column.HeaderStyle.Wrap = false;
        column.ItemStyle.VerticalAlign = VerticalAlign.Top;

        Columns.Add(column);
      }
      #endregion

      #region Valid from column
      if (_columnStates[_ICOLUMN_VALIDFROM] != ColumnState.Deactivated)
      {
        TemplateColumn column = new TemplateColumn();
        // All three date columns share CTemplateValidDateColumn, and the enum value picks what
        // each shows. Text ID 10 is passed to each of them but is only read in the ExpiresIn case.
        column.ItemTemplate = new CTemplateValidDateColumn(CTemplateValidDateColumn.ValidDateTypeColumnEnum.ValidFrom,
          DataGridProductKeysTextResources.GetText(LanguageID, 10));
        column.HeaderText = DataGridProductKeysTextResources.GetText(LanguageID, 4);
        column.HeaderStyle.Wrap = false;
        column.ItemStyle.VerticalAlign = VerticalAlign.Top;
        column.ItemStyle.Wrap = false;

        Columns.Add(column);
      }
      #endregion

      #region Valid to column
      if (_columnStates[_ICOLUMN_VALIDTO] != ColumnState.Deactivated)
      {
        TemplateColumn column = new TemplateColumn();
        column.ItemTemplate = new CTemplateValidDateColumn(CTemplateValidDateColumn.ValidDateTypeColumnEnum.ValidTo,
          DataGridProductKeysTextResources.GetText(LanguageID, 10));
        column.HeaderText = DataGridProductKeysTextResources.GetText(LanguageID, 5);
        column.HeaderStyle.Wrap = false;
        column.ItemStyle.VerticalAlign = VerticalAlign.Top;
        column.ItemStyle.Wrap = false;

        Columns.Add(column);
      }
      #endregion

      #region Expires in column
      if (_columnStates[_ICOLUMN_EXPIRES] != ColumnState.Deactivated)
      {
        TemplateColumn column = new TemplateColumn();
        column.ItemTemplate = new CTemplateValidDateColumn(CTemplateValidDateColumn.ValidDateTypeColumnEnum.ExpiresIn,
          DataGridProductKeysTextResources.GetText(LanguageID, 10));
        column.HeaderText = DataGridProductKeysTextResources.GetText(LanguageID, 6);
        column.HeaderStyle.Wrap = false;
        column.ItemStyle.VerticalAlign = VerticalAlign.Top;
        column.ItemStyle.Wrap = false;

        Columns.Add(column);
      }
      #endregion

      // Set only after every active column has been added, recording in the base class that the
      // column set is complete.
      _columnsCreated = true;
    }

    #region CTemplateProductKeyColumn
    /// <summary>
    /// A plain ITemplate rather than a CDataGridTemplate. It renders the key string as it is held
    /// in the data item.
    /// </summary>
    private sealed class CTemplateProductKeyColumn : ITemplate
    {
      public CTemplateProductKeyColumn()
      {
      }

      /// <summary>
      /// Called for each row's cell. The text is filled in later by the DataBinding handler,
      /// because the row's DataItem is only available during binding.
      /// </summary>
      public void InstantiateIn(Control container)
      {
        Literal literal = new Literal();
        literal.DataBinding += new EventHandler(lit_DataBinding);
        container.Controls.Add(literal);
      }

      /// <summary>
      /// Static because it needs no template state. The sender is the Literal created in
      /// InstantiateIn, and its NamingContainer is the DataGridItem of the row being bound.
      /// </summary>
      private static void lit_DataBinding(object sender, EventArgs e)
      {
        Literal literal = sender as Literal;
        DataGridItem dataGridItem = literal.NamingContainer as DataGridItem;
        // The grid's data source must hold ProductKeyData items. With any other item type, the
        // cast yields null and the next line throws NullReferenceException.
        LicenseData.ProductKeyData productKeyData = dataGridItem.DataItem as LicenseData.ProductKeyData;

        literal.Text = productKeyData.ProductKey;
      }
    }
    #endregion

    #region CTemplateMailboxCountColumn
    private sealed class CTemplateMailboxCountColumn : ITemplate
    {
      public CTemplateMailboxCountColumn()
      {
      }

      public void InstantiateIn(Control container)
      {
        Literal literal = new Literal();
        literal.DataBinding += new EventHandler(lit_DataBinding);
        container.Controls.Add(literal);
      }

      private static void lit_DataBinding(object sender, EventArgs e)
      {
        Literal literal = sender as Literal;
        DataGridItem dataGridItem = literal.NamingContainer as DataGridItem;
        LicenseData.ProductKeyData productKeyData = dataGridItem.DataItem as LicenseData.ProductKeyData;

        // Mailboxes is converted with Convert.ToString and not formatted further.
        literal.Text = Convert.ToString(productKeyData.Mailboxes);
      }
    }
    #endregion

    #region CTemplateStatusColumn
    /// <summary>
    /// Template for the status column.
    /// </summary>
    private sealed class CTemplateStatusColumn : CDataGridTemplate
    {
      /// <summary>
      /// Localized alternate texts, captured once in CreateColumns and reused for every row this
      /// template binds.
      /// </summary>
      private readonly string _altInUse;
      private readonly string _altReservedForFutureUse;
      private readonly string _altExpired;

      public CTemplateStatusColumn(string altInUse, string altReservedForFutureUse, string altExpired)
      {
        _altInUse = altInUse;
        _altReservedForFutureUse = altReservedForFutureUse;
        _altExpired = altExpired;
      }

      /// <summary>
      /// Each row gets one Image with 1px padding. Its URL and alternate text are chosen when the
      /// row binds.
      /// </summary>
      public override void InstantiateIn(Control container)
      {
        Image img = new Image();
        img.ImageAlign = ImageAlign.Middle;
        img.Style["padding"] = "1px";
        img.DataBinding += new EventHandler(OnDataBinding);
        container.Controls.Add(img);
      }

      /// <summary>
      /// Instance method, unlike the type column's handler, because it reads the alternate-text
      /// fields.
      /// </summary>
      private void OnDataBinding(object sender, EventArgs e)
      {
        // Get the image object instantiated by the databinding event.
        Image img = sender as Image;
        DataGridItem dataGridItem = img.NamingContainer as DataGridItem;

        LicenseData.ProductKeyData productKeyData = dataGridItem.DataItem as LicenseData.ProductKeyData;

        // The order of the tests decides the flag. A key not yet valid is yellow even if InUse is
        // true. A key past ValidTo is red even if InUse is true. Only a key inside its validity
        // window is green or red according to InUse. For example, ValidFrom tomorrow with InUse
        // true gives the yellow flag.
        if (productKeyData.ValidFrom > DateTime.UtcNow)
        {
          img.ImageUrl = ASPNetHelper.GetSolutionWebImage("flag_yellow.png");
          img.AlternateText = _altReservedForFutureUse;
        }
        else if (productKeyData.ValidTo < DateTime.UtcNow)
        {
          img.ImageUrl = ASPNetHelper.GetSolutionWebImage("flag_red.png");
          img.AlternateText = _altExpired;
        }
        else if (productKeyData.InUse == true)
        {
          img.ImageUrl = ASPNetHelper.GetSolutionWebImage("flag_green.png");
          img.AlternateText = _altInUse;
        }
        else
        {
          //InUse == false
          img.ImageUrl = ASPNetHelper.GetSolutionWebImage("flag_red.png");
          // A key inside its validity window that is not in use gets the same red flag and expired
          // text as an expired key.
          img.AlternateText = _altExpired;
        }
      }
    }
    #endregion

    #region CTemplateTypeColumn
    /// <summary>
    /// Template for the key type column.
    /// </summary>
    private sealed class CTemplateTypeColumn : CDataGridTemplate
    {
      /// <summary>
      /// Same image setup as the status column. Only the image URL differs, and no alternate text
      /// is set.
      /// </summary>
      public override void InstantiateIn(Control container)
      {
        Image img = new Image();
        img.ImageAlign = ImageAlign.Middle;
        img.Style["padding"] = "1px";
        img.DataBinding += new EventHandler(OnDataBinding);
        container.Controls.Add(img);
      }

      /// <summary>
      /// Static handler: the icon depends only on the row's KeyType.
      /// </summary>
      private static void OnDataBinding(object sender, EventArgs e)
      {
        // Get the image object instantiated by the databinding event.
        Image img = sender as Image;
        DataGridItem dataGridItem = img.NamingContainer as DataGridItem;

        LicenseKeyTypeEnum keyType = (dataGridItem.DataItem as LicenseData.ProductKeyData).KeyType;
        // A license helper is obtained from EnterpriseTypeProvider by the key "LICENSEHELPER" on
        // every row bind. If the created object is not an EnterpriseLicenseHelper, the as-cast
        // gives null.
        EnterpriseLicenseHelper licenseHelper = EnterpriseTypeProvider.CreateObject("LICENSEHELPER") as EnterpriseLicenseHelper;

        img.ImageUrl = licenseHelper.GetProductKeyTypeIcon(keyType);
      }
    }
    #endregion

    /// <summary>
    /// Renders one of three date views of a product key as text, selected by the enum value given
    /// at construction.
    /// </summary>
    private sealed class CTemplateValidDateColumn : CDataGridTemplate
    {
      /// <summary>
      /// ValidDate column types.
      /// </summary>
      internal enum ValidDateTypeColumnEnum : byte
      {
        /// <summary>
        /// Show ValidFrom.
        /// </summary>
        ValidFrom = 0,

        /// <summary>
        /// Show ValidTo.
        /// </summary>
        ValidTo = 1,

        /// <summary>
        /// Show days until Expire.
        /// </summary>
        ExpiresIn = 2,
      }

      /// <summary>
      /// Fixed per column instance, so one template object always renders the same date view for
      /// every row.
      /// </summary>
      private readonly ValidDateTypeColumnEnum _type;
      /// <summary>
      /// Format string for the ExpiresIn view. The day count is passed to it as format argument 0.
      /// </summary>
      private readonly string _expiresInTxt;

      /// <summary>
      /// Creates a valid date column, from type = ValidDateTypeColumnEnum.
      /// </summary>
      /// <param name="type">ValidDateTypeColumnEnum.</param>
      /// <param name="expiresInTxt">ExpireInTxt.</param>
      public CTemplateValidDateColumn(ValidDateTypeColumnEnum type, string expiresInTxt)
      {
        _type = type;
        _expiresInTxt = expiresInTxt;
      }

      public override void InstantiateIn(Control container)
      {
        Literal literal = new Literal();
        literal.DataBinding += new EventHandler(OnDataBinding);
        container.Controls.Add(literal);
      }

      private void OnDataBinding(object sender, EventArgs e)
      {
        // Get the literal object instantiated by the databinding event.
        Literal literal = sender as Literal;
        DataGridItem dataGridItem = literal.NamingContainer as DataGridItem;

        LicenseData.ProductKeyData productKeyData = dataGridItem.DataItem as LicenseData.ProductKeyData;

        // Both dates are converted from UTC to the server's local time and written as four-digit
        // year, month, day, then 24-hour hour and minute.
        if (_type == ValidDateTypeColumnEnum.ValidFrom)
        {
          literal.Text = productKeyData.ValidFrom.ToLocalTime().ToString("yyyy-MM-dd HH:mm");
        }
        else if (_type == ValidDateTypeColumnEnum.ValidTo)
        {
          literal.Text = productKeyData.ValidTo.ToLocalTime().ToString("yyyy-MM-dd HH:mm");
        }
        else if (_type == ValidDateTypeColumnEnum.ExpiresIn)
        {
          // The difference to now is in local time, and the cast truncates toward zero. For
          // example, 3.7 days left gives 3, and 0.5 days past expiry gives 0. Only after more than
          // a full day past expiry does a negative number such as -1 appear.
          literal.Text = string.Format(_expiresInTxt, (int)((productKeyData.ValidTo.ToLocalTime()-DateTime.Now).TotalDays));
        }
      }
    }
    #endregion
  }
}
