/*
 * Lists the client instances of a distributed server configuration, one small table per ClientRow
 * with its machine name, a coordinator marker and an eviction button. The template is set in
 * OnInit, and its data-binding handlers read each row back from the RepeaterItem naming container.
 * Labels are fetched from TextResource in the EnterpriseRepeaterGridInstances section, with the
 * English strings in TEXT as fallbacks. Eviction clicks are forwarded with the original button as
 * sender, and its CommandArgument carries the client ID.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.Data.Schemas;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web.Controls;

namespace PellaLor.Enterprise.Administration.Controls.Data
{
    /// <summary>
    /// <see cref="Repeater">Repeater</see> used for repeating <see cref="DistributedServerConfiguration.ClientRow">client
    /// instance</see> in a distributed infrastructure.
    /// </summary>
    public sealed class RepeaterGridInstances : Repeater, PellaLor.Enterprise.Resources.Text.IEnterpriseTextSection
    {
        const string TEXT_SECTION = "EnterpriseRepeaterGridInstances";

        /// <summary>
        /// These IDs double as indexes into TEXT, so they must stay within 0 to 3 and match the
        /// array order.
        /// </summary>
        const int TextIDMachineName = 0;
        const int TextIDCoordinator = 1;
        const int TextIDEvictFromGrid = 2;
        const int TextIDStatus = 3;

        static readonly string[] TEXT =
        {
            "Machine name", "Coordinator", "Evict from grid", "Status"
        };

        /// <summary>
        /// Passes the English default from TEXT as a fallback; for example, GetText(TextIDStatus)
        /// falls back to "Status" when no localized text exists.
        /// </summary>
        string GetText(int textID)
        {
            return TextResource.GetText(LanguageID, TEXT_SECTION, textID, TEXT[textID]);
        }

        /// <summary>
        /// Initial language before any caller sets LanguageID.
        /// </summary>
        int _languageID = 2057;

        //===========================================================

        /// <summary>
        /// See <see cref="PellaLor.Enterprise.Resources.Text.IEnterpriseTextSection.LanguageID">IEnterpriseTextSection.LanguageID</see>.
        /// </summary>
        public int LanguageID
        {
            get { return _languageID; }
            set { _languageID = value; }
        }

        //===========================================================
        /// <summary>
        /// Hook for clicks on evict buttons.
        /// </summary>
        public event EventHandler EvictClusterInstanceClick;
        //===========================================================
        /// <summary>
        /// See <see cref="Control.OnInit">Control.OnInit</see>.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();

            base.OnInit(e);
        }
        //===========================================================
        void InitializeComponent()
        {
            CreateTemplates();
        }
        //===========================================================
        void CreateTemplates()
        {
            // Passes OnButtonClick rather than the event itself, so subscribers added after the
            // template was built are still reached.
            ItemTemplate = new CTemplateClusterInstance(this, OnButtonClick);
        }
        //===========================================================
        void OnButtonClick(object sender, EventArgs e)
        {
            // Forwards the original sender unchanged, so handlers can read the client ID from the
            // button's CommandArgument.
            if (EvictClusterInstanceClick != null)
            {
                EvictClusterInstanceClick(sender, e);
            }
        }
        //===========================================================
        class CTemplateClusterInstance : ITemplate
        {
            readonly RepeaterGridInstances _parent;
            /// <summary>
            /// Wired to every eviction button's Click; a null handler leaves the buttons with no
            /// click action.
            /// </summary>
            readonly EventHandler _evtHandler;

            public CTemplateClusterInstance(RepeaterGridInstances parent, EventHandler evtHandler)
            {
                _parent = parent;
                _evtHandler = evtHandler;
            }

            /// <summary>
            /// Builds a two-column label/value table; the label cells use the parent's localized
            /// text at instantiation time, and the values are filled in during data binding.
            /// </summary>
            public void InstantiateIn(Control container)
            {
                //overall table
                Label _lblMachineName = new Label();
                _lblMachineName.DataBinding += lblMachineName_DataBinding;

                LiteralControl _lblCord = new LiteralControl();
                _lblCord.DataBinding += litCoordinator_DataBinding;

                ExImageButton _btnEviction = new ExImageButton();
                // The button text is set once here from the parent's current LanguageID.
                _btnEviction.Text = _parent.GetText(TextIDEvictFromGrid);
                _btnEviction.DataBinding += _btnEvictClusterInstance_DataBinding;
                if (_evtHandler != null)
                {
                    _btnEviction.Click += _evtHandler;
                }

                container.Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"4\" style=\"border-width:0px;\"><tr><td style=\"font-weight:bold;\">"));
                container.Controls.Add(new LiteralControl(_parent.GetText(TextIDMachineName) + ":"));
                container.Controls.Add(new LiteralControl("</td><td>"));
                container.Controls.Add(_lblMachineName);
                container.Controls.Add(new LiteralControl("</td></tr><tr><td style=\"font-weight:bold;\">"));
                container.Controls.Add(new LiteralControl(_parent.GetText(TextIDCoordinator) + ":"));
                container.Controls.Add(new LiteralControl("</td><td>"));
                container.Controls.Add(_lblCord);
                container.Controls.Add(new LiteralControl("</td></tr><tr><td>&nbsp;</td><td>"));
                container.Controls.Add(_btnEviction);
                container.Controls.Add(new LiteralControl("</td></tr></table>"));
            }

            void lblMachineName_DataBinding(object sender, EventArgs e)
            {
                Label _lblMName = (Label)sender;
                RepeaterItem _container = (RepeaterItem)_lblMName.NamingContainer;
                DistributedServerConfiguration.ClientRow _dataItem = (DistributedServerConfiguration.ClientRow)_container.DataItem;

                // A blank name is replaced by italic CommonPhrases text 23; because Label output
                // is not encoded, the tags render as markup.
                _lblMName.Text = _dataItem.name;
                if (_lblMName.Text.Length == 0)
                {
                    _lblMName.Text = string.Format("<i>{0}</i>",
                        CommonPhrases.GetText(_parent.LanguageID, 23));
                }
            }

            void litCoordinator_DataBinding(object sender, EventArgs e)
            {
                LiteralControl _litCoordinator = (LiteralControl)sender;
                RepeaterItem _container = (RepeaterItem)_litCoordinator.NamingContainer;
                DistributedServerConfiguration.ClientRow _dataItem = (DistributedServerConfiguration.ClientRow)_container.DataItem;
                // Reads the cached cluster configuration on every row; the first Server row's
                // serverID identifies the coordinator.
                DistributedServerConfiguration d = (DistributedServerConfiguration)EnterpriseCacheManager.GetClusterConfiguration(true).ServerConfiguration;

                // A client is marked coordinator when its clientID equals that serverID; every
                // other row gets an empty cell.
                bool _isServer = (_dataItem.clientID == ((DistributedServerConfiguration.ServerRow)d.Server.Rows[0]).serverID);
                if (_isServer)
                {
                    _litCoordinator.Text = _parent.GetText(TextIDCoordinator);
                }
                else
                {
                    _litCoordinator.Text = string.Empty;
                }
            }

            static void _btnEvictClusterInstance_DataBinding(object sender, EventArgs e)
            {
                ExImageButton _btn = (ExImageButton)sender;
                RepeaterItem _container = (RepeaterItem)_btn.NamingContainer;
                DistributedServerConfiguration.ClientRow _dataItem = (DistributedServerConfiguration.ClientRow)_container.DataItem;

                // The client ID string lets the evict handler find which instance to remove.
                _btn.CommandArgument = _dataItem.clientID.ToString();
            }
        }
    }
}
