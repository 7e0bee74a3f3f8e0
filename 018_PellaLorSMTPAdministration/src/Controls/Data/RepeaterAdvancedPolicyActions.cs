/*
 * Renders one repeater item per policy action range. Each item shows a collapsed summary, or an
 * expanded editor inside a gray box when its range GUID equals PolicyActionRangeGuid. The nested
 * item template builds every item's controls once and fills them from the item's
 * PolicyActionListRangeSettings during data binding. Clicks from the nested RepeaterPolicyActions,
 * the AddPolicyActionControl and both configure buttons go through private forwarding methods to
 * this repeater's public events. Language, user group, security type and action type are kept in
 * view state and copied down to child controls on each bind.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using System.Data.SqlClient;

using PellaLor.Common.Policy;

using PellaLor.Common.Policy.PolicyAction;

using PellaLor.SMTP.Administration.Resources.Text;

using PellaLor.Common.Web.Controls;

using PellaLor.Common.Policy.Settings;


using PellaLor.Common.Resources.Text;



using PellaLor.SMTP.Data.Schemas;

using PellaLor.Common.Plugin.v1.UserDirectory;



using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PolicyAction = PellaLor.Common.Policy.PolicyAction;

namespace PellaLor.SMTP.Administration.Controls.Data
{
	/// <summary>
	/// Overview description for RepeaterAdvancedPolicyActions.
	/// </summary>
	public sealed partial class RepeaterAdvancedPolicyActions : Repeater
	{
		/// <summary>
		/// Raised with the range GUID and action GUID when an action in any item's nested
		/// RepeaterPolicyActions is clicked; PolicyActionClicked relays it.
		/// </summary>
		public event RepeaterPolicyActions.PolicyActionClick OnPolicyActionClicked;
		/// <summary>
		/// Raised with the range GUID read from the CommandArgument of whichever configure button
		/// was clicked, collapsed-row or expanded-row.
		/// </summary>
		public event RepeaterAdvancedPolicyActions.PolicyActionRangeConfigurationClicked OnPolicyActionRangeConfigureClicked;
		public event AddPolicyActionControl.OnAdd OnAddPolicyAction;
		/// <summary>
		/// Private because only template instances subscribe to it: each one adds its
		/// AddPolicyActionControl.ClearSelection, so one raise clears every subscribed dropdown.
		/// </summary>
		private event AddPolicyActionControl.OnClearSelection OnClearAddPolicyActionSelection;

		#region Properties
		/// <summary>
		/// Stored as the GUID's byte array in view state and read back as Guid.Empty when unset.
		/// Every binding handler compares an item's RangeGuid to it to choose expanded or
		/// collapsed, so set it before calling DataBind.
		/// </summary>
		public Guid PolicyActionRangeGuid
		{
			get
			{
				byte[] id = this.ViewState["rangeGuid"] as byte[];
				return (id == null ? Guid.Empty : new Guid(id));
			}
			set
			{
				this.ViewState["rangeGuid"] = value.ToByteArray();
			}
		}

		/// <summary>
		/// Defaults to Approval when unset. It is passed to each nested RepeaterPolicyActions, and
		/// Denial versus any other value picks between two text IDs for the mail-filter line.
		/// </summary>
		public PolicyAction.PolicyActionTypeEnum PolicyActionType
		{
			get
			{
				object value = this.ViewState["policyActionType"];
				return (value == null ? PolicyAction.PolicyActionTypeEnum.Approval : (PolicyAction.PolicyActionTypeEnum)value);
			}
			set
			{
				this.ViewState["policyActionType"] = value;
			}
		}

		/// <summary>
		/// The getter is private, so outside code can only set it; every text lookup in the
		/// template uses it, falling back to 2057 when nothing is stored.
		/// </summary>
		public int LanguageID
		{
			private get
			{
				object value = this.ViewState["LanguageID"];
				return (value == null ? 2057 : Convert.ToInt32(value));
			}
			set
			{
				this.ViewState["LanguageID"] = value;
			}
		}

		/// <summary>
		/// Guid.Empty when unset; it is only handed on to each item's AddPolicyActionControl during
		/// binding.
		/// </summary>
		public Guid UsergroupID
		{
			private get
			{
				byte[] id = this.ViewState["UsergroupID"] as byte[];
				return (id == null ? Guid.Empty : new Guid(id));
			}
			set
			{
				this.ViewState["UsergroupID"] = value.ToByteArray();
			}
		}

		/// <summary>
		/// Defaults to SecurityTypeEnum.None when unset; like UsergroupID it is only passed to the
		/// add-action control.
		/// </summary>
		public SecurityTypeEnum SecurityType
		{
			private get
			{
				object value = this.ViewState["SecurityType"];
				return (value == null ? SecurityTypeEnum.None : (SecurityTypeEnum)value);
			}
			set
			{
				this.ViewState["SecurityType"] = value;
			}
		}
		#endregion

		#region PolicyClickDelegates
		/// <summary>
		/// Relays the add control's Clicked event to OnAddPolicyAction; the null check makes it a
		/// no-op when nobody has subscribed.
		/// </summary>
		private void AddPolicyActionClicked(Guid policyActionRangeGuid, Guid policyActionGuid)
		{
			if (this.OnAddPolicyAction != null)
			{
				this.OnAddPolicyAction(policyActionRangeGuid, policyActionGuid);
			}
		}

		private void PolicyActionClicked(Guid policyActionRangeGuid,  Guid policyActionGuid)
		{
			if (this.OnPolicyActionClicked != null)
			{
				this.OnPolicyActionClicked(policyActionRangeGuid, policyActionGuid);
			}
		}
		#endregion

		#region PolicyRangeClickDelegates
		private void PolicyActionRangeClicked(Guid policyActionRangeGuid)
		{
			if (this.OnPolicyActionRangeConfigureClicked != null)
			{
				this.OnPolicyActionRangeConfigureClicked(policyActionRangeGuid);
			}
		}
		#endregion

		#region AddPolicyActionDelegates
		/// <summary>
		/// Public entry point that raises the private clear event, resetting the selection of every
		/// add-action dropdown subscribed so far; it does nothing when none is.
		/// </summary>
		public void ClearAddPolicyActionSelection()
		{
			if (this.OnClearAddPolicyActionSelection != null)
			{
				this.OnClearAddPolicyActionSelection();
			}
		}
		#endregion

		#region TemplateClass
		/// <summary>
		/// Item template that keeps a reference to the owning repeater, so its handlers can read
		/// that repeater's view-state properties and call its private forwarding methods.
		/// </summary>
		private sealed class TemplateChoosePolicyRange : ITemplate
		{
			private readonly RepeaterAdvancedPolicyActions _parent;

			public TemplateChoosePolicyRange(RepeaterAdvancedPolicyActions parent)
			{
				_parent = parent;
			}

			/// <summary>
			/// Builds the same tree for every item. The collapsed and expanded panels are plain
			/// Control containers, so a Visible flag hides their whole subtree, and binding makes
			/// exactly one of them visible. The gray-box literals wrap the item only when it is
			/// expanded.
			/// </summary>
			public void InstantiateIn(Control container)
			{
				ExImageButton btnMainPolicyActionRangeConfiguration = new ExImageButton();
				btnMainPolicyActionRangeConfiguration.DataBinding += new EventHandler(btnMainPolicyActionRangeConfiguration_DataBinding);
				btnMainPolicyActionRangeConfiguration.Click += new EventHandler(btnMainPolicyActionRangeConfiguration_Click);

				Literal litRangeDescription1 = new Literal();
				litRangeDescription1.DataBinding += new EventHandler(litRangeDescription_DataBinding);

				Control pnlCollapsedView = new Control();
				pnlCollapsedView.DataBinding += new EventHandler(pnlCollapsedView_DataBinding);
				pnlCollapsedView.Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"5\" style=\"border-width:0px;\"><tr><td>"));
				pnlCollapsedView.Controls.Add(litRangeDescription1);
				pnlCollapsedView.Controls.Add(new LiteralControl("</td></tr></table>"));

				RepeaterPolicyActions repPolicyActions = new RepeaterPolicyActions();
				repPolicyActions.DataBinding += new EventHandler(repPolicyActions_DataBinding);
				repPolicyActions.OnPolicyActionClick += new RepeaterPolicyActions.PolicyActionClick(_parent.PolicyActionClicked);

				Literal litRangeDescription2 = new Literal();
				litRangeDescription2.DataBinding += new EventHandler(litRangeDescription_DataBinding);

				AddPolicyActionControl ddlAddPolicyAction = new AddPolicyActionControl();
				ddlAddPolicyAction.DataBinding += new EventHandler(ddlAddPolicyAction_DataBinding);
				ddlAddPolicyAction.Clicked += new AddPolicyActionControl.OnAdd(_parent.AddPolicyActionClicked);
				// Every call adds another subscription to the parent's private clear event, one
				// per instantiated item.
				_parent.OnClearAddPolicyActionSelection += new AddPolicyActionControl.OnClearSelection(ddlAddPolicyAction.ClearSelection);

				ExImageButton btnConfigurePolicyActionRange = new ExImageButton();
				// This text is set when the item is built, not when it is bound, using the
				// LanguageID in effect at that moment.
				btnConfigurePolicyActionRange.Text = PoliciesTextResource.GetText(_parent.LanguageID, PoliciesTextResource.TextIDConfigureRange);
				btnConfigurePolicyActionRange.DataBinding += new EventHandler(btnConfigurePolicyActionRange_DataBinding);
				// Both buttons share one click handler; each supplies its own range GUID through
				// the CommandArgument set during binding.
				btnConfigurePolicyActionRange.Click += new EventHandler(btnMainPolicyActionRangeConfiguration_Click);

				Literal litExpandGrayboxStart = new Literal();
				litExpandGrayboxStart.DataBinding += new EventHandler(litExpandGrayboxStart_DataBinding);

				Literal litExpandGrayboxEnd = new Literal();
				litExpandGrayboxEnd.DataBinding += new EventHandler(litExpandGrayboxEnd_DataBinding);

				Control pnlExpandedView = new Control();
				pnlExpandedView.DataBinding += new EventHandler(pnlExpandedView_DataBinding);
				pnlExpandedView.Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;\"><tr><td><table cellpadding=\"0\" cellspacing=\"5\" style=\"border-width:0px;\"><tr><td>"));
				pnlExpandedView.Controls.Add(litRangeDescription2);
				pnlExpandedView.Controls.Add(new LiteralControl("</td><td valign=\"top\">"));
				pnlExpandedView.Controls.Add(btnConfigurePolicyActionRange);
				pnlExpandedView.Controls.Add(new LiteralControl("</td></tr></table></td></tr><tr><td style=\"padding-top:5px;\">"));
				pnlExpandedView.Controls.Add(repPolicyActions);
				pnlExpandedView.Controls.Add(new LiteralControl("</td></tr><tr><td style=\"padding-top:10px;\">"));
				pnlExpandedView.Controls.Add(ddlAddPolicyAction);
				pnlExpandedView.Controls.Add(new LiteralControl("</td></tr></table>"));

				container.Controls.Add(litExpandGrayboxStart);
				container.Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"5\" style=\"border-width:0px;\"><tr><td valign=\"top\">"));
				container.Controls.Add(btnMainPolicyActionRangeConfiguration);
				container.Controls.Add(new LiteralControl("</td><td>"));
				container.Controls.Add(pnlCollapsedView);
				container.Controls.Add(pnlExpandedView);
				container.Controls.Add(new LiteralControl("</td></tr></table>"));
				container.Controls.Add(litExpandGrayboxEnd);
			}

			/// <summary>
			/// This handler and the other binding handlers find their data the same way, through
			/// the NamingContainer RepeaterItem's DataItem cast to PolicyActionListRangeSettings.
			/// They therefore run only when DataBind is called with such items.
			/// </summary>
			private void litExpandGrayboxStart_DataBinding(object sender, EventArgs e)
			{
				Literal litExpandGraybox = sender as Literal;
				RepeaterItem repeaterItem = (litExpandGraybox.NamingContainer as RepeaterItem);
				PolicyActionListRangeSettings policyActionListRange = repeaterItem.DataItem as PolicyActionListRangeSettings;

				litExpandGraybox.Text = "<table cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;width:100%;background-color:#e0e0e0;\" onmouseover=\"this.style.backgroundColor='#e0e0e0';return false;\" onmouseout=\"this.style.backgroundColor='#efefef';return false;\"><tr><td>";
				// When Visible is false the literal renders nothing, so the opening table appears
				// only for the expanded range.
				litExpandGraybox.Visible = policyActionListRange.RangeGuid.Equals(_parent.PolicyActionRangeGuid);
			}

			private void litExpandGrayboxEnd_DataBinding(object sender, EventArgs e)
			{
				Literal litExpandGraybox = sender as Literal;
				RepeaterItem repeaterItem = (litExpandGraybox.NamingContainer as RepeaterItem);
				PolicyActionListRangeSettings policyActionListRange = repeaterItem.DataItem as PolicyActionListRangeSettings;

				litExpandGraybox.Text = "</td></tr></table>";
				// Uses the same condition as the start literal so the gray-box table tags are
				// always emitted as a pair.
				litExpandGraybox.Visible = policyActionListRange.RangeGuid.Equals(_parent.PolicyActionRangeGuid);
			}

			private void btnMainPolicyActionRangeConfiguration_Click(object sender, EventArgs e)
			{
				// The CommandArgument holds RangeGuid.ToString() written during binding; the Guid
				// constructor throws if it is not a GUID string.
				Guid policyActionRangeGuid = new Guid((sender as ExImageButton).CommandArgument);
				_parent.PolicyActionRangeClicked(policyActionRangeGuid);
			}

			/// <summary>
			/// Static because it needs nothing from the parent; it only copies the range GUID into
			/// the button's CommandArgument.
			/// </summary>
			private static void btnConfigurePolicyActionRange_DataBinding(object sender, EventArgs e)
			{
				ExImageButton btnConfigurePolicyActionRange = sender as ExImageButton;
				RepeaterItem repeaterItem = (btnConfigurePolicyActionRange.NamingContainer as RepeaterItem);
				PolicyActionListRangeSettings policyActionListRange = repeaterItem.DataItem as PolicyActionListRangeSettings;

				btnConfigurePolicyActionRange.CommandArgument = policyActionListRange.RangeGuid.ToString();
			}

			private void ddlAddPolicyAction_DataBinding(object sender, EventArgs e)
			{
				AddPolicyActionControl ddlAddPolicyAction = sender as AddPolicyActionControl;
				RepeaterItem repeaterItem = (ddlAddPolicyAction.NamingContainer as RepeaterItem);
				PolicyActionListRangeSettings policyActionListRange = repeaterItem.DataItem as PolicyActionListRangeSettings;

				ddlAddPolicyAction.LanguageID = _parent.LanguageID;
				ddlAddPolicyAction.UsergroupID = _parent.UsergroupID;
				// Gives the add control the range's current action list alongside the language,
				// user group, security type and range GUID copied from the parent.
				ddlAddPolicyAction.SetPolicyActionList(policyActionListRange.PolicyActionSettings);
				ddlAddPolicyAction.SecurityType = _parent.SecurityType;
				ddlAddPolicyAction.PolicyActionRangeGuid = policyActionListRange.RangeGuid;
			}

			private void litRangeDescription_DataBinding(object sender, EventArgs e)
			{
				Literal litRangeDescription = sender as Literal;
				RepeaterItem repeaterItem = (litRangeDescription.NamingContainer as RepeaterItem);
				PolicyActionListRangeSettings policyActionListRange = repeaterItem.DataItem as PolicyActionListRangeSettings;

				// Starts the description with the range bounds; for example RangeMin 5 and
				// RangeMax 10 fill the format's first and second placeholders.
				litRangeDescription.Text = String.Format(PoliciesTextResource.GetText(_parent.LanguageID, PoliciesTextResource.TextIDSPamScoreRangeMinMax), policyActionListRange.RangeMin,
					policyActionListRange.RangeMax);

				// With a specific mail filter, a second line naming the plugin is appended only if
				// the filter row and its admin plugin can be loaded. With Guid.Empty the
				// apply-to-all line is appended instead.
				if (policyActionListRange.MailFilterGuid != Guid.Empty)
				{
					BasePluginAdministration<PellaLor.Common.Plugin.v1.ISettings> pluginAdminUserInterface = null;

					try
					{
						InstallationDetailsEx installationDetailsEx = CacheManager.GetInstallationDetails(true);
						if (installationDetailsEx != null)
						{
							// FilterGUID is converted to a string in the DataTable.Select
							// expression so it can be compared with Guid.ToString(); only the
							// first matching row is used.
							DataRow[] dataRows = installationDetailsEx.Filters.Select("Convert(FilterGUID,'System.String')='" + policyActionListRange.MailFilterGuid.ToString() + "'");

							if (dataRows.Length > 0)
							{
								try
								{
									string dllFilename = Convert.ToString(dataRows[0]["FilterFilename"]);
									// Keeps the text before the first comma, so "Ns.FilterAdmin,
									// FilterAssembly" yields "Ns.FilterAdmin".
									string adminFullClassName = dataRows[0]["FilterAdminTypeName"].ToString().Split(new char[] { ',' })[0];

									// Any exception inside this inner try is swallowed, so a
									// failing plugin leaves the description with only the range
									// line.
									if (BasePluginAdministrationHelper.CreatePluginAdmin(dllFilename, adminFullClassName, null, out pluginAdminUserInterface))
									{
										pluginAdminUserInterface.LanguageID = _parent.LanguageID;

										// Denial selects text ID 36 and any other action type
										// selects 37; the plugin's ModuleFullName fills the
										// format's placeholder.
										litRangeDescription.Text = litRangeDescription.Text + "<br/>" + String.Format(PoliciesTextResource.GetText(_parent.LanguageID, _parent.PolicyActionType == PolicyAction.PolicyActionTypeEnum.Denial ? 36 : 37), pluginAdminUserInterface.ModuleFullName);
									}
								}
								catch
								{
									// Swallow any exception
								}
							}
						}
					}
					finally
					{
						// The finally block disposes the plugin admin whenever one was created,
						// including when formatting threw and the exception was swallowed.
						if (pluginAdminUserInterface != null)
						{
							pluginAdminUserInterface.Dispose();
						}
					}
				}
				else
				{
					// Appended with a line break, just like the filter line, so both cases give a
					// two-line description.
					litRangeDescription.Text = litRangeDescription.Text + "<br/>" + PoliciesTextResource.GetText(_parent.LanguageID, PoliciesTextResource.TextIDApplyToAllMailFilters);
				}
			}

			private void repPolicyActions_DataBinding(object sender, EventArgs e)
			{
				RepeaterPolicyActions repPolicyActions = sender as RepeaterPolicyActions;
				RepeaterItem repeaterItem = (repPolicyActions.NamingContainer as RepeaterItem);
				PolicyActionListRangeSettings policyActionListRange = repeaterItem.DataItem as PolicyActionListRangeSettings;

				repPolicyActions.LanguageID = _parent.LanguageID;
				repPolicyActions.PolicyActionType = _parent.PolicyActionType;
				repPolicyActions.PolicyActionRangeGuid = policyActionListRange.RangeGuid;
				// Copies language, action type and range GUID down, and uses the range's action
				// list as the nested repeater's data source.
				repPolicyActions.DataSource = policyActionListRange.PolicyActionSettings;
			}

			private void pnlExpandedView_DataBinding(object sender, EventArgs e)
			{
				Control pnlExpandedView = sender as Control;
				RepeaterItem repeaterItem = (pnlExpandedView.NamingContainer as RepeaterItem);
				PolicyActionListRangeSettings policyActionListRange = repeaterItem.DataItem as PolicyActionListRangeSettings;

				// Visible only for the range whose GUID matches PolicyActionRangeGuid; with
				// Guid.Empty stored, no item expands unless its RangeGuid is also Guid.Empty.
				pnlExpandedView.Visible = policyActionListRange.RangeGuid.Equals(_parent.PolicyActionRangeGuid);
			}

			private void pnlCollapsedView_DataBinding(object sender, EventArgs e)
			{
				Control pnlCollapsedView = sender as Control;
				RepeaterItem repeaterItem = (pnlCollapsedView.NamingContainer as RepeaterItem);
				PolicyActionListRangeSettings policyActionListRange = repeaterItem.DataItem as PolicyActionListRangeSettings;

				// Exact inverse of the expanded panel's condition, so each item shows one view.
				pnlCollapsedView.Visible = (policyActionListRange.RangeGuid.Equals(_parent.PolicyActionRangeGuid) ? false : true);
			}

			private void btnMainPolicyActionRangeConfiguration_DataBinding(object sender, EventArgs e)
			{
				ExImageButton btnMainPolicyActionRangeConfiguration = sender as ExImageButton;
				RepeaterItem repeaterItem = (btnMainPolicyActionRangeConfiguration.NamingContainer as RepeaterItem);
				PolicyActionListRangeSettings policyActionListRange = repeaterItem.DataItem as PolicyActionListRangeSettings;

				btnMainPolicyActionRangeConfiguration.Text = PoliciesTextResource.GetText(_parent.LanguageID, PoliciesTextResource.TextIDConfigureRange);
				// The GUID stored here is what the shared click handler parses back on postback.
				btnMainPolicyActionRangeConfiguration.CommandArgument = policyActionListRange.RangeGuid.ToString();
			}
		}
		#endregion

		#region Events
		/// <summary>
		/// The template is installed before the base initialisation runs, so it exists before the
		/// repeater creates its items.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		#endregion

		#region Web Form Designer generated code
		private void InitializeComponent()
		{		
			this.CreateTemplate();
		}

		private void CreateTemplate()
		{
			// Passes this repeater so the template can read its properties, relay events through
			// it and subscribe to its clear event.
			this.ItemTemplate = new TemplateChoosePolicyRange(this);
		}
		#endregion
	}
}
