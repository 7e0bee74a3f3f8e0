using System;
using System.Data;
using System.Runtime.Serialization;

namespace PellaLor.Enterprise.Data
{
  /// <summary>
  /// The product keys the engine's administration hands the administration site (IAdminInteraction.GetProductKeys). Its
  /// typed tables come from a schema that the line does not hold and no class of the line reads them, so it is a plain data set
  /// of the tables the engine fills.
  /// </summary>
  [Serializable]
  public class ProductKeys : DataSet
  {
    public ProductKeys()
    {
      DataSetName = "ProductKeys";
      Tables.Add(new ProductKeyDataTable());
    }

    // the ProductKey table that the older administration site's licence checks read (045 BasePage: a key of a
    // product type that is valid now, or runs out within seven days)
    public ProductKeyDataTable ProductKey
    {
      get { return (ProductKeyDataTable)Tables["ProductKey"]; }
    }

    [Serializable]
    public class ProductKeyDataTable : DataTable
    {
      public ProductKeyDataTable() : base("ProductKey")
      {
        Columns.Add("ProductKey", typeof(string));
        Columns.Add("ProductType", typeof(int));
        Columns.Add("ValidFrom", typeof(DateTime));
        Columns.Add("ValidTo", typeof(DateTime));
      }

      protected ProductKeyDataTable(SerializationInfo info, StreamingContext context) : base(info, context)
      {
      }

      protected override Type GetRowType()
      {
        return typeof(ProductKeyRow);
      }

      protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
      {
        return new ProductKeyRow(builder);
      }
    }

    public class ProductKeyRow : DataRow
    {
      internal ProductKeyRow(DataRowBuilder builder) : base(builder)
      {
      }

      public int ProductType { get { return (int)this["ProductType"]; } }
      public DateTime ValidFrom { get { return (DateTime)this["ValidFrom"]; } }
      public DateTime ValidTo { get { return (DateTime)this["ValidTo"]; } }
    }

    /// <summary>Read back into the typed table, whose rows the site casts to ProductKeyRow (the data set travels as its diffgram).</summary>
    protected ProductKeys(SerializationInfo info, StreamingContext context)
      : this()
    {
      ReadXml(new System.IO.StringReader((string)info.GetValue("XmlDiffGram", typeof(string))), XmlReadMode.DiffGram);
    }
  }
}
