/*
 * Builds and runs an ASP.NET admin form for the language filter. It shows a two-choice block-type
 * list and a flag, checkbox and label for each language, plus hidden mail-size and threshold
 * inputs. OnInit builds every control and hooks the Load handler. On Load, when
 * InitializeFilterAdmin is set, the controls are filled from the first row of the base settings;
 * otherwise the threshold text box is normalized. The FilterSettings getter reads the controls
 * back into that row, or into a default DataSet when none exists.
 */
using System;
using System.Web ;
using System.Web.UI ;
using System.Web.UI.HtmlControls ;
using System.Web.UI.WebControls ;
using System.Data;
using System.Text ;

using static PellaLor.Enterprise.Configuration ;
using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.Web;
using PellaLor.Enterprise.Web.Text ;

namespace PellaLor.Enterprise.Filters
{
	/// <summary>
	///    <para>Represent the administration interface for Language Filter access.</para>
	/// </summary>
	public class LanguageFilterAdmin : SPAMfilterAdmin
	{
		#region Constants
		/// <summary>
		/// Section key for every TextResourceBase.GetText lookup here; the index passed with it
		/// also selects the fallback string from TEXT.
		/// </summary>
		internal const string TEXT_SECTION = "LanguageFilter";

		/// <summary>
		///    <para>List of text strings used in this cs-file that befalls
		///    the filter engine.</para>
		/// </summary>
		internal static readonly string[] TEXT = LanguageFilter.TEXT;
		#endregion Constants

		#region Data members
		/// <summary>
		/// The language checkbox, image and label arrays run in parallel: index i in each refers to
		/// the same language row.
		/// </summary>
		private HtmlInputCheckBox[]		_chkLanguages					= null;
		private HtmlImage[]				_imgLanguages					= null;
		private Label[]					_lblLanguages					= null;
		private RadioButtonList			_rdbBlockTypes					= null;
		private RadioButton				_rdbMailTypeProcessAll			= null;
		private RadioButton				_rdbMailTypeProcessOnlyBelow	= null;
		private TextBox					_txtMailMaxSize					= null;
		private RangeValidator			_rngMailTypeValidator			= null;
		private RadioButton				_rdbThresholdVeryLow			= null;
		private RadioButton				_rdbThresholdLow				= null;
		private RadioButton				_rdbThresholdMedium				= null;
		private RadioButton				_rdbThresholdHigh				= null;
		private RadioButton				_rdbThresholdVeryHigh			= null;
		private RadioButton				_rdbThresholdCustom				= null;
		private TextBox					_txtThresholdCustom				= null;
		private RangeValidator			_rngThresholdCustomValidator	= null;

        /// <summary>
        /// Static, so one language DataSet is shared by all instances and filled at most once.
        /// </summary>
        private static DataSet _dsLanguages = null;
        private static readonly object SyncObject = new object();
        #endregion Data members

		#region Constructor
		/// <summary>
		///    <para>Initializes a new instance of the
		///    <see cref="LanguageFilterAdmin" />		///    class.</para> 
		/// </summary>
		public LanguageFilterAdmin( DataSet filterSettings ) : base( filterSettings )
		{
            // make sure that static _dsLanguages is updated
            lock (SyncObject)
            {
                // The null test sits inside the lock so that two constructors running at once
                // cannot both build the DataSet.
                if (_dsLanguages == null)
                    _dsLanguages = LanguageFilterConfiguration.BuildLanguageDataSet();
            }			
		}		
		#endregion Constructor
	
		#region Properties

		/// <summary>
		///    <para>Returns the description of the module.</para>
		/// </summary>
		public override string ModuleDescription 
		{
			get 
			{
				// The description and full name are the last two TEXT entries; with 40 entries,
				// the description is index 38 and the full name index 39.
				return TextResourceBase.GetText( LanguageID, 
					LanguageFilterAdmin.TEXT_SECTION, 
					LanguageFilterAdmin.TEXT.Length - 2, 
					LanguageFilterAdmin.TEXT[LanguageFilterAdmin.TEXT.Length - 2] );			
			}
		}
		/// <summary>
		///    <para>Returns the full name of the module, for example "Language Filter".</para>
		/// </summary>
		public override string ModuleFullName 
		{
			get 
			{
				return TextResourceBase.GetText( LanguageID, 
					LanguageFilterAdmin.TEXT_SECTION, 
					LanguageFilterAdmin.TEXT.Length - 1, 
					LanguageFilterAdmin.TEXT[LanguageFilterAdmin.TEXT.Length - 1] );			
			}
		}

