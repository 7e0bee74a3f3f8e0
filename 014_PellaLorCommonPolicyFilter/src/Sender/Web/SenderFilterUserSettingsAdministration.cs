/*
 * Provides the per-user settings panel for the sender filter. It hands all UI work to
 * SenderFilterCommonAdministrationCtrl, passing itself as host along with the settings type and
 * the four user list property names. Settings, initialization and administration rights all reach
 * the common control through EnsureChildControls, so the control exists before any call is made on
 * it.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Design;
using System.Web.UI.WebControls;

using PellaLor.Common.Resources;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Web.Controls;

namespace PellaLor.Common.Policy.Filter.Sender.Web
{
	using ObjectCollection = System.Collections.ObjectModel.Collection<object>;

	public sealed class SenderFilterUserSettingsAdministration : MailFilterUserSettingsAdministration, ISenderFilterCommonAdministrationHost
	{
		private SenderFilterCommonAdministrationCtrl<ISettings> _ctrlCommon;

		public SenderFilterUserSettingsAdministration()
			: base()
		{ }

		public SenderFilterUserSettingsAdministration(ISettings settings)
			: base(settings)
		{ }

		// Description for the About tab administration control
		#region - ISenderFilterCommonAdministrationHost interface implementation
		public string AboutDescriptionText
		{
			get
			{
				// Resource text 23 is a format string; base.ModuleFullName, the base class's
				// implementation rather than the override below, fills its {0} placeholder.
				return String.Format(
					SenderFilterTextResource.GetText(base.LanguageID, 23), base.ModuleFullName);
			}
		}
		#endregion

		#region - Public Properties -
		public override string ModuleShortName
		{
			get
			{
				return base.ModuleFullName;
			}
		}

		public override string ModuleFullName
		{
			get
			{
				return SenderFilterTextResource.GetText(base.LanguageID, 0);
			}
		}

		public override string ModuleDescription
		{
			get
			{
				return SenderFilterTextResource.GetText(base.LanguageID, 1);
			}
		}

		/// <summary>
		/// Lets the common control always see a settings object, falling back to fresh default user
		/// settings when the base class holds none.
		/// </summary>
		public ISettings CommonAdministrationPluginSettings
		{
			get
			{
				return base.PluginSettings ?? CreateDefaultSettings();
			}
		}

		/// <summary>
		/// Reading returns the common control's view of the settings rather than the stored object,
		/// while writing stores the value on the base class.
		/// </summary>
		public override ISettings PluginSettings
		{
			get
			{
				EnsureChildControls();
				return _ctrlCommon.PluginSettings;
			}

			set { base.PluginSettings = value; }
		}
		#endregion

		protected override ISettings CreateDefaultSettings()
		{
			return new SenderFilterUserSettings();
		}

		#region - Controls -
		// This control
		protected override void CreateChildControls()
		{
			// Unlike the other panels, the base class's child controls are created before this
			// panel's own control here.
			base.CreateChildControls();

			Height = Unit.Pixel(PLUGIN_HEIGHT_IN_PIXELS);

			// The four strings name the SenderFilterUserSettings properties that the common
			// control edits as the white and black lists of emails and domains.
			_ctrlCommon = new SenderFilterCommonAdministrationCtrl<ISettings>(
				this,
				typeof(SenderFilterUserSettings),
				"UserWhiteListEmails",
				"UserWhiteListDomains",
				"UserBlackListEmails",
				"UserBlackListDomains"
				);
			_ctrlCommon.ID = "_ctrlCommon";
			Controls.Add(_ctrlCommon);
		}
		#endregion

		// To avoid System.Reflection.TargetInvocationException exception
		protected override void InitializeComponent()
		{
			EnsureChildControls();
		}

		protected override void OnInitializePluginControl()
		{
			EnsureChildControls();
			_ctrlCommon.OnInitializePluginControl();
		}

		public override bool ValidateSettings()
		{
			return true;
		}

		/// <summary>
		/// The mailbox owner may always edit, even when administration is otherwise not allowed.
		/// </summary>
		protected override void SetControlAdministrationStatusCallback(bool administrationAllowed)
		{
			EnsureChildControls();
			_ctrlCommon.SetControlAdministration(administrationAllowed || IsMailboxOwner);
		}

		#region - ISenderFilterCommonAdministrationHost interface implementation
		/// <summary>
		/// Implemented explicitly so the host interface can both read and set the base class's
		/// language ID.
		/// </summary>
		int ISenderFilterCommonAdministrationHost.LanguageID
		{
			set
			{
				base.LanguageID = value;
			}

			get
			{
				return base.LanguageID;
			}
		}
		#endregion

		#region - Constants -
		private const int PLUGIN_HEIGHT_IN_PIXELS = 580;
		#endregion
	}
}
