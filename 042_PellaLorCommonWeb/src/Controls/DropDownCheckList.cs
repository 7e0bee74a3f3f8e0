using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace PellaLor.Common.Web.Controls
{
    /// <summary>
    /// A list of check boxes that opens from a drop-down (the jQuery UI DropDownCheckList widget, whose scripts
    /// and styles JQueryUIControl adds to the page header): a multiple-selection list box on the server.
    /// </summary>
    public sealed class DropDownCheckList : JQueryUIControl
    {
        private ListBox _lstItems;

        /// <summary>
        /// The items of the list; the selected ones are the checked ones.
        /// </summary>
        public ListItemCollection Items
        {
            get
            {
                EnsureChildControls();
                return _lstItems.Items;
            }
        }

        /// <summary>
        /// Creates the list box that the widget turns into the drop-down.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            _lstItems = new ListBox();
            _lstItems.ID = "_lstItems";
            _lstItems.SelectionMode = ListSelectionMode.Multiple;
            Controls.Add(_lstItems);
        }

        /// <summary>
        /// Registers the script that applies the widget to the list box.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            if (Visible)
            {
                Page.ClientScript.RegisterStartupScript(GetType(), ClientID,
                    "jQuery(document).ready(function(){jQuery('#" + _lstItems.ClientID + "').dropdownchecklist();});", true);
            }
        }
    }
}
