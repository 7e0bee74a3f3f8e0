using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.UserDirectory;
using PellaLor.Enterprise.UserDirectory.ActiveDirectory;
using ConfigureUsergroupTextResources = PellaLor.Enterprise.Administration.Resources.Text.EnterpriseConfigureUsergroupTextResources;

namespace PellaLor.Enterprise.Administration.Controls
{
    /// <summary>
    /// Renders one checkbox and icon per available user type in a table with ColumnCount cells per
    /// row.
    /// </summary>
    public sealed class UserTypesSelector : Control, INamingContainer
    {
        private const int DEFAULT_COLUMN_COUNT = 1;

        private CheckBox[] _chkUserTypes;
        private HtmlImage[] _imgUserTypes;

        public UserTypesSelector()
        {
        }

        /// <summary>
        /// Must be at least 1, because it is used as a modulus in CreateChildControls.
        /// </summary>
        public int ColumnCount
        {
            get
            {
                Object obj = ViewState["ColumnCount"];
                return obj == null ? UserTypesSelector.DEFAULT_COLUMN_COUNT : Convert.ToInt32(obj);
            }
            set
            {
                ViewState["ColumnCount"] = value;
            }
        }
        public int LanguageID
        {
            get
            {
                Object obj = ViewState["LanguageID"];
                // Falls back to 2057 when no value has been set.
                return obj == null ? 2057 : Convert.ToInt32(obj);
            }
            set { ViewState["LanguageID"] = value; }
        }
        public UserTypeEnum[] UserTypes
        {
            get
            {
                EnsureChildControls();
                List<UserTypeEnum> list = new List<UserTypeEnum>();
                foreach (CheckBox chk in _chkUserTypes)
                {
                    if (chk.Checked)
                        list.Add((UserTypeEnum)Convert.ToByte(chk.ID));
                }
                return list.ToArray();
            }
            set
            {
                EnsureChildControls();
                foreach (CheckBox chk in _chkUserTypes)
                {
                    chk.Checked = false;
                    UserTypeEnum[] userTypes = value;
                    // A selection that means all user types is expanded to the available types, so
                    // every box gets ticked.
                    if (EnterpriseActiveDirectoryUsergroupCriteriaEx.IsAllUserTypes(userTypes))
                        userTypes = AvailableUserTypes;
                    foreach (UserTypeEnum userType in userTypes)
                        if (Convert.ToByte(chk.ID) == (byte)userType)
                        {
                            chk.Checked = true;
                            break;
                        }
                }
            }
        }
        public UserTypeEnum[] AvailableUserTypes
        {
            set { ViewState["AvailableUserTypes"] = value; }
            get
            {
                Object obj = ViewState["AvailableUserTypes"];
                // When nothing is stored in ViewState, the provider's list of available types is
                // used.
                if (obj == null)
                    return EnterpriseTypeProvider.AvailableUserTypes;
                return (UserTypeEnum[])obj;
            }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            UserTypeEnum[] userTypes = AvailableUserTypes;

            // The table uses zero padding and spacing for a single column and 2 for more than one
            // column.
            Controls.Add(
                String.Format(
                    @"<table cellpadding=""{0}"" cellspacing=""{0}"" style=""border-width:0px;"">",
                        (ColumnCount == 1) ? 0 : 2));
            int index = -1;
            int len = userTypes.Length;
            _chkUserTypes = new CheckBox[len];
            _imgUserTypes = new HtmlImage[len];
            if (len == 0)
                return;

            for (int i = 0; i != len; i++)
            {
                UserTypeEnum userType = userTypes[i];
                _chkUserTypes[i] = new CheckBox();
                // The ID must be the byte value of the type, because the UserTypes getter and
                // setter match on it.
                _chkUserTypes[i].ID = Convert.ToString((byte)userType);
                _chkUserTypes[i].Text = ConfigureUsergroupTextResources.GetMultipleEntryText(53, (byte)userType, LanguageID);
                _chkUserTypes[i].TextAlign = TextAlign.Right;
                _imgUserTypes[i] = new HtmlImage();
                _imgUserTypes[i].ID = "_imgUserType_" + i;
                _imgUserTypes[i].Border = 0;
                _imgUserTypes[i].Style["margin"] = "0px 2px";
                string imgSrc = String.Empty;
                // Types with no case keep an empty source, and their image gets no Src.
                switch(userTypes[i])
                {
                    case UserTypeEnum.User: 
                        imgSrc = ASPNetHelper.GetSolutionWebImage("user_16x16.png");
                        break;
                    case UserTypeEnum.MailContact:
                        imgSrc = ASPNetHelper.GetSolutionWebImage("user_contact_16x16.png");
                        break;
                    case UserTypeEnum.MailEnabledUser:
                        imgSrc = ASPNetHelper.GetSolutionWebImage("user_delete_16x16.png");
                        break;
                    case UserTypeEnum.Group: 
                        imgSrc = ASPNetHelper.GetSolutionWebImage("users_16x16.png");
                        break;
                    case UserTypeEnum.OrganizationalUnit:
                        imgSrc = ASPNetHelper.GetSolutionWebImage("folder_16x16.png");
                        break;
                    case UserTypeEnum.Container:
                        imgSrc = ASPNetHelper.GetSolutionWebImage("users_16x16.png");
                        break;
                    case UserTypeEnum.DisabledUser:
                        imgSrc = ASPNetHelper.GetSolutionWebImage("disableduser_16x16.png");
                        break;
                    case UserTypeEnum.SharedMailbox:
                        imgSrc = ASPNetHelper.GetSolutionWebImage("roommailbox_16x16.png");
                        break;
                    case UserTypeEnum.EquipmentMailbox:
                        imgSrc = ASPNetHelper.GetSolutionWebImage("equipmailbox_16x16.png");
                        break;
                    case UserTypeEnum.LinkedMailbox:
                        imgSrc = ASPNetHelper.GetSolutionWebImage("linkedmailbox_16x16.png");
                        break;
                }
                
                if (!String.IsNullOrEmpty(imgSrc))
                    _imgUserTypes[i].Src = ASPNetHelper.XHTML_UrlEncode(imgSrc);

                // A new row starts every ColumnCount cells. For example, ColumnCount 2 with five
                // types gives rows of 2, 2 and 1 cells.
                if ((++index % ColumnCount) == 0)
                {
                    if (i != 0)
                        Controls.Add("</tr>");
                    Controls.Add("<tr>");
                }

                Controls.Add("<td>");
                Controls.Add(_imgUserTypes[i]);
                Controls.Add(_chkUserTypes[i]);
                Controls.Add("</td>");
            }
            Controls.Add("</tr></table>");
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Reassigns the current selection so that an all-types value is shown as every
            // available box ticked before rendering.
            UserTypes = UserTypes;
        }
    }
}