		/// <summary>
		///    <para>Returns a DataSet representing the current filter settings. The settings are displayed in
		///		the form controls.</para>
		/// </summary>
		public override DataSet FilterSettings 
		{
			// A preset threshold writes its fixed value to the custom box; a custom value is
			// clamped, so "-5" becomes "0", "150" becomes "99", and text that does not parse
			// becomes "50".
			get 
			{
				// get the language threshold
				int threshold;

				// if the user have chosen any predefined language, create that value
				if (_rdbThresholdVeryLow.Checked)
					_txtThresholdCustom.Text = "20";
				else if (_rdbThresholdLow.Checked)
					_txtThresholdCustom.Text = "40";
				else if (_rdbThresholdMedium.Checked)
					_txtThresholdCustom.Text = "50";
				else if (_rdbThresholdHigh.Checked)
					_txtThresholdCustom.Text = "60";
				else if (_rdbThresholdVeryHigh.Checked)
					_txtThresholdCustom.Text = "80";
				else
				{
					try
					{
						threshold = Convert.ToInt32( _txtThresholdCustom.Text );
						if ( threshold < 0 )
							_txtThresholdCustom.Text = "0";
						else if ( threshold > 100 )
							_txtThresholdCustom.Text = "99";
					}
					catch
					{
						_txtThresholdCustom.Text = "50";
					}
				}

				DataSet ds = base.FilterSettings;

				// With no table or no row there is nothing to edit, so a new DataSet with default
				// settings takes its place and row 0 is sure to exist.
				if ( ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0 )
				{
					// we cannot do anything, so we create an fool proof answer
					ds = LanguageFilterConfiguration.CreateDataSet();
					LanguageFilterConfiguration.SetDefaultSettings( ref ds );
				}
				
				// insert data row
				DataRow dr = ds.Tables[0].Rows[0];
				dr.BeginEdit();

				// Stores the position of the selected item (0 or 1), or -1 if none is selected.
				dr["blocktype"] = _rdbBlockTypes.SelectedIndex;

				// add language form
				StringBuilder sb = new StringBuilder( 128 );
				// Joins the values of checked boxes with ';' and no leading separator; checking
				// 1030 and 1053 gives "1030;1053", and checking none gives an empty string.
				for ( int i = 0; i < _chkLanguages.Length; i++ )
				{
					if ( _chkLanguages[i].Checked )
					{
						if ( sb.Length != 0 )
							sb.Append( ';' );

						sb.Append( _chkLanguages[i].Value );
					}
				}
				dr["lcid"]	= sb.ToString();

				// add MailVolume settings
				dr["mailProcessType"] = _rdbMailTypeProcessAll.Checked ? 0 : 1;

				dr.EndEdit();
				// Marks the edited row unchanged, so the returned DataSet reports no pending
				// changes.
				dr.AcceptChanges();

				return ds;
			} 
		}
		#endregion Properties

		#region Methods

		/// <summary>
		/// Left empty; InitializeComponent calls it after building the form.
		/// </summary>
		protected override void SetControlAdministrationStatus()
		{
		}

		/// <summary>
		///    <para>Overrides the Render method of the base Control class. The method flushes the content that has been
		///    deposited in the output buffer into the response file to be sent to the user agent.</para>
		/// </summary>
		protected override void Render( HtmlTextWriter output )
		{
			// Writes only the child controls, so no wrapping element surrounds the form.
			foreach( Control c in this.Controls )
			{
				c.RenderControl( output );
			}
		}
		/// <summary>
		///    <para>Enables a server control to perform final initialization tasks that must occur
		///    prior to rendering.</para>
		/// </summary>
		/// <param name="e">EventArgs</param>
		protected override void OnInit(EventArgs e) 
		{ 
			// The controls and the Load handler must exist before the page's Load stage, because
			// LanguageFilterAdmin_Load and FilterSettings read them.
			InitializeComponent(); 
			base.OnInit(e); 
		}

