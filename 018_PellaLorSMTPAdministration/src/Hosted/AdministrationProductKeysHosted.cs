using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.License;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Administration.Client;
using PellaLor.Common.Web.Controls.Data;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.SMTP.Administration.Controls;
using PellaLor.SMTP.Administration.Controls.ModalDialog;
using PellaLor.SMTP.Administration.Controls.Data;
using PellaLor.SMTP.Administration.Resources.Text;
using PellaLor.SMTP.Data.Schemas;
using PellaLor.SMTP.License;
using PellaLor.SMTP.UserDirectory;

namespace PellaLor.SMTP.Administration.Hosted
{
	/// <summary>
	/// Represents the product keys page, which can be used for handling product keys.
	/// </summary>
	public class AdministrationProductKeysHosted : SMTPBasePage
	{
		#region Constants

		/// <summary>
		/// The unique identifier for this page.
		/// </summary>
		private static readonly Guid _pageGUID = new Guid("{A47023CF-07E7-4d5C-9D36-994A7C2F91B5}");

		/// <summary>
		/// The two licence types are the gateway and, when installed, VIRUSfighter. This value is
		/// used only as the initial list capacity.
		/// </summary>
		private const Int32 LICENSE_TYPES_NUMBER = 2;

		#endregion Constants

		#region Fields

		/// <summary>
		/// Specifies whether or not data should be refreshed.
		/// </summary>
		private Boolean _doDataBind;

		protected ContentContainer SFContainer;
		protected PellaLor.Common.Web.Controls.Content MasterContent;
		protected ContentTitleControl _ctrlContentTitle;
		protected AutocompleteUsergroupSelector _autocompleteUsergroupSelector;
		protected Literal _txtErrorMsg;
		protected DataGridProductKeys _dgProductKeys;
		protected DataGridUsergroupLicenses _dgUsergroupLicenses;
		protected Label _lblStatusDescription;
		protected LiteralControl _lblStatusKeyInUse;
		protected LiteralControl _lblStatusKeyReserved;
		protected LiteralControl _lblStatusKeyExpired;
		protected ExImageButton _btnShowSolutionLicense;
		protected ModalDialogSolutionLicense _dlgSolutionLicense;
		protected PellaLor.Common.Web.Controls.Data.DataPager _pagerProductKeys;
		protected MailBoxSelectionBox _msbPager;
		protected ExImageButton _btnAddProductKey;
		protected ModalDialogAddProductKey _dlgAddProductKey;
		protected Label _plcPellaLorMailboxInfo;
		protected Label _plcMailboxInfoSeparator;
		protected Label _plcVIRUSfighterMailboxInfo;
		protected ExImageButton _btnUpdate;
		protected LiteralControl _lblBuyProductKey;
		protected LiteralControl _lblBuyProductKeyDescription;

		#endregion Fields

		#region Properties

		/// <summary>
		/// This is a boolean stored in ViewState property, which defines whether or not should be the layout updated with new data or not.
		/// </summary>
		private Boolean BlockedContent
		{
			get
			{
				Object item = ViewState["BlockedContent"];

				return (item != null) && Convert.ToBoolean(item);
			}

			set
			{
				ViewState["BlockedContent"] = value;
			}
		}

		/// <summary>
		/// Specifies whether or not data should be refreshed.
		/// </summary>
		private Boolean DoDataBind
		{
			get
			{
				return _doDataBind;
			}
			set
			{
				_doDataBind = value;
			}
		}


		/// <summary>
		/// The help page identifier. Currently we have no help pages yet, that is why we use unidentified one.
		/// </summary>
		protected override Int32 HelpID
		{
			get { return 0; }
		}

		/// <summary>
		/// The unique identifier for this page.
		/// </summary>
		public override Guid PageGUID
		{
			get { return _pageGUID; }
		}

		#endregion

		#region Overridden methods

		/// <summary>
		/// The method is responsible for loading the corresponding title and description to present for this page.
		/// </summary>
		/// <param name="languageID">Language identifier to be used for defining the language for getting the content title.</param>
		/// <param name="pageTitle">Reference in which the page title is going to be returned.</param>
		/// <param name="pageDescription">Reference in which the page description is going to be returned.</param>
		public override void GetPageInformation(Int32 languageID, out String pageTitle, out String pageDescription)
		{
			pageTitle = LicenseTextResources.GetText(languageID, (Int32)LicenseTextResourcesEnum.PageTitle);
			pageDescription = LicenseTextResources.GetText(languageID, (Int32)LicenseTextResourcesEnum.PageDescription);
		}

