/*
 * Shows a modal dialog in which the user reorders the mail filters of one policy for one mail
 * direction and saves that order. BuildPage creates the tabs, list box and buttons, but only when
 * a policy GUID is set. The move and revert handlers change FilterList, which is stored in view
 * state as a UTF-8, semicolon-joined string so that it survives postbacks. Each handler also sets
 * DoDataBind, HasFilterOrderChanged and LastSelectedIndex, and OnPreRender then rebuilds the list
 * box and reselects the moved item. Save passes the GUIDs in list order to EnterpriseCacheManager,
 * but only after a change.
 */
namespace PellaLor.Enterprise.Administration.Controls.ModalDialog
{
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;

using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Resources.Text;

public sealed class ModalDialogConfigurePolicySettings : SecureModalDialog
{
    /*_________________________________________________________________ Fields Start _____*/
    private bool                    _doDataBind = false;
    /// <summary>
    /// Request-local cache of the filter list. Each triplet holds the filter GUID, its display name
    /// and its default order. It is refilled from view state on first access in each request.
    /// </summary>
    private List<Triplet<Guid, string, int>> _filterList;

    //controls
    TabCtrl         _tabCtrl;
    /// <summary>
    /// Containers for the two tab pages; SetVisibleTab switches their visibility.
    /// </summary>
    Control         _plcFilterOrder;
    Control         _plcAbout;
    ExImageButton   _btnSave;
    ExImageButton   _btnCancel;
    ExImageButton   _btnMoveFilterDown;
    ExImageButton   _btnMoveFilterUp;
    ExImageButton   _btnRevertToDefaultFilterOrder;
    LiteralControl  _errorMessage;
    ListBox         _lstFilters;
    /*___________________________________________________________________ Fields End _____*/
    /*___________________________________________________________________ Consts Start ___*/
    private const int   FILTER_ORDER_TAB_ID     = 0;
    private const int   ABOUT_TAB_ID            = 1;

    private const int   DEFAULT_WIDTH_IN_PIXELS     = 600;
    private const int   DEFAULT_HEIGHT_IN_PIXELS    = 400;
    private const int   LISTBOX_WIDTH_IN_PIXELS     = 400;
    private const int   LISTBOX_HEIGHT_IN_PIXELS    = 200;
    /// <summary>
    /// Index of the top list item; moving up from here is refused with a message.
    /// </summary>
    private const int   HIGHEST_POSITION_INDEX      = 0;
    /*_____________________________________________________________________ Consts End ___*/

    public ModalDialogConfigurePolicySettings()
    {
        Width   = Unit.Pixel( DEFAULT_WIDTH_IN_PIXELS );
        Height  = Unit.Pixel( DEFAULT_HEIGHT_IN_PIXELS );
    }

    /*____________________________________________________________ Public Properties ___*/
    public Guid PolicyGUID
    {
        get
        {
            // Stored as the 16-byte form of the GUID. A missing value gives Guid.Empty, which
            // BuildPage treats as "no policy" and builds nothing.
            byte[] buffer = ViewState[ "PolicyGUID" ] as byte[];
            if ( buffer == null )
            {
                return Guid.Empty;
            }
            return new Guid( buffer );
        }
        set
        {
            ViewState[ "PolicyGUID" ] = value.ToByteArray();
        }
    }

    public MailDirectionEnum MailDirection
    {
        get
        {
            object val = ViewState[ "MailDirection" ];
            if ( val == null )
            {
                // Falls back to Incoming when the caller never set a direction.
                return MailDirectionEnum.Incoming;
            }
            return (MailDirectionEnum) val;
        }
        set
        {
            ViewState[ "MailDirection" ] = value;
        }
    }
    /*_________________________________________________________ End of Public Properties ___*/
    /*____________________________________________________________ Private Properties ___*/
    private bool DoDataBind
    {
        // Not kept in view state, so it starts false on every request. BuildPage (on postback) and
        // the change handlers set it, and OnPreRender reads it.
        get
        {
            return _doDataBind;
        }
        set
        {
            _doDataBind = value;
        }
    }

