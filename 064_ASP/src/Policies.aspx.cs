/*
 * Builds the server control tree for the policies administration page and serves requests for it.
 * FrameworkInitialize drives the build. It first points the page at a shared string resource. Then
 * __BuildControlTree adds a ContentContainer whose single Content child holds the page body. Each
 * __BuildControl_ method creates one control, stores it in the matching field inherited from the
 * Policies base class, and adds it with its surrounding HTML literals to its parent in render
 * order. Dialogs, repeaters and containers created hidden stay out of the output until other code
 * makes them visible, and per-type data is kept in static fields filled on first construction.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.SMTP.Administration.Controls;
using PellaLor.SMTP.Administration;

namespace ASP
{
    /// <summary>
    /// Request handler for ~/Policies.aspx that inherits its behaviour and the control fields it
    /// fills from the Policies base class. IRequiresSessionState tells ASP.NET to give the request
    /// read and write access to session state.
    /// </summary>
    public class policies_aspx : PellaLor.SMTP.Administration.Policies, System.Web.SessionState.IRequiresSessionState, System.Web.IHttpHandler
    {
        /// <summary>
        /// Sets the page path, then fills the static per-type data. The __initialized flag means
        /// the resource read and the dependency wrapping happen on first construction, and later
        /// instances skip them and reuse the static values. The output cache block is guarded
        /// separately by a null check on its own field.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        public policies_aspx()
        {
            // Set before anything else so that relative URLs and theme lookups resolve against the
            // page's own location.
            this.AppRelativeVirtualPath = "~/Policies.aspx";
            if ((policies_aspx.__initialized == false))
            {
                // ReadStringResource loads the page's string resource. FrameworkInitialize later
                // passes it to SetStringResourcePointer, so that the resource-based literals can
                // read slices of it.
                policies_aspx.__stringResource = this.ReadStringResource();
                string[] dependencies;
                dependencies = new string[1];
                // The page's own markup file is the only dependency. GetWrappedFileDependencies
                // turns the array into the object that AddWrappedFileDependencies takes in
                // FrameworkInitialize.
                dependencies[0] = "~/Policies.aspx";
                policies_aspx.__fileDependencies = this.GetWrappedFileDependencies(dependencies);
                policies_aspx.__initialized = true;
            }
            if ((policies_aspx.__outputCacheSettings == null))
            {
                System.Web.UI.OutputCacheParameters outputCacheSettings = new System.Web.UI.OutputCacheParameters();
                // Location None disables output caching, so each request runs the full page
                // lifecycle and no rendered copy is kept for reuse.
                outputCacheSettings.Location = System.Web.UI.OutputCacheLocation.None;
                policies_aspx.__outputCacheSettings = outputCacheSettings;
            }
        }

        /// <summary>
        /// Typed view of the request's profile. The explicit cast throws InvalidCastException if
        /// Context.Profile is of another type, while a null profile passes through as null.
        /// </summary>
        protected System.Web.Profile.DefaultProfile Profile
        {
            get
            {
                return ((System.Web.Profile.DefaultProfile)(this.Context.Profile));
            }
        }

        /// <summary>
        /// Returning false turns off wiring of page event handlers by method name. A method that
        /// only follows the Page_Load naming pattern is therefore never called, and handlers must
        /// be attached explicitly.
        /// </summary>
        protected override bool SupportAutoEvents
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Typed access to the application object. It follows the same cast rule as Profile, so it
        /// relies on the running application instance being a global_asax.
        /// </summary>
        protected global_asax ApplicationInstance
        {
            get
            {
                return ((global_asax)(this.Context.ApplicationInstance));
            }
        }

        /// <summary>
        /// Creates the title control shown in the first row of the body. The field assignment
        /// exposes it to the base class as _ctrlContentTitle. The ID becomes part of its UniqueID,
        /// which postback data and events are matched on, so renaming it changes the client-side
        /// names.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private PellaLor.SMTP.Administration.Controls.ContentTitleControl __BuildControl_ctrlContentTitle()
        {
            PellaLor.SMTP.Administration.Controls.ContentTitleControl __ctrl;
            __ctrl = new PellaLor.SMTP.Administration.Controls.ContentTitleControl();
            this._ctrlContentTitle = __ctrl;
            __ctrl.ID = "_ctrlContentTitle";
            return __ctrl;
        }

        /// <summary>
        /// Creates the usergroup selector. Only __BuildControl_plcUsergroupSelector calls it, so
        /// the field is filled when that container is built.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private PellaLor.SMTP.Administration.Controls.AutocompleteUsergroupSelector __BuildControl_autocompleteUsergroupSelector()
        {
            PellaLor.SMTP.Administration.Controls.AutocompleteUsergroupSelector __ctrl;
            __ctrl = new PellaLor.SMTP.Administration.Controls.AutocompleteUsergroupSelector();
            this._autocompleteUsergroupSelector = __ctrl;
            __ctrl.ID = "_autocompleteUsergroupSelector";
            return __ctrl;
        }

        /// <summary>
        /// Builds a plain Control as a container, which renders no tag of its own, only its
        /// children. Children are added through IParserAccessor.AddParsedSubObject, and the call
        /// order sets render order: a line break, the selector, then trailing whitespace. Hiding
        /// this container hides the selector with it.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private System.Web.UI.Control __BuildControl_plcUsergroupSelector()
        {
            System.Web.UI.Control __ctrl;

            __ctrl = new System.Web.UI.Control();
            this._plcUsergroupSelector = __ctrl;
            __ctrl.ID = "_plcUsergroupSelector";
            System.Web.UI.IParserAccessor __parser = ((System.Web.UI.IParserAccessor)(__ctrl));

            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("<br />\r\n\t\t                "));

            PellaLor.SMTP.Administration.Controls.AutocompleteUsergroupSelector __ctrl1 = this.__BuildControl_autocompleteUsergroupSelector();

            __parser.AddParsedSubObject(__ctrl1);

            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t            "));
            return __ctrl;
        }

        /// <summary>
        /// Creates an empty LiteralControl for the header description. It renders nothing until its
        /// Text is given a value.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private System.Web.UI.LiteralControl __BuildControl_lblStaticPolicyHeaderDescription()
        {
            System.Web.UI.LiteralControl __ctrl;
            __ctrl = new System.Web.UI.LiteralControl();
            this._lblStaticPolicyHeaderDescription = __ctrl;
            __ctrl.ID = "_lblStaticPolicyHeaderDescription";
            return __ctrl;
        }

        /// <summary>
        /// Creates the policy list repeater that sits under the header description. Unlike the
        /// action repeaters it is not hidden at build time.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private PellaLor.SMTP.Administration.Controls.Data.RepeaterPolicies __BuildControl_repChoosePolicy()
        {
            PellaLor.SMTP.Administration.Controls.Data.RepeaterPolicies __ctrl;
            __ctrl = new PellaLor.SMTP.Administration.Controls.Data.RepeaterPolicies();
            this._repChoosePolicy = __ctrl;
            __ctrl.ID = "_repChoosePolicy";
            return __ctrl;
        }

        /// <summary>
        /// Creates the search control shown in the right-hand cell beside the policy list.
        /// IsCollapsible and IsCollapsed are set through the BaseSearchControl type, and the
        /// control starts collapsed.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private PellaLor.SMTP.Administration.Controls.MailboxSearchControl __BuildControl_ctrlPolicyByMailbox()
        {
            PellaLor.SMTP.Administration.Controls.MailboxSearchControl __ctrl;
            __ctrl = new PellaLor.SMTP.Administration.Controls.MailboxSearchControl();
            this._ctrlPolicyByMailbox = __ctrl;
            __ctrl.ID = "_ctrlPolicyByMailbox";

            ((PellaLor.Common.Web.Controls.BaseSearchControl)(__ctrl)).IsCollapsible = true;

            ((PellaLor.Common.Web.Controls.BaseSearchControl)(__ctrl)).IsCollapsed = true;
            return __ctrl;
        }

        /// <summary>
        /// Creates the label for the policy name above the tab control. ApplyStyleSheetSkin(this)
        /// applies the page's stylesheet theme skin before the ID and attributes are set, so values
        /// set afterwards override the skin. The bold style goes through IAttributeAccessor, so it
        /// is written out as a raw inline style attribute rather than through the Label's Font
        /// properties.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private System.Web.UI.WebControls.Label __BuildControl_lblPolicyName()
        {
            System.Web.UI.WebControls.Label __ctrl;

            __ctrl = new System.Web.UI.WebControls.Label();
            this._lblPolicyName = __ctrl;
            __ctrl.ApplyStyleSheetSkin(this);
            __ctrl.ID = "_lblPolicyName";

            ((System.Web.UI.IAttributeAccessor)(__ctrl)).SetAttribute("style", "font-weight:bold;");
            return __ctrl;
        }

        /// <summary>
        /// Creates the tab control that heads the configuration section, placed directly under the
        /// policy name.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private PellaLor.Common.Web.Controls.TabCtrl __BuildControl_tabPolicy()
        {
            PellaLor.Common.Web.Controls.TabCtrl __ctrl;
            __ctrl = new PellaLor.Common.Web.Controls.TabCtrl();
            this._tabPolicy = __ctrl;
            __ctrl.ID = "_tabPolicy";
            return __ctrl;
        }

        /// <summary>
        /// Creates a PlaceHolder with no children. It renders nothing unless controls are added to
        /// its Controls collection at run time.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private System.Web.UI.WebControls.PlaceHolder __BuildControl_plcChoosePolicyActionParent()
        {
            System.Web.UI.WebControls.PlaceHolder __ctrl;

            __ctrl = new System.Web.UI.WebControls.PlaceHolder();
            this._plcChoosePolicyActionParent = __ctrl;
            __ctrl.ID = "_plcChoosePolicyActionParent";
            return __ctrl;
        }

        /// <summary>
        /// Creates the filter dialog hidden. The Visible setter is reached through a cast to
        /// Control. A hidden control and everything inside it are left out of the rendered HTML
        /// until Visible is set back to true.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogConfigureFilter __BuildControl_dlgConfigureFilter()
        {
            PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogConfigureFilter __ctrl;
            __ctrl = new PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogConfigureFilter();
            this._dlgConfigureFilter = __ctrl;
            __ctrl.ID = "_dlgConfigureFilter";

            ((System.Web.UI.Control)(__ctrl)).Visible = false;
            return __ctrl;
        }

        /// <summary>
        /// Creates the policy action dialog, hidden at build time like the filter dialog.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogConfigurePolicyAction __BuildControl_dlgConfigurePolicyAction()
        {
            PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogConfigurePolicyAction __ctrl;
            __ctrl = new PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogConfigurePolicyAction();
            this._dlgConfigurePolicyAction = __ctrl;
            __ctrl.ID = "_dlgConfigurePolicyAction";

            ((System.Web.UI.Control)(__ctrl)).Visible = false;
            return __ctrl;
        }

        /// <summary>
        /// Creates the mailbox dialog, hidden at build time until something shows it.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogConfigureMailbox __BuildControl_dlgConfigureMailbox()
        {
            PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogConfigureMailbox __ctrl;
            __ctrl = new PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogConfigureMailbox();
            this._dlgConfigureMailbox = __ctrl;
            __ctrl.ID = "_dlgConfigureMailbox";

            ((System.Web.UI.Control)(__ctrl)).Visible = false;
            return __ctrl;
        }

        /// <summary>
        /// Creates the filter repeater, hidden at build time. It and _plcAddNewMailFilter are
        /// siblings, so each must be made visible on its own.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private PellaLor.SMTP.Administration.Controls.Data.RepeaterFilters __BuildControl_repFilters()
        {
            PellaLor.SMTP.Administration.Controls.Data.RepeaterFilters __ctrl;
            __ctrl = new PellaLor.SMTP.Administration.Controls.Data.RepeaterFilters();
            this._repFilters = __ctrl;
            __ctrl.ID = "_repFilters";

            ((System.Web.UI.Control)(__ctrl)).Visible = false;
            return __ctrl;
        }

        /// <summary>
        /// Creates the drop-down for choosing a new filter, themed from the page skin. The list
        /// itself is visible, but it sits inside _plcAddNewMailFilter, so it renders only when that
        /// container is shown.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private System.Web.UI.WebControls.DropDownList __BuildControl_ddlAddNewMailFilter()
        {
            System.Web.UI.WebControls.DropDownList __ctrl;

            __ctrl = new System.Web.UI.WebControls.DropDownList();
            this._ddlAddNewMailFilter = __ctrl;
            __ctrl.ApplyStyleSheetSkin(this);
            __ctrl.ID = "_ddlAddNewMailFilter";
            return __ctrl;
        }

        /// <summary>
        /// Creates the image button beside the filter drop-down. AbsBottom aligns the bottom of the
        /// image with the bottom of the largest element on the line, so it lines up with the
        /// drop-down.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private PellaLor.Common.Web.Controls.ExImageButton __BuildControl_btnAddNewMailFilter()
        {
            PellaLor.Common.Web.Controls.ExImageButton __ctrl;
            __ctrl = new PellaLor.Common.Web.Controls.ExImageButton();
            this._btnAddNewMailFilter = __ctrl;
            __ctrl.ID = "_btnAddNewMailFilter";
            __ctrl.ImageAlign = System.Web.UI.WebControls.ImageAlign.AbsBottom;
            return __ctrl;
        }

        /// <summary>
        /// Builds a hidden container for the add-filter row: a line break, the drop-down, a
        /// non-breaking space and the button. Hiding the container suppresses all four at once, so
        /// callers toggle this control rather than its children.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private System.Web.UI.Control __BuildControl_plcAddNewMailFilter()
        {
            System.Web.UI.Control __ctrl;

            __ctrl = new System.Web.UI.Control();
            this._plcAddNewMailFilter = __ctrl;
            __ctrl.ID = "_plcAddNewMailFilter";

            __ctrl.Visible = false;
            System.Web.UI.IParserAccessor __parser = ((System.Web.UI.IParserAccessor)(__ctrl));

            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t                <br />\r\n\t\t\t                "));

            System.Web.UI.WebControls.DropDownList __ctrl1 = this.__BuildControl_ddlAddNewMailFilter();

            __parser.AddParsedSubObject(__ctrl1);

            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("&nbsp;"));

            PellaLor.Common.Web.Controls.ExImageButton __ctrl2 = this.__BuildControl_btnAddNewMailFilter();

            __parser.AddParsedSubObject(__ctrl2);

            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t            "));
            return __ctrl;
        }

        /// <summary>
        /// Creates the accept action repeater hidden at build time. The block action repeater built
        /// next is left visible and is shown or hidden through its container instead.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private PellaLor.SMTP.Administration.Controls.Data.RepeaterPolicyActions __BuildControl_repAcceptActions()
        {
            PellaLor.SMTP.Administration.Controls.Data.RepeaterPolicyActions __ctrl;
            __ctrl = new PellaLor.SMTP.Administration.Controls.Data.RepeaterPolicyActions();
            this._repAcceptActions = __ctrl;
            __ctrl.ID = "_repAcceptActions";

            ((System.Web.UI.Control)(__ctrl)).Visible = false;
            return __ctrl;
        }

        /// <summary>
        /// Creates the block action repeater. It is visible itself, but it renders only when
        /// _plcBlockActions is shown.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private PellaLor.SMTP.Administration.Controls.Data.RepeaterPolicyActions __BuildControl_repBlockActions()
        {
            PellaLor.SMTP.Administration.Controls.Data.RepeaterPolicyActions __ctrl;
            __ctrl = new PellaLor.SMTP.Administration.Controls.Data.RepeaterPolicyActions();
            this._repBlockActions = __ctrl;
            __ctrl.ID = "_repBlockActions";
            return __ctrl;
        }

        /// <summary>
        /// Creates the add control for block actions. It is placed after the resource-backed text
        /// inside _plcBlockActions.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private PellaLor.SMTP.Administration.Controls.AddPolicyActionControl __BuildControl_ddlAddNewBlockPolicyAction()
        {
            PellaLor.SMTP.Administration.Controls.AddPolicyActionControl __ctrl;
            __ctrl = new PellaLor.SMTP.Administration.Controls.AddPolicyActionControl();
            this._ddlAddNewBlockPolicyAction = __ctrl;
            __ctrl.ID = "_ddlAddNewBlockPolicyAction";
            return __ctrl;
        }

        /// <summary>
        /// Creates a skinned LinkButton that sits in the right-hand cell of the simple block action
        /// layout.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private System.Web.UI.WebControls.LinkButton __BuildControl_lnkBlockActionPolicyActionAdvancedToggle()
        {
            System.Web.UI.WebControls.LinkButton __ctrl;

            __ctrl = new System.Web.UI.WebControls.LinkButton();
            this._lnkBlockActionPolicyActionAdvancedToggle = __ctrl;
            __ctrl.ApplyStyleSheetSkin(this);
            __ctrl.ID = "_lnkBlockActionPolicyActionAdvancedToggle";
            return __ctrl;
        }

        /// <summary>
        /// Builds a hidden container for the simple block action layout: the repeater,
        /// resource-backed text, the add control and the link. Its trailing literals close a table
        /// cell, row and table, so any edit to the text fragments here must keep that table markup
        /// balanced within the container. Because the whole layout lives in this one control,
        /// hiding it removes the layout in one step.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private System.Web.UI.Control __BuildControl_plcBlockActions()
        {
            System.Web.UI.Control __ctrl;

            __ctrl = new System.Web.UI.Control();
            this._plcBlockActions = __ctrl;
            __ctrl.ID = "_plcBlockActions";

            __ctrl.Visible = false;
            System.Web.UI.IParserAccessor __parser = ((System.Web.UI.IParserAccessor)(__ctrl));

            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                            "));

            PellaLor.SMTP.Administration.Controls.Data.RepeaterPolicyActions __ctrl1 = this.__BuildControl_repBlockActions();

            __parser.AddParsedSubObject(__ctrl1);

            // CreateResourceBasedLiteralControl takes an offset and a length into the string
            // resource set by SetStringResourcePointer, plus a flag marking the text as
            // ASCII-only. The text is not in a code string, so any change to the markup means the
            // offset and length must still match the resource.
            __parser.AddParsedSubObject(this.CreateResourceBasedLiteralControl(11356, 264, true));

            PellaLor.SMTP.Administration.Controls.AddPolicyActionControl __ctrl2 = this.__BuildControl_ddlAddNewBlockPolicyAction();

            __parser.AddParsedSubObject(__ctrl2);

            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                                    </td>\r\n                                    <td align=\"right\" valign=\"bottom\">\r\n                                        "));

            System.Web.UI.WebControls.LinkButton __ctrl3 = this.__BuildControl_lnkBlockActionPolicyActionAdvancedToggle();

            __parser.AddParsedSubObject(__ctrl3);

            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                                    </td>\r\n                                </tr>\r\n                            </table>\r\n                        "));
            return __ctrl;
        }

        /// <summary>
        /// Creates the advanced block action repeater, which is rendered through
        /// _plcAdvancedBlockActions.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private PellaLor.SMTP.Administration.Controls.Data.RepeaterAdvancedPolicyActions __BuildControl_repAdvancedBlockActions()
        {
            PellaLor.SMTP.Administration.Controls.Data.RepeaterAdvancedPolicyActions __ctrl;
            __ctrl = new PellaLor.SMTP.Administration.Controls.Data.RepeaterAdvancedPolicyActions();
            this._repAdvancedBlockActions = __ctrl;
            __ctrl.ID = "_repAdvancedBlockActions";
            return __ctrl;
        }

        /// <summary>
        /// Creates a literal hidden on its own, on top of its container being hidden. Showing
        /// _plcAdvancedBlockActions therefore does not show this literal; it needs its own Visible
        /// set to true.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private System.Web.UI.WebControls.Literal __BuildControl_litAdvancedPolicyActionsMissing()
        {
            System.Web.UI.WebControls.Literal __ctrl;
            __ctrl = new System.Web.UI.WebControls.Literal();
            this._litAdvancedPolicyActionsMissing = __ctrl;
            __ctrl.ID = "_litAdvancedPolicyActionsMissing";

            __ctrl.Visible = false;
            return __ctrl;
        }

        /// <summary>
        /// Creates the range creation dialog, hidden and nested in the advanced block action
        /// container. It renders only when both it and that container are visible.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogCreatePolicyActionRange __BuildControl_dlgCreatePolicyActionRange()
        {
            PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogCreatePolicyActionRange __ctrl;
            __ctrl = new PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogCreatePolicyActionRange();
            this._dlgCreatePolicyActionRange = __ctrl;
            __ctrl.ID = "_dlgCreatePolicyActionRange";

            ((System.Web.UI.Control)(__ctrl)).Visible = false;
            return __ctrl;
        }

        /// <summary>
        /// Creates the range configuration dialog, hidden at build time like its sibling dialog.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogConfigurePolicyActionRange __BuildControl_dlgConfigurePolicyActionRange()
        {
            PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogConfigurePolicyActionRange __ctrl;
            __ctrl = new PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogConfigurePolicyActionRange();
            this._dlgConfigurePolicyActionRange = __ctrl;
            __ctrl.ID = "_dlgConfigurePolicyActionRange";

            ((System.Web.UI.Control)(__ctrl)).Visible = false;
            return __ctrl;
        }

        /// <summary>
        /// Creates the image button in the advanced layout. Only its ID is set, so it keeps the
        /// default ImageAlign, unlike the filter button.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private PellaLor.Common.Web.Controls.ExImageButton __BuildControl_btnAddNewBlockPolicyActionRange()
        {
            PellaLor.Common.Web.Controls.ExImageButton __ctrl;
            __ctrl = new PellaLor.Common.Web.Controls.ExImageButton();
            this._btnAddNewBlockPolicyActionRange = __ctrl;
            __ctrl.ID = "_btnAddNewBlockPolicyActionRange";
            return __ctrl;
        }

        /// <summary>
        /// Creates a skinned LinkButton in the right-hand cell of the advanced layout, matching the
        /// link in the simple layout.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private System.Web.UI.WebControls.LinkButton __BuildControl_lnkBlockActionPolicyActionSimpleToggle()
        {
            System.Web.UI.WebControls.LinkButton __ctrl;

            __ctrl = new System.Web.UI.WebControls.LinkButton();
            this._lnkBlockActionPolicyActionSimpleToggle = __ctrl;
            __ctrl.ApplyStyleSheetSkin(this);
            __ctrl.ID = "_lnkBlockActionPolicyActionSimpleToggle";
            return __ctrl;
        }

        /// <summary>
        /// Builds a hidden container for the advanced block action layout. It holds the repeater,
        /// the hidden literal, resource-backed text, both range dialogs, the range button and the
        /// link, and ends with closing table tags. It and _plcBlockActions are separate siblings in
        /// _plcConfigurePolicy and are toggled independently, so showing both renders both layouts.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private System.Web.UI.Control __BuildControl_plcAdvancedBlockActions()
        {
            System.Web.UI.Control __ctrl;

            __ctrl = new System.Web.UI.Control();
            this._plcAdvancedBlockActions = __ctrl;
            __ctrl.ID = "_plcAdvancedBlockActions";

            __ctrl.Visible = false;
            System.Web.UI.IParserAccessor __parser = ((System.Web.UI.IParserAccessor)(__ctrl));

            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                            "));

            PellaLor.SMTP.Administration.Controls.Data.RepeaterAdvancedPolicyActions __ctrl1 = this.__BuildControl_repAdvancedBlockActions();

            __parser.AddParsedSubObject(__ctrl1);

            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                            "));

            System.Web.UI.WebControls.Literal __ctrl2 = this.__BuildControl_litAdvancedPolicyActionsMissing();

            __parser.AddParsedSubObject(__ctrl2);

            // The resource slices sit back to back in page order. The block action slice runs from
            // 11356 for 264, so this one starts at 11356 + 264 = 11620. The accept action slice
            // then starts at 11620 + 264 = 11884.
            __parser.AddParsedSubObject(this.CreateResourceBasedLiteralControl(11620, 264, true));

            PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogCreatePolicyActionRange __ctrl3 = this.__BuildControl_dlgCreatePolicyActionRange();

            __parser.AddParsedSubObject(__ctrl3);

            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                                        "));

            PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogConfigurePolicyActionRange __ctrl4 = this.__BuildControl_dlgConfigurePolicyActionRange();

            __parser.AddParsedSubObject(__ctrl4);

            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                                        "));

            PellaLor.Common.Web.Controls.ExImageButton __ctrl5 = this.__BuildControl_btnAddNewBlockPolicyActionRange();

            __parser.AddParsedSubObject(__ctrl5);

            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                                    </td>\r\n                                    <td align=\"right\" valign=\"bottom\">\r\n                                        "));

            System.Web.UI.WebControls.LinkButton __ctrl6 = this.__BuildControl_lnkBlockActionPolicyActionSimpleToggle();

            __parser.AddParsedSubObject(__ctrl6);

            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                                    </td>\r\n                                </tr>\r\n                            </table>\r\n                        "));
            return __ctrl;
        }

        /// <summary>
        /// Creates the add control for accept actions. It is placed after the resource-backed text
        /// in _plcAddNewAcceptPolicyAction.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private PellaLor.SMTP.Administration.Controls.AddPolicyActionControl __BuildControl_ddlAddNewAccepPolicyAction()
        {
            PellaLor.SMTP.Administration.Controls.AddPolicyActionControl __ctrl;
            __ctrl = new PellaLor.SMTP.Administration.Controls.AddPolicyActionControl();
            this._ddlAddNewAccepPolicyAction = __ctrl;
            __ctrl.ID = "_ddlAddNewAccepPolicyAction";
            return __ctrl;
        }

        /// <summary>
        /// Builds a hidden container for adding accept actions. Like the block layout, its last
        /// literal closes a cell, row and table, so the markup must stay balanced inside it.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private System.Web.UI.Control __BuildControl_plcAddNewAcceptPolicyAction()
        {
            System.Web.UI.Control __ctrl;

            __ctrl = new System.Web.UI.Control();
            this._plcAddNewAcceptPolicyAction = __ctrl;
            __ctrl.ID = "_plcAddNewAcceptPolicyAction";

            __ctrl.Visible = false;
            System.Web.UI.IParserAccessor __parser = ((System.Web.UI.IParserAccessor)(__ctrl));

            // This slice starts at 11884, where the advanced block action slice ends (11620 +
            // 264), and is 258 long.
            __parser.AddParsedSubObject(this.CreateResourceBasedLiteralControl(11884, 258, true));

            PellaLor.SMTP.Administration.Controls.AddPolicyActionControl __ctrl1 = this.__BuildControl_ddlAddNewAccepPolicyAction();

            __parser.AddParsedSubObject(__ctrl1);

            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                                    </td>\r\n                                </tr>\r\n                            </table>\r\n\t\t\t            "));
            return __ctrl;
        }

        /// <summary>
        /// Creates the mailbox grid, themed from the page's stylesheet skin and hidden at build
        /// time.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private PellaLor.SMTP.Administration.Controls.Data.DataGridMailboxes __BuildControl_dgMailboxes()
        {
            PellaLor.SMTP.Administration.Controls.Data.DataGridMailboxes __ctrl;

            __ctrl = new PellaLor.SMTP.Administration.Controls.Data.DataGridMailboxes();
            this._dgMailboxes = __ctrl;

            ((System.Web.UI.Control)(__ctrl)).ApplyStyleSheetSkin(this);
            __ctrl.ID = "_dgMailboxes";

            ((System.Web.UI.Control)(__ctrl)).Visible = false;
            return __ctrl;
        }

        /// <summary>
        /// Creates the pager placed in the left cell of the row under the mailbox grid, skinned and
        /// hidden like the grid.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private PellaLor.Common.Web.Controls.Data.DataPager __BuildControl_pagerMailboxes()
        {
            PellaLor.Common.Web.Controls.Data.DataPager __ctrl;

            __ctrl = new PellaLor.Common.Web.Controls.Data.DataPager();
            this._pagerMailboxes = __ctrl;

            ((System.Web.UI.Control)(__ctrl)).ApplyStyleSheetSkin(this);
            __ctrl.ID = "_pagerMailboxes";

            ((System.Web.UI.Control)(__ctrl)).Visible = false;
            return __ctrl;
        }

        /// <summary>
        /// Creates the mailbox selection box placed in the right cell of the same row, hidden at
        /// build time.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private PellaLor.SMTP.Administration.Controls.MailBoxSelectionBox __BuildControl_msbPager()
        {
            PellaLor.SMTP.Administration.Controls.MailBoxSelectionBox __ctrl;
            __ctrl = new PellaLor.SMTP.Administration.Controls.MailBoxSelectionBox();
            this._msbPager = __ctrl;
            __ctrl.ID = "_msbPager";

            ((System.Web.UI.Control)(__ctrl)).Visible = false;
            return __ctrl;
        }

        /// <summary>
        /// Builds the policy configuration section. It holds the name label, the tab control, an
        /// empty placeholder, three configure dialogs, the filter list and add row, the accept
        /// repeater, both block action layouts, the accept add row, and the mailbox grid with its
        /// pager row. Unlike most of its children it starts visible. Its first literal opens a
        /// table row, so it must stay inside the MasterContent table where it is added.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private System.Web.UI.Control __BuildControl_plcConfigurePolicy()
        {
            System.Web.UI.Control __ctrl;

            __ctrl = new System.Web.UI.Control();
            this._plcConfigurePolicy = __ctrl;
            __ctrl.ID = "_plcConfigurePolicy";
            System.Web.UI.IParserAccessor __parser = ((System.Web.UI.IParserAccessor)(__ctrl));

            // The row spans all four columns of the enclosing body table.
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("                \r\n                <tr>\r\n                    <td colspan=\"4\">\r\n                        <br /><br />"));

            System.Web.UI.WebControls.Label __ctrl1 = this.__BuildControl_lblPolicyName();

            __parser.AddParsedSubObject(__ctrl1);

            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("<br/><br />\r\n                        "));

            PellaLor.Common.Web.Controls.TabCtrl __ctrl2 = this.__BuildControl_tabPolicy();

            __parser.AddParsedSubObject(__ctrl2);

            // This slice starts at 12142, directly after the accept action slice (11884 + 258 =
            // 12142), and is 322 long.
            __parser.AddParsedSubObject(this.CreateResourceBasedLiteralControl(12142, 322, true));

            System.Web.UI.WebControls.PlaceHolder __ctrl3 = this.__BuildControl_plcChoosePolicyActionParent();

            __parser.AddParsedSubObject(__ctrl3);

            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t            "));

            PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogConfigureFilter __ctrl4 = this.__BuildControl_dlgConfigureFilter();

            __parser.AddParsedSubObject(__ctrl4);

            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t            "));

            PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogConfigurePolicyAction __ctrl5 = this.__BuildControl_dlgConfigurePolicyAction();

            __parser.AddParsedSubObject(__ctrl5);

            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t            "));

            PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogConfigureMailbox __ctrl6 = this.__BuildControl_dlgConfigureMailbox();

            __parser.AddParsedSubObject(__ctrl6);

            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t            "));

            PellaLor.SMTP.Administration.Controls.Data.RepeaterFilters __ctrl7 = this.__BuildControl_repFilters();

            __parser.AddParsedSubObject(__ctrl7);

            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t            "));

            System.Web.UI.Control __ctrl8 = this.__BuildControl_plcAddNewMailFilter();

            __parser.AddParsedSubObject(__ctrl8);

            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t            "));

            PellaLor.SMTP.Administration.Controls.Data.RepeaterPolicyActions __ctrl9 = this.__BuildControl_repAcceptActions();

            __parser.AddParsedSubObject(__ctrl9);

            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                        "));

            System.Web.UI.Control __ctrl10 = this.__BuildControl_plcBlockActions();

            __parser.AddParsedSubObject(__ctrl10);

            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                        "));

            System.Web.UI.Control __ctrl11 = this.__BuildControl_plcAdvancedBlockActions();

            __parser.AddParsedSubObject(__ctrl11);

            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("                        \r\n\t\t\t            "));

            System.Web.UI.Control __ctrl12 = this.__BuildControl_plcAddNewAcceptPolicyAction();

            __parser.AddParsedSubObject(__ctrl12);

            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\t\t\t            \r\n\t\t\t            "));

            PellaLor.SMTP.Administration.Controls.Data.DataGridMailboxes __ctrl13 = this.__BuildControl_dgMailboxes();

            __parser.AddParsedSubObject(__ctrl13);

            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t            <br />\r\n\t\t\t            \r\n\t\t\t            <table cellpadding=\"2\" cellspacing=\"0\" style=\"width:100%;border-width:0px;\">\r\n                            <tr>\r\n                                <td align=\"left\">"));

            PellaLor.Common.Web.Controls.Data.DataPager __ctrl14 = this.__BuildControl_pagerMailboxes();

            __parser.AddParsedSubObject(__ctrl14);

            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td>\r\n                                <td align=\"right\">"));

            PellaLor.SMTP.Administration.Controls.MailBoxSelectionBox __ctrl15 = this.__BuildControl_msbPager();

            __parser.AddParsedSubObject(__ctrl15);

            // The last slice in this section starts at 12464 (12142 + 322) and is 349 long. The
            // next slice, used in the body, starts at 12464 + 349 = 12813.
            __parser.AddParsedSubObject(this.CreateResourceBasedLiteralControl(12464, 349, true));
            return __ctrl;
        }

        /// <summary>
        /// Creates the create-policy dialog, hidden at build time and rendered first in the
        /// bottom-left cell.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogCreatePolicy __BuildControl_dlgCreatePolicy()
        {
            PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogCreatePolicy __ctrl;
            __ctrl = new PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogCreatePolicy();
            this._dlgCreatePolicy = __ctrl;
            __ctrl.ID = "_dlgCreatePolicy";

            ((System.Web.UI.Control)(__ctrl)).Visible = false;
            return __ctrl;
        }

        /// <summary>
        /// Creates a second dialog in the same cell, also hidden at build time.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogChangeMultipleUsersPolicy __BuildControl_dlgChangeMultipleUsersPolicy()
        {
            PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogChangeMultipleUsersPolicy __ctrl;
            __ctrl = new PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogChangeMultipleUsersPolicy();
            this._dlgChangeMultipleUsersPolicy = __ctrl;
            __ctrl.ID = "_dlgChangeMultipleUsersPolicy";

            ((System.Web.UI.Control)(__ctrl)).Visible = false;
            return __ctrl;
        }

        /// <summary>
        /// Creates an image button in the bottom-left cell with only its ID set.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private PellaLor.Common.Web.Controls.ExImageButton __BuildControl_btnCreateNewPolicy()
        {
            PellaLor.Common.Web.Controls.ExImageButton __ctrl;
            __ctrl = new PellaLor.Common.Web.Controls.ExImageButton();
            this._btnCreateNewPolicy = __ctrl;
            __ctrl.ID = "_btnCreateNewPolicy";
            return __ctrl;
        }

        /// <summary>
        /// Creates a second image button next to the first, also with only its ID set.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private PellaLor.Common.Web.Controls.ExImageButton __BuildControl_btnChangeMultipleUsersPolicy()
        {
            PellaLor.Common.Web.Controls.ExImageButton __ctrl;
            __ctrl = new PellaLor.Common.Web.Controls.ExImageButton();
            this._btnChangeMultipleUsersPolicy = __ctrl;
            __ctrl.ID = "_btnChangeMultipleUsersPolicy";
            return __ctrl;
        }

        /// <summary>
        /// Creates an empty literal under the two buttons. It renders nothing until its Text is
        /// given a value.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private System.Web.UI.LiteralControl __BuildControl_litCreateNewPolicySelectUsergroupWarning()
        {
            System.Web.UI.LiteralControl __ctrl;
            __ctrl = new System.Web.UI.LiteralControl();
            this._litCreateNewPolicySelectUsergroupWarning = __ctrl;
            __ctrl.ID = "_litCreateNewPolicySelectUsergroupWarning";
            return __ctrl;
        }

        /// <summary>
        /// Creates the first image button in the bottom-right cell, rendered before the delete
        /// button and the settings dialog.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private PellaLor.Common.Web.Controls.ExImageButton __BuildControl_btnConfigurePolicySettings()
        {
            PellaLor.Common.Web.Controls.ExImageButton __ctrl;
            __ctrl = new PellaLor.Common.Web.Controls.ExImageButton();
            this._btnConfigurePolicySettings = __ctrl;
            __ctrl.ID = "_btnConfigurePolicySettings";
            return __ctrl;
        }

        /// <summary>
        /// Creates the delete button, rendered between the settings button and the settings dialog.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private PellaLor.Common.Web.Controls.ExImageButton __BuildControl_btnDeletePolicy()
        {
            PellaLor.Common.Web.Controls.ExImageButton __ctrl;
            __ctrl = new PellaLor.Common.Web.Controls.ExImageButton();
            this._btnDeletePolicy = __ctrl;
            __ctrl.ID = "_btnDeletePolicy";
            return __ctrl;
        }

        /// <summary>
        /// Creates the settings dialog, hidden at build time and rendered last in the bottom-right
        /// cell.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogConfigurePolicySettings __BuildControl_dlgConfigurePolicySettings()
        {
            PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogConfigurePolicySettings __ctrl;
            __ctrl = new PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogConfigurePolicySettings();
            this._dlgConfigurePolicySettings = __ctrl;
            __ctrl.ID = "_dlgConfigurePolicySettings";

            ((System.Web.UI.Control)(__ctrl)).Visible = false;
            return __ctrl;
        }

        /// <summary>
        /// Builds the page body as one Content control. It is a four-column table with the title,
        /// the usergroup selector, the header text and policy list, the search control, the
        /// configuration section, and a bottom row split into two cells. Assigning
        /// this.MasterContent exposes the body to the base class. Each child builder runs just
        /// before its result is added, so the fields fill in render order.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private PellaLor.Common.Web.Controls.Content __BuildControlMasterContent()
        {
            PellaLor.Common.Web.Controls.Content __ctrl;

            __ctrl = new PellaLor.Common.Web.Controls.Content();
            this.MasterContent = __ctrl;
            __ctrl.ID = "MasterContent";
            System.Web.UI.IParserAccessor __parser = ((System.Web.UI.IParserAccessor)(__ctrl));

            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t<table cellpadding=\"2\" cellspacing=\"0\" border=\"0\" width=\"100%\">\r\n\t\t    <tr>\r\n\t\t        <td colspan=\"4\">"));

            PellaLor.SMTP.Administration.Controls.ContentTitleControl __ctrl1 = this.__BuildControl_ctrlContentTitle();

            __parser.AddParsedSubObject(__ctrl1);

            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td>\r\n\t\t    </tr>\r\n\t\t    <tr>\r\n\t\t        <td colspan=\"4\" style=\"text-align:right;float:right;\">\r\n\t\t            "));

            System.Web.UI.Control __ctrl2 = this.__BuildControl_plcUsergroupSelector();

            __parser.AddParsedSubObject(__ctrl2);

            // This slice starts at 12813 (12464 + 349), is 303 long, and sits between the
            // usergroup selector and the header description.
            __parser.AddParsedSubObject(this.CreateResourceBasedLiteralControl(12813, 303, true));

            System.Web.UI.LiteralControl __ctrl3 = this.__BuildControl_lblStaticPolicyHeaderDescription();

            __parser.AddParsedSubObject(__ctrl3);

            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("<br/><br/><br/>\r\n\t\t\t        "));

            PellaLor.SMTP.Administration.Controls.Data.RepeaterPolicies __ctrl4 = this.__BuildControl_repChoosePolicy();

            __parser.AddParsedSubObject(__ctrl4);

            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t\t    </td>\r\n\t\t\t    <td style=\"vertical-align:top;\">\r\n\t\t\t        <div style=\"float:right;\">"));

            PellaLor.SMTP.Administration.Controls.MailboxSearchControl __ctrl5 = this.__BuildControl_ctrlPolicyByMailbox();

            __parser.AddParsedSubObject(__ctrl5);

            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</div>\r\n\t\t\t    </td>\r\n            </tr>            \r\n            "));

            System.Web.UI.Control __ctrl6 = this.__BuildControl_plcConfigurePolicy();

            __parser.AddParsedSubObject(__ctrl6);

            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n            <tr>\r\n\t\t        <td colspan=\"2\" style=\"text-align:left;vertical-align:top;\">\r\n\t\t            "));

            PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogCreatePolicy __ctrl7 = this.__BuildControl_dlgCreatePolicy();

            __parser.AddParsedSubObject(__ctrl7);

            PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogChangeMultipleUsersPolicy __ctrl8 = this.__BuildControl_dlgChangeMultipleUsersPolicy();

            __parser.AddParsedSubObject(__ctrl8);

            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\t\t            \r\n\t\t            <br /><br />"));

            PellaLor.Common.Web.Controls.ExImageButton __ctrl9 = this.__BuildControl_btnCreateNewPolicy();

            __parser.AddParsedSubObject(__ctrl9);

            PellaLor.Common.Web.Controls.ExImageButton __ctrl10 = this.__BuildControl_btnChangeMultipleUsersPolicy();

            __parser.AddParsedSubObject(__ctrl10);

            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n\t\t            <br />"));

            System.Web.UI.LiteralControl __ctrl11 = this.__BuildControl_litCreateNewPolicySelectUsergroupWarning();

            __parser.AddParsedSubObject(__ctrl11);

            // The bottom row pairs two colspan-2 cells, which matches the four columns used by the
            // rows above.
            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("\r\n                </td>                \r\n\t\t        <td colspan=\"2\" style=\"text-align:right;;vertical-align:top;\"><br /><br />"));

            PellaLor.Common.Web.Controls.ExImageButton __ctrl12 = this.__BuildControl_btnConfigurePolicySettings();

            __parser.AddParsedSubObject(__ctrl12);

            PellaLor.Common.Web.Controls.ExImageButton __ctrl13 = this.__BuildControl_btnDeletePolicy();

            __parser.AddParsedSubObject(__ctrl13);

            PellaLor.SMTP.Administration.Controls.ModalDialog.ModalDialogConfigurePolicySettings __ctrl14 = this.__BuildControl_dlgConfigurePolicySettings();

            __parser.AddParsedSubObject(__ctrl14);

            __parser.AddParsedSubObject(new System.Web.UI.LiteralControl("</td>\r\n\t\t    </tr>\r\n        </table>\r\n\t"));
            return __ctrl;
        }

        /// <summary>
        /// Wraps the body in a ContentContainer. MasterPageFile is set before MasterContent is
        /// built and added, so the container has its layout file before it receives content.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private PellaLor.Common.Web.Controls.ContentContainer __BuildControlSFContainer()
        {
            PellaLor.Common.Web.Controls.ContentContainer __ctrl;

            __ctrl = new PellaLor.Common.Web.Controls.ContentContainer();
            this.SFContainer = __ctrl;
            __ctrl.ID = "SFContainer";

            // The body is rendered inside the user control PellaLorMaster.ascx through
            // ContentContainer, not through an ASP.NET master page. That is why the page's own
            // MasterPageFile is not used.
            __ctrl.MasterPageFile = "~/PellaLorMaster.ascx";

            PellaLor.Common.Web.Controls.Content __ctrl1 = this.__BuildControlMasterContent();

            // MasterContent is the container's only child.
            System.Web.UI.IParserAccessor __parser = ((System.Web.UI.IParserAccessor)(__ctrl));
            __parser.AddParsedSubObject(__ctrl1);
            return __ctrl;
        }

        /// <summary>
        /// Root of the build. The __ctrl parameter is the page itself, since FrameworkInitialize
        /// passes this, so the ContentContainer becomes the page's only top-level control.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private void __BuildControlTree(policies_aspx __ctrl)
        {
            // InitializeCulture runs before any control is created. Any culture it sets is
            // therefore in effect while the controls and their text are built.
            this.InitializeCulture();

            PellaLor.Common.Web.Controls.ContentContainer __ctrl1 = this.__BuildControlSFContainer();

            System.Web.UI.IParserAccessor __parser = ((System.Web.UI.IParserAccessor)(__ctrl));
            __parser.AddParsedSubObject(__ctrl1);
        }

        /// <summary>
        /// Entry point the framework calls while setting up the page. The string resource pointer
        /// must be set before __BuildControlTree, because the resource-based literals read from it
        /// during the build. The file dependencies and the output cache settings are applied
        /// afterwards from the static fields the constructor filled.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        protected override void FrameworkInitialize()
        {
            base.FrameworkInitialize();

            this.SetStringResourcePointer(policies_aspx.__stringResource, 0);
            this.__BuildControlTree(this);

            // Registers ~/Policies.aspx as a file dependency of the response, so anything cached
            // against the response is dropped when that file changes.
            this.AddWrappedFileDependencies(policies_aspx.__fileDependencies);
            // Applies the Location None settings, which keeps output caching off for this page.
            this.InitOutputCache(policies_aspx.__outputCacheSettings);
        }

        /// <summary>
        /// Returns a fixed constant instead of computing a value. ASP.NET uses this hash when
        /// checking posted view state, so it must stay the same across instances and requests;
        /// changing it makes earlier view state fail to match.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        public override int GetTypeHashCode()
        {
            return -551880202;
        }

        /// <summary>
        /// Hands the request straight to the base handler, which runs the page lifecycle, including
        /// FrameworkInitialize.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        public override void ProcessRequest(System.Web.HttpContext context)
        {
            base.ProcessRequest(context);
        }

        /// <summary>
        /// Becomes true once a constructor has filled __stringResource and __fileDependencies.
        /// Being static, it is shared by every instance of the page in the application domain.
        /// </summary>
        private static bool __initialized = false;

        /// <summary>
        /// Page string resource shared by all instances, read on first construction and handed to
        /// SetStringResourcePointer on each request.
        /// </summary>
        private static object __stringResource;

        /// <summary>
        /// Wrapped dependency list, built on first construction and added to each response.
        /// </summary>
        private static object __fileDependencies;

        /// <summary>
        /// Output cache settings, null until a constructor creates them. The constructor checks
        /// this field for null rather than checking __initialized.
        /// </summary>
        private static System.Web.UI.OutputCacheParameters __outputCacheSettings = null;
    }
}