		/// <summary>
		/// The method is responsible for returning the backing store of text resource entries and all text resource keys which must
		/// be preloaded.
		/// </summary>
		/// <param name="textSection">Backing store of the text resources.</param>
		/// <param name="textList">Collection of text resource keys.</param>
		protected override void GetTextResources(out String textSection, out String[] textList)
		{
			textSection = "SMTPLicenseTextResources";

			textList = LicenseTextResources.TEXT;
		}

		/// <summary>
		/// How access check should be processed for this page.
		/// </summary>
		protected override PageAccessListEnum PageAccessList
		{
			get
			{
				return PageAccessListEnum.AdministratorInGroup;
			}
		}

		/// <summary>
		/// Handles the Load event of the Page control. The method is responsible for updating the label messages with the correspongind resources according to the
		/// current language.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="T:System.EventArgs"/> instance containing the event data.</param>
		protected override void SFPage_Load(object sender, EventArgs e)
		{
			_ctrlContentTitle.Initialize(LicenseTextResources.GetText(LanguageID, (Int32)LicenseTextResourcesEnum.PageTitle), HelpID, LanguageID);

			if (!Page.IsPostBack)
			{
				_btnAddProductKey.Text = LicenseTextResources.GetText(LanguageID, (Int32)LicenseTextResourcesEnum.BtnAddProductKey);
				_btnUpdate.Text = CommonPhrases.GetText(LanguageID, (Int32)CommonPhrasesEnum.ButtonUpdate);
				_btnShowSolutionLicense.Text = LicenseTextResources.GetText(LanguageID, (Int32)LicenseTextResourcesEnum.LnkShowSolutionLicense);
				_autocompleteUsergroupSelector.UsergroupID = UsergroupID;
				_autocompleteUsergroupSelector.LanguageID = LanguageID;

				_msbPager.UsergroupID = UsergroupID;
				_msbPager.LanguageID = LanguageID;

				DoDataBind = true;
			}
		}

		/// <summary>
		/// Raises the <see cref="E:Init"/> event.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs"/> that contains event data.</param>
		protected override void OnInit(EventArgs e)
		{
			_btnAddProductKey.Click += _btnAddProductKey_Click;
			_dlgAddProductKey.OnModalDialogClose += _dlgAddProductKey_OnModalDialogClose;
			_btnUpdate.Click += _btnUpdate_Click;
			_autocompleteUsergroupSelector.OnSelectionChanged += _autocompleteUsergroupSelector_OnSelectionChanged;
			_btnShowSolutionLicense.Click += _btnShowSolutionLicense_Click;
			_dlgSolutionLicense.OnModalDialogClose += _dlgSolutionLicense_OnModalDialogClose;
			_pagerProductKeys.Command += _pagerProductKeys_Command;
			_msbPager.OnMailboxSelectionIndexChange += _msbPager_OnMailboxSelectionIndexChange;
			_dgUsergroupLicenses.OnSortColumnClick += _dgUsergroupLicenses_OnSortColumn;
			_dgUsergroupLicenses.DataPager = _pagerProductKeys;
			_dgProductKeys.OnSortColumnClick += _dgProductKeys_OnSortColumnClick;
			_dgProductKeys.DataPager = _pagerProductKeys;

			// LanguageID is assigned again after base.OnInit. The assignment before it runs before
			// base initialisation, so this one picks up the language the base class sets up.
			base.OnInit(e);

			_autocompleteUsergroupSelector.LanguageID = LanguageID;
		}

		/// <summary>
		/// Called when user selects new usergroup in usergroup selection control.
		/// </summary>
		/// <param name="usergroupID">Usergroup ID of selected usergroup</param>
		private void _autocompleteUsergroupSelector_OnSelectionChanged(Guid usergroupID)
		{
			UsergroupID = usergroupID;
			DoDataBind = true;
		}

		/// <summary>
		/// Handles the OnSortColumnClick event of the _dgProductKeys control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void _dgProductKeys_OnSortColumnClick(object sender, EventArgs e)
		{
			DoDataBind = true;
		}

