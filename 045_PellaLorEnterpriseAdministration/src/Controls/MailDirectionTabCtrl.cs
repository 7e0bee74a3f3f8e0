/*
 * Wraps a three-tab strip that lets the user pick inbound, outbound or internal mail, and maps the
 * selected tab index to a MailDirectionEnum value in both directions. The list of supported
 * directions is kept in view state and read at pre-render to decide which tabs are visible. If
 * fewer than two directions are supported, the whole control hides itself. Tab clicks from the
 * inner strip are passed on through this control's Click event with the original sender and
 * arguments. Both MailDirection accessors call EnsureChildControls first, so the inner strip
 * exists before it is read or written.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using PellaLor.Common.Web.Controls;
using Plg = PellaLor.Common.Plugin.v1;

namespace PellaLor.Enterprise.Administration.Controls
{
    /// <summary>
	/// This tab ctrl is used to filter settings for a specific mail direction.
	/// </summary>
	public sealed class MailDirectionTabCtrl : BaseControl
	{
        #region Fields

        /// <summary>
        /// Tab indexes. They must match the order of the AddTab calls in CreateChildControls and
        /// the order of the entries in text resource 201. They also index the show array in
        /// OnPreRender.
        /// </summary>
        private const int TabID_Inbound = 0;
        private const int TabID_Outbound = 1;
        private const int TabID_Internal = 2;

        #endregion

        #region Events

        #region Click

        /// <summary>
        /// Raised whenever the inner tab strip is clicked. Subscribers receive the inner TabCtrl as
        /// sender, not this control.
        /// </summary>
        public event TabCtrl.TabCtrlEventHandler Click;

        #endregion

        #endregion

        #region Control members
        /// <summary>
		/// Control.
		/// </summary>
		private TabCtrl _tabCtrl;

		#endregion

        #region Public properties

        #region SupportedMailDirections

        /// <summary>
        /// Gets or sets the supported mail directions.
        /// </summary>
        /// <value>The supported mail directions.</value>
        public Plg.MailDirectionEnum[] SupportedMailDirections
        {
            get
            {
                // Kept in view state so it survives postbacks. When it was never set, the getter
                // returns an array holding only Inbound, so by default a single tab qualifies and
                // OnPreRender hides the control.
                Plg.MailDirectionEnum[] temp = ViewState["SupportedMailDirections"] as Plg.MailDirectionEnum[];
                return temp == null ? new Plg.MailDirectionEnum[] { Plg.MailDirectionEnum.Inbound } : temp;
            }
            set
            {
                ViewState["SupportedMailDirections"] = value;
            }
        }

        #endregion

        #region MailDirection

        /// <summary>
        /// Gets or sets the mail direction.
        /// </summary>
        /// <value>The mail direction.</value>
        public Plg.MailDirectionEnum MailDirection
        {
            get
            {
                EnsureChildControls();
                // Any index other than the three tab constants falls back to Inbound.
                switch (_tabCtrl.SelectedIndex)
                {
                    case TabID_Inbound:
                        return Plg.MailDirectionEnum.Inbound;
                    case TabID_Outbound:
                        return Plg.MailDirectionEnum.Outbound;
                    case TabID_Internal:
                        return Plg.MailDirectionEnum.Internal;
                    default:
                        return Plg.MailDirectionEnum.Inbound;
                }
            }
            set
            {
                EnsureChildControls();
                // A value outside the three handled directions leaves the current tab selection
                // unchanged.
                switch (value)
                {
                    case Plg.MailDirectionEnum.Inbound:
                        _tabCtrl.SelectedIndex = TabID_Inbound;
                        break;

                    case Plg.MailDirectionEnum.Outbound:
                        _tabCtrl.SelectedIndex = TabID_Outbound;
                        break;

                    case Plg.MailDirectionEnum.Internal:
                        _tabCtrl.SelectedIndex = TabID_Internal;
                        break;
                }
            }
        }

        #endregion

        #endregion

        #region Overridden methods

        #region CreateChildControls

        protected override void CreateChildControls()
		{
			base.CreateChildControls();

			this._tabCtrl = new TabCtrl();
            this._tabCtrl.ID = "_tabCtrl";
            this._tabCtrl.QueryStringIdentifyer = "mailDirectionTabID";
            // Resource 201 is read as a list of entries, and positions 0, 1 and 2 supply the
            // inbound, outbound and internal captions. The list is fetched again for each tab.
            this._tabCtrl.AddTab(PellaLor.Common.Resources.Text.CommonPhrases.GetMultipleEntryText(LanguageID, 201)[TabID_Inbound]);
            this._tabCtrl.AddTab(PellaLor.Common.Resources.Text.CommonPhrases.GetMultipleEntryText(LanguageID, 201)[TabID_Outbound]);
            this._tabCtrl.AddTab(PellaLor.Common.Resources.Text.CommonPhrases.GetMultipleEntryText(LanguageID, 201)[TabID_Internal]);
			this._tabCtrl.Click += new TabCtrl.TabCtrlEventHandler(_tabCtrl_Click);

			// The strip sits in a full-width single-cell table, followed by a row that draws the
			// dotted separator line under the tabs.
			this.Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\">" +
												 "<tr><td>"));
			this.Controls.Add(_tabCtrl);
			this.Controls.Add(new LiteralControl("</td></tr>" +
												 "<tr><td style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\" colspan=\"4\"><img height=\"9\" src=\"/img/tdot.gif\" border=\"0\" alt=\"\"/></td></tr></table>"));
		}

        #endregion

        #region _tabCtrl_Click

        private void _tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e)
        {
            // Without a subscriber the click is simply dropped.
            if (Click != null)
			{
				Click(sender, e);
			}
        }

        #endregion

        #region OnPreRender

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // One flag per tab, indexed by the tab constants. A duplicate in
            // SupportedMailDirections only sets the same flag again, so it is not counted twice.
            bool[] show = new bool[] { false, false, false };

            foreach (Plg.MailDirectionEnum md in SupportedMailDirections)
            {
                switch (md)
                {
                    case Plg.MailDirectionEnum.Inbound:
                        show[TabID_Inbound] = true;
                        break;

                    case Plg.MailDirectionEnum.Outbound:
                        show[TabID_Outbound] = true;
                        break;

                    case Plg.MailDirectionEnum.Internal:
                        show[TabID_Internal] = true;
                        break;
                }
            }
            
            int shownDirections = 0;

            // Each tab's visibility is set explicitly on every request, so a tab hidden earlier
            // shows again once its direction is supported.
            for(int i = 0; i != show.Length; i++)
            {
                if (show[i]) ++shownDirections;

			    this._tabCtrl.TabVisibleState(i, show[i]);
            }

            // Example: supported {Inbound, Outbound} gives shownDirections 2, so the control is
            // visible. The default {Inbound} gives 1, so it is hidden.
            this.Visible = shownDirections > 1;
        }

        #endregion

        #endregion
    }
}
