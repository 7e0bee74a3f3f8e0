/*
 * Builds a modal dialog in which an administrator picks a license key type and a new mailbox
 * count, then converts the license through the enterprise admin client. BuildPage creates every
 * control and lays it out in HTML tables, with one radio button per license key type in the order
 * GetLicenseKeyTypes returns. OnInitializeDialog enables and checks the radios, then calls the
 * CheckedChanged handler directly so the slider, text box and labels are filled for the chosen
 * type. The upgrade bounds and the key type live in ViewState so they survive postbacks. Confirm
 * validates the count and shows a Yes/No message box, whose close event converts the license and
 * closes the dialog with the refresh result.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common;
using PellaLor.Common.License;
using PellaLor.Enterprise.Administration.Pages.Administration.ProductKeys;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Administration.Client;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Enterprise.Administration.Resources.Text;

namespace PellaLor.Enterprise.Administration.Controls.ModalDialog
{
    /// <summary>
    /// Sealed modal dialog, a SecureModalDialog subclass, that drives the mailbox-count upgrade.
    /// </summary>
    public sealed class ModalDialogExtendMailboxCount : SecureModalDialog
    {
        #region Fields (17)

        /// <summary>
        /// Default dialog size in pixels, applied in the constructor.
        /// </summary>
        private const int DEFAULT_WIDTH_IN_PIXELS = 600;
        private const int DEFAULT_HEIGHT_IN_PIXELS = 320;
        /// <summary>
        /// Result passed to Close both after a successful conversion and on cancel.
        /// </summary>
        internal const string DIALOG_RESULT_REFRESH = "REFRESH";
        /// <summary>
        /// Shared GroupName, so the browser treats all key-type radios as one exclusive group.
        /// </summary>
        private const string PRODUCT_KEY_TYPE_GROUPNAME = "PKTGRP";
        /// <summary>
        /// Lower and upper mailbox bounds used when ViewState holds none, and forced whenever
        /// key-type selection is shown.
        /// </summary>
        private const int DEFAULT_MINIMUM_UPGRADE_MAILBOX_COUNT = 5;
        private const int DEFAULT_MAXIMUM_UPGRADE_MAILBOX_COUNT = 500;
        /// <summary>
        /// Nested message box, reused both for the Yes/No confirmation and for reporting a failed
        /// conversion.
        /// </summary>
        private ModalDialogMessageBox _dlgMessageBox;
        /// <summary>
        /// Slider for the count; its bounds and value are set by the CheckedChanged handler.
        /// </summary>
        private ExSlider _sliderMailboxCount;
        private TextBox _txtMailboxCount;
        private ExImageButton _btnConfirmMailboxUpgrade;
        private ExImageButton _btnCancelMailboxUpgrade;
        /// <summary>
        /// Plain container holding the key-type table, so the whole group can be shown or hidden
        /// with one Visible flag.
        /// </summary>
        private Control _plcProductKeyTypes;
        /// <summary>
        /// Radio at index i stands for GetLicenseKeyTypes()[i]; every loop below relies on that
        /// same order.
        /// </summary>
        private RadioButton[] _rdbProductKeyTypes;
        /// <summary>
        /// Shows the total and current mailbox counts, formatted from text resource 25.
        /// </summary>
        private Literal _litLicenseInformation;
        /// <summary>
        /// Red range hint, filled by the CheckedChanged handler but kept hidden until a confirm
        /// fails validation.
        /// </summary>
        private Literal _litErrorMessage;
        private Literal _litMinUpgradeMailboxCount;
        private Literal _litMaxUpgradeMailboxCount;
        #endregion Fields

        #region Constructors (1)

        /// <summary>
        /// Only fixes the dialog size; controls are created later in BuildPage.
        /// </summary>
        public ModalDialogExtendMailboxCount()
        {
            Width = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
            Height = Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
        }

        #endregion Constructors

        #region Properties (5)

        /// <summary>
        /// Lower bound read by Validate on a later postback, so it is kept in ViewState rather than
        /// in a field that is rebuilt each request.
        /// </summary>
        private int MinimumUpgradeMailboxCount
        {
            get
            {
                object value = ViewState["MinimumUpgradeMailboxCount"];

                if (value == null)
                {
                    return DEFAULT_MINIMUM_UPGRADE_MAILBOX_COUNT;
                }

                return Convert.ToInt32(value);
            }
            set
            {
                ViewState["MinimumUpgradeMailboxCount"] = value;
            }
        }

        /// <summary>
        /// Upper bound, stored and read the same way as the lower bound; defaults to 500 when
        /// unset.
        /// </summary>
        private int MaximumUpgradeMailboxCount
        {
            get
            {
                object value = ViewState["MaximumUpgradeMailboxCount"];

                if (value == null)
                {
                    return DEFAULT_MAXIMUM_UPGRADE_MAILBOX_COUNT;
                }

                return Convert.ToInt32(value);
            }
            set
            {
                ViewState["MaximumUpgradeMailboxCount"] = value;
            }
        }

        /// <summary>
        /// Key type whose counts fill the dialog.
        /// </summary>
        public LicenseKeyTypeEnum LicenseKeyType
        {
            get
            {
                object value = ViewState["LicenseKeyType"];

                // On first read with nothing stored, the first type from the license helper is
                // chosen and written back, so later reads return the same value.
                if (value == null)
                {
                    EnterpriseLicenseHelper licenseHelper = EnterpriseTypeProvider.CreateObject("LICENSEHELPER") as EnterpriseLicenseHelper;
                    LicenseKeyTypeEnum defaultLicenseKeyType = licenseHelper.GetLicenseKeyTypes()[0];

                    ViewState["LicenseKeyType"] = defaultLicenseKeyType;

                    return defaultLicenseKeyType;
                }

                return value as LicenseKeyTypeEnum;
            }
            set
            {
                ViewState["LicenseKeyType"] = value;
            }
        }

        /// <summary>
        /// When true, candidate key types can be switched by the user and the bounds are replaced
        /// by the 5 to 500 defaults; unset reads as false.
        /// </summary>
        public Boolean ShowLicenseKeyTypeSelection
        {
            get
            {
                object value = ViewState["ShowLicenseKeyTypeSelection"];

                return (value == null) ? false : Convert.ToBoolean(value);
            }
            set
            {
                ViewState["ShowLicenseKeyTypeSelection"] = value;
            }
        }

        /// <summary>
        /// Passed to IsCandidateForMailboxCountUpgrade for every type; falls back to 2 when nothing
        /// was set.
        /// </summary>
        public Int32 MinimumNumberOfLicensesRequired
        {
            get
            {
                const Int32 DEFAULT_MINIMUM_NUMBER_OF_LICENSES_REQUIRED = 2;

                object value = ViewState["MinimumNumberOfLicensesRequired"];

                if (value != null)
                {
                    return Convert.ToInt32(value);
                }

                return DEFAULT_MINIMUM_NUMBER_OF_LICENSES_REQUIRED;
            }
            set
            {
                ViewState["MinimumNumberOfLicensesRequired"] = value;
            }
        }

        #endregion Properties

        #region Methods (8)

        /// <summary>
        /// Creates every child control and adds them to Controls in display order, wiring the event
        /// handlers that later postbacks rely on.
        /// </summary>
        protected override void BuildPage()
        {
            this.Title = LicenseTextResources.GetText(LanguageID, 24);

            EnterpriseLicenseHelper licenseHelper = EnterpriseTypeProvider.CreateObject("LICENSEHELPER") as EnterpriseLicenseHelper;

            // radiobuttons that represent the different license key types
            Int32 count = 0;
            // One radio per key type; IDs end in the index, for example the third type gets
            // _rdbProductKeyType2.
            _rdbProductKeyTypes = new RadioButton[licenseHelper.GetLicenseKeyTypes().Length];
            foreach (LicenseKeyTypeEnum type in licenseHelper.GetLicenseKeyTypes())
            {
                _rdbProductKeyTypes[count] = new RadioButton();
                _rdbProductKeyTypes[count].ID = "_rdbProductKeyType" + count;
                _rdbProductKeyTypes[count].GroupName = ModalDialogExtendMailboxCount.PRODUCT_KEY_TYPE_GROUPNAME;
                _rdbProductKeyTypes[count].Text = licenseHelper.GetProductKeyName(LanguageID, type);
                // AutoPostBack makes a selection change post back at once, so CheckedChanged can
                // reload the counts for the new type.
                _rdbProductKeyTypes[count].AutoPostBack = true;
                _rdbProductKeyTypes[count].CheckedChanged += ModalDialogExtendMailboxCount_CheckedChanged;
                count++;
            }
            _plcProductKeyTypes = new Control();
            _plcProductKeyTypes.ID = "_plcProductKeyTypes";

            // dialog for confirming the conversion
            _dlgMessageBox = new ModalDialogMessageBox();
            _dlgMessageBox.ID = "_dlgMessageBox";
            _dlgMessageBox.Height = Unit.Pixel(150);
            // Its close event carries the user's Yes/No answer to the confirmation.
            _dlgMessageBox.OnModalDialogClose += _dlgMessageBox_OnModalDialogClose;

            _txtMailboxCount = new TextBox();
            _txtMailboxCount.ID = "_txtMailboxCount";

            _litErrorMessage = new Literal();
            _litErrorMessage.ID = "_litErrorMessage";

            _litMinUpgradeMailboxCount = new Literal();
            _litMinUpgradeMailboxCount.ID = "_litMinUpgradeMailboxCount";

            _litMaxUpgradeMailboxCount = new Literal();
            _litMaxUpgradeMailboxCount.ID = "_litMaxUpgradeMailboxCount";

            _sliderMailboxCount = new ExSlider();
            _sliderMailboxCount.ID = "_sliderMailboxCount";
            // The text box is handed to the slider through UpdateTextBoxOnSlideControl.
            _sliderMailboxCount.UpdateTextBoxOnSlideControl = _txtMailboxCount;
            // Step of 5 matches the multiple-of-5 rule checked in Validate.
            _sliderMailboxCount.Step = 5;

            _btnConfirmMailboxUpgrade = new ExImageButton();
            _btnConfirmMailboxUpgrade.ID = "_btnConfirmMailboxUpgrade";
            _btnConfirmMailboxUpgrade.Text = LicenseTextResources.GetText(LanguageID, 27);
            _btnConfirmMailboxUpgrade.Click += _btnConfirmMailboxUpgrade_Click;

            _btnCancelMailboxUpgrade = new ExImageButton();
            _btnCancelMailboxUpgrade.ID = "_btnCancelMailboxUpgrade";
            _btnCancelMailboxUpgrade.Text = LicenseTextResources.GetText(LanguageID, 28);
            _btnCancelMailboxUpgrade.Click += _btnCancelMailboxUpgrade_Click;

            _litLicenseInformation = new Literal();
            _litLicenseInformation.ID = "_litLicenseInformation";

            // ==========================================================================================			
            Controls.Add(_dlgMessageBox);
            Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\"><tr><td class=\"WorkSpaceHeaderTxt\">"));
            Controls.Add(new LiteralControl(Title));
            Controls.Add(new LiteralControl("<tr><td height=\"9\" style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\"><img height=\"9\" src=\"/img/tdot.gif\" border=\"0\"/></td></tr>"));
            Controls.Add(new LiteralControl("<tr><td>"));
            Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;\">"));
            Controls.Add(new LiteralControl("<tr>"));

            Controls.Add(new LiteralControl("<td colspan=\"2\">"));
            Controls.Add(_litLicenseInformation);
            Controls.Add(new LiteralControl("<br/><br/>"));
            _plcProductKeyTypes.Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\"><tr><td>"
                + LicenseTextResources.GetText(LanguageID, 22) + ":"));			
            // Same order as when the radios were created, so each icon sits beside the radio for
            // its own type.
            count = 0;
            foreach (LicenseKeyTypeEnum type in licenseHelper.GetLicenseKeyTypes())
            {
                _plcProductKeyTypes.Controls.Add(new LiteralControl("<br/><img src=\"/" + licenseHelper.GetProductKeyTypeIcon(type) + "\" style=\"padding:0px 5px 0px 5px;vertical-align:bottom;\"/>"));
                _plcProductKeyTypes.Controls.Add(_rdbProductKeyTypes[count]);
                count++;
            }
            _plcProductKeyTypes.Controls.Add(new LiteralControl("</td></tr></table></td></tr><tr><td>"));
            // The key-type table goes into the container, which is then added as a single child.
            Controls.Add(_plcProductKeyTypes);
            Controls.Add(new LiteralControl("<br/>"));
            Controls.Add(new LiteralControl("</td></tr>"));

            // Row holding the minimum label, the slider across almost the full width, and the
            // maximum label.
            Controls.Add(new LiteralControl("<tr><td colspan=\"2\">"));
            Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;\">"));
            Controls.Add(new LiteralControl("<tr><td>"));
            Controls.Add(_litMinUpgradeMailboxCount);
            Controls.Add(new LiteralControl("</td>"));
            Controls.Add(new LiteralControl("<td style=\"width:99%;\">"));
            Controls.Add(_sliderMailboxCount);
            Controls.Add(new LiteralControl("</td>"));
            Controls.Add(new LiteralControl("<td align=\"right\">"));
            Controls.Add(_litMaxUpgradeMailboxCount);
            Controls.Add(new LiteralControl("</td></tr>"));
            Controls.Add(new LiteralControl("</table>"));

            Controls.Add(new LiteralControl("</td></tr>"));

            // Label cell for the count text box, followed by the hidden range error.
            Controls.Add(new LiteralControl("<tr><td style=\"white-space:nowrap;vertical-align:top;\"><br/><br/>"
                + LicenseTextResources.GetText(LanguageID, 26) + ":</td>"));
            Controls.Add(new LiteralControl("<td>"));
            Controls.Add(_txtMailboxCount);
            Controls.Add(_litErrorMessage);
            Controls.Add(new LiteralControl("</td></tr>"));

            // Right-aligned row with the confirm and cancel buttons.
            Controls.Add(new LiteralControl("<tr><td colspan=\"2\">"));
            Controls.Add(new LiteralControl("<div align=\"right\">"));
            Controls.Add(_btnConfirmMailboxUpgrade);
            Controls.Add(new LiteralControl("&nbsp;"));
            Controls.Add(_btnCancelMailboxUpgrade);
            Controls.Add(new LiteralControl("</div>"));
            Controls.Add(new LiteralControl("</td>"));
            Controls.Add(new LiteralControl("</tr>"));

            Controls.Add(new LiteralControl("</table>"));
            Controls.Add(new LiteralControl("</td></tr>"));
            Controls.Add(new LiteralControl("</table>"));
        }

        /// <summary>
        /// Stores the checked radio's type in LicenseKeyType, then refreshes the slider, text box
        /// and labels from the license data for that type.
        /// </summary>
        private void ModalDialogExtendMailboxCount_CheckedChanged(object sender, EventArgs e)
        {
            EnterpriseLicenseHelper licenseHelper = EnterpriseTypeProvider.CreateObject("LICENSEHELPER") as EnterpriseLicenseHelper;
            Int32 count = 0;

            // get checked license key type
            foreach (LicenseKeyTypeEnum type in licenseHelper.GetLicenseKeyTypes())
            {
                if (_rdbProductKeyTypes[count].Checked)
                {
                    LicenseKeyType = licenseHelper.GetLicenseKeyTypes()[count];
                    break;
                }
                count++;
            }

            // License data fetched through EnterpriseCacheManager with the flag set to true.
            LicenseDataList licenseDataList = EnterpriseCacheManager.GetLicenseData(true);
            UInt32 numberOfMailboxes;
            UInt32 minimumUpgradeMailboxCount;
            UInt32 maximumUpgradeMailboxCount;
            UInt32 totalNumberOfMailboxesForAllKeys;
            // check that candidate for license upgrade
            if (licenseDataList.IsCandidateForMailboxCountUpgrade(LicenseKeyType, UsergroupID, MinimumNumberOfLicensesRequired,
                out totalNumberOfMailboxesForAllKeys, out numberOfMailboxes, out minimumUpgradeMailboxCount, out maximumUpgradeMailboxCount))
            {
                // With selection shown, the per-key bounds are replaced by 5 and 500, and the
                // starting value becomes the total over all keys rather than this key's count.
                if (ShowLicenseKeyTypeSelection)
                {
                    minimumUpgradeMailboxCount = DEFAULT_MINIMUM_UPGRADE_MAILBOX_COUNT;
                    maximumUpgradeMailboxCount = DEFAULT_MAXIMUM_UPGRADE_MAILBOX_COUNT;
                    numberOfMailboxes = totalNumberOfMailboxesForAllKeys;							
                }									

                // Convert.ToInt32 throws OverflowException if a UInt32 value exceeds
                // Int32.MaxValue.
                _sliderMailboxCount.Min = Convert.ToInt32(minimumUpgradeMailboxCount);
                _sliderMailboxCount.Max = Convert.ToInt32(maximumUpgradeMailboxCount);
                _sliderMailboxCount.Value = Convert.ToInt32(numberOfMailboxes);
                
                // Text box starts at the current count so an untouched confirm submits that value.
                _txtMailboxCount.Text = Convert.ToString(numberOfMailboxes);

                _litLicenseInformation.Text = String.Format(LicenseTextResources.GetText(LanguageID, 25),
                   totalNumberOfMailboxesForAllKeys, numberOfMailboxes); 
                
                // Bounds saved to ViewState so Validate enforces the same range that the slider
                // and labels show.
                MinimumUpgradeMailboxCount = Convert.ToInt32(minimumUpgradeMailboxCount);
                MaximumUpgradeMailboxCount = Convert.ToInt32(maximumUpgradeMailboxCount);					
                
                // Range message built now but left hidden; the confirm handler only makes it
                // visible.
                _litErrorMessage.Text = "<br/><span style=\"color:red;\">" + string.Format(
                    LicenseTextResources.GetText(LanguageID, 31),
                    minimumUpgradeMailboxCount, maximumUpgradeMailboxCount) + "</span>";

                _litMinUpgradeMailboxCount.Text = Convert.ToString(minimumUpgradeMailboxCount);
                _litMaxUpgradeMailboxCount.Text = Convert.ToString(maximumUpgradeMailboxCount);				
            }
        }

        /// <summary>
        /// Runs when the confirmation box closes; anything but "YES" leaves the dialog open without
        /// changes.
        /// </summary>
        private void _dlgMessageBox_OnModalDialogClose(object sender, ModalDialogResultEventArgs e)
        {
            if (e.Result == "YES")
            {                
                Int32 mailboxCount;
                // Validated again here, since the close event arrives on a separate postback.
                if (Validate(out mailboxCount))
                {
                    EnterpriseLicenseHelper licenseHelper = EnterpriseTypeProvider.CreateObject("LICENSEHELPER") as EnterpriseLicenseHelper;
                    // Defaults to the first key type if no radio is checked.
                    LicenseKeyTypeEnum licenseKeyType = licenseHelper.GetLicenseKeyTypes()[0];
                    Int32 count = 0;
                    foreach (LicenseKeyTypeEnum type in licenseHelper.GetLicenseKeyTypes())
                    {
                        if (_rdbProductKeyTypes[count].Checked)
                        {
                            licenseKeyType = licenseHelper.GetLicenseKeyTypes()[count];
                            break;
                        }
                        count++;
                    }

                    Boolean statusOfUpgrade = true;
                    String statusText = String.Empty;
                    // Returns false with a status text when the conversion fails.
                    statusOfUpgrade = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.ConvertLicense(
                        licenseKeyType, mailboxCount, LanguageID, UsergroupID, out statusText);
					
                    if (!statusOfUpgrade)
                    {
						// Reuses the message box as a plain OK notice showing the returned status
						// text.
						_dlgMessageBox.LanguageID = LanguageID;
						_dlgMessageBox.MessageBoxType = ModalDialogMessageBox.MessageBoxTypeEnum.OK;
						_dlgMessageBox.Title = LicenseTextResources.GetText(LanguageID, 30);
						_dlgMessageBox.Message = statusText;
                        _dlgMessageBox.Visible = true;
                    }
                    else
                    {
                        // close and tell callee that license has been upgraded
                        Close(ModalDialogExtendMailboxCount.DIALOG_RESULT_REFRESH);
                    }
                }
            }
        }

        /// <summary>
        /// Cancel closes with the same refresh result as a successful conversion.
        /// </summary>
        private void _btnCancelMailboxUpgrade_Click(object sender, EventArgs e)
        {
            base.Close(ModalDialogExtendMailboxCount.DIALOG_RESULT_REFRESH);
        }

        /// <summary>
        /// Accepts the text only when it parses as an integer, lies within the stored bounds
        /// inclusive, and is a multiple of 5.
        /// </summary>
        private Boolean Validate(out Int32 mailboxCount)
        {
            // With bounds 5 and 500: "40" passes, "37" fails the modulo, "505" fails the maximum,
            // "abc" fails parsing.
            if (Int32.TryParse(_txtMailboxCount.Text, out mailboxCount) &&
                mailboxCount >= MinimumUpgradeMailboxCount &&
                mailboxCount % 5 == 0 &&
                mailboxCount <= MaximumUpgradeMailboxCount)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A valid count asks for confirmation first; the conversion itself runs in the message box
        /// close handler.
        /// </summary>
        private void _btnConfirmMailboxUpgrade_Click(object sender, EventArgs e)
        {						
            Int32 mailboxCount;
            if (Validate(out mailboxCount))
            {
                // Yes/No buttons, so the close handler receives a YES or another result.
                _dlgMessageBox.ButtonType = ModalDialogMessageBox.ButtonTypeEnum.YesNo;
				_dlgMessageBox.LanguageID = LanguageID;
                _dlgMessageBox.MessageBoxType = ModalDialogMessageBox.MessageBoxTypeEnum.OK;
							
                _dlgMessageBox.Title = LicenseTextResources.GetText(LanguageID, 24);
                // Text resource 29 is formatted with the chosen count.
                _dlgMessageBox.Message = String.Format(LicenseTextResources.GetText(LanguageID, 29), mailboxCount);
                _dlgMessageBox.Visible = true;
            }
            else
            {
                // Shows the range hint built by the CheckedChanged handler.
                _litErrorMessage.Visible = true;
            }
        }

        /// <summary>
        /// Clears all child controls before the base close runs.
        /// </summary>
        public override void Close(String result)
        {
            this.Controls.Clear();

            base.Close(result);
        }

        /// <summary>
        /// Sets up a fresh dialog: hides the message box, decides which radios are enabled and
        /// checked, then loads the counts for the chosen type.
        /// </summary>
        protected override void OnInitializeDialog()
        {
            _dlgMessageBox.Visible = false;
            _dlgMessageBox.InitializeDialog = true;
            // Provisional check on the first radio; the loop below sets the final checked state.
            _rdbProductKeyTypes[0].Checked = true;

            // Read before any radio changes; on first use this stores the first type in ViewState.
            LicenseKeyTypeEnum licenseKeyType = LicenseKeyType;
            LicenseDataList licenseDataList = EnterpriseCacheManager.GetLicenseData(true);
            EnterpriseLicenseHelper licenseHelper = EnterpriseTypeProvider.CreateObject("LICENSEHELPER") as EnterpriseLicenseHelper;

            Int32 count = 0;
            UInt32 activeMailboxCount, minimumUpgradeMailboxCount, maximumUpgradeMailboxCount, totalNumberOfMailboxesForAllKeys;
            // A candidate type is enabled only if ShowLicenseKeyTypeSelection is true; a
            // non-candidate is always disabled.
            foreach (LicenseKeyTypeEnum type in licenseHelper.GetLicenseKeyTypes())
            {
                if (licenseDataList.IsCandidateForMailboxCountUpgrade(type, UsergroupID, MinimumNumberOfLicensesRequired,
                    out totalNumberOfMailboxesForAllKeys, out activeMailboxCount, out minimumUpgradeMailboxCount, out maximumUpgradeMailboxCount))
                {
                    _rdbProductKeyTypes[count].Enabled = ShowLicenseKeyTypeSelection;
                }
                else
                {
                    _rdbProductKeyTypes[count].Enabled = false;
                }
                count++;
            }

            count = 0;
            // Exactly the radio matching LicenseKeyType ends up checked, which the handler call
            // below reads back.
            foreach (LicenseKeyTypeEnum type in licenseHelper.GetLicenseKeyTypes())
            {
                if (type == licenseKeyType)
                {
                    _rdbProductKeyTypes[count].Checked = true;
                }
                else
                {
                    _rdbProductKeyTypes[count].Checked = false;
                }
                count++;
            }

            _plcProductKeyTypes.Visible = true;

            // Called directly with a null sender, so the slider, text box, labels and bounds are
            // filled without waiting for a user postback.
            ModalDialogExtendMailboxCount_CheckedChanged(null, EventArgs.Empty);

            // Hidden after the handler set its text, so the range hint appears only after a failed
            // confirm.
            _litErrorMessage.Visible = false;
        }

        #endregion Methods
    }
}
