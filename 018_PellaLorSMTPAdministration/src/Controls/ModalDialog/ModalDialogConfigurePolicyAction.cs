using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls;
using PellaLor.SMTP.Administration.Controls.Plugin;
using PellaLor.SMTP.Resources.Text;


namespace PellaLor.SMTP.Administration.Controls.ModalDialog
{
	/// <summary>
	/// This class is responsible for configurig a policy action.
	/// </summary>
	public sealed class ModalDialogConfigurePolicyAction : SecureModalDialog, ISMTPTextSection
	{
		private const int DEFAULT_WIDTH_IN_PIXELS = 600;
		private const int DEFAULT_HEIGHT_IN_PIXELS = 500;
		/// <summary>
		/// Text section in text id file
		/// </summary>
		private const string TEXT_SECTION = "SMTPModalDialogConfigurePolicyAction";
		/// <summary>
		/// Text struct containing the text for the control.
		/// </summary>
		private static readonly string[] TEXT = 
		{ 
			"Configure Policy Action", 
			"Accept action", 
			"Block action" 
		};

		private ISettings _policyActionSettings;
		private LiteralControl _errorMessage;
		private ExImageButton _btnSaveChanges;
		private ExImageButton _btnCancel;
		private ExImageButton _btnDelete;
		private PolicyActionDynamicControlsPlaceHolder _plcAdminControl;
		private Literal _lblPolicyActionName;

		/// <summary>
		/// Constructor
		/// </summary>
		public ModalDialogConfigurePolicyAction()
		{
			this.Width = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
			this.Height = Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
		}

		/// <summary>
		/// Used to indicate that a new instance should be created.
		/// </summary>
		public bool CreateNew
		{
			get
			{
				// The value is taken from view state first and from the secure query string only
				// on the first read; that first read copies it into view state so later postbacks
				// do not depend on the query string.
				object o = ViewState["createNew"];
				if (o != null)
				{
					return Convert.ToBoolean(o);
				}
				else
				{
					o = SecureQueryString["createNew"];
					
					if (o != null)
					{
						this.CreateNew = Convert.ToBoolean(o);
						return Convert.ToBoolean(o);
					}
				}
				return false;
			}
			set
			{
				this.ViewState["createNew"] = value;
			}
		}
		/// <summary>
		/// Used to get the policy action range guid
		/// </summary>
		public Guid PolicyActionRangeGuid
		{
			get
			{
				object o = ViewState["PARG"];
				// GUIDs are kept in view state as 16-byte arrays, and the setter writes them the
				// same way.
				if (o != null && o is byte[])
				{
					return new Guid(o as byte[]);
				}
				else
				{
					o = this.SecureQueryString["PARG"];

					if (o != null)
					{
						// The query string value is parsed as a GUID string; a malformed value
						// throws a FormatException.
						Guid temp = new Guid(o as string);
						this.PolicyActionRangeGuid = temp;
						return temp;
					}
				}
				return Guid.Empty;
			}
			set
			{
				this.ViewState["PARG"] = value.ToByteArray();
			}
		}

		/// <summary>
		/// Used to get the policy guid
		/// </summary>
		public Guid PolicyGUID
		{
			get
			{
				object o = ViewState["PolicyGUID"];
				if (o != null && o is byte[])
				{
					return new Guid(o as byte[]);
				}
				else
				{
					o = this.SecureQueryString["PolicyGUID"];

					if (o != null)
					{
						Guid temp = new Guid(o as string);
						this.PolicyGUID = temp;
						return temp;
					}
				}
				return Guid.Empty;
			}
			set
			{
				this.ViewState["PolicyGUID"] = value.ToByteArray();
			}
		}

		/// <summary>
		/// Used to get the policy action guid
		/// </summary>
		public Guid PolicyActionGUID
		{
			get
			{
				object o = ViewState["PolicyActionGUID"];
				if (o != null && o is byte[])
				{
					return new Guid(o as byte[]);
				}
				else
				{
					o = this.SecureQueryString["PolicyActionGUID"];

					if (o != null)
					{
						Guid temp = new Guid(o as string);
						this.PolicyActionGUID = temp;
						return temp;
					}
				}
				return Guid.Empty;
			}
			set
			{
				this.ViewState["PolicyActionGUID"] = value.ToByteArray();
			}
		}

		/// <summary>
		/// Used to indicate the type of the policy action (accept or block)
		/// </summary>
		public PolicyActionTypeEnum PolicyActionType
		{
			get
			{
				object o = ViewState["PolicyActionType"];
				if (o != null)
				{
					// View state holds the enum itself, but the query string carries its byte
					// value, e.g. "1" becomes (PolicyActionTypeEnum)1.
					return (PolicyActionTypeEnum)o;
				}
				else
				{
					o = SecureQueryString["PolicyActionType"];
					
					if (o != null)
					{
						this.PolicyActionType = (PolicyActionTypeEnum)Convert.ToByte(o);
						return (PolicyActionTypeEnum)Convert.ToByte(o);
					}
				}
				// With neither source present the type falls back to 0, the same value that picks
				// the accept title.
				return 0;
			}
			set
			{
				this.ViewState["PolicyActionType"] = value;
			}
		}