		/// <summary>
		/// Handles the OnSortColumn event of the _dgUsergroupLicenses control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void _dgUsergroupLicenses_OnSortColumn(object sender, EventArgs e)
		{
			DoDataBind = true;
		}

		/// <summary>
		/// Handles the OnMailboxSelectionIndexChange event of the _msbPager control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="entriesPerPage">The entries per page.</param>
		private void _msbPager_OnMailboxSelectionIndexChange(Object sender, Int32 entriesPerPage)
		{
			DoDataBind = true;
		}

		/// <summary>
		/// The event handler for DataPager Command event.
		/// </summary>
		/// <param name="sender">The sender object to the OnCommand event.</param>
		/// <param name="e">The event parameters to the OnCommand event.</param>
		private void _pagerProductKeys_Command(Object sender, CommandEventArgs e)
		{
			// The pager command argument is a 1-based page number, while DataGrid indexes are
			// 0-based. Both grids share this pager, so both are moved.
			var page = Convert.ToInt32(e.CommandArgument);
			_dgProductKeys.CurrentPageIndex = page - 1;
			_dgUsergroupLicenses.CurrentPageIndex = page - 1;
			_pagerProductKeys.CurrentIndex = page;
			DoDataBind = true;
		}

		/// <summary>
		/// Fires when the user closes modal dialog for editing licences information.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="PellaLor.Common.Web.Controls.ModalDialogResultEventArgs" /> instance containing the event data.</param>
		private void _dlgSolutionLicense_OnModalDialogClose(Object sender, ModalDialogResultEventArgs e)
		{
			// After the solution licence dialog closes, the view returns to the global usergroup
			// and rebinds.
			UsergroupID = PluginUsergroupConstants.GLOBAL_USERGROUPID;
			DoDataBind = true;
		}

		/// <summary>
		/// Handles the Click event of the _btnShowSolutionLicense control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void _btnShowSolutionLicense_Click(object sender, EventArgs e)
		{
			var button = sender as ExImageButton;
			if (button == _btnShowSolutionLicense)
			{
				_dlgSolutionLicense.LanguageID = LanguageID;
				// Setting InitializeDialog makes the dialog prepare its content when it is shown.
				// UsergroupID is assigned afterwards, within the same request.
				_dlgSolutionLicense.Visible = _dlgSolutionLicense.InitializeDialog = true;
				_dlgSolutionLicense.UsergroupID = UsergroupID;
			}
		}

		/// <summary>
		/// Returning false lets the page use the UsergroupID that the selector and dialogs set.
		/// </summary>
		protected override Boolean OverrideUsergroupID()
		{
			return false;
		}

		/// <summary>
		/// Handles the Click event of the _btnUpdate control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void _btnUpdate_Click(Object sender, EventArgs e)
		{
			// At the global level, both the global licence cache and every group's cache are
			// cleared. For a single group, only that group's licence data and the installation
			// details are cleared, and then a login for the group is forced.
			if (UsergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID)
			{
				CacheManager.ClearLicenseData();
				CacheManager.ClearAllLicenseData();
			}
			else
			{
				CacheManager.ClearLicenseData(UsergroupID);  // Clear cached license data.
				CacheManager.ClearInstallationDetails();     // Clear cached installation details data as well to update number of mailboxes.
				((ClientAdministrationInterface)SMTPAdministrationFactory.Current).ForceLogin(UsergroupID);
			}

			DoDataBind = true;
		}

