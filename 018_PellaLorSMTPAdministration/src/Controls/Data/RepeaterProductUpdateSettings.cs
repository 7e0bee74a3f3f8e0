/*
 * Renders one table block per product update setting bound to the repeater, showing its name,
 * description, next check and initiation type, plus a configure button and a check-now button.
 * OnInit assigns the item template before base initialization, and the template creates fresh
 * controls for every item. Each control's DataBinding handler reads the current
 * ProductUpdateSetting from its RepeaterItem. Both buttons carry the item's ModuleGUID in
 * CommandArgument and are routed through private handlers to the two public events, so subscribers
 * identify the row from the sender button.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.Update;
using PellaLor.Common.Web.Controls;
using PellaLor.SMTP.Administration.Resources.Text;

namespace PellaLor.SMTP.Administration.Controls.Data
{
	/// <summary>
	/// Repeater listing the product update settings.
	/// </summary>
    public sealed class RepeaterProductUpdateSettings : Repeater
    {
		/// <summary>
		/// Raised when a row's configure button is clicked; the sender is that ExImageButton, whose
		/// CommandArgument holds the row's ModuleGUID as a string.
		/// </summary>
		public event EventHandler ProductUpdateSettingClick;
		/// <summary>
		/// Raised for a row's check-now button, with the same sender and CommandArgument convention
		/// as the configure event.
		/// </summary>
		public event EventHandler ProductUpdateSettingCheckUpdateClick;

        /// <summary>
        /// Kept in ViewState so it survives postbacks; when nothing has been stored the getter
        /// returns 2057. Set it before items are instantiated, because button captions and column
        /// labels are resolved in InstantiateIn rather than at data binding.
        /// </summary>
        public int LanguageID
        {
            get
            {
                object vs_cpid = this.ViewState["LanguageID"];
                return (vs_cpid == null) ? 2057 : Convert.ToInt32(vs_cpid);
            }
            set
            {
                this.ViewState["LanguageID"] = value;
            }
        }

        #region Constructor
        public RepeaterProductUpdateSettings()
            : base()
        {
        }
        #endregion

        #region OnInit
        protected override void OnInit(EventArgs e)
        {
            // The item template must be assigned before base.OnInit so it is in place when the
            // repeater later creates its items.
            InitializeComponent();

            base.OnInit (e);
        }

        private void InitializeComponent()
        {
            CreateTemplates();
        }
        #endregion
        #region Create templates
        void CreateTemplates()
		{
            // Passes this repeater's own private handlers, so every row's buttons funnel into the
            // two public events.
            this.ItemTemplate = new CTemplateProductUpdateSetting(this,
                                                    new System.EventHandler(OnConfigureProductUpdate),
                                                    new System.EventHandler(OnUpdateCheck));
		}
		#region CTemplateProductUpdateSetting
        /// <summary>
        /// Builds one item's controls; it keeps the parent only to read LanguageID, and holds the
        /// two click handlers that are attached to each newly created button.
        /// </summary>
        sealed class CTemplateProductUpdateSetting : System.Web.UI.ITemplate
        {
			private RepeaterProductUpdateSettings _parent;
			private System.EventHandler _configureHandler;
			private System.EventHandler _updatecheckHandler;

            public CTemplateProductUpdateSetting(RepeaterProductUpdateSettings parent,
													System.EventHandler configureHandler,
													System.EventHandler updatecheckHandler)
            {
				this._parent = parent;
				this._configureHandler = configureHandler;
				this._updatecheckHandler = updatecheckHandler;
            }

            /// <summary>
            /// Only DataBinding handlers are attached here, so the bound values are filled in when
            /// the repeater binds. The fixed LiteralControl fragments together form one 600-pixel,
            /// three-column table in which the name and description span all three columns.
            /// </summary>
            public void InstantiateIn(System.Web.UI.Control container)
            {
				Literal updatename = new Literal();
				updatename.DataBinding += new EventHandler(litProductUpdateName_DataBinding);

				Literal updatedescription = new Literal();
				updatedescription.DataBinding += new EventHandler(litProductUpdateDescription_DataBinding);

				Literal nextscheduledupdate = new Literal();
				nextscheduledupdate.DataBinding += new EventHandler(litNextScheduledUpdate_DataBinding);

				Literal updatetype = new Literal();
				updatetype.DataBinding += new EventHandler(litUpdateType_DataBinding);

				ExImageButton btnConfigureProductUpdate = new ExImageButton();
				btnConfigureProductUpdate.Text = AdministrationUpdateTextResources.GetText(_parent.LanguageID, AdministrationUpdateTextResources.UpdateSettingsColumnConfigure);
				btnConfigureProductUpdate.Click += _configureHandler;
				btnConfigureProductUpdate.DataBinding += new EventHandler(btn_DataBinding);

				ExImageButton btnProductUpdateCheckNow = new ExImageButton();
				btnProductUpdateCheckNow.Text = AdministrationUpdateTextResources.GetText(_parent.LanguageID, AdministrationUpdateTextResources.UpdateSettingsColumnUpdateCheck);
				btnProductUpdateCheckNow.Click += _updatecheckHandler;
				btnProductUpdateCheckNow.DataBinding += new EventHandler(btn_DataBinding);

				container.Controls.Add( new LiteralControl("<table cellpadding=\"0\" cellspacing=\"5\" style=\"border-width:0px;margin:5px 0px 15px 0;background-color:#efefef;width:600px;\"><tr><td style=\"font-weight:bold;white-space:nowrap;\" colspan=\"3\">"));
				container.Controls.Add(updatename);
				container.Controls.Add(new LiteralControl("</td></tr><tr><td colspan=\"3\" style=\"padding-bottom:15px;\">"));
				container.Controls.Add(updatedescription);
				container.Controls.Add(new LiteralControl("</td></tr><tr><td style=\"white-space:nowrap;\">" + AdministrationUpdateTextResources.GetText(_parent.LanguageID, AdministrationUpdateTextResources.UpdateSettingsColumnNextCheck) + ":</td><td style=\"width:99%;\" colspan=\"2\">"));
				container.Controls.Add(nextscheduledupdate);
				container.Controls.Add(new LiteralControl("</td></tr><tr><td style=\"white-space:nowrap;\">" + AdministrationUpdateTextResources.GetText(_parent.LanguageID, AdministrationUpdateTextResources.UpdateSettingsColumnType) + ":</td><td style=\"width:99%;\" colspan=\"2\">"));
				container.Controls.Add(updatetype);
				container.Controls.Add(new LiteralControl("</td></tr><tr><td>&nbsp;</td><td style=\"padding-top:15px;width:99%;\">"));
				container.Controls.Add(btnConfigureProductUpdate);
				container.Controls.Add(new LiteralControl("</td><td style=\"padding-top:15px;float:right;\">"));
				container.Controls.Add(btnProductUpdateCheckNow);
				container.Controls.Add(new LiteralControl("</td></tr></table>"));
			}

			/// <summary>
			/// Shared by both buttons: stores the bound item's ModuleGUID as text in
			/// CommandArgument, which is the only per-row data the click events carry.
			/// </summary>
			private void btn_DataBinding(object sender, EventArgs e)
			{
				ExImageButton btn = sender as ExImageButton;
				RepeaterItem ri = btn.NamingContainer as RepeaterItem;
				// Every binding handler reaches its data the same way: the control's
				// NamingContainer is the RepeaterItem, and its DataItem is expected to be a
				// ProductUpdateSetting.
				ProductUpdateSetting productupdatesetting = ri.DataItem as ProductUpdateSetting;
				btn.CommandArgument = productupdatesetting.ModuleGUID.ToString();
			}

			private void litUpdateType_DataBinding(object sender, EventArgs e)
			{
				Literal lit = sender as Literal;
				RepeaterItem ri = lit.NamingContainer as RepeaterItem;
				ProductUpdateSetting productupdatesetting = ri.DataItem as ProductUpdateSetting;
				// The InitiationType enum value itself is passed to GetText to obtain its
				// localized label.
				lit.Text = AdministrationUpdateTextResources.GetText(_parent.LanguageID, productupdatesetting.InitiationType);
			}

			private void litNextScheduledUpdate_DataBinding(object sender, EventArgs e)
			{
				Literal lit = sender as Literal;
				RepeaterItem ri = lit.NamingContainer as RepeaterItem;
				ProductUpdateSetting productupdatesetting = ri.DataItem as ProductUpdateSetting;
				// Schedule shows the next daily run computed from UpdateTime, formatted as year,
				// month, day, hour and minute. Download and Notification both show the same
				// localized visit text, and any other type leaves the Literal empty.
				if (productupdatesetting.InitiationType == ProductUpdateInitiationTypeEnum.Schedule)
				{
					DateTime nextupdatedatetime = Common.Web.Controls.TimeSelectionControl.CalculateFirstTimeout(productupdatesetting.UpdateTime, Common.Web.Controls.TimeSelectionControl.ViewTypeEnum.Daily);
					lit.Text = nextupdatedatetime.ToString("yyyy-MM-dd HH:mm");
				}
				else if (productupdatesetting.InitiationType == ProductUpdateInitiationTypeEnum.Download)
				{
					lit.Text = AdministrationUpdateTextResources.GetText(_parent.LanguageID, AdministrationUpdateTextResources.UpdateSettingsColumnUpdateVisit);
				}
				else if (productupdatesetting.InitiationType == ProductUpdateInitiationTypeEnum.Notification)
				{
					lit.Text = AdministrationUpdateTextResources.GetText(_parent.LanguageID, AdministrationUpdateTextResources.UpdateSettingsColumnUpdateVisit);
				}
			}

			private void litProductUpdateName_DataBinding(object sender, EventArgs e)
			{
				Literal lit = sender as Literal;
				RepeaterItem ri = lit.NamingContainer as RepeaterItem;
				ProductUpdateSetting productupdatesetting = ri.DataItem as ProductUpdateSetting;
				lit.Text = productupdatesetting.GetModuleFullName(_parent.LanguageID);
			}

			private void litProductUpdateDescription_DataBinding(object sender, EventArgs e)
			{
				Literal lit = sender as Literal;
				RepeaterItem ri = lit.NamingContainer as RepeaterItem;
				ProductUpdateSetting productupdatesetting = ri.DataItem as ProductUpdateSetting;
				lit.Text = productupdatesetting.GetModuleDescription(_parent.LanguageID);
			}
        }
        #endregion
        #endregion

        void OnConfigureProductUpdate(object sender, EventArgs e)
        {
            // Forwards the clicked button as sender; the null check skips raising the event when
            // no handler is attached.
            if (ProductUpdateSettingClick != null)
                this.ProductUpdateSettingClick(sender, e);
        }

		void OnUpdateCheck(object sender, EventArgs e)
		{
			if (this.ProductUpdateSettingCheckUpdateClick != null)
				this.ProductUpdateSettingCheckUpdateClick(sender, e);
		}
    }
}
