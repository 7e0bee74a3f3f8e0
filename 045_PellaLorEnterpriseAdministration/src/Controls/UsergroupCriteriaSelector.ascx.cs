/*
 * Shows the directory's organizational units as a nested list of checkboxes and turns the checked
 * ones into usergroup LDAP criteria. The units are sorted so parents come before children, then
 * placed into a tree of Node objects under a root that has no value; each node gets one checkbox,
 * recorded in _map. The selection travels between requests in a hidden field as AdsPath values,
 * each wrapped in '?'. The Criteria setter and LoadPostData write that field, and BindData (at
 * pre-render) and the Criteria getter copy it back onto the nodes and checkboxes. The accessors
 * and LoadPostData call EnsureChildControls so the tree and hidden field exist first.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using PellaLor.Common.UserDirectory.LDAP;
using PellaLor.Common.Web.Controls;
using PellaLor.Enterprise.UserDirectory.ActiveDirectory;

namespace PellaLor.Enterprise.Administration.Controls
{
    public sealed class UsergroupCriteriaSelector : Control, IPostBackDataHandler, INamingContainer
    {
        #region Inner Classes

        /// <summary>
        /// Tree node for one unit; only the root has a null Value. Checked mirrors its checkbox and
        /// is reset from the hidden field before it is read.
        /// </summary>
        private sealed class Node
        {
            private readonly ActiveDirectoryUnitInformation _value;
            private bool _checked;
            private readonly List<Node> _children;

            internal Node(ActiveDirectoryUnitInformation value)
            {
                _value = value;
                _checked = false;
                _children = new List<Node>();
            }

            internal ActiveDirectoryUnitInformation Value
            {
                get
                {
                    return _value;
                }
            }

            internal bool Checked
            {
                get
                {
                    return _checked;
                }
                set
                {
                    _checked = value;
                }
            }

            internal List<Node> Children
            {
                get
                {
                    return _children;
                }
            }

            internal void AddChild(Node node)
            {
                _children.Add(node);
            }

            /// <summary>
            /// Depth-first search of this node and its descendants for an exact AdsPath match with
            /// string.Equals. It returns the first hit or null. The null-valued root never matches,
            /// but its children are still searched.
            /// </summary>
            internal Node FindByValue(string adsPath)
            {
                Node foundNode;

                if (_value != null && _value.AdsPath.Equals(adsPath))
                {
                    return this;
                }
                foreach (Node leaf in _children)
                {
                    foundNode = leaf.FindByValue(adsPath);
                    if (foundNode != null)
                    {
                        return foundNode;
                    }
                }
                return null;
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Wrapping each path on both sides keeps lookups exact. In '?ou=a,dc=x?', a search for
        /// '?dc=x?' fails because that path is preceded by a comma, not by '?'.
        /// </summary>
        private const string HIDDEN_SEPARATOR = "?";

        private Node _root;
        private HtmlGenericControl _rootUlTag;
        private ExInputHidden _hdnSelectedValues;

        /// <summary>
        /// One entry per rendered checkbox. The root is never added, so its Checked flag stays
        /// false and its null value is never collected.
        /// </summary>
        private readonly Dictionary<Node, HtmlInputCheckBox> _map = new Dictionary<Node, HtmlInputCheckBox>();

        #endregion

        #region Properties

        /// <summary>
        /// Held in view state; true when never set.
        /// </summary>
        public bool Enabled
        {
            get
            {
                object oEnabled = ViewState["Enabled"];
                if (oEnabled == null)
                {
                    return true;
                }
                return Convert.ToBoolean(oEnabled);
            }
            set
            {
                ViewState["Enabled"] = value;
            }
        }

        /// <summary>
        /// Returns the criteria kept in view state, or a new one. LDAPCriterias is rebuilt from the
        /// checked tree nodes, so stored paths that are not nodes in the tree are dropped.
        /// </summary>
        internal EnterpriseActiveDirectoryUsergroupCriteriaEx Criteria
        {
            get
            {
                EnterpriseActiveDirectoryUsergroupCriteriaEx retVal = ViewState["c"] as EnterpriseActiveDirectoryUsergroupCriteriaEx;
                if (retVal == null)
                {
                    retVal = new EnterpriseActiveDirectoryUsergroupCriteriaEx();
                }
                EnsureChildControls();
                if (_map != null)
                {
                    foreach (KeyValuePair<Node, HtmlInputCheckBox> kvp in _map)
                    {
                        // Each node is set to match the hidden value, so a node missing from it
                        // is unchecked.
                        bool selected = _hdnSelectedValues.Value.IndexOf(HIDDEN_SEPARATOR + kvp.Key.Value.AdsPath + HIDDEN_SEPARATOR, StringComparison.InvariantCulture) != -1;
                        kvp.Key.Checked = selected;
                        kvp.Value.Checked = selected;
                    }

                    // Walks the tree with an explicit stack, collecting the value of every checked
                    // node. Siblings come out in reverse order: with root children A then B, B is
                    // pushed last and popped first.
                    List<ActiveDirectoryUnitInformation> newGroups = new List<ActiveDirectoryUnitInformation>();
                    Stack<Node> stack = new Stack<Node>();
                    stack.Push(_root);
                    Node current;
                    do
                    {
                        current = stack.Pop();
                        if (current.Checked)
                        {
                            newGroups.Add(current.Value);
                        }

                        foreach (Node child in current.Children)
                        {
                            stack.Push(child);
                        }
                    }
                    while (stack.Count != 0);

                    retVal.LDAPCriterias = newGroups.ToArray();
                }
                return retVal;
            }
            set
            {
                // Saved to view state, then the hidden field is rebuilt by joining the wrapped
                // paths, for example '?p1??p2?'. A null value leaves the field empty.
                ViewState["c"] = value;
                EnsureChildControls();
                _hdnSelectedValues.Value = string.Empty;
                if (value != null)
                {
                    foreach (ActiveDirectoryUnitInformation criterion in value.LDAPCriterias)
                    {
                        _hdnSelectedValues.Value += (HIDDEN_SEPARATOR + criterion.AdsPath + HIDDEN_SEPARATOR);
                    }
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Copies the units from the directory settings and sorts them: fewer comma-separated parts
        /// come first, and ties are compared part by part from the last part backwards. So
        /// 'ou=a,dc=x' (2 parts) comes before 'ou=b,ou=a,dc=x' (3 parts). This lets AddNodeToTree
        /// find a parent node before it adds the child.
        /// </summary>
        private static List<ActiveDirectoryUnitInformation> GetSortedOrganizationalUnits()
        {
            List<ActiveDirectoryUnitInformation> lstOunits = new List<ActiveDirectoryUnitInformation>(((EnterpriseCacheManager.GetUserDirectorySettings(true)) as EnterpriseActiveDirectoryUserDirectorySettings).OrganizationalUnits);

            lstOunits.Sort(
            delegate(ActiveDirectoryUnitInformation p1, ActiveDirectoryUnitInformation p2)
            {
                string[] p1PartsArr = p1.AdsPath.Split(new[] { ',' });
                string[] p2PartsArr = p2.AdsPath.Split(new[] { ',' });
                int retVal = p1PartsArr.Length.CompareTo(p2PartsArr.Length);
                if (retVal == 0)
                {
                    for (int i = p1PartsArr.Length; i-- != 0; )
                    {
                        retVal = string.Compare(p1PartsArr[i], p2PartsArr[i], StringComparison.InvariantCulture);
                        if (retVal != 0)
                        {
                            break;
                        }
                    }
                }
                return retVal;
            }
            );
            return lstOunits;
        }

        /// <summary>
        /// Builds the tree and its controls, then registers the checkbox-tree script and
        /// stylesheet, served from the common resource assembly.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            CreateTree();

            ASPNetHelper.AddJavaScriptSource(Page, "ChkTreeJS", PellaLor.Common.Plugin.v1.Client.Web.HttpHandler.ResourceExtractionHttpHandler.BuildResourceUrl(
                @"PellaLor.Common.Resources.Web.Scripts.JavaScript.jquery.checkboxtree-0.3.1.js",
                @"text/javascript",
                PellaLor.Common.Resources.ResourceInfo.ResourceAssembly));

            ASPNetHelper.AddCSSScriptSource(Page, "ChkTreeCSS", PellaLor.Common.Plugin.v1.Client.Web.HttpHandler.ResourceExtractionHttpHandler.BuildResourceUrl(
                @"PellaLor.Common.Resources.Web.Scripts.CSS.jquery.checkboxtree-0.3.1.css",
                @"text/css",
                PellaLor.Common.Resources.ResourceInfo.ResourceAssembly));
        }

        /// <summary>
        /// Builds the node tree from every sorted unit, then renders only the root's children,
        /// since the root has no value of its own.
        /// </summary>
        private void CreateTree()
        {
            bool enabled = Enabled;

            _hdnSelectedValues = new ExInputHidden();
            _hdnSelectedValues.ID = "_hdnSelectedValues";
            Controls.Add(_hdnSelectedValues);

            _rootUlTag = new HtmlGenericControl("ul");
            _rootUlTag.ID = ID + "Tree";
            _rootUlTag.Disabled = !enabled;
            Controls.Add(_rootUlTag);

            _root = new Node(null);
            foreach (ActiveDirectoryUnitInformation oUnit in GetSortedOrganizationalUnits())
            {
                AddNodeToTree(oUnit, _root);
            }

            foreach (Node leaf in _root.Children)
            {
                CreateNode(leaf, enabled);
            }

            // Applies the checkboxTree plugin to the rendered list once the document is ready. The
            // script key includes ClientID, so each instance has its own block.
            ASPNetHelper.RegisterClientScriptBlock(Page, @"ChkTree" + ClientID, "jQuery(document).ready(function(){jQuery('#" + _rootUlTag.ClientID + "').checkboxTree({checkParents:false,checkChildren:false,collapsable:false});});");
        }

        /// <summary>
        /// Renders one li element holding a checkbox and a label, then a nested ul of the node's
        /// children, recursively. All the markup is added under the root list. The checkbox value
        /// is the AdsPath, and that value is what a checked box posts back.
        /// </summary>
        private void CreateNode(Node node, bool enabled)
        {
            HtmlInputCheckBox chk = new HtmlInputCheckBox();
            // IDs come from the map size before insertion, giving chk0, chk1 and so on in render
            // order.
            chk.ID = "chk" + (_map.Count);
            chk.Value = node.Value.AdsPath;
            chk.Disabled = !enabled;

            _rootUlTag.Controls.Add(new LiteralControl(@"<li>"));
            _rootUlTag.Controls.Add(chk);
            // The unit name is written into the label HTML-encoded.
            _rootUlTag.Controls.Add(new LiteralControl(@"<label for=""" + chk.ClientID + @""">" + System.Web.HttpUtility.HtmlEncode(node.Value.Name) + @"</label>"));

            _map.Add(node, chk);

            if (node.Children.Count != 0)
            {
                _rootUlTag.Controls.Add(new LiteralControl(@"<ul>"));
                foreach (Node leaf in node.Children)
                {
                    CreateNode(leaf, enabled);
                }
                _rootUlTag.Controls.Add(new LiteralControl(@"</ul>"));
            }
            _rootUlTag.Controls.Add(new LiteralControl(@"</li>"));
        }

        /// <summary>
        /// Places a unit by its path. The dc= parts are joined in order into the domain path, the
        /// ou= parts are pushed so they pop outermost first, and other parts are ignored. If no
        /// node has the domain path, the unit becomes a top-level node. Otherwise each OU is
        /// prepended in turn and looked up, and the unit is added at the first missing level.
        /// Example: 'ou=b,ou=a,dc=x' checks 'dc=x', then 'ou=a,dc=x', then 'ou=b,ou=a,dc=x'. If
        /// every level already exists, nothing is added.
        /// </summary>
        private static void AddNodeToTree(ActiveDirectoryUnitInformation unitInfo, Node root)
        {
            StringBuilder valueSb = new StringBuilder(64);
            Stack<string> temp = new Stack<string>();

            foreach (string part in unitInfo.AdsPath.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // The prefix checks are case-sensitive, so parts written as 'DC=' or 'OU=' fall
                // through both branches.
                if (part.StartsWith(@"dc="))
                {
                    if (valueSb.Length != 0)
                    {
                        valueSb.Append(',');
                    }
                    valueSb.Append(part);
                }
                else if (part.StartsWith(@"ou="))
                {
                    temp.Push(part);
                }
            }

            Node current = root.FindByValue(valueSb.ToString());
            if (current == null)
            {
                current = new Node(unitInfo);
                root.AddChild(current);
                return;
            }

            while (temp.Count != 0)
            {
                string part = temp.Pop();
                valueSb.Insert(0, part + @",");
                Node next = current.FindByValue(valueSb.ToString());
                if (next == null)
                {
                    next = new Node(unitInfo);
                    current.AddChild(next);
                    return;
                }
                current = next;
            }
        }

        #endregion

        #region IPostBackDataHandler Members

        /// <summary>
        /// Runs on postbacks because OnPreRender registered the control. Browsers post only checked
        /// boxes, so each checkbox found in the post is marked checked, and its posted value (the
        /// AdsPath) is appended to the cleared hidden field. Boxes that were not posted are left as
        /// they are here; BindData later aligns them with the hidden field. When the control is
        /// disabled, nothing is read.
        /// </summary>
        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            EnsureChildControls();

            if (Enabled)
            {

                _hdnSelectedValues.Value = string.Empty;

                foreach (KeyValuePair<Node, HtmlInputCheckBox> kvp in _map)
                {
                    string postData = postCollection[kvp.Value.UniqueID];
                    if (!string.IsNullOrEmpty(postData))
                    {
                        kvp.Key.Checked = true;
                        kvp.Value.Checked = true;
                        kvp.Value.Disabled = false;
                        _hdnSelectedValues.Value += (HIDDEN_SEPARATOR + postData + HIDDEN_SEPARATOR);
                    }
                }
            }
            // Returning false means RaisePostDataChangedEvent is not called.
            return false;
        }

        public void RaisePostDataChangedEvent()
        {

        }
        #endregion End IPostBackDataHandler member

        /// <summary>
        /// Sets each node and checkbox from the hidden field and applies Enabled to every checkbox
        /// and to the list. The rendered state then reflects the last Criteria assignment or the
        /// posted data.
        /// </summary>
        private void BindData()
        {
            bool enabled = Enabled;
            foreach (KeyValuePair<Node, HtmlInputCheckBox> kvp in _map)
            {
                bool selected = _hdnSelectedValues.Value.IndexOf(HIDDEN_SEPARATOR + kvp.Key.Value.AdsPath + HIDDEN_SEPARATOR, StringComparison.InvariantCulture) != -1;
                kvp.Key.Checked = selected;
                kvp.Value.Checked = selected;

                kvp.Value.Disabled = !enabled;
            }

            _rootUlTag.Disabled = !enabled;
        }


        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Register to be called on the postback
            Page.RegisterRequiresPostBack(this);
            BindData();
        }
    }
}
