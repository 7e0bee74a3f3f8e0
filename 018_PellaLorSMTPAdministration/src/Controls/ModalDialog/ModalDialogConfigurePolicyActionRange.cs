/*
 * Shows a modal dialog for editing or deleting one score range in a policy's advanced block action
 * settings: a minimum and maximum spam score set with a slider and two linked text boxes, plus the
 * mail filter the range applies to. BuildPage creates the controls and layout, and
 * OnInitializeDialog then fills them from the cached policy list, using the policy and range GUIDs
 * kept in view state. Saving copies the slider values and the chosen filter back through the
 * administration factory, and deleting removes the range. Both clear the policy list cache and
 * close the dialog with a command id. Loading and saving both go through GetPolicyList, which can
 * change CurrentPolicyGUID as a side effect.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Configuration;
using System.Web.UI.WebControls;

using PellaLor.Common.Web.Controls;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy;
using PellaLor.Common.Policy.Settings;
using PolicyAction = PellaLor.Common.Policy.PolicyAction;

namespace PellaLor.SMTP.Administration.Controls.ModalDialog
{
	using DSInstallationDetails = PellaLor.SMTP.Data.Schemas.InstallationDetailsEx;
	
	/// <summary>
	/// Dialog for configuring a policy action range.
	/// </summary>
	public sealed class ModalDialogConfigurePolicyActionRange: PellaLor.Common.Web.Controls.ModalDialog
	{
		#region constants
		
		private const int DEFAULT_WIDTH_IN_PIXELS = 600;
		private const int DEFAULT_HEIGHT_IN_PIXELS = 400;
	
		#endregion
		
		#region command constants
		//The id of the command that updates the list
		internal const string COMMAND_UPDATE = "update";
		
		//The id of the command that deletes the list
		internal const string COMMAND_DELETE = "delete";
		
		#endregion
		
		#region fields
		
		//tabs
		private TabCtrl _tabCtrl;
		
		/// <summary>
		/// Its two thumbs, ValueOne and ValueTwo, are what save writes to RangeMin and RangeMax.
		/// </summary>
		private ExRangeSlider _rangeSlider;
		private ExImageButton _btnSaveChanges;
		private ExImageButton _btnCancel;
		private ExImageButton _btnDelete;
		private TextBox _txtMinSpamScore;
		private TextBox _txtMaxSpamScore;
		private Control _plcConfiguration;
		private DropDownList _ddlMailFilter;

		#endregion
		
		#region constructors
		
		/// <summary>
		/// Default cosntructor
		/// </summary>
		public ModalDialogConfigurePolicyActionRange()
		{
			//Setting Default Size
			Width = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
			Height = Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
		}

		#endregion
				
		#region properties
		
		/// <summary>
		/// Stored in ViewState as a byte array so it survives postbacks; an unset entry reads as
		/// Guid.Empty, which GetPolicyList treats as no policy selected.
		/// </summary>
		public Guid CurrentPolicyGUID
		{
			get
			{
				byte[] guid = ViewState["CurrentPolicyGuid"] as byte[];
				return(guid == null) ? Guid.Empty : new Guid(guid);
			}
			set
			{
				ViewState["CurrentPolicyGuid"] = value.ToByteArray();
			}
		}

		/// <summary>
		/// Kept in ViewState like CurrentPolicyGUID; an unset entry reads as Guid.Empty, so no
		/// range is found and the dialog shows the 0 to 100 defaults.
		/// </summary>
		public Guid CurrentPolicyActionRangeGuid
		{
			get
			{
				byte[] guid = ViewState["CurrentPolicyActionRangeGuid"] as byte[];
				return(guid == null) ? Guid.Empty : new Guid(guid);
			}
			set
			{
				ViewState["CurrentPolicyActionRangeGuid"] = value.ToByteArray();
			}
		}
		
		/// <summary>
		/// Falls back to SpamLevel when never set; it chooses a label text in BuildPage and is
		/// passed to the factory on save and delete.
		/// </summary>
		public PolicyAction.PolicyActionTypeEnum PolicyActionType
		{
			get
			{
				object type = ViewState["PolicyActionType"];
				return(type == null) ? PolicyAction.PolicyActionTypeEnum.SpamLevel : (PolicyAction.PolicyActionTypeEnum)type;
			}
			set
			{
				ViewState["PolicyActionType"] = value;
			}
		}

		#endregion
		
		#region methods

		/// <summary>
		/// Loads installation details and policies from the cache, keeps only those visible to this
		/// usergroup, and repairs CurrentPolicyGUID. In the global usergroup every non-global
		/// policy is kept; otherwise only policies of the same usergroup are kept. Example:
		/// usergroup 5 owns one policy P and no GUID was set, so P becomes current.
		/// </summary>
		private void GetPolicyList(out DSInstallationDetails insDetails, out PolicySettingsListEx list, out System.Collections.Generic.List<PolicySettings> policyList)
		{
			insDetails = CacheManager.GetInstallationDetails(true);

			list = CacheManager.GetPolicyList(true);
			policyList = list.Policies.FindAll(delegate(PolicySettings ps)
			{
				if(UsergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID)
				{
					return ps.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID;
				}
				else
				{
					return ps.UsergroupID == UsergroupID;
				}
			});
			
			if(CurrentPolicyGUID != Guid.Empty)
			{
				// A GUID that is set but absent from the filtered list is cleared, so a policy
				// from another usergroup is never edited.
				if(policyList.FindIndex(delegate(PolicySettings ps)
						{
							return ps.PolicyGuid == CurrentPolicyGUID;
						}) == -1)
				{
					CurrentPolicyGUID = Guid.Empty;
				}
			}

			//we set the only policy as current if it is the only one
			if((policyList.Count == 1) && (CurrentPolicyGUID == Guid.Empty))
			{
				CurrentPolicyGUID = policyList[0].PolicyGuid;
			}
		}

		/// <summary>
		/// Resolves a mail filter GUID to its display name by loading the filter's plugin
		/// administration object. A missing row, a failed plugin creation or any exception all give
		/// string.Empty.
		/// </summary>
		private string GetFilterName(Guid mailFilterGuid)
		{
			BasePluginAdministration<PellaLor.Common.Plugin.v1.ISettings> basePluginAdministration = null;

			DSInstallationDetails insDetails = CacheManager.GetInstallationDetails(true);
			if(insDetails != null)
			{
				// The GUID column is converted to string so it can be compared with the
				// Guid.ToString() text.
				DataRow[] rows = insDetails.Filters.Select("Convert(FilterGUID,'System.String')='" + mailFilterGuid.ToString() + "'");
				if(rows.Length > 0)
				{			
					try
					{
						string fileName = Convert.ToString(rows[0]["FilterFilename"]);
						// Keeps the text before the first comma, so "Namespace.Type, Assembly"
						// becomes "Namespace.Type".
						string typeName = rows[0]["FilterAdminTypeName"].ToString().Split(',')[0];

						if(BasePluginAdministrationHelper.CreatePluginAdmin(fileName, typeName, null, out basePluginAdministration))
						{
							basePluginAdministration.LanguageID = LanguageID;

							bool licRequired = (basePluginAdministration as MailFilterAdministration).LicenseTypeRequired != PellaLor.Common.Plugin.v1.Client.Filter.MailFilterLicenseTypeRequiredEnum.None;
								
							// The finally block still runs after this return, so the plugin object
							// is disposed on every path.
							return basePluginAdministration.ModuleFullName;
						}
					}
					catch
					{
					}
					finally
					{
						if(basePluginAdministration != null)
						{
							basePluginAdministration.Dispose();
						}
					}
				}
			}		
			return string.Empty;
		}

		/// <summary>
		/// Fills the slider, the text boxes and the filter list from the range selected by
		/// CurrentPolicyGUID and CurrentPolicyActionRangeGuid, and falls back to a 0 to 100 range
		/// when either lookup fails.
		/// </summary>
		protected override void OnInitializeDialog()
		{
			PolicyActionListRangeSettings policyRangeSetting = null;
		
			//Get the list of policies
			DSInstallationDetails insDetails;
			PolicySettingsListEx list;
			System.Collections.Generic.List<PolicySettings> policyList;
			GetPolicyList(out insDetails, out list, out policyList);

			//Check if installation details is loaded
			if((insDetails != null) && (list != null) && (policyList != null))
			{
				PolicySettings currentPolicy = list.GetPolicy(CurrentPolicyGUID);
				if(currentPolicy != null)
				{
					// Looks up the range by its GUID among the policy's advanced block action
					// ranges; null leads to the defaults below.
					policyRangeSetting = PolicyActionListRangeSettings.GetPolicyActionRangeList(currentPolicy.AdvancedBlockActionRangeSettings, CurrentPolicyActionRangeGuid);
					
					if(policyRangeSetting != null)
					{
						//populating the slider
						_rangeSlider.ValueOne = Convert.ToInt32(policyRangeSetting.RangeMin);
						_rangeSlider.ValueTwo = Convert.ToInt32(policyRangeSetting.RangeMax);
						_txtMinSpamScore.Text = Convert.ToString(policyRangeSetting.RangeMin);
						_txtMaxSpamScore.Text = Convert.ToString(policyRangeSetting.RangeMax);
						//putting the mailfilters into the dropdownlist
						bool selectedItemFound = false;
						foreach(PolicyMailFilterSettings mailFilterSetting in currentPolicy.MailFilterSettings)
						{
							// Holds the filter's display name. An empty result means the plugin
							// could not be loaded, so that filter is left out of the list.
							string licRequired = GetFilterName(mailFilterSetting.MailFilterGuid);
							if(!String.IsNullOrEmpty(licRequired))
							{
								ListItem li = new ListItem(licRequired, mailFilterSetting.MailFilterGuid.ToString());
								if(mailFilterSetting.MailFilterGuid == policyRangeSetting.MailFilterGuid)
								{
									li.Selected = true;
									selectedItemFound = true;
								}
								_ddlMailFilter.Items.Add(li);
							}
						}
						
						// Inserted after the loop so it always sits at index 0; its Guid.Empty
						// value is what save stores when no specific filter is chosen.
						_ddlMailFilter.Items.Insert(0, new ListItem(PellaLor.SMTP.Administration.Resources.Text.PoliciesTextResource.GetText(LanguageID,PellaLor.SMTP.Administration.Resources.Text.PoliciesTextResource.TextIDApplyToAllMailFilters), System.Guid.Empty.ToString())); //add the default filter
						// When the stored filter is not among the listed ones, the selection falls
						// back to the apply-to-all entry.
						if(!selectedItemFound)
						{
							_ddlMailFilter.SelectedIndex = 0;
						}
					}
				}
			}

			//set default values to the slider if we didnt get anything from the policy
			if(policyRangeSetting == null)
			{
				// Matches the slider's Min and Max set in BuildPage, so a new or unknown range
				// starts at the full span.
				_rangeSlider.ValueOne = Convert.ToInt32(0);
				_rangeSlider.ValueTwo = Convert.ToInt32(100);
				_txtMinSpamScore.Text = Convert.ToString(0);
				_txtMaxSpamScore.Text = Convert.ToString(100);
			}

		}

		/// <summary>
		/// Creates every control, wires the button handlers and builds the HTML layout. The text
		/// boxes are created before the slider because the slider is pointed at them.
		/// </summary>
		protected override void BuildPage()
		{
			//Setting Title
			Title = PellaLor.SMTP.Administration.Resources.Text.PoliciesTextResource.GetText(LanguageID, PellaLor.SMTP.Administration.Resources.Text.PoliciesTextResource.TextIDConfigureRange);
							
			//Creating tab control
			_tabCtrl = new TabCtrl();
			_tabCtrl.ID = "_tabCtrl";
			_tabCtrl.AddTab(PellaLor.Common.Resources.Text.CommonPhrases.GetText(LanguageID, 37));
			
			//Creating Buttons
			_btnSaveChanges = new ExImageButton();
			_btnSaveChanges.ID = "_btnSaveChanges";
			_btnSaveChanges.Text = PellaLor.Common.Resources.Text.CommonPhrases.GetText(LanguageID, 0);
			_btnSaveChanges.Click += new EventHandler(_btnSaveChanges_Click);

			_btnCancel = new ExImageButton();
			_btnCancel.ID = "_btnCancel";
			_btnCancel.Text = PellaLor.Common.Resources.Text.CommonPhrases.GetText(LanguageID, 1);
			_btnCancel.Click += new EventHandler(_btnCancel_Click);

			_btnDelete = new ExImageButton();
			_btnDelete.ID = "_btnDelete";
			_btnDelete.Text = PellaLor.Common.Resources.Text.CommonPhrases.GetText(LanguageID, 2);
			_btnDelete.Click += new EventHandler(_btnDelete_Click);

			//SPAM Score
			_txtMinSpamScore = new TextBox();
			_txtMinSpamScore.ID = "_txtMinSpamScore";
			
			_txtMaxSpamScore = new TextBox();
			_txtMaxSpamScore.ID = "_txtMaxSpamScore";

			//Adding Range slider
			_rangeSlider = new ExRangeSlider();
			_rangeSlider.ID = "_rangeSlider";
			_rangeSlider.Min = Convert.ToInt32(0);
			_rangeSlider.Max = Convert.ToInt32(100);
			// The slider writes its thumb values into these text boxes, and
			// UpdateSliderOnTextboxUpdate moves the thumbs when a value is typed in.
			_rangeSlider.UpdateFirstTextBoxOnSlideControl = _txtMinSpamScore;
			_rangeSlider.UpdateSecondTextBoxOnSlideControl = _txtMaxSpamScore;
			_rangeSlider.Width= Unit.Percentage(100);
			// A step of 5 over 0 to 100 gives 21 positions, so e.g. 0, 5, …, 100.
			_rangeSlider.Step = 5;
			_rangeSlider.UpdateSliderOnTextboxUpdate = true;

			_ddlMailFilter = new DropDownList();
			_ddlMailFilter.ID = "_ddlMailFilter";

			_plcConfiguration = new Control();
			_plcConfiguration.ID = "_plcConfiguration";
			_plcConfiguration.Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;\">" //html header start
				+ "<tr><td colspan=\"2\" style=\"vertical-alignment:top;padding-top:15px;\">" + PellaLor.SMTP.Administration.Resources.Text.PoliciesTextResource.GetText(LanguageID, PellaLor.SMTP.Administration.Resources.Text.PoliciesTextResource.TextIDPolicyActionRangeDescription) + "</td></tr>"
				+ "<tr><td colspan=\"2\">" + PellaLor.SMTP.Administration.Resources.Text.PoliciesTextResource.GetText(LanguageID, PellaLor.SMTP.Administration.Resources.Text.PoliciesTextResource.TextIDSpamScoreRange) + ":<br/><br/>"));
			_plcConfiguration.Controls.Add(_rangeSlider);
			_plcConfiguration.Controls.Add(new LiteralControl("</td></tr>"
				+ "<tr><td style=\"white-space:nowrap;\">" + PellaLor.SMTP.Administration.Resources.Text.PoliciesTextResource.GetText(LanguageID, PellaLor.SMTP.Administration.Resources.Text.PoliciesTextResource.TextIDMinimumSpamScore) + ":</td><td style=\"width:99%;\">"));
			_plcConfiguration.Controls.Add(_txtMinSpamScore);
			_plcConfiguration.Controls.Add(new LiteralControl("</td></tr>"
				+ "<tr><td style=\"white-space:nowrap;\">" + PellaLor.SMTP.Administration.Resources.Text.PoliciesTextResource.GetText(LanguageID, PellaLor.SMTP.Administration.Resources.Text.PoliciesTextResource.TextIDMaximumSpamScore) + ":</td><td style=\"width:99%;\">"));
			_plcConfiguration.Controls.Add(_txtMaxSpamScore);
			_plcConfiguration.Controls.Add(new LiteralControl("</td></tr>"
				+ "<tr><td colspan=\"2\">" + PellaLor.SMTP.Administration.Resources.Text.PoliciesTextResource.GetText(LanguageID, (PolicyActionType == PolicyAction.PolicyActionTypeEnum.SpamLevel) ? 30 : 31) + ":</td></tr>"));
			_plcConfiguration.Controls.Add(new LiteralControl("<tr><td>&nbsp;</td><td>"));
			_plcConfiguration.Controls.Add(_ddlMailFilter);
			_plcConfiguration.Controls.Add(new LiteralControl("</td></tr>"
				+ "</table>")); //html header end
			
			Controls.Add(new LiteralControl("<table cellspacing=\"0\" cellpadding=\"0\" style=\"width:100%;border-width:0px;\">"));
			Controls.Add(new LiteralControl("<tr><td class=\"WorkSpaceHeaderTxt\" style=\"padding:0px 4px;\">" + Title + "</td></tr>"
				+ "<tr><td style=\"padding:8px;\">" + "<table cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\"><tr><td>"));
			Controls.Add(_tabCtrl);
			Controls.Add(new LiteralControl("</td></tr>"
				+ "<tr><td style=\"height:9px;background-image:url('/images/hdot.gif');background-repeat:repeat-x;\"><img src=\"/images/tdot.gif\" style=\"border-width:0px;height:9px;\"/></td></tr>"
				+ "<tr><td>"));
			Controls.Add(_plcConfiguration);
			Controls.Add(new LiteralControl("</td></tr>"
				+ "</table>" + "</td></tr></table>"));
						
			// Delete sits alone in the left bottom cell; save and cancel share the right cell,
			// separated by a non-breaking space.
			LeftBottomCell.Controls.Add(_btnDelete);
			
			RightBottomCell.Controls.Add(_btnSaveChanges);
			RightBottomCell.Controls.Add(new LiteralControl("&nbsp;"));
			RightBottomCell.Controls.Add(_btnCancel);			
		}
		
		/// <summary>
		/// Deletes the range identified by the policy GUID, range GUID and action type. Clearing
		/// the cache makes the next GetPolicyList reload fresh data, and COMMAND_DELETE tells the
		/// caller what happened.
		/// </summary>
		private void _btnDelete_Click(object sender, System.EventArgs ea)
		{
			//delete the current policy actionrange
			SMTPAdministrationFactory.Current.DeleteAdvancedPolicyActionRange(CurrentPolicyGUID, CurrentPolicyActionRangeGuid, PolicyActionType);

			//Reset policy list cache
			CacheManager.ClearPolicyList();

			Close(COMMAND_DELETE);
		}

		private void _btnCancel_Click(object sender, System.EventArgs ea)
		{
			// Closes without a command id, so nothing is written and the cache stays as it is.
			Close();
		}
				
		/// <summary>
		/// Re-reads the policies because only the GUIDs survive the postback. It then finds the
		/// range and overwrites its bounds and filter before sending it to the factory.
		/// </summary>
		private void _btnSaveChanges_Click(object sender, System.EventArgs ea)
		{
			//Get the list of policies
			DSInstallationDetails insDetails;
			PolicySettingsListEx list;
			System.Collections.Generic.List<PolicySettings> policyList;
			GetPolicyList(out insDetails, out list, out policyList);

			//Check if installation details is loaded
			if((insDetails != null) && (list != null) && (policyList != null))
			{
				PolicySettings currentPolicy = list.GetPolicy(CurrentPolicyGUID);
				if(currentPolicy != null)
				{
					PolicyActionListRangeSettings policyRangeSetting = PolicyActionListRangeSettings.GetPolicyActionRangeList(currentPolicy.AdvancedBlockActionRangeSettings, CurrentPolicyActionRangeGuid);
					
					if(policyRangeSetting != null)
					{
						// Bounds come from the slider, not the text boxes; typed values reach here
						// only through the slider's text box sync.
						policyRangeSetting.RangeMin = Convert.ToUInt32(_rangeSlider.ValueOne);
						policyRangeSetting.RangeMax = Convert.ToUInt32(_rangeSlider.ValueTwo);
						// The apply-to-all entry parses to Guid.Empty; every other entry holds a
						// filter GUID written by OnInitializeDialog.
						policyRangeSetting.MailFilterGuid = new Guid(_ddlMailFilter.SelectedValue);

						// The cache is cleared only after this write, so cached data is not
						// reloaded before the change is stored.
						SMTPAdministrationFactory.Current.SetPolicyActionRangeSettings(CurrentPolicyGUID, CurrentPolicyActionRangeGuid, PolicyActionType, policyRangeSetting);
						
						//Reset policy list cache
						CacheManager.ClearPolicyList();
					}
				}
			}
			
			// Runs even when the policy or range was not found, so the caller gets COMMAND_UPDATE
			// whether or not anything was saved.
			Close(COMMAND_UPDATE);	
		}
		#endregion
	}
}
