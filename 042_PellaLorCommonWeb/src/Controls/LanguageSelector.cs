/*
 * Renders one radio button and one flag image for each ID in TextResource.AvailableLanguages, all
 * in one radio group, and exposes the checked one as a language ID. Each radio button's ID is its
 * language ID as a decimal string, which LanguageID parses in both directions. Get and set call
 * EnsureChildControls first, so the arrays exist even before the framework builds the children.
 * OnPreRender writes the current value back so that at most one radio stays checked.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using PellaLor.Common.Resources;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Web.Controls
{
    public sealed class LanguageSelector : Control, INamingContainer
    {
        /// <summary>
        /// Index i of both arrays belongs to the language at index i of AvailableLanguages.
        /// </summary>
        private RadioButton[] _rdbLanguages;
        private HtmlImage[] _imgLanguages;

        public LanguageSelector()
            : base()
        {
        }

        public int LanguageID
        {
            get
            {
                EnsureChildControls();
                // Returns the first checked radio; for example, a checked radio with ID "1030"
                // gives 1030. With none checked it falls back to 2057, the same fallback
                // ASPNetHelper.GetCurrentLanguage uses.
                foreach (RadioButton radio in this._rdbLanguages)
                {
                    if (radio.Checked)
                        return Convert.ToInt32(radio.ID);
                }
                return 2057;
            }
            set
            {
                EnsureChildControls();
                // A value that matches no radio changes nothing, so the previous selection stays.
                foreach (RadioButton radio in this._rdbLanguages)
                {
                    if (Convert.ToInt32(radio.ID) == value)
                    {
                        foreach (RadioButton other in this._rdbLanguages)
                            other.Checked = false;
                        radio.Checked = true;
                        break;
                    }
                }
            }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            int[] lng = TextResource.AvailableLanguages;
            int cnt = lng.Length;
            this._rdbLanguages = new RadioButton[cnt];
            this._imgLanguages = new HtmlImage[cnt];
            for (int i = 0; i != cnt; i++)
            {
                this._rdbLanguages[i] = new RadioButton();
                this._rdbLanguages[i].ID = Convert.ToString(lng[i]);
                // The group name is built from this control's ID, so selectors with different IDs
                // keep separate groups.
                this._rdbLanguages[i].GroupName = this.ID + "GROUP";

                this._imgLanguages[i] = new HtmlImage();
                this._imgLanguages[i].ID = "_imgLanguage_" + i;
                // XHTML_UrlEncode only rewrites text after a '?', so a flag path without one
                // passes through unchanged.
                this._imgLanguages[i].Src = ASPNetHelper.XHTML_UrlEncode("Resources/Common/web/img/Flags/" + ResourcePathDefinitions.GetFlagResource(lng[i]));
                this._imgLanguages[i].Border = 0;
                this._imgLanguages[i].Style["margin"] = "0px 2px";

                this.Controls.Add(this._rdbLanguages[i]);
                this.Controls.Add(this._imgLanguages[i]);
                this.Controls.Add(new LiteralControl("&nbsp;"));
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // If no radio is checked, this checks the 2057 radio, but only when that language is
            // available.
            this.LanguageID = this.LanguageID;
        }
    }
}
