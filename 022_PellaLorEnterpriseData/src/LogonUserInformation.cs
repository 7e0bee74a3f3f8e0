/*
 * Defines a typed ADO.NET DataSet holding one table, LogonInfo, with five columns: UniqueID,
 * Domain and Username as strings, and AdministrationState and UserGroupID as longs. The outer set
 * caches its table and the table caches its columns, and these cached fields are rebuilt by
 * InitVars after any path that swaps in new schema objects: binary deserialization, XML reading,
 * cloning and table removal. LogonInfoDataTable makes NewRow produce LogonInfoRow, whose
 * properties read and write columns through the cached DataColumn fields. Row events are passed on
 * to typed events that carry a LogonInfoRowChangeEvent.
 */
namespace PellaLor.Enterprise.Data
  {
  using System;
  using System.ComponentModel;
  using System.Data;
  using System.Xml;
  using System.Runtime.Serialization;
  
  [Serializable()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.ComponentModel.ToolboxItem(true)]
  [System.Diagnostics.DebuggerStepThrough()]
  public class LogonUserInformation : DataSet
    {
    /// <summary>
    /// Cached reference to the LogonInfo table in this set's Tables collection; null when no table
    /// of that name is present.
    /// </summary>
    private LogonInfoDataTable tableLogonInfo;

    public LogonUserInformation()
      {
      this.InitClass();
      // One handler watches both the Tables and Relations collections, so removing a table resets
      // the cached table reference.
      CollectionChangeEventHandler schemaChangedHandler = new CollectionChangeEventHandler( this.SchemaChanged );
      this.Tables.CollectionChanged += schemaChangedHandler;
      this.Relations.CollectionChanged += schemaChangedHandler;
      }
    
    /// <summary>
    /// Deserialization constructor: rebuilds the schema from the stored "XmlSchema" string, then
    /// lets the base class load the row data.
    /// </summary>
    protected LogonUserInformation( SerializationInfo info, StreamingContext context )
      {
      string strSchema = (( string )( info.GetValue( "XmlSchema", typeof( string ))));

      if (( strSchema != null ))
        {
        // The schema is first read into a plain DataSet, so that LogonInfo can be added to this
        // set as the derived table type before any columns arrive.
        DataSet ds = new DataSet();

        ds.ReadXmlSchema( new XmlTextReader( new System.IO.StringReader( strSchema )));

        if (( ds.Tables[ "LogonInfo" ] != null ))
          {
          // The copy constructor carries over only the table's properties; its columns are added
          // by the Merge below.
          this.Tables.Add( new LogonInfoDataTable( ds.Tables[ "LogonInfo" ] ));
          }

        this.DataSetName = ds.DataSetName;
        this.Prefix = ds.Prefix;
        this.Namespace = ds.Namespace;
        this.Locale = ds.Locale;
        this.CaseSensitive = ds.CaseSensitive;
        this.EnforceConstraints = ds.EnforceConstraints;

        // MissingSchemaAction.Add creates the columns of ds inside the typed table added above,
        // because Merge matches tables by name.
        this.Merge( ds, false, System.Data.MissingSchemaAction.Add );

        // Merge added new DataColumn objects, so the cached column fields are bound here; without
        // this every row property would use null columns.
        this.InitVars();
        }
      else
        {
        this.InitClass();
        }

      // Row data is loaded only after the schema and cached fields are in place.
      base.GetSerializationData( info, context );

      // Handlers are attached after loading so the SchemaChanged handler does not run during
      // construction.
      CollectionChangeEventHandler schemaChangedHandler1 = new CollectionChangeEventHandler( this.SchemaChanged );
      this.Tables.CollectionChanged += schemaChangedHandler1;
      this.Relations.CollectionChanged += schemaChangedHandler1;
      return;
      }

    [ System.ComponentModel.Browsable( false ), System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Content )]
    public LogonInfoDataTable LogonInfo
      {
      get
        {
        return this.tableLogonInfo;
        }
      }

    public override DataSet Clone()
      {
      // The clone's cached fields are rebound to the copy's own table and columns by looking them
      // up by name in the clone.
      LogonUserInformation cln = (( LogonUserInformation )( base.Clone()));
      cln.InitVars();

      return cln;
      }

    /// <summary>
    /// Returning false keeps designers from writing the Tables collection; the constructor rebuilds
    /// the table through InitClass.
    /// </summary>
    protected override bool ShouldSerializeTables()
      {
      return false;
      }

    protected override bool ShouldSerializeRelations()
      {
      return false;
      }

    /// <summary>
    /// Reads an XML document (schema and data) in place of the current contents, following the same
    /// steps as the deserialization constructor.
    /// </summary>
    protected override void ReadXmlSerializable( XmlReader reader )
      {
      // Reset clears existing tables and relations, so the LogonInfo table added below does not
      // clash with one already present.
      this.Reset();

      DataSet ds = new DataSet();
      ds.ReadXml( reader );

      if (( ds.Tables[ "LogonInfo" ] != null ))
        {
        this.Tables.Add( new LogonInfoDataTable( ds.Tables[ "LogonInfo" ] ));
        }

      this.DataSetName = ds.DataSetName;
      this.Prefix = ds.Prefix;
      this.Namespace = ds.Namespace;
      this.Locale = ds.Locale;
      this.CaseSensitive = ds.CaseSensitive;
      this.EnforceConstraints = ds.EnforceConstraints;

      this.Merge( ds, false, System.Data.MissingSchemaAction.Add );

      this.InitVars();
      return;
      }

    protected override System.Xml.Schema.XmlSchema GetSchemaSerializable()
      {
      // The schema is written to memory and read back as an XmlSchema object for XML
      // serialization.
      System.IO.MemoryStream stream = new System.IO.MemoryStream();

      this.WriteXmlSchema( new XmlTextWriter( stream, null ));
      // Rewinds the stream so the reader starts at the first byte and not at the end where writing
      // stopped.
      stream.Position = 0;
      return System.Xml.Schema.XmlSchema.Read( new XmlTextReader( stream ), null );
      }

    internal void InitVars()
      {
      // The direct cast throws if a table named LogonInfo exists but is not a LogonInfoDataTable;
      // a missing table leaves the field null, and the column fields are then not rebound.
      this.tableLogonInfo = (( LogonInfoDataTable )( base.Tables[ "LogonInfo" ] ));

      if (( this.tableLogonInfo != null ))
        {
        this.tableLogonInfo.InitVars();
        }

      return;
      }

    /// <summary>
    /// Builds the fixed schema for a new instance: one LogonInfo table, en-US locale,
    /// case-insensitive comparisons and constraints enforced.
    /// </summary>
    private void InitClass()
      {
      this.DataSetName = "LogonUserInformation";
      this.Prefix = "";
      this.Namespace = "http://tempuri.org/LogonUserInformation.xsd";
      this.Locale = new System.Globalization.CultureInfo( "en-US" );
      this.CaseSensitive = false;
      this.EnforceConstraints = true;
      this.tableLogonInfo = new LogonInfoDataTable();
      this.Tables.Add( this.tableLogonInfo );
      return;
      }

    private bool ShouldSerializeLogonInfo()
      {
      return false;
      }

    /// <summary>
    /// Only removals matter here: after a table is removed the cached field may point at a table
    /// that has left the set, so it is looked up again.
    /// </summary>
    private void SchemaChanged( object sender, CollectionChangeEventArgs e )
      {
      if (( e.Action == System.ComponentModel.CollectionChangeAction.Remove ))
        {
        this.InitVars();
        }

      return;
      }

    [System.Diagnostics.DebuggerStepThrough()]
    public class LogonInfoDataTable : DataTable, System.Collections.IEnumerable
      {
      /// <summary>
      /// Cached column objects, set either by InitClass for a new table or by InitVars after
      /// columns come from elsewhere.
      /// </summary>
      private DataColumn columnUniqueID;

      private DataColumn columnDomain;

      private DataColumn columnUsername;

      private DataColumn columnAdministrationState;

      private DataColumn columnUserGroupID;

      /// <summary>
      /// Backing delegates for the four typed row events; each stays null until a handler is added.
      /// </summary>
      private LogonInfoRowChangeEventHandler logonInfoRowChanged;

      private LogonInfoRowChangeEventHandler logonInfoRowChanging;

      private LogonInfoRowChangeEventHandler logonInfoRowDeleted;

      private LogonInfoRowChangeEventHandler logonInfoRowDeleting;

      internal LogonInfoDataTable() :
        base( "LogonInfo" )
        {
        this.InitClass();
        }

      /// <summary>
      /// Copies table settings from a source table without adding columns. CaseSensitive, Locale
      /// and Namespace are set only where they differ from the source's DataSet, so other values
      /// keep following the owning set. The source table must belong to a DataSet, or the
      /// comparisons throw.
      /// </summary>
      internal LogonInfoDataTable( DataTable table ) :
        base( table.TableName )
        {
        if ((( table.CaseSensitive != table.DataSet.CaseSensitive )))
          {
          this.CaseSensitive = table.CaseSensitive;
          }

        if (( table.Locale.ToString() != table.DataSet.Locale.ToString()))
          {
          this.Locale = table.Locale;
          }

        if (( table.Namespace != table.DataSet.Namespace ))
          {
          this.Namespace = table.Namespace;
          }

        this.Prefix = table.Prefix;
        this.MinimumCapacity = table.MinimumCapacity;
        this.DisplayExpression = table.DisplayExpression;
        }

      /// <summary>
      /// Hidden from property grids; it returns the number of rows in Rows, including rows marked
      /// deleted but not yet accepted.
      /// </summary>
      [System.ComponentModel.Browsable( false )]
      public int Count
        {
        get
          {
          return this.Rows.Count;
          }
        }

      internal DataColumn UniqueIDColumn
        {
        get
          {
          return this.columnUniqueID;
          }
        }

      internal DataColumn DomainColumn
        {
        get
          {
          return this.columnDomain;
          }
        }

      internal DataColumn UsernameColumn
        {
        get
          {
          return this.columnUsername;
          }
        }

      internal DataColumn AdministrationStateColumn
        {
        get
          {
          return this.columnAdministrationState;
          }
        }

      internal DataColumn UserGroupIDColumn
        {
        get
          {
          return this.columnUserGroupID;
          }
        }

      /// <summary>
      /// Casting works because NewRowFromBuilder makes every row created by this table a
      /// LogonInfoRow.
      /// </summary>
      public LogonInfoRow this[ int index ]
        {
        get
          {
          return (( LogonInfoRow )( this.Rows[ index ] ));
          }
        }

      public event LogonInfoRowChangeEventHandler LogonInfoRowChanged
        {
        // Synchronized locks on the table instance, so concurrent add and remove calls cannot lose
        // a handler while the delegate chain is rebuilt.
        [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
        add
          {
          this.logonInfoRowChanged = (( LogonInfoRowChangeEventHandler )( System.Delegate.Combine( this.logonInfoRowChanged, value )));
          }
        [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
        remove
          {
          this.logonInfoRowChanged = (( LogonInfoRowChangeEventHandler )( System.Delegate.Remove( this.logonInfoRowChanged, value )));
          }
        }

      public event LogonInfoRowChangeEventHandler LogonInfoRowChanging
        {
        [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
        add
          {
          this.logonInfoRowChanging = (( LogonInfoRowChangeEventHandler )( System.Delegate.Combine( this.logonInfoRowChanging, value )));
          }
        [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
        remove
          {
          this.logonInfoRowChanging = (( LogonInfoRowChangeEventHandler )( System.Delegate.Remove( this.logonInfoRowChanging, value )));
          }
        }

      public event LogonInfoRowChangeEventHandler LogonInfoRowDeleted
        {
        [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
        add
          {
          this.logonInfoRowDeleted = (( LogonInfoRowChangeEventHandler )( System.Delegate.Combine( this.logonInfoRowDeleted, value )));
          }
        [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
        remove
          {
          this.logonInfoRowDeleted = (( LogonInfoRowChangeEventHandler )( System.Delegate.Remove( this.logonInfoRowDeleted, value )));
          }
        }

      public event LogonInfoRowChangeEventHandler LogonInfoRowDeleting
        {
        [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
        add
          {
          this.logonInfoRowDeleting = (( LogonInfoRowChangeEventHandler )( System.Delegate.Combine( this.logonInfoRowDeleting, value )));
          }
        [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
        remove
          {
          this.logonInfoRowDeleting = (( LogonInfoRowChangeEventHandler )( System.Delegate.Remove( this.logonInfoRowDeleting, value )));
          }
        }

      public void AddLogonInfoRow( LogonInfoRow row )
        {
        this.Rows.Add( row );
        return;
        }

      /// <summary>
      /// The ItemArray order must match the column order set in InitClass. For example,
      /// AddLogonInfoRow("id1", "DOM", "bob", 1, 7) stores 1 in AdministrationState and 7 in
      /// UserGroupID.
      /// </summary>
      public LogonInfoRow AddLogonInfoRow( string UniqueID, string Domain, string Username, long AdministrationState, long UserGroupID )
        {
        LogonInfoRow rowLogonInfoRow = (( LogonInfoRow )( this.NewRow()));
        rowLogonInfoRow.ItemArray = new object[] {
            UniqueID,
            Domain,
            Username,
            AdministrationState,
            UserGroupID};
        // Adding the row raises OnRowChanging and OnRowChanged, so the typed events fire with the
        // Add action.
        this.Rows.Add( rowLogonInfoRow );
        return rowLogonInfoRow;
        }

      public System.Collections.IEnumerator GetEnumerator()
        {
        // Enumerates Rows, so each item is a LogonInfoRow.
        return this.Rows.GetEnumerator();
        }

      public override DataTable Clone()
        {
        // The base Clone creates the copy through CreateInstance, which makes the cast valid;
        // InitVars then binds the copy's own columns.
        LogonInfoDataTable cln = (( LogonInfoDataTable )( base.Clone()));
        cln.InitVars();

        return cln;
        }

      /// <summary>
      /// Lets DataTable create copies of this table as the derived type and not as a plain
      /// DataTable.
      /// </summary>
      protected override DataTable CreateInstance()
        {
        return new LogonInfoDataTable();
        }

      /// <summary>
      /// Looks up columns by name; a column that is missing gives null, and row properties for it
      /// fail when used.
      /// </summary>
      internal void InitVars()
        {
        this.columnUniqueID = base.Columns[ "UniqueID" ];
        this.columnDomain = base.Columns[ "Domain" ];
        this.columnUsername = base.Columns[ "Username" ];
        this.columnAdministrationState = base.Columns[ "AdministrationState" ];
        this.columnUserGroupID = base.Columns[ "UserGroupID" ];
        return;
        }

      private void InitClass()
        {
        this.columnUniqueID = new DataColumn( "UniqueID", typeof( string ), null, MappingType.Element );
        base.Columns.Add( this.columnUniqueID );
        this.columnDomain = new DataColumn( "Domain", typeof( string ), null, MappingType.Element );
        base.Columns.Add( this.columnDomain );
        this.columnUsername = new DataColumn( "Username", typeof( string ), null, MappingType.Element );
        base.Columns.Add( this.columnUsername );
        this.columnAdministrationState = new DataColumn( "AdministrationState", typeof( long ), null, MappingType.Element );
        base.Columns.Add( this.columnAdministrationState );
        this.columnUserGroupID = new DataColumn( "UserGroupID", typeof( long ), null, MappingType.Element );
        base.Columns.Add( this.columnUserGroupID );
        return;
        }

      public LogonInfoRow NewLogonInfoRow()
        {
        return (( LogonInfoRow )( this.NewRow() ));
        }

      /// <summary>
      /// Makes every row built by this table a LogonInfoRow, which all the casts in this table and
      /// in LogonInfoRow depend on.
      /// </summary>
      protected override DataRow NewRowFromBuilder( DataRowBuilder builder )
        {
        return new LogonInfoRow( builder );
        }

      /// <summary>
      /// Tells the base table which row type it creates.
      /// </summary>
      protected override System.Type GetRowType()
        {
        return typeof( LogonInfoRow );
        }

      /// <summary>
      /// The base handler runs first so that ordinary RowChanged subscribers are notified before
      /// the typed event.
      /// </summary>
      protected override void OnRowChanged( System.Data.DataRowChangeEventArgs e )
        {
        base.OnRowChanged( e );

        if (( this.logonInfoRowChanged != null ))
          {
          // The handler is invoked with this table as the sender and the row cast to LogonInfoRow.
          this.logonInfoRowChanged( this, new LogonInfoRowChangeEvent( (( LogonInfoRow )( e.Row )), e.Action ));
          }

        return;
        }

      protected override void OnRowChanging( System.Data.DataRowChangeEventArgs e )
        {
        base.OnRowChanging( e );

        if (( this.logonInfoRowChanging != null ))
          {
          this.logonInfoRowChanging( this, new LogonInfoRowChangeEvent( (( LogonInfoRow )( e.Row )), e.Action ));
          }

        return;
        }

      protected override void OnRowDeleted( System.Data.DataRowChangeEventArgs e )
        {
        base.OnRowDeleted( e );

        if (( this.logonInfoRowDeleted != null ))
          {
          this.logonInfoRowDeleted( this, new LogonInfoRowChangeEvent( (( LogonInfoRow )( e.Row )), e.Action ));
          }

        return;
        }

      /// <summary>
      /// Deleting fires before the row state changes, so handlers can still read the row's current
      /// values.
      /// </summary>
      protected override void OnRowDeleting( System.Data.DataRowChangeEventArgs e )
        {
        base.OnRowDeleting( e );

        if (( this.logonInfoRowDeleting != null ))
          {
          this.logonInfoRowDeleting( this, new LogonInfoRowChangeEvent( (( LogonInfoRow )( e.Row )), e.Action ));
          }

        return;
        }

      /// <summary>
      /// Remove deletes the row from the collection at once, without marking it deleted for a later
      /// AcceptChanges.
      /// </summary>
      public void RemoveLogonInfoRow( LogonInfoRow row )
        {
        this.Rows.Remove( row );
        return;
        }
      }

    [System.Diagnostics.DebuggerStepThrough()]
    public class LogonInfoRow : DataRow
      {
      /// <summary>
      /// Cached owning table, used to reach the column objects for every typed property below.
      /// </summary>
      private LogonInfoDataTable tableLogonInfo;

      /// <summary>
      /// Rows are created only through NewRowFromBuilder, so Table is always a LogonInfoDataTable
      /// here.
      /// </summary>
      internal LogonInfoRow( DataRowBuilder rb ) :
        base( rb )
        {
        this.tableLogonInfo = (( LogonInfoDataTable )( this.Table ));
        }

      /// <summary>
      /// Getters cast the stored value; a DBNull value makes the cast throw InvalidCastException,
      /// which is wrapped in StrongTypingException. IsUniqueIDNull should be checked first when the
      /// column may be empty.
      /// </summary>
      public string UniqueID
        {
        get
          {
          try
            {
            return (( string )( this[ this.tableLogonInfo.UniqueIDColumn ] ));
            }
          catch ( System.InvalidCastException e )
            {
            throw new StrongTypingException( "Cannot get value because it is DBNull.", e );
            }
          }
        set
          {
          // Assigning null (not DBNull) to a string column is stored by DataRow as DBNull.
          this[ this.tableLogonInfo.UniqueIDColumn ] = value;
          }
        }

      public string Domain
        {
        get
          {
          try
            {
            return (( string )( this[ this.tableLogonInfo.DomainColumn ] ));
            }
          catch ( System.InvalidCastException e )
            {
            throw new StrongTypingException( "Cannot get value because it is DBNull.", e );
            }
          }
        set
          {
          this[ this.tableLogonInfo.DomainColumn ] = value;
          }
        }

      public string Username
        {
        get
          {
          try
            {
            return (( string )( this[ this.tableLogonInfo.UsernameColumn ] ));
            }
          catch ( System.InvalidCastException e )
            {
            throw new StrongTypingException( "Cannot get value because it is DBNull.", e );
            }
          }
        set
          {
          this[ this.tableLogonInfo.UsernameColumn ] = value;
          }
        }

      /// <summary>
      /// Unboxing DBNull to long also throws InvalidCastException, so an empty value gives the same
      /// StrongTypingException.
      /// </summary>
      public long AdministrationState
        {
        get
          {
          try
            {
            return (( long )( this[ this.tableLogonInfo.AdministrationStateColumn ] ));
            }
          catch ( System.InvalidCastException e )
            {
            throw new StrongTypingException( "Cannot get value because it is DBNull.", e );
            }
          }
        set
          {
          this[ this.tableLogonInfo.AdministrationStateColumn ] = value;
          }
        }

      public long UserGroupID
        {
        get
          {
          try
            {
            return (( long )( this[ this.tableLogonInfo.UserGroupIDColumn ] ));
            }
          catch ( System.InvalidCastException e )
            {
            throw new StrongTypingException( "Cannot get value because it is DBNull.", e );
            }
          }
        set
          {
          this[ this.tableLogonInfo.UserGroupIDColumn ] = value;
          }
        }

      /// <summary>
      /// Returns true for DBNull, which is what a new row holds before any value is set, since the
      /// columns have no defaults.
      /// </summary>
      public bool IsUniqueIDNull()
        {
        return this.IsNull( this.tableLogonInfo.UniqueIDColumn );
        }

      public void SetUniqueIDNull()
        {
        // Stores DBNull, after which the UniqueID getter throws until a value is assigned again.
        this[ this.tableLogonInfo.UniqueIDColumn ] = System.Convert.DBNull;
        }

      public bool IsDomainNull()
        {
        return this.IsNull( this.tableLogonInfo.DomainColumn );
        }

      public void SetDomainNull()
        {
        this[ this.tableLogonInfo.DomainColumn ] = System.Convert.DBNull;
        }

      public bool IsUsernameNull()
        {
        return this.IsNull( this.tableLogonInfo.UsernameColumn );
        }

      public void SetUsernameNull()
        {
        this[ this.tableLogonInfo.UsernameColumn ] = System.Convert.DBNull;
        }

      public bool IsAdministrationStateNull()
        {
        // Checks the long column before reading, since its getter cannot return a null value.
        return this.IsNull( this.tableLogonInfo.AdministrationStateColumn );
        }

      public void SetAdministrationStateNull()
        {
        this[ this.tableLogonInfo.AdministrationStateColumn ] = System.Convert.DBNull;
        }

      public bool IsUserGroupIDNull()
        {
        return this.IsNull( this.tableLogonInfo.UserGroupIDColumn );
        }

      /// <summary>
      /// Clears UserGroupID to DBNull, which counts as a change and raises the row changing and
      /// changed events.
      /// </summary>
      public void SetUserGroupIDNull()
        {
        this[ this.tableLogonInfo.UserGroupIDColumn ] = System.Convert.DBNull;
        }
      }

    [System.Diagnostics.DebuggerStepThrough()]
    public class LogonInfoRowChangeEvent : System.EventArgs
      {
      /// <summary>
      /// The row and the action on it, fixed at construction; both are exposed read-only.
      /// </summary>
      private LogonInfoRow eventRow;

      private DataRowAction eventAction;

      public LogonInfoRowChangeEvent( LogonInfoRow row, DataRowAction action )
        {
        this.eventRow = row;
        this.eventAction = action;
        }

      public LogonInfoRow Row
        {
        get
          {
          return this.eventRow;
          }
        }

      /// <summary>
      /// Tells handlers what happened to the row, such as Add, Change or Delete, as passed on from
      /// the base DataRowChangeEventArgs.
      /// </summary>
      public DataRowAction Action
        {
        get
          {
          return this.eventAction;
          }
        }
      }
      
    /// <summary>
    /// Represents the method that handles the <see cref="LogonUserInformation.LogonInfoDataTable.LogonInfoRowChanging" />, <see cref="LogonUserInformation.LogonInfoDataTable.LogonInfoRowChanged" />, <see cref="LogonUserInformation.LogonInfoDataTable.LogonInfoRowDeleting" />, and <see cref="LogonUserInformation.LogonInfoDataTable.LogonInfoRowDeleted" /> events
    /// for LogonInfo.
    /// </summary>
    public delegate void LogonInfoRowChangeEventHandler( object sender, LogonInfoRowChangeEvent e );
    }
  }
