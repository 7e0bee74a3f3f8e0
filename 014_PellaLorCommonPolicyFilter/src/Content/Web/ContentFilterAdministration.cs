/*
 * Builds and runs the web administration panel for a content filter plugin, with five tab panels:
 * allowed phrases, forbidden phrases, uploaded whitelist attachments, attachment extension rules
 * and an about text. CreateChildControls creates every control and wires its handlers.
 * OnInitializePluginControl copies a ContentFilterSettings object into those controls, and the
 * PluginSettings getter reads the controls back into the same object, so both need the controls to
 * exist already. The two phrase lists and the attachment list are kept in ViewState between
 * postbacks, and the click handlers change each list and its list box together, index for index.
 * Every enable handler combines its own radio button with AdministrationAllowed.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.Caching;

using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Plugin.v1.Client.Web;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Plugin.v1.Client.Web.HttpHandler;
using PellaLor.Common.Policy.Filter.Fenvonix;

namespace PellaLor.Common.Policy.Filter.Content.Web
{
	/// <summary>
	/// Overrides the MailFilterAdministration hooks to supply this filter's settings type, texts,
	/// license tier, controls and postback handling.
	/// </summary>
	public sealed class ContentFilterAdministration : MailFilterAdministration
	{
		/// <summary>
		/// Applied to the whole plugin control as its fixed pixel height at the start of
		/// CreateChildControls.
		/// </summary>
		private const int PLUGIN_HEIGHT_IN_PIXELS = 580;

		// Extensions column.
		private const int COLUMN_WIDTH_IN_PIXELS = 210;
		/// <summary>
		/// The extension list box and the new-extension text box are both 200 px wide, which fits
		/// inside the 210 px column that CreateChildControls writes into the table markup.
		/// </summary>
		private const int LISTBOX_WIDTH_IN_PIXELS = 200;
		private const int LISTBOX_HEIGHT_IN_PIXELS = 200;
		private const int TEXTBOX_WIDTH_IN_PIXELS = 200;
		/// <summary>
		/// Caps what can be typed into the new-extension text box; _btnAddExtension_Click trims and
		/// lowercases the text before using it.
		/// </summary>
		private const int TEXTBOX_ADD_MAXLENGTH = 150;

		// Contents column.
		private const int TEXTBOX_CONTENT_PHRASE_WIDTH_IN_PIXELS = 200;
		/// <summary>
		/// The phrase list boxes and the phrase editors share this width and height, so the list
		/// and the editor line up side by side in each phrase tab.
		/// </summary>
		private const int TEXTBOX_CONTENT_PHRASE_HEIGHT_IN_PIXELS = 250;
		/// <summary>
		/// Upper bound on the length of a single phrase typed into either phrase editor.
		/// </summary>
		private const int TEXTBOX_CONTENT_PHRASE_MAXLENGTH = 2000;
		/// <summary>
		/// Phrases of this length or longer are shown shortened in the phrase list boxes.
		/// BuildPhraseList keeps the first 37 characters and adds "...", so every shortened entry
		/// is exactly 40 characters long, while the item value keeps the full phrase.
		/// </summary>
		private const int LISTBOX_MAXIMUM_NUMBER_OF_CHARS = 40;

		// Tabs
		private const int ID_TAB_WHITELIST_PHRASES = 0;
		/// <summary>
		/// These tab indexes, together with the 0 on the line above, must follow the order of the
		/// AddTab calls in CreateChildControls, because SetVisibleTab compares them with the tab
		/// control's selected index to decide which panel is shown.
		/// </summary>
		private const int ID_TAB_BLACKLIST_PHRASES = 1;
		private const int ID_TAB_WHITELIST_RESOURCES = 2;
		private const int ID_TAB_ATTACHMENTTYPES = 3;
		private const int ID_TAB_ABOUT = 4;
		
		#region Attachments
		/// <summary>
		/// Enable and disable choice for the extension rules tab. The Checked state of the Enabled
		/// button decides, through _rdbFilterEnabled_CheckedChanged, whether the rest of that tab
		/// can be edited.
		/// </summary>
		private RadioButton _rdbBlacklistAttachmentEnabled;
		private RadioButton _rdbBlacklistAttachmentDisabled;
		/// <summary>
		/// Decides whether the extension list is read as allowed or forbidden. The same choice
		/// decides which of the two stored heuristics levels the single slider loads and saves.
		/// </summary>
		private RadioButton _rdbExtensionsAllowed;
		private RadioButton _rdbExtensionsForbidden;
		/// <summary>
		/// These map to the Attachments and Inline flags of AttachmentFilteringType, and either,
		/// both or neither can be set.
		/// </summary>
		private CheckBox _chkFilterAttachments;
		private CheckBox _chkFilterInline;

		/// <summary>
		/// Runs from 0 to 2 in steps of 1. The getter maps 0, 1 and 2 to Off, Normal and High, and
		/// OnInitializePluginControl maps them back.
		/// </summary>
		private ExSlider _sliderExtensionHeuristicsLevel;
		/// <summary>
		/// Labels shown above the slider. On the extension tab OnPreRender wraps each one in a
		/// clickable element that moves the slider to its position.
		/// </summary>
		private LiteralControl _litExtensionHeuristicLevelOff;
		private LiteralControl _litExtensionHeuristicLevelNormal;
		private LiteralControl _litExtensionHeuristicLevelHigh;

		/// <summary>
		/// Each item holds an extension with a leading dot, such as ".exe". The dot is removed when
		/// the list is written to settings and added again when settings are loaded.
		/// </summary>
		private SortableListBox _lstExtensionsList;
		private ExImageButton _btnAddExtension;
		private ExImageButton _btnRemoveExtension;
		private ExTextBox _txtExtensionName;
		/// <summary>
		/// Empty until SetErrorMessage appends error rows to it; it is rendered above the tab
		/// control.
		/// </summary>
		private LiteralControl _errorMsg;
		
		#endregion

		#region Contents
		/// <summary>
		/// Enable and disable choice for the allowed-phrase list. Changing it posts back to
		/// _rdbWhitelistContentEnabled_CheckedChanged.
		/// </summary>
		private RadioButton _rdbWhitelistContentEnabled;
		private RadioButton _rdbWhitelistContentDisabled;
		
		/// <summary>
		/// Shows each phrase, shortened if long, with the full phrase as the item value. Item
		/// positions must stay equal to the positions in WhitelistPhrases, because the handlers
		/// look up phrases by SelectedIndex.
		/// </summary>
		private SortableListBox _lstWhitelistContent;
		/// <summary>
		/// Read-only except in edit mode, which starts with Edit or Add and ends with Save or
		/// Cancel.
		/// </summary>
		private HtmlTextEditor _txtWhitelistContent;
		private ExImageButton _btnWhitelistAddContent;
		private ExImageButton _btnWhitelistRemoveContent;
		private ExImageButton _btnWhitelistEditContent;
		/// <summary>
		/// Save is enabled, and Cancel is visible, only in edit mode. Edit and Cancel swap
		/// visibility when edit mode starts and when it ends.
		/// </summary>
		private ExImageButton _btnWhitelistSaveContent;
		private ExImageButton _btnWhitelistCancelContentEdit;
		/// <summary>
		/// Copied to WhitelistPhraseIncludeSubject and WhitelistPhraseCaseInsesitive by the
		/// PluginSettings getter.
		/// </summary>
		private CheckBox _chkWhitelistIncludeSubject;
		private CheckBox _chkWhitelistCaseInsensitive;

		/// <summary>
		/// Enable and disable choice for the forbidden-phrase list. Changing it posts back to
		/// _rdbBlacklistContentEnabled_CheckedChanged.
		/// </summary>
		private RadioButton _rdbBlacklistContentEnabled;
		private RadioButton _rdbBlacklistContentDisabled;

		/// <summary>
		/// Must stay index-aligned with BlacklistPhrases, in the same way as the allowed-phrase
		/// list box.
		/// </summary>
		private SortableListBox _lstBlacklistContent;
		private HtmlTextEditor _txtBlacklistContent;
		private ExImageButton _btnBlacklistAddContent;
		private ExImageButton _btnBlacklistRemoveContent;
		private ExImageButton _btnBlacklistEditContent;
		private ExImageButton _btnBlacklistSaveContent;
		private ExImageButton _btnBlacklistCancelContentEdit;
		private CheckBox _chkBlacklistIncludeSubject;
		private CheckBox _chkBlacklistCaseInsensitive;
		#endregion
		
		#region Resource
		/// <summary>
		/// Enable and disable choice for uploaded resources. It drives the upload button and each
		/// entry's delete button and download link.
		/// </summary>
		private RadioButton _rdbWhitelistAttachmentEnabled;
		private RadioButton _rdbWhitelistAttachmentDisabled;
		/// <summary>
		/// Opens the upload dialog; it is enabled only while uploaded resources are enabled and
		/// administration is allowed.
		/// </summary>
		private ExImageButton _btnUploadWhitelistResource;
		/// <summary>
		/// Holds one container per uploaded entry. BuildWhitelistResourceList and
		/// DisplayWhitelistResource fill it.
		/// </summary>
		private Control _plcWhitelistResourceList;

		/// <summary>
		/// Cache for the current request; the property below fills it on first use.
		/// </summary>
		private List<WhitelistAttachmentContentEntry> _whitelistAttachmentList;
		/// <summary>
		/// Lazily resolves the attachment list and never returns null. It looks in the field first,
		/// then in ViewState, then in the plugin settings, and as a last resort creates an empty
		/// list. Whatever it finds is stored back into ViewState through the setter, so later
		/// postbacks read it from there.
		/// </summary>
		private List<WhitelistAttachmentContentEntry> WhitelistAttachmentList {
			get {
				if(_whitelistAttachmentList == null) {
					// On a postback the list saved by an earlier request comes back from
					// ViewState.
					_whitelistAttachmentList = ViewState["WhitelistAttachmentList"] as List<WhitelistAttachmentContentEntry>;
					if(_whitelistAttachmentList == null) {
						// With nothing in ViewState, the list is taken from the settings object
						// held by the base class, if that object is a ContentFilterSettings.
						ContentFilterSettings cfs = base.PluginSettings as ContentFilterSettings;
						if(cfs != null) {
							_whitelistAttachmentList = cfs.WhitelistAttachmentList;
							// Assigning through the setter writes the list into ViewState as well
							// as the field.
							WhitelistAttachmentList = _whitelistAttachmentList;
						}
					}
					// Covers settings of another type and a null list inside them. Callers can
					// then call Count, Add and RemoveAt at once.
					if(_whitelistAttachmentList == null) {
						_whitelistAttachmentList = new List<WhitelistAttachmentContentEntry>(0);
						WhitelistAttachmentList = _whitelistAttachmentList;
					}
				}
				return _whitelistAttachmentList;
			}
			set {
				ViewState["WhitelistAttachmentList"] = value;
				_whitelistAttachmentList = value;
			}
		}

		#region Phrase list

		private Control _plcWhitelistPhrases;
		private Control _plcBlacklistPhrases;

		/// <summary>
		/// Unlike the attachment list there is no fallback here. The value is null until
		/// OnInitializePluginControl stores the settings list, and the handlers that use Count or
		/// an index depend on that having happened.
		/// </summary>
		private List<PhraseContentEntry> WhitelistPhrases {
			get {
				return ViewState["WhitelistPhrases"] as List<PhraseContentEntry>;
			}
			set {
				ViewState["WhitelistPhrases"] = value;
			}
		}

		/// <summary>
		/// Same ViewState-backed pattern as WhitelistPhrases, under its own key, and it is filled
		/// by OnInitializePluginControl.
		/// </summary>
		private List<PhraseContentEntry> BlacklistPhrases {
			get {
				return ViewState["BlacklistPhrases"] as List<PhraseContentEntry>;
			}
			set {
				ViewState["BlacklistPhrases"] = value;
			}
		}

		#endregion

		private Control _plcWhitelistResources;
		/// <summary>
		/// Upload dialog. When it closes with a success result,
		/// _dlgWhitelistUploadResource_OnModalDialogClose adds the file to WhitelistAttachmentList.
		/// </summary>
		private ModalDialogUploadResource _dlgWhitelistUploadResource;

		private Control _plcBlacklistResources;
		#endregion

		#region About
		/// <summary>
		/// About panel. Its view state is turned off in CreateChildControls because its text is
		/// rebuilt there.
		/// </summary>
		private Control _plcAbout;
		#endregion
		
		#region Constructor
		/// <summary>
		/// Both constructors only pass on to the base class; the settings overload hands the given
		/// settings to it.
		/// </summary>
		public ContentFilterAdministration() : base() { }

		public ContentFilterAdministration(ISettings settings) : base(settings) { }
		#endregion

		#region Properties
		/// <summary>
		/// Marks this plugin as needing the Advanced license tier.
		/// </summary>
		public override MailFilterLicenseTypeRequiredEnum LicenseTypeRequired {
			get {
				return MailFilterLicenseTypeRequiredEnum.Advanced;
			}
		}

		private TabCtrl _tabCtrl;

		/// <summary>
		/// The getter changes the ContentFilterSettings held by the base class in place, using the
		/// current state of the controls, and returns that same object. It casts and dereferences
		/// without a check, so it needs the base settings to be a ContentFilterSettings and the
		/// child controls to exist.
		/// </summary>
		public override ISettings PluginSettings {
			get {
				ContentFilterSettings cfs = base.PluginSettings as ContentFilterSettings;
				// The phrase lists are read from ViewState, so text still open in an editor that
				// has not been saved is not included.
				cfs.WhitelistPhraseList = WhitelistPhrases;
				cfs.WhitelistPhraseCaseInsesitive = _chkWhitelistCaseInsensitive.Checked;
				cfs.WhitelistPhraseIncludeSubject = _chkWhitelistIncludeSubject.Checked;
				cfs.WhitelistPhraseEnabled = _rdbWhitelistContentEnabled.Checked;

				cfs.BlacklistPhraseList = BlacklistPhrases;
				cfs.BlacklistPhraseCaseInsesitive = _chkBlacklistCaseInsensitive.Checked;
				cfs.BlacklistPhraseIncludeSubject = _chkBlacklistIncludeSubject.Checked;
				cfs.BlacklistPhraseEnabled = _rdbBlacklistContentEnabled.Checked;

				// The lazy property ensures a non-null list is written even when nothing was ever
				// uploaded.
				cfs.WhitelistAttachmentList = WhitelistAttachmentList;
				cfs.WhitelistAttachmentEnabled = _rdbWhitelistAttachmentEnabled.Checked;

				// If neither radio button is checked, the stored value is left unchanged. The same
				// holds for the allowed/forbidden pair below.
				if(_rdbBlacklistAttachmentEnabled.Checked) {
					cfs.BlacklistAttachmentEnabled = ContentFilterSettings.FilterTypeEnum.Enabled;
				} else if(_rdbBlacklistAttachmentDisabled.Checked) {
					cfs.BlacklistAttachmentEnabled = ContentFilterSettings.FilterTypeEnum.Disabled;
				}

				if(_rdbExtensionsAllowed.Checked) {
					cfs.ExtensionsAllowed = ContentFilterSettings.ExtensionTypeEnum.Allowed;
				} else if(_rdbExtensionsForbidden.Checked) {
					cfs.ExtensionsAllowed = ContentFilterSettings.ExtensionTypeEnum.Forbidden;
				}
				// The extension list is rebuilt from the list box on each read. Substring(1) drops
				// the leading dot that the interface keeps, so ".exe" is saved as "exe".
				cfs.ExtensionList.Clear();
				foreach(ListItem li in _lstExtensionsList.Items) {
					cfs.ExtensionList.Add(li.Text.Substring(1));
				}

				// Flags are combined from the two check boxes. Both checked gives
				// Attachments|Inline, and neither checked gives None.
				ContentFilterSettings.AttachmentFilteringTypeEnum aft = ContentFilterSettings.AttachmentFilteringTypeEnum.None;
				if(_chkFilterAttachments.Checked) {
					aft |= ContentFilterSettings.AttachmentFilteringTypeEnum.Attachments;
				}
				if(_chkFilterInline.Checked) {
					aft |= ContentFilterSettings.AttachmentFilteringTypeEnum.Inline;
				}
				cfs.AttachmentFilteringType = aft;

				// The one slider serves both modes, so only the level of the mode now chosen is
				// written and the other mode keeps its saved level. For example, with Forbidden
				// chosen and the slider at 2, only ExtensionsForbiddenHeuristicsLevel becomes
				// High. A slider value outside 0 to 2 changes nothing.
				if(cfs.ExtensionsAllowed == ContentFilterSettings.ExtensionTypeEnum.Allowed) {
					switch(_sliderExtensionHeuristicsLevel.Value) {
						case 0:
							cfs.ExtensionsAllowedHeuristicsLevel = ContentFilterSettings.HeuristicsLevelEnum.Off;
							break;
						case 1:
							cfs.ExtensionsAllowedHeuristicsLevel = ContentFilterSettings.HeuristicsLevelEnum.Normal;
							break;
						case 2:
							cfs.ExtensionsAllowedHeuristicsLevel = ContentFilterSettings.HeuristicsLevelEnum.High;
							break;
						default:
							break;
					}
				} else if(cfs.ExtensionsAllowed == ContentFilterSettings.ExtensionTypeEnum.Forbidden) {
					switch(_sliderExtensionHeuristicsLevel.Value) {
						case 0:
							cfs.ExtensionsForbiddenHeuristicsLevel = ContentFilterSettings.HeuristicsLevelEnum.Off;
							break;
						case 1:
							cfs.ExtensionsForbiddenHeuristicsLevel = ContentFilterSettings.HeuristicsLevelEnum.Normal;
							break;
						case 2:
							cfs.ExtensionsForbiddenHeuristicsLevel = ContentFilterSettings.HeuristicsLevelEnum.High;
							break;
						default:
							break;
					}
				}

				return cfs;
			}

			// The setter only passes the value on. Controls are filled from settings in
			// OnInitializePluginControl, not here.
			set {
				base.PluginSettings = value;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Supplies a new ContentFilterSettings, which is the type every cast in this class
		/// expects.
		/// </summary>
		protected override ISettings CreateDefaultSettings() {
			return new ContentFilterSettings();
		}

		/// <summary>
		/// Enables or disables every editable control according to administrationAllowed. The
		/// phrase Edit buttons and editors are handled specially so that this callback does not
		/// turn on an editor outside edit mode.
		/// </summary>
		protected override void SetControlAdministrationStatusCallback(bool administrationAllowed) {
			_rdbExtensionsAllowed.Enabled = administrationAllowed;
			_rdbExtensionsForbidden.Enabled = administrationAllowed;
			_lstExtensionsList.Enabled = administrationAllowed;
			_rdbBlacklistAttachmentDisabled.Enabled = administrationAllowed;
			_rdbBlacklistAttachmentEnabled.Enabled = administrationAllowed;
			_btnAddExtension.Enabled = administrationAllowed;
			_btnRemoveExtension.Enabled = administrationAllowed;
			_txtExtensionName.Enabled = administrationAllowed;
			_chkFilterAttachments.Enabled = administrationAllowed;
			_chkFilterInline.Enabled = administrationAllowed;			

			// Edit is only narrowed when it is already enabled, so a list that the radio handler
			// switched off stays off.
			if(_btnWhitelistEditContent.Enabled) {
				// Edit also stays off when there is no phrase to edit.
				_btnWhitelistEditContent.Enabled = administrationAllowed && WhitelistPhrases.Count > 0;
				// Cancel is visible only in edit mode, so outside edit mode the editor stays
				// read-only whatever the permission is.
				_txtWhitelistContent.Enabled = !_btnWhitelistCancelContentEdit.Visible ? false : administrationAllowed;
			} else {
				_txtWhitelistContent.Enabled = false;
			}
			_btnWhitelistAddContent.Enabled = administrationAllowed;
			_btnWhitelistRemoveContent.Enabled = administrationAllowed;

			_rdbWhitelistContentEnabled.Enabled = administrationAllowed;
			_rdbWhitelistContentDisabled.Enabled = administrationAllowed;

			_chkWhitelistIncludeSubject.Enabled = administrationAllowed;
			_chkWhitelistCaseInsensitive.Enabled = administrationAllowed;

			// Same rule as for the allowed-phrase list: Edit is narrowed only when already
			// enabled, and the editor opens only while Cancel is visible.
			if(_btnBlacklistEditContent.Enabled) {
				_btnBlacklistEditContent.Enabled = administrationAllowed && BlacklistPhrases.Count > 0;
				_txtBlacklistContent.Enabled = !_btnBlacklistCancelContentEdit.Visible ? false : administrationAllowed;
			} else {
				_txtBlacklistContent.Enabled = false;
			}
			_btnBlacklistAddContent.Enabled = administrationAllowed;
			_btnBlacklistRemoveContent.Enabled = administrationAllowed;

			_rdbBlacklistContentEnabled.Enabled = administrationAllowed;
			_rdbBlacklistContentDisabled.Enabled = administrationAllowed;

			_chkBlacklistIncludeSubject.Enabled = administrationAllowed;
			_chkBlacklistCaseInsensitive.Enabled = administrationAllowed; 
			
			// Resource controls only follow the permission here. Per-entry delete buttons and
			// download links are set in DisplayWhitelistResource and
			// _rdbWhitelistAttachmentEnabled_CheckedChanged.
			_btnUploadWhitelistResource.Enabled = administrationAllowed;
			_rdbWhitelistAttachmentEnabled.Enabled = administrationAllowed;
			_rdbWhitelistAttachmentDisabled.Enabled = administrationAllowed;

			_sliderExtensionHeuristicsLevel.Enabled = administrationAllowed;
		}

		/// <summary>
		/// Texts are looked up for the current LanguageID on each read.
		/// </summary>
		public override string ModuleDescription {
			get {
				return ContentFilterTextResources.GetText(LanguageID, ContentFilterTextResources.Entries._002Content_Filter_Description);
			}
		}

		public override string ModuleFullName {
			get {
				return ContentFilterTextResources.GetText(LanguageID, ContentFilterTextResources.Entries._001Content_Filter);
			}
		}

		/// <summary>
		/// The short name reuses the full localized name.
		/// </summary>
		public override string ModuleShortName {
			get {
				return ModuleFullName;
			}
		}

		/// <summary>
		/// Accepts every state. Malformed or duplicate extensions are already turned away by
		/// _btnAddExtension_Click before they reach the list.
		/// </summary>
		public override bool ValidateSettings() {
			return true;
		}

		#region Load methods
		/// <summary>
		/// Copies the base settings into the controls: the attachment and extension choices, the
		/// slider level, the phrase lists in ViewState and list boxes, and the resource choice.
		/// Afterwards it resets edit mode and reruns the enable handlers so the controls match the
		/// loaded values.
		/// </summary>
		protected override void OnInitializePluginControl() {
			ContentFilterSettings cfs = base.PluginSettings as ContentFilterSettings;
			// If the settings are not a ContentFilterSettings, only the tab selection and the
			// extension tab's enabled states below are applied.
			if(cfs != null) {
				// General section.
				if(cfs.BlacklistAttachmentEnabled == ContentFilterSettings.FilterTypeEnum.Enabled) {
					// When the value is neither Enabled nor Disabled, neither radio button is
					// checked here.
					_rdbBlacklistAttachmentEnabled.Checked = true;
				} else if(cfs.BlacklistAttachmentEnabled == ContentFilterSettings.FilterTypeEnum.Disabled) {
					_rdbBlacklistAttachmentDisabled.Checked = true;
				}

				// The slider is loaded from the level stored for the chosen mode.
				// ExtensionsAllowedHeuristicsLevel and ExtensionsForbiddenHeuristicsLevel are
				// separate settings.
				if(cfs.ExtensionsAllowed == ContentFilterSettings.ExtensionTypeEnum.Allowed) {
					_rdbExtensionsAllowed.Checked = true;
					switch(cfs.ExtensionsAllowedHeuristicsLevel) {
						case ContentFilterSettings.HeuristicsLevelEnum.Off:
							_sliderExtensionHeuristicsLevel.Value = 0;
							break;
						case ContentFilterSettings.HeuristicsLevelEnum.Normal:
							_sliderExtensionHeuristicsLevel.Value = 1;
							break;
						case ContentFilterSettings.HeuristicsLevelEnum.High:
							_sliderExtensionHeuristicsLevel.Value = 2;
							break;
						default:
							break;
					}
				} else if(cfs.ExtensionsAllowed == ContentFilterSettings.ExtensionTypeEnum.Forbidden) {
					_rdbExtensionsForbidden.Checked = true;
					switch(cfs.ExtensionsForbiddenHeuristicsLevel) {
						case ContentFilterSettings.HeuristicsLevelEnum.Off:
							_sliderExtensionHeuristicsLevel.Value = 0;
							break;
						case ContentFilterSettings.HeuristicsLevelEnum.Normal:
							_sliderExtensionHeuristicsLevel.Value = 1;
							break;
						case ContentFilterSettings.HeuristicsLevelEnum.High:
							_sliderExtensionHeuristicsLevel.Value = 2;
							break;
						default:
							break;
					}
				}

				// Stored extensions have no dot, so one is added for display, which mirrors the
				// Substring(1) in the PluginSettings getter. For example, "pdf" becomes ".pdf".
				if(cfs.ExtensionList.Count > 0) {
					foreach(string ext in cfs.ExtensionList) {
						_lstExtensionsList.Items.Add("." + ext);
					}
				}
				// Each check box is checked when its flag is set, so a stored Attachments|Inline
				// checks both boxes.
				_chkFilterAttachments.Checked = (cfs.AttachmentFilteringType & ContentFilterSettings.AttachmentFilteringTypeEnum.Attachments) == ContentFilterSettings.AttachmentFilteringTypeEnum.Attachments;
				_chkFilterInline.Checked = (cfs.AttachmentFilteringType & ContentFilterSettings.AttachmentFilteringTypeEnum.Inline) == ContentFilterSettings.AttachmentFilteringTypeEnum.Inline;

				// The list box is sorted after loading, as it is after every add and remove.
				_lstExtensionsList.Sort();

				// Whitelist content section.

				_rdbWhitelistContentEnabled.Checked = cfs.WhitelistPhraseEnabled;
				// The Disabled radio is always the opposite of Enabled, so exactly one of the pair
				// is checked.
				_rdbWhitelistContentDisabled.Checked = !_rdbWhitelistContentEnabled.Checked;

				// The phrase section starts outside edit mode: Cancel is hidden, the editor and
				// Save are disabled, and Add and Remove are enabled.
				_btnWhitelistCancelContentEdit.Visible = false;
				_txtWhitelistContent.Enabled = false;
				_btnWhitelistSaveContent.Enabled = false;
				_btnWhitelistAddContent.Enabled = true;
				_btnWhitelistRemoveContent.Enabled = true;

				_chkWhitelistCaseInsensitive.Checked = cfs.WhitelistPhraseCaseInsesitive;
				_chkWhitelistIncludeSubject.Checked = cfs.WhitelistPhraseIncludeSubject;
				
				// Must be stored before the CheckedChanged call below, which reads
				// WhitelistPhrases.Count.
				WhitelistPhrases = cfs.WhitelistPhraseList;
				// Fills the list box from the settings list, selects index 0 when the list is not
				// empty, and enables Edit only if there is at least one phrase.
				BuildPhraseList(_lstWhitelistContent, _txtWhitelistContent, _btnWhitelistEditContent, cfs.WhitelistPhraseList, 0);
				// The handler is called directly, with no sender, so the enabled states follow the
				// loaded radio choice even though no click happened.
				_rdbWhitelistContentEnabled_CheckedChanged(null, EventArgs.Empty);

				// Blacklist content section.

				_rdbBlacklistContentEnabled.Checked = cfs.BlacklistPhraseEnabled;
				_rdbBlacklistContentDisabled.Checked = !_rdbBlacklistContentEnabled.Checked;

				_btnBlacklistCancelContentEdit.Visible = false;
				_txtBlacklistContent.Enabled = false;
				_btnBlacklistSaveContent.Enabled = false;
				_btnBlacklistAddContent.Enabled = true;
				_btnBlacklistRemoveContent.Enabled = true;

				_chkBlacklistCaseInsensitive.Checked = cfs.BlacklistPhraseCaseInsesitive;
				_chkBlacklistIncludeSubject.Checked = cfs.BlacklistPhraseIncludeSubject;

				// Same order as for the allowed phrases: ViewState is filled before the handler
				// that reads BlacklistPhrases.Count.
				BlacklistPhrases = cfs.BlacklistPhraseList;
				BuildPhraseList(_lstBlacklistContent, _txtBlacklistContent, _btnBlacklistEditContent, cfs.BlacklistPhraseList, 0);
				_rdbBlacklistContentEnabled_CheckedChanged(null, EventArgs.Empty);

				// Whitelist resource list
				
				_rdbWhitelistAttachmentEnabled.Checked = cfs.WhitelistAttachmentEnabled;
				_rdbWhitelistAttachmentDisabled.Checked = !_rdbWhitelistAttachmentEnabled.Checked;

				// The upload dialog starts hidden; _btnUploadWhitelistResource_Click shows it.
				_dlgWhitelistUploadResource.Visible = false;
				
				// Sets the enabled state of the upload button and of every entry control already
				// built by CreateChildControls.
				_rdbWhitelistAttachmentEnabled_CheckedChanged(null, EventArgs.Empty);
			}
			// The panel always opens on the allowed-phrases tab. SetVisibleTab also reruns all
			// four enable handlers.
			SetVisibleTab(ID_TAB_WHITELIST_PHRASES);
			// Applies the attachment tab's enabled states after the blacklist attachment radio has
			// been loaded above.
			_rdbFilterEnabled_CheckedChanged(null, EventArgs.Empty);
		}

		/// <summary>
		/// Refills a phrase list box from the list and, when it is not empty, selects selectedIndex
		/// and shows that phrase in the editor. The caller must pass an index inside the list
		/// whenever the list has entries. The save handlers pass either the edited index or Count -
		/// 1.
		/// </summary>
		private static void BuildPhraseList(SortableListBox listbox, HtmlTextEditor editor, ExImageButton btnEditContent, List<PhraseContentEntry> list, int selectedIndex) {
			listbox.Items.Clear();
			foreach(PhraseContentEntry entry in list) {
				// Item text is shortened for display, while the value keeps the full phrase. For
				// example, a 45-character phrase is shown as its first 37 characters plus "...",
				// and a 39-character phrase is shown whole.
				listbox.Items.Add(new ListItem(entry.OriginalString.Length < LISTBOX_MAXIMUM_NUMBER_OF_CHARS ? entry.OriginalString : entry.OriginalString.Substring(0, 37) + "...", entry.OriginalString));
			}
			if(listbox.Items.Count > 0) {
				btnEditContent.Enabled = true;
				listbox.SelectedIndex = selectedIndex;
				editor.Text = list[selectedIndex].OriginalString;
			} else {
				// With no phrases there is nothing to edit, so Edit is disabled and the editor
				// keeps its current text.
				btnEditContent.Enabled = false;
			}
		}
		#endregion

		#region Resource methods
		/// <summary>
		/// Adds one row for an uploaded entry to the resource list: a delete button, then either an
		/// inline image or a download link, then a separator line. idx must be the entry's position
		/// in WhitelistAttachmentList, because the handlers use it to find the entry again.
		/// </summary>
		private void DisplayWhitelistResource(WhitelistAttachmentContentEntry entry, int idx) {
			Control resourceEntryPlaceHolder = new Control();
			_plcWhitelistResourceList.Controls.Add(resourceEntryPlaceHolder);

			// IDs are built from the index, so a rebuild on the next postback gives each position
			// the same IDs and the click events can reach their controls.
			resourceEntryPlaceHolder.ID = "_whitelistResourceContainer" + idx;
			ExImageButton btnDelete = new ExImageButton();
			resourceEntryPlaceHolder.Controls.Add(btnDelete);
			resourceEntryPlaceHolder.Controls.Add(new LiteralControl("&nbsp;"));
			btnDelete.Text = CommonPhrases.GetText(LanguageID, CommonPhrases.Entries.Remove);
			btnDelete.ID = "_btnDeleteResource" + Conversion.ToStringLookup(idx);
			// CommandArgument carries the list index back to btnDeleteWhitelistResource_Click.
			btnDelete.CommandArgument = Conversion.ToStringLookup(idx);
			btnDelete.Click += new EventHandler(btnDeleteWhitelistResource_Click);
			// The delete button can be used only when administration is allowed and resources are
			// enabled.
			btnDelete.Enabled = AdministrationAllowed && _rdbWhitelistAttachmentEnabled.Checked;

			if(entry.Displayable) {
				#region Image
				// Each render stores the entry in the ASP.NET cache under a new GUID key with a
				// 30-second sliding expiration. The image URL passes that key to
				// ContentFilterAdministrationResourceStreamer in the cid parameter.
				string imageCacheIdentifier = Guid.NewGuid().ToString("D");
				HttpContext.Current.Cache.Add(imageCacheIdentifier, entry, null, Cache.NoAbsoluteExpiration, new TimeSpan(0, 0, 30), CacheItemPriority.Normal, null);
				HtmlImage img = new HtmlImage();
				resourceEntryPlaceHolder.Controls.Add(img);
				img.ID = "_imgResource" + idx;
				img.Src = DynamicHttpHandlerFactory.BuildHandlerUrl(typeof(ContentFilterAdministrationResourceStreamer)) + "&cid=" + imageCacheIdentifier;
				#endregion
			} else {
				#region Non-displayable
				// The localized text needs two '|' marks. The part before the first one is a
				// format string whose {0} receives the quoted, HTML-encoded file name. The part
				// between the marks becomes the link caption, and anything after the second mark
				// is not used. For example, "A {0} |B|" renders as A "file" [ B ].
				string nonDisplayableText = ContentFilterTextResources.GetText(LanguageID, ContentFilterTextResources.Entries._221Attachment_0_not_viewable_Download_it_1);
				int idxBegin = nonDisplayableText.IndexOf('|');
				int idxEnd = nonDisplayableText.IndexOf('|', idxBegin + 1);

				Control nonDisplayableResourcePlaceholder = new Control();
				resourceEntryPlaceHolder.Controls.Add(nonDisplayableResourcePlaceholder);

				nonDisplayableResourcePlaceholder.ID = "_nonDisplayableResource" + Conversion.ToStringLookup(idx);

				// The file name is HTML-encoded before it is placed into the literal markup.
				nonDisplayableResourcePlaceholder.Controls.Add(new LiteralControl(string.Format(nonDisplayableText.Substring(0, idxBegin) + "[ ", "\"" + HttpUtility.HtmlEncode(entry.AttachmentFilename) + "\"")));

				LinkButton lnkDownload = new LinkButton();
				lnkDownload.ID = ("_lnkDownloadResource" + Conversion.ToStringLookup(idx));
				lnkDownload.Text = nonDisplayableText.Substring(idxBegin + 1, idxEnd - idxBegin - 1);
				// The link posts back to lnkDownloadResource_Click, which reads the index from
				// CommandArgument.
				lnkDownload.Click += new EventHandler(lnkDownloadResource_Click);
				lnkDownload.CommandArgument = Conversion.ToStringLookup(idx);
				// Follows the same rule as the delete button: administration must be allowed and
				// resources must be enabled.
				lnkDownload.Enabled = AdministrationAllowed && _rdbWhitelistAttachmentEnabled.Checked;
				nonDisplayableResourcePlaceholder.Controls.Add(lnkDownload);
				nonDisplayableResourcePlaceholder.Controls.Add(new LiteralControl(" ]"));

				#endregion
			}
			// Dotted separator line drawn after every entry row.
			resourceEntryPlaceHolder.Controls.Add(new LiteralControl("<div style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\"><img src=\"/img/tdot.gif\" style=\"border-width:0px;height:9px;\"/></div>"));
		}

		/// <summary>
		/// Numbers the entries from 0 in list order, so each row's index equals the entry's
		/// position that the delete and download handlers look up.
		/// </summary>
		private void BuildWhitelistResourceList() {
			List<WhitelistAttachmentContentEntry> wliste = WhitelistAttachmentList;
			int idx = 0;
			foreach(WhitelistAttachmentContentEntry entry in wliste) {
				DisplayWhitelistResource(entry, idx);
				idx++;
			}
		}
		#endregion

		#region Create controls
		/// <summary>
		/// Creates every control, sets its IDs, localized texts and handlers, and assembles the
		/// five panels into one outer table. The panels emit table-row markup and only the selected
		/// one is made visible.
		/// </summary>
		protected override void CreateChildControls() {
			this.Height = Unit.Pixel(PLUGIN_HEIGHT_IN_PIXELS);

			#region Attachments
			_rdbBlacklistAttachmentEnabled = new RadioButton();
			_rdbBlacklistAttachmentEnabled.ID = "_rdbFilterEnabled";
			_rdbBlacklistAttachmentEnabled.GroupName = "FilterEnabledGroup";
			_rdbBlacklistAttachmentEnabled.Text = ContentFilterTextResources.GetText(LanguageID, ContentFilterTextResources.Entries._003Content_Filter_is_Enabled);
			// AutoPostBack makes each change post back. Both radio buttons of the pair share
			// _rdbFilterEnabled_CheckedChanged.
			_rdbBlacklistAttachmentEnabled.AutoPostBack = true;
			_rdbBlacklistAttachmentEnabled.CheckedChanged += new EventHandler(_rdbFilterEnabled_CheckedChanged);

			_rdbBlacklistAttachmentDisabled = new RadioButton();
			_rdbBlacklistAttachmentDisabled.ID = "_rdbFilterDisabled";
			_rdbBlacklistAttachmentDisabled.GroupName = "FilterEnabledGroup";
			_rdbBlacklistAttachmentDisabled.Text = ContentFilterTextResources.GetText(LanguageID, ContentFilterTextResources.Entries._004Content_Filter_is_Disabled);
			_rdbBlacklistAttachmentDisabled.AutoPostBack = true;
			_rdbBlacklistAttachmentDisabled.CheckedChanged += new EventHandler(_rdbFilterEnabled_CheckedChanged);

			_rdbExtensionsAllowed = new RadioButton();
			_rdbExtensionsAllowed.ID = "_rdbExtensionsAllowed";
			_rdbExtensionsAllowed.GroupName = "ExtensionsEnabledGroup";
			_rdbExtensionsAllowed.Text = ContentFilterTextResources.GetText(LanguageID, ContentFilterTextResources.Entries._010Allowed_extensions);
			_rdbExtensionsAllowed.Style["white-space"] = "nowrap";

			_rdbExtensionsForbidden = new RadioButton();
			_rdbExtensionsForbidden.ID = "_rdbExtensionsForbidden";
			_rdbExtensionsForbidden.GroupName = "ExtensionsEnabledGroup";
			_rdbExtensionsForbidden.Text = ContentFilterTextResources.GetText(LanguageID, ContentFilterTextResources.Entries._011Forbidden_extensions);
			_rdbExtensionsForbidden.Style["white-space"] = "nowrap";

			_chkFilterAttachments = new CheckBox();
			_chkFilterAttachments.ID = "_chkFilterAttachments";
			_chkFilterAttachments.Text = ContentFilterTextResources.GetText(LanguageID, ContentFilterTextResources.Entries._022Filter_real_attachments);

			_chkFilterInline = new CheckBox();
			_chkFilterInline.ID = "_chkFilterInline";
			_chkFilterInline.Text = ContentFilterTextResources.GetText(LanguageID, ContentFilterTextResources.Entries._023Filter_inline_attachments);

			_lstExtensionsList = new SortableListBox();
			_lstExtensionsList.ID = "_lstExtensionsList";
			_lstExtensionsList.Width = Unit.Pixel(LISTBOX_WIDTH_IN_PIXELS);
			_lstExtensionsList.Height = Unit.Pixel(LISTBOX_HEIGHT_IN_PIXELS);
			// Multiple selection lets _btnRemoveExtension_Click remove several extensions in one
			// click.
			_lstExtensionsList.SelectionMode = ListSelectionMode.Multiple;

			_txtExtensionName = new ExTextBox();
			_txtExtensionName.ID = "_txtExtensionName";
			_txtExtensionName.WaterMarkText = ContentFilterTextResources.GetText(LanguageID, ContentFilterTextResources.Entries._009Type_a_new_extension_here);
			_txtExtensionName.Width = Unit.Pixel(TEXTBOX_WIDTH_IN_PIXELS);
			_txtExtensionName.MaxLength = TEXTBOX_ADD_MAXLENGTH;

			_btnAddExtension = new ExImageButton();
			_btnAddExtension.ID = "_btnAddExtension";
			_btnAddExtension.Text = CommonPhrases.GetText(LanguageID, CommonPhrases.Entries.Add2);
			_btnAddExtension.Click += new EventHandler(_btnAddExtension_Click);

			_btnRemoveExtension = new ExImageButton();
			_btnRemoveExtension.ID = "_btnRemoveExtension";
			_btnRemoveExtension.Text = CommonPhrases.GetText(LanguageID, CommonPhrases.Entries.RemoveContent);
			_btnRemoveExtension.Click += new EventHandler(_btnRemoveExtension_Click);

			// The range 0 to 2 must match the cases that the PluginSettings getter and
			// OnInitializePluginControl map to heuristics levels.
			_sliderExtensionHeuristicsLevel = new ExSlider();
			_sliderExtensionHeuristicsLevel.ID = "_sliderExtensionHeuristicsLevel";
			_sliderExtensionHeuristicsLevel.Min = 0;
			_sliderExtensionHeuristicsLevel.Max = 2;
			_sliderExtensionHeuristicsLevel.Step = 1;
			_sliderExtensionHeuristicsLevel.Width = Unit.Percentage(100);

			// The three label texts are taken from one multi-entry resource at the positions given
			// here.
			_litExtensionHeuristicLevelOff = new LiteralControl(FenvonixFilterTextResource.GetMultipleEntryText(LanguageID, FenvonixFilterTextResource.Entries._005Heuristics_level)[1]);
			_litExtensionHeuristicLevelNormal = new LiteralControl(FenvonixFilterTextResource.GetMultipleEntryText(LanguageID, FenvonixFilterTextResource.Entries._005Heuristics_level)[0]);
			_litExtensionHeuristicLevelHigh = new LiteralControl(FenvonixFilterTextResource.GetMultipleEntryText(LanguageID, FenvonixFilterTextResource.Entries._005Heuristics_level)[2]);

			// Starts empty on each request and only collects what SetErrorMessage appends during
			// that request.
			_errorMsg = new LiteralControl();
			#endregion

			#region Contents
			// Whitelist phrases.
			_rdbWhitelistContentEnabled = new RadioButton();
			_rdbWhitelistContentEnabled.ID = "_rdbWhitelistContentEnabled";
			_rdbWhitelistContentEnabled.AutoPostBack = true;
			_rdbWhitelistContentEnabled.Text = ContentFilterTextResources.GetText(LanguageID, ContentFilterTextResources.Entries._003Content_Filter_is_Enabled);
			_rdbWhitelistContentEnabled.CheckedChanged += new EventHandler(_rdbWhitelistContentEnabled_CheckedChanged);
			_rdbWhitelistContentEnabled.GroupName = "FilterEnabledGroup";

			_rdbWhitelistContentDisabled = new RadioButton();
			_rdbWhitelistContentDisabled.ID = "_rdbWhitelistContentDisabled";
			_rdbWhitelistContentDisabled.AutoPostBack = true;
			_rdbWhitelistContentDisabled.Text = ContentFilterTextResources.GetText(LanguageID, ContentFilterTextResources.Entries._004Content_Filter_is_Disabled);
			_rdbWhitelistContentDisabled.CheckedChanged += new EventHandler(_rdbWhitelistContentEnabled_CheckedChanged);
			_rdbWhitelistContentDisabled.GroupName = "FilterEnabledGroup";

			_lstWhitelistContent = new SortableListBox();
			_lstWhitelistContent.ID = "_lstWhitelistContent";
			// AutoPostBack makes every selection change post back, so
			// _lstWhitelistContent_SelectedIndexChanged can show the chosen phrase in the editor.
			_lstWhitelistContent.AutoPostBack = true;
			_lstWhitelistContent.SelectedIndexChanged += new EventHandler(_lstWhitelistContent_SelectedIndexChanged);
			_lstWhitelistContent.Width = Unit.Pixel(TEXTBOX_CONTENT_PHRASE_WIDTH_IN_PIXELS);
			_lstWhitelistContent.Height = Unit.Pixel(TEXTBOX_CONTENT_PHRASE_HEIGHT_IN_PIXELS);

			_txtWhitelistContent = new HtmlTextEditor();
			_txtWhitelistContent.ID = "_txtWhitelistContent";
			_txtWhitelistContent.MaxLength = TEXTBOX_CONTENT_PHRASE_MAXLENGTH;
			_txtWhitelistContent.Width = Unit.Pixel(TEXTBOX_CONTENT_PHRASE_WIDTH_IN_PIXELS);
			_txtWhitelistContent.Height = Unit.Pixel(TEXTBOX_CONTENT_PHRASE_HEIGHT_IN_PIXELS);

			// The resource must supply at least five captions, used in order for Add, Remove,
			// Edit, Save and Cancel.
			string[] btns = ContentFilterTextResources.GetMultipleStrings(LanguageID, ContentFilterTextResources.Entries._019Toolbar_phrase_list_items);
			_btnWhitelistAddContent = new ExImageButton();
			_btnWhitelistAddContent.ID = "_btnWhitelistAddContent";
			_btnWhitelistAddContent.Text = btns[0];
			_btnWhitelistAddContent.Click += new EventHandler(_btnWhitelistAddContent_Click);

			_btnWhitelistRemoveContent = new ExImageButton();
			_btnWhitelistRemoveContent.ID = "_btnWhitelistRemoveContent";
			_btnWhitelistRemoveContent.Text = btns[1];
			_btnWhitelistRemoveContent.Click += new EventHandler(_btnWhitelistRemoveContent_Click);

			_btnWhitelistEditContent = new ExImageButton();
			_btnWhitelistEditContent.ID = "_btnWhitelistEditContent";
			_btnWhitelistEditContent.Text = btns[2];
			_btnWhitelistEditContent.Click += new EventHandler(_btnWhitelistEditContent_Click);

			_btnWhitelistSaveContent = new ExImageButton();
			_btnWhitelistSaveContent.ID = "_btnWhitelistSaveContent";
			_btnWhitelistSaveContent.Text = btns[3];
			_btnWhitelistSaveContent.Click += new EventHandler(_btnWhitelistSaveContent_Click);

			_btnWhitelistCancelContentEdit = new ExImageButton();
			_btnWhitelistCancelContentEdit.ID = "_btnWhitelistCancelContentEdit";
			_btnWhitelistCancelContentEdit.Text = btns[4];
			_btnWhitelistCancelContentEdit.Click += new EventHandler(_btnWhitelistCancelContentEdit_Click);

			_chkWhitelistIncludeSubject = new CheckBox();
			_chkWhitelistIncludeSubject.ID = "_chkWhitelistIncludeSubject";
			_chkWhitelistIncludeSubject.Text = ContentFilterTextResources.GetText(LanguageID, ContentFilterTextResources.Entries._020Include_the_subject_of_the_email);

			_chkWhitelistCaseInsensitive = new CheckBox();
			_chkWhitelistCaseInsensitive.ID = "_chkWhitelistCaseInsensitive";
			_chkWhitelistCaseInsensitive.Text = ContentFilterTextResources.GetText(LanguageID, ContentFilterTextResources.Entries._021Case_insensitive_compare);

			// Blacklist phrases.

			_rdbBlacklistContentEnabled = new RadioButton();
			_rdbBlacklistContentEnabled.ID = "_rdbBlacklistContentEnabled";
			_rdbBlacklistContentEnabled.AutoPostBack = true;
			_rdbBlacklistContentEnabled.Text = ContentFilterTextResources.GetText(LanguageID, ContentFilterTextResources.Entries._003Content_Filter_is_Enabled);
			_rdbBlacklistContentEnabled.CheckedChanged += new EventHandler(_rdbBlacklistContentEnabled_CheckedChanged);
			_rdbBlacklistContentEnabled.GroupName = "FilterEnabledGroup";

			_rdbBlacklistContentDisabled = new RadioButton();
			_rdbBlacklistContentDisabled.ID = "_rdbBlacklistContentDisabled";
			_rdbBlacklistContentDisabled.AutoPostBack = true;
			_rdbBlacklistContentDisabled.Text = ContentFilterTextResources.GetText(LanguageID, ContentFilterTextResources.Entries._004Content_Filter_is_Disabled);
			_rdbBlacklistContentDisabled.CheckedChanged += new EventHandler(_rdbBlacklistContentEnabled_CheckedChanged);
			_rdbBlacklistContentDisabled.GroupName = "FilterEnabledGroup";

			_lstBlacklistContent = new SortableListBox();
			_lstBlacklistContent.ID = "_lstBlacklistContent";
			// Same AutoPostBack wiring as the allowed-phrase list box, handled by
			// _lstBlacklistContent_SelectedIndexChanged.
			_lstBlacklistContent.AutoPostBack = true;
			_lstBlacklistContent.SelectedIndexChanged += new EventHandler(_lstBlacklistContent_SelectedIndexChanged);
			_lstBlacklistContent.Width = Unit.Pixel(TEXTBOX_CONTENT_PHRASE_WIDTH_IN_PIXELS);
			_lstBlacklistContent.Height = Unit.Pixel(TEXTBOX_CONTENT_PHRASE_HEIGHT_IN_PIXELS);

			_txtBlacklistContent = new HtmlTextEditor();
			_txtBlacklistContent.ID = "_txtBlacklistContent";
			_txtBlacklistContent.MaxLength = TEXTBOX_CONTENT_PHRASE_MAXLENGTH;
			_txtBlacklistContent.Width = Unit.Pixel(TEXTBOX_CONTENT_PHRASE_WIDTH_IN_PIXELS);
			_txtBlacklistContent.Height = Unit.Pixel(TEXTBOX_CONTENT_PHRASE_HEIGHT_IN_PIXELS);

			// The same five captions are loaded again for the forbidden-phrase toolbar.
			btns = ContentFilterTextResources.GetMultipleStrings(LanguageID, ContentFilterTextResources.Entries._019Toolbar_phrase_list_items);
			_btnBlacklistAddContent = new ExImageButton();
			_btnBlacklistAddContent.ID = "_btnBlacklistAddContent";
			_btnBlacklistAddContent.Text = btns[0];
			_btnBlacklistAddContent.Click += new EventHandler(_btnBlacklistAddContent_Click);

			_btnBlacklistRemoveContent = new ExImageButton();
			_btnBlacklistRemoveContent.ID = "_btnBlacklistRemoveContent";
			_btnBlacklistRemoveContent.Text = btns[1];
			_btnBlacklistRemoveContent.Click += new EventHandler(_btnBlacklistRemoveContent_Click);

			_btnBlacklistEditContent = new ExImageButton();
			_btnBlacklistEditContent.ID = "_btnBlacklistEditContent";
			_btnBlacklistEditContent.Text = btns[2];
			_btnBlacklistEditContent.Click += new EventHandler(_btnBlacklistEditContent_Click);

			_btnBlacklistSaveContent = new ExImageButton();
			_btnBlacklistSaveContent.ID = "_btnBlacklistSaveContent";
			_btnBlacklistSaveContent.Text = btns[3];
			_btnBlacklistSaveContent.Click += new EventHandler(_btnBlacklistSaveContent_Click);

			_btnBlacklistCancelContentEdit = new ExImageButton();
			_btnBlacklistCancelContentEdit.ID = "_btnBlacklistCancelContentEdit";
			_btnBlacklistCancelContentEdit.Text = btns[4];
			_btnBlacklistCancelContentEdit.Click += new EventHandler(_btnBlacklistCancelContentEdit_Click);

			_chkBlacklistIncludeSubject = new CheckBox();
			_chkBlacklistIncludeSubject.ID = "_chkBlacklistIncludeSubject";
			_chkBlacklistIncludeSubject.Text = ContentFilterTextResources.GetText(LanguageID, ContentFilterTextResources.Entries._020Include_the_subject_of_the_email);

			_chkBlacklistCaseInsensitive = new CheckBox();
			_chkBlacklistCaseInsensitive.ID = "_chkBlacklistCaseInsensitive";
			_chkBlacklistCaseInsensitive.Text = ContentFilterTextResources.GetText(LanguageID, ContentFilterTextResources.Entries._021Case_insensitive_compare);
			#endregion

			#region Resource
			_rdbWhitelistAttachmentEnabled = new RadioButton();
			_rdbWhitelistAttachmentEnabled.ID = "_rdbWhitelistAttachmentEnabled";
			// AutoPostBack sends each change to _rdbWhitelistAttachmentEnabled_CheckedChanged,
			// which updates the upload button and the existing entry controls.
			_rdbWhitelistAttachmentEnabled.AutoPostBack = true;
			_rdbWhitelistAttachmentEnabled.Text = ContentFilterTextResources.GetText(LanguageID, ContentFilterTextResources.Entries._003Content_Filter_is_Enabled);
			_rdbWhitelistAttachmentEnabled.CheckedChanged += new EventHandler(_rdbWhitelistAttachmentEnabled_CheckedChanged);
			_rdbWhitelistAttachmentEnabled.GroupName = "FilterEnabledGroup";

			_rdbWhitelistAttachmentDisabled = new RadioButton();
			_rdbWhitelistAttachmentDisabled.ID = "_rdbWhitelistAttachmentDisabled";
			_rdbWhitelistAttachmentDisabled.AutoPostBack = true;
			_rdbWhitelistAttachmentDisabled.Text = ContentFilterTextResources.GetText(LanguageID, ContentFilterTextResources.Entries._004Content_Filter_is_Disabled);
			_rdbWhitelistAttachmentDisabled.CheckedChanged += new EventHandler(_rdbWhitelistAttachmentEnabled_CheckedChanged);
			_rdbWhitelistAttachmentDisabled.GroupName = "FilterEnabledGroup";

			_btnUploadWhitelistResource = new ExImageButton();
			_btnUploadWhitelistResource.ID = "_btnUploadWhitelistResource";
			_btnUploadWhitelistResource.Text = ContentFilterTextResources.GetText(LanguageID, ContentFilterTextResources.Entries._025Upload_new_resource);
			_btnUploadWhitelistResource.Click += new EventHandler(_btnUploadWhitelistResource_Click);

			// Plain container; its children are added per entry by DisplayWhitelistResource.
			_plcWhitelistResourceList = new Control();
			_plcWhitelistResourceList.ID = "_plcWhitelistResourceList";
			#endregion

			#region Phrases
			_plcWhitelistPhrases = new Control();
			_plcWhitelistPhrases.ID = "_plcWhitelistPhrases";

			_plcBlacklistPhrases = new Control();
			_plcBlacklistPhrases.ID = "_plcBlacklistPhrases";
			#endregion

			#region New Modal dialog
			// The dialog reports its result through OnModalDialogClose and then exposes the file
			// content, file name and MIME type that the close handler reads.
			_dlgWhitelistUploadResource = new ModalDialogUploadResource();
			_dlgWhitelistUploadResource.ID = "_dlgWhitelistUploadResource";
			_dlgWhitelistUploadResource.OnModalDialogClose += new ModalDialogResultEventHandler(_dlgWhitelistUploadResource_OnModalDialogClose);

			_dlgWhitelistUploadResource.Title = ContentFilterTextResources.GetText(LanguageID, ContentFilterTextResources.Entries._031Upload_resource);
			#endregion

			_plcWhitelistResources = new Control();
			_plcWhitelistResources.ID = "_plcWhitelistResources";
			_plcBlacklistResources = new Control();
			_plcBlacklistResources.ID = "_plcBlacklistResources";

			_plcAbout = new Control();
			_plcAbout.ID = "_plcAbout";
			// The about panel holds only static text rebuilt here on every request, so its view
			// state is turned off.
			_plcAbout.EnableViewState = false;

			#region Tabs
			// Tab clicks post back to _tabCtrl_Click, which only calls SetVisibleTab.
			_tabCtrl = new TabCtrl();
			_tabCtrl.ID = "_tabCtrl";
			_tabCtrl.Click += new TabCtrl.TabCtrlEventHandler(_tabCtrl_Click);

			// The resource must provide at least four tab captions. The fifth tab uses a common
			// phrase.
			string[] tabTexts = ContentFilterTextResources.GetMultipleStrings(LanguageID, ContentFilterTextResources.Entries._018Toolbar_tablist);

			_tabCtrl.AddTab(tabTexts[0]);
			_tabCtrl.AddTab(tabTexts[1]);
			_tabCtrl.AddTab(tabTexts[2]);
			_tabCtrl.AddTab(tabTexts[3]);
			_tabCtrl.AddTab(CommonPhrases.GetText(LanguageID, CommonPhrases.Entries.About2));
			#endregion

			#region Whitelist Phrases
			// Each panel writes a <tr> that sits inside the outer table assembled at the end of
			// this method. The panels stay in the tree, and SetVisibleTab hides all but one.
			_plcWhitelistPhrases.Controls.Add(new LiteralControl("<tr><td style=\"vertical-align:top;padding-top:15px;\"><table cellspacing=\"0\" cellpadding=\"0\" style=\"width:100%;border-width:0px;\"><tr><td colspan=\"2\">" + ContentFilterTextResources.GetText(LanguageID, ContentFilterTextResources.Entries._017Text_phrase) + "<br/><br/></td></tr><tr><td colspan=\"2\">"));
			_plcWhitelistPhrases.Controls.Add(_rdbWhitelistContentEnabled);
			_plcWhitelistPhrases.Controls.Add(new LiteralControl("<br/>"));
			_plcWhitelistPhrases.Controls.Add(_rdbWhitelistContentDisabled);
			_plcWhitelistPhrases.Controls.Add(new LiteralControl("<br/><br/></td></tr><tr><td style=\"width:50%;\">" + ContentFilterTextResources.GetText(LanguageID, ContentFilterTextResources.Entries._012Phrase_List) + "</td><td style=\"width:50%;\">" + ContentFilterTextResources.GetText(LanguageID, ContentFilterTextResources.Entries._013Phrase_Editor) + "</td></tr><tr><td style=\"width:50%;vertical-align:top;\">"));
			_plcWhitelistPhrases.Controls.Add(_lstWhitelistContent);
			_plcWhitelistPhrases.Controls.Add(new LiteralControl("</td><td style=\"width:50%;vertical-align:top;\">"));
			_plcWhitelistPhrases.Controls.Add(_txtWhitelistContent);
			_plcWhitelistPhrases.Controls.Add(new LiteralControl("</td></tr><tr><td style=\"white-space:nowrap;\">"));
			_plcWhitelistPhrases.Controls.Add(_btnWhitelistAddContent);
			_plcWhitelistPhrases.Controls.Add(new LiteralControl("&nbsp;"));
			_plcWhitelistPhrases.Controls.Add(_btnWhitelistRemoveContent);
			_plcWhitelistPhrases.Controls.Add(new LiteralControl("</td><td style=\"white-space:nowrap;\">"));
			_plcWhitelistPhrases.Controls.Add(_btnWhitelistEditContent);
			_plcWhitelistPhrases.Controls.Add(_btnWhitelistCancelContentEdit);
			_plcWhitelistPhrases.Controls.Add(new LiteralControl("&nbsp;"));
			_plcWhitelistPhrases.Controls.Add(_btnWhitelistSaveContent);

			_plcWhitelistPhrases.Controls.Add(new LiteralControl("</td></tr><tr><td colspan=\"2\"><br/>"));
			_plcWhitelistPhrases.Controls.Add(_chkWhitelistIncludeSubject);
			_plcWhitelistPhrases.Controls.Add(new LiteralControl("<br/>"));
			_plcWhitelistPhrases.Controls.Add(_chkWhitelistCaseInsensitive);
			_plcWhitelistPhrases.Controls.Add(new LiteralControl("</td></tr>"));

			_plcWhitelistPhrases.Controls.Add(new LiteralControl("</table></td></tr>"));
			#endregion
			
			#region Blacklist Phrases
			_plcBlacklistPhrases.Controls.Add(new LiteralControl("<tr><td style=\"vertical-align:top;padding-top:15px;\"><table cellspacing=\"0\" cellpadding=\"0\" style=\"width:100%;border-width:0px;\">"));

			_plcBlacklistPhrases.Controls.Add(new LiteralControl("<tr><td colspan=\"2\">" + ContentFilterTextResources.GetText(LanguageID, ContentFilterTextResources.Entries._016Illegal_text) + "<br/><br/></td></tr><tr><td colspan=\"2\">"));
			_plcBlacklistPhrases.Controls.Add(_rdbBlacklistContentEnabled);
			_plcBlacklistPhrases.Controls.Add(new LiteralControl("<br/>"));
			_plcBlacklistPhrases.Controls.Add(_rdbBlacklistContentDisabled);
			_plcBlacklistPhrases.Controls.Add(new LiteralControl("<br/><br/></td></tr><tr><td style=\"width:50%;\">" + ContentFilterTextResources.GetText(LanguageID, ContentFilterTextResources.Entries._012Phrase_List) + "</td><td style=\"width:50%;\">" + ContentFilterTextResources.GetText(LanguageID, ContentFilterTextResources.Entries._013Phrase_Editor) + "</td></tr><tr><td style=\"width:50%;vertical-align:top;\">"));
			_plcBlacklistPhrases.Controls.Add(_lstBlacklistContent);
			_plcBlacklistPhrases.Controls.Add(new LiteralControl("</td><td style=\"width:50%;vertical-align:top;\">"));
			_plcBlacklistPhrases.Controls.Add(_txtBlacklistContent);
			_plcBlacklistPhrases.Controls.Add(new LiteralControl("</td></tr><tr><td style=\"white-space:nowrap;\">"));
			_plcBlacklistPhrases.Controls.Add(_btnBlacklistAddContent);
			_plcBlacklistPhrases.Controls.Add(new LiteralControl("&nbsp;"));
			_plcBlacklistPhrases.Controls.Add(_btnBlacklistRemoveContent);
			_plcBlacklistPhrases.Controls.Add(new LiteralControl("</td><td style=\"white-space:nowrap;\">"));
			_plcBlacklistPhrases.Controls.Add(_btnBlacklistEditContent);
			_plcBlacklistPhrases.Controls.Add(_btnBlacklistCancelContentEdit);
			_plcBlacklistPhrases.Controls.Add(new LiteralControl("&nbsp;"));
			_plcBlacklistPhrases.Controls.Add(_btnBlacklistSaveContent);

			_plcBlacklistPhrases.Controls.Add(new LiteralControl("</td></tr><tr><td colspan=\"2\"><br/>"));
			_plcBlacklistPhrases.Controls.Add(_chkBlacklistIncludeSubject);
			_plcBlacklistPhrases.Controls.Add(new LiteralControl("<br/>"));
			_plcBlacklistPhrases.Controls.Add(_chkBlacklistCaseInsensitive);
			_plcBlacklistPhrases.Controls.Add(new LiteralControl("</td></tr>"));

			_plcBlacklistPhrases.Controls.Add(new LiteralControl("</table></td></tr>"));
			
			#endregion

			#region Whitelist Resources
			_plcWhitelistResources.Controls.Add(new LiteralControl("<tr><td style=\"vertical-align:top;padding-top:15px;\"><table cellspacing=\"0\" cellpadding=\"0\" style=\"width:100%;border-width:0px;\"><tr><td style=\"width:100%;\">" + ContentFilterTextResources.GetText(LanguageID, ContentFilterTextResources.Entries._024Specific_attachments) + "<br/><br/></td></tr><tr><td>"));
			_plcWhitelistResources.Controls.Add(_rdbWhitelistAttachmentEnabled);
			_plcWhitelistResources.Controls.Add(new LiteralControl("<br/>"));
			_plcWhitelistResources.Controls.Add(_rdbWhitelistAttachmentDisabled);
			_plcWhitelistResources.Controls.Add(new LiteralControl("<br/><br/>"));
			_plcWhitelistResources.Controls.Add(_btnUploadWhitelistResource);
			_plcWhitelistResources.Controls.Add(_dlgWhitelistUploadResource);

			// Entries are listed inside a 350 px high box that scrolls vertically.
			_plcWhitelistResources.Controls.Add(new LiteralControl("<br/><br/></td></tr><tr><td style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\"><img src=\"/img/tdot.gif\" style=\"border-width:0px;height:9px;\"/></td></tr><tr><td style=\"width:100%;\"><div style=\"height:350px;overflow:auto;overflow-x:hidden;-ms-overflow-x:hidden;\">"));
			// Entry controls are recreated on every CreateChildControls with index-based IDs. This
			// means the delete buttons and download links exist again on postback, so their Click
			// events can be raised.
			BuildWhitelistResourceList();
			_plcWhitelistResources.Controls.Add(_plcWhitelistResourceList);
			_plcWhitelistResources.Controls.Add(new LiteralControl("</div></td></tr></table></td></tr>"));
			#endregion

			#region Blacklist resources
			_plcBlacklistResources.Controls.Add(new LiteralControl("<tr><td style=\"vertical-align:top;padding-top:15px;\"><table cellspacing=\"0\" cellpadding=\"0\" style=\"width:100%;border-width:0px;\">"));

			_plcBlacklistResources.Controls.Add(new LiteralControl("<tr><td colspan=\"2\"><b>"));
			_plcBlacklistResources.Controls.Add(new LiteralControl(ContentFilterTextResources.GetText(LanguageID, ContentFilterTextResources.Entries._006Filtering_attachments)));
			_plcBlacklistResources.Controls.Add(new LiteralControl("</b></td></tr><tr><td colspan=\"2\">"));
			_plcBlacklistResources.Controls.Add(_rdbBlacklistAttachmentEnabled);
			_plcBlacklistResources.Controls.Add(new LiteralControl("</td></tr><tr><td colspan=\"2\">"));
			_plcBlacklistResources.Controls.Add(_rdbBlacklistAttachmentDisabled);
			_plcBlacklistResources.Controls.Add(new LiteralControl("</td></tr><tr><td colspan=\"2\">&nbsp;</td></tr><tr><td colspan=\"2\"><b>"));
			_plcBlacklistResources.Controls.Add(new LiteralControl(ContentFilterTextResources.GetText(LanguageID, ContentFilterTextResources.Entries._007Filtering_type)));
			_plcBlacklistResources.Controls.Add(new LiteralControl("</b></td></tr><tr><td>"));
			_plcBlacklistResources.Controls.Add(_rdbExtensionsAllowed);
			_plcBlacklistResources.Controls.Add(new LiteralControl("</td><td>"));
			_plcBlacklistResources.Controls.Add(_chkFilterAttachments);
			_plcBlacklistResources.Controls.Add(new LiteralControl("</td></tr><tr><td>"));
			_plcBlacklistResources.Controls.Add(_rdbExtensionsForbidden);
			_plcBlacklistResources.Controls.Add(new LiteralControl("</td><td>"));
			_plcBlacklistResources.Controls.Add(_chkFilterInline);
			// The heuristics labels sit in a three-column table above the slider, aligned left,
			// center and right to match slider positions 0, 1 and 2.
			_plcBlacklistResources.Controls.Add(new LiteralControl("</td></tr><tr><td colspan=\"2\">&nbsp;</td></tr><tr><td colspan=\"2\">" + FenvonixFilterTextResource.GetText(LanguageID, FenvonixFilterTextResource.Entries._002Heuristics_level) + "<br/>"));
			_plcBlacklistResources.Controls.Add(new LiteralControl("<table cellpadding=\"0\" cellspacing=\"4\" style=\"border-width:0px;width:250px;\">"));
			_plcBlacklistResources.Controls.Add(new LiteralControl("<tr><td style=\"text-align:left;width:33%;\">"));
			_plcBlacklistResources.Controls.Add(_litExtensionHeuristicLevelOff);
			_plcBlacklistResources.Controls.Add(new LiteralControl("</td><td style=\"text-align:center;width:34%;\">"));
			_plcBlacklistResources.Controls.Add(_litExtensionHeuristicLevelNormal);
			_plcBlacklistResources.Controls.Add(new LiteralControl("</td><td style=\"text-align:right;width:33%;\">"));
			_plcBlacklistResources.Controls.Add(_litExtensionHeuristicLevelHigh);
			_plcBlacklistResources.Controls.Add(new LiteralControl("</td></tr><tr><td colspan=\"3\">"));
			_plcBlacklistResources.Controls.Add(_sliderExtensionHeuristicsLevel);
			_plcBlacklistResources.Controls.Add(new LiteralControl("</td></tr></table>"));
			_plcBlacklistResources.Controls.Add(new LiteralControl("</td></tr><tr><td colspan=\"2\">&nbsp;</td></tr><tr><td colspan=\"2\"><b>"));
			_plcBlacklistResources.Controls.Add(new LiteralControl(ContentFilterTextResources.GetText(LanguageID, ContentFilterTextResources.Entries._008Extensions_handled_by_this_filter)));
			// The extension list and its Remove button share a row, and the list sits in a column
			// of COLUMN_WIDTH_IN_PIXELS.
			_plcBlacklistResources.Controls.Add(new LiteralControl("</b></td></tr><tr><td colspan=\"2\"><table cellspacing=\"0\" cellpadding=\"0\" style=\"width:100%;border-width:0px;\"><tr><td style=\"width:" + COLUMN_WIDTH_IN_PIXELS + "px;\">"));
			_plcBlacklistResources.Controls.Add(_lstExtensionsList);
			_plcBlacklistResources.Controls.Add(new LiteralControl("</td><td>"));
			_plcBlacklistResources.Controls.Add(_btnRemoveExtension);
			_plcBlacklistResources.Controls.Add(new LiteralControl("</td></tr></table></td></tr><tr><td colspan=\"2\">&nbsp;</td></tr><tr><td><b>"));
			_plcBlacklistResources.Controls.Add(new LiteralControl(ContentFilterTextResources.GetText(LanguageID, ContentFilterTextResources.Entries._014Add_extension)));
			_plcBlacklistResources.Controls.Add(new LiteralControl("</b></td></tr><tr><td style=\"white-space:nowrap;vertical-align:top;width:" + COLUMN_WIDTH_IN_PIXELS + "px;\">"));
			_plcBlacklistResources.Controls.Add(_txtExtensionName);
			_plcBlacklistResources.Controls.Add(new LiteralControl("</td><td style=\"white-space:nowrap;vertical-align:top;\">"));
			_plcBlacklistResources.Controls.Add(_btnAddExtension);
			_plcBlacklistResources.Controls.Add(new LiteralControl("</td></tr>"));

			_plcBlacklistResources.Controls.Add(new LiteralControl("</table></td></tr>"));

			#endregion

			_plcAbout.Controls.Add(new LiteralControl("<tr><td style=\"vertical-align:top;padding-top:15px;\"><b>" + ContentFilterTextResources.GetText(LanguageID, ContentFilterTextResources.Entries._001Content_Filter) + "</b><br/><br/>" + ContentFilterTextResources.GetText(LanguageID, ContentFilterTextResources.Entries._034Copyright) + "</td></tr>"));
			
			// The outer table holds the error rows and the tab control in its first row, then a
			// separator, then every panel's rows.
			this.Controls.Add(new LiteralControl("<table cellspacing=\"0\" cellpadding=\"0\" style=\"width:100%;border-width:0px;\"><tr><td>"));
			this.Controls.Add(_errorMsg);
			this.Controls.Add(_tabCtrl);
			this.Controls.Add(new LiteralControl("</td></tr><tr><td colspan=\"2\" style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\"><img src=\"/img/tdot.gif\" style=\"border-width:0px;height:9px;\"/></td></tr>"));
			this.Controls.Add(_plcWhitelistPhrases);
			this.Controls.Add(_plcBlacklistPhrases);
			this.Controls.Add(_plcWhitelistResources);
			this.Controls.Add(_plcBlacklistResources);
			this.Controls.Add(_plcAbout);
			this.Controls.Add(new LiteralControl("</table>"));

			base.CreateChildControls();
			
			// Reapplies panel visibility for the index the tab control holds at this point, and
			// reruns the enable handlers.
			SetVisibleTab(_tabCtrl.SelectedIndex);
		}
		#endregion

		#region Event handlers

		#region Whitelist
		/// <summary>
		/// Sets the upload button and every entry's delete button and download link to "resources
		/// enabled and administration allowed".
		/// </summary>
		void _rdbWhitelistAttachmentEnabled_CheckedChanged(object sender, EventArgs e) {
			bool whitelistResourceEnabled = _rdbWhitelistAttachmentEnabled.Checked;
			_btnUploadWhitelistResource.Enabled = whitelistResourceEnabled && AdministrationAllowed;
			// Walks the structure built by DisplayWhitelistResource. Delete buttons are direct
			// children of each entry container, and download links sit one level deeper inside the
			// non-displayable placeholder.
			foreach(Control whitelistResourceEntry in _plcWhitelistResourceList.Controls) {
				foreach(Control ctrl in whitelistResourceEntry.Controls) {
					if(ctrl is ExImageButton) {
						(ctrl as ExImageButton).Enabled = whitelistResourceEnabled && AdministrationAllowed;
					} else {
						foreach(Control ctrlInner in ctrl.Controls) {
							if(ctrlInner is LinkButton) {
								(ctrlInner as LinkButton).Enabled = whitelistResourceEnabled && AdministrationAllowed;
							}
						}
					}
				}
			}
		}
		#endregion

		#region Blacklist
		/// <summary>
		/// Sets the forbidden-phrase controls for the current radio choice and permission. It
		/// always leaves edit mode first.
		/// </summary>
		void _rdbBlacklistContentEnabled_CheckedChanged(object sender, EventArgs e) {
			bool enabled = _rdbBlacklistContentEnabled.Checked;
			// Leaving edit mode replaces any unsaved editor text with the selected phrase. The
			// lines below rely on Edit being visible again.
			_btnBlacklistCancelContentEdit_Click(null, EventArgs.Empty);
			// Since Edit is visible after the cancel, the editor and Save always end up disabled
			// here, while Add and Remove follow enabled && AdministrationAllowed.
			_btnBlacklistEditContent.Enabled = enabled && AdministrationAllowed && BlacklistPhrases.Count > 0;
			_lstBlacklistContent.Enabled = enabled && AdministrationAllowed;
			_txtBlacklistContent.Enabled = enabled && !_btnBlacklistEditContent.Visible && AdministrationAllowed && _btnBlacklistEditContent.Enabled;
			_btnBlacklistAddContent.Enabled = enabled && _btnBlacklistEditContent.Visible && AdministrationAllowed;
			_btnBlacklistRemoveContent.Enabled = enabled && _btnBlacklistEditContent.Visible && AdministrationAllowed;
			_btnBlacklistCancelContentEdit.Enabled = enabled && AdministrationAllowed;
			_btnBlacklistSaveContent.Enabled = enabled && !_btnBlacklistEditContent.Visible && AdministrationAllowed;
			_lstBlacklistContent.Enabled = enabled && AdministrationAllowed;
			_chkBlacklistIncludeSubject.Enabled = enabled && AdministrationAllowed;
			_chkBlacklistCaseInsensitive.Enabled = enabled && AdministrationAllowed;
		}
		#endregion

		#region Whitelist
		/// <summary>
		/// Mirror of the forbidden-phrase handler for the allowed-phrase controls. It also cancels
		/// any open edit first, so the editor and Save end up disabled.
		/// </summary>
		void _rdbWhitelistContentEnabled_CheckedChanged(object sender, EventArgs e) {
			bool enabled = _rdbWhitelistContentEnabled.Checked;
			_btnWhitelistCancelContentEdit_Click(null, EventArgs.Empty);
			_btnWhitelistEditContent.Enabled = enabled && AdministrationAllowed && WhitelistPhrases.Count > 0;
			_txtWhitelistContent.Enabled = enabled && !_btnWhitelistEditContent.Visible && AdministrationAllowed && _btnWhitelistEditContent.Enabled;
			_btnWhitelistAddContent.Enabled = enabled && _btnWhitelistEditContent.Visible && AdministrationAllowed;
			_btnWhitelistRemoveContent.Enabled = enabled && _btnWhitelistEditContent.Visible && AdministrationAllowed;
			_btnWhitelistCancelContentEdit.Enabled = enabled && AdministrationAllowed;
			_btnWhitelistSaveContent.Enabled = enabled && !_btnWhitelistEditContent.Visible && AdministrationAllowed;
			_lstWhitelistContent.Enabled = enabled && AdministrationAllowed;
			_chkWhitelistIncludeSubject.Enabled = enabled && AdministrationAllowed;
			_chkWhitelistCaseInsensitive.Enabled = enabled && AdministrationAllowed;
		}
		#endregion

		#region Resources
		/// <summary>
		/// Looks up the entry by the index carried in the link's CommandArgument, puts it in the
		/// cache under a new GUID for 30 seconds of sliding expiration, and redirects the browser
		/// to the streaming handler with that key.
		/// </summary>
		private void lnkDownloadResource_Click(object sender, EventArgs e) {
			LinkButton lnkDownload = sender as LinkButton;
			int idx;
			if(lnkDownload != null) {
				if(int.TryParse(lnkDownload.CommandArgument, out idx)) {
					List<WhitelistAttachmentContentEntry> wliste = WhitelistAttachmentList;
					// An index that does not parse or is out of range is ignored, and no redirect
					// happens.
					if(wliste.Count > idx) {
						WhitelistAttachmentContentEntry entry = wliste[idx];
						string cacheIdentifier = Guid.NewGuid().ToString("D");
						HttpContext.Current.Cache.Add(cacheIdentifier, entry, null, Cache.NoAbsoluteExpiration, new TimeSpan(0, 0, 30), CacheItemPriority.Normal, null);
						// Response.Redirect with only a URL ends the current response by default,
						// so nothing after this line runs for the request.
						Page.Response.Redirect(DynamicHttpHandlerFactory.BuildHandlerUrl(typeof(ContentFilterAdministrationResourceStreamer)) + "&cid=" + cacheIdentifier);
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Only a "SUCCESS" result is handled. The uploaded bytes, name and MIME type become a new
		/// entry, which is appended unless the list already contains an equal one.
		/// </summary>
		private void _dlgWhitelistUploadResource_OnModalDialogClose(object sender, ModalDialogResultEventArgs e) {
			if(e.Result == "SUCCESS") {
				byte[] byRead = _dlgWhitelistUploadResource.FileContent;
				List<WhitelistAttachmentContentEntry> wliste = WhitelistAttachmentList;
				WhitelistAttachmentContentEntry entry = new WhitelistAttachmentContentEntry();
				entry.AttachmentData = byRead;
				entry.AttachmentFilename = _dlgWhitelistUploadResource.FileName;
				entry.MimeType = _dlgWhitelistUploadResource.MimeType;
				// List.Contains uses the entry type's own equality, so that type decides what
				// counts as already present.
				if(wliste.Contains(entry)) {
					SetErrorMessage(ContentFilterTextResources.GetText(LanguageID, ContentFilterTextResources.Entries._027The_resource_already_exists_in_the_list));
				} else {
					// The list is stored back through the setter so ViewState holds it for the
					// next postback.
					wliste.Add(entry);
					WhitelistAttachmentList = wliste;
					// Only the new row is appended, and its index Count - 1 continues the
					// numbering of the rows already shown.
					DisplayWhitelistResource(entry, wliste.Count - 1);
				}
			}
		}


		/// <summary>
		/// Removes the list entry at the index and rebuilds the rows, so that every row's index
		/// again matches its position in the list.
		/// </summary>
		private void btnDeleteWhitelistResource_Click(object sender, EventArgs e) {
			ExImageButton btnDeleteWhitelistResource = sender as ExImageButton;
			int idx;
			List<WhitelistAttachmentContentEntry> wliste;
			if(btnDeleteWhitelistResource != null) {
				// The index comes from CommandArgument. Non-numeric or out-of-range values leave
				// the list unchanged.
				if(int.TryParse(btnDeleteWhitelistResource.CommandArgument, out idx)) {
					wliste = WhitelistAttachmentList;
					if(wliste.Count > idx) {
						wliste.RemoveAt(idx);
						WhitelistAttachmentList = wliste;
						_plcWhitelistResourceList.Controls.Clear();
						BuildWhitelistResourceList();
					}
				}
			}
		}

		/// <summary>
		/// Passes the panel's language, user group and security type to the dialog, asks it to
		/// initialize, and shows it. The result arrives later in
		/// _dlgWhitelistUploadResource_OnModalDialogClose.
		/// </summary>
		private void _btnUploadWhitelistResource_Click(object sender, EventArgs e) {
			_dlgWhitelistUploadResource.LanguageID = LanguageID;
			_dlgWhitelistUploadResource.UsergroupID = UsergroupID;
			_dlgWhitelistUploadResource.SecurityType = SecurityType;
			_dlgWhitelistUploadResource.InitializeDialog = true;
			_dlgWhitelistUploadResource.Visible = true;
		}
		#endregion

		#region Contents

		#region Blacklist
		/// <summary>
		/// Leaves forbidden-phrase edit mode without saving and puts back the text of a stored
		/// phrase.
		/// </summary>
		void _btnBlacklistCancelContentEdit_Click(object sender, EventArgs e) {
			_btnBlacklistEditContent.Visible = true;
			_btnBlacklistCancelContentEdit.Visible = false;
			_btnBlacklistSaveContent.Enabled = false;
			_btnBlacklistAddContent.Enabled = true;
			_btnBlacklistRemoveContent.Enabled = true;
			_txtBlacklistContent.Enabled = false;
			_lstBlacklistContent.Enabled = true;

			// With a selection, that phrase is shown again. With items but no selection, as after
			// Add, index 0 is selected and shown. With no items, the editor is cleared.
			int selectedIndex = _lstBlacklistContent.SelectedIndex;
			if(selectedIndex != -1) {
				_txtBlacklistContent.Text = BlacklistPhrases[selectedIndex].OriginalString;
			} else if(_lstBlacklistContent.Items.Count > 0) {
				_txtBlacklistContent.Text = BlacklistPhrases[0].OriginalString;
				_lstBlacklistContent.SelectedIndex = 0;
			} else {
				_txtBlacklistContent.Text = string.Empty;
			}
		}
		#endregion

		#region Whitelist
		/// <summary>
		/// Allowed-phrase counterpart of the cancel handler above, with the same rules for
		/// restoring the editor text.
		/// </summary>
		void _btnWhitelistCancelContentEdit_Click(object sender, EventArgs e) {
			_btnWhitelistEditContent.Visible = true;
			_btnWhitelistCancelContentEdit.Visible = false;
			_btnWhitelistSaveContent.Enabled = false;
			_btnWhitelistAddContent.Enabled = true;
			_btnWhitelistRemoveContent.Enabled = true;
			_txtWhitelistContent.Enabled = false;
			_lstWhitelistContent.Enabled = true;

			int selectedIndex = _lstWhitelistContent.SelectedIndex;
			if(selectedIndex != -1) {
				_txtWhitelistContent.Text = WhitelistPhrases[selectedIndex].OriginalString;
			} else if(_lstWhitelistContent.Items.Count > 0) {
				_txtWhitelistContent.Text = WhitelistPhrases[0].OriginalString;
				_lstWhitelistContent.SelectedIndex = 0;
			} else {
				_txtWhitelistContent.Text = string.Empty;
			}
		}
		#endregion

		#region Whitelist
		/// <summary>
		/// Saves the editor text. It overwrites the selected phrase, or appends a new one when
		/// nothing is selected, then redraws the list box and leaves edit mode.
		/// </summary>
		void _btnWhitelistSaveContent_Click(object sender, EventArgs e) {
			List<PhraseContentEntry> list = WhitelistPhrases;
			int selectedIndex = _lstWhitelistContent.SelectedIndex;
			// -1 means Add started the edit, because _btnWhitelistAddContent_Click clears the
			// selection.
			if(selectedIndex == -1) {
				list.Add(new PhraseContentEntry(_txtWhitelistContent.Text));
			} else {
				// An existing entry is changed in place, so only its OriginalString is replaced.
				list[selectedIndex].OriginalString = _txtWhitelistContent.Text;
			}

			// Reassigning writes the list into ViewState again.
			WhitelistPhrases = list;
			
			// The new or edited phrase ends up selected. For example, with 3 phrases an added one
			// is at index 3 and index 3 is selected.
			BuildPhraseList(_lstWhitelistContent, _txtWhitelistContent, _btnWhitelistEditContent, list, selectedIndex == -1 ? list.Count - 1 : selectedIndex);

			_btnWhitelistEditContent.Visible = true;
			_btnWhitelistCancelContentEdit.Visible = false;
			_btnWhitelistSaveContent.Enabled = false;
			_btnWhitelistAddContent.Enabled = true;
			_btnWhitelistRemoveContent.Enabled = true;
			_txtWhitelistContent.Enabled = false;
			_lstWhitelistContent.Enabled = true;
		}
		#endregion

		#region Blacklist
		/// <summary>
		/// Forbidden-phrase counterpart of the save handler: it appends when nothing is selected,
		/// otherwise overwrites the selected phrase, and then selects it.
		/// </summary>
		void _btnBlacklistSaveContent_Click(object sender, EventArgs e) {
			List<PhraseContentEntry> list = BlacklistPhrases;
			int selectedIndex = _lstBlacklistContent.SelectedIndex;
			if(selectedIndex == -1) {
				list.Add(new PhraseContentEntry(_txtBlacklistContent.Text));
			} else {
				list[selectedIndex].OriginalString = _txtBlacklistContent.Text;
			}

			BlacklistPhrases = list;
			
			BuildPhraseList(_lstBlacklistContent, _txtBlacklistContent, _btnBlacklistEditContent, list, selectedIndex == -1 ? list.Count - 1 : selectedIndex);

			_btnBlacklistEditContent.Visible = true;
			_btnBlacklistCancelContentEdit.Visible = false;
			_btnBlacklistSaveContent.Enabled = false;
			_btnBlacklistAddContent.Enabled = true;
			_btnBlacklistRemoveContent.Enabled = true;
			_txtBlacklistContent.Enabled = false;
			_lstBlacklistContent.Enabled = true;
		}
		#endregion

		#region Whitelist
		/// <summary>
		/// Starts edit mode. The editor and Save are enabled, Edit gives way to Cancel, and the
		/// list box, Add and Remove are locked so the selection cannot change while editing.
		/// </summary>
		void _btnWhitelistEditContent_Click(object sender, EventArgs e) {
			_txtWhitelistContent.Enabled = true;
			_btnWhitelistSaveContent.Enabled = true;
			_btnWhitelistEditContent.Visible = false;
			_btnWhitelistCancelContentEdit.Visible = true;
			_btnWhitelistAddContent.Enabled = false;
			_btnWhitelistRemoveContent.Enabled = false;
			_lstWhitelistContent.Enabled = false;

			// Registers a script that focuses the editor once the page is ready. Both edit
			// handlers use the key "ContentFocus".
			ASPNetHelper.RegisterClientScriptBlock(this.Page, "ContentFocus", "jQuery(document).ready(function(){jQuery('#" + _txtWhitelistContent.ClientID + "').focus();});");
		}
		#endregion
		
		#region Blacklist
		/// <summary>
		/// Forbidden-phrase counterpart of _btnWhitelistEditContent_Click.
		/// </summary>
		void _btnBlacklistEditContent_Click(object sender, EventArgs e) {
			_txtBlacklistContent.Enabled = true;
			_btnBlacklistSaveContent.Enabled = true;
			_btnBlacklistEditContent.Visible = false;
			_btnBlacklistCancelContentEdit.Visible = true;
			_btnBlacklistAddContent.Enabled = false;
			_btnBlacklistRemoveContent.Enabled = false;
			_lstBlacklistContent.Enabled = false;

			ASPNetHelper.RegisterClientScriptBlock(this.Page, "ContentFocus", "jQuery(document).ready(function(){jQuery('#" + _txtBlacklistContent.ClientID + "').focus();});");
		}
		#endregion

		#region Blacklist
		void _lstBlacklistContent_SelectedIndexChanged(object sender, EventArgs e) {
			// Depends on the list box and BlacklistPhrases having the same order, so the selected
			// index finds the full phrase.
			_txtBlacklistContent.Text = BlacklistPhrases[_lstBlacklistContent.SelectedIndex].OriginalString;
		}
		#endregion
		
		#region Whitelist
		void _lstWhitelistContent_SelectedIndexChanged(object sender, EventArgs e) {
			// Relies on the same index alignment between the list box and WhitelistPhrases.
			_txtWhitelistContent.Text = WhitelistPhrases[_lstWhitelistContent.SelectedIndex].OriginalString;
		}
		#endregion

		#region Whitelist
		void _btnWhitelistRemoveContent_Click(object sender, EventArgs e) {
			List<PhraseContentEntry> list = WhitelistPhrases;
			// The list is changed in place and then stored back into ViewState.
			RemoveContentFromList(_lstWhitelistContent, _txtWhitelistContent, _btnWhitelistEditContent, list);
			WhitelistPhrases = list;
		}

		/// <summary>
		/// Removes the selected phrase from both the list and the list box, keeping them aligned,
		/// then selects the previous phrase, or the new first one, and shows it. Nothing happens
		/// when nothing is selected.
		/// </summary>
		private static void RemoveContentFromList(SortableListBox listbox, HtmlTextEditor editor, ExImageButton btnEdit, List<PhraseContentEntry> list) {
			int selectedIndex = listbox.SelectedIndex;
			if(selectedIndex != -1) {
				list.RemoveAt(selectedIndex);
				listbox.Items.RemoveAt(selectedIndex);
				if(listbox.Items.Count > 0) {
					// For example, removing index 2 of 4 selects index 1, while removing index 0
					// of 3 keeps index 0, which is now the former second phrase.
					if(selectedIndex != 0) {
						selectedIndex--;
					}
					listbox.SelectedIndex = selectedIndex;
					editor.Text = list[selectedIndex].OriginalString;
				} else {
					// When the last phrase is gone, the selection and the editor are cleared and
					// Edit is disabled.
					listbox.SelectedIndex = -1;
					editor.Text = string.Empty;
					btnEdit.Enabled = false;
				}
			}
		}

		/// <summary>
		/// Clears the selection and the editor, then enters edit mode. The later Save sees index -1
		/// and appends.
		/// </summary>
		void _btnWhitelistAddContent_Click(object sender, EventArgs e) {
			_lstWhitelistContent.SelectedIndex = -1;
			_txtWhitelistContent.Text = string.Empty;
			_btnWhitelistEditContent_Click(null, EventArgs.Empty);
		}
		#endregion

		#region Blacklist
		void _btnBlacklistRemoveContent_Click(object sender, EventArgs e) {
			List<PhraseContentEntry> list = BlacklistPhrases;
			RemoveContentFromList(_lstBlacklistContent, _txtBlacklistContent, _btnBlacklistEditContent, list);
			BlacklistPhrases = list;
		}
		#endregion

		#region Blacklist
		/// <summary>
		/// Same as the allowed-phrase Add: with the selection cleared, a later Save appends the
		/// phrase.
		/// </summary>
		void _btnBlacklistAddContent_Click(object sender, EventArgs e) {
			_lstBlacklistContent.SelectedIndex = -1;
			_txtBlacklistContent.Text = string.Empty;
			_btnBlacklistEditContent_Click(null, EventArgs.Empty);
		}
		#endregion

		#endregion

		#region Attachments
		/// <summary>
		/// Every control on the extension tab except the enable pair itself can be edited only when
		/// blacklist attachments are enabled and administration is allowed.
		/// </summary>
		void _rdbFilterEnabled_CheckedChanged(object sender, EventArgs e) {
			_rdbExtensionsAllowed.Enabled = _rdbBlacklistAttachmentEnabled.Checked && AdministrationAllowed;
			_rdbExtensionsForbidden.Enabled = _rdbBlacklistAttachmentEnabled.Checked && AdministrationAllowed;
			_lstExtensionsList.Enabled = _rdbBlacklistAttachmentEnabled.Checked && AdministrationAllowed;
			_txtExtensionName.Enabled = _rdbBlacklistAttachmentEnabled.Checked && AdministrationAllowed;
			_btnRemoveExtension.Enabled = _rdbBlacklistAttachmentEnabled.Checked && AdministrationAllowed;
			_btnAddExtension.Enabled = _rdbBlacklistAttachmentEnabled.Checked && AdministrationAllowed;
			_chkFilterAttachments.Enabled = _rdbBlacklistAttachmentEnabled.Checked && AdministrationAllowed;
			_chkFilterInline.Enabled = _rdbBlacklistAttachmentEnabled.Checked && AdministrationAllowed;
			_sliderExtensionHeuristicsLevel.Enabled = _rdbBlacklistAttachmentEnabled.Checked && AdministrationAllowed;
		}

		void _tabCtrl_Click(object sender, TabCtrl.TabCtrlEventArgs e) {
			SetVisibleTab(_tabCtrl.SelectedIndex);
		}

		/// <summary>
		/// Selects the tab, shows only its panel, clears any pending extension text and reruns all
		/// four enable handlers.
		/// </summary>
		private void SetVisibleTab(int idx) {
			// Set the selection:
			_tabCtrl.SelectedIndex = idx;

			// Set the visibility:
			_plcWhitelistPhrases.Visible = (idx == ID_TAB_WHITELIST_PHRASES);
			_plcBlacklistPhrases.Visible = (idx == ID_TAB_BLACKLIST_PHRASES);
			_plcWhitelistResources.Visible = (idx == ID_TAB_WHITELIST_RESOURCES);
			_plcBlacklistResources.Visible = (idx == ID_TAB_ATTACHMENTTYPES);
			_plcAbout.Visible = (idx == ID_TAB_ABOUT);

			// Pending text in the new-extension box is dropped whenever a tab is selected.
			_txtExtensionName.Text = string.Empty;

			// The phrase handlers also leave edit mode, so switching tabs discards a phrase edit
			// that was not saved.
			_rdbWhitelistContentEnabled_CheckedChanged(null, EventArgs.Empty);
			_rdbBlacklistContentEnabled_CheckedChanged(null, EventArgs.Empty);
			_rdbWhitelistAttachmentEnabled_CheckedChanged(null, EventArgs.Empty);
			_rdbFilterEnabled_CheckedChanged(null, EventArgs.Empty);
		}

		/// <summary>
		/// Removes every selected extension, since multiple selection is allowed, then sorts the
		/// list again.
		/// </summary>
		void _btnRemoveExtension_Click(object sender, EventArgs e) {
			foreach(ListItem item in new IterationIsolate<ListItem>(_lstExtensionsList.Items)) {
				if(item.Selected) {
					_lstExtensionsList.Items.Remove(item);
				}
			}
			_lstExtensionsList.Sort();
		}

		/// <summary>
		/// Normalizes the typed extension, rejects it if it contains a dot after the first
		/// character or is already listed, and otherwise adds it and sorts the list.
		/// </summary>
		void _btnAddExtension_Click(object sender, EventArgs e) {
			string newExt = _txtExtensionName.Text.Trim().ToLowerInvariant();
			// Returns without a message when the box reports itself empty or the trimmed text is
			// empty.
			if(_txtExtensionName.IsEmpty || newExt.Length == 0) {
				return;
			}

			// A missing leading dot is added, so "PDF " becomes ".pdf" after trimming and
			// lowercasing.
			if(!newExt.StartsWith(".")) {
				newExt = "." + newExt;
			}

			// Any dot after position 0 is rejected. For example, "tar.gz" becomes ".tar.gz", where
			// the last dot is at 4, so the entry is refused and the box is cleared, while ".exe"
			// has its last dot at 0 and passes.
			int count = newExt.LastIndexOf('.');
			if(count > 0) {
				SetErrorMessage(ContentFilterTextResources.GetText(LanguageID, ContentFilterTextResources.Entries._011Illegal_use_of__what_you_can_use_this_for_));
				_txtExtensionName.Text = string.Empty;
				return;
			}

			// ListItem equality compares both text and value. Items added here and in
			// OnInitializePluginControl have text equal to value, so a match means the extension
			// is already listed.
			if(_lstExtensionsList.Items.Contains(new ListItem(newExt))) {
				SetErrorMessage(ContentFilterTextResources.GetText(LanguageID, ContentFilterTextResources.Entries._013The_extension_is_already_listed));
				// Unlike the multi-dot case, the typed text is kept so it can be corrected.
				return;
			}

			_lstExtensionsList.Items.Add(new ListItem(newExt));
			_lstExtensionsList.Sort();
			_txtExtensionName.Text = string.Empty;
		}
		#endregion

		/// <summary>
		/// Appends rather than replaces, so several errors in one request are shown as stacked red
		/// rows.
		/// </summary>
		private void SetErrorMessage(string txt) {
			_errorMsg.Text += "<tr><td><div style=\"color:#ff0000;\">" + txt + "</div></td></tr>";
		}

		/// <summary>
		/// Runs only when the extension tab is shown, because the default button and the clickable
		/// labels are needed only there.
		/// </summary>
		protected override void OnPreRender(EventArgs e) {
			base.OnPreRender(e);
			if(_tabCtrl.SelectedIndex == ID_TAB_ATTACHMENTTYPES) {
				// Pressing Enter in the new-extension box triggers the Add button.
				ASPNetHelper.RegisterDefaultButton(_txtExtensionName, _btnAddExtension);

				// Wraps each label's text in a clickable element whose script moves the slider to
				// 0, 1 or 2, matching the label's position.
				_litExtensionHeuristicLevelOff.Text = "<div style=\"cursor:pointer\" onclick=\"" + _sliderExtensionHeuristicsLevel.GetChangeValueJavaScript(0) + "\">" + _litExtensionHeuristicLevelOff.Text + "</div>";
				_litExtensionHeuristicLevelNormal.Text = "<div style=\"cursor:pointer\" onclick=\"" + _sliderExtensionHeuristicsLevel.GetChangeValueJavaScript(1) + "\">" + _litExtensionHeuristicLevelNormal.Text + "</div>";
				_litExtensionHeuristicLevelHigh.Text = "<div style=\"cursor:pointer\" onclick=\"" + _sliderExtensionHeuristicsLevel.GetChangeValueJavaScript(2) + "\">" + _litExtensionHeuristicLevelHigh.Text + "</div>";
			}
		}
		#endregion
	}
}