		/// <summary>
		/// Creates the child controls even if they are invisible.
		/// </summary>
		protected override void CreateChildControls()
		{
			_lblStatusDescription.Text = LicenseTextResources.GetText(LanguageID, (Int32)LicenseTextResourcesEnum.LblStatusDescription);
			_lblStatusKeyInUse.Text = LicenseTextResources.GetText(LanguageID, (Int32)LicenseTextResourcesEnum.LblStatusKeyInUse);
			_lblStatusKeyReserved.Text = LicenseTextResources.GetText(LanguageID, (Int32)LicenseTextResourcesEnum.LblStatusKeyReserved);
			_lblStatusKeyExpired.Text = LicenseTextResources.GetText(LanguageID, (Int32)LicenseTextResourcesEnum.LblStatusKeyExpired);
			_lblBuyProductKey.Text = LicenseTextResources.GetText(LanguageID, (Int32)LicenseTextResourcesEnum.LblBuyProductKey);
			_lblBuyProductKeyDescription.Text = string.Format(LicenseTextResources.GetText(LanguageID, (Int32)LicenseTextResourcesEnum.LblBuyProductKeyDescription),
																"<a href=\"" + GotoPageManager.GetUrl("BUYNOW", LanguageID) + "\" target=\"_new\">",
																"</a>",
																"<a href=\"" + GotoPageManager.GetUrl("BUYNOW", LanguageID, "VFSMTP") + "\" target=\"_new\">",
																"</a>",
																"<a href=\"/HelpSupport.aspx?contactsales=1\">",
																"</a>");

			// The label texts are set before the base call. The pager text is set after it, once
			// the child controls exist.
			base.CreateChildControls();

			_pagerProductKeys.PageInfoText = CommonPhrases.GetText(LanguageID, (Int32)CommonPhrasesEnum.ButtonsControlPageInfoText);
		}

		/// <summary>
		/// Fires when the user closes modal dialog for adding a product key.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="PellaLor.Common.Web.Controls.ModalDialogResultEventArgs" /> instance containing the event data.</param>
		private void _dlgAddProductKey_OnModalDialogClose(Object sender, ModalDialogResultEventArgs e)
		{
			// Only a result of "REFRESH" clears the caches and rebinds. Any other result,
			// including null, leaves the page as it is.
			if ((e != null) && (e.Result != null) && (e.Result.Length > 0) && (e.Result == "REFRESH"))
			{
				CacheManager.ClearInstallationDetails();         // Clear cached installation details data as well to update number of mailboxes.
				CacheManager.ClearLicenseData(UsergroupID);		// Clear cached license data.
				DoDataBind = true;
			}
		}

		/// <summary>
		/// Handles the Click event of the _btnAddProductKey control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void _btnAddProductKey_Click(Object sender, EventArgs e)
		{
			var button = sender as ExImageButton;
			if (button == _btnAddProductKey)
			{
				_dlgAddProductKey.LanguageID = LanguageID;
				_dlgAddProductKey.Visible = _dlgAddProductKey.InitializeDialog = true;
				_dlgAddProductKey.UsergroupID = UsergroupID;
			}
		}

		/// <summary>
		/// Sets the page administration state.
		/// </summary>
		/// <param name="adminAllowed">if set to <c>true</c> [admin allowed].</param>
		protected override void SetPageAdministrationState(Boolean adminAllowed)
		{
			base.SetPageAdministrationState(adminAllowed);

			_btnAddProductKey.Enabled = adminAllowed;
			_btnUpdate.Enabled = adminAllowed;
		}

		/// <summary>
		/// Sets the error message.
		/// </summary>
		/// <param name="errorMsg">The error message.</param>
		private void SetErrorMessage(String errorMsg)
		{
			// Set the error message text.
			this._txtErrorMsg.Text = "<font color=\"red\">" + errorMsg + "</font>";
		}

		/// <summary>
		/// Binds the data.
		/// </summary>
		private void BindData()
		{
			if (UsergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID)
			{
				BindGlobalUsergroupData();
			}
			else
			{
				BindAllOtherUsergroupsData();
			}
		}

