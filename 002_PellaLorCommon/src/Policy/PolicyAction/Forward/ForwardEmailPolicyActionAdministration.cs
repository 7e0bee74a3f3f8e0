/*
 * Renders and reads the admin form for a policy action that forwards mail to one address.
 * CreateChildControls builds a table holding a text box and a regex validator, and the Load
 * handler fills the box from the stored settings when the control is being initialized. On
 * postback the validator runs, so the PluginSettings getter can use ValidateSettings to decide
 * whether to write the typed address back into the settings. The child controls must exist before
 * any validation, which is why Load calls EnsureChildControls first.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

using PellaLor.Common;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;



namespace PellaLor.Common.Policy.PolicyAction.Forward
{
	/// <summary>
	/// Administrationinterface for the plugin: ForwardEmailPolicyAction
	/// </summary>
	public sealed class ForwardEmailPolicyActionAdministration : PolicyActionAdministration
	{
		/// <summary>
		/// Caps the number of characters the forward address box accepts.
		/// </summary>
		private const int TEXTBOX_MAX_LENGTH = 300;

		/// <summary>
		/// Default constructor
		/// </summary>
		public ForwardEmailPolicyActionAdministration() { }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="settings"></param>
		public ForwardEmailPolicyActionAdministration(ISettings settings) : base(settings) { }

		/// <see cref="PellaLor.Common.Plugin.v1.Client.Web.Controls.BasePluginAdministration"/>
		protected override ISettings CreateDefaultSettings()
		{
			return new ForwardEmailPolicyActionSettings();
		}

		/// <see cref="BasePluginAdministration.PluginSettings"/>
		public override ISettings PluginSettings
		{
			get
			{
				ForwardEmailPolicyActionSettings settings = (base.PluginSettings as ForwardEmailPolicyActionSettings);

				string emailAddress;
				// When validation fails, the stored recipients are returned unchanged.
				if (this.ValidateSettings(out emailAddress))
				{
					// Replaces the whole recipient list with a single entry, so any extra
					// recipients already in the settings are dropped.
					settings.Receipients = new string[] { emailAddress };
				}

				return settings;
			}
			set
			{
				base.PluginSettings = value;
			}
		}

		/// <see cref="BasePluginAdministration.SetControlAdministrationStatusCallback"/>
		protected override void SetControlAdministrationStatusCallback(bool administrationAllowed)
		{
		}



		#region Descriptive
		/// <summary>
		/// Short description about this plugin: Policy action that forwards the email to an other email account.
		/// </summary>
		public override string ModuleDescription
		{
			get
			{
				return ForwardEmailTextResource.GetText(this.LanguageID, 1);
			}
		}

		/// <summary>
		/// Returns the full name of the plugin: Forward to email.
		/// </summary>
		public override string ModuleFullName
		{
			get
			{
				return ForwardEmailTextResource.GetText(this.LanguageID, 0);
			}
		}

		/// <summary>
		/// The short name of the plugin: Forward to email.
		/// </summary>
		public override string ModuleShortName
		{
			get
			{
				return this.ModuleFullName;
			}
		}
		#endregion



		#region Validating

		/// <see cref="BasePluginAdministration.ValidateSettings()"/>
		public override bool ValidateSettings()
		{
			string emailAddress;
			return this.ValidateSettings(out emailAddress);
		}

		/// <summary>
		/// Gets its result from the posted text box and the validator's state, so it is only
		/// meaningful after Load has run Validate on postback.
		/// </summary>
		private bool ValidateSettings(out string emailAddress)
		{
			bool validateSettings = true;

			emailAddress = _txtForwardEmailAddress.Text.Trim();
			// An ASP.NET RegularExpressionValidator passes empty input, so emptiness is checked
			// separately, and text equal to the watermark prompt also counts as no entry.
			if (_validatorForwardEmailAddress.IsValid == false ||
				emailAddress.Length == 0 ||
				emailAddress == _txtForwardEmailAddress.WaterMarkText)
			{
				// The address is nulled on failure so a caller cannot store a rejected value.
				emailAddress = null;
				validateSettings = false;
			}

			return validateSettings;
		}

		#endregion



		#region Web controls

		private ExTextBox _txtForwardEmailAddress;
		private RegularExpressionValidator _validatorForwardEmailAddress;

		/// <see cref="BasePluginAdministration.InitializeComponent"/>
		protected override void InitializeComponent()
		{
			base.InitializeComponent();

			this.Load += new EventHandler(this.ForwardEmailPolicyActionAdministration_Load);
		}

		/// <see cref="BasePluginAdministration.CreateChildControls"/>
		protected override void CreateChildControls()
		{
			_txtForwardEmailAddress = new ExTextBox();
			_txtForwardEmailAddress.ID = "_txtForwardEmailAddress";
			_txtForwardEmailAddress.WaterMarkText = ForwardEmailTextResource.GetText(this.LanguageID, 3);
			_txtForwardEmailAddress.Width = new Unit("250");
			_txtForwardEmailAddress.MaxLength = TEXTBOX_MAX_LENGTH;
			_txtForwardEmailAddress.Text = String.Empty;

			_validatorForwardEmailAddress = new RegularExpressionValidator();
			_validatorForwardEmailAddress.ID = "_validatorForwardEmailAddress";
			_validatorForwardEmailAddress.ControlToValidate = _txtForwardEmailAddress.ID;
			_validatorForwardEmailAddress.ErrorMessage = "<br/>" + ForwardEmailTextResource.GetText(this.LanguageID, 4);
			_validatorForwardEmailAddress.ValidationExpression = @"^([a-zA-Z0-9_]+(?:[a-zA-Z0-9-._=+]*[a-zA-Z0-9_=+])?)@([a-zA-Z0-9_]+(?:[a-zA-Z0-9-._]*[a-zA-Z0-9])?)\.([a-zA-Z0-9_]+[a-zA-Z0-9-._]*[a-zA-Z0-9])$";
			_validatorForwardEmailAddress.Display = ValidatorDisplay.Dynamic;

			this.Controls.Add(new LiteralControl(@"<table cellpadding=""2"" cellspacing=""2"" style=""border-width:0px;width:100%;"">" +
			                                     @"<tr><td colspan=""2"">"));
			// The resource text is used as a format string that receives three markup fragments as
			// arguments 0 to 2.
			this.Controls.Add(new LiteralControl(String.Format(ForwardEmailTextResource.GetText(this.LanguageID, 2), "<b>", "</b><br/>", "<br/><br/>") + "<br/><br/>"));
			this.Controls.Add(new LiteralControl(@"</td></tr><tr><td style=""vertical-align:top;"">" + 
			                                     ForwardEmailTextResource.GetText(this.LanguageID, 5) + 
			                                     @"</td><td style=""vertical-align:top;"">"));
			this.Controls.Add(_txtForwardEmailAddress);
			this.Controls.Add(_validatorForwardEmailAddress);
			this.Controls.Add(new LiteralControl("</td></tr></table>"));

			// The base call comes after this control's own children have been added.
			base.CreateChildControls();
		}

		private void ForwardEmailPolicyActionAdministration_Load(object sender, EventArgs e)
		{
			this.EnsureChildControls();

			// Only when the control is being initialized is the box reset from the settings;
			// otherwise the posted value is kept.
			if (this.InitializePluginControl)
			{
				_txtForwardEmailAddress.Text = String.Empty;

				if (base.PluginSettings != null)
				{
					ForwardEmailPolicyActionSettings settings = (base.PluginSettings as ForwardEmailPolicyActionSettings);
					// Only the first recipient is shown, and an empty recipient array leaves the
					// box empty.
					_txtForwardEmailAddress.Text = (settings.Receipients.Length > 0 ? settings.Receipients[0] : String.Empty);
				}
			}

			// Running the validator here sets IsValid before the PluginSettings getter or
			// ValidateSettings reads it.
			if (this.Page.IsPostBack)
			{
				_validatorForwardEmailAddress.Validate();
			}
		}

		#endregion
	}
}
