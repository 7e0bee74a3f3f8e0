/*
 * Builds a modal dialog that creates or edits one SMTP routing entry, either inbound (a listening
 * IP address with a maximum message size and greeting) or outbound (a target host with the mail
 * domains it serves). The CreateNew, RoutingType and UniqueRouteID properties live in ViewState
 * and are read by BuildPage to decide which controls exist, so they must be set before the dialog
 * is built. On every request BuildPage creates the control tree. OnInitializeDialog then fills it
 * from the cached routing list or with defaults, and OnPreRender sorts the domains and turns the
 * state image into its text. The button handlers validate input, write changes into the cached
 * routing list and close the dialog with a "SAVE:" or "DELETE:" string followed by the route's
 * GUID.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using PellaLor.Common.Web.Controls;
using PellaLor.Common.Net.Mail;

using PellaLor.SMTP.Net;
using PellaLor.SMTP.Administration.Resources.Text;




namespace PellaLor.SMTP.Administration.Controls.ModalDialog
{
	/// <summary>
	/// Sealed dialog that overrides the BuildPage, OnInitializeDialog and
	/// SetPageAdministrationState hooks of SecureModalDialog; which fields are non-null depends on
	/// RoutingType and CreateNew.
	/// </summary>
	public sealed class ModalDialogConfigureRoute: Common.Web.Controls.SecureModalDialog
	{
		#region Constants
		/// <summary>
		/// The width is fixed. The height is chosen per routing type because outbound routes add
		/// rows for dynamic IP, the domain list, the add-domain box and the wildcard note (470 vs
		/// 550 pixels).
		/// </summary>
		private const int DEFAULT_WIDTH_IN_PIXELS                   = 500;
		private const int DEFAULT_INBOUND_ROUTE_HEIGHT_IN_PIXELS    = 470;
		private const int DEFAULT_OUTBOUND_ROUTE_HEIGHT_IN_PIXELS   = 550;

		// Tab Panels
		private const int TabID_Configuration                       = 0;
		/// <summary>
		/// These indices must match the order of the AddTab calls in BuildPage: Configuration is
		/// added first, Help second.
		/// </summary>
		private const int TabID_Help                                = 1;

		// Image URLs
		private const string _stateImgUrlUnknown = "/images/greybullet.gif";
		/// <summary>
		/// The image URLs double as state markers. OnPreRender picks the state description by
		/// comparing the current ImageUrl against these constants, so every assignment to the image
		/// must use one of them.
		/// </summary>
		private const string _stateImgUrlOk      = "/images/greenpulse.gif";
		private const string _stateImgUrlError   = "/images/redpulse.gif";
		#endregion

		#region Data Members

		// Data
		private RoutingEntry                    _routing;

		// CONTROL - Main parts of page
		private Control                         _plcConfiguration;
		/// <summary>
		/// The help panel is excluded from view state in BuildPage, and SetVisibleTab only toggles
		/// its visibility.
		/// </summary>
		private Control                         _plcHelp;

		// CONTROL - Tabs
		private TabCtrl                         _tabCtrl;

		// CONTROL - Controls
		private ExImageButton                   _btnSaveChanges;
		private ExImageButton                   _btnCancel;
		private ExImageButton                   _btnDelete;
		/// <summary>
		/// Created only for outbound routes, so it stays null for inbound dialogs;
		/// SetPageAdministrationState checks for null before using it.
		/// </summary>
		private ExImageButton	                _btnCheckConnection;
		private CheckBox						_chkEnabled;
		private LiteralControl					_errorMsg;
		private TextBox                         _txtName;
		private TextBox                         _txtAddress;
		/// <summary>
		/// Outbound only, like the domain list, domain textbox and add and remove buttons below;
		/// inbound code paths never touch these.
		/// </summary>
		private CheckBox						_chkIsDynamicIP;
		private TextBox                         _txtPort;
		/// <summary>
		/// Inbound only, like the maximum message size and greeting textboxes; the outbound paths
		/// use the address textbox instead.
		/// </summary>
		private ListBox                         _lstInboundIPAddresses;
		private TextBox                         _txtInboundMaxMessageSize;
		private TextBox                         _txtInboundGreeting;
		private Image							_imgState;
		private LiteralControl					_stateDescription;
		private SortableListBox   	            _lstDomains;
		private TextBox							_txtDomain;
		private ExImageButton					_btnAddDomain;
		private ExImageButton					_btnRemoveDomain;
		#endregion

		#region Constructors and Destructor
		/// <summary>
		/// Starts with the inbound height, which matches the RoutingType default; assigning
		/// RoutingType later switches to the outbound height when needed.
		/// </summary>
		public ModalDialogConfigureRoute()
		{
			Width                        = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
			Height                       = Unit.Pixel(DEFAULT_INBOUND_ROUTE_HEIGHT_IN_PIXELS);
		}
		#endregion

		#region Custom Properties
		/// <summary>
		/// Kept in ViewState so the same layout is rebuilt on postback. When nothing is stored it
		/// falls back to Inbound, and setting it also resizes the dialog.
		/// </summary>
		public RoutingTypeEnum RoutingType
		{
			get{object o = ViewState["routingType"]; return (o != null ? (RoutingTypeEnum)o : RoutingTypeEnum.Inbound);}
			set
			{
				ViewState["routingType"] = value;
				Height = Unit.Pixel(value == RoutingTypeEnum.Inbound ? DEFAULT_INBOUND_ROUTE_HEIGHT_IN_PIXELS : DEFAULT_OUTBOUND_ROUTE_HEIGHT_IN_PIXELS);
			}
		}

		/// <summary>
		/// Also in ViewState, and false when absent, so the dialog opens in edit mode unless the
		/// flag was set explicitly.
		/// </summary>
		public bool CreateNew
		{
			get{object o = ViewState["createNew"]; return (o != null ? Convert.ToBoolean(o) : false);}
			set{ViewState["createNew"] = value;}
		}

		/// <summary>
		/// Stored as the 16-byte array from ToByteArray and rebuilt with the Guid constructor;
		/// returns Guid.Empty when nothing has been stored yet.
		/// </summary>
		public Guid UniqueRouteID
		{
			get
			{
				byte[] bytes = ViewState["UniqueRouteID"] as byte[];
				return (bytes == null ? Guid.Empty : new Guid(bytes));
			}
			set{ViewState["UniqueRouteID"] = value.ToByteArray();}
		}

		/// <summary>
		/// Lazily looks up the route by UniqueRouteID in the routing list from CacheManager and
		/// keeps it in _routing for the rest of the request. In create mode it stays null, so every
		/// use of _routing is guarded by CreateNew.
		/// </summary>
		private RoutingEntry Routing
		{
			get{
				if (_routing == null && !CreateNew) {
					Guid routeID = UniqueRouteID;
					_routing = CacheManager.GetRoutingList(true)[routeID];
				}//if
				return _routing;
			}
			set{_routing = value;}
		}
		#endregion

		#region SecureModalDialog Overrides
		/// <summary>
		/// Disables the buttons that change server state when administration is not allowed. Each
		/// button is null-checked because delete exists only for existing routes, check-connection
		/// only for outbound ones, and none exist before BuildPage runs.
		/// </summary>
		protected override void SetPageAdministrationState(bool adminAllowed)
		{
			base.SetPageAdministrationState (adminAllowed);

			if (_btnSaveChanges != null)
				_btnSaveChanges.Enabled = adminAllowed;

			if (_btnCheckConnection != null)
				_btnCheckConnection.Enabled = adminAllowed;

			if (_btnDelete != null)
				_btnDelete.Enabled = adminAllowed;
		}

		/// <summary>
		/// Recreates every control on each request with fixed IDs, so posted values and view state
		/// map back onto them. The order is title, control creation, layout into the configuration
		/// panel, then insertion into the dialog's own tree.
		/// </summary>
		protected override void BuildPage()
		{
			if (CreateNew)
				Title = ConfigureRouteTextResource.GetText(LanguageID, ConfigureRouteTextResource.id.DialogTitle_CreateRoute);
			else
			{
				// Loads the route once here, so the rest of BuildPage and OnInitializeDialog can
				// read _routing directly in edit mode.
				this._routing = Routing;
				Title = ConfigureRouteTextResource.GetText(LanguageID, (RoutingType == RoutingTypeEnum.Inbound ? ConfigureRouteTextResource.id.DialogTitle_ModifyInboundRoute : ConfigureRouteTextResource.id.DialogTitle_ModifyOutboundRoute));
			}//else

			/* Initialize Controls
			 ***************************************************************/

			/* Error message
             *************************************/
			_errorMsg = new LiteralControl("");

			/* Enabled CheckBox
             *************************************/
			_chkEnabled = new CheckBox();
			_chkEnabled.ID = "_chkEnabled";

			/* State Description
             *************************************/
            _stateDescription = new LiteralControl("");

            /* State Image
             *************************************/
            _imgState = new Image();
            _imgState.ID = "_imgState";
            _imgState.Style["margin"]            = "4px";
            _imgState.Style["vertical-align"]  = "-2px";
            _imgState.ImageAlign = ImageAlign.AbsBottom;
			if (CreateNew)
				_imgState.ImageUrl = _stateImgUrlUnknown;
			else
			{
				// Only the first address is consulted; saving always stores exactly one address.
				// For a state outside these three cases the ImageUrl is left unset, and
				// OnPreRender then writes no state text.
				switch(_routing.AddressList[0].State)
				{
				case RoutingStateEnum.Unknown:	_imgState.ImageUrl = _stateImgUrlUnknown;  break;
				case RoutingStateEnum.Ok:		_imgState.ImageUrl = _stateImgUrlOk;       break;
				case RoutingStateEnum.Error:	_imgState.ImageUrl = _stateImgUrlError;    break;
				}//switch
			}//else

			/* Name
             *************************************/
			_txtName = new TextBox();
			_txtName.ID = "_txtName";
			_txtName.Width = new Unit("100%");

			// Inbound routes pick a local IP address from a list, while outbound routes type a
			// remote host into a textbox; the layout code below branches the same way.
			if (RoutingType == RoutingTypeEnum.Inbound) {
				/* Inbound IP Address List
				 *************************************/
				_lstInboundIPAddresses = new ListBox();
				_lstInboundIPAddresses.ID = "_lstInboundIPAddresses";
				_lstInboundIPAddresses.Width = Unit.Pixel(200);
				_lstInboundIPAddresses.Height = Unit.Pixel(100);
				_lstInboundIPAddresses.SelectionMode = ListSelectionMode.Single;

				/* Inbound Max. Message Size
				 *************************************/
				_txtInboundMaxMessageSize = new TextBox();
				_txtInboundMaxMessageSize.ID = "_txtInboundMaxMessageSize";
				_txtInboundMaxMessageSize.Width = Unit.Percentage(100);

				/* Inbound Greeting
				 *************************************/
				_txtInboundGreeting = new TextBox();
				_txtInboundGreeting.ID = "_txtInboundGreeting";
				_txtInboundGreeting.Width = Unit.Percentage(100);
			}
			else {
				/* Outbound Address
				 *************************************/
				_txtAddress = new TextBox();
				_txtAddress.ID = "_txtAddress";
				_txtAddress.Width = Unit.Percentage(100);
			}//else

			/* Port
             *************************************/
			_txtPort = new TextBox();
			_txtPort.ID = "_txtPort";
			// Five characters fit the largest port, 65535; the range itself is enforced by
			// ValidatePort at save or connection check.
			_txtPort.MaxLength = 5;
			_txtPort.Width = new Unit(50);

			/* Button Save Changes
             *************************************/
			_btnSaveChanges = new ExImageButton();
			_btnSaveChanges.ID = "_btnSaveChanges";
			_btnSaveChanges.Text = Common.Resources.Text.CommonPhrases.GetText(LanguageID, Common.Resources.Text.CommonPhrases.id.Save);
			_btnSaveChanges.Click += new EventHandler(_btnSaveChanges_Click);

			/* Button Cancel
             *************************************/
			_btnCancel = new ExImageButton();
			_btnCancel.ID = "_btnCancel";
			_btnCancel.Text = Common.Resources.Text.CommonPhrases.GetText(LanguageID, Common.Resources.Text.CommonPhrases.id.Cancel);
			_btnCancel.Click += new EventHandler(_btnCancel_Click);

			/* Button Delete
             *************************************/
			if (!CreateNew) {
				_btnDelete = new ExImageButton();
				_btnDelete.ID = "_btnDelete";
				_btnDelete.Text = Common.Resources.Text.CommonPhrases.GetText(LanguageID, Common.Resources.Text.CommonPhrases.id.Delete);
				_btnDelete.Click += new EventHandler(_btnDelete_Click);
			}
			
			if (RoutingType == RoutingTypeEnum.Outbound) {
				/* Button 'Check Connection'
				 *************************************/
				_btnCheckConnection = new ExImageButton();
				_btnCheckConnection.ID = "_btnCheckConnection";
				_btnCheckConnection.Text = ConfigureRouteTextResource.GetText(LanguageID, ConfigureRouteTextResource.id.Label_Outbound_Button_CheckConnection);
				_btnCheckConnection.Click += new EventHandler(_btnCheckConnection_Click);

				/* CheckBox:is dynamic IP?
				 *************************************/
				_chkIsDynamicIP = new CheckBox();
				_chkIsDynamicIP.ID = "_chkIsDynamicIP";

				/* Domain list
				 *************************************/
				_lstDomains = new SortableListBox();
				_lstDomains.ID         = "_lstDomains";
				_lstDomains.SelectionMode   = ListSelectionMode.Multiple;
				_lstDomains.Width           = Unit.Percentage(100);
				_lstDomains.Height          = Unit.Pixel(100);

				/* Add Domain Button
				 *************************************/
				_btnAddDomain = new ExImageButton();
				_btnAddDomain.ID = "_btnAddDomain";
				_btnAddDomain.Text = Common.Resources.Text.CommonPhrases.GetText(LanguageID, Common.Resources.Text.CommonPhrases.id.Add);
				_btnAddDomain.Click += new EventHandler(_btnAddDomain_Click);

				/* Remove Domain Button
				 *************************************/
				_btnRemoveDomain = new ExImageButton();
				_btnRemoveDomain.ID = "_btnRemoveDomain ";
				_btnRemoveDomain.Text = Common.Resources.Text.CommonPhrases.GetText(LanguageID, Common.Resources.Text.CommonPhrases.id.Remove);
				_btnRemoveDomain.Click += new EventHandler(_btnRemoveDomain_Click);

				/* Domains TextBox
				 *************************************/
				_txtDomain = new TextBox();
				_txtDomain.ID = "_txtDomain";
				_txtDomain.Width = Unit.Percentage(100);
			}//if

			/* Tab Control
             *************************************/
			_tabCtrl = new TabCtrl();
			_tabCtrl.ID = "_tabCtrl";
			_tabCtrl.AddTab(ConfigureRouteTextResource.GetText(LanguageID, ConfigureRouteTextResource.id.TabControl_Configuration));
			_tabCtrl.AddTab(Common.Resources.Text.CommonPhrases.GetText(LanguageID, Common.Resources.Text.CommonPhrases.id.Help));
			_tabCtrl.Click += new TabCtrl.TabCtrlEventHandler(_tabCtrl_Click);

			/* Possible Tabs
             *************************************/
			_plcConfiguration = new Control();
			_plcConfiguration.ID = "_plcConfiguration";

			_plcHelp = new Control();
			_plcHelp.ID = "_plcHelp";
			// The help panel carries no view state; only the configuration panel holds values that
			// must survive a postback.
			_plcHelp.EnableViewState = false;


			/* Build Page Layout
			 ***************************************************************/

			/* Configuration
			 *************************************/
			_plcConfiguration.Controls.Add(new LiteralControl(@"<table cellpadding=""4"" cellspacing=""4"" style=""width:100%;border-width:0px;"">"));

			// Error Message
			_plcConfiguration.Controls.Add(_errorMsg);

			// Name
			_plcConfiguration.Controls.Add(new LiteralControl(@"<tr><td style=""white-space:nowrap;"">"));
			_plcConfiguration.Controls.Add(new LiteralControl(ConfigureRouteTextResource.GetText(LanguageID, ConfigureRouteTextResource.id.Label_Name)));
			_plcConfiguration.Controls.Add(new LiteralControl(@":</td><td width=""100%"" colspan=""2"">"));
			_plcConfiguration.Controls.Add(_txtName);
			_plcConfiguration.Controls.Add(new LiteralControl("</td></tr>"));

			// Address
			_plcConfiguration.Controls.Add(new LiteralControl(@"<tr><td style=""white-space:nowrap;vertical-align:top;"">"));
			_plcConfiguration.Controls.Add(new LiteralControl(ConfigureRouteTextResource.GetText(LanguageID, ConfigureRouteTextResource.id.Label_Address)));
			
			// Inbound uses one cell spanning two columns for the address list, while outbound
			// splits it into the address textbox and the check-connection button.
			if (RoutingType == RoutingTypeEnum.Inbound) {
				_plcConfiguration.Controls.Add(new LiteralControl(@":</td><td width=""100%"" colspan=""2"">"));
				_plcConfiguration.Controls.Add(_lstInboundIPAddresses);
			}
			else {
				_plcConfiguration.Controls.Add(new LiteralControl(@":</td><td width=""100%"">"));
				_plcConfiguration.Controls.Add(_txtAddress);
				_plcConfiguration.Controls.Add(new LiteralControl(@"</td><td>"));
				_plcConfiguration.Controls.Add(_btnCheckConnection);
			}//else

			_plcConfiguration.Controls.Add(new LiteralControl(@"</td></tr>"));

			// Port
			_plcConfiguration.Controls.Add(new LiteralControl(@"<tr><td style=""white-space:nowrap;"">"));
			_plcConfiguration.Controls.Add(new LiteralControl(ConfigureRouteTextResource.GetText(LanguageID, ConfigureRouteTextResource.id.Label_Port)));
			_plcConfiguration.Controls.Add(new LiteralControl(@":</td><td width=""100%"" colspan=""2"">"));
			_plcConfiguration.Controls.Add(_txtPort);
			_plcConfiguration.Controls.Add(new LiteralControl("</td></tr>"));

			if (RoutingType == RoutingTypeEnum.Inbound) {
				// Inbound Max. Message Size
				_plcConfiguration.Controls.Add(new LiteralControl(@"<tr><td style=""white-space:nowrap;"">"));
				// The label says KB because the textbox holds kilobytes; the save handler
				// multiplies the value by 1024 before storing it.
				_plcConfiguration.Controls.Add(new LiteralControl(ConfigureRouteTextResource.GetText(LanguageID, ConfigureRouteTextResource.id.Label_Inbound_MaximumMessageSize) + " (KB)"));
				_plcConfiguration.Controls.Add(new LiteralControl(@":</td><td width=""100%"" colspan=""2"">"));
				_plcConfiguration.Controls.Add(_txtInboundMaxMessageSize);
				_plcConfiguration.Controls.Add(new LiteralControl("</td></tr>"));

				// Inbound Greeting
				_plcConfiguration.Controls.Add(new LiteralControl(@"<tr><td style=""white-space:nowrap;"">"));
				_plcConfiguration.Controls.Add(new LiteralControl(ConfigureRouteTextResource.GetText(LanguageID, ConfigureRouteTextResource.id.Label_Inbound_Greeting) + @":</td><td width=""100%"" colspan=""2"">"));
				_plcConfiguration.Controls.Add(_txtInboundGreeting);
				_plcConfiguration.Controls.Add(new LiteralControl("</td></tr>"));
			}
			else {
				// Is Dynamic IP
				_plcConfiguration.Controls.Add(new LiteralControl(@"<tr><td style=""white-space:nowrap;vertical-align:top;"">" + ConfigureRouteTextResource.GetText(LanguageID, ConfigureRouteTextResource.id.Label_Outbound_IsDynamicIP) + @":</td><td style=""width:100%;"" colspan=""2"">"));
				_plcConfiguration.Controls.Add(_chkIsDynamicIP);
				_plcConfiguration.Controls.Add(new LiteralControl(@"</td></tr>"));

				// Domains
				_plcConfiguration.Controls.Add(new LiteralControl(@"<tr><td style=""white-space:nowrap;vertical-align:top;"">"));
				_plcConfiguration.Controls.Add(new LiteralControl(ConfigureRouteTextResource.GetText(LanguageID, ConfigureRouteTextResource.id.Label_Domain)));
				_plcConfiguration.Controls.Add(new LiteralControl(@":</td><td>"));
				_plcConfiguration.Controls.Add(_lstDomains);
				_plcConfiguration.Controls.Add(new LiteralControl(@"</td><td align=""left"" width=""100%"">"));
				_plcConfiguration.Controls.Add(_btnRemoveDomain);
				_plcConfiguration.Controls.Add(new LiteralControl("</td></tr>"));

				// Add a new domain
				_plcConfiguration.Controls.Add(new LiteralControl(@"<tr><td style=""white-space:nowrap;vertical-align:top;"">"));
				_plcConfiguration.Controls.Add(new LiteralControl(ConfigureRouteTextResource.GetText(LanguageID, ConfigureRouteTextResource.id.Label_Domain_Add)));
				_plcConfiguration.Controls.Add(new LiteralControl(@":</td><td style=""white-space:nowrap;vertical-align:top;"">"));
				_plcConfiguration.Controls.Add(_txtDomain);
				_plcConfiguration.Controls.Add(new LiteralControl(@"</td><td width=""100%"">"));
				_plcConfiguration.Controls.Add(_btnAddDomain);
				_plcConfiguration.Controls.Add(new LiteralControl("</td></tr>"));
				// Extra row under the add-domain box that shows the wildcard hint text.
				_plcConfiguration.Controls.Add(new LiteralControl(@"<tr><td>&nbsp;</td><td colspan=""2"">"));
				_plcConfiguration.Controls.Add(new LiteralControl(ConfigureRouteTextResource.GetText(LanguageID, ConfigureRouteTextResource.id.Message_WildcardInformation)));
				_plcConfiguration.Controls.Add(new LiteralControl("</td></tr>"));
			}//if

			// Enabled
			_plcConfiguration.Controls.Add(new LiteralControl(@"<tr><td style=""white-space:nowrap;"">" + ConfigureRouteTextResource.GetText(LanguageID, ConfigureRouteTextResource.id.Label_Enabled) + @":</td><td style=""width:100%;"" colspan=""2"">"));
			_plcConfiguration.Controls.Add(_chkEnabled);
			_plcConfiguration.Controls.Add(new LiteralControl(@"</td></tr>"));

			// State
			_plcConfiguration.Controls.Add(new LiteralControl(@"<tr><td style=""white-space:nowrap;"">"));
			_plcConfiguration.Controls.Add(new LiteralControl(ConfigureRouteTextResource.GetText(LanguageID, ConfigureRouteTextResource.id.Label_State)));
			_plcConfiguration.Controls.Add(new LiteralControl(@":</td><td style=""width:100%;"" colspan=""2"">"));
			_plcConfiguration.Controls.Add(_imgState);
			_plcConfiguration.Controls.Add(_stateDescription);

			_plcConfiguration.Controls.Add(new LiteralControl("</td></tr></table>"));


			/* Write To Control Tree
             *****************************************************/

			// Content Area
			Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"0\" style=\"width:100%;border-width:0px;\"><tr><td class=\"WorkSpaceHeaderTxt\" style=\"padding:4px;\">"));
			// In create mode _routing is null, so only the title is shown; otherwise the route
			// name is appended HTML-encoded, because it is user-entered text written into a
			// literal.
			Controls.Add(new LiteralControl(CreateNew ? Title : Title + " :: " + HttpUtility.HtmlEncode(_routing.Name)));
			Controls.Add(new LiteralControl("</td></tr><tr><td style=\"padding:0px 4px;\">"));
			Controls.Add(_tabCtrl);
			Controls.Add(new LiteralControl("</td></tr><tr><td height=\"9\" style=\"height:9px;background-image:url('/images/hdot.gif');background-repeat:repeat-x;\"><img height=\"9\" src=\"/images/tdot.gif\" style=\"border-width:0px;\"/></td></tr>"));

			// Content
			Controls.Add(new LiteralControl("<tr><td>"));
			Controls.Add(_plcConfiguration);
			Controls.Add(_plcHelp);
			Controls.Add(new LiteralControl("</td></tr>"));


			// Bottom Area
			if (!CreateNew)
				LeftBottomCell.Controls.Add(_btnDelete);
			
			RightBottomCell.Controls.Add(_btnSaveChanges);
			RightBottomCell.Controls.Add(new LiteralControl("&nbsp;"));
			RightBottomCell.Controls.Add(_btnCancel);

			Controls.Add(new LiteralControl("</table>"));


			/* Add "Enter" Default Button
             *****************************************************/
			if (RoutingType == RoutingTypeEnum.Outbound)
				ASPNetHelper.RegisterDefaultButton(_txtDomain, _btnAddDomain);
		}

		/// <summary>
		/// Fills the controls only when the base class's InitializeDialog flag is set. Otherwise it
		/// returns at once and leaves whatever values the controls were restored with, so user
		/// edits made across postbacks are not overwritten.
		/// </summary>
		protected override void OnInitializeDialog()
		{
			if (!base.InitializeDialog)
				return;

			// Show first tab as default tab
			SetVisibleTab(TabID_Configuration);

			/* Set Values
             *****************************************************/
			_txtName.Text         = CreateNew ? string.Empty : _routing.Name;
			// New routes default to port 25; existing routes show the port of their first address.
			_txtPort.Text         = Convert.ToString(CreateNew ? 25 : _routing.AddressList[0].Port);
			_chkEnabled.Checked   = CreateNew || _routing.Enabled;

			if (RoutingType == RoutingTypeEnum.Inbound) {
				// Inbound
				List<string> ipaddresses = new List<string>(SMTPAdministrationFactory.Current.GetServerIPAddresses());
				if (!ipaddresses.Contains("0.0.0.0"))
					ipaddresses.Insert(0, "0.0.0.0");

				_lstInboundIPAddresses.Items.Clear();
				foreach (string ipaddress in ipaddresses) {
					ListItem newListItem = new ListItem( ipaddress == "0.0.0.0" ? ConfigureRouteTextResource.GetText(LanguageID, ConfigureRouteTextResource.id.Label_Inbound_AllAvailableIPAddresses) : ipaddress, ipaddress);
					// Preselects the stored address. If the stored address is no longer among the
					// server's addresses, nothing is selected and the check below falls back to
					// the first item.
					if (!CreateNew && ipaddress == _routing.AddressList[0].Address)
						newListItem.Selected = true;
					_lstInboundIPAddresses.Items.Add(newListItem);
				}//foreach

				if (_lstInboundIPAddresses.SelectedIndex == -1)
					_lstInboundIPAddresses.SelectedIndex = 0;

				// New routes start at 200 * 1024 = 204800 KB. Existing routes store bytes and
				// display them with integer division, so 10485760 bytes shows as 10240 and 1500
				// bytes shows as 1.
				_txtInboundMaxMessageSize.Text  = CreateNew ? Convert.ToString(200 * 1024) : Convert.ToString(_routing.MaxMessageSize / 1024);
				_txtInboundGreeting.Text        = CreateNew ? "PellaLor ESMTP service ready" : _routing.SmtpGreetingPhrase;
			}
			else {
				// Outbound
				_txtAddress.Text        = CreateNew ? string.Empty : _routing.AddressList[0].Address;
				_chkIsDynamicIP.Checked = CreateNew ? false : _routing.AddressList[0].IsDynamicIP;

				// Cleared before filling, so that running this again does not duplicate the
				// domains loaded from the route.
				_lstDomains.Items.Clear();
				if (!CreateNew) {
					foreach (string domain in _routing.Domains)
						_lstDomains.Items.Add(new ListItem(domain, domain));
				}
			}//else
		}
		#endregion

		#region Event Handling
		/// <summary>
		/// Selected items are collected first and removed afterwards, because removing from Items
		/// while enumerating it would break the enumeration.
		/// </summary>
		private void _btnRemoveDomain_Click(object sender, EventArgs e)
		{
			// Remove selected items from list
			List<ListItem> selectedItems = new List<ListItem>(_lstDomains.Items.Count);
			foreach (ListItem item in _lstDomains.Items)
			{
				if (item.Selected)
					selectedItems.Add(item);
			}//foreach
			foreach (ListItem item in selectedItems)
				_lstDomains.Items.Remove(item);
		}

		private void _btnAddDomain_Click(object sender, EventArgs e)
		{
			// Trimmed and lowercased before any check, so " Example.COM " is stored as
			// "example.com"; blank input just empties the textbox without a message.
			string domain = _txtDomain.Text.Trim().ToLower();
			if (domain.Length == 0)
			{
				// Ignore and clear textbox
				_txtDomain.Text = string.Empty;
				return;
			}

			/* Verify That No Other Route Contains This Domain
			 *****************************************************/
			string message = null;
			// An invalid domain mask produces an error. Otherwise every cached route is scanned,
			// and in edit mode the route being edited is skipped so that its own domains do not
			// count as conflicts.
			if (!MailStrategy.ValidateWildcardDomain( domain ))
				message = ConfigureRouteTextResource.GetText(LanguageID, ConfigureRouteTextResource.id.Message_InvalidDomainMask);
            else if (string.IsNullOrEmpty(message))
            {
                // Check other routes
                RoutingList routingList = CacheManager.GetRoutingList(true);
                foreach (RoutingEntry e_routing in routingList)
                {
                    if (!CreateNew && e_routing.UniqueID == UniqueRouteID)
                        continue;

                    if (e_routing.Domains.Contains(domain, false))
                    {
                        message = string.Format(ConfigureRouteTextResource.GetText(LanguageID, ConfigureRouteTextResource.id.Message_DomainExists), domain);
                        break;
                    }//if
                }//foreach
            }//if

			// On success the textbox is emptied even when the domain turns out to be a duplicate;
			// on error its text stays so the user can correct it.
			if (message == null)
			{
				// Clear before checking for duplicates, b/c we want to clear the textbox
				// if the domain is already in the list
				_txtDomain.Text = string.Empty;

				// Check if domain is already in the routes' domains list
				foreach (ListItem e_item in _lstDomains.Items)
				{
					// Case-insensitive comparison against the listed values; an existing entry
					// causes a silent return without adding a second copy.
					if (string.Compare(e_item.Value, domain, true, CultureInfo.CurrentCulture) == 0)
						return;  // Domain is already in the list
				}//foreach

				// Add the new (valid) domain
				_lstDomains.Items.Add(new ListItem(domain, domain));
			}
			else
			{
				// Show message
				SetErrorMessage(message);
			}//else
		}

		/// <summary>
		/// The message replaces any earlier one and is wrapped in a full table row spanning four
		/// columns, because the error literal sits directly inside the configuration table.
		/// </summary>
		private void SetErrorMessage(string message)
		{
			_errorMsg.Text = @"<tr><td colspan=""4"" style=""width:100%;color:#ff0000;"" align=""center"">" + message + @"</td></tr>";
		}

		/// <summary>
		/// Accepts any value that parses as an unsigned 16-bit number, 0 to 65535. "70000", "-1"
		/// and "abc" fail, and leading and trailing spaces are ignored.
		/// </summary>
		private bool ValidatePort()
		{
			ushort port;
			return ushort.TryParse(_txtPort.Text.Trim(), out port);
		}

		/// <summary>
		/// The value is in kilobytes and must parse as an int greater than zero, so "0", "-5" and
		/// "1.5" are rejected.
		/// </summary>
		private bool ValidateMaximumMessageSize()
		{
			int maxMessageSizeInKBytes;
			return (int.TryParse(_txtInboundMaxMessageSize.Text.Trim(), out maxMessageSizeInKBytes) && maxMessageSizeInKBytes > 0);
		}

		/// <summary>
		/// Requires a non-empty trimmed phrase made only of character codes 32 to 126. A tab (9) or
		/// "é" (233) anywhere in it fails the check.
		/// </summary>
		private bool ValidateSMTPGreetingPhrase()
		{
			string smtpGreetingPhrase = _txtInboundGreeting.Text.Trim();
			if (smtpGreetingPhrase.Length == 0)
				return false;

            foreach (char ch in smtpGreetingPhrase)
            {
                int x = ch;
				if (x < 32 || x > 126)
					return false;
            }//foreach

			return true;
		}

		/// <summary>
		/// Checks run in a fixed order and stop at the first failure, so only one message is shown
		/// at a time; that message is written through SetErrorMessage and false is returned.
		/// </summary>
		private bool ValidateRouteData()
		{
			string error = null;

			if (RoutingType == RoutingTypeEnum.Inbound)
			{
				/* Inbound Route
                 **************************************************/
				if (_txtName.Text.Trim().Length == 0)
					error = ConfigureRouteTextResource.GetText(LanguageID, ConfigureRouteTextResource.id.Message_NameCannotBeEmpty);
				else if (_lstInboundIPAddresses.SelectedIndex == -1)
					error = ConfigureRouteTextResource.GetText(LanguageID, ConfigureRouteTextResource.id.Message_AddressCannotBeEmpty);
				else if (!ValidatePort())
					error = ConfigureRouteTextResource.GetText(LanguageID, ConfigureRouteTextResource.id.Message_InvalidPort);
				else if (!ValidateMaximumMessageSize())
					error = ConfigureRouteTextResource.GetText(LanguageID, ConfigureRouteTextResource.id.Message_InvalidMaximumMessageSize);
				else if (!ValidateSMTPGreetingPhrase())
					error = ConfigureRouteTextResource.GetText(LanguageID, ConfigureRouteTextResource.id.Message_InvalidSMTPGreetingPhrase);
			}
			else if (RoutingType == RoutingTypeEnum.Outbound)
			{
				// Outbound
				if (_txtName.Text.Trim().Length == 0)
					error = ConfigureRouteTextResource.GetText(LanguageID, ConfigureRouteTextResource.id.Message_NameCannotBeEmpty);
				else if (_txtAddress.Text.Trim().Length == 0)
					error = ConfigureRouteTextResource.GetText(LanguageID, ConfigureRouteTextResource.id.Message_OutboundAddressCannotBeEmpty);
				else if (!ValidatePort())
					error = ConfigureRouteTextResource.GetText(LanguageID, ConfigureRouteTextResource.id.Message_InvalidPort);
				else if (_lstDomains.Items.Count == 0)
					error = ConfigureRouteTextResource.GetText(LanguageID, ConfigureRouteTextResource.id.Message_DomainListCannotBeEmpty);
				else
				{
					/* Check For Conflicts With Existing Domain Names
                     *****************************************/
					StringBuilder existingRouteDomains = new StringBuilder(512);
					// Every listed domain is checked against every cached route, but conflicts are
					// collected only in create mode. In edit mode conflicts were already rejected
					// when each domain was added. A domain is appended once for each route that
					// contains it, comma separated.
					foreach (ListItem item in _lstDomains.Items)
					{
						foreach (RoutingEntry existingRoute in CacheManager.GetRoutingList(true))
						{
							if (CreateNew && existingRoute.Domains.Contains(item.Value, false))
							{
								if (existingRouteDomains.Length != 0)
									existingRouteDomains.Append(',');
								existingRouteDomains.Append(item.Value);
							}//if
						}//foreach
					}//foreach

					if (existingRouteDomains.Length != 0)
						error = string.Format( ConfigureRouteTextResource.GetText(LanguageID, ConfigureRouteTextResource.id.Message_DomainExists), existingRouteDomains.ToString() );
				}//else
			}//if

			if (error != null) {
				// Show message
				SetErrorMessage(error);
				return false;
			}//if

			return true;
		}

		/// <summary>
		/// Returns without feedback when the address is blank or the port is invalid. Otherwise it
		/// tests the trimmed address and port and sets the state image, which OnPreRender then
		/// turns into the matching state text.
		/// </summary>
		private void _btnCheckConnection_Click(object sender, EventArgs e)
		{
			if (_txtAddress.Text.Trim().Length == 0)
				return;

			if (!ValidatePort())
				return;

			// Convert.ToUInt16 cannot fail here because ValidatePort already confirmed the same
			// trimmed text parses as ushort.
			if (SMTPAdministrationFactory.Current.CheckRoutingAddress(_txtAddress.Text.Trim(), Convert.ToUInt16(_txtPort.Text.Trim())))
				_imgState.ImageUrl = _stateImgUrlOk;
			else
				_imgState.ImageUrl = _stateImgUrlError;
		}

		/// <summary>
		/// Does not remove the route itself; it only closes the dialog with "DELETE:" followed by
		/// the route's GUID.
		/// </summary>
		private void _btnDelete_Click(object sender, EventArgs e)
		{
			Close("DELETE:" + UniqueRouteID);
		}

		private void _btnSaveChanges_Click(object sender, EventArgs e)
		{
			// Nothing is changed when validation fails; ValidateRouteData has already written the
			// error row.
			if (!ValidateRouteData())
				return;

			/* Set Changes
             *****************************************************/
			RoutingList routeList = CacheManager.GetRoutingList(true);
			// A new route gets a fresh GUID. An existing one is taken from the same cached list
			// object, so the changes below modify it in place.
			RoutingEntry modifiedRoute = (CreateNew ? new RoutingEntry(Guid.NewGuid()) : routeList[UniqueRouteID]);

			modifiedRoute.Type = RoutingType;

			RoutingEntry.RouteAddressInformation addressInfo = null;
			if (RoutingType == RoutingTypeEnum.Inbound) {
				// Inbound
				addressInfo = new RoutingEntry.RouteAddressInformation(_lstInboundIPAddresses.SelectedValue, Convert.ToInt32(_txtPort.Text.Trim()), RoutingStateEnum.Unknown, false);
				// Converts kilobytes to bytes, so an entry of 200 is stored as 204800.
				modifiedRoute.MaxMessageSize   = Convert.ToInt32(_txtInboundMaxMessageSize.Text.Trim()) * 1024;  // KByte * 1024
				modifiedRoute.SmtpGreetingPhrase = _txtInboundGreeting.Text.Trim();
			}
			else if (RoutingType == RoutingTypeEnum.Outbound) {
				// Outbound
				addressInfo = new RoutingEntry.RouteAddressInformation(_txtAddress.Text.Trim().ToLower(), Convert.ToInt32(_txtPort.Text.Trim()), RoutingStateEnum.Unknown, _chkIsDynamicIP.Checked);
			}

			// Replaces the whole address list with the single new entry, which keeps the rule that
			// the first address is the route's only address.
			modifiedRoute.AddressList.Clear();
			modifiedRoute.AddressList.Add(addressInfo);
			modifiedRoute.Name             = (_txtName.Text.Trim().Length == 0 ? _routing.AddressList[0].Address : _txtName.Text.Trim());
			modifiedRoute.Enabled          = _chkEnabled.Checked;
			if (RoutingType == RoutingTypeEnum.Outbound)
			{
				modifiedRoute.Domains.Clear();
				// Domains are copied from item.Text; items are always created with the same string
				// as text and value, so this matches the values used in the checks.
				foreach (ListItem item in _lstDomains.Items)
					modifiedRoute.Domains.Add( item.Text );
			}//if

			// Only new routes are appended; existing ones were already changed inside routeList.
			// The whole list is then handed back to CacheManager.
			if (CreateNew)
				routeList.Add(modifiedRoute);

			CacheManager.SetRoutingList(routeList);

			// Closes with "SAVE:" followed by the GUID, which for a new route is the one generated
			// above.
			Close("SAVE:" + modifiedRoute.UniqueID);
		}

		private void _btnCancel_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void _tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
		{
			// Shows the panel that matches the tab index the user clicked.
			SetVisibleTab(_tabCtrl.SelectedIndex);
		}
		#endregion

		#region Generel
		/// <summary>
		/// Both panels are always in the control tree; only their visibility changes, so values in
		/// the configuration panel survive while the Help tab is open.
		/// </summary>
		private void SetVisibleTab(int idx)
		{
			_tabCtrl.SelectedIndex = idx;

			_plcConfiguration.Visible        = (idx == TabID_Configuration);
			_plcHelp.Visible                 = (idx == TabID_Help);
		}
		#endregion

		#region Pipeline
		/// <summary>
		/// Runs after the click handlers, so the sorting and state text reflect any domain added or
		/// connection checked in this request.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender (e);

			// The domain list exists only for outbound routes, hence the type and null check;
			// sorting on every render keeps newly added domains in order.
			if (RoutingType == RoutingTypeEnum.Outbound && _lstDomains != null)
				_lstDomains.Sort();

			/* Set Text
             *****************************************************/
            switch (_imgState.ImageUrl)
            {
            case _stateImgUrlUnknown:	_stateDescription.Text = " " + ConfigureRouteTextResource.GetText(LanguageID, ConfigureRouteTextResource.id.Message_StateUnknown); break;
            case _stateImgUrlOk:		_stateDescription.Text = " " + ConfigureRouteTextResource.GetText(LanguageID, ConfigureRouteTextResource.id.Message_StateOk);      break;
            case _stateImgUrlError:		_stateDescription.Text = " " + ConfigureRouteTextResource.GetText(LanguageID, ConfigureRouteTextResource.id.Message_StateError);   break;
			}//switch

			// Applies the administration state again now that BuildPage has created the buttons
			// the override enables or disables.
			SetPageAdministrationState();
		}
		#endregion
	}//class
}//namespace
