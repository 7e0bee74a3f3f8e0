using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls;
using PellaLor.SMTP.Data;
using PellaLor.SMTP.Resources.Text;
using PellaLor.Common;
using PellaLor.Common.UserDirectory;

namespace PellaLor.SMTP.Administration.Controls.Data
{
    /// <summary>
    /// Summary description for RepeaterPolicies.
    /// </summary>
    public sealed class RepeaterPolicies : Repeater, ISMTPTextSection
    {
        #region Static Constants and properties

        /// <summary>
        /// Text section ID
        /// </summary>
        private const string TEXT_SECTION = "SMTPRepeaterPolicies";
        /// <summary>
        /// Contains text to be displayed, loaded on init from XML
        /// </summary>
        private static readonly string[] TEXT = new string[] { "Configure policy" /*0*/};
        #endregion

        #region Public Fields
        /// <summary>
        /// Policy GUID assigned by administration class
        /// </summary>
        public Guid CurrentPolicyGUID = Guid.Empty;
        /// <summary>
        /// LanguageID of the client
        /// </summary>
        public int LanguageID = 2057;
        /// <summary>
        /// Usergroup GUID assigned by administration class
        /// </summary>
        public Guid UsergroupID = Guid.Empty;
        /// <summary>
        /// Administration state of the policy. Use Enabled to represent Disabled state.
        /// </summary>
        public bool AdministrationState = true;
        #endregion

        /// <summary>
        /// Event which is raised when the client clicks the button on this control
        /// </summary>
        public event EventHandler PolicyClick;

        /// <summary>
        /// Creates the instance of RepeaterPolicies
        /// </summary>
        public RepeaterPolicies()
        {
        }

        #region Web Form Designer generated code

        /// <summary>
        /// The item template must be in place before base.OnInit and before any data binding,
        /// otherwise the repeater renders no items.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            CreateTemplates();
        }

        /// <summary>
        /// Creates the templates for this repeater control
        /// </summary>
        private void CreateTemplates()
        {
            // Clicks from every item's button are routed through OnButtonClick, so a single
            // PolicyClick event covers the whole list.
            this.ItemTemplate = new CTemplateChoosePolicy(this, new EventHandler(OnButtonClick));
        }

        /// <summary>
        /// Handles the button clicked event and raises the upper level event
        /// </summary>
        private void OnButtonClick(object sender, System.EventArgs e)
        {
            // With no PolicyClick subscribers, clicks are silently ignored.
            if (PolicyClick != null)
            {
                PolicyClick(sender, e);
            }
        }

        #endregion

        #region Private Classes

        /// <summary>
        /// Used as a template for the ASPNet.Repeater. Contains controls for
        /// selecting policies to be administrated.
        /// </summary>
        private class CTemplateChoosePolicy : ITemplate
        {
            /// <summary>
            /// Parent object: SMTPRepeaterPolicies instance
            /// </summary>
            private RepeaterPolicies _parent;
            /// <summary>
            /// Event handler for the button click event. RraisedS by SMTPRepeaterPolicies.
            /// </summary>
            private EventHandler _evtHandler;

            /// <summary>
            /// Constructor of the CTemplateChoosePolicy
            /// </summary>
            public CTemplateChoosePolicy(RepeaterPolicies parent, EventHandler evtHandler)
            {
                _parent = parent;
                _evtHandler = evtHandler;
            }

            /// <summary>
            /// Adds LiteralControl and DataBindable controls to the container.
            /// </summary>
            /// <param name="container">Container</param>
            public void InstantiateIn(Control container)
            {
                // A new button and literal are created for every repeater item; their contents are
                // filled in only when that item binds.
                ExImageButton rbSelectPolicy = new ExImageButton();
                rbSelectPolicy.DataBinding += new EventHandler(this.OnButtonDataBind);
                if (_evtHandler != null)
                {
                    rbSelectPolicy.Click += _evtHandler;
                }

                Literal lblPolicy = new Literal();
                lblPolicy.DataBinding += new EventHandler(this.OnLabelDataBind);
                // The literal markup splits the item into a two-cell table, with the button on the
                // left and the policy name on the right.
                container.Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"4\" style=\"border-width:0px;\"><tr><td>"));
                container.Controls.Add(rbSelectPolicy);
                container.Controls.Add(new LiteralControl("</td><td>"));
                container.Controls.Add(lblPolicy);
                container.Controls.Add(new LiteralControl("</td></tr></table>"));
            }

            /// <summary>
            /// Binds the ExImageButton control with the data for rendering it correctly.
            /// </summary>
            /// <param name="sender">Event raiser; the ExImageButton control</param>
            /// <param name="e">Event arguments</param>
            private void OnButtonDataBind(object sender, System.EventArgs e)
            {
                ExImageButton cnt = sender as ExImageButton;
                RepeaterItem container = cnt.NamingContainer as RepeaterItem;
                // Each data item must be a PolicySettings; any other type leaves values null, and
                // the next dereference throws.
                PolicySettings values = container.DataItem as PolicySettings;

                cnt.Text = TextResource.GetText(
                                _parent.LanguageID, TEXT_SECTION, 0, TEXT[0]); //Configure policy

                // The policy GUID goes into the command argument so the click handler can tell
                // which policy was chosen.
                cnt.CommandArgument = values.PolicyGuid.ToString();

                // Indicates whether this is the currently stored policy
                cnt.Selected = (values.PolicyGuid == _parent.CurrentPolicyGUID);
            }

            /// <summary>
            /// Binds the Label control with the data for rendering it correctly.
            /// </summary>
            /// <param name="sender">Event raiser; the Label control</param>
            /// <param name="e">Event arguments</param>
            private void OnLabelDataBind(object sender, EventArgs e)
            {
                Literal cnt = sender as Literal;
                RepeaterItem container = cnt.NamingContainer as RepeaterItem;
                PolicySettings values = container.DataItem as PolicySettings;
                // The usergroups are fetched again from the cache for every item that binds.
                IUsergroupList usergroups = CacheManager.GetUsergroups(true);
                IUsergroup usergroup =  usergroups.GetUsergroup(values.UsergroupID);
                // A default policy always shows the localized "default policy" phrase instead of
                // its stored name.
                string defaultPolicy = values.IsDefault ? CommonPhrases.GetText(_parent.LanguageID, CommonPhrases.ID.DefaultPolicy) : values.Name;
                string usergroupText = string.Empty;

                if( usergroup != null )
                {
                    usergroupText = usergroup.Name;
                }

                // The usergroup name in italics is left out when the list holds exactly two
                // usergroups, or when the group is unknown or has no name.
                if(usergroups.Count != 2 && !string.IsNullOrEmpty(usergroupText) )
                {
                    // Both the policy name and the group name are HTML-encoded because cnt.Text is
                    // a Literal written to the page as raw HTML.
                    cnt.Text = string.Format("{0} (<i>{1}</i>)",
                        Functions.HtmlEncode(defaultPolicy ), Functions.HtmlEncode(usergroupText));
                }
                else
                {
                    cnt.Text = Functions.HtmlEncode(defaultPolicy);
                }

                // Indicates whether this is the currently stored policy
                if (values.PolicyGuid == _parent.CurrentPolicyGUID)
                {
                    // The bold tags are added after encoding so they are rendered as markup, not
                    // as text.
                    cnt.Text = "<b>" + cnt.Text + "</b>";
                }
            }
        }
        #endregion
    }
}
