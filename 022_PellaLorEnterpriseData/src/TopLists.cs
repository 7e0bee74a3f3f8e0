using System;
using System.Data;
using System.Runtime.Serialization;

namespace PellaLor.Enterprise.Data
{
  /// <summary>
  /// The mailboxes with the most processed, blocked and ignored mails of a period (GetPeriodTopStatistics): one
  /// TopStatistics row per mailbox and kind ("Processed", "Blocked", "Ignored") with its unique ID, name and count.
  /// </summary>
  [Serializable]
  public class TopLists : DataSet
  {
    public TopLists()
    {
      DataSetName = "TopLists";
      Tables.Add(new TopStatisticsDataTable());
    }

    protected TopLists(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }

    public TopStatisticsDataTable TopStatistics
    {
      get { return (TopStatisticsDataTable)Tables["TopStatistics"]; }
    }

    [Serializable]
    public sealed class TopStatisticsDataTable : DataTable
    {
      public TopStatisticsDataTable()
        : base("TopStatistics")
      {
        Columns.Add("UniqueID", typeof(string));
        Columns.Add("Name", typeof(string));
        Columns.Add("Count", typeof(long));
        Columns.Add("Type", typeof(string));
      }

      public DataRow AddTopStatisticsRow(string uniqueID, string name, long count, string type)
      {
        return Rows.Add(uniqueID, name, count, type);
      }
    }
  }
}
