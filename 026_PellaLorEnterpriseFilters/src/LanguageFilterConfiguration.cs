/*
 * Holds a user group's language filter settings in fields and moves them to and from a one-row
 * DataSet that the user group configuration keeps under SW_MODULE_GUID. The constructor calls
 * LoadSettings, which resets the fields to defaults, reads the row through GetSettings and derives
 * from the block type whether filtering runs. GetSettings returns the stored set, rebuilt onto the
 * standard five columns when its columns differ. When nothing is stored, it returns a new row
 * built from the current fields. SetSettings stores a new set and reloads, with a ReaderWriterLock
 * around the fields, and BuildLanguageDataSet reads the embedded language code list.
 */
using System;
using System.Data;
using System.Collections.Specialized;
using System.Text;
using System.Xml;
using PellaLor.Enterprise;
using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.Resources;

namespace PellaLor.Enterprise.Filters
{
  /// <summary>
  /// This class represents the language filter configuration of a user group
  /// </summary>
  public class LanguageFilterConfiguration : FilterConfiguration
  {
    /// <summary>
    /// Stored as a short in the blocktype column; UNKNOWN is only the value before the first load,
    /// and DISABLED makes InitializeFilterProperties switch both filter passes off.
    /// </summary>
    internal enum BLOCKTYPE                                         : short
                                                                    {
                                                                      UNKNOWN = -1,
                                                                      BLOCK_ALL_BUT= 0,
                                                                      ALLOW_ALL_BUT= 1,
                                                                      DISABLED = 2,
                                                                      // the names the filter (LanguageFilter) gives the lists' kinds
                                                                      IGNORE_ALL = BLOCK_ALL_BUT,
                                                                      ALLOW_ALL = ALLOW_ALL_BUT
                                                                    }
    /// <summary>
    /// Stored as a short in the mailProcessType column, with PROCESS_ALL_MAILS as the default.
    /// </summary>
    internal enum MAILPROCESSTYPE                                   : short
                                                                    {
                                                                      PROCESS_ALL_MAILS = 0,
                                                                      PROCESS_ONLY_BELOW= 1
                                                                    }

    //GUID = Global Unique Identifier              
    internal const string             SW_MODULE_GUID               = "{7505D15D-07D7-4860-A95D-98E8E7BFA5AA}";
        
    /// <summary>
    /// Default threshold, used both for the field and for the row SetDefaultSettings builds.
    /// </summary>
    internal const int                DEFAULT_THRESHOOLD           = 60;

    /// <summary>
    /// Schema-only template shared by all instances; CreateDataSet fills it on first use and hands
    /// out clones of it.
    /// </summary>
    protected static DataSet          DefaultSettings              = null;
    
    internal BLOCKTYPE                Blocktype                    = BLOCKTYPE.UNKNOWN;
    /// <summary>
    /// Language codes, sorted ascending by ParseLCID, and stored in the lcid column as one string
    /// joined by ';'.
    /// </summary>
    internal int[]                    LCIDs                        = null;
    internal MAILPROCESSTYPE          MailProcessType              = MAILPROCESSTYPE.PROCESS_ALL_MAILS;
    /// <summary>
    /// Held in bytes, while the stored mailMaxSize column is in kilobytes: a stored 100 becomes
    /// 102400 here.
    /// </summary>
    internal int                      MailMaxSize                  = 1024 * 100; //100 KBytes 
    internal int                      LanguageThreshold            = DEFAULT_THRESHOOLD;

