using System;
using System.Web.UI.WebControls;
using System.Web.UI;
using PellaLor.Common;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Administration.Client;
using PellaLor.Common.Web.Administration.Client; // (the factory of the interaction)
using PellaLor.Enterprise;

namespace PellaLor.Enterprise.Administration.Controls.ModalDialog
{
	/// <summary>
	/// ModalDialogConfigureFilterUserSettings is a special dialog box built for Enterprise Administration only. This component
	/// is used to let the administrator configure the user settings for a specified filter.
	/// </summary>
	/// <remarks>
	/// <para>The component is inherited from <see cref="Common.Web.Controls.SecureModalDialog"/> in order to support
	/// storage of viewstate across postbacks.</para>
	/// <para>The <see cref="UniqueUserID"/> and <see cref="FilterModuleGUID"/>
	/// properties should be assigned before calling the <see cref="Common.Web.Controls.ModalDialog.Show"/> method.</para>
	/// </remarks>
	public sealed class ModalDialogConfigureFilterUserSettings : SecureModalDialog
	{
		/// <summary>
		/// The return value when changes are saved on the modal dialog. This is an arbitrary value based on the
		/// architecture of the ModalDialog.
		/// </summary>
		internal const string MODALDIALOG_RESULT_SAVE = "SAVE";

		/// <summary>
		/// The return value when the "revert to default" button is pressed.
		/// </summary>
		internal const string MODALDIALOG_REVERT_TO_DEFAULT = "DEFAULT";

		// the width and height of the modal dialog. These may be changed if the admin control requires more space than what it gets with
		// the default values
		private const int WIDTH_IN_PIXELS = 800;
		private const int HEIGHT_IN_PIXELS = 600;

		private LiteralControl _errorMessage;
		private ExImageButton _btnSaveChanges;
		private ExImageButton _btnCancel;
		private ExImageButton _btnRevertToDefault;
		private UserSettingsDynamicControlsPlaceHolder _plcAdminControl;
		private Literal _lblFilterName;

		/// <summary>
		/// Initializes a new instance of the ModalDialogConfigureFilterUserSettings class.
		/// </summary>
		public ModalDialogConfigureFilterUserSettings()
		{
			Width = Unit.Pixel(ModalDialogConfigureFilterUserSettings.WIDTH_IN_PIXELS);
			Height = Unit.Pixel(ModalDialogConfigureFilterUserSettings.HEIGHT_IN_PIXELS);
		}

		/// <summary>
		/// Gets or sets the unique user id for the mailbox for which the user settings are being modified.
		/// </summary>
		public Guid UniqueUserID
		{
			get
			{
				// Stored as a byte array in view state; a missing entry reads back as Guid.Empty,
				// which BuildPage treats as "not assigned" and builds nothing.
				byte[] uniqueID = ViewState["UniqueUserID"] as byte[];
				if (uniqueID == null)
				{
					return Guid.Empty;
				}
				return new Guid(uniqueID);
			}
			set
			{
				ViewState["UniqueUserID"] = value.ToByteArray();
			}
		}

		/// <summary>
		/// Gets or sets the filter module GUID for which the user settings are being modified.
		/// </summary>
		public Guid FilterModuleGUID
		{
			get
			{
				// Same convention as UniqueUserID: no entry means Guid.Empty, and BuildPage then
				// skips building the dialog.
				byte[] moduleGUID = ViewState["FilterModuleGUID"] as byte[];
				if (moduleGUID == null)
				{
					return Guid.Empty;
				}
				return new Guid(moduleGUID);
			}
			set
			{
				ViewState["FilterModuleGUID"] = value.ToByteArray();
			}
		}

		private IMailFilterUserSettings FilterSettings
		{
			get
			{
				// Lazily loads the settings from the server on first read and caches them in view
				// state, so later postbacks reuse the cached copy until it is set to null.
				IMailFilterUserSettings settings = ViewState["FilterSettings"] as IMailFilterUserSettings;

				if (settings == null)
				{
					settings = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.GetFilterUserSettings(this.UniqueUserID, this.FilterModuleGUID);
					// A null result is not cached, so every read retries the server call until
					// settings exist.
					if (settings != null)
					{
						this.FilterSettings = settings;
					}
				}

				return settings;
			}
			set
			{
				ViewState["FilterSettings"] = value;
			}
		}