		/// <summary>
		/// Used to get plugin settings
		/// </summary>
		private Common.Plugin.v1.ISettings PolicyActionSettings
		{
			get
			{
				// Settings are fetched once per request and then cached; a null result is not
				// cached, so it is fetched again on every read.
				if (this._policyActionSettings == null)
				{
					Common.Plugin.v1.ISettings settings = null;
					// An empty range GUID means a plain policy action, and any other value
					// addresses an advanced policy range; delete and save branch the same way.
					if (this.PolicyActionRangeGuid == Guid.Empty)
					{
						settings = SMTPAdministrationFactory.Current.GetPolicyActionSettings(this.PolicyGUID, this.PolicyActionGUID, this.PolicyActionType);
					}
					else
					{
						settings = SMTPAdministrationFactory.Current.GetAdvancedPolicyActionSettings(this.PolicyGUID, this.PolicyActionGUID, this.PolicyActionRangeGuid, PolicyActionType);
					}
					
					if (settings != null)
					{
						this._policyActionSettings = settings;
					}
				}

				return this._policyActionSettings;
			}
			set
			{
				this._policyActionSettings = value;
			}
		}

		protected override void BuildPage()
		{
			// Without a policy action GUID no controls are built, so the button fields and the
			// placeholder stay null.
			if (this.PolicyActionGUID == Guid.Empty)
			{
				return;
			}

			if (this.InitializeDialog)
			{
				// On a fresh dialog open any cached settings are dropped so they are read again
				// from the server.
				this.PolicyActionSettings = null;
			}

			this._errorMessage = new LiteralControl("");
			// Accept and block are told apart by comparing with zero, so any nonzero type gets the
			// "Block action" title text at index 2.
			int txtID = this.PolicyActionType == 0 ? 1 : 2;
			this.Title = TextResource.GetText(this.LanguageID, TEXT_SECTION, 0, TEXT[0]) + " :: " + TextResource.GetText(this.LanguageID, TEXT_SECTION, txtID, TEXT[txtID]);
			this.DoPostBackOnClose = false;

			this._plcAdminControl = new PolicyActionDynamicControlsPlaceHolder(this);
			this._plcAdminControl.ID = "_plcAdminControl";
			this._plcAdminControl.CurrentControlSectionID = this.PolicyActionGUID.ToString();

			this._btnSaveChanges = new ExImageButton();
			this._btnSaveChanges.ID = "_btnSaveChanges";
			this._btnSaveChanges.Text = CommonPhrases.GetText(this.LanguageID, 0) /* Save change(s) */;
			this._btnSaveChanges.Click += new EventHandler(this.btnSaveChanges_Click);

			this._btnCancel = new ExImageButton();
			this._btnCancel.ID = "_btnCancel";
			this._btnCancel.Text = CommonPhrases.GetText(this.LanguageID, 1) /*"Cancel"*/;
			this._btnCancel.Click += new EventHandler(this.btnCancel_Click);

			// The delete button exists only for actions that already exist, so code that uses it
			// must check for null.
			if (!this.CreateNew)
			{
				this._btnDelete = new ExImageButton();
				this._btnDelete.ID = "_btnDelete";
				this._btnDelete.Text = CommonPhrases.GetText(this.LanguageID, 2) /*"Delete"*/;
				this._btnDelete.Click += new EventHandler(this.btnDelete_Click);
			}

			this._lblPolicyActionName = new Literal();
			this._lblPolicyActionName.ID = "_lblPolicyActionName";

			/* DESIGN */

			this.Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"0\" style=\"width:100%;border-width:0px;\"><tr><td class=\"WorkSpaceHeaderTxt\" style=\"padding:0px 4px\">"));
			this.Controls.Add(this._lblPolicyActionName);
			this.Controls.Add(new LiteralControl("</td></tr><tr><td height=\"9\" style=\"background-image:url('/images/hdot.gif');\"><img height=\"9\" src=\"/images/tdot.gif\" style=\"border-width:0px;\"/></td></tr>"));