    /// <summary>
    /// LoadSettings and SetSettings take this lock for writing, GetSettings for reading.
    /// </summary>
    private readonly ReaderWriterLock SyncObject                   = new ReaderWriterLock();

      
    #region Constructors
     /// <summary>
     /// Loads at once, so a new instance already holds the stored values.
     /// </summary>
     public LanguageFilterConfiguration(int userGroupID) :base(userGroupID, LanguageFilterConfiguration.SW_MODULE_GUID)
     { 
       this.LoadSettings();
     }
     #endregion

         
    #region Public Methods
    public override void LoadSettings()
    {
      try
      {
        this.SyncObject.AcquireWriterLock();
                
        // Defaults go in first: if the read below throws, the fields keep these defaults or the
        // values read so far, and the exception leaves after the lock is released.
        this.Blocktype             = BLOCKTYPE.ALLOW_ALL_BUT; //default settings
        this.MailProcessType       = MAILPROCESSTYPE.PROCESS_ALL_MAILS;
        this.MailMaxSize           = 1024 * 100; //100 KBytes
        this.LanguageThreshold     = DEFAULT_THRESHOOLD;
        this.LCIDs                 = new int[0]; //default LCIDs

        // Only the first row of the first table is used; when nothing is stored, GetSettings
        // builds that row from the defaults just set, e.g. mailMaxSize 102400 / 1024 = 100 and
        // threshold 60.
        DataSet      data          = this.GetSettings();
        DataRow      record        = data.Tables[0].Rows[0];
        this.Blocktype             =(BLOCKTYPE)Convert.ToInt16(record["blocktype"]);
        // The stored list uses ';' as separator, unlike the ',' list the admin page reads from
        // user settings.
        this.LCIDs                 = ParseLCID(Convert.ToString(record["lcid"]), ';'); 
        this.MailProcessType       =(MAILPROCESSTYPE)Convert.ToInt16(record["mailProcessType"]);
        this.MailMaxSize           = Convert.ToInt32(record["mailMaxSize"]) * 1024;
        this.LanguageThreshold     = Convert.ToInt16(record["threshold"]);   

        // Must run after Blocktype is read, since it derives the filter flags from it.
        this.InitializeFilterProperties();    
      }
      finally
      {
        SyncObject.ReleaseWriterLock();
      }
    }
    #endregion

    #region Private Methods

    private void InitializeFilterProperties()
    {
      // Only DISABLED turns filtering off; every other block type, UNKNOWN included, switches both
      // DoFilterMessage and DoPostFilterMessage on.
      if( Blocktype == BLOCKTYPE.DISABLED )
      {
        this.DoFilterMessage        = false;
        this.DoPostFilterMessage    = false;
      }
      else
      {
        this.DoFilterMessage        = true;
        this.DoPostFilterMessage    = true;
      }
    }


    /// <summary>
    /// Turns a separated list of codes into a sorted int array: '1033;1031;;' is trimmed, loses its
    /// trailing separators to become '1033;1031', splits into two pieces and sorts to {1031, 1033}.
    /// Only trailing separators are stripped, and any piece Convert.ToInt32 can't read as an
    /// integer makes it throw.
    /// </summary>
    internal static int[] ParseLCID(string sLCID, char separator)
    {
      sLCID                         = sLCID.Trim();
      int                index      = sLCID.Length;
      
      // Each pass drops one trailing separator and shortens index with the string, until the last
      // char is something else or the string is empty.
      if(index != 0)
        for(; index != 0 && sLCID[index - 1] == separator; sLCID = sLCID.Substring(0, index - 1), --index);

      string[]            sLCIDs    = CommonFunc.Split(sLCID, Convert.ToString(separator));
      int[]               LCIDs     = new int[sLCIDs.Length];

      if(LCIDs.Length != 0)
      {
        for(int i = 0; i < sLCIDs.Length; ++i)
          LCIDs[i]                  = Convert.ToInt32(sLCIDs[i]);

       // Sorted so the codes come out ascending whatever order they were written in.
       Array.Sort(LCIDs);
      }

      return LCIDs;
    }

    /// <summary>
    /// Returns a schema-only copy of the template: five columns, no rows.
    /// </summary>
    public static DataSet CreateDataSet()
    {
      if(DefaultSettings == null)
      {
        DefaultSettings                      = new DataSet();
        DataTable        dataTable           = DefaultSettings.Tables.Add();

        dataTable.BeginInit();
        dataTable.Columns.Add("blocktype",      typeof(Int16));
        dataTable.Columns.Add("lcid",           typeof(String));
        dataTable.Columns.Add("mailProcessType",typeof(Int16));
        dataTable.Columns.Add("mailMaxSize",    typeof(Int32));
        dataTable.Columns.Add("threshold",      typeof(Int16));
        dataTable.EndInit();
      }

      return DefaultSettings.Clone();
    } 

