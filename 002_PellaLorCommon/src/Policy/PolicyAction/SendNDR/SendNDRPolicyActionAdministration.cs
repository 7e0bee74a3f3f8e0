/*
 * Renders and reads the admin form for a policy action that sends a non-delivery report with a
 * custom message. CreateChildControls builds a table with one multi-line text box;
 * OnInitializePluginControl loads the stored message into it. The PluginSettings getter copies the
 * typed text into the settings only when the box is not empty, and ValidateSettings passes under
 * that same single condition.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

using PellaLor.Common.Web.Controls;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;



namespace PellaLor.Common.Policy.PolicyAction.SendNDR
{
	/// <summary>
	/// Administrationinterface for the plugin: SendNDRPolicyAction
	/// </summary>
	public sealed class SendNDRPolicyActionAdministration : PolicyActionAdministration
	{
		/// <summary>
		/// Fixed pixel size of the message box: 250 wide and 150 high.
		/// </summary>
		private const int DEFAULT_TEXTBOX_WIDTH_IN_PIXELS = 250;
		private const int DEFAULT_TEXTBOX_HEIGHT_IN_PIXELS = 150;



		/// <summary>
		/// Default constructor
		/// </summary>
		public SendNDRPolicyActionAdministration() : base() { }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="settings"></param>
		public SendNDRPolicyActionAdministration(ISettings settings) : base(settings) { }


		/// <see cref="PellaLor.Common.Plugin.v1.Client.Web.Controls.BasePluginAdministration.SetControlAdministrationStatusCallback"/> 
		protected override void SetControlAdministrationStatusCallback(bool administrationAllowed)
		{
		}


		/// <see cref="BasePluginAdministration"/>
		protected override ISettings CreateDefaultSettings()
		{
			return new SendNDRPolicyActionSettings();
		}

		/// <see cref="BasePluginAdministration.PluginSettings"/>
		public override ISettings PluginSettings
		{
			get
			{
				// The stored settings object is changed in place and returned.
				SendNDRPolicyActionSettings settings = (base.PluginSettings as SendNDRPolicyActionSettings);

				String errorMessage;
				// An empty box leaves the previously stored message unchanged.
				if (this.ValidateSettings(out errorMessage))
				{
					settings.ErrorMessage = errorMessage;
				}
				return settings;
			}
			set
			{
				base.PluginSettings = value;
			}
		}

		#region Descriptive
		/// <summary>
		/// Short description about this plugin: Policy action that sends an NDR.
		/// </summary>
		public override String ModuleDescription
		{
			get
			{
				return SendNDRPolicyActionTextResource.GetText(this.LanguageID, 1);
			}
		}

		/// <summary>
		/// Returns the full name of the plugin: Send NDR.
		/// </summary>
		public override String ModuleFullName
		{
			get
			{
				return SendNDRPolicyActionTextResource.GetText(this.LanguageID, 0);
			}
		}

		/// <summary>
		/// The short name of the plugin: Send NDR.
		/// </summary>
		public override String ModuleShortName
		{
			get
			{
				return this.ModuleFullName;
			}
		}
		#endregion



		#region Web Controls

		private ExTextBox _txtErrorMessage;

		/// <see cref="BasePluginAdministration.CreateChildControls"/>
		protected override void CreateChildControls()
		{
			_txtErrorMessage = new ExTextBox();
			_txtErrorMessage.ID = "_txtErrorMessage";
			// Multi-line mode lets the message span several lines.
			_txtErrorMessage.TextMode = TextBoxMode.MultiLine;
			_txtErrorMessage.Width = Unit.Pixel(DEFAULT_TEXTBOX_WIDTH_IN_PIXELS);
			_txtErrorMessage.Height = Unit.Pixel(DEFAULT_TEXTBOX_HEIGHT_IN_PIXELS);

			this.Controls.Add(new LiteralControl(@"<table cellspacing=""2"" cellpadding=""2"" style=""width:100%;border-width:0px;"">" +
			                                     @"<tr><td colspan=""2"">"));
			this.Controls.Add(new LiteralControl(SendNDRPolicyActionTextResource.GetText(this.LanguageID, 2) + "<br/><br/>" +
			                                     "</td></tr>"));
			this.Controls.Add(new LiteralControl(@"<tr><td style=""vertical-align:top;white-space:nowrap;"">" +
			                                     SendNDRPolicyActionTextResource.GetText(this.LanguageID, 3) + ":" +
			                                     @"</td><td style=""vertical-align:top;"">"));

			this.Controls.Add(_txtErrorMessage);

			this.Controls.Add(new LiteralControl("</td></tr></table>"));

			// The base call comes after this control's own children have been added.
			base.CreateChildControls();
		}

		/// <see cref="BasePluginAdministration.OnInitializePluginControl"/>
		protected override void OnInitializePluginControl()
		{
			// The box is cleared first so that, without stored settings, it shows nothing rather
			// than an earlier value.
			_txtErrorMessage.Text = String.Empty;

			SendNDRPolicyActionSettings settings = (base.PluginSettings as SendNDRPolicyActionSettings);

			if (settings != null)
			{
				_txtErrorMessage.Text = settings.ErrorMessage;
			}
		}
		#endregion



		#region Validating

		/// <see cref="BasePluginAdministration.ValidateSettings()"/>
		public override Boolean ValidateSettings()
		{
			String errorMessage;
			return this.ValidateSettings(out errorMessage);
		}

		private Boolean ValidateSettings(out String errorMessage)
		{
			// Emptiness is decided by the box's own IsEmpty property rather than by the text's
			// length.
			if (_txtErrorMessage.IsEmpty)
			{
				errorMessage = null;
				return false;
			}

			// The text is kept exactly as typed, without trimming.
			errorMessage = _txtErrorMessage.Text;
			return true;
		}

		#endregion
	}
}
