using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using PellaLor.Common;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Plugin.v1.UserDirectory;

using PellaLor.Common.Resources.Text;

using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Data;
using DataGrid = PellaLor.Common.Web.Controls.Data.DataGrid;

using PellaLor.SMTP.Resources.Text;

using PellaLor.SMTP.Administration.Resources.Text;
using SortableColumn = PellaLor.Common.Web.Controls.SortableColumn;

namespace PellaLor.SMTP.Administration.Controls.Data
{
	/// <summary>
	/// Represent a datagrid of usergroups.
	/// </summary>
	public sealed class DataGridUsergroups : DataGrid, ISMTPTextSection
	{	
		/// <summary>
		/// The grid as the pages' markup creates it: every one of its 6 columns shown.
		/// </summary>
		public DataGridUsergroups()
			: base(new ColumnState[] { ColumnState.ENABLED, ColumnState.ENABLED, ColumnState.ENABLED, ColumnState.ENABLED, ColumnState.ENABLED, ColumnState.ENABLED })
		{
		}

		/// <summary>
		/// Name of the text section.
		/// </summary>
		private const string TEXT_SECTION = "SMTPDataGridUsergroups";

		/// <summary>
		/// ID of the contact email text in the usergroup configuration texts.
		/// </summary>
		private const int CONTACT_EMAIL_TEXTID = 21;

		/// <summary>
		/// Array of texts.
		/// </summary>
		private static readonly string[] TEXT = 
			{
				"Name",
				"System mail address",
				"Company"
			};

		/// <summary>
		/// Enum for the text IDs.
		/// </summary>
		private enum TextID
		{
			/// <summary>
			/// Name, SystemMailAddress and Company are 0, 1 and 2, and GetText uses them as indexes
			/// into TEXT, so their order must match the array.
			/// </summary>
			Name,
			SystemMailAddress,
			Company,
			/// <summary>
			/// Int32.MinValue can never be a TEXT index, so this ID reaches only the separate
			/// lookup in GetText.
			/// </summary>
			CompanyContactEmail = Int32.MinValue
		}

		#region Events

		/// <summary>
		/// Raised when the user click on the "Configure" button in the datagrid.
		/// </summary>
		public event EventHandler ConfigureUsergroupClick;

		/// <summary>
		/// Raised when the user click on the "Delete" button in the datagrid.
		/// </summary>
		public event EventHandler DeleteUsergroupClick;

		#endregion

		#region Localize methods

		/// <summary>
		/// Get text in a language.
		/// </summary>
		/// <param name="textID">The ID of text to get.</param>
		/// <returns>The localized text.</returns>
		private string GetText( int textID )
		{
			String rtn;

			switch( textID )
			{
				case (int)TextID.CompanyContactEmail:
					// Taken from the usergroup configuration texts instead of this grid's text
					// section.
					rtn = ConfigureUsergroupTextResources.GetText( CONTACT_EMAIL_TEXTID, LanguageID );
					break;
				default:
					// TEXT[textID] is the fallback text; an ID outside 0 to 2 that is not
					// CompanyContactEmail throws IndexOutOfRangeException here.
					rtn = TextResource.GetText( LanguageID, TEXT_SECTION, textID, TEXT[textID] );
					break;
			}

			return rtn;
		}

		#endregion

		#region Overrrides
		