		/// <summary>
		///    <para>Constructs all control to be use by a user.</para>
		/// </summary> 
		protected void InitializeComponent() 
		{ 
			base.Load										+= new EventHandler( LanguageFilterAdmin_Load );

			Table tbl										= new Table();


			#region RadioButtonList
			// setup a web control list binding
			ListItemCollection lic							= new ListItemCollection();

			// add items
			lic.Add( new ListItem( TextResourceBase.GetText( LanguageID, 
					LanguageFilterAdmin.TEXT_SECTION, 0, LanguageFilterAdmin.TEXT[0] ),
				"0" ) );
			lic.Add( new ListItem( TextResourceBase.GetText( LanguageID, 
					LanguageFilterAdmin.TEXT_SECTION, 1, LanguageFilterAdmin.TEXT[1] ),
				"1" ) );
			
			_rdbBlockTypes									= new RadioButtonList();
			// bind the list to the control
			_rdbBlockTypes.DataSource						= lic;
			_rdbBlockTypes.DataBind();
			#endregion RadioButtonList

			#region Checkbox:s
			// bind all the language from the the xml-file to the check boxes

			DataView dw										= new DataView( _dsLanguages.Tables["LCID"], "language='en'", "name", DataViewRowState.CurrentRows );

			_chkLanguages									= new HtmlInputCheckBox[dw.Count];
			_imgLanguages									= new HtmlImage[dw.Count];
			_lblLanguages									= new Label[dw.Count];
			
			for ( int i = 0; i < dw.Count; i++ )
			{
				// checkbox
				_chkLanguages[i]							= new HtmlInputCheckBox();
				_chkLanguages[i].ID							= "_chkLanguage_" + i;
				_chkLanguages[i].Value						= dw[i]["lcid"].ToString();

				// label
				_lblLanguages[i]							= new Label();
				_lblLanguages[i].ID							= "_lblLanguage_" + i;

				string languageName							= dw[i]["name"].ToString();
				int textTableIndex							= 0;

				#region Painfull way to search in a litteral array
				switch ( languageName.ToLower() )
				{
					case "arabic":
					{
						textTableIndex						= 2;
						break;
					}
					case "danish":
					{
						textTableIndex						= 3;
						break;
					}
					case "german":
					{
						textTableIndex						= 4;
						break;
					}
					case "finish":
					{
						textTableIndex						= 5;
						break;
					}
					case "french":
					{
						textTableIndex						= 6;
						break;
					}
					case "hebrew":
					{
						textTableIndex						= 7;
						break;
					}
					case "italian":
					{
						textTableIndex						= 8;
						break;
					}
					case "japanese":
					{
						textTableIndex						= 9;
						break;
					}
					case "korean":
					{
						textTableIndex						= 10;
						break;
					}
					case "dutch":
					{
						textTableIndex						= 11;
						break;
					}
					case "norwegian":
					{
						textTableIndex						= 12;
						break;
					}
					case "russian":
					{
						textTableIndex						= 13;
						break;
					}
					case "swedish":
					{
						textTableIndex						= 14;
						break;
					}
					case "thai":
					{
						textTableIndex						= 15;
						break;
					}
					case "sami, nothern":
					{
						textTableIndex						= 16;
						break;
					}
					case "chinese":
					{
						textTableIndex						= 17;
						break;
					}
					case "english":
					{
						textTableIndex						= 18;
						break;
					}
					case "spanish":
					{
						textTableIndex						= 19;
						break;
					}
				}
				#endregion Painfull way to search in a litteral array
				
				_lblLanguages[i].Text						= TextResourceBase.GetText( LanguageID, TEXT_SECTION,textTableIndex, languageName );

				// flag
				_imgLanguages[i]							= new HtmlImage();
				_imgLanguages[i].ID							= "_imgLanguage_" + i;

				_imgLanguages[i].Src						= "images/lang/" + dw[i]["lcid"].ToString() + ".gif";
				_imgLanguages[i].Alt						= _lblLanguages[i].Text;
				_imgLanguages[i].Border						= 0;
			}
			#endregion Checkbox:s

			#region Mail process type

			// Mail size type
			_rdbMailTypeProcessAll							= new RadioButton();
			_rdbMailTypeProcessAll.GroupName				= "ProcessSizeType";
			_rdbMailTypeProcessAll.Text						= TextResourceBase.GetText( LanguageID, LanguageFilterAdmin.TEXT_SECTION, 20, LanguageFilterAdmin.TEXT[20] );
			_rdbMailTypeProcessAll.ID						= "_rdbMailTypeProcessAll";
			_rdbMailTypeProcessAll.Visible					= false;

			_rdbMailTypeProcessOnlyBelow					= new RadioButton();
			_rdbMailTypeProcessOnlyBelow.GroupName			= "ProcessSizeType";
			_rdbMailTypeProcessOnlyBelow.Text				= TextResourceBase.GetText( LanguageID, LanguageFilterAdmin.TEXT_SECTION, 21, LanguageFilterAdmin.TEXT[21] );
			_rdbMailTypeProcessOnlyBelow.ID					= "_rdbMailTypeProcessOnlyBelow";
			_rdbMailTypeProcessOnlyBelow.Visible			= false;

			_txtMailMaxSize									= new TextBox();
			_txtMailMaxSize.MaxLength						= 5;
			_txtMailMaxSize.Width							= 60;
			_txtMailMaxSize.ID								= "txtMailMaxSize";
			_txtMailMaxSize.Visible							= false;

			// add a validator
			_rngMailTypeValidator							= new RangeValidator();
			_rngMailTypeValidator.MinimumValue				= "1";
			_rngMailTypeValidator.MaximumValue				= "99999";
			_rngMailTypeValidator.ControlToValidate			= _txtMailMaxSize.ID;
			_rngMailTypeValidator.Type						= ValidationDataType.Integer;
			_rngMailTypeValidator.ErrorMessage				= TextResourceBase.GetText( LanguageID, LanguageFilterAdmin.TEXT_SECTION, 22, LanguageFilterAdmin.TEXT[22] );


			// Threshold level

			_rdbThresholdVeryLow							= new RadioButton();
			_rdbThresholdVeryLow.Visible					= false;
			_rdbThresholdVeryLow.GroupName					= "ThresholdGroup";
			_rdbThresholdVeryLow.Text						= TextResourceBase.GetText( LanguageID, LanguageFilterAdmin.TEXT_SECTION, 23, LanguageFilterAdmin.TEXT[23] );

			_rdbThresholdLow								= new RadioButton();
			_rdbThresholdLow.Visible						= false;
			_rdbThresholdLow.GroupName						= "ThresholdGroup";
			_rdbThresholdLow.Text							= TextResourceBase.GetText( LanguageID, LanguageFilterAdmin.TEXT_SECTION, 24, LanguageFilterAdmin.TEXT[24] );

			_rdbThresholdMedium								= new RadioButton();
			_rdbThresholdMedium.Visible						= false;
			_rdbThresholdMedium.GroupName					= "ThresholdGroup";
			_rdbThresholdMedium.Text						= TextResourceBase.GetText( LanguageID, LanguageFilterAdmin.TEXT_SECTION, 25, LanguageFilterAdmin.TEXT[25] );

			_rdbThresholdHigh								= new RadioButton();
			_rdbThresholdHigh.Visible						= false;
			_rdbThresholdHigh.GroupName						= "ThresholdGroup";
			_rdbThresholdHigh.Text							= TextResourceBase.GetText( LanguageID, LanguageFilterAdmin.TEXT_SECTION, 26, LanguageFilterAdmin.TEXT[26] );

			_rdbThresholdVeryHigh							= new RadioButton();
			_rdbThresholdVeryHigh.Visible					= false;
			_rdbThresholdVeryHigh.GroupName					= "ThresholdGroup";
			_rdbThresholdVeryHigh.Text						= TextResourceBase.GetText( LanguageID, LanguageFilterAdmin.TEXT_SECTION, 27, LanguageFilterAdmin.TEXT[27] );

			_rdbThresholdCustom								= new RadioButton();
			_rdbThresholdCustom.Visible						= false;
			_rdbThresholdCustom.GroupName					= "ThresholdGroup";
			_rdbThresholdCustom.Text						= TextResourceBase.GetText( LanguageID, LanguageFilterAdmin.TEXT_SECTION, 28, LanguageFilterAdmin.TEXT[28] );

			_txtThresholdCustom								= new TextBox();
			_txtThresholdCustom.Visible						= false;
			_txtThresholdCustom.MaxLength					= 3;
			_txtThresholdCustom.Width						= 60;
			_txtThresholdCustom.ID							= "txtThresholdCustom";

			// add a validator
			_rngThresholdCustomValidator					= new RangeValidator();
			_rngThresholdCustomValidator.MinimumValue		= "20";
			_rngThresholdCustomValidator.MaximumValue		= "100";
			_rngThresholdCustomValidator.ControlToValidate	= _txtThresholdCustom.ID; 
			_rngThresholdCustomValidator.Type				= ValidationDataType.Integer;
			_rngThresholdCustomValidator.ErrorMessage		= TextResourceBase.GetText( LanguageID, LanguageFilterAdmin.TEXT_SECTION, 29, LanguageFilterAdmin.TEXT[29] );

			#endregion Mail process type

			#region Construct the interface

			// atach components to the interface
			this.Controls.Add(new LiteralControl(@"<p>"));

			tbl.CellPadding									= 2;
			tbl.CellSpacing									= 5;
			tbl.BorderWidth									= 0;

			TableRow tr;
			TableCell tc;

			string sLabel;
				
			#region site text label
			tr												= new TableRow();
			tc												= new TableCell();
			tc.Wrap											= false;
			tc.ColumnSpan									= 2;
			tc.VerticalAlign								= VerticalAlign.Top;

			sLabel											= TextResourceBase.GetText( LanguageID, LanguageFilterAdmin.TEXT_SECTION, 30, LanguageFilterAdmin.TEXT[30] );
			tc.Controls.Add(new LiteralControl(@"<span class=""WorkSpaceSubjectTxt"">" + sLabel + @"</span>"));

			sLabel											= TextResourceBase.GetText( LanguageID, LanguageFilterAdmin.TEXT_SECTION, 31, LanguageFilterAdmin.TEXT[31] );
			tc.Controls.Add(new LiteralControl(@"<br/>" + sLabel + "<br/>"));

			tr.Cells.Add(tc);
			tbl.Rows.Add(tr);
			#endregion site text label

			#region Block options
			tr												= new TableRow();
			tc												= new TableCell();
			tc.Wrap											= false;
			tc.ColumnSpan									= 2;
			tc.VerticalAlign								= VerticalAlign.Top;

			sLabel											= TextResourceBase.GetText( LanguageID, LanguageFilterAdmin.TEXT_SECTION, 32, LanguageFilterAdmin.TEXT[32] );
			tc.Controls.Add(new LiteralControl(@"<b>" + sLabel + @"</b>"));
			tc.Controls.Add( _rdbBlockTypes );

			tr.Cells.Add(tc);
			tbl.Rows.Add(tr);
			#endregion Block options

			#region 添加語言
			for ( int i = 0; i < _chkLanguages.Length; i++  )
			{
				// every other nth batch
				if ( (i % 2) == 0 )
				{
					tr										= new TableRow();
					tbl.Rows.Add(tr);
				}

				tc											= new TableCell();
				tc.Wrap										= false;
				tc.VerticalAlign							= VerticalAlign.Top;
				
				tc.Controls.Add(_imgLanguages[i]);
				tc.Controls.Add(new LiteralControl(@"&nbsp;"));
				tc.Controls.Add(_chkLanguages[i]);
				tc.Controls.Add(new LiteralControl(@"&nbsp;"));
				tc.Controls.Add(_lblLanguages[i]);

				tr.Cells.Add(tc);
			}

			tbl.Rows.Add(tr);
			#endregion

			this.Controls.Add(tbl);

			this.Controls.Add(new LiteralControl(@"</p>"));

			// active controls
			SetControlAdministrationStatus();

			#endregion
		}