    /// <summary>
    /// Appends one row of defaults to the first table and accepts it, so the row counts as
    /// unchanged; mailMaxSize is written in kilobytes.
    /// </summary>
    internal static void SetDefaultSettings(ref DataSet ds)
    {
      DataTable          dataTable             = ds.Tables[0];
      DataRow            record                = dataTable.NewRow();
        
      record["blocktype"]       = Convert.ToInt16(BLOCKTYPE.ALLOW_ALL_BUT);
      record["lcid"]            = "";
      record["mailProcessType"] = Convert.ToInt16(MAILPROCESSTYPE.PROCESS_ALL_MAILS);
      record["mailMaxSize"]     = 100; //kb 
      record["threshold"]       = Convert.ToInt16(DEFAULT_THRESHOOLD);
      
      dataTable.BeginLoadData();
      dataTable.Rows.Add(record);
      dataTable.EndLoadData();
      dataTable.AcceptChanges();
    }

    /// <summary>
    /// Rebuilds a stored set whose first table doesn't match the template and hands the new set
    /// back through ref; when the column count and every column name match, the set stays as it is.
    /// </summary>
    private void  ValidateDataSetStructure( ref DataSet ds )
    {
      // Only makes sure the static template exists; the returned clone is not needed here.
      if(DefaultSettings == null)
        CreateDataSet();

      // Despite its name, allowed means a rebuild is needed, first set here when the column counts
      // differ.
      bool allowed          = (ds.Tables[0].Columns.Count != DefaultSettings.Tables[0].Columns.Count);
      

      if(!allowed)
      {
        foreach(DataColumn column in ds.Tables[0].Columns)
          if(!DefaultSettings.Tables[0].Columns.Contains(column.ColumnName))
          {
            allowed      = true;
            break;
          }
      }

      if(allowed)
      {
        // Needs at least one row in the stored table.
        DataRow           record                  = ds.Tables[0].Rows[0];
        DataSet           defDataSet              = CreateDataSet();
        DataRow           defRecord               = null;
        StringCollection  recordColumns           = null;

        SetDefaultSettings(ref defDataSet);

        defRecord                                 = defDataSet.Tables[0].Rows[0];
        defRecord.BeginEdit();
        recordColumns                             = new StringCollection();
        
        foreach(DataColumn column in defDataSet.Tables[0].Columns)
          recordColumns.Add(column.ColumnName.ToLower());

        // Columns are matched by lowercase name, so values carry over whatever their case, and
        // stored columns unknown to the template are dropped; a stored row lacking threshold, for
        // example, gets 60 from the default row and keeps its other values.
        foreach(DataColumn column in ds.Tables[0].Columns)
        {
          if(recordColumns.Contains(column.ColumnName.ToLower()))
            defRecord[column.ColumnName]          = record[column.ColumnName];
        }

        defRecord.EndEdit();
        defRecord.AcceptChanges();
        // The caller's variable now points to the rebuilt set.
        ds                                        = defDataSet;
      }          
    }

