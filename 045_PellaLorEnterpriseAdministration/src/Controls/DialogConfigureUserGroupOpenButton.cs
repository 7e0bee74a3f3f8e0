/*
 * Renders an image link that opens the user-group dialog. During prerender it searches the page
 * recursively for the DialogConfigureUserGroup whose ID is DialogToOpen, passes UserGroupID to it,
 * and puts that dialog's open script into the link's onclick handler. When DialogToOpen is empty
 * or there is no page or HTTP context, the link only returns false.
 */
namespace PellaLor.Enterprise.Administration.Controls
{
    using System;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Security.Principal;
    using PellaLor.Enterprise.Data;

    using PellaLor.Enterprise.Administration;
    using PellaLor.Enterprise.Web;
    using PellaLor.Enterprise.Web.Controls;
    using System.Web.UI.HtmlControls;

    /// <summary>
    /// Summary description for DialogConfigureUserGroupOpenButton.
    /// </summary>
    public class DialogConfigureUserGroupOpenButton : LiteralControl
    {
        /// <summary>
        /// "-1" is passed to the dialog unless the page sets another ID.
        /// </summary>
        private string _userGroupID = "-1";
        private string _alt = "";
        private bool _createNewUserGroup = false;
        public string Alt
        {
            get
            {
                return _alt;
            }
            set
            {
                _alt = value;
            }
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

        //
        // Dialog to open
        //
        public virtual string DialogToOpen
        {
            get
            {
                // Stored in view state so the target survives postbacks. An empty string means no
                // dialog is opened.
                object val = this.ViewState["DialogToOpen"];
                if( val != null )
                {
                    return (string)val;
                }
                else
                {
                    return "";
                }
            }
            set
            {
                this.ViewState["DialogToOpen"] = value;
            }
        }
        
        //
        // Find Dialog
        //
        private DialogConfigureUserGroup FindDialog(Control ctrlParent)
        {
            // FindControl searches within ctrlParent's naming container. When that finds nothing,
            // or finds a control of another type (the as cast gives null), each child is searched
            // depth-first. The first match is returned, or null if none is found.
            DialogConfigureUserGroup ctrl = ctrlParent.FindControl(DialogToOpen) as DialogConfigureUserGroup;
            if (ctrl == null)
            {
                // To control is not the right one so try to find it among the
                // sub controls
                foreach (Control child in ctrlParent.Controls)
                {
                    if (null != (ctrl = FindDialog(child)))
                    {
                        break;
                    }
                }
            }
            return ctrl;
        }

        protected override void OnPreRender(EventArgs e)
        {
            string openDialogScript = " return false; ";

            if (HttpContext.Current != null && Page != null && DialogToOpen != null && DialogToOpen.Length != 0)
            {
                // Create the JavaScript to put in the button 'href='
                DialogConfigureUserGroup dlg = FindDialog(Page);
                if (dlg == null)
                {
                    // A DialogToOpen that matches no dialog on the page fails loudly instead of
                    // rendering a dead link.
                    throw new InvalidOperationException("Cannot find a DialogWindow with the name '"+DialogToOpen+"'");
                }
                dlg.UserGroupID = _userGroupID;
                // For example, an open script "X" gives "X; return false; ", which opens the
                // dialog and then cancels navigation.
                openDialogScript = dlg.GetDialogOpenScript() + ";" + openDialogScript;
            }

            // The trailing "return false" stops the "#" href from navigating. Alt is attribute-encoded
            // before it is inserted into the attribute.
            this.Text = string.Format("<a href=\"#\" onclick=\"javascript:{0};\"><img src=\"images/userinfo.gif\" border=\"0\"{1}/></a>",
                openDialogScript,
                (_alt != "" ? " alt=\"" + HttpUtility.HtmlAttributeEncode(_alt) + "\"" : ""));

            // Text is set before calling the base method, so the finished markup is what renders.
            base.OnPreRender (e);
        }
    }
}
