/*
 * Renders a nested checkbox list of directory organizational units and passes the chosen units to
 * callers as an ActiveDirectoryUsergroupCriteriaEx. CreateChildControls sorts the configured
 * units, builds an in-memory Node tree from their AdsPath components, and emits one checkbox per
 * node inside a ul driven by a jQuery checkbox-tree script. The selection lives in one hidden
 * field as separator-wrapped AdsPaths. The Criteria setter and LoadPostData write that field,
 * while the Criteria getter and BindData read it back into the Node and checkbox Checked flags.
 * Only CreateNode fills _map, so every member that reads it calls EnsureChildControls first.
 */
namespace PellaLor.SMTP.Administration.Controls
{
    using PellaLor.Common;
    using PellaLor.Common.Plugin.v1.Client.Web.HttpHandler;
    using PellaLor.Common.Resources;
    using PellaLor.Common.UserDirectory.LDAP;
    using PellaLor.Common.Web.Controls;
    using PellaLor.SMTP.UserDirectory;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Text;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;

    /// <summary>
    /// An Active Directory criteria selector control.
    /// </summary>
    public sealed class UsergroupCriteriaSelector : Control, IPostBackDataHandler, INamingContainer
    {
        /// <summary>
        /// Each selected AdsPath is stored as "?" + path + "?", so a search for "?ou=A,dc=x?"
        /// cannot match inside "?ou=B,ou=A,dc=x?", where that text is preceded by a comma.
        /// </summary>
        private const String HIDDEN_SEPARATOR = "?";

        /// <summary>
        /// A list of the controls.
        /// </summary>
        private Dictionary<Node, HtmlInputCheckBox> _map;
        /// <summary>
        /// Synthetic root with a null Value; it is never put in _map, so it stays unchecked and is
        /// never collected.
        /// </summary>
        private Node _root;
        private HtmlGenericControl _rootUlTag;
        private ExInputHidden _hdnSelectedValues;

        public UsergroupCriteriaSelector()
            : base()
        {
            _map = new Dictionary<Node, HtmlInputCheckBox>();
        }

        /// <summary>
        /// Gets or sets whether this control is enabled or not.
        /// </summary>
        public Boolean Enabled
        {
            // Defaults to true when nothing has been stored in ViewState.
            get
            {
                Object o = ViewState["Enabled"];
                if (o == null)
                {
                    return true;
                }
                return Convert.ToBoolean(o);
            }
            set
            {
                ViewState["Enabled"] = value;
            }
        }

        internal ActiveDirectoryUsergroupCriteriaEx Criteria
        {
            get
            {
                // A missing or differently typed ViewState entry yields a fresh empty criteria
                // object, so the getter never returns null.
                ActiveDirectoryUsergroupCriteriaEx result = ViewState["c"] as ActiveDirectoryUsergroupCriteriaEx;
                if (result == null)
                {
                    result = new ActiveDirectoryUsergroupCriteriaEx();
                }

                EnsureChildControls();

                if ((result != null) && (_map != null))
                {
                    foreach (KeyValuePair<Node, HtmlInputCheckBox> kvp in _map)
                    {
                        // Refreshes both flags from the hidden value so the result reflects posted
                        // or assigned selections even before BindData runs in PreRender.
                        Boolean selected = _hdnSelectedValues.Value.IndexOf(HIDDEN_SEPARATOR + kvp.Key.Value.AdsPath + HIDDEN_SEPARATOR) != -1;
                        kvp.Key.Checked = selected;
                        kvp.Value.Checked = selected;
                    }
                    // Insert selected nodes in result
                    List<ActiveDirectoryUnitInformation> allCheckedNodeValues = new List<ActiveDirectoryUnitInformation>();
                    // Depth-first walk from the root; children are pushed in order and popped
                    // last-first, so units come out in reverse sibling order.
                    Stack<Node> stack = new Stack<Node>();
                    stack.Push(_root);
                    do
                    {
                        Node current = stack.Pop();
                        if (current.Checked)
                        {
                            allCheckedNodeValues.Add(current.Value);
                        }
                        foreach (Node child in current.Children)
                        {
                            stack.Push(child);
                        }
                    } while (stack.Count > 0);

                    // Replaces the stored LDAPCriterias with the checked units, so only units
                    // present in the current tree are returned.
                    result.LDAPCriterias = allCheckedNodeValues.ToArray();
                }

                return result;
            }
            set
            {
                ViewState["c"] = value;

                EnsureChildControls();

                // Clears the previous selection before rebuilding it; a null value leaves
                // everything unchecked.
                _hdnSelectedValues.Value = String.Empty;
                foreach (KeyValuePair<Node, HtmlInputCheckBox> kvp in _map)
                {
                    kvp.Key.Checked = false;
                    kvp.Value.Checked = false;
                }
                if (value != null)
                {
                    foreach (ActiveDirectoryUnitInformation unitInfo in value.LDAPCriterias)
                    {
                        // Two units give "?ou=A,dc=x??ou=B,dc=x?".
                        _hdnSelectedValues.Value += HIDDEN_SEPARATOR + unitInfo.AdsPath + HIDDEN_SEPARATOR;
                    }
                }
            }
        }