    /// <summary>
    /// Returns the stored set, repaired if needed, or, when none is stored, a new one-row set built
    /// from the current fields.
    /// </summary>
    public override DataSet GetSettings()
    {
      try
      {
        this.SyncObject.AcquireReaderLock();
        DataSet         dataSet             = UserGroupConfiguration.GetUserGroupConfiguration(_userGroupID).GetFilterConfiguration(SW_MODULE_GUID);       

        if(dataSet == null)
        {
          dataSet                               = CreateDataSet();
          DataTable dataTable                   = dataSet.Tables[0];
        
          DataRow dataRow                       = dataTable.NewRow();   
          dataRow["blocktype"]                  = Convert.ToInt16(this.Blocktype);
         
          StringBuilder  sLCIDs                 = new StringBuilder(128); 
          
          // Joins the codes with ';' and no trailing separator, e.g. {1031, 1033} gives
          // '1031;1033', the form ParseLCID reads back.
          for(int i = 0; i != this.LCIDs.Length; ++i)
          {
            if(i != 0)
              sLCIDs.Append(';');
            sLCIDs.Append(Convert.ToString(this.LCIDs[i]));
          }

          dataRow["lcid"]                       = sLCIDs.ToString();
          dataRow["mailProcessType"]            = Convert.ToInt16(this.MailProcessType);
          // Back to kilobytes: 102400 bytes become 100.
          dataRow["mailMaxSize"]                = Convert.ToInt32(this.MailMaxSize/1024);
          dataRow["threshold"]                  = Convert.ToInt16(this.LanguageThreshold);
          
          dataTable.BeginLoadData();
          dataTable.Rows.Add(dataRow);
          dataTable.EndLoadData();
          dataTable.AcceptChanges();
        }        
        else
          this.ValidateDataSetStructure( ref dataSet ); 
       
        return dataSet;
      }
      finally
      {
        this.SyncObject.ReleaseReaderLock();
      }
    }

    public override void SetSettings(DataSet newSettings)
    {
      // A null set or one without tables is ignored and nothing is stored.
      if(newSettings != null && newSettings.Tables.Count != 0)
      {
        try
        {
          this.SyncObject.AcquireWriterLock();
          UserGroupConfiguration.GetUserGroupConfiguration(_userGroupID).SetFilterConfiguration (SW_MODULE_GUID, newSettings);
          // Reload so the fields and filter flags reflect what was just stored.
          this.LoadSettings();
        }
        finally
        {
          this.SyncObject.ReleaseWriterLock();
        }
      }
    }

    protected override void Refresh()
    {
     // Queries the user group configuration again with false as the extra argument, discarding the
     // result, then reloads the fields.
     UserGroupConfiguration.GetUserGroupConfiguration(_userGroupID).GetFilterConfiguration (SW_MODULE_GUID, false);
      this.LoadSettings();
    }

    //----------------------------------------------------------------------------------------------
    public static LanguageFilterConfiguration GetFilterConfiguration(int userGroupID)
    {
      // The as cast yields null when the configuration found for this GUID and group is not of
      // this type.
      return FilterConfiguration.GetFilterConfiguration(SW_MODULE_GUID, userGroupID) as LanguageFilterConfiguration;
    }
    //----------------------------------------------------------------------------------------------
    internal static DataSet BuildLanguageDataSet()
    {
      // With no resource stream the set comes back with no tables, and if the XML can't be read it
      // comes back with an empty LCID table of lcid, language and name columns.
      DataSet                 dataSet        = new DataSet("LCIDS");
      System.IO.Stream        stream         = ResourceExtractor.GetAssemblyResourceStream("PellaLor.Enterprise.Resources.Filters.LanguageFilter.LanguageCodes.xml");
       
      if(stream != null)
      {
        try
        {
          try
          {
            XmlTextReader          reader         = new XmlTextReader(stream);
          
            dataSet.ReadXml(reader);
            reader.Close();
          }
          catch(Exception)
          {
            // Replaces the set so callers still find an LCID table with the expected columns.
            dataSet                             = new DataSet("LCIDS");
            DataTable  dataTable                = dataSet.Tables.Add("LCID");
            dataTable.BeginInit();
            dataTable.Columns.Add(new DataColumn("lcid",       typeof(int)));
            dataTable.Columns.Add(new DataColumn("language",   typeof(string)));
            dataTable.Columns.Add(new DataColumn("name",       typeof(string)));
            dataTable.EndInit();
          }
        }
        finally
        {
          // Closes the stream whether or not reading succeeded.
          stream.Close();
        }
      }

      return dataSet;
    }

    #endregion
  }
}
