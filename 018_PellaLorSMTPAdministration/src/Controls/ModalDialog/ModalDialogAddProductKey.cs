/*
 * Shows a modal dialog where the user picks one of two product types with radio buttons, types a
 * product key and submits it. BuildPage creates the child controls and places them between literal
 * HTML table fragments, and OnInitializeDialog resets them each time the dialog is opened. On
 * submit the key is passed to the administration service. If the service rejects it, the dialog
 * shows the returned error in an embedded message box. If it accepts it, the dialog closes with a
 * result that tells the opener to refresh.
 */
using System;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.SMTP.License;
using PellaLor.Common.License;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.SMTP.Administration.Resources.Text;

namespace PellaLor.SMTP.Administration.Controls.ModalDialog
{

	public sealed class ModalDialogAddProductKey : SecureModalDialog
	{
		private const int DEFAULT_WIDTH_IN_PIXELS = 600;
		private const int DEFAULT_HEIGHT_IN_PIXELS = 320;

		/// <summary>
		/// Result passed to Close after a key has been accepted, so the opener can tell a
		/// successful add from a plain cancel.
		/// </summary>
		internal const string DIALOG_RESULT_REFRESH = "REFRESH";

		/// <summary>
		/// Both radio buttons share this GroupName, so the browser lets only one of them be checked
		/// at a time.
		/// </summary>
		private const string PRODUCT_KEY_TYPE_GROUPNAME = "PKTGRP";

		private ExImageButton _btnAddProductKey;
		private ExImageButton _btnCancelChances;
		private ProductKeyCtrl _ctrlProductKey;
		private ModalDialogMessageBox _dlgMessageBox;
		private RadioButton _rdbSMTPProductKey;
		private RadioButton _rdbGalneNoProductKey;

		public ModalDialogAddProductKey()
			: base()
		{
			// The dialog is 600 by 320 pixels unless the caller changes Width or Height after
			// construction.
			this.Width = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
			this.Height = Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
		}

		protected override void BuildPage()
		{
			// Title is set first because it is both the dialog caption and the text written into
			// the header row further down.
			this.Title = LicenseTextResources.GetText(this.LanguageID, LicenseKeyTextID.ModalDialogAddProductKeyCaption);

			// The message box stays hidden until a submitted key is rejected, and it is added as
			// the first child so it sits outside the layout table.
			this._dlgMessageBox = new ModalDialogMessageBox();
			this._dlgMessageBox.ID = "_dlgMessageBox";
			this._dlgMessageBox.ButtonType = ModalDialogMessageBox.ButtonTypeEnum.OkayButton;
			this._dlgMessageBox.Height = Unit.Pixel(150);

			this._rdbSMTPProductKey = new RadioButton();
			this._rdbSMTPProductKey.ID = "_rdbSMTPProductKey";
			this._rdbSMTPProductKey.GroupName = PRODUCT_KEY_TYPE_GROUPNAME;
			this._rdbSMTPProductKey.Text = CommonPartnerPhrases.GetText(CommonPartnerTextGroups.ModalDialogAddProductKeyGroup, this.LanguageID, CommonPartnerPhraseId.ProductName1);

			this._rdbGalneNoProductKey = new RadioButton();
			this._rdbGalneNoProductKey.ID = "_rdbGalneNoProductKey";
			this._rdbGalneNoProductKey.GroupName = PRODUCT_KEY_TYPE_GROUPNAME;
			this._rdbGalneNoProductKey.Text = CommonPartnerPhrases.GetText(CommonPartnerTextGroups.ModalDialogAddProductKeyGroup, this.LanguageID, CommonPartnerPhraseId.ProductName2);
			
			this._btnAddProductKey = new ExImageButton();
			this._btnAddProductKey.ID = "_btnAddProductKey";
			this._btnAddProductKey.Text = LicenseTextResources.GetText(this.LanguageID, LicenseKeyTextID.ModalDialogAddProductKeyTextAdd);
			this._btnAddProductKey.Click += new EventHandler(this._btnAddProductKey_Click);

			this._btnCancelChances = new ExImageButton();
			this._btnCancelChances.ID = "_btnCancelChances";
			this._btnCancelChances.Text = Common.Resources.Text.CommonPhrases.GetText(this.LanguageID, (int) CommonTextEnum.ButtonCancelCaption);
			this._btnCancelChances.Click += new EventHandler(this._btnCancelChances_Click);

			this._ctrlProductKey = new ProductKeyCtrl();
			this._ctrlProductKey.ID = "_ctrlProductKey";

			this.Controls.Add(this._dlgMessageBox);

			this.Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\"><tr><td class=\"WorkSpaceHeaderTxt\">"));
			this.Controls.Add(new LiteralControl(this.Title));
			this.Controls.Add(new LiteralControl(
				"<tr><td height=\"9\" style=\"height:9px;background-image:url('/images/hdot.gif');background-repeat:repeat-x;\"><img height=\"9\" src=\"/images/tdot.gif\" border=\"0\"/></td></tr>" +
				"<tr><td>"));
										   	                                                                                      