    private int LastSelectedIndex
    {
        get
        {
            object val = ViewState[ "LastSelectedIndex" ];
            if ( val == null )
            {
                // Int32.MinValue means "no selection to restore", and BindData skips it.
                return Int32.MinValue;
            }
            return Convert.ToInt32( val );
        }
        set
        {
            ViewState[ "LastSelectedIndex" ] = value;
        }
    }

    private bool HasFilterOrderChanged
    {
        get
        {
            object val = ViewState[ "HasFilterOrderChanged" ];
            // Stored as a byte 0 or 1; any nonzero byte converts to true, and a missing entry
            // reads as false.
            return val != null && Convert.ToBoolean( val );
        }
        set
        {
            ViewState[ "HasFilterOrderChanged" ] = Convert.ToByte( value );
        }
    }

    private List<Triplet<Guid, string, int>> FilterList
    {
        get
        {
            // Creates the list lazily and returns it directly once it holds items, so view state
            // is parsed at most once per request while the list is non-empty.
            if ( _filterList == null )
            {
                _filterList = new List<Triplet<Guid, string, int>>( 10 );
            }
            if ( _filterList.Count > 0 )
            {
                return _filterList;
            }

            byte[] buffer = ViewState[ "FilterList" ] as byte[];

            if ( buffer != null )
            {
                try
                {
                    string text = Encoding.UTF8.GetString( buffer );
                    // The stored format is GUID;name;order repeated, for example
                    // "g1;Spam;1;g2;Virus;2" splits into six items, and the loop reads them three
                    // at a time. Any parse exception is swallowed.
                    string[] items = text.Split( ';' );
                    for ( int i = 0, count = items.Length; i != count; i += 3 )
                    {
                        _filterList.Add(
                            new Triplet<Guid, string, int>(
                                new Guid( items[ i ] ),
                                items[ i + 1 ],
                                Convert.ToInt32( items[ i + 2 ] ) ) );
                    }
                }
                catch { }
            }

            // When nothing could be restored, LoadFiltersData assigns FilterList through the
            // setter. That replaces _filterList, so the return below gives the freshly loaded
            // list. If nothing loads, the empty list is returned.
            if ( _filterList.Count == 0 )
            {
                LoadFiltersData();
            }

            return _filterList;
        }
        set
        {
            // Keeps the same list object as the cache. Callers that change the list in place must
            // assign it back, as the handlers do, or the change is not written to view state.
            _filterList = value;
            StringBuilder text = new StringBuilder( 128 );
            foreach ( Triplet<Guid, string, int> item in value )
            {
                if ( text.Length != 0 )
                {
                    text.Append( ";" );
                }
                text.AppendFormat( "{0};{1};{2}", item.First.ToString(), item.Second, item.Third );
            }
            ViewState[ "FilterList" ] = Encoding.UTF8.GetBytes( text.ToString() );
        }
    }
    /*___________________________________________________ End of Private Properties ___*/
    protected override void BuildPage()
    {
        // Without a policy no controls are created, and PreRender then leaves the tabs as they
        // are.
        if ( PolicyGUID == Guid.Empty )
        {
            return;
        }

        Title                               = LocalTextResource.GetText( LanguageID, LocalTextResource.TextIDModalDialogTitle );
        // Tabs are added in the order the tab ID constants expect: filter order first, options
        // second.
        _tabCtrl                            = new TabCtrl();
        _tabCtrl.ID                         = "_tabCtrl";
        _tabCtrl.QueryStringIdentifyer      = "MCPSTabID";
        _tabCtrl.Click                     += new TabCtrl.TabCtrlEventHandler( _tabCtrl_Click );
        _tabCtrl.AddTab( LocalTextResource.GetText( LanguageID, LocalTextResource.TextIDFilterOrder ) );
        _tabCtrl.AddTab( CommonPhrases.GetText( LanguageID, CommonPhrases.TextIDOptions ) );

        _errorMessage = new LiteralControl();

        _btnSave        = new ExImageButton();
        _btnSave.ID     = "_btnSave";
        _btnSave.Text   = CommonPhrases.GetText( LanguageID, CommonPhrases.TextIDSave );
        _btnSave.Click += new EventHandler( _btnSave_Click );

        _btnCancel      = new ExImageButton();
        _btnCancel.ID   = "_btnCancel";
        _btnCancel.Text = CommonPhrases.GetText( LanguageID, CommonPhrases.TextIDClose );
        _btnCancel.Click += new EventHandler( _btnCancel_Click );

        _btnMoveFilterDown          = new ExImageButton();
        _btnMoveFilterDown.ID       = "_btnMoveFilterDown";
        _btnMoveFilterDown.Text     = LocalTextResource.GetText( LanguageID, LocalTextResource.TextIDMoveFilterDown );
        _btnMoveFilterDown.Click   += new EventHandler( _btnMoveFilterDown_Click );

        _btnMoveFilterUp            = new ExImageButton();
        _btnMoveFilterUp.ID         = "_btnMoveFilterUp";
        _btnMoveFilterUp.Text       = LocalTextResource.GetText( LanguageID, LocalTextResource.TextIDMoveFilterUp );
        _btnMoveFilterUp.Click     += new EventHandler( _btnMoveFilterUp_Click );

        _btnRevertToDefaultFilterOrder          = new ExImageButton();
        _btnRevertToDefaultFilterOrder.ID       = "_btnRevertToDefaultFilterOrder";
        _btnRevertToDefaultFilterOrder.Text     = LocalTextResource.GetText( LanguageID, LocalTextResource.TextIDRevertToDefaultOrder );
        _btnRevertToDefaultFilterOrder.Click   += new EventHandler( _btnRevertToDefaultFilterOrder_Click );

        _lstFilters             = new ListBox();
        _lstFilters.ID          = "_lstFilter";
        _lstFilters.Width       = Unit.Pixel( LISTBOX_WIDTH_IN_PIXELS );
        _lstFilters.Height      = Unit.Pixel( LISTBOX_HEIGHT_IN_PIXELS );
        // Single selection means SelectedIndex names one item, which the move handlers treat as a
        // position in FilterList, because BindData adds items in that order.
        _lstFilters.SelectionMode = ListSelectionMode.Single;

        //filter order
        _plcFilterOrder = new Control();
        // Lays out the list box on the left, the up/down buttons to its right, and the revert
        // button on a row below.
        _plcFilterOrder.Controls.Add(
            new LiteralControl(
                "<table cellspacing=\"2\" cellpadding=\"2\" style=\"width:100%;border-width:0px;\"><tr><td width=\"" +
                LISTBOX_WIDTH_IN_PIXELS.ToString() + "\">" ) );
        _plcFilterOrder.Controls.Add( _lstFilters );
        _plcFilterOrder.Controls.Add( new LiteralControl( "</td><td align=\"left\" style=\"vertical-align:top;\">" ) );
        _plcFilterOrder.Controls.Add( _btnMoveFilterUp );
        _plcFilterOrder.Controls.Add( new LiteralControl( "<br/><br/>" ) );
        _plcFilterOrder.Controls.Add( _btnMoveFilterDown );
        _plcFilterOrder.Controls.Add( new LiteralControl( "</td></tr><tr><td colspan=\"2\">" ) );
        _plcFilterOrder.Controls.Add( _btnRevertToDefaultFilterOrder );
        _plcFilterOrder.Controls.Add( new LiteralControl( "</td></tr></table>" ) );

        //about
        _plcAbout = new Control();
        // The options tab shows only the localized about text.
        _plcAbout.Controls.Add( new LiteralControl(
            LocalTextResource.GetText( LanguageID, LocalTextResource.TextIDAboutText ) ) );

        //the dialog
        Controls.Add( new LiteralControl( "<table cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\">" ) );
        Controls.Add(
            new LiteralControl(
                "<tr><td class=\"WorkSpaceHeaderTxt\" style=\"padding:0px 4px;\">" + Title +
                "</td></tr><tr><td><br/>" ) );
        Controls.Add( _tabCtrl );
        Controls.Add(
            new LiteralControl(
                "</td></tr><tr><td height=\"9\" style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\">" +
                "<img height=\"9\" src=\"/img/tdot.gif\" style=\"border-width:0px;\"/></td></tr>" ) );
        Controls.Add(
            new LiteralControl(
                "<tr><td><table cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\"><tr><td>" ) );
        Controls.Add( _plcFilterOrder );
        Controls.Add( _plcAbout );
        Controls.Add( new LiteralControl( "</td></tr><tr><td>" ) );
        Controls.Add( _errorMessage );
        Controls.Add( new LiteralControl( "</td></tr></table></td></tr></table>" ) );
        // Save and Close sit in the dialog's bottom-right cell, separated by a non-breaking space.
        RightBottomCell.Controls.Add( _btnSave );
        RightBottomCell.Controls.Add( new LiteralControl( "&nbsp;" ) );
        RightBottomCell.Controls.Add( _btnCancel );

        if ( Page.IsPostBack )
        {
            // On any postback, the list box is rebuilt from FilterList in OnPreRender.
            DoDataBind = true;
        }
    }