		/// <summary>
		/// Adds licence data record for each license type assigned to usergroup.
		/// </summary>
		/// <param name="licenseDataList">The license data list.</param>
		private LicenseDataList ParseLicenseDataListForDatagridUsergroupLicenses(LicenseDataList licenseDataList)
		{
			LicenseDataList result = null;
			// Row 0 of the cached installation table is required. An empty VIRUSfighterVersion
			// means no VIRUSfighter server, and then only gateway rows are produced.
			Boolean bIsVIRUSfighterServer = Convert.ToString(((InstallationDetails)CacheManager.GetInstallationDetails(true)).Installation.Rows[0]["VIRUSfighterVersion"]).Length > 0;
			var keyTypes = new List<LicenseKeyTypeEnum>(LICENSE_TYPES_NUMBER);

			keyTypes.Add(SMTPLicenseKeyTypeEnum.SMTPGatewayServer);

			if (bIsVIRUSfighterServer)
			{
				keyTypes.Add(SMTPLicenseKeyTypeEnum.VIRUSfighterServer);
			}

			result = new LicenseDataList();

			// Global-usergroup entries are skipped. Each other group gets at most one row per key
			// type, built from the first matching key after sorting, so an in-use key wins over an
			// unused one. A group with no key of a type gets no row for it.
			foreach (LicenseData licenseData in licenseDataList)
			{
				if (licenseData.ExtendedProperties.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID)
				{
					// Sort product keys
					licenseData.ProductKeys.Sort(delegate(LicenseData.ProductKeyData p1, LicenseData.ProductKeyData p2)
													{
														// Comparer: in-use keys come first, ordered by
														// ascending ValidTo. Keys that are not in use
														// compare equal, so List.Sort may leave their order
														// arbitrary.
														if (p1.InUse && p2.InUse)
														{
															return Math.Sign((p1.ValidTo - p2.ValidTo).TotalDays);
														}
														else if (p1.InUse && !p2.InUse)
														{
															return -1;
														}
														else if (!p1.InUse && p2.InUse)
														{
															return 1;
														}
														else
														{
															return 0;
														}
													});

					// Add separate license data row for each license type assigned to usergroup.
					foreach (SMTPLicenseKeyTypeEnum keyType in keyTypes)
					{
						foreach (LicenseData.ProductKeyData productKeyData in licenseData.ProductKeys)
						{
							if (productKeyData.KeyType == keyType)
							{
								var newLicenseData = new LicenseData();

								newLicenseData.ExtendedProperties.CustomerID = licenseData.ExtendedProperties.CustomerID;
								newLicenseData.ExtendedProperties.UsergroupID = licenseData.ExtendedProperties.UsergroupID;

								newLicenseData.LicenseInfos.AddRange(licenseData.LicenseInfos);

								newLicenseData.ProductKeys.Add(productKeyData);

								result.Add(newLicenseData);

								break;
							}
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Binds the global usergroup data.
		/// </summary>
		private void BindGlobalUsergroupData()
		{
			_dgUsergroupLicenses.DataSource = ParseLicenseDataListForDatagridUsergroupLicenses(CacheManager.GetLicenseData(true));

			// Int32.MaxValue stands for showing all entries, so paging is turned off and the value
			// is not doubled. Otherwise the page size is twice the selection; for example, 25 per
			// page gives 50 rows. The reset below runs only when this derived size differs from
			// the grid's current size, so an unchanged selection keeps the current page index.
			Int32 displayLimit = _msbPager.DisplayMailBoxesPerPage;
			if (displayLimit != Int32.MaxValue)
			{
				displayLimit = _msbPager.DisplayMailBoxesPerPage * 2;
			}

			if (_dgUsergroupLicenses.PageSize != displayLimit)
			{
				_dgUsergroupLicenses.AllowPaging = (_msbPager.DisplayMailBoxesPerPage != Int32.MaxValue ? true : false);
				_dgUsergroupLicenses.PagerStyle.PageButtonCount = 10;
				_dgUsergroupLicenses.PageSize = displayLimit;
				_dgUsergroupLicenses.CurrentPageIndex = 0;
			}

			_dgUsergroupLicenses.DataBind();

			_pagerProductKeys.PageCount = _dgUsergroupLicenses.PageCount;
			BlockedContent = false;
		}

		/// <summary>
		/// Binds all other usergroups data.
		/// </summary>
		private void BindAllOtherUsergroupsData()
		{
			var productKeys = new List<LicenseData.ProductKeyData>();
			// Takes the licence data for this usergroup from the cache. If any licence type is
			// disabled, nothing is bound and the page is blocked with the error text below.
			LicenseData licenseData = CacheManager.GetLicenseData(true, UsergroupID).GetLicenseDataByUsergroupID(UsergroupID);

			// Display product keys only if there is any license defined and at same moment does not exceed there license.
			if (!licenseData.IsAnyLicenseTypeDisabled)
			{
				productKeys.AddRange(licenseData.ProductKeys);

				// Sort product keys
				productKeys.Sort(delegate(LicenseData.ProductKeyData p1, LicenseData.ProductKeyData p2)
													{
														if (p1.InUse && p2.InUse)
														{
															return Math.Sign((p1.ValidTo - p2.ValidTo).TotalDays);
														}
														else if (p1.InUse && !p2.InUse)
														{
															return -1;
														}
														else if (!p1.InUse && p2.InUse)
														{
															return 1;
														}
														else
														{
															return 0;
														}
													});

				// Prepare pager.
				if (_dgProductKeys.PageSize != _msbPager.DisplayMailBoxesPerPage)
				{
					if (_msbPager.DisplayMailBoxesPerPage != Int32.MaxValue)
					{
						_dgProductKeys.AllowPaging = true;
						_dgProductKeys.PagerStyle.PageButtonCount = 10;
						_dgProductKeys.PageSize = _msbPager.DisplayMailBoxesPerPage;
						_dgProductKeys.CurrentPageIndex = 0;
					}
					else
					{
						_dgProductKeys.PageSize = _msbPager.DisplayMailBoxesPerPage;
						_dgProductKeys.AllowPaging = false;
					}
				}

				_dgProductKeys.UsergroupID = UsergroupID;
				_dgProductKeys.DataSource = productKeys;
				_dgProductKeys.DataBind();

				_pagerProductKeys.PageCount = _dgProductKeys.PageCount;

				InstallationDetailsEx installationDetailsEx = CacheManager.GetInstallationDetails(true);

				// Check if the VIRUSfighter product such as VIRUSfighter Server is installed. 
				Boolean bIsVIRUSfighterServer = Convert.ToString(installationDetailsEx.Installation.Rows[0]["VIRUSfighterVersion"]).Length > 0;

				var numbVFInLicense = 0L;
				var numbVFAssigned = 0L;

				// Only keys that are both unexpired and in use are counted. A key whose type has
				// the SMTPGatewayServer flag adds to the gateway licence total even if it also
				// carries the VIRUSfighterServer flag, because the else-if skips the second test.
				// Despite its name, numbVFInLicense holds the gateway total and numbVFAssigned
				// holds the VIRUSfighter licence total.
				foreach (LicenseData.ProductKeyData productKeyData in productKeys)
				{
					if ((productKeyData.IsExpired == false) && (productKeyData.InUse == true))
					{
						if ((productKeyData.KeyType & SMTPLicenseKeyTypeEnum.SMTPGatewayServer) == SMTPLicenseKeyTypeEnum.SMTPGatewayServer)
						{
							numbVFInLicense += productKeyData.Mailboxes;
						}
						else if ((productKeyData.KeyType & SMTPLicenseKeyTypeEnum.VIRUSfighterServer) == SMTPLicenseKeyTypeEnum.VIRUSfighterServer)
						{
							numbVFAssigned += productKeyData.Mailboxes;
						}
					}
				}

				Int64 numbPellaLorAssigned = 0;
				Int64 numbVIRUSfighterAssigned = 0;

				PluginUserList userList = CacheManager.GetUserList(true).GetUsergroupUsers(this.UsergroupID);

				foreach (ISMTPUser user in userList)
				{
					// Check assigned user
					UserStateEnum userState = user.UserState;

					if ((userState & UserStateEnum.Registered) == UserStateEnum.Registered)
					{
						++numbPellaLorAssigned;
					}

					// Check assigned VIRUSfighter user
					if (bIsVIRUSfighterServer && (userState & UserStateEnum.VFRegistered) == UserStateEnum.VFRegistered)
					{
						++numbVIRUSfighterAssigned;
					}
				}

				// Reads as licensed total minus registered users. For example, 50 licensed and 53
				// registered gives -3, which shows in red; 0 shows in black and a positive count
				// in blue. Any non-negative value is the remaining licence headroom.
				Int64 numbPellaLorUnassigned = (numbVFInLicense - numbPellaLorAssigned);
				Int64 numbVIRUSfighterUnassigned = (numbVFAssigned - numbVIRUSfighterAssigned);

				// This is users in the group minus registered users. For example, 40 users with 35
				// registered gives 5, which is highlighted in red because every value above zero
				// is.
				Int64 numbPellaLorUnused = ((Int64)userList.Count) - numbPellaLorAssigned;

				 string numbPellaLorUnusedStr = numbPellaLorUnused > 0 ? "<font color=\"red\">" + numbPellaLorUnused + "</font>" : numbPellaLorUnused.ToString();

				// When the VIRUSfighter server is absent, numbVIRUSfighterAssigned stays 0, so
				// this equals the whole user count. The value is only shown when that server is
				// present.
				Int64 numbVIRUSfighterUnused = ((Int64)userList.Count) - numbVIRUSfighterAssigned;

				string numbVIRUSfighterUnusedStr = numbVIRUSfighterUnused > 0 ? "<font color=\"red\">" + numbVIRUSfighterUnused + "</font>" : numbVIRUSfighterUnused.ToString();

				// The string is formatted twice. The first Format fills {0}-{5} with the labels,
				// icon and title, and turns {{n}} into {n}. The second Format then fills those
				// with the counts. Any literal brace added here must be written as quadruple
				// braces to survive both passes.
				string lbl = "<tr><td colspan=\"2\"><img src=\"/images/{3}\" style=\"border-width:0px;\"/>&nbsp;&nbsp;<b>{4}</b></td></tr>" +
											"<tr><td>{0}:</td><td align=\"right\"><b>&nbsp;{{0}}</b></td></tr>" +
											"<tr><td>{1}:</td><td align=\"right\"><b>&nbsp;{{1}}</b></td></tr>" +
											"<tr><td>{5}:</td><td align=\"right\"><b>&nbsp;{{3}}</b></td></tr>" +
											"<tr><td colspan=\"2\"><hr width=\"100%\" noshade size=\"1\"></td></tr>" +
											"<tr><td>{2}:</td><td align=\"right\"><b>&nbsp;{{2}}</b></td></tr>";

				string color = numbPellaLorUnassigned < 0 ? "red" : numbPellaLorUnassigned == 0 ? "black" : "blue";

				_plcPellaLorMailboxInfo.Text = string.Format(string.Format(lbl, LicenseTextResources.GetText(LanguageID, (Int32)LicenseTextResourcesEnum.PlcMailboxInfoLicTot),
																	 LicenseTextResources.GetText(LanguageID, (Int32)LicenseTextResourcesEnum.PlcMailboxInfoMailboxesTot),
																	 LicenseTextResources.GetText(LanguageID, (Int32)LicenseTextResourcesEnum.PlcMailboxInfoMailboxesUnas),
																	 "pellalorIcon.gif",
																	 LicenseTextResources.GetText(LanguageID, (Int32)LicenseTextResourcesEnum.PlcPellaLorMailboxInfoTitle),
																	 LicenseTextResources.GetText(LanguageID, (Int32)LicenseTextResourcesEnum.PlcMailboxInfoMailboxesUnusedTot))
																, numbVFInLicense, numbPellaLorAssigned, "<font color=\"" + color + "\">" + numbPellaLorUnassigned + "</font>", numbPellaLorUnusedStr);

				if (bIsVIRUSfighterServer)
				{
					_plcMailboxInfoSeparator.Visible = true;
					_plcVIRUSfighterMailboxInfo.Visible = true;

					_plcMailboxInfoSeparator.Text = "<tr><td height=\"15\" colspan=\"2\"></td></tr>"
																+ "<tr><td height=\"20\" colspan=\"2\" style=\"height:20px;background-image:url('/images/hdot.gif');background-repeat:repeat-x;\"><img height=\"20\" src=\"/images/tdot.gif\" style=\"border-width:0px;\"/></td></tr>";

					color = numbVIRUSfighterUnassigned < 0 ? "red" : numbVIRUSfighterUnassigned == 0 ? "black" : "blue";

					String lbl2 = "<tr><td colspan=\"2\"><img src=\"/images/{3}\" style=\"border-width:0px;\"/>&nbsp;&nbsp;<b>{4}</b></td></tr>" +
											"<tr><td>{0}:</td><td align=\"right\"><b>&nbsp;{{0}}</b></td></tr>" +
											"<tr><td>{1}:</td><td align=\"right\"><b>&nbsp;{{1}}</b></td></tr>" +
											"<tr><td>{5}:</td><td align=\"right\"><b>&nbsp;{{3}}</b></td></tr>" +
											"<tr><td colspan=\"2\"><hr width=\"100%\" noshade size=\"1\"></td></tr>" +
											"<tr><td>{2}:</td><td align=\"right\"><b>&nbsp;{{2}}</b></td></tr>";

					_plcVIRUSfighterMailboxInfo.Text = string.Format(string.Format(lbl2, LicenseTextResources.GetText(LanguageID, (Int32)LicenseTextResourcesEnum.PlcMailboxInfoLicTot),
																	 LicenseTextResources.GetText(LanguageID, (Int32)LicenseTextResourcesEnum.PlcMailboxInfoMailboxesTot),
																	 LicenseTextResources.GetText(LanguageID, (Int32)LicenseTextResourcesEnum.PlcMailboxInfoMailboxesUnas),
																	 "virusfighterIcon.gif",
																	 LicenseTextResources.GetText(LanguageID, (Int32)LicenseTextResourcesEnum.PlcVIRUSfighterMailboxInfoTitle),
																	 LicenseTextResources.GetText(LanguageID, (Int32)LicenseTextResourcesEnum.PlcMailboxInfoMailboxesUnusedTot))
																 , numbVFAssigned, numbVIRUSfighterAssigned, string.Concat(new Object[] { "<font color=\"", color, "\">", numbVIRUSfighterUnassigned, "</font>" }), numbVIRUSfighterUnusedStr);
				}
				else
				{
					_plcMailboxInfoSeparator.Visible = false;
					_plcVIRUSfighterMailboxInfo.Visible = false;
				}

				BlockedContent = false;
				return;
			}

			// Set error message that no license(s) is(are) defined for usergroup.
			BlockedContent = true;
			SetErrorMessage(String.Format(CommonPhrases.GetText(LanguageID, (Int32)CommonPhrasesEnum.DescriptionWarningAllProductKeyLicenceTypesAreOverused),
											"PellaLor ApS",
											"<br/><br/>",
											"<br/><br/>",
											"<a href=\"/helpsupport.aspx?contactsales=1\">",
											"PellaLor",
											"</a>"));
		}

		/// <summary>
		/// Handles the <see cref="E:PreRender" /> event.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs" /> that contains event data.</param>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			_autocompleteUsergroupSelector.Visible = SMTPSecurityManager.IsSolutionAdministrator;

			// Binding happens in PreRender so that it runs after all postback event handlers have
			// set DoDataBind and a possibly changed UsergroupID. Binding earlier would show stale
			// data.
			if (DoDataBind)
			{
				BindData();
			}

			// This must follow BindData because BlockedContent is set there. BlockedContent is
			// kept in ViewState, so without a rebind the blocked state from the previous request
			// is applied.
			SetControlsVisibility();
		}

		/// <summary>
		/// Sets the controls visibility.
		/// </summary>
		private void SetControlsVisibility()
		{
			// Do not display any controls if the license data is blocked.
			if (BlockedContent)
			{
				SetLicenseBlockedControlsVisibility(false);
			}
			else
			{
				SetLicenseBlockedControlsVisibility(true);

				var global = (UsergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID);

				// Per-group mode shows the key list, the add button and the mailbox counts. Global
				// mode shows the per-group licence grid and the solution licence button.
				_dgProductKeys.Visible = _btnAddProductKey.Visible = !global;
				_dgUsergroupLicenses.Visible = _btnShowSolutionLicense.Visible = global;
				_plcMailboxInfoSeparator.Visible = _plcPellaLorMailboxInfo.Visible = _plcVIRUSfighterMailboxInfo.Visible = !global;
			}
		}

		/// <summary>
		/// Sets the license blocked controls visibility.
		/// </summary>
		/// <param name="visibility">Visibility to be used.</param>
		private void SetLicenseBlockedControlsVisibility(Boolean visibility)
		{
			_dgProductKeys.Visible = visibility;
			_dgUsergroupLicenses.Visible = visibility;
			_pagerProductKeys.Visible = visibility;
			_btnAddProductKey.Visible = visibility;
				// _pagerProductKeys.Visible is set twice here.
				_msbPager.Visible = visibility;
				_pagerProductKeys.Visible = visibility;

				_plcPellaLorMailboxInfo.Visible = visibility;
				_plcMailboxInfoSeparator.Visible = visibility;
				_plcVIRUSfighterMailboxInfo.Visible = visibility;

			_btnShowSolutionLicense.Visible = visibility;

			// The error text is shown only when the other controls are hidden.
			_txtErrorMsg.Visible = !visibility;
		}

		#endregion
	}
}
