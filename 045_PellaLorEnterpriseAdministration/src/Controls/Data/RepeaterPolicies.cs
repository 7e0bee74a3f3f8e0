/*
 * Renders a list of policies as a repeater in which each row shows an image button beside an HTML
 * label, and passes button clicks on through the public PolicyClick event. Item templates are set
 * during OnInit, and each row's button and label fill themselves in when the row is data-bound,
 * reading a PolicySettings object from the row's data item. Both binding handlers compare each
 * policy with CurrentPolicyGUID and read LanguageID, so callers set these fields before calling
 * DataBind. The button's CommandArgument carries the policy's GUID as a string, so a PolicyClick
 * handler can tell which policy was chosen from the sender.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web.Controls;
using PellaLor.Enterprise.Resources.Text;


namespace PellaLor.Enterprise.Administration.Controls.Data
{
    public sealed class RepeaterPolicies : Repeater, IEnterpriseTextSection
    {
        #region Constructors and Destructor

        public RepeaterPolicies()
        {
        }


        #endregion

        #region Overriden methods

        /// <summary>
        /// The item template must be assigned before base.OnInit runs, so that the repeater has a
        /// template when it creates its items.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        #endregion

        #region Private methods

        private void InitializeComponent()
        {
            CreateTemplates();
        }


        private void CreateTemplates()
        {
            ItemTemplate = new CTemplateChoosePolicy(this, OnButtonClick);
        }


        /// <summary>
        /// The sender passed on is the clicked ExImageButton itself, so subscribers can read its
        /// CommandArgument to find the policy GUID; with no subscribers the click is dropped.
        /// </summary>
        private void OnButtonClick(object sender, EventArgs e)
        {
            if (PolicyClick != null)
            {
                PolicyClick(sender, e);
            }
        }


        /// <summary>
        /// Builds each repeater row and fills it in at bind time, reading the parent's
        /// CurrentPolicyGUID and LanguageID.
        /// </summary>
        class CTemplateChoosePolicy : ITemplate
        {
            readonly RepeaterPolicies _parent;
            readonly EventHandler _evtHandler;


            public CTemplateChoosePolicy(RepeaterPolicies parent, EventHandler evtHandler)
            {
                _parent = parent;
                _evtHandler = evtHandler;
            }


            /// <summary>
            /// Lays out each row as a borderless one-row, two-cell table, with the button in the
            /// first cell and the label in the second.
            /// </summary>
            public void InstantiateIn(Control container)
            {
                ExImageButton button = new ExImageButton();
                button.DataBinding += OnButtonDataBind;

                if (_evtHandler != null)
                {
                    button.Click += _evtHandler;
                }

                Literal label = new Literal();
                label.DataBinding += OnLabelDataBind;

                container.Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"4\" style=\"border-width:0px;\"><tr><td>"));
                container.Controls.Add(button);
                container.Controls.Add(new LiteralControl("</td><td>"));
                container.Controls.Add(label);
                container.Controls.Add(new LiteralControl("</td></tr></table>"));
            }


            private void OnButtonDataBind(object sender, EventArgs e)
            {
                ExImageButton button = sender as ExImageButton;
                RepeaterItem container = button.NamingContainer as RepeaterItem;
                PolicySettings settings = container.DataItem as PolicySettings;

                // TEXT[0] is passed as the fallback text for index 0 of the section named by
                // TEXT_SECTION.
                button.Text = TextResource.GetText(_parent.LanguageID, TEXT_SECTION, 0, TEXT[0]);
                button.CommandArgument = settings.PolicyGuid.ToString();
                // Marks the button as selected for the row whose policy is the current one.
                button.Selected = settings.PolicyGuid == _parent.CurrentPolicyGUID;
            }


            private void OnLabelDataBind(object sender, EventArgs e)
            {
                Literal label = sender as Literal;
                RepeaterItem container = label.NamingContainer as RepeaterItem;
                PolicySettings settings = container.DataItem as PolicySettings;

                IUsergroupList usergroupList = EnterpriseCacheManager.GetUsergroups(true);
                IUsergroup usergroup = usergroupList.GetUsergroup(settings.UsergroupID);

                // The default policy shows a shared localized phrase instead of its stored name.
                string strPolicyName = settings.IsDefault ? CommonPhrases.GetText(_parent.LanguageID, CommonPhrases.DefaultPolicyTextLink) : settings.Name;
                string strUsergroup = string.Empty;
                if (usergroup != null)
                {
                    strUsergroup = usergroup.Name;
                }

                // The user group name is shown in italics after the policy name, unless the cached
                // group list holds exactly two groups or no group name was found; for example,
                // "Sales" under group "Staff" renders as Sales (<i>Staff</i>).
                if (usergroupList.Count != 2 && !string.IsNullOrEmpty(strUsergroup))
                {
                    label.Text = string.Format("{0} (<i>{1}</i>)", Functions.HtmlEncode(strPolicyName), Functions.HtmlEncode(strUsergroup));
                }
                else
                {
                    label.Text = Functions.HtmlEncode(strPolicyName);
                }

                // Bolding is applied after encoding, so the added tags stay as markup.
                if (settings.PolicyGuid == _parent.CurrentPolicyGUID)
                {
                    label.Text = "<b>" + label.Text + "</b>";
                }
            }
        }

        #endregion

        #region Public properties

        public event EventHandler PolicyClick;


        public Guid CurrentPolicyGUID = Guid.Empty;
        public int LanguageID = 2057;
        public Guid UsergroupID = Guid.Empty;
        public bool AdministrationState = true;
        #endregion
        #region Static fields

        static readonly string[] TEXT = new string[] {
            "Configure policy" };

        #endregion
        #region Constants

        private const string TEXT_SECTION = "EnterpriseRepeaterPolicies";

        #endregion
    }
}
