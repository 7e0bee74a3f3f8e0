namespace PellaLor.Enterprise.Administration.Controls
{
    using System;
    using System.Web;
    using System.Web.UI.WebControls;
    using System.Text;
    using System.Collections.Specialized;
    using PellaLor.Enterprise.Web.Controls;

    /// <summary>
    /// Summary description for DialogConfigureUserGroup.
    /// </summary>
    public class DialogConfigureUserGroup : DialogWindowBase
    {
        /// <summary>
        /// "-1" is the default when no user group has been assigned.
        /// </summary>
        private string _userGroupID = "-1";
        private bool _createNewUserGroup = false;

        //
        // Constructor
        //
        public DialogConfigureUserGroup()
        {
            // The popup opens with scrollbars enabled.
            Scrollbars = true;
        }

        public string UserGroupID
        {
            get
            {
                return _userGroupID;
            }
            set
            {
                _userGroupID = value;
            }
        }

        public bool CreateNewUserGroup
        {
            get
            {
                return _createNewUserGroup;
            }
            set
            {
                _createNewUserGroup = value;
            }
        }

        /// <summary>
        /// WindowHeight: 
        ///     Set/Get the height of the PopUp window. If it's not set 
        ///     the page sets the default value.
        /// </summary>
        public virtual Unit WindowHeight
        {
            get
            {
                object val = this.ViewState["WindowHeight"];
                if ( val != null )
                {
                    return (Unit)val;
                }
                else
                {
                    return Unit.Empty;
                }
            }
            set
            {
                this.ViewState["WindowHeight"] = value;
            }
        }

        /// <summary>
        /// WindowWidth: 
        ///     Set/Get the width of the PopUp window. If it's not set 
        ///     the page sets the default value.
        /// </summary>
        public virtual Unit WindowWidth
        {
            get
            {
                object val = this.ViewState["WindowWidth"];
                if (val != null)
                {
                    return (Unit)val;
                }
                else
                {
                    return Unit.Empty;
                }
            }

            set
            {
                this.ViewState["WindowWidth"] = value;
            }
        }

        /// <summary>
        /// Language: 
        ///     Sets or Gets the language for the text resources. If it's set
        ///     the page does not read the parent's Language property.
        /// </summary>
        public override int LanguageID
        {
            // If no language has been set on this control, the default text-resource language is
            // used rather than the parent's.
            get
            {
                object val = this.ViewState["LanguageID"];
                if( val != null )
                {
                    return Convert.ToInt32(val);
                }
                {
                    return PellaLor.Enterprise.Web.Text.TextResourceBase.DEFAULT_LANGUAGE;
                }
            }
            set
            {
                this.ViewState["LanguageID"] = value;
            }
        }

        /// <summary>
        /// HandlerNameValue
        /// </summary>
        public override string HandlerNameValue
        {
            // When no value is set, the handler name defaults to "DialogConfigureUserGroupPage",
            // which selects the page the dialog handler serves.
            get
            {
                object val = this.ViewState["HandlerNameValue"];
                if( val != null )
                {
                    return (String)val;
                }
                else
                {
                    return "DialogConfigureUserGroupPage";
                }
            }
            set
            {
                this.ViewState["HandlerNameValue"] = value;
            }
        }

        /// <summary>
        /// GetDialogOpenScript
        /// </summary>
        public override string GetDialogOpenScript()
        {
            // The handler factory must be set up before its HandlerName and HandlerNameKey are
            // read into the URL.
            DialogHandlerFactory.EnsureHandlerFactory();

            StringBuilder sb = new StringBuilder();
            sb.Append("~/");
            sb.Append(DialogHandlerFactory.HandlerName);
            sb.Append("?");
            sb.Append(DialogHandlerFactory.HandlerNameKey);
            sb.Append("=");
            sb.Append(HandlerNameValue);
            sb.Append("&usergroupID=");
            sb.Append(_userGroupID);
            sb.Append("&CreateNewUserGroup=");
            // Appending a bool writes "True" or "False" into the query string.
            sb.Append(_createNewUserGroup);
            string openCommand = base.ResolveUrl( sb.ToString() );

            // Get standard features
            NameValueCollection features = base.GetStandardFeatures();
            // The standard features are filled with the "BaseWindow settings"
            // therefore is we need to override parameters that is because we
            // need different values.
            int height = 450;
            // Both the standard and the inner size keys are set, so the popup opens at 600 by 450
            // whichever keys the open script reads.
            features["height"] = height.ToString();
            features["innerHeight"] = height.ToString();

            features["width"] = "600";
            features["innerWidth"] = "600";

            return GetDialogOpenScript(openCommand, features);
        }

        protected override void OnPreRender(System.EventArgs e)
        {
            base.OnPreRender (e);
        }
    }
}