        private static List<ActiveDirectoryUnitInformation> GetSortedOrganizationalUnits()
        {
            // Copies the configured units into a new list so the sort below does not reorder the
            // cached collection.
            List<ActiveDirectoryUnitInformation> organizationalUnits = new List<ActiveDirectoryUnitInformation>(((CacheManager.GetUserDirectorySettings(true) as SMTPActiveDirectoryUserDirectory.ActiveDirectorySettings).OrganizationalUnits));
            // Orders by component count first, so a parent path is always inserted before its
            // descendants in AddNodeToTree; ties compare components from the rightmost. E.g.
            // "ou=A,dc=x,dc=y" and "ou=B,dc=x,dc=y" both have three parts, the dc parts match, and
            // "ou=A" sorts first.
            organizationalUnits.Sort(delegate(ActiveDirectoryUnitInformation p1, ActiveDirectoryUnitInformation p2)
            {
                String[] ss1 = p1.AdsPath.Split(',');
                String[] ss2 = p2.AdsPath.Split(',');
                Int32 result = ss1.Length.CompareTo(ss2.Length);
                if (result == 0)
                {
                    for (Int32 i = ss1.Length - 1; i >= 0; i--)
                    {
                        result = ss1[i].CompareTo(ss2[i]);
                        if (result != 0)
                        {
                            break;
                        }
                    }
                }
                return result;
            });
            return organizationalUnits;
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            CreateTree();

            ASPNetHelper.AddJavaScriptSource(Page, "ChkTreeJS", ResourceExtractionHttpHandler.BuildResourceUrl(@"PellaLor.Common.Resources.Web.Scripts.JavaScript.jquery.checkboxtree-0.3.1.js", "text/javascript", ResourceInfo.ResourceAssembly));
            ASPNetHelper.AddCSSScriptSource(Page, "ChkTreeCSS", ResourceExtractionHttpHandler.BuildResourceUrl(@"PellaLor.Common.Resources.Web.Scripts.CSS.jquery.checkboxtree-0.3.1.css", "text/css", ResourceInfo.ResourceAssembly));
        }

        private void CreateTree()
        {
            Boolean enabled = Enabled;

            _hdnSelectedValues = new ExInputHidden();
            _hdnSelectedValues.ID = "_hdnSelectedValues";
            Controls.Add(_hdnSelectedValues);

            _rootUlTag = new HtmlGenericControl("ul");
            // The client script below finds the list through this control's ClientID.
            _rootUlTag.ID = ID + "Tree";
            _rootUlTag.Disabled = !enabled;
            Controls.Add(_rootUlTag);

            _root = new Node(null);
            foreach (ActiveDirectoryUnitInformation unitInfo in GetSortedOrganizationalUnits())
            {
                AddNodeToTree(unitInfo, _root);
            }
            // Only the root's children are rendered; the root itself gets no checkbox.
            foreach (Node node in _root.Children)
            {
                CreateNode(node, enabled);
            }

            // Keyed by ClientID so each selector on a page registers its own block; checkParents
            // and checkChildren false mean ticking a unit does not tick its ancestors or
            // descendants.
            ASPNetHelper.RegisterClientScriptBlock(Page,
                "ChkTree" + ClientID,
                "jQuery(document).ready(function(){jQuery('#" + _rootUlTag.ClientID + "').checkboxTree({checkParents:false,checkChildren:false,collapsable:false});});"
            );
        }

        private void CreateNode(Node node, Boolean enabled)
        {
            HtmlInputCheckBox checkbox = new HtmlInputCheckBox();
            // IDs come from the running _map count, so they follow depth-first creation order and
            // match across postbacks only while the unit list yields the same tree.
            checkbox.ID = "chk" + _map.Count;
            checkbox.Value = node.Value.AdsPath;
            checkbox.Disabled = !enabled;
            _rootUlTag.Controls.Add(new LiteralControl("<li>"));
            // The checkbox joins the control tree before its ClientID is read for the label, so
            // the ID carries the naming-container prefix.
            _rootUlTag.Controls.Add(checkbox);
            // The unit name is HTML-encoded because it is written into raw markup.
            _rootUlTag.Controls.Add(new LiteralControl("<label for=\"" + checkbox.ClientID + "\">" + HttpUtility.HtmlEncode(node.Value.Name) + "</label>"));
            _map.Add(node, checkbox);

            if (node.Children.Count != 0)
            {
                _rootUlTag.Controls.Add(new LiteralControl("<ul>"));
                foreach (Node child in node.Children)
                {
                    CreateNode(child, enabled);
                }
                _rootUlTag.Controls.Add(new LiteralControl("</ul>"));
            }

            _rootUlTag.Controls.Add(new LiteralControl("</li>"));
        }