    /*_____________________________________________________________ Event Handlers Start ___*/

    private void _btnRevertToDefaultFilterOrder_Click( object sender, EventArgs e )
    {
        List<Triplet<Guid, string, int>> filterList = FilterList;
        // Sorts ascending by the default order from the installation details, for example orders
        // 3,1,2 become 1,2,3.
        filterList.Sort( delegate ( Triplet<Guid, string, int> t1, Triplet<Guid, string, int> t2 )
        {
            return t1.Third.CompareTo( t2.Third );
        } );
        // Assigning back writes the sorted list to view state. Clearing LastSelectedIndex leaves
        // nothing selected after the rebind.
        FilterList  = filterList;
        DoDataBind  = true;
        HasFilterOrderChanged       = true;
        LastSelectedIndex           = Int32.MinValue;
    }

    private void _btnCancel_Click( object sender, EventArgs e )
    {
        // Closes without writing anything, so unsaved reordering is lost.
        Close();
    }

    private void SetErrorMessage( string message )
    {
        // The message is inserted into the markup as given.
        _errorMessage.Text = string.Format( "<div style=\"color:#ff0000;\">{0}</div>", message );
    }

    private void _btnSave_Click( object sender, EventArgs e )
    {
        // The position of each GUID in FilterList is the new filter order; nothing is written when
        // the user made no change.
        if ( HasFilterOrderChanged )
        {
            List<Guid> ags = new List<Guid>( FilterList.Count );

            foreach ( Triplet<Guid, string, int> triplet in FilterList )
            {
                ags.Add( triplet.First );
            }

            EnterpriseCacheManager.SetPolicyFilterOrder( PolicyGUID, ags.ToArray(), MailDirection );
        }
        // Closes with the "SAVE" result even when nothing was written.
        Close( "SAVE" );
    }

