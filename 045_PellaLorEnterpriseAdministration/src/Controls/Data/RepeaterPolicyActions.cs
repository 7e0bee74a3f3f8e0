/*
 * Renders a list of policy actions, one item per bound PolicyActionSettings, each with a
 * "configure" image button and the name and description of that action's plugin. The item template
 * is assigned in OnInit, and data binding fills both controls for each item. When a button is
 * clicked, the action GUID stored in its CommandArgument is combined with the range GUID kept in
 * ViewState and raised through OnPolicyActionClick. LanguageID and PolicyActionRangeGuid live in
 * ViewState so they survive postbacks.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

using PellaLor.Common;
using PellaLor.Common.Policy;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls;
using PellaLor.Enterprise.Resources.Text;
using PellaLor.Enterprise.Data;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;

namespace PellaLor.Enterprise.Administration.Controls.Data
{
	public sealed class RepeaterPolicyActions : System.Web.UI.WebControls.Repeater, IEnterpriseTextSection
	{
		private const string TEXT_SECTION = "EnterpriseRepeaterPolicyActions";
		private const int TextIDConfigurePolicyAction = 0;

		/// <summary>
		/// This is a plain field, not ViewState-backed, so it must be set again on every request.
		/// </summary>
		public PolicyAction.PolicyActionTypeEnum PolicyActionType;

		#region Constructors and destructors

		public RepeaterPolicyActions()
		{
		}
		#endregion

		#region Constants

		/// <summary>
		/// Fallback text for TextResource.GetText, used with text id 0 under TEXT_SECTION.
		/// </summary>
		private static readonly string[] TEXT = new string[] {
																 "Configure policy action"
															 };

		#endregion

		#region Delegates

		public delegate void PolicyActionClick(Guid policyActionRangeGuid, Guid policyActionGuid);

		#endregion

		#region Properties

		/// <summary>
		/// Stored in ViewState so a value set before a postback still applies. The getter returns
		/// the default until a value is assigned.
		/// </summary>
		public int LanguageID
		{
			get
			{
				object val = this.ViewState["LanguageID"];
				if (val == null) return 2057; // english
				return Convert.ToInt32(val);
			}
			set { this.ViewState["LanguageID"] = value; }
		}

		/// <summary>
		/// Kept in ViewState as the 16-byte array form of the Guid and rebuilt on read. Unset state
		/// reads back as Guid.Empty.
		/// </summary>
		public Guid PolicyActionRangeGuid
		{
			get
			{
				byte[] arr = this.ViewState["PARG"] as byte[];
				if (arr == null) return Guid.Empty;
				return new Guid(arr);
			}
			set { this.ViewState["PARG"] = value.ToByteArray(); }
		}


		#endregion

		#region Methods

		/// <summary>
		/// The item template is assigned before base.OnInit, so it exists before the repeater
		/// creates any items.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			this.CreateTemplates();
		}

		private void CreateTemplates()
		{
			// repeater sender items
			this.ItemTemplate = new CTemplateChoosePolicyAction(this, new PolicyActionClick(this.PolicyActionClicked));
		}
		#endregion

		#region Events

		public event PolicyActionClick OnPolicyActionClick;

		/// <summary>
		/// Forwards the click to external subscribers; with no subscriber the click is dropped.
		/// </summary>
		private void PolicyActionClicked(Guid policyActionRangeGuid, Guid policyActionGuid)
		{
			if (this.OnPolicyActionClick != null) this.OnPolicyActionClick(policyActionRangeGuid, policyActionGuid);
		}
		#endregion

		#region Nested type: CTemplateChoosePolicyAction

		/// <summary>
		/// A single instance serves every repeater item, so it holds only the parent control and
		/// the click callback, not per-item data.
		/// </summary>
		private sealed class CTemplateChoosePolicyAction : ITemplate
		{
			private readonly PolicyActionClick _evtHandler;
			private readonly RepeaterPolicyActions _parent;

			public CTemplateChoosePolicyAction(RepeaterPolicyActions parent, PolicyActionClick evtHandler)
			{
				this._parent = parent;
				this._evtHandler = evtHandler;
			}

			#region ITemplate Members

			/// <summary>
			/// Builds one item as a one-row, two-cell table: the localized button on the left and
			/// the details literal on the right. Both controls get their per-item values later, in
			/// their DataBinding handlers.
			/// </summary>
			public void InstantiateIn(Control container)
			{
				ExImageButton btn = new ExImageButton();
				btn.Text = TextResource.GetText(this._parent.LanguageID, TEXT_SECTION, 0, TEXT[0]);
				btn.DataBinding += new EventHandler(btn_DataBinding);
				btn.Click += new EventHandler(this.btn_Click);

				Literal lblPolicyActionDetails = new Literal();
				lblPolicyActionDetails.DataBinding += new EventHandler(this.lblPolicyActionDetails_DataBinding);

				container.Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"5\" style=\"border-width:0px;\"><tr><td>"));
				container.Controls.Add(btn);
				container.Controls.Add(new LiteralControl("</td><td>"));
				container.Controls.Add(lblPolicyActionDetails);
				container.Controls.Add(new LiteralControl("</td></tr></table>"));
			}

			/// <summary>
			/// Looks up the installed policy action by the item's GUID and loads its plugin
			/// administration object only to read its name and description in the parent's
			/// language. If installation details or the action are missing, or plugin creation
			/// throws, the literal stays empty; the object is disposed in finally either way.
			/// </summary>
			private void lblPolicyActionDetails_DataBinding(object sender, EventArgs e)
			{
				Literal lbl = sender as Literal;
				RepeaterItem ri = lbl.NamingContainer as RepeaterItem;
				PolicyActionSettings policyAction = ri.DataItem as PolicyActionSettings;
				BasePluginAdministration basePluginAdmin = null;
				InstallationDetails details = EnterpriseCacheManager.GetInstallationDetails(true);
				if (details != null)
				{
					InstallationDetails.PolicyActionInformation info = details.GetPolicyAction(policyAction.PolicyActionGuid);
					if (info != null)
					{
						try
						{
							string filename = info.Filename;
							Type typename = info.AdminTypeName;
							if (BasePluginAdministration.CreatePluginAdmin(filename, typename.FullName, null, out basePluginAdmin))
							{
								basePluginAdmin.LanguageID = this._parent.LanguageID;
								lbl.Text = String.Format("<b>{0}</b><br/>{1}", basePluginAdmin.ModuleFullName, basePluginAdmin.ModuleDescription);
							}
						}
						catch
						{
						}
						finally
						{
							if (basePluginAdmin != null) basePluginAdmin.Dispose();
						}
					}
				}
			}

			/// <summary>
			/// Stores the action GUID as text in CommandArgument so btn_Click can recover which
			/// item was clicked.
			/// </summary>
			private static void btn_DataBinding(object sender, EventArgs e)
			{
				ExImageButton btn = sender as ExImageButton;
				RepeaterItem ri = btn.NamingContainer as RepeaterItem;
				PolicyActionSettings policyAction = ri.DataItem as PolicyActionSettings;
				btn.CommandArgument = policyAction.PolicyActionGuid.ToString();
			}

			/// <summary>
			/// The action GUID comes from the clicked button, while the range GUID comes from the
			/// parent control rather than from the item.
			/// </summary>
			private void btn_Click(object sender, EventArgs e)
			{
				ExImageButton btn = sender as ExImageButton;
				Guid policyActionGuid = new Guid(btn.CommandArgument);
				this._evtHandler(this._parent.PolicyActionRangeGuid, policyActionGuid);
			}

			#endregion
		}
		#endregion
	}
}