		/// <summary>
		/// Create columns.
		/// </summary>
		public override void CreateColumns()
		{
			// Init columns
			InitializeColumns();

			// i is incremented even when a column is hidden, so _columnStates must list
			// UsergroupID, Name, Company, Email, Configure, Delete in exactly this order.
			int i = 0;
			// UsergroupID
			if( _columnStates[i++] != ColumnState.Hidden )
			{
				BoundColumn localBoundColumn = new BoundColumn();
				// Added as an invisible column unless its state is Hidden, so the ID can be part
				// of the grid without being displayed.
				localBoundColumn.Visible = false;
				localBoundColumn.DataField = DataGridUsergroupColumns.UsergroupID;
				localBoundColumn.HeaderText = DataGridUsergroupColumns.UsergroupID;
				Columns.Add(localBoundColumn);
			}

			// Name
			if( _columnStates[i++] != ColumnState.Hidden )
			{
				SortableColumn nameSortableColumn = new SortableColumn( GetText( (int)TextID.Name ), DataGridUsergroupColumns.Name,
					new DataGrid.SortColumnEventHandler( OnSortColumnImageClick ), SortableColumnsDictionary, LanguageID );
				// Name is the sort column used when no other column has been chosen.
				nameSortableColumn.DefaultSortColumn = true;
				nameSortableColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
				nameSortableColumn.ItemStyle.VerticalAlign = VerticalAlign.Top;
				nameSortableColumn.ItemTemplate = new CTemplateUsergroupName();
				Columns.Add( nameSortableColumn );
			}

			// Company Name
			if( _columnStates[i++] != ColumnState.Hidden )
			{
				SortableColumn companyNameSortableColumn = new SortableColumn( GetText( (int)TextID.Company ),
					DataGridUsergroupColumns.CompanyName,
					new DataGrid.SortColumnEventHandler( OnSortColumnImageClick ), SortableColumnsDictionary, LanguageID );
				companyNameSortableColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
				companyNameSortableColumn.ItemStyle.VerticalAlign = VerticalAlign.Top;
				companyNameSortableColumn.ItemTemplate = new CTemplateUsergroupCompanyName();
				Columns.Add( companyNameSortableColumn );
			}

			// Email
			if( _columnStates[i++] != ColumnState.Hidden )
			{
				TemplateColumn templateColumn = new TemplateColumn();
				templateColumn.HeaderText = GetText( (int)TextID.SystemMailAddress );
				templateColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
				templateColumn.ItemStyle.VerticalAlign = VerticalAlign.Top;
				// Only the system from address is shown in this column; the template picks the
				// field by its type argument.
				templateColumn.ItemTemplate = new CTemplateEmailAddress( CTemplateEmailAddress.EmailAddressTypeEnum.SystemFromAddress );
				Columns.Add( templateColumn );
			}

			// ConfigureUsergroup
			if( _columnStates[i++] != ColumnState.Hidden )
			{
				TemplateColumn templateColumn = new TemplateColumn();
				templateColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
				templateColumn.ItemStyle.VerticalAlign = VerticalAlign.Top;
				templateColumn.HeaderText = CommonPhrases.GetText( LanguageID, (int)CommonPhrases.Configure );
				// The column header text is also used as the button label.
				templateColumn.ItemTemplate = 
					new CTemplateUsergroupButton( templateColumn.HeaderText,
					new EventHandler( OnConfigureUsergroupClick ) );
				Columns.Add( templateColumn );
			}

			// Delete usergroup
			if( _columnStates[i++] != ColumnState.Hidden )
			{
				TemplateColumn templateColumn = new TemplateColumn();
				templateColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
				templateColumn.ItemStyle.VerticalAlign = VerticalAlign.Top;
				templateColumn.HeaderText = CommonPhrases.GetText( LanguageID, (int)CommonPhrases.Delete );
				templateColumn.ItemTemplate = 
					new CTemplateDeleteUsergroupButton( templateColumn.HeaderText, 
					new EventHandler( OnDeleteUsergroupClick ) );
				Columns.Add( templateColumn );
			}

			// Set only after every column has been added.
			_columnsCreated = true;
		}		
		#endregion
		
		#region Event handling

		/// <summary>
		/// Handler for the "Cofigure" button in the datagrid.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnConfigureUsergroupClick(object sender, EventArgs e)
		{
			ExImageButton button = sender as ExImageButton;
			// Forwards the click only from a button and only when someone has subscribed; the
			// sender is passed on so the handler can read the usergroup ID from CommandArgument.
			if( button != null && ConfigureUsergroupClick != null )
			{
				ConfigureUsergroupClick( sender, e );
			}
		}

		/// <summary>
		/// Handler for the "Delete" button in the datagrid.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnDeleteUsergroupClick(object sender, EventArgs e)
		{
			ExImageButton button = sender as ExImageButton;
			if( button != null && DeleteUsergroupClick != null )
			{
				DeleteUsergroupClick( sender, e );
			}
		}


		#endregion

		/// <summary>
		/// Represent a for the Name column.
		/// </summary>
		private sealed class CTemplateUsergroupName : ITemplate
		{            
			/// <summary>
			/// <see cref="System.Web.UI.ITemplate.InstantiateIn"/>
			/// </summary>
			/// <param name="container"></param>
			public void InstantiateIn(Control container)
			{
				Literal lbl = new Literal();
				lbl.DataBinding += new EventHandler( lbl_DataBinding );

				container.Controls.Add(lbl);
			}

			private void lbl_DataBinding(object sender, EventArgs e)
			{
				Literal lbl = sender as Literal;
				DataGridItem container = lbl.NamingContainer as DataGridItem;
				
				// Assumes every data item is an IUsergroup; any other item makes usergroup null
				// and the next line throws.
				IUsergroup usergroup = container.DataItem as IUsergroup;				

				// Literal renders text unencoded, so names are HTML-encoded first.
				lbl.Text = Functions.HtmlEncode( usergroup.Name );
			}
		}

		/// <summary>
		/// Represent a for the company name column.
		/// </summary>
		private sealed class CTemplateUsergroupCompanyName : ITemplate
		{
			/// <summary>
			/// <see cref="System.Web.UI.ITemplate.InstantiateIn"/>
			/// </summary>
			/// <param name="container"></param>
			public void InstantiateIn(Control container)
			{
				Literal lbl = new Literal();
				lbl.DataBinding += new EventHandler( lbl_DataBinding );

				container.Controls.Add(lbl);
			}