    private void _btnMoveFilterUp_Click( object sender, EventArgs e )
    {
        // With no selection, SelectedIndex is -1, which passes this test, and MoveItem then
        // returns without change.
        if ( _lstFilters.SelectedIndex != HIGHEST_POSITION_INDEX )
        {
            MoveItem( _lstFilters.SelectedIndex, MoveDirectionEnum.Up );
        }
        else
        {
            SetErrorMessage( LocalTextResource.GetText( LanguageID, LocalTextResource.TextIDHighestItem ) );
        }
    }

    private void _btnMoveFilterDown_Click( object sender, EventArgs e )
    {
        // With an empty list and no selection, -1 equals Count - 1, so the "already at the bottom"
        // message is shown.
        if ( _lstFilters.SelectedIndex != _lstFilters.Items.Count - 1 )
        {
            MoveItem( _lstFilters.SelectedIndex,  MoveDirectionEnum.Down );
        }
        else
        {
            SetErrorMessage( LocalTextResource.GetText( LanguageID, LocalTextResource.TextIDLowestItem ) );
        }
    }

    enum MoveDirectionEnum
    {
        Up,
        Down
    }

    private void MoveItem( int index, MoveDirectionEnum moveDirection )
    {
        // -1 is the list box value for "nothing selected".
        if ( index == -1 )
        {
            return;
        }

        List<Triplet<Guid, string, int>> filterList = FilterList;
        Triplet<Guid, string, int> triplet = filterList[ index ];

        // Swaps the item with its neighbour, for example moving index 1 down in [A,B,C] gives
        // [A,C,B].
        if ( moveDirection == MoveDirectionEnum.Down )
        {
            if ( index + 1 < filterList.Count )
            {
                filterList[ index     ]  = filterList[ index + 1 ];
                filterList[ index + 1 ]  = triplet;
            }
        }
        else if ( moveDirection == MoveDirectionEnum.Up )
        {
            if ( index - 1 >= 0 )
            {
                filterList[ index     ]  = filterList[ index -1 ];
                filterList[ index -1 ]   = triplet;
            }
        }

        // Written back so the new order survives the postback. The flags make OnPreRender rebind
        // and let Save persist the order.
        FilterList                  = filterList;
        DoDataBind                  = true;
        HasFilterOrderChanged       = true;
        // The selection follows the moved item, for example moving up from index 1 selects index
        // 0.
        LastSelectedIndex           = (moveDirection == MoveDirectionEnum.Up) ? (index - 1) : (index + 1);
    }
    /*_______________________________________________________ End of Event Handlers ______*/

