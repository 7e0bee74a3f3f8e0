/*
 * Builds the administration panel for the trusted-sender filter, with a Trusted list tab and an
 * About tab. The list tab holds a checkbox for auto-trusting the recipients of outbound mail, a
 * day-count drop-down with fixed choices, and a button that sends ClearTrustList to the mail
 * filter through MailFilterMethodInvocation. InitializeComponent copies a stored
 * SenderFilterSettings into the controls, and the PluginSettings getter writes them back; both
 * call EnsureChildControls so that CreateChildControls runs first. Tab clicks and initialisation
 * go through SetVisibleTab, which shows one of the two panels.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Policy.Filter.Sender;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls;

namespace PellaLor.Common.Policy.Filter.TrustedSender.Web
{
    public sealed class TrustedSenderFilterAdministration : MailFilterAdministration
    {
        //================================================================================
        #region | Constants |

        private const int TabID_TrustedSender = 0;
        /// <summary>
        /// Tab indexes match the order in which CreateChildControls adds the tabs, with Trusted
        /// list first and About second.
        /// </summary>
        private const int TabID_About = 1;
        /// <summary>
        /// Fixed control height, applied in CreateChildControls.
        /// </summary>
        private const int PLUGIN_HEIGHT_IN_PIXELS = 580;

        #endregion

        //================================================================================
        #region | Variables |

        private CheckBox _chkWhitelistOutboundEmailAddresses;
        private DropDownList _ddlWhitelistOutboundEmailAddressesDays;
        private ExImageButton _btnClearTrustedSenderList;

        private TabCtrl _tabCtrl;
        private Control _plcWhitelistOutboundEmailAddresses, _plcAbout;
        #endregion

        //================================================================================
        #region | Constructor |

        public TrustedSenderFilterAdministration()
        {
        }

        public TrustedSenderFilterAdministration(ISettings settings)
            : base(settings)
        {
        }
        #endregion

        #region | Properties |

        public override MailFilterLicenseTypeRequiredEnum LicenseTypeRequired
        {
            get { return MailFilterLicenseTypeRequiredEnum.RelatedToOutboundDomains; }
        }

        public override string ModuleDescription
        {
            get { return SenderFilterTextResource.GetText(LanguageID, SenderFilterTextResource.Phrase.TheTrustedSenderFilterListsRecipientsOfYourOutboundMail); }
        }

        public override string ModuleFullName
        {
            get { return SenderFilterTextResource.GetText(LanguageID, SenderFilterTextResource.Phrase.TheTrustedSenderFilter); }
        }

        public override string ModuleShortName
        {
            get { return ModuleFullName; }
        }

        public override ISettings PluginSettings
        {
            get
            {
                EnsureChildControls();

                // Updates and returns the object held by the base class rather than creating a new
                // one.
                SenderFilterSettings _buf = base.PluginSettings as SenderFilterSettings;
                _buf.WhitelistOutboundEmailAddresses = _chkWhitelistOutboundEmailAddresses.Checked;
                // SelectedValue is one of the strings added from the day list. With no explicit
                // selection a DropDownList reports its first item, so the value read is then 1.
                _buf.TrustSenderDays = System.Convert.ToInt32(_ddlWhitelistOutboundEmailAddressesDays.SelectedValue);

                return _buf;
            }
            set { base.PluginSettings = value; }
        }

        protected override ISettings CreateDefaultSettings()
        {
            return new SenderFilterSettings();
        }

        #endregion

        #region | Internal and protected methods |

        /// <summary>
        /// Touches the fields directly, so child controls must already exist. The clear button is
        /// disabled along with the inputs when administration is not allowed.
        /// </summary>
        protected override void SetControlAdministrationStatusCallback(bool administrationAllowed)
        {
            _chkWhitelistOutboundEmailAddresses.Enabled = administrationAllowed;
            _ddlWhitelistOutboundEmailAddressesDays.Enabled = administrationAllowed;
            _btnClearTrustedSenderList.Enabled = administrationAllowed;
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            Height = Unit.Pixel(PLUGIN_HEIGHT_IN_PIXELS);

            // Create administration controls
            _chkWhitelistOutboundEmailAddresses = new CheckBox();
            _chkWhitelistOutboundEmailAddresses.ID = "_chkWhitelistOutboundEmailAddresses";

            _ddlWhitelistOutboundEmailAddressesDays = new DropDownList();
            _ddlWhitelistOutboundEmailAddressesDays.ID = "_ddlWhitelistOutboundEmailAddressesDays";

            // These are the only day counts offered. A stored value outside this list, such as 6,
            // matches no item in InitializeComponent.
            int[] _days = new int[] { 1, 2, 3, 4, 5, 7, 10, 20, 30 };
            foreach (int i in _days)
            {
                // Text and value are the same string, and both readers convert the value back with
                // Convert.ToInt32, so it must stay a plain integer string.
                _ddlWhitelistOutboundEmailAddressesDays.Items.Add(new ListItem(Conversion.ToStringLookup(i), Conversion.ToStringLookup(i)));
            }

            _btnClearTrustedSenderList = new ExImageButton();
            _btnClearTrustedSenderList.ID = "_btnClearTrustedSenderList";
            _btnClearTrustedSenderList.Text = SenderFilterTextResource.GetText(LanguageID, SenderFilterTextResource.Phrase.ClearTheTrustedSenderList);
            _btnClearTrustedSenderList.Click += new System.EventHandler(_btnClearTrustedSenderList_Click);

            _tabCtrl = new TabCtrl();
            _tabCtrl.ID = "_tabCtrl";
            _tabCtrl.Click += new TabCtrl.TabCtrlEventHandler(_tabCtrl_Click);
            _tabCtrl.AddTab(SenderFilterTextResource.GetText(LanguageID, SenderFilterTextResource.Phrase.Trustedlist));
            _tabCtrl.AddTab(CommonPhrases.GetText(LanguageID, CommonPhrases.CommonPhras.About));

            _plcWhitelistOutboundEmailAddresses = new Control();
            // The panel emits table rows because it is placed inside the outer table opened in the
            // Render section below.
            _plcWhitelistOutboundEmailAddresses.Controls.Add(new LiteralControl(
                "<tr><td colspan=\"2\" style=\"padding-bottom:15px;\">" + SenderFilterTextResource.GetText(LanguageID, SenderFilterTextResource.Phrase.YouCanChooseToAutoTrustRecipientsYouMailTo) + "</tr></td>"));
            _plcWhitelistOutboundEmailAddresses.Controls.Add(new LiteralControl(
                "<tr><td style=\"white-space:nowrap;vertical-align:top;\">" + SenderFilterTextResource.GetText(LanguageID, SenderFilterTextResource.Phrase.AutoWhitelistRecipients) + "</td><td style=\"white-space:nowrap;vertical-align:top;width:100%;\">"));
            _plcWhitelistOutboundEmailAddresses.Controls.Add(_chkWhitelistOutboundEmailAddresses);
            _plcWhitelistOutboundEmailAddresses.Controls.Add(new LiteralControl(
                "</td></tr><tr><td style=\"white-space:nowrap;vertical-align:top;\">" + SenderFilterTextResource.GetText(LanguageID, SenderFilterTextResource.Phrase.AutoWhitelistOutboundAddresses) + "</td><td style=\"white-space:nowrap;vertical-align:top;width:100%;\">"));
            _plcWhitelistOutboundEmailAddresses.Controls.Add(_ddlWhitelistOutboundEmailAddressesDays);
            _plcWhitelistOutboundEmailAddresses.Controls.Add(new LiteralControl("</td></tr>"));
            _plcWhitelistOutboundEmailAddresses.Controls.Add(new LiteralControl("<tr><td>&nbsp;</td><td>"));
            // The clear button sits in the second column under the inputs, with an empty first
            // cell before it.
            _plcWhitelistOutboundEmailAddresses.Controls.Add(_btnClearTrustedSenderList);
            _plcWhitelistOutboundEmailAddresses.Controls.Add(new LiteralControl("</td></tr>"));

            _plcAbout = new Control();
            // The About text is rebuilt from resources on every request, so no view state is kept.
            _plcAbout.EnableViewState = false;
            _plcAbout.Controls.Add(new LiteralControl("<tr><td>" + SenderFilterTextResource.GetText(LanguageID, SenderFilterTextResource.Phrase.TheTrustedSenderFilter_Help) + "</td></tr>"));

            // Render controls
            Controls.Add(new LiteralControl("<table cellspacing=\"0\" cellpadding=\"0\" style=\"width:100%;border-width:0px;\"><tr><td>"));
            Controls.Add(_tabCtrl);
            Controls.Add(new LiteralControl("</td></tr><tr><td colspan=\"2\" style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\"><img src=\"/img/tdot.gif\" style=\"border-width:0px;height:9px;\"/></td></tr>"));
            Controls.Add(_plcWhitelistOutboundEmailAddresses);
            Controls.Add(_plcAbout);
            Controls.Add(new LiteralControl("</table>"));
        }
        #endregion

        #region | Handlers |

        private void _btnClearTrustedSenderList_Click(object sender, System.EventArgs e)
        {
            // Only the method name is sent, with no arguments. This control holds no list of its
            // own to clear.
            MailFilterMethodInvocation("ClearTrustList", null);
        }
        #endregion

        #region | Help methods |

        /// <summary>
        /// Loads the stored settings: it sets the checkbox and selects the first drop-down item
        /// whose numeric value equals TrustSenderDays. If no item matches, for example 6 days, none
        /// is marked and the list shows its first entry, 1, which the PluginSettings getter will
        /// then save. With null base settings the controls keep their defaults, and the method
        /// always ends on the Trusted list tab.
        /// </summary>
        protected override void InitializeComponent()
        {
            EnsureChildControls();

            if (base.PluginSettings != null)
            {
                SenderFilterSettings _settings = base.PluginSettings as SenderFilterSettings;

                _chkWhitelistOutboundEmailAddresses.Checked = _settings.WhitelistOutboundEmailAddresses;
                foreach (ListItem _li in _ddlWhitelistOutboundEmailAddressesDays.Items)
                {
                    if (System.Convert.ToInt32(_li.Value) == _settings.TrustSenderDays)
                    {
                        _li.Selected = true;
                        break;
                    }
                }
            }

            SetVisibleTab(TabID_TrustedSender);
        }

        private void _tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
        {
            // SelectedIndex already holds the clicked tab, and SetVisibleTab brings the panels in
            // line with it.
            SetVisibleTab(_tabCtrl.SelectedIndex);
        }

        private void SetVisibleTab(int idx)
        {
            _tabCtrl.SelectedIndex = idx;

            // Index 0 shows the list panel and 1 shows the About panel. Any other index hides
            // both.
            _plcWhitelistOutboundEmailAddresses.Visible = (idx == TabID_TrustedSender);
            _plcAbout.Visible = (idx == TabID_About);
        }

        public override bool ValidateSettings()
        {
            // Always true, because the inputs are a checkbox and a fixed drop-down list with no
            // free text to parse.
            return true;
        }
        #endregion
    }
}
