/*
 * A Repeater that renders each bound PolicyActionSettings item as a button next to a details
 * literal showing that action's plugin name and description. OnInit installs the item template,
 * and the template's data-binding handlers fill each row from the item's DataItem. A click reads
 * the action GUID that data binding stored on the button and calls back into the repeater. The
 * repeater then raises OnPolicyActionClick with that GUID and the range GUID kept in view state.
 * LanguageID and PolicyActionRangeGuid live in ViewState, so they survive postbacks.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Threading;
using PellaLor.Common.Web.Controls;

using PellaLor.SMTP.Administration.Resources.Text;
using PellaLor.SMTP.Data.Schemas;
using PellaLor.SMTP.Resources.Text;

#endregion // Using directives

namespace PellaLor.SMTP.Administration.Controls.Data
{
	/// <summary>
	/// Summary for the RepeaterPolicyActions control.
	/// </summary>
	public sealed partial class RepeaterPolicyActions : Repeater, ISMTPTextSection
	{
		#region Constants

		/// <summary>
		/// Section name passed to TextResource when looking up the button label.
		/// </summary>
		private const String TEXT_SECTION = "SMTPRepeaterPolicyActions";

		/// <summary>
		/// Used both as the text ID in the resource lookup and as the index into TEXT, whose entry
		/// is the fallback label.
		/// </summary>
		private const Int32 TextIDConfigurePolicyAction = 0;

		private static readonly String[] TEXT = new String[] { "Configure policy action" };

		#endregion


		#region Fields

		/// <summary>
		/// Backing delegate for OnPolicyActionClick; it stays null until a handler is added, which
		/// PolicyActionClicked checks.
		/// </summary>
		private PolicyActionClick mOnPolicyActionClick;

		/// <summary>
		/// Indicates the PolicyAction type. Incoming or Outgoing type.
		/// </summary>
		public PolicyActionTypeEnum PolicyActionType;

		#endregion

		#region Events

		public event PolicyActionClick OnPolicyActionClick
		{
			// Delegate.Combine accepts a null first operand, so the first subscriber needs no
			// special case.
			add { this.mOnPolicyActionClick = (PolicyActionClick)Delegate.Combine(this.mOnPolicyActionClick, value); }
			remove { this.mOnPolicyActionClick = (PolicyActionClick)Delegate.Remove(this.mOnPolicyActionClick, value); }
		}

		#endregion // Events


		#region Properties

		public Int32	LanguageID
		{
			get
			{
				// A value that was never set comes back null here, and the getter then falls back
				// to 2057.
				Object languageID = this.ViewState["LanguageID"];
				if (languageID == null)
				{
					return 2057;
				}
				return Convert.ToInt32(languageID);
			}

			set { this.ViewState["LanguageID"] = value; }
		}

		public Guid	PolicyActionRangeGuid
		{
			get
			{
				// Stored as the GUID's byte array; if it was never set, Guid.Empty is returned,
				// and clicks report that range.
				Byte[] buf = this.ViewState["PARG"] as Byte[];
				if (buf == null)
				{
					return Guid.Empty;
				}
				return new Guid(buf);
			}
			set { this.ViewState["PARG"] = value.ToByteArray(); }
		}

		#endregion // Properties


		#region Method implementations

		/// <summary>
		/// Called when initializing the repeater.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			// The template is assigned before base.OnInit, so it exists before the repeater
			// creates items from data binding or view state.
			InitializeComponent();
			
			base.OnInit(e);
		}

		/// <summary>
		/// Inserts the dynamic templates into the repeater.
		/// </summary>
		private void InitializeComponent()
		{
			System.Diagnostics.Debug.WriteLine("RepeaterPolicyActions.InitializeComponent()");
			this.CreateTemplates();
		}

		private void CreateTemplates()
		{
			// The template gets the private PolicyActionClicked as its callback, so it never
			// touches the event field directly.
			this.ItemTemplate = new CTemplateChoosePolicyAction(this, new PolicyActionClick(PolicyActionClicked));
		}

		private void PolicyActionClicked(Guid policyActionRangeGuid, Guid policyActionGuid)
		{
			// With no subscribers, a click is silently ignored.
			if (this.mOnPolicyActionClick != null)
			{
				this.mOnPolicyActionClick(policyActionRangeGuid, policyActionGuid);
			}
		}

		#endregion // Method implementations


		#region Implementations of class CTemplateChoosePolicyAction

		/// <summary>
		/// One template instance serves all items, so its handlers find row data through the
		/// sender's NamingContainer rather than through fields.
		/// </summary>
		private sealed class CTemplateChoosePolicyAction : ITemplate
		{
			private readonly RepeaterPolicyActions	_parent;
			private readonly PolicyActionClick		_evtHandler;

			/// <summary>
			/// Assigns the parameters to the member variables.
			/// </summary>
			/// <param name="parent">The owning object.</param>
			public CTemplateChoosePolicyAction(RepeaterPolicyActions parent, PolicyActionClick evtHandler)
			{
				this._parent		= parent;
				this._evtHandler	= evtHandler;
			}


			/// <summary>
			/// Inserts the controls to the specified cell.
			/// </summary>
			public void InstantiateIn(Control container)
			{
				ExImageButton	btn					= new ExImageButton();
				btn.Text							= TextResource.GetText(_parent.LanguageID, TEXT_SECTION, TextIDConfigurePolicyAction, RepeaterPolicyActions.TEXT[TextIDConfigurePolicyAction]);
				btn.DataBinding						+= new EventHandler(btn_DataBinding);
				btn.Click							+= new EventHandler(this.btn_Click);
				
				Literal lblPolicyActionDetails		= new Literal();
				lblPolicyActionDetails.DataBinding	+= new EventHandler(this.lblPolicyActionDetails_DataBinding);
				
				// Lays out a one-row table with the button in the first cell and the details
				// literal in the second.
				container.Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"5\" style=\"border-width:0px;\"><tr><td>"));
				container.Controls.Add(btn);
				container.Controls.Add(new LiteralControl("</td><td>"));
				container.Controls.Add(lblPolicyActionDetails);
				container.Controls.Add(new LiteralControl("</td></tr></table>"));
			}

			private void lblPolicyActionDetails_DataBinding(object sender, EventArgs e)
			{
				Literal									lblPolicyActionDetails			= (Literal)sender;
				// The container passed to InstantiateIn is the RepeaterItem, and its DataItem is
				// only available during data binding.
				RepeaterItem item												= (RepeaterItem)lblPolicyActionDetails.NamingContainer;
				PellaLor.Common.Policy.Settings.PolicyActionSettings policyActionSettings
																				= (PellaLor.Common.Policy.Settings.PolicyActionSettings)item.DataItem;

				BasePluginAdministration<PellaLor.Common.Plugin.v1.ISettings>						pluginAdministration			= null;

				// If the cached installation details are null, the literal is left empty.
				InstallationDetailsEx plugins = PellaLor.SMTP.Administration.CacheManager.GetInstallationDetails(true);

				try
				{
					if (plugins != null)
					{
						// Matches by converting the GUID column to a string and comparing it with
						// the action GUID's string form; only the first matching row is used.
						System.Data.DataRow[] drs
							= plugins.PolicyActions.Select("Convert(policyActionGUID,'System.String')='" + policyActionSettings.PolicyActionGuid.ToString() + "'");
						
						if (drs.Length > 0)
						{
							try
							{
								String policyActionFilename		= Convert.ToString(drs[0]["PolicyActionFilename"]);
								// Keeps the text before the first comma, for example
								// "Ns.AdminType, Assembly" becomes "Ns.AdminType".
								String policyActionAdminTypeName	= ((String)drs[0]["PolicyActionAdminTypeName"]).Split(',')[0];

								// Any exception from the row lookup or from plugin creation is
								// swallowed by the catch below, which leaves the literal empty.
								Boolean	ok	= BasePluginAdministrationHelper.CreatePluginAdmin(policyActionFilename, policyActionAdminTypeName, null, out pluginAdministration);

								if (ok)
								{
									pluginAdministration.LanguageID			= this._parent.LanguageID;
									lblPolicyActionDetails.Text				= String.Format("<b>{0}</b><br/>{1}", pluginAdministration.ModuleFullName, pluginAdministration.ModuleDescription);
								}
							}
							catch
							{
							}
						}
					}
				}
				finally
				{
					// Disposes the admin object whenever one was created, whether or not text was
					// set.
					if (pluginAdministration != null)
					{
						pluginAdministration.Dispose();
					}
				}
			}

			private static void btn_DataBinding(object sender, EventArgs e)
			{
				ExImageButton	btn						= (ExImageButton)sender;
				RepeaterItem	item					= (RepeaterItem)btn.NamingContainer;
				PellaLor.Common.Policy.Settings.PolicyActionSettings
								policyActionSettings	= (PellaLor.Common.Policy.Settings.PolicyActionSettings)item.DataItem;

				// The GUID string is kept in CommandArgument, so on postback btn_Click can recover
				// it without a DataItem.
				btn.CommandArgument						= policyActionSettings.PolicyActionGuid.ToString();

			}

			private void btn_Click(object sender, EventArgs e)
			{
				ExImageButton btn								= (ExImageButton)sender;

				// Parses back the string written in btn_DataBinding.
				Guid policyActionGuid							= new Guid(btn.CommandArgument);
				// The range GUID comes from the parent's view state at click time and is the same
				// for every row.
				this._evtHandler(
					this._parent.PolicyActionRangeGuid,
					policyActionGuid);
			}
		}

		#endregion // Implementations of class CTemplateChoosePolicyAction
	}
}