		/// <summary>
		/// Renders the controls related to this modal dialog. See <see cref="SecureModalDialog.BuildPage"/> for more details
		/// </summary>
		protected override void BuildPage()
		{
			if (FilterModuleGUID == Guid.Empty || UniqueUserID == Guid.Empty)
			{
				return;
			}

			// On a fresh open, clear any cached settings so the dialog shows the current server
			// values rather than those left from an earlier mailbox or filter.
			if (InitializeDialog)
			{
				FilterSettings = null;
			}

			_errorMessage = new LiteralControl(string.Empty);
			Title = CommonPhrases.GetText(LanguageID, 193);
			DoPostBackOnClose = false;

			#region Dynamic Controls

			// Add the administration control based on the selected filter
			this._plcAdminControl = new ModalDialogConfigureFilterUserSettings.UserSettingsDynamicControlsPlaceHolder(this);
			this._plcAdminControl.ID = "_plcAdminControl";
			// The section ID is the filter GUID string; CreateDynamicControls parses it back with
			// new Guid, so it must stay a GUID string.
			this._plcAdminControl.CurrentControlSectionID = this.FilterModuleGUID.ToString();

			#endregion

			#region Footer Buttons

			// Add the save button
			this._btnSaveChanges = new ExImageButton();
			this._btnSaveChanges.ID = "_btnSaveChanges";
			this._btnSaveChanges.Text = CommonPhrases.GetText(LanguageID, CommonPhrases.Save);
			this._btnSaveChanges.Click += new EventHandler(btnSaveChanges_Click);

			// Add the cancel button
			this._btnCancel = new ExImageButton();
			this._btnCancel.ID = "_btnCancel";
			this._btnCancel.Text = CommonPhrases.GetText(LanguageID, CommonPhrases.Cancel);
			this._btnCancel.Click += new EventHandler(btnCancel_Click);

			// Add the revert to default button
			this._btnRevertToDefault = new ExImageButton();
			this._btnRevertToDefault.ID = "_btnRevertToDefault";
			this._btnRevertToDefault.Text = CommonPhrases.GetText(LanguageID, 194);
			this._btnRevertToDefault.Click += new EventHandler(btnRevertToDefault_Click);

			#endregion

			// Render the filter name
			this._lblFilterName = new Literal();
			this._lblFilterName.ID = "_lblFilterName";

			// Render the header
			Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\"><tr><td class=\"WorkSpaceHeaderTxt\" style=\"padding:4px;\">"));
			Controls.Add(_lblFilterName);
			Controls.Add(new LiteralControl("</td></tr><tr><td><table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\">"));
			// The error literal writes a whole table row, so it must sit between the inner table
			// tag and the first row.
			Controls.Add(_errorMessage);
			Controls.Add(new LiteralControl("<tr><td style=\"width:100%;\">"));
			Controls.Add(this._plcAdminControl);
			Controls.Add(new LiteralControl("</td></tr>"));
			Controls.Add(new LiteralControl("</table></td></tr>"));

			// Add the buttons to the footer in the RightBottomCell and LeftBottomCell
			this.LeftBottomCell.Controls.Add(this._btnRevertToDefault);
			this.RightBottomCell.Controls.Add(this._btnSaveChanges);
			this.RightBottomCell.Controls.Add(new LiteralControl("&nbsp;"));	// Padding the buttons
			this.RightBottomCell.Controls.Add(this._btnCancel);

			// Closes the outer table opened in the header literal; the footer cells added above
			// are separate containers.
			Controls.Add(new LiteralControl("</table>"));

