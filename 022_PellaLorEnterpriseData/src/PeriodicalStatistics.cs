using System;
using System.Data;
using System.Runtime.Serialization;

namespace PellaLor.Enterprise.Data
{
  /// <summary>
  /// The mail statistics of a period as the data providers read them (GetPeriodStatistics, GetPeriodUserStatistics): one
  /// PeriodStatistics row for whom they are counted ("GLOBAL" or a user's unique ID) with the StatisticsData rows under
  /// it, one per time stamp, filter and user group, and the StatisticsConfiguration row with the user group's money-saved
  /// ratio and currency symbol.
  /// </summary>
  [Serializable]
  public class PeriodicalStatistics : DataSet
  {
    public PeriodicalStatistics()
    {
      DataSetName = "PeriodicalStatistics";
      Tables.Add(new PeriodStatisticsDataTable());
      Tables.Add(new StatisticsDataDataTable());
      Tables.Add(new StatisticsConfigurationDataTable());
      Relations.Add("PeriodStatistics_StatisticsData", PeriodStatistics.Columns["PeriodStatistics_Id"], StatisticsData.Columns["PeriodStatistics_Id"]);
    }

    protected PeriodicalStatistics(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }

    public PeriodStatisticsDataTable PeriodStatistics
    {
      get { return (PeriodStatisticsDataTable)Tables["PeriodStatistics"]; }
    }

    public StatisticsDataDataTable StatisticsData
    {
      get { return (StatisticsDataDataTable)Tables["StatisticsData"]; }
    }

    public StatisticsConfigurationDataTable StatisticsConfiguration
    {
      get { return (StatisticsConfigurationDataTable)Tables["StatisticsConfiguration"]; }
    }

    [Serializable]
    public sealed class PeriodStatisticsDataTable : DataTable
    {
      public PeriodStatisticsDataTable()
        : base("PeriodStatistics")
      {
        DataColumn id = Columns.Add("PeriodStatistics_Id", typeof(int));
        id.AutoIncrement = true;
        Columns.Add("UniqueID", typeof(string));
        Columns.Add("Username", typeof(string));
        Columns.Add("Fullname", typeof(string));
        Columns.Add("Email", typeof(string));
        Columns.Add("UserGroupID", typeof(int));
      }

      public PeriodStatisticsRow AddPeriodStatisticsRow(string uniqueID, string username, string fullname, string email, int userGroupID)
      {
        PeriodStatisticsRow row = (PeriodStatisticsRow)NewRow();
        row["UniqueID"] = uniqueID;
        row["Username"] = username;
        row["Fullname"] = fullname;
        row["Email"] = email;
        row["UserGroupID"] = userGroupID;
        Rows.Add(row);
        return row;
      }

      protected override Type GetRowType()
      {
        return typeof(PeriodStatisticsRow);
      }

      protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
      {
        return new PeriodStatisticsRow(builder);
      }
    }

    public sealed class PeriodStatisticsRow : DataRow
    {
      internal PeriodStatisticsRow(DataRowBuilder builder)
        : base(builder)
      {
      }

      public string UniqueID { get { return (string)this["UniqueID"]; } set { this["UniqueID"] = value; } }
      public int UserGroupID { get { return (int)this["UserGroupID"]; } set { this["UserGroupID"] = value; } }
    }

    [Serializable]
    public sealed class StatisticsDataDataTable : DataTable
    {
      public StatisticsDataDataTable()
        : base("StatisticsData")
      {
        Columns.Add("TimeStamp", typeof(DateTime));
        Columns.Add("FilterGUID", typeof(string));
        Columns.Add("Processed", typeof(long));
        Columns.Add("Blocked", typeof(long));
        Columns.Add("Ignored", typeof(long));
        Columns.Add("UserBlocked", typeof(long));
        Columns.Add("UserUnBlocked", typeof(long));
        Columns.Add("UserGroupID", typeof(int));
        Columns.Add("PeriodStatistics_Id", typeof(int));
      }

      public DataRow AddStatisticsDataRow(DateTime timeStamp, string filterGUID, long processed, long blocked, long ignored, long userBlocked, long userUnBlocked, int userGroupID, PeriodStatisticsRow parentPeriodStatisticsRow)
      {
        return Rows.Add(timeStamp, filterGUID, processed, blocked, ignored, userBlocked, userUnBlocked, userGroupID, parentPeriodStatisticsRow == null ? null : parentPeriodStatisticsRow["PeriodStatistics_Id"]);
      }
    }

    [Serializable]
    public sealed class StatisticsConfigurationDataTable : DataTable
    {
      public StatisticsConfigurationDataTable()
        : base("StatisticsConfiguration")
      {
        Columns.Add("MoneySaveRatio", typeof(float));
        Columns.Add("MoneySavedCurrencySymbol", typeof(string));
      }

      public DataRow AddStatisticsConfigurationRow(float moneySaveRatio, string moneySavedCurrencySymbol)
      {
        return Rows.Add(moneySaveRatio, moneySavedCurrencySymbol);
      }
    }
  }
}