    private void _tabCtrl_Click( object sender, TabCtrl.TabCtrlEventArgs e )
    {
        SetVisibleTab( _tabCtrl.SelectedIndex );
    }

    private void SetVisibleTab( int tabIndex )
    {
        _tabCtrl.SelectedIndex      = tabIndex;
        // Exactly one page is shown for each tab ID defined above.
        _plcFilterOrder.Visible     = ( tabIndex == FILTER_ORDER_TAB_ID )       ? true : false;
        _plcAbout.Visible           = ( tabIndex == ABOUT_TAB_ID )              ? true : false;
    }

    protected override void OnPreRender( EventArgs e )
    {
        // Ensures BuildPage has created the controls before binding or switching tabs.
        EnsureChildControls();
        base.OnPreRender( e );
        if ( DoDataBind )
        {
            BindData();
        }
        // _tabCtrl is null when no policy was set. Only the filter order tab is forced visible
        // here; the options tab relies on the click handler.
        if ( _tabCtrl != null && _tabCtrl.SelectedIndex == FILTER_ORDER_TAB_ID )
        {
            SetVisibleTab( FILTER_ORDER_TAB_ID );
        }
    }

    private void BindData()
    {
        // Read before the items are cleared, so the index can be applied to the rebuilt list.
        int selectedIndex = LastSelectedIndex;
        _lstFilters.Items.Clear();
        foreach ( Triplet<Guid, string, int> triplet in FilterList )
        {
            // Item text is the filter display name and the value is its GUID string.
            _lstFilters.Items.Add( new ListItem( triplet.Second, triplet.First.ToString() ) );
        }

        // Skips the "no selection" marker and indexes past the end of the rebuilt list.
        if ( selectedIndex != Int32.MinValue && selectedIndex < _lstFilters.Items.Count )
        {
            _lstFilters.SelectedIndex = selectedIndex;
        }
    }

