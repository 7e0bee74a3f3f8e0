/*
 * Shows the product keys of the global usergroup's license in a grid inside a modal dialog, with
 * buttons to add a key, find updates and close. BuildPage creates the grid, the buttons and a
 * nested add-key dialog, and wires their events. The sort, refresh, update and initialize paths
 * only set the DoDataBind flag. OnPreRender then calls BindData when the flag is set, so several
 * requests for a rebind in one postback fill the grid once, with the latest data.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using PellaLor.Common;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Web.Controls.Administration.Client;

using PellaLor.SMTP.Administration.Controls.Data;
using PellaLor.SMTP.Administration.Resources.Text;

namespace PellaLor.SMTP.Administration.Controls.ModalDialog
{
	/// <summary>
	/// Dialog for editing product keys
	/// </summary>
	public sealed class ModalDialogSolutionLicense : SecureModalDialog
	{		
		private const int MODAL_DIALOG_WIDTH = 800;
		private const int MODAL_DIALOG_HEIGHT = 400;

		private DataGridProductKeys _dgProductKeys;

		private ExImageButton _btnClose;
		private ExImageButton _btnAddProductKey;
		private ExImageButton _btnUpdate;

		private LiteralControl _errorMsg;

		private ModalDialogAddProductKey _dlgAddProductKey;

		private bool _doDataBind;

		/// <summary>
		/// Fixes the dialog at 800 by 400 pixels, taken from the two size constants.
		/// </summary>
		public ModalDialogSolutionLicense()
		{            
            Height = Unit.Pixel( MODAL_DIALOG_HEIGHT );
			Width = Unit.Pixel( MODAL_DIALOG_WIDTH );
		}

		#region Local properties

		/// <summary>
		/// Set by any handler that needs the grid refilled; read once in OnPreRender.
		/// </summary>
		private bool DoDataBind
		{
			get { return _doDataBind; }
            set { _doDataBind = value; }
		}

		#endregion // Local properties

		#region Local methods

		/// <summary>
		/// Handler for the sort column event.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _dgProductKeys_OnSortColumnClick( object sender, EventArgs e )
		{			
			// The grid has already changed its sort state, so the rows only need binding again in
			// that order.
			DoDataBind = true;			
		}

		#endregion // Local methods

		#region Overrrides

		/// <summary>
		/// <see cref="PellaLor.Common.Web.Controls.ModalDialog.OnInitializeDialog"/>
		/// </summary>
		protected override void OnInitializeDialog()
		{
			// Fills the grid on first display. The nested add-key dialog starts hidden and not
			// initialized, and gets this dialog's language.
			DoDataBind = true;

			_dlgAddProductKey.LanguageID = LanguageID;
			_dlgAddProductKey.Visible = _dlgAddProductKey.InitializeDialog = false;
		}
		
		/// <summary>
		/// <see cref="System.Web.UI.Control.OnPreRender"/>
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender (e);

			// Postback event handlers run before PreRender, so binding here picks up every flag
			// they set.
			if( DoDataBind )
			{
				BindData();
			}
		}
	
		#endregion // Overrrides

		#region Methods

		/// <summary>
		/// <see cref="PellaLor.Common.Web.Controls.BaseControl.BuildPage"/>
		/// </summary>
		protected override void BuildPage()
		{
			// The title is reused in the header row of the layout table below.
			Title = LicenseTextResources.GetText( LanguageID, (int)FolderResources.LicenseDetailInformation );

			_errorMsg = new LiteralControl("");

			_dgProductKeys = new DataGridProductKeys();
			_dgProductKeys.ID = "_dgProductKeysModalDialog";
			_dgProductKeys.OnSortColumnClick += new EventHandler( _dgProductKeys_OnSortColumnClick );

			_btnAddProductKey = new ExImageButton();
			_btnAddProductKey.ID = "_btnAddSolutionProductKey";
			_btnAddProductKey.Text = LicenseTextResources.GetText( LanguageID, 
				(int)LicenseBusinessRules.AddNew );
			_btnAddProductKey.Click += new EventHandler( _btnAddProductKey_Click );


			_btnClose  = new ExImageButton();
			_btnClose.ID = "_btnClose";
			_btnClose.Text = Common.Resources.Text.CommonPhrases.GetText( LanguageID , 
				Common.Resources.Text.CommonPhrases.Close );
			_btnClose.Click += new EventHandler( _btnClose_Click );

			_btnUpdate = new ExImageButton();
			_btnUpdate.ID = "_btnUpdate";
			_btnUpdate.Text = Common.Resources.Text.CommonPhrases.GetText( LanguageID , 
				Common.Resources.Text.CommonPhrases.FindUpdates );
			_btnUpdate.Click += new EventHandler( _btnUpdate_Click );

			_dlgAddProductKey = new ModalDialogAddProductKey();
			_dlgAddProductKey.ID = "_dlgAddProductKey";
			_dlgAddProductKey.OnModalDialogClose += new ModalDialogResultEventHandler( _dlgAddProductKey_OnModalDialogClose );

			// Builds a two-column table: the title row, then the grid row, a dotted separator row,
			// and a button row with Add on the left and Update and Close on the right.
			Controls.Add( new LiteralControl( @"<table cellpadding=""0"" cellspacing=""0"" style=""width:100%;border-width:0px;"">" ) );
			Controls.Add( new LiteralControl( @"<tr><td class=""WorkSpaceHeaderTxt"" style=""padding:4px;"" colspan=""2"">" + Title + @"</td></tr>" +
				@"<tr><td colspan=""2"">" ) );
			Controls.Add( _dgProductKeys );
			Controls.Add( new LiteralControl( @"</td></tr>" +
				@"<tr><td colspan=""2"" height=""9"" style=""height:9px;background-image:url('/images/hdot.gif');background-repeat:repeat-x;""><img height=""9"" src=""/images/tdot.gif"" style=""border-width:0px;""/></td></tr>" ) );
			Controls.Add( new LiteralControl( @"<tr><td>" ) );
			Controls.Add( _btnAddProductKey );
			Controls.Add( new LiteralControl( @"</td><td style=""text-align:right;"">" ) );
			Controls.Add( _btnUpdate );
			Controls.Add( new LiteralControl( @"&nbsp;" ) );
			Controls.Add( _btnClose );
			Controls.Add( new LiteralControl( @"</td></tr></table>" ) );

			// The nested dialog is added after the table, outside the layout.
			Controls.Add( _dlgAddProductKey );
		}

		/// <summary>
		/// Populate the content of the <see cref="DataGridProductKeys"/>
		/// control.
		/// </summary>
		private void BindData()
		{	
			// Always binds the global usergroup's product keys, whatever this dialog's UsergroupID
			// is.
			_dgProductKeys.DataSource = CacheManager.GetLicenseData( true ).GetLicenseDataByUsergroupID( 
				PellaLor.Common.Plugin.v1.UserDirectory.PluginUsergroupConstants.GLOBAL_USERGROUPID ).ProductKeys;			
			_dgProductKeys.DataBind();
		}
		
		#endregion

		#region Event handling

		private void _dlgAddProductKey_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
		{
			// A null or empty result does nothing, and so does any result other than "REFRESH".
			if( e != null && e.Result != null && e.Result.Length > 0	)
			{
				switch( e.Result )
				{
					case "REFRESH":
					// Drops the cached installation details and license data before asking for a
					// rebind, so the key the child dialog added can appear.
					CacheManager.ClearInstallationDetails();
					CacheManager.ClearLicenseData();
					DoDataBind = true;
					break;											
				}
			}
		}

		private void _btnAddProductKey_Click(object sender, EventArgs e)
		{			
			ExImageButton button = sender as ExImageButton;
			// Acts only when the click came from this dialog's own add button.
			if( button == _btnAddProductKey )
			{
				_dlgAddProductKey.LanguageID = LanguageID;
				// The chained assignment sets InitializeDialog and then Visible to true, so the
				// child dialog opens fresh for this usergroup.
				_dlgAddProductKey.Visible = _dlgAddProductKey.InitializeDialog = true;																		
				_dlgAddProductKey.UsergroupID = UsergroupID;				
			}
		}

		/// <summary>
		/// Handler for the update button.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _btnUpdate_Click(object sender, EventArgs e)
		{
			// Forces a login for this usergroup, then clears both caches, then flags a rebind, so
			// OnPreRender shows the license data read after the login.
			SMTPAdministrationFactory.Current.ForceLogin( UsergroupID );
			CacheManager.ClearLicenseData();
			CacheManager.ClearInstallationDetails();
			DoDataBind = true;
		}
		
		private void _btnClose_Click(object sender, EventArgs e)
		{
			Close();
		}
		
		#endregion // Event handling
	}
}
