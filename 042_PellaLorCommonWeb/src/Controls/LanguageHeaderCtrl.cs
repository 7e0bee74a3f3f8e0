/*
 * Renders a row of flag links, one per available language, each pointing back to the current page
 * with a langid query value; the flags' alt texts are written in the language set through
 * LanguageID.
 */
using System;
using System.Web;
using System.Web.UI;

using PellaLor.Common.Resources;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Web.Controls
{
	public class LanguageHeaderCtrl : Control
	{
        private const string BUTTON_PREFIX = "_btnChangeLanguage"; 
        /// <summary>
        /// Language used for the alt texts until LanguageID is assigned.
        /// </summary>
        private int _languageID = 2057; 

        #region Construction

        public LanguageHeaderCtrl()
		{
		}

		#endregion 

        #region Properties

        public virtual int LanguageID
        {
            set
            {
                _languageID = value;
            }
        }

        #endregion
        #region Methods

        protected override void Render(HtmlTextWriter writer)
        {
            foreach (int code in TextResource.AvailableLanguages)
            {
                // Only the path of the current URL is kept, so any other query string on it is
                // dropped from each link.
                writer.WriteLine("<a href=\"" + HttpContext.Current.Request.Url.AbsolutePath + "?langid=" + code + "\"><img src=\"" + ASPNetHelper.XHTML_UrlEncode("/Resources/Common/web/img/Flags/" + ResourcePathDefinitions.GetFlagResource(code)) + "\" style=\"margin:2px;border-width:0px;\" alt=\"" + TextResource.GetLanguageNameTranslated(_languageID, (TextResource.LCIDEnum) code) + "\"/></a>");
            }
            writer.WriteLine("<img src=\"/img/tdot.gif\" style=\"width:10px;border-width:0px;\"/>"); 

            base.Render(writer);
        }

        #endregion
	}
}
