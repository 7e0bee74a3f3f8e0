/*
 * Renders a list of ProductUpdateSetting objects, one styled HTML table per item, showing the
 * name, description, next scheduled update and update type, plus a configure button and a
 * check-for-updates button. The repeater assigns its ItemTemplate during OnInit. The nested
 * template builds each item's controls, and each literal and button fills itself from the item's
 * DataItem when data binding runs. Button clicks go to the repeater's private handlers, which
 * re-raise them as public events. Every displayed text is looked up with the LanguageID kept in
 * ViewState.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.Update;
using PellaLor.Common.Web.Controls;
using PellaLor.Enterprise.Administration.Resources.Text;

namespace PellaLor.Enterprise.Administration.Controls.Data
{
    /// <summary>
    /// Repeater that lists product update settings and provides buttons to
    /// configure the update settings and to check for updates.
    /// </summary>
    public sealed class RepeaterProductUpdateSettings : Repeater
    {
        /// <summary>
        /// Raised when an item's configure button is clicked; the sender is that ExImageButton,
        /// whose CommandArgument holds the item's ModuleGUID as a string.
        /// </summary>
        public event EventHandler ProductUpdateSettingClick;
        /// <summary>
        /// Raised when an item's check-for-updates button is clicked, with the same sender and
        /// CommandArgument as the configure event.
        /// </summary>
        public event EventHandler ProductUpdateSettingCheckUpdateClick;

        /// <summary>
        /// Language used for every text resource lookup and for module names and descriptions; kept
        /// in ViewState so a value set on an earlier request still applies after postback.
        /// </summary>
        public int LanguageID
        {
            get
            {
                object oValue = this.ViewState["LanguageID"];
                if (oValue == null)
                {
                    // Fallback when LanguageID was never set on this control.
                    return 2057;
                }
                else
                {
                    return Convert.ToInt32(oValue);
                }
            }
            set
            {
                this.ViewState["LanguageID"] = value;
            }
        }

        #region Constructor

        public RepeaterProductUpdateSettings()
        {
        }

        #endregion

        #region Event handling methods

        /// <summary>
        /// The ItemTemplate is assigned before base.OnInit so it exists whenever the Repeater
        /// creates its items, including when rebuilding them from view state on postback; without
        /// it no buttons would be recreated and their Click events could not fire.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            // Required for Visual Studio's Designer support
            InitializeComponent();

            base.OnInit(e);
        }

        /// <summary>
        /// Component initializer
        /// </summary>
        private void InitializeComponent()
        {
            CreateTemplates();
        }

        #endregion

        #region Private Method

        /// <summary>
        /// Creates the templates to use with the repeater.
        /// </summary>
        private void CreateTemplates()
        {
            // The template keeps a reference to this repeater so it can read LanguageID when each
            // item is built, and it wires the private handlers below to every button's Click.
            this.ItemTemplate = new CTemplateProductUpdateSetting(this, new EventHandler(OnConfigureProductUpdate), new EventHandler(OnUpdateCheck));
        }

        /// <summary>
        /// Handles the configure product update event
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event arguments</param>
        private void OnConfigureProductUpdate(object sender, EventArgs e)
        {
            // Call all registered event handlers for this event
            if (ProductUpdateSettingClick != null)
            {
                // The sender is passed on unchanged, so subscribers receive the clicked button and
                // can read its CommandArgument.
                ProductUpdateSettingClick(sender, e);
            }
        }

        /// <summary>
        /// Handles the check for updates event
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event arguments</param>
        private void OnUpdateCheck(object sender, EventArgs e)
        {
            // Call all registered event handlers for this event
            if (ProductUpdateSettingCheckUpdateClick != null)
            {
                ProductUpdateSettingCheckUpdateClick(sender, e);
            }
        }

        #endregion

        #region Private Class

        /// <summary>
        /// Item template shared by all rows; each InstantiateIn call builds an independent set of
        /// controls for one RepeaterItem.
        /// </summary>
        private sealed class CTemplateProductUpdateSetting : ITemplate
        {
            private readonly RepeaterProductUpdateSettings _parent;
            private readonly EventHandler _configureHandler;
            private readonly EventHandler _updatecheckHandler;

            public CTemplateProductUpdateSetting(RepeaterProductUpdateSettings parent, EventHandler configureHandler, EventHandler updatecheckHandler)
            {
                _parent = parent;
                _configureHandler = configureHandler;
                _updatecheckHandler = updatecheckHandler;
            }

            /// <summary>
            /// Labels and button captions are resolved now from the current LanguageID, while the
            /// data-driven literals stay empty until DataBind raises their DataBinding events.
            /// </summary>
            public void InstantiateIn(Control container)
            {
                Literal litProductUpdateName = new Literal();
                litProductUpdateName.DataBinding += new EventHandler(litProductUpdateName_DataBinding);

                Literal litProductUpdateDescription = new Literal();
                litProductUpdateDescription.DataBinding += new EventHandler(litProductUpdateDescription_DataBinding);

                Literal litNextScheduledUpdate = new Literal();
                litNextScheduledUpdate.DataBinding += new EventHandler(litNextScheduledUpdate_DataBinding);

                Literal litUpdateType = new Literal();
                litUpdateType.DataBinding += new EventHandler(litUpdateType_DataBinding);

                // Update repeater item
                ExImageButton imgButtonUpdate = new ExImageButton();
                // Caption comes from text resource 8 and is fixed at creation, not at binding.
                imgButtonUpdate.Text = EnterpriseAdministrationUpdateTextResources.GetText(_parent.LanguageID, 8);
                imgButtonUpdate.Click += _configureHandler;
                // Both buttons share btn_DataBinding, which stamps the item's module GUID onto
                // them.
                imgButtonUpdate.DataBinding += new EventHandler(btn_DataBinding);

                // Check for updates button
                ExImageButton imgButtonCheckForUpdates = new ExImageButton();
                imgButtonCheckForUpdates.Text = EnterpriseAdministrationUpdateTextResources.GetText(_parent.LanguageID, 10);
                imgButtonCheckForUpdates.Click += _updatecheckHandler;
                imgButtonCheckForUpdates.DataBinding += new EventHandler(btn_DataBinding);

                // Build container table
                container.Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"5\" style=\"border-width:0px;margin:5px 0px 15px 0;background-color:#efefef;width:600px;\"><tr><td style=\"font-weight:bold;white-space:nowrap;\" colspan=\"3\">"));
                container.Controls.Add(litProductUpdateName);
                container.Controls.Add(new LiteralControl("</td></tr><tr><td colspan=\"3\" style=\"padding-bottom:15px;\">"));
                container.Controls.Add(litProductUpdateDescription);
                // Row label from text resource 6, with a colon appended, is inserted directly into
                // the markup.
                container.Controls.Add(new LiteralControl("</td></tr><tr><td style=\"white-space:nowrap;\">" + EnterpriseAdministrationUpdateTextResources.GetText(_parent.LanguageID, 6) + ":</td><td style=\"width:99%;\" colspan=\"2\">"));
                container.Controls.Add(litNextScheduledUpdate);
                container.Controls.Add(new LiteralControl("</td></tr><tr><td style=\"white-space:nowrap;\">" + EnterpriseAdministrationUpdateTextResources.GetText(_parent.LanguageID, 7) + ":</td><td style=\"width:99%;\" colspan=\"2\">"));
                container.Controls.Add(litUpdateType);
                // The empty first cell of the last row places the two buttons under the value
                // column.
                container.Controls.Add(new LiteralControl("</td></tr><tr><td>&nbsp;</td><td style=\"padding-top:15px;width:99%;\">"));
                container.Controls.Add(imgButtonUpdate);
                container.Controls.Add(new LiteralControl("</td><td style=\"padding-top:15px;float:right;\">"));
                container.Controls.Add(imgButtonCheckForUpdates);
                container.Controls.Add(new LiteralControl("</td></tr></table>"));

            }

            /// <summary>
            /// Static because it needs only the sender; DataItem is set only during data binding,
            /// so this runs only when DataBind is called on the items.
            /// </summary>
            private static void btn_DataBinding(object sender, EventArgs e)
            {
                ExImageButton btn = sender as ExImageButton;
                RepeaterItem item = btn.NamingContainer as RepeaterItem;
                ProductUpdateSetting settings = item.DataItem as ProductUpdateSetting;
                // The CommandArgument is the only link from a later click back to its setting,
                // because DataItem is not available on postback.
                btn.CommandArgument = settings.ModuleGUID.ToString();
            }

            private void litUpdateType_DataBinding(object sender, EventArgs e)
            {

                Literal lit = sender as Literal;
                RepeaterItem item = lit.NamingContainer as RepeaterItem;
                ProductUpdateSetting settings = item.DataItem as ProductUpdateSetting;

                // The setting's InitiationType is used directly as the text resource key.
                lit.Text = EnterpriseAdministrationUpdateTextResources.GetText(_parent.LanguageID, settings.InitiationType);
            }

            private void litNextScheduledUpdate_DataBinding(object sender, EventArgs e)
            {
                Literal lit = sender as Literal;
                RepeaterItem item = lit.NamingContainer as RepeaterItem;
                ProductUpdateSetting settings = item.DataItem as ProductUpdateSetting;

                // Only Daily shows a time. CalculateFirstTimeout turns UpdateTime into the next
                // DateTime, which is formatted as year-month-day and 24-hour hour:minute.
                if (settings.InitiationType == ProductUpdateInitiationTypeEnum.Daily)
                {
                    DateTime nextUpdate = TimeSelectionControl.CalculateFirstTimeout(settings.UpdateTime, TimeSelectionControl.ViewTypeEnum.Daily);
                    lit.Text = nextUpdate.ToString("yyyy-MM-dd HH:mm");
                }
                else if (settings.InitiationType == ProductUpdateInitiationTypeEnum.Never)
                {
                    // Never and Manual both show text resource 12; any other initiation type
                    // leaves the literal empty.
                    lit.Text = EnterpriseAdministrationUpdateTextResources.GetText(_parent.LanguageID, 12);
                }
                else if (settings.InitiationType == ProductUpdateInitiationTypeEnum.Manual)
                {
                    lit.Text = EnterpriseAdministrationUpdateTextResources.GetText(_parent.LanguageID, 12);
                }
            }

            private void litProductUpdateName_DataBinding(object sender, EventArgs e)
            {
                Literal lit = sender as Literal;
                RepeaterItem item = lit.NamingContainer as RepeaterItem;
                ProductUpdateSetting settings = item.DataItem as ProductUpdateSetting;

                // Full module name in the repeater's language.
                lit.Text = settings.GetModuleFullName(_parent.LanguageID);
            }

            private void litProductUpdateDescription_DataBinding(object sender, EventArgs e)
            {
                Literal lit = sender as Literal;
                RepeaterItem item = lit.NamingContainer as RepeaterItem;
                ProductUpdateSetting settings = item.DataItem as ProductUpdateSetting;

                // Module description in the repeater's language, written into the second table
                // row.
                lit.Text = settings.GetModuleDescription(_parent.LanguageID);
            }
        }

        #endregion
    }
}