    private void LoadFiltersData()
    {
        // If the policy is not found, nothing is assigned and FilterList stays empty.
        PolicySettings policySettings = EnterpriseCacheManager.GetPolicyList( true ).GetPolicy( PolicyGUID );
        if ( policySettings != null )
        {
            // Only the filters configured for the dialog's mail direction are listed.
            List<PolicyMailFilterSettings> mailFilterSettingsList = policySettings.GetMailFilterSettings( MailDirection );
            List<Triplet<Guid, string, int>>  ordList = new List<Triplet<Guid, string, int>>( mailFilterSettingsList.Count );
            if ( mailFilterSettingsList.Count != 0 )
            {
                List<Guid> guidList = new List<Guid>( mailFilterSettingsList.Count );
                foreach ( PolicyMailFilterSettings ts in mailFilterSettingsList )
                {
                    guidList.Add( ts.MailFilterGuid );
                }

                InstallationDetails installationDetails = EnterpriseCacheManager.GetInstallationDetails( true );
                if ( installationDetails != null && guidList.Count != 0 )
                {
                    foreach ( Guid guid in guidList )
                    {
                        // Filters with no entry in the installation details are left out of the
                        // list.
                        InstallationDetails.FilterInformation fi = installationDetails.GetFilter( guid );
                        if ( fi != null )
                        {
                            BasePluginAdministration admin = null;
                            try
                            {
                                string documentName    = fi.Filename;
                                Type   pluginAdminType = fi.AdminTypeName;
                                int    order           = fi.DefaultOrder;
                                // A plugin administration object is created only to read its
                                // ModuleFullName in the dialog's language. The default order is
                                // kept as the third value for the revert button.
                                if ( BasePluginAdministration.CreatePluginAdmin( documentName, pluginAdminType.FullName, null,
                                        out admin ) )
                                {
                                    admin.LanguageID = LanguageID;
                                    ordList.Add( new Triplet<Guid, string, int>( guid, admin.ModuleFullName, order ) );
                                }
                            }
                            catch { }
                            finally
                            {
                                if ( admin != null )
                                {
                                    admin.Dispose();
                                }
                            }
                        }
                    }
                }

                // Assigned through the setter so the loaded list is stored in view state. This
                // happens only when the policy has mail filter settings.
                FilterList = ordList;
            }
        }
    }

    /*____________________________________________________ Internal/Private Classes ___*/
    internal sealed class LocalTextResource : IEnterpriseTextSection
    {
        /// <summary>
        /// Private constructor: the class is used only through its static members.
        /// </summary>
        private LocalTextResource(){}
        /*__________________________________________________________ Text Resource Start ___*/
        private const string TEXT_SECTION = "EnterpriseModalDialogConfigurePolicySettings";

        /// <summary>
        /// English fallback texts, indexed by the TextID constants below; each constant must equal
        /// its position in this array.
        /// </summary>
        private static readonly string[] TEXT =
        {
            "Advanced policy configuration",
            "Filter order",
            "Move filter down",
            "Move filter up",
            "Selected item is already at the bottom",
            "Selected item is already at the top",
            "Accept actions order",
            "Block actions order",
            "On this dialog you can specify the order of e-mail filters, in which you want them to be applied on icoming e-mails.",
            "Revert to default order"
        };

        internal const int  TextIDModalDialogTitle      = 0;
        internal const int  TextIDFilterOrder           = 1;
        internal const int  TextIDMoveFilterDown        = 2;
        internal const int  TextIDMoveFilterUp          = 3;
        internal const int  TextIDLowestItem            = 4;
        internal const int  TextIDHighestItem           = 5;
        internal const int  TextIDAcceptActionsOrder    = 6;
        internal const int  TextIDBlockActionsOrder     = 7;
        internal const int  TextIDAboutText             = 8;
        internal const int  TextIDRevertToDefaultOrder  = 9;

        /// <summary>
        /// Looks up the text by language, section and ID, passing the array entry as the default. A
        /// textID outside the array throws an IndexOutOfRangeException before the lookup is made.
        /// </summary>
        internal static string GetText( int languageID, int textID )
        {
            string data = TextResource.GetText(
                languageID,
                TEXT_SECTION,
                textID,
                TEXT[ textID ] );
            return data;
        }

        /*_____________________________________________________ End of Text Resource ___*/
    }
    /*_______________________________________________ End of Internal/Private Classes ___*/
}
}
