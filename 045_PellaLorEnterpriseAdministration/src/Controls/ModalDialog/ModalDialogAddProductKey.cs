/*
 * A modal dialog for entering a product key. The user picks a license key type from radio buttons
 * built from the license helper's list and types the key, which is then sent to the enterprise
 * admin interaction. A rejected key shows the returned text in an embedded error box and leaves
 * the dialog open. An accepted key closes the dialog with a result that asks the caller either to
 * refresh or to extend the mailbox count for that type. BuildPage, the click handler and
 * OnInitializeDialog all depend on GetLicenseKeyTypes returning the same types in the same order,
 * because radio button i stands for type i.
 */
#region Using

using System;
using System.Web.UI;
using System.Web.UI.WebControls;

using PellaLor.Enterprise;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Common;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Administration;
using PellaLor.Common.Web.Controls.Administration.Client;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Common.License;
using PellaLor.Enterprise.Administration.Pages.Administration.ProductKeys;

#endregion

namespace PellaLor.Enterprise.Administration.Controls.ModalDialog
{
	/// <summary>
	/// ModalDialogAddProductKey.
	/// </summary>
	public sealed class ModalDialogAddProductKey : PellaLor.Common.Web.Controls.SecureModalDialog
	{
		#region Private constants

		private const int DEFAULT_WIDTH_IN_PIXELS = 600;
		private const int DEFAULT_HEIGHT_IN_PIXELS = 320;

		#endregion

		#region Public constants

		/// <summary>
		/// These strings are passed to Close. The mailbox value is only a prefix with the key
		/// type's Value appended, so callers need a prefix match rather than an equality check.
		/// </summary>
		public const string DIALOG_RESULT_REFRESH = "REFRESH";
		public const string DIALOG_RESULT_EXTEND_MAILBOX_COUNT = "EXTENDMAILBOXCOUNT";

		#endregion

		#region Private constants

		/// <summary>
		/// The shared GroupName makes the radio buttons mutually exclusive in the browser.
		/// </summary>
		private const string PRODUCT_KEY_TYPE_GROUPNAME = "PKTGRP";

		#endregion

		#region Private variables

		private PellaLor.Common.Web.Controls.ExImageButton _btnAddProductKey;
		private PellaLor.Common.Web.Controls.ExImageButton _btnCancelChances;
		private PellaLor.Common.Web.Controls.ProductKeyCtrl _ctrlProductKey;
		private PellaLor.Common.Web.Controls.ModalDialogMessageBox _dlgMessageBox;
		/// <summary>
		/// Holds one button per license key type, in the helper's order; it is filled in BuildPage.
		/// </summary>
		private RadioButton[] _rdbProductKeyTypes;

		#endregion

		#region Construction

		/// <summary>
		/// Constructs this. 
		/// </summary>
		public ModalDialogAddProductKey()
		{
			// Set default properties.
			Width  = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
			Height = Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
		}

		#endregion

		#region Overridden methods

