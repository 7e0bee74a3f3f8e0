using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace PellaLor.Common.Web.Controls
{
    /// <summary>
    /// Two list boxes side by side, each under its header, with a button that moves the chosen items of the second list
    /// into the first (add) and one that moves those of the first into the second (remove). The lists keep their items
    /// across postbacks; <see cref="Updated"/> tells whether the user moved any.
    /// </summary>
    public class DualListbox : WebControl, INamingContainer
    {
        private readonly ListBox _listBoxOne = new ListBox();
        private readonly ListBox _listBoxTwo = new ListBox();
        private readonly Button _btnAdd = new Button();
        private readonly Button _btnRemove = new Button();

        public DualListbox()
        {
            _listBoxOne.ID = "_lstOne";
            _listBoxTwo.ID = "_lstTwo";
            _btnAdd.ID = "_btnAdd";
            _btnRemove.ID = "_btnRemove";
            _btnAdd.Click += delegate { MoveSelectedItems(_listBoxTwo, _listBoxOne); };
            _btnRemove.Click += delegate { MoveSelectedItems(_listBoxOne, _listBoxTwo); };
        }

        public Unit ListBoxWidth
        {
            get { return _listBoxOne.Width; }
            set { _listBoxOne.Width = _listBoxTwo.Width = value; }
        }

        public Unit ListBoxHeight
        {
            get { return _listBoxOne.Height; }
            set { _listBoxOne.Height = _listBoxTwo.Height = value; }
        }

        /// <summary>The header of the first list, the one the add button fills.</summary>
        public string AddListBoxHeader
        {
            get { return Convert.ToString(ViewState["AddListBoxHeader"]); }
            set { ViewState["AddListBoxHeader"] = value; }
        }

        /// <summary>The header of the second list, the one the remove button fills.</summary>
        public string RemoveListBoxHeader
        {
            get { return Convert.ToString(ViewState["RemoveListBoxHeader"]); }
            set { ViewState["RemoveListBoxHeader"] = value; }
        }

        public string AddButtonText
        {
            get { return _btnAdd.Text; }
            set { _btnAdd.Text = value; }
        }

        public string RemoveButtonText
        {
            get { return _btnRemove.Text; }
            set { _btnRemove.Text = value; }
        }

        public ListSelectionMode SelectionMode
        {
            get { return _listBoxOne.SelectionMode; }
            set { _listBoxOne.SelectionMode = _listBoxTwo.SelectionMode = value; }
        }

        public ListItemCollection ListBoxOneItems
        {
            get { return _listBoxOne.Items; }
        }

        public ListItemCollection ListBoxTwoItems
        {
            get { return _listBoxTwo.Items; }
        }

        /// <summary>True once the user has moved an item from one list to the other.</summary>
        public bool Updated
        {
            get { return ViewState["Updated"] != null && (bool)ViewState["Updated"]; }
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Table; }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Controls.Add(_listBoxOne);
            Controls.Add(_btnAdd);
            Controls.Add(_btnRemove);
            Controls.Add(_listBoxTwo);
        }

        private void MoveSelectedItems(ListBox from, ListBox to)
        {
            for (int index = 0; index < from.Items.Count; )
            {
                ListItem item = from.Items[index];
                if (item.Selected)
                {
                    from.Items.RemoveAt(index);
                    item.Selected = false;
                    to.Items.Add(item);
                    ViewState["Updated"] = true;
                }
                else
                {
                    index++;
                }
            }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.Write("<tr><td>" + AddListBoxHeader + "</td><td></td><td>" + RemoveListBoxHeader + "</td></tr><tr><td>");
            _listBoxOne.RenderControl(writer);
            writer.Write("</td><td>");
            _btnAdd.RenderControl(writer);
            writer.Write("<br/>");
            _btnRemove.RenderControl(writer);
            writer.Write("</td><td>");
            _listBoxTwo.RenderControl(writer);
            writer.Write("</td></tr>");
        }
    }
}