			this.Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;\"><tr><td>" +
				  LicenseTextResources.GetText(this.LanguageID, LicenseKeyTextID.ModalDialogAddProductKeyPrefaceProductType) +
				  ":<br/><img src=\"/images/PellaLorIcon.gif\" style=\"padding:0px 5px 0px 5px;vertical-align:bottom;\"/>"));
			this.Controls.Add(this._rdbSMTPProductKey);
			this.Controls.Add(new LiteralControl("<br/><img src=\"/images/GalneNoIcon.gif\" style=\"padding:0px 5px 0px 5px;vertical-align:bottom;\"/>"));
			this.Controls.Add(this._rdbGalneNoProductKey);
			this.Controls.Add(new LiteralControl("</td></tr><tr><td>" +
				(LicenseTextResources.GetText(this.LanguageID, LicenseKeyTextID.ModalDialogAddProductKeyPreface) + ":</td></tr><tr><td style=\"white-space:nowrap;\">")));
			this.Controls.Add(this._ctrlProductKey);
			this.Controls.Add(new LiteralControl("</td></tr></table></td></tr>"));

			this.Controls.Add(new LiteralControl("<tr><td><table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\"><tr>"));
			this.Controls.Add(new LiteralControl("<td><div align=\"right\">"));
			this.Controls.Add(this._btnAddProductKey);
			this.Controls.Add(new LiteralControl("&nbsp;"));
			this.Controls.Add(this._btnCancelChances);
			this.Controls.Add(new LiteralControl("</div></td></tr></table></td></tr>"));

			this.Controls.Add(new LiteralControl("<tr><td height=\"9\" style=\"height:9px;background-image:url('/images/hdot.gif');background-repeat:repeat-x;\"><img height=\"9\" src=\"/images/tdot.gif\" style=\"border-width:0px;\"/></td></tr>"));

			// The format phrase receives six arguments forming three opening and closing anchor
			// pairs: two purchase links from GotoPageManager that open in a new window (the second
			// built with an extra argument), and a link to the help page with the contact-sales
			// flag.
			this.Controls.Add(new LiteralControl("<tr><td class=\"WorkSpaceSubjectTxt\">" +
				LicenseTextResources.GetText(this.LanguageID, LicenseKeyTextID.InformationHowToGetProductKey) + "</td></tr><tr><td>" +
				string.Format(LicenseTextResources.GetText(this.LanguageID, LicenseKeyTextID.InformationHowToGetProductKeyInformation), 
				"<a href=\"" + PellaLor.Common.License.GotoPageManager.GetUrl("BUYNOW", this.LanguageID) + "\" target=\"_new\">", 
				"</a>", "<a href=\"" + PellaLor.Common.License.GotoPageManager.GetUrl("BUYNOW", this.LanguageID, 
				"VFSMTP") + "\" target=\"_new\">", "</a>", "<a href=\"/HelpSupport.aspx?contactsales=1\">", "</a>")));
			this.Controls.Add(new LiteralControl("</td></tr>"));

			this.Controls.Add(new LiteralControl("</table>"));		
		}

		private void _btnCancelChances_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		private void _btnAddProductKey_Click(object sender, EventArgs e)
		{
			// Makes sure BuildPage has run, so the radio buttons and the key control exist before
			// their posted values are read.
			this.EnsureChildControls();

			string errMsg;

			// Falls back to the first product type when neither radio button is checked;
			// OnInitializeDialog normally checks that one anyway.
			LicenseKeyTypeEnum productType = SMTPLicenseKeyTypeEnum.SMTPGatewayServer;

			if(this._rdbSMTPProductKey.Checked)
			{
				productType = SMTPLicenseKeyTypeEnum.SMTPGatewayServer;
			}
			else if(this._rdbGalneNoProductKey.Checked)
			{
				productType = SMTPLicenseKeyTypeEnum.GalneNoServer;
			}

			// UseProductKey reports failure through its return value and fills errMsg. The dialog
			// then stays open with that error shown, so the user can correct the key and try
			// again.
			if(!SMTPAdministrationFactory.Current.UseProductKey(productType, this._ctrlProductKey.ProductKey, this.LanguageID, out errMsg, this.UsergroupID))
			{
				this._dlgMessageBox.LanguageID = this.LanguageID;
				this._dlgMessageBox.MessageBoxType = ModalDialogMessageBox.MessageBoxTypeEnum.Error;
				this._dlgMessageBox.Title = LicenseTextResources.GetText(this.LanguageID, LicenseKeyTextID.ModalDialogAddProductKeyMessageBoxTitle);
				this._dlgMessageBox.Message  = errMsg;
				this._dlgMessageBox.Visible = true;
			}
			else
			{
				// The refresh result is only sent once the service has accepted the key.
				this.Close(DIALOG_RESULT_REFRESH);
			}
		}

		public override void Close(string result)
		{
			// Removes every child control, including the message box and the entered key, before
			// the base close runs.
			this.Controls.Clear();
			base.Close (result);
		}

		protected override void OnInitializeDialog()
		{
			// Resets state for each new opening: an empty key, a hidden message box and the first
			// product type selected.
			this._ctrlProductKey.ProductKey = string.Empty;
			this._dlgMessageBox.Visible = false;
			this._dlgMessageBox.InitializeDialog = true;
			this._rdbSMTPProductKey.Checked = true;
		}
	}
}