		/// <summary>
		/// BuildPage.
		/// </summary>
		protected override void BuildPage()
		{
			// Title is set first because the header literal below writes it out.
			Title = LicenseTextResources.GetText(LanguageID, 23);

			// Create child controls.
			EnterpriseLicenseHelper licenseHelper = EnterpriseTypeProvider.CreateObject("LICENSEHELPER") as EnterpriseLicenseHelper;

			_dlgMessageBox = new PellaLor.Common.Web.Controls.ModalDialogMessageBox();
			_dlgMessageBox.ID            = "_dlgMessageBox";
			_dlgMessageBox.ButtonType    = PellaLor.Common.Web.Controls.ModalDialogMessageBox.ButtonTypeEnum.Ok;
			_dlgMessageBox.Height        = Unit.Pixel(150);

			int radioIndex = 0;
			// The array is sized from one call and filled in a second call. They stay aligned only
			// while GetLicenseKeyTypes returns the same list each time.
			_rdbProductKeyTypes = new RadioButton[licenseHelper.GetLicenseKeyTypes().Length];
			foreach (LicenseKeyTypeEnum keyType in licenseHelper.GetLicenseKeyTypes())
			{
				_rdbProductKeyTypes[radioIndex] = new RadioButton();
				// Each ID carries its position, such as _rdbProductKeyType0 and
				// _rdbProductKeyType1, so every button keeps a stable ID across postbacks.
				_rdbProductKeyTypes[radioIndex].ID = "_rdbProductKeyType" + radioIndex;
				_rdbProductKeyTypes[radioIndex].GroupName = PRODUCT_KEY_TYPE_GROUPNAME;
				_rdbProductKeyTypes[radioIndex].Text = licenseHelper.GetProductKeyName(LanguageID, keyType);

				radioIndex++;
			}

			_btnAddProductKey = new PellaLor.Common.Web.Controls.ExImageButton();
			_btnAddProductKey.ID   = "_btnAddProductKey";
			_btnAddProductKey.Text = LicenseTextResources.GetText(LanguageID, 1);
			_btnAddProductKey.Click += new EventHandler(_btnAddProductKey_Click);

			_btnCancelChances = new PellaLor.Common.Web.Controls.ExImageButton();
			_btnCancelChances.ID   = "_btnCancelChances";
			_btnCancelChances.Text = CommonPhrases.GetText(LanguageID, CommonPhrases.Cancel);
			_btnCancelChances.Click += new EventHandler(_btnCancelChances_Click);

			_ctrlProductKey = new ProductKeyCtrl();
			_ctrlProductKey.ID = "_ctrlProductKey";

			// Add controls.
			Controls.Add(_dlgMessageBox);

			Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\"><tr><td class=\"WorkSpaceHeaderTxt\">"));
			Controls.Add(new LiteralControl(Title));
			Controls.Add(new LiteralControl("<tr><td height=\"9\" style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\"><img height=\"9\" src=\"/img/tdot.gif\" border=\"0\"/></td></tr><tr><td>"));

			Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;\"><tr><td>" + 
				LicenseTextResources.GetText(LanguageID, 22) + ":"));
			// The index restarts at zero so each icon is paired with the radio button built for
			// the same type in the first loop.
			radioIndex = 0;
			foreach (LicenseKeyTypeEnum keyType in licenseHelper.GetLicenseKeyTypes())
			{
				// The helper's icon path is made root-relative by the leading slash.
				Controls.Add(new LiteralControl("<br/><img src=\"/" + licenseHelper.GetProductKeyTypeIcon(keyType) + "\" style=\"padding:0px 5px 0px 5px;vertical-align:bottom;\"/>"));
				Controls.Add(_rdbProductKeyTypes[radioIndex]);

				radioIndex++;
			}
			Controls.Add(new LiteralControl("</td></tr><tr><td>" + LicenseTextResources.GetText(LanguageID, 20) + ":</td></tr><tr><td style=\"white-space:nowrap;\">"));
			Controls.Add(_ctrlProductKey);
			Controls.Add(new LiteralControl("</td></tr></table></td></tr>"));

			Controls.Add(new LiteralControl("<tr><td><table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\"><tr>"));
			Controls.Add(new LiteralControl("<td><div align=\"right\">"));
			Controls.Add(_btnAddProductKey);
			Controls.Add(new LiteralControl("&nbsp;"));
			Controls.Add(_btnCancelChances);
			Controls.Add(new LiteralControl("</div></td></tr></table></td></tr>"));
			
			Controls.Add(new LiteralControl("<tr><td height=\"9\" style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\"><img height=\"9\" src=\"/img/tdot.gif\" style=\"border-width:0px;\"/></td></tr>"));

			Controls.Add(new LiteralControl("<tr><td class=\"WorkSpaceSubjectTxt\">" + LicenseTextResources.GetText(LanguageID, 2) + "</td></tr><tr><td>"));
			// The format text takes six arguments as three pairs of opening and closing anchor
			// tags: two buy-now links (the second with an extra argument) and a contact-sales
			// link.
			Controls.Add(new LiteralControl(string.Format(LicenseTextResources.GetText(LanguageID, 3), 
				"<a href=\"" + GotoPageManager.GetUrl("BUYNOW", LanguageID) + "\" target=\"_new\">", "</a>", 
				"<a href=\"" + GotoPageManager.GetUrl("BUYNOW", LanguageID, "VFEXSRV") + "\" target=\"_new\">", "</a>", 
				"<a href=\"/HelpSupport.aspx?contactsales=1\">", "</a>")));
			Controls.Add(new LiteralControl("</td></tr>"));

			Controls.Add(new LiteralControl("</table>"));
		}

		#endregion

		#region Private methods

		/// <summary>
		/// HandleClick: _btnCancelChances.
		/// </summary>
		private void _btnCancelChances_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// HandleClick: _btnAddProductKey.
		/// </summary>
		private void _btnAddProductKey_Click(object sender, EventArgs e)
		{
			// Child controls are ensured first so the radio buttons and key control exist before
			// their values are read.
			EnsureChildControls();

			string result;

			EnterpriseLicenseHelper licenseHelper = EnterpriseTypeProvider.CreateObject("LICENSEHELPER") as EnterpriseLicenseHelper;

			// The first type is used when no button is checked; otherwise the first checked button
			// wins. For example, with three types and the second checked, radioIndex stops at 1
			// and that type is chosen.
			LicenseKeyTypeEnum productKeyType = licenseHelper.GetLicenseKeyTypes()[0];
			int radioIndex = 0;
			foreach (LicenseKeyTypeEnum keyType in licenseHelper.GetLicenseKeyTypes())
			{
				if (_rdbProductKeyTypes[radioIndex].Checked)
				{
					productKeyType = keyType;
					break;
				}

				radioIndex++;
			}

			// Use product key.
			if (!ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.UseProductKey(productKeyType, _ctrlProductKey.ProductKey, LanguageID, UsergroupID, out result))
			{
				// On failure, result holds the text returned by UseProductKey. It is shown in the
				// error box and the dialog stays open.
				_dlgMessageBox.LanguageID = LanguageID;
				_dlgMessageBox.MessageBoxType = ModalDialogMessageBox.MessageBoxTypeEnum.Error;
				_dlgMessageBox.Title = LicenseTextResources.GetText(LanguageID, 21);
				_dlgMessageBox.Message = result;
				_dlgMessageBox.Visible = true;
			}
			else
			{
				// After success, the license data is read through the cache manager and checked
				// for a mailbox-count upgrade for this key type and usergroup. Only the yes/no
				// answer is used; the out values are not read.
				LicenseDataList licenseData = EnterpriseCacheManager.GetLicenseData(false);

				// Check if it is necessary to take actions after update.
				uint unitCount, companyID, userID, mailboxCount;
				if (licenseData.IsCandidateForMailboxCountUpgrade(productKeyType, UsergroupID, out companyID, out unitCount, out userID, out mailboxCount))
				{
					// The key type's Value is appended as text. For example, a Value of 5 gives
					// EXTENDMAILBOXCOUNT5.
					Close(DIALOG_RESULT_EXTEND_MAILBOX_COUNT + productKeyType.Value.ToString());
				}
				else
				{
					Close(DIALOG_RESULT_REFRESH);
				}
			}
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Close.
		/// </summary>
		public override void Close(string result)
		{
			Controls.Clear(); // Clear controls in order to reinitialize later. 
			// Controls are removed before the base dialog closes, so the radio buttons are rebuilt
			// from the current key type list when the dialog is next built.
			base.Close(result);
		}

		#endregion

		#region Private overriden methods

		/// <summary>
		/// OnInitializeDialog.
		/// </summary>
		protected override void OnInitializeDialog()
		{
			// This resets the dialog for a fresh open: it empties the key, hides and
			// re-initialises the message box, and checks the first radio button. Checking that
			// button requires at least one license key type.
			_ctrlProductKey.ProductKey = string.Empty;
			_dlgMessageBox.Visible     = false;
			_dlgMessageBox.InitializeDialog = true;

			_rdbProductKeyTypes[0].Checked = true;	// Choose first product key by default.
		}

		#endregion
	}
}