			// Apply the correct security settings
			SetPageAdministrationState();
		}

		private void btnRevertToDefault_Click(object sender, EventArgs e)
		{
			// Builds the child controls first so the dialog state is in place before the stored
			// settings are deleted.
			EnsureChildControls();
			ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.DeleteFilterUserSettings(this.UniqueUserID, this.FilterModuleGUID);
			Close();
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void btnSaveChanges_Click(object sender, EventArgs e)
		{
			// EnsureChildControls must run before AdminControl is read, or the dynamic admin
			// control would not exist yet on this postback.
			EnsureChildControls();
			// validate the settings
			if (this._plcAdminControl.AdminControl != null && this._plcAdminControl.AdminControl.ValidateSettings())
			{
				// save the filter settings
				ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.SetFilterUserSettings(this.UniqueUserID, this.FilterModuleGUID, this._plcAdminControl.AdminControl.PluginSettings as IMailFilterUserSettings);
				Close();
			}
		}

		private bool GetFilterUserSettingsAdministration(Guid filterModuleGUID, Common.Plugin.v1.ISettings filterSettings, out MailFilterUserSettingsAdministration adminCtrl)
		{
			bool result = false;
			adminCtrl = null;
			try
			{
				// The assignment inside the condition keeps the helper's result; if it throws,
				// result stays false and the message is shown in the dialog instead.
				if (result = Plugin.PluginAdministrationHelper.GetFilterUserSettingsAdministration(filterModuleGUID, filterSettings, out adminCtrl))
				{
					adminCtrl.MailDirection = MailDirectionEnum.Inbound;
					adminCtrl.LanguageID = LanguageID;
					adminCtrl.SecurityType = SecurityType;
					adminCtrl.ServerInteraction.RemotingHandle = (IPluginRemoting)ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current;
					adminCtrl.UniqueUserID = UniqueUserID;
					adminCtrl.ModuleGUID = filterModuleGUID;
					adminCtrl.ID = ASPNetHelper.NormalizeControlID(filterModuleGUID.ToString());
					// The dialog takes on the plugin control's size, replacing the 800x600 default
					// set in the constructor.
					this.Width = adminCtrl.Width;
					this.Height = adminCtrl.Height;
					this._lblFilterName.Text = adminCtrl.ModuleFullName;
				}
			}
			catch (Exception ex)
			{
				SetErrorMessage(ex);
			}

			return result;
		}

		public override void Close(string result)
		{
			// Clears the cached settings and both identifiers so that the next open starts empty
			// and BuildPage does nothing until new IDs are assigned.
			FilterSettings = null;
			ViewState["UniqueUserID"] = null;
			ViewState["FilterModuleGUID"] = null;
			Controls.Clear();

			base.Close(result);
		}

		private void SetErrorMessage(Exception ex)
		{
			SetErrorMessage(ex.Message);
		}

		private void SetErrorMessage(string message)
		{
			_errorMessage.Text = string.Format("<tr><td><font color=\"red\">{0}</font><br/></td></tr>", message);
		}

		/// <summary>
		/// Applies security settings to the page. See <see cref="SetPageAdministrationState(bool)"/> for more details.
		/// </summary>
		/// <param name="adminAllowed">Indicates if the request is administration allowed or not.</param>
		protected override void SetPageAdministrationState(bool adminAllowed)
		{
			// A mailbox owner may save or revert their own settings even when administration is
			// not allowed.
			bool isMailboxOwner = this.UniqueUserID.Equals(EnterpriseSecurityManager.GetUserUniqueID());

			base.SetPageAdministrationState(adminAllowed);

			// Apply the security type to the admin control
			if (this._plcAdminControl.AdminControl != null)
			{
				this._plcAdminControl.AdminControl.SecurityType = this.SecurityType;
				this._plcAdminControl.AdminControl.IsMailboxOwner = isMailboxOwner;
			}

			// Security for the buttons
			if (this._btnSaveChanges != null)
			{
				this._btnSaveChanges.Enabled = adminAllowed || isMailboxOwner;
			}

			if (this._btnRevertToDefault != null)
			{
				this._btnRevertToDefault.Enabled = adminAllowed || isMailboxOwner;
			}
		}

		private sealed class UserSettingsDynamicControlsPlaceHolder : DynamicControlsPlaceHolder
		{
			private readonly ModalDialogConfigureFilterUserSettings _parent;
			private MailFilterUserSettingsAdministration _adminCtrl;

			internal UserSettingsDynamicControlsPlaceHolder(ModalDialogConfigureFilterUserSettings parent)
			{
				this._parent = parent;
			}

			protected override void CreateDynamicControls(string controlSectionID, global::PellaLor.Common.Web.Controls.DynamicControlsPlaceHolder.ControlSectionType controlSectionType)
			{
				// A Child section is rebuilt after the settings were already stored, so the cached
				// copy is dropped and read again from the server.
				if (controlSectionType == ControlSectionType.Child)
				{
					// reload settings from db since we know they have already been set
					this._parent.FilterSettings = null;
				}

				if (this._parent.GetFilterUserSettingsAdministration(new Guid(controlSectionID), this._parent.FilterSettings, out this._adminCtrl))
				{
					// Only the current section on a freshly opened dialog asks the plugin to load
					// its initial values; on later postbacks it keeps its posted state.
					this._adminCtrl.InitializePluginControl = (controlSectionID == this.CurrentControlSectionID) && this._parent.InitializeDialog;
					this.Controls.Add(this._adminCtrl);
				}
			}

			internal MailFilterUserSettingsAdministration AdminControl
			{
				get
				{
					// Makes sure CreateDynamicControls has run; otherwise _adminCtrl would still
					// be null.
					this.EnsureChildControls();
					return this._adminCtrl;
				}
			}
		}
	}
}
