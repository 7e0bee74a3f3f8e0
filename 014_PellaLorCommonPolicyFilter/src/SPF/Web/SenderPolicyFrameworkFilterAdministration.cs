/*
 * Builds a read-only panel with a single Information tab showing descriptive text, and no editable
 * settings. CreateChildControls creates the tab control and the text container, and
 * OnInitializePluginControl then selects that tab. Because nothing is editable, the
 * administration-status callback does nothing and validation always succeeds.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls;

namespace PellaLor.Common.Policy.Filter.SPF.Web
{
	public sealed class SenderPolicyFrameworkFilterAdministration : MailFilterAdministration
	{
		/// <summary>
		/// Height of the whole panel, applied in CreateChildControls.
		/// </summary>
		private const int PLUGIN_HEIGHT_IN_PIXELS = 580;

		/// <summary>
		/// The only tab, so index 0 is the Information tab added in CreateChildControls.
		/// </summary>
		private const int TabID_About = 0;

		private TabCtrl _tabCtrl;
		private Control _plcAbout;

		#region Constructors

		public SenderPolicyFrameworkFilterAdministration()
		{ }

		public SenderPolicyFrameworkFilterAdministration(ISettings settings)
			: base(settings)
		{ }

		#endregion

		/// <summary>
		/// The getter hands back the base settings cast to SenderPolicyFrameworkFilterSettings,
		/// which is null for any other type.
		/// </summary>
		public override ISettings PluginSettings
		{
			get
			{
				return base.PluginSettings as SenderPolicyFrameworkFilterSettings;
			}
			set
			{
				base.PluginSettings = value;
			}
		}

		protected override void CreateChildControls()
		{
			this.Height = Unit.Pixel(PLUGIN_HEIGHT_IN_PIXELS);

			_tabCtrl = new TabCtrl { ID = "_tabCtrl" };
			_tabCtrl.Click += _tabCtrl_Click;

			_tabCtrl.AddTab(CommonPhrases.GetText(LanguageID, (int)CommonPhrases.Keys.InformationHeader));

			// View state is off because the text is rebuilt from resources every time the controls
			// are created.
			_plcAbout = new Control { ID = "_plcAbout", EnableViewState = false };

			_plcAbout.Controls.Add(new LiteralControl("<tr><td style=\"vertical-align:top;padding-top:15px;\">" + SenderPolicyFrameworkFilterTextResource.GetText(LanguageID, (int)SenderPolicyFrameworkFilterTextResource.Keys.AboutDescriptionText2) + "</td></tr>"));

			// Controls Building
			this.Controls.Add(new LiteralControl("<table cellspacing=\"0\" cellpadding=\"0\" style=\"width:100%;border-width:0px;\"><tr><td>"));
			this.Controls.Add(_tabCtrl);
			this.Controls.Add(new LiteralControl("</td></tr><tr><td colspan=\"2\" style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\"><img src=\"/img/tdot.gif\" style=\"border-width:0px;height:9px;\"/></td></tr>"));
			this.Controls.Add(_plcAbout);
			this.Controls.Add(new LiteralControl("</table>"));
		}

		protected override void OnInitializePluginControl()
		{
			var settings = base.PluginSettings as SenderPolicyFrameworkFilterSettings;

			SetVisibleTab(TabID_About);
		}

		private void _tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
		{
			SetVisibleTab(_tabCtrl.SelectedIndex);
		}

		/// <summary>
		/// Any index other than 0 hides the text container.
		/// </summary>
		private void SetVisibleTab(int idx)
		{
			var isAbout = (idx == TabID_About);

			this._tabCtrl.SelectedIndex = idx;

			_plcAbout.Visible = isAbout;
		}

		public override MailFilterLicenseTypeRequiredEnum LicenseTypeRequired
		{
			get { return MailFilterLicenseTypeRequiredEnum.Company; }
		}

		protected override ISettings CreateDefaultSettings()
		{
			return new SenderPolicyFrameworkFilterSettings();
		}

		/// <summary>
		/// There are no editing controls to turn on or off.
		/// </summary>
		protected override void SetControlAdministrationStatusCallback(bool administrationAllowed)
		{ }

		public override string ModuleDescription
		{
			get
			{
				return SenderPolicyFrameworkFilterTextResource.GetText(LanguageID, (int)SenderPolicyFrameworkFilterTextResource.Keys.ModuleDescription);
			}
		}

		public override string ModuleFullName
		{
			get
			{
				return SenderPolicyFrameworkFilterTextResource.GetText(LanguageID, (int)SenderPolicyFrameworkFilterTextResource.Keys.ModuleFullName);
			}
		}

		public override string ModuleShortName
		{
			// Unlike ModuleFullName, this uses the base class's default short name.
			get { return DefaultModuleShortName; }
		}

		public override bool ValidateSettings()
		{
			return true;
		}
	}
}