        private static void AddNodeToTree(ActiveDirectoryUnitInformation unitInfo, Node root)
        {
            StringBuilder nodeSB = new StringBuilder(64);
            Stack<String> parents = new Stack<String>();
            // Only lowercase "dc=" and "ou=" components are used. The dc parts, rejoined in order,
            // name the domain node; ou parts are stacked so the rightmost, nearest the domain,
            // pops first.
            foreach (String s in unitInfo.AdsPath.Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (s.StartsWith("dc="))
                {
                    if (nodeSB.Length != 0)
                    {
                        nodeSB.Append(',');
                    }
                    nodeSB.Append(s);
                }
                else if (s.StartsWith("ou="))
                {
                    parents.Push(s);
                }
            }

            // For "ou=B,ou=A,dc=x" this looks up "dc=x"; if no unit has exactly that path, the
            // unit is added directly under the root.
            Node node = root.FindByValue(nodeSB.ToString());
            if (node == null)
            {
                node = new Node(unitInfo);
                root.AddChild(node);
                return;
            }

            while (parents.Count > 0)
            {
                String p = parents.Pop();
                // Grows the lookup path one ou at a time: "ou=A,dc=x", then "ou=B,ou=A,dc=x".
                nodeSB.Insert(0, p + ",");
                Node tmp = node.FindByValue(nodeSB.ToString());
                if (tmp == null)
                {
                    // The first missing level receives the unit itself, so a unit whose
                    // intermediate ou is not configured hangs from the deepest existing ancestor.
                    // If every level exists, nothing is added.
                    tmp = new Node(unitInfo);
                    node.AddChild(tmp);
                    return;
                }
                else
                {
                    node = tmp;
                }
            }
        }

        public Boolean LoadPostData(String postDataKey, NameValueCollection postCollection)
        {
            // LoadPostData can run before the child controls would otherwise be created, and _map
            // must be filled.
            EnsureChildControls();

            // Browsers do not post disabled checkboxes, so when disabled the existing hidden value
            // is kept rather than cleared.
            if (Enabled)
            {
                _hdnSelectedValues.Value = String.Empty;
                foreach (KeyValuePair<Node, HtmlInputCheckBox> kvp in _map)
                {
                    // A checked box posts its value, the unit's AdsPath, under its UniqueID; an
                    // unchecked box posts nothing. Nodes not posted keep their earlier flags here
                    // until BindData resets them.
                    String val = postCollection[kvp.Value.UniqueID];
                    if (!String.IsNullOrEmpty(val))
                    {
                        kvp.Key.Checked = true;
                        kvp.Value.Checked = true;
                        kvp.Value.Disabled = false;
                        _hdnSelectedValues.Value += HIDDEN_SEPARATOR + val + HIDDEN_SEPARATOR;
                    }
                }
            }
            // Returning false means RaisePostDataChangedEvent is never called.
            return false;
        }

        public void RaisePostDataChangedEvent()
        {
            // Do nothing...
        }

        private void BindData()
        {
            foreach (KeyValuePair<Node, HtmlInputCheckBox> kvp in _map)
            {
                Boolean selected = _hdnSelectedValues.Value.IndexOf(HIDDEN_SEPARATOR + kvp.Key.Value.AdsPath + HIDDEN_SEPARATOR) != -1;
                kvp.Key.Checked = selected;
                kvp.Value.Checked = selected;
                // Re-applies Enabled because it may have changed after CreateTree set the Disabled
                // flags.
                kvp.Value.Disabled = !Enabled;
            }
            _rootUlTag.Disabled = !Enabled;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Registering on every PreRender makes the page call LoadPostData on the next postback
            // so the checkbox fields are read.
            Page.RegisterRequiresPostBack(this);
            BindData();
        }

        /// <summary>
        /// Tree node holding one organizational unit, its checked flag and its child units.
        /// </summary>
        private sealed class Node
        {
            ActiveDirectoryUnitInformation _value;
            Boolean _checked;
            List<Node> _children;

            internal Node(ActiveDirectoryUnitInformation value)
            {
                _value = value;
                _checked = false;
                _children = new List<Node>();
            }

            internal ActiveDirectoryUnitInformation Value
            {
                get { return _value; }
            }

            internal Boolean Checked
            {
                get { return _checked; }
                set { _checked = value; }
            }

            internal List<Node> Children
            {
                get { return _children; }
            }

            internal void AddChild(Node node)
            {
                _children.Add(node);
            }

            /// <summary>
            /// Depth-first search of this subtree for an exact, case-sensitive AdsPath match,
            /// returning the first hit or null; the root's null value is skipped.
            /// </summary>
            internal Node FindByValue(String adsPath)
            {
                if (_value != null && _value.AdsPath.Equals(adsPath))
                {
                    return this;
                }

                foreach (Node node in _children)
                {
                    Node found = node.FindByValue(adsPath);
                    if (found != null)
                    {
                        return found;
                    }
                }
                return null;
            }
        }
    }
}
