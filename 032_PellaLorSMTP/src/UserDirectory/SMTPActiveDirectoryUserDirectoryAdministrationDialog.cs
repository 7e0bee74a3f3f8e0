/*
 * Web administration control for the Active Directory user directory plugin, sized 500×400 pixels.
 * Assigning PluginSettings stores the settings in ViewState, passes them to the base class and
 * sets a data-binding flag. OnPreRender then calls BindData only when that flag is set. Reading
 * PluginSettings prefers the ViewState copy and falls back to the base value. The module names
 * come from the user directory text resource for the current language.
 */
using System;
using System.Web.UI.WebControls;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls;
using PellaLor.SMTP.UserDirectory.Resources.Text;
using UserDirectoryTextResource=PellaLor.SMTP.UserDirectory.Resources.Text.UserDirectoryTextResource;

namespace PellaLor.SMTP.UserDirectory
{
	public sealed class SMTPActiveDirectoryUserDirectoryAdministrationDialog : PellaLor.Common.Plugin.v1.Client.Web.Controls.BasePluginAdministration<PellaLor.Common.Plugin.v1.ISettings>
	{
		private const int DEFAULT_WIDTH_IN_PIXELS=500;

		private const int DEFAULT_HEIGHT_IN_PIXELS=400;

		/// <summary>
		/// Only the PluginSettings setter sets this. As a plain field it is not kept in ViewState,
		/// so it is true only on the request where settings were assigned.
		/// </summary>
		private bool _doDataBind;

		private System.Web.UI.WebControls.CheckBox _chkLookupTrustedDomains;

		private System.Web.UI.WebControls.CheckBox _chkAutoConnectToActiveDirectoryServer;

		private PellaLor.Common.Web.Controls.ExTextBox _txtServer;

		private PellaLor.Common.Web.Controls.ExTextBox _txtUsername;

		private PellaLor.Common.Web.Controls.ExTextBox _txtPassword;

		private PellaLor.Common.Web.Controls.ExTextBox _txtDomain;

		private PellaLor.Common.Web.Controls.ExImageButton _btnSaveChanges;

		private PellaLor.Common.Web.Controls.ExImageButton _btnCancelChanges;

		private System.Web.UI.Control _pnlConfiguration;

		private System.Web.UI.Control _pnlHelp;

		private PellaLor.Common.Web.Controls.TabCtrl _tabCtrl;

		/// <summary>
		/// Localized labels for this dialog's fields. Each TextID constant indexes TEXT, which also
		/// supplies the English fallback passed to the shared text resource.
		/// </summary>
		private sealed class ActiveDirectoryAdministrationDialogTextResource : PellaLor.SMTP.Resources.Text.ISMTPTextSection
		{
			private const string TEXT_SECTION="SMTPActiveDirectoryAdministrationDialog";

			private static readonly string[] TEXT={
				"Active Directory Configuration",
				"Lookup trusted domains",
				"Auto-connect to Active Directory server",
				"Server address",
				"Username",
				"Password",
				"Domain"};

			internal const int TextIDActiveDirectoryConfiguration=0;

			internal const int TextIDLookupTrustedDomains=1;

			internal const int TextIDAutoConnectToActiveDirectoryServer=2;

			internal const int TextIDServerAddress=3;

			internal const int TextIDUsername=4;

			internal const int TextIDPassword=5;

			internal const int TextIDDomain=6;

			private ActiveDirectoryAdministrationDialogTextResource()
			{
			}

			internal static string GetText(int languageID, int textID)
			{
				string text=PellaLor.Common.Resources.Text.TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
				return text;
			}
		}

		public SMTPActiveDirectoryUserDirectoryAdministrationDialog()
		{
			this.Width=Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
			this.Height=Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
		}

		private bool DoDataBind
		{
			get
			{
				return _doDataBind;
			}
			set
			{
				_doDataBind=value;
			}
		}

		public override PellaLor.Common.Plugin.v1.ISettings PluginSettings
		{
			get
			{
				// The as cast gives null when nothing is stored or the stored object is not
				// ISettings, and the base value is used in that case.
				PellaLor.Common.Plugin.v1.ISettings settings=ViewState["Settings"] as PellaLor.Common.Plugin.v1.ISettings;
				if(settings != null)
				{
					return settings;
				}
				return base.PluginSettings;
			}
			set
			{
				// Stored in ViewState first, so the getter on a later postback returns the same
				// settings.
				ViewState["Settings"]=value;
				base.PluginSettings=value;
				DoDataBind=true;
			}
		}

		private void BindData()
		{
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			// Runs after the base pre-render work, and only on a request where settings were
			// assigned.
			if(DoDataBind)
			{
				BindData();
			}
		}

		protected override PellaLor.Common.Plugin.v1.ISettings CreateDefaultSettings()
		{
			// Supplies an ActiveDirectorySettings instance as this plugin's default settings.
			return new SMTPActiveDirectoryUserDirectory.ActiveDirectorySettings();
		}

		protected override void SetControlAdministrationStatusCallback(bool administrationAllowed)
		{
		}

		public override string ModuleDescription
		{
			get
			{
				return PellaLor.SMTP.UserDirectory.Resources.Text.UserDirectoryTextResource.GetText(LanguageID, PellaLor.SMTP.UserDirectory.Resources.Text.UserDirectoryTextResource.TextIDActiveDirectoryModuleDescription);
			}
		}

		public override string ModuleFullName
		{
			get
			{
				return PellaLor.SMTP.UserDirectory.Resources.Text.UserDirectoryTextResource.GetText(LanguageID, PellaLor.SMTP.UserDirectory.Resources.Text.UserDirectoryTextResource.TextIDActiveDirectoryModuleFullName);
			}
		}

		public override string ModuleShortName
		{
			get
			{
				// There is no separate short name, so the full localized name is reused.
				return ModuleFullName;
			}
		}

		public override bool ValidateSettings()
		{
			// Every settings object is accepted as valid.
			return true;
		}
	}
}