		/// <summary>
		/// Either loads the stored settings into the controls or normalizes the threshold input,
		/// depending on InitializeFilterAdmin.
		/// </summary>
		protected virtual void LanguageFilterAdmin_Load(object sender, System.EventArgs e)
		{
			if ( base.InitializeFilterAdmin )
			{
				// Reads base.FilterSettings, the stored settings, not this class's override, which
				// would rebuild them from the controls.
				if ( base.FilterSettings != null && base.FilterSettings.Tables.Count != 0 )
				{
					DataTable dt = base.FilterSettings.Tables[0];

					if ( dt.Rows.Count != 0 )
					{
						DataRow dr = dt.Rows[0];

						// block type
						_rdbBlockTypes.SelectedIndex		= Convert.ToInt32(dr["blocktype"]);

						// 0 checks "process all" and 1 checks "only below"; any other value leaves
						// both buttons unchecked.
						int test							= Convert.ToInt32(dr["mailProcessType"]);
						switch ( test )
						{
							case 0:
							{
								_rdbMailTypeProcessAll.Checked	= true;
								break;
							}
							case 1:
							{
								_rdbMailTypeProcessOnlyBelow.Checked = true;
								break;
							}
						}

						_txtMailMaxSize.Text				= Convert.ToString(dr["mailmaxsize"]);

						// threshold level
						int threshold						= Convert.ToInt32( dr["threshold"] );
						// Only 20, 40, 50, 60 and 80 select a preset button; a stored 35 selects
						// the custom button, and the text box gets the number in every case.
						switch ( threshold )
						{
							case 20:
							{
								_rdbThresholdVeryLow.Checked = true;
								break;
							}
							case 40:
							{
								_rdbThresholdLow.Checked	= true;
								break;
							}
							case 50:
							{
								_rdbThresholdMedium.Checked	= true;
								break;
							}
							case 60:
							{
								_rdbThresholdHigh.Checked	= true;
								break;
							}
							case 80:
							{
								_rdbThresholdVeryHigh.Checked = true;
								break;
							}
							default:
							{
								_rdbThresholdCustom.Checked	= true;
								break;
							}
						}
						_txtThresholdCustom.Text			= Convert.ToString(threshold);


						// language settings
						string[] requiredLcid				= CommonFunc.Split( Convert.ToString( dr["lcid"] ), ";" );
						// Each stored lcid checks every box whose Value equals it; lcids with no
						// matching box are ignored, and duplicates have no further effect.
						foreach ( string lcid in requiredLcid )
						{
							foreach ( HtmlInputCheckBox chkBox in _chkLanguages )
							{
								if ( chkBox.Value == lcid )
									chkBox.Checked = true;
							}
						}
					}
					else
					{
						// A table with no rows gets defaults: block type index 1, process all,
						// size 100, the High threshold button, and "50" in the custom box.
						_rdbBlockTypes.SelectedIndex		= 1;
						_rdbMailTypeProcessAll.Checked		= true;
						_txtMailMaxSize.Text				= "100";
						_rdbThresholdHigh.Checked			= true;
						_txtThresholdCustom.Text			= "50";
					}
				}
			}
			else
			{
				#region Pick a predefined value of asigned
				// if the user have chosen any predefined language, create that value
				if ( _rdbThresholdVeryLow.Checked )
					_txtThresholdCustom.Text = "20";
				else if ( _rdbThresholdLow.Checked )
					_txtThresholdCustom.Text = "40";
				else if ( _rdbThresholdMedium.Checked )
					_txtThresholdCustom.Text = "50";
				else if ( _rdbThresholdHigh.Checked )
					_txtThresholdCustom.Text = "60";
				else if ( _rdbThresholdVeryHigh.Checked )
					_txtThresholdCustom.Text = "80";
				else
				{
					// Same clamping as in the FilterSettings getter: below 0 becomes "0", above
					// 100 becomes "99", and unparsable text becomes "50".
					try
					{
						int threshold = Convert.ToInt32( _txtThresholdCustom.Text );
						if ( threshold < 0 )
							_txtThresholdCustom.Text = "0";
						else if ( threshold > 100 )
							_txtThresholdCustom.Text = "99";
					}
					catch
					{
						_txtThresholdCustom.Text = "50";
					}
				}
				#endregion Pick a predefined value of asigned
			}
		}		
		#endregion Methods
	}
}