			this.Controls.Add(new LiteralControl("<tr><td>"));
			this.Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\">"));

			this.Controls.Add(this._errorMessage);
			
			this.Controls.Add(new LiteralControl("<tr><td>"));
			this.Controls.Add(this._plcAdminControl);
			this.Controls.Add(new LiteralControl("</td></tr>"));

			this.Controls.Add(new LiteralControl("</table></td></tr>"));

			if (!this.CreateNew)
			{
				this.LeftBottomCell.Controls.Add(this._btnDelete);
			}
			this.RightBottomCell.Controls.Add(this._btnSaveChanges);
			this.RightBottomCell.Controls.Add(new LiteralControl("&nbsp;"));
			this.RightBottomCell.Controls.Add(this._btnCancel);

			this.Controls.Add(new LiteralControl("</table>"));

			// Administration state is applied after every control has been created, because it
			// enables or disables the buttons and the plugin.
			this.SetPageAdministrationState();
		}

		/// <summary>
		/// Shows Error message from an exception
		/// </summary>
		/// <param name="ex">Error</param>
		private void SetErrorMessage(Exception ex)
		{
			this.SetErrorMessage(ex.Message);
		}

		/// <summary>
		/// Shows Error message with a message
		/// </summary>
		/// <param name="message">Error message</param>
		private void SetErrorMessage(string message)
		{
			this._errorMessage.Text = "<font color=\"red\">" + message + "</font><br/>";
		}

		/// <summary>
		/// This method is raised as the delete button is pressed. If the policy action to be delete is not a advanced policy action, this method will delete the policy action and close the dialog.
		/// If the policy action is a advanced policy action, then this method will delete the advanced policy action and close the dialog.
		/// </summary>
		private void btnDelete_Click(object sender, EventArgs e)
		{
			if (PolicyActionRangeGuid == Guid.Empty)
			{
				SMTPAdministrationFactory.Current.DeletePolicyAction(this.PolicyGUID, this.PolicyActionGUID, this.PolicyActionType);
			}
			else
			{
				SMTPAdministrationFactory.Current.DeleteAdvancedPolicyAction(this.PolicyGUID, this.PolicyActionGUID, PolicyActionRangeGuid, PolicyActionType);
			}
			CacheManager.ClearPolicyList();
			// The result string takes the form "DELETE:policy:action:type", where type is the byte
			// value of the action type, so the caller can update its list.
			this.Close("DELETE:" + this.PolicyGUID + ":" + PolicyActionGUID + ":" + Convert.ToByte(PolicyActionType));
		}

		/// <summary>
		/// Close modal dialog.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnCancel_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Is executed as the save changes button is press. Should the policy be a existing one, the policy action will be modified. 
		/// If the policy is a "new" ones (CreateNew == true), the a new policy action will be created.
		/// </summary>
		private void btnSaveChanges_Click(object sender, EventArgs e)
		{
			// Child controls must exist before the plugin panel is read, because a click handler
			// inside the modal dialog can run before they have been built.
			this.EnsureChildControls(); // - for some reason .NET doesn't do this automatically in before postback events inside a modaldialog.

			// A failed plugin validation returns without saving and leaves the dialog open, so the
			// plugin can show its own messages.
			if (this._plcAdminControl.AdminControl.ValidateSettings() == false)
			{
				return;
			}

			if (this.PolicyActionRangeGuid == Guid.Empty)
			{
				SMTPAdministrationFactory.Current.SetPolicyActionSettings(this.PolicyGUID, this.PolicyActionGUID, this.PolicyActionType, this._plcAdminControl.AdminControl.PluginSettings);
			}
			else
			{
				SMTPAdministrationFactory.Current.SetAdvancedPolicyActionSettings(this.PolicyGUID, this.PolicyActionGUID, this.PolicyActionRangeGuid, this.PolicyActionType, this._plcAdminControl.AdminControl.PluginSettings);
			}
			
			CacheManager.ClearPolicyList();
			// Only a newly created action reports its identifiers back to the caller; an edit
			// closes without a result.
			if (this.CreateNew)
			{
				this.Close("SAVE:" + this.PolicyGUID + ":" + this.PolicyActionGUID + ":" + Convert.ToByte(PolicyActionType));
			}
			else
			{
				this.Close();
			}
		}

		protected override void SetPageAdministrationState(bool adminAllowed)
		{
			base.SetPageAdministrationState(adminAllowed);

			// Set administration allowed on the following controls.
			if (this._plcAdminControl.AdminControl != null)
			{
				this._plcAdminControl.AdminControl.SecurityType = this.SecurityType;
			}

			if (this._btnSaveChanges != null)
			{
				this._btnSaveChanges.Enabled = adminAllowed;
			}

			if (this._btnDelete != null)
			{
				this._btnDelete.Enabled = adminAllowed;
			}

		}

		/// <summary>
		/// This method generates a policy action administration usercontrol based on a policy action guid.
		/// </summary>
		/// <param name="policyActionGUID">GUID of the policy action.</param>
		/// <param name="policyActionSettings">Plugin settings </param>
		/// <param name="adminCtrl">Reference to the object that's instantiated if the method returns true.</param>
		/// <returns>Returns true if the object has been instatiated successfully and false if not.</returns>
		private bool GetPolicyActionAdministration(Guid policyActionGUID, ISettings policyActionSettings, out CustomPluginAdministration<PellaLor.Common.Plugin.v1.ISettings> adminCtrl)
		{
			bool success = false;
			adminCtrl = null;
			try
			{
				// The assignment inside the condition keeps the helper's result, and success stays
				// false if the helper throws.
				if (success = PluginAdministrationHelper.GetPolicyActionAdministration(policyActionGUID, policyActionSettings, out adminCtrl))
				{
					adminCtrl.LanguageID = this.LanguageID;
					adminCtrl.SecurityType = this.SecurityType;
					((PolicyActionAdministration)adminCtrl).PolicyGUID = this.PolicyGUID;
					adminCtrl.ServerInteraction.RemotingHandle = SMTPAdministrationFactory.Current;
					adminCtrl.ModuleGUID = policyActionGUID;
					adminCtrl.ID = ASPNetHelper.NormalizeControlID(policyActionGUID.ToString());

					// The dialog takes its size from the plugin panel and replaces the defaults
					// set in the constructor.
					this.Width		= adminCtrl.Width;
					this.Height		= adminCtrl.Height;
					this._lblPolicyActionName.Text = adminCtrl.ModuleFullName;
				}
			}
			catch (Exception ex)
			{
				// A failure while loading the plugin is shown in the dialog and not thrown, so the
				// page still renders.
				this.SetErrorMessage(ex);
			}
			return success;
		}

		/// <summary>
		/// Closes the modal dialog and send the result value.
		/// </summary>
		/// <param name="result">return string for modal dialog</param>
		public override void Close(string result)
		{
			// The stored identifiers are cleared so the next opening reads fresh values from the
			// query string.
			this.PolicyActionSettings = null;
			this.ViewState["createNew"]			= null;
			this.ViewState["PolicyGUID"]		= null;
			this.ViewState["PolicyActionGUID"]	= null;
			this.ViewState["PolicyActionType"]	= null;
			this.ViewState["PARG"]				= null;
			this.ViewState["usergroupID"]		= null;
			
			// Clearing the controls drops the dynamically built plugin panel so a later postback
			// does not try to restore view state into a control tree that no longer matches.
			this.Controls.Clear(); // - to enable correct control-state management

			base.Close(result);
		}

		/// <summary>
		/// Class is responsible for generating new user controls dynamically, depending on the policy action plugin implatation.
		/// </summary>
		private sealed class PolicyActionDynamicControlsPlaceHolder : DynamicControlsPlaceHolder
		{
			private ModalDialogConfigurePolicyAction _parent;
			private CustomPluginAdministration<PellaLor.Common.Plugin.v1.ISettings> _adminCtrl;
		
			/// <summary>
			/// Constructor.
			/// </summary>
			/// <param name="parent">Reference to caller object.</param>
			public PolicyActionDynamicControlsPlaceHolder(ModalDialogConfigurePolicyAction parent)
			{
				this._parent = parent;
			}

			/// <summary>
			/// This method is responsible to create the policy action plugin adminstration dynamically.
			/// </summary>
			/// <param name="controlSectionID">Policy action guid</param>
			/// <param name="controlSectionType">Control section type</param>
			protected override void CreateDynamicControls(string controlSectionID, DynamicControlsPlaceHolder.ControlSectionType controlSectionType)
			{
				if (controlSectionType == DynamicControlsPlaceHolder.ControlSectionType.PolicyActionSection)
				{
					// A policy action section drops the cached settings so the next read fetches
					// them again from the factory for the current GUIDs.
					this._parent.PolicyActionSettings = null;
				}

				// The section ID is parsed as a GUID, so a section ID that is not in GUID format
				// throws here.
				if (this._parent.GetPolicyActionAdministration(new Guid(controlSectionID), this._parent.PolicyActionSettings, out this._adminCtrl))
				{
					// The plugin fills its controls from settings only for the current section on
					// a fresh dialog open; on postbacks it keeps the values the user posted.
					this._adminCtrl.InitializePluginControl = (controlSectionID == this.CurrentControlSectionID && this._parent.InitializeDialog);
					this.Controls.Add(this._adminCtrl);
				}
			}

			/// <summary>
			/// Getter returning the current admin control of this view
			/// </summary>
			public BasePluginAdministration<PellaLor.Common.Plugin.v1.ISettings> AdminControl
			{
				// Reading the admin control first forces the dynamic controls to be created, so it
				// is null only when the plugin could not be loaded.
				get { this.EnsureChildControls(); return this._adminCtrl; }
			}
		}
	}
}