			private void lbl_DataBinding(object sender, EventArgs e)
			{
				Literal lbl = sender as Literal;
				DataGridItem container = lbl.NamingContainer as DataGridItem;
				
				IUsergroup usergroup = container.DataItem as IUsergroup;				

				// Encoded for the same reason as the name column.
				lbl.Text = Functions.HtmlEncode( usergroup.CompanyName );
			}
		}

		/// <summary>
		/// Represent a for the email column.
		/// </summary>
		private sealed class CTemplateEmailAddress : ITemplate
		{
			public enum EmailAddressTypeEnum { SystemFromAddress = 0, ContactEmailAddress }

			private EmailAddressTypeEnum _emailAddressType;

			public CTemplateEmailAddress( EmailAddressTypeEnum emailAddressType ) { _emailAddressType = emailAddressType; }

			/// <summary>
			/// <see cref="System.Web.UI.ITemplate.InstantiateIn"/>
			/// </summary>
			/// <param name="container"></param>
			public void InstantiateIn(Control container)
			{
				Literal lbl = new Literal();
				lbl.DataBinding += new EventHandler( lbl_DataBinding );

				container.Controls.Add(lbl);
			}

			private void lbl_DataBinding(object sender, EventArgs e)
			{
				Literal lbl = sender as Literal;
				DataGridItem container = lbl.NamingContainer as DataGridItem;
				
				IUsergroup usergroup = container.DataItem as IUsergroup;	
			
				// ContactEmailAddress shows the company contact email; every other type shows the
				// system from address.
				if( _emailAddressType == CTemplateEmailAddress.EmailAddressTypeEnum.ContactEmailAddress )
				{
					lbl.Text = Functions.HtmlEncode( usergroup.CompanyContactEmail );
				}
				else
				{
					lbl.Text = Functions.HtmlEncode( usergroup.SystemFromAddress );
				}
			}
		}

		/// <summary>
		/// Represent the button template that many templates inherit from.
		/// </summary>
		private class CTemplateUsergroupButton : DataGrid.CDataGridTemplate
		{
			private string _text;
			private EventHandler _evtHandler;

			public CTemplateUsergroupButton( string text, EventHandler evtHandler )
			{
				_text = text;
				_evtHandler = evtHandler;
			}
			
			/// <summary>
			/// <see cref="PellaLor.Common.Web.Controls.Data.DataGrid.CDataGridTemplate.InstantiateIn"/>
			/// </summary>
			/// <param name="container"></param>
			public override void InstantiateIn(Control container)
			{
				ExImageButton button = new ExImageButton();
				button.Text = _text;
				// Every button made by this template shares the one handler; the row is told apart
				// only by CommandArgument.
				button.Click += _evtHandler;
				button.DataBinding += new EventHandler( OnDataBinding );
				container.Controls.Add( button );
			}

			/// <summary>
			/// <see cref="Control.DataBinding"/>
			/// </summary>
			/// <param name="sender"></param>
			/// <param name="e"></param>
			protected virtual void OnDataBinding( object sender, EventArgs e )
			{
				ExImageButton button = sender as ExImageButton;
				DataGridItem container = (DataGridItem)button.NamingContainer;
				
				IUsergroup usergroup = container.DataItem as IUsergroup;
				// The usergroup ID is stored as a string, so click handlers must parse it back.
				button.CommandArgument = Convert.ToString( usergroup.UsergroupID );								
			}
		}

		/// <summary>
		/// Template for the delete column.
		/// </summary>
		private sealed class CTemplateDeleteUsergroupButton : CTemplateUsergroupButton
		{
			public CTemplateDeleteUsergroupButton( string text, EventHandler evtHandler ) : base( text, evtHandler ) {}

			/// <summary>
			/// <see cref="Control.DataBinding"/>
			/// </summary>
			/// <param name="sender"></param>
			/// <param name="e"></param>
			protected override void OnDataBinding( object sender, EventArgs e )
			{
				// The base OnDataBinding is not called, so CommandArgument is set here as well.
				ExImageButton button = sender as ExImageButton;
				DataGridItem container = (DataGridItem)button.NamingContainer;
				
				IUsergroup usergroup = container.DataItem as IUsergroup;
				button.CommandArgument = Convert.ToString( usergroup.UsergroupID );								

				// Do not allow the users to delete the default
				// usergroup.
				if( usergroup.UsergroupID == PluginUsergroupConstants.DEFAULT_USERGROUPID )
				{
					// The delete button for the default usergroup is still rendered but disabled,
					// and its CommandArgument is still set.
					button.Enabled = false;
				}
			}
		}
	}
}
