using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using LiteralControl = System.Web.UI.LiteralControl;
using System.Text;
using System.Text.RegularExpressions;

using PellaLor.Common.Web.Controls;
using PellaLor.Common.Resources.Text;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Exchange.UserDirectory;
using PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.Web.Controls.Data;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ExtendedSMTPFilteringService.Web.Controls.ModalDialogs
{
	/// <summary>
	/// This class represents the ExtendedSMTP filtering
	/// modal dialog used to configure a mailbox.
	/// </summary>
    internal sealed class ModalDialogWildcardAddressConfigureMailbox : SecureModalDialog
    {
        /// <summary>
        /// The default dialog width in pixels.
		/// </summary>		
        private const int DEFAULT_WIDTH_IN_PIXELS = 500;

        /// <summary>
        /// The default dialog height in pixels.
		/// </summary>		        
        private const int DEFAULT_HEIGHT_IN_PIXELS = 500;
        
		/// <summary>
		/// The constant that asserts that the <b>save</b> command has been clicked.
		/// </summary>
		internal const string MODALDIALOG_SAVE_WILDCARDADDRESS = "WILDCARDADDRESS_SAVE";		
        
		/// <summary>
		/// The literal username control.
		/// </summary>
		private Literal _litUsername = null;

		/// <summary>
		/// The literal fullname control.
		/// </summary>		
		private Literal _litFullname = null;
		
		/// <summary>
		/// The literal email addresses control.
		/// </summary>		
		private Literal _litEmailAddresses = null;

		/// <summary>
		/// The check box with PellaLor enabled.
		/// </summary>
		private CheckBox _chkPellaLorEnabled = null;
		
		/// <summary>
		/// The check box with VIRUSfighter enabled.
		/// </summary>
		private CheckBox _chkVIRUSfighterEnabled = null;

		/// <summary>
		/// The witlcard addresses control.
		/// </summary>		
        private RepeaterMailboxWildcardAddresses _repWildcardAddresses = null;

        /// <summary>
		/// The text box for entering regular expressions.
		/// </summary>
		private ExTextBox _txtRegularExpression = null;

		/// <summary>
		/// The add button.
		/// </summary>		
		private ExImageButton _btnAdd = null;
		
		/// <summary>
		/// The save button.
		/// </summary>		
		private ExImageButton _btnSave = null;
		
		/// <summary>
		/// The cancel button.
		/// </summary>		
		private ExImageButton _btnCancel = null;
						
		/// <summary>
		/// The modal dialog error message box.
		/// </summary>
		private ModalDialogMessageBox _dlgErrorMessageBox = null;

        /// <summary>
        /// The button for adding the regex [a-z].
        /// </summary>
        private ExImageButton _btnAddAlphaCharRegex;

        /// <summary>
        /// The button for adding the regex [0-9].
        /// </summary>
        private ExImageButton _btnAddNumberRegex;

        /// <summary>
        /// The button for adding the regex [0-9a-z._-].
        /// </summary>
        private ExImageButton _btnAddAnyCharRegex;

        /// <summary>
        /// The ExtendedSMTPFiltering administration dialog.
        /// </summary>
        private readonly ExtendedSMTPFilteringAdministration _parent;

		/// <summary>
		/// Constructs a new instance of this dialog.
		/// </summary>
		/// <param name="parent">The ExtendedSMTP filtering administration dialog.</param>
		internal ModalDialogWildcardAddressConfigureMailbox(ExtendedSMTPFilteringAdministration parent)
		{
			_parent = parent;

			// Assigning width and height
			this.Width = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
			this.Height = Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
		}

		#region Properties

		/// <summary>
		/// Gets and sets the wildcard address info.
		/// </summary>
		internal ExtendedSMTPFilteringWildcardAddressInfo WildcardAddressInfo
		{
			get
			{
                // The as-cast returns null when nothing has been stored yet, and every handler
                // below dereferences this value. The caller therefore has to set it before the
                // dialog initializes.
                return ViewState["WildcardAddressInfo"] as ExtendedSMTPFilteringWildcardAddressInfo;
			}
			set
			{
				// Values stored in ViewState travel with the page, so the info object must be
				// serializable by the ViewState formatter.
				ViewState["WildcardAddressInfo"] = value;
			}
		}

		#endregion

		#region Create child controls method

		/// <summary>
        /// Creates the child controls.
        /// </summary>
        protected override void CreateChildControls()
		{
			// The header markup built in BuildPage embeds this.Title, so the localized title is
			// assigned here before the base class builds the children.
			this.Title = ExtendedSMTPFilteringTextResource.GetText(base.LanguageID, ExtendedSMTPFilteringTextResource.ESpamAdminMailboxConfigTitel);

			// Include the call to base class
			base.CreateChildControls();

			// Child controls created
			base.ChildControlsCreated = true;
		}

		#endregion

		#region Build page method

		/// <summary>
		/// Builds the mailbox configuration dialog page.
		/// </summary>
		protected override void BuildPage()
		{
			// Literal username control
			_litUsername = new Literal();
			_litUsername.ID = "_litUsername";

			// Literal fullname control
			_litFullname = new Literal();
			_litFullname.ID = "_litFullname";
						
			// Literal email addresses control
			_litEmailAddresses = new Literal();
			_litEmailAddresses.ID = "_litEmailAddresses";

			// Witlcard addresses control
            _repWildcardAddresses = new RepeaterMailboxWildcardAddresses();
			_repWildcardAddresses.ID = "_repWildcardAddresses";
			_repWildcardAddresses.Language = base.LanguageID;
            // The delete event is wired each time the page is built, so deletes raised by the
            // repeater on a postback reach this dialog.
            _repWildcardAddresses.DeleteWildcardAddress += new RepeaterMailboxWildcardAddresses.DeleteWildcardAddressDelegate(_repWildcardAddresses_DeleteWildcardAddress);

			// Check box with PellaLor enabled
			_chkPellaLorEnabled = new CheckBox();
			_chkPellaLorEnabled.ID = "_chkPellaLorEnabled";
			_chkPellaLorEnabled.Enabled = false;

			// Check box with VIRUSfighter enabled
			_chkVIRUSfighterEnabled = new CheckBox();
			_chkVIRUSfighterEnabled.ID = "_chkVIRUSfighterEnabled";
			_chkVIRUSfighterEnabled.Enabled = false;

			////////////////////////////
			// Modal dialog user interface
			////////////////////////////
			
			// Text box for wildcard address
			_txtRegularExpression = new ExTextBox();
			_txtRegularExpression.ID = "_txtRegularExpression";
			_txtRegularExpression.WaterMarkText = ExtendedSMTPFilteringTextResource.GetText(base.LanguageID, ExtendedSMTPFilteringTextResource.EAdminChooseUserWildcardAddressText);
			// The width leaves room for the add button on the same row within the 500 pixel
			// dialog.
			_txtRegularExpression.Width = Unit.Pixel(300);

			// Button add
			_btnAdd = new ExImageButton();
			_btnAdd.ID = "_btnAdd";
			_btnAdd.Text = CommonPhrases.GetText(base.LanguageID, CommonPhrases.ADD);
			_btnAdd.ImageAlign = ImageAlign.Bottom;
			_btnAdd.Click += new EventHandler(_btnAdd_Click);

            // Button add a-z regex
            _btnAddAlphaCharRegex = new ExImageButton();
            _btnAddAlphaCharRegex.ID = "_btnAddAlphaCharRegex";
            _btnAddAlphaCharRegex.Text = string.Format(ExtendedSMTPFilteringTextResource.GetText(base.LanguageID,
                ExtendedSMTPFilteringTextResource.EAdminChooseUserRegexAddRegexChar), "A-Z");
            _btnAddAlphaCharRegex.Click += new EventHandler(_btnAddRegexChar_Click);

            // Button add 0-9 regex
            _btnAddNumberRegex = new ExImageButton();
            _btnAddNumberRegex.ID = "_btnAddNumberRegex";
            _btnAddNumberRegex.Text = string.Format(ExtendedSMTPFilteringTextResource.GetText(base.LanguageID,
                ExtendedSMTPFilteringTextResource.EAdminChooseUserRegexAddRegexChar), "0-9");
            _btnAddNumberRegex.Click += new EventHandler(_btnAddRegexChar_Click);

            // Button add 0-9a-z._- regex
            _btnAddAnyCharRegex = new ExImageButton();
            _btnAddAnyCharRegex.ID = "_btnAddAnyCharRegex";
            _btnAddAnyCharRegex.Text = ExtendedSMTPFilteringTextResource.GetText(base.LanguageID, ExtendedSMTPFilteringTextResource.EAdminChooseUserRegexAddAnyRegexChar);
            _btnAddAnyCharRegex.Click += new EventHandler(_btnAddRegexChar_Click);

			////////////////////////////
			// Save cancel button
			////////////////////////////

			// Button save
			_btnSave = new ExImageButton();
			_btnSave.ID = "_btnSave";
			_btnSave.Text = CommonPhrases.GetText(base.LanguageID, CommonPhrases.SAVE);
			_btnSave.Click += new EventHandler(_btnSave_Click);

			// Button cancel
			_btnCancel = new ExImageButton();
			_btnCancel.ID = "_btnCancel";
			_btnCancel.Text = CommonPhrases.GetText(base.LanguageID, CommonPhrases.CANCEL);
			_btnCancel.Click += new EventHandler(_btnCancel_Click);
			
			////////////////////////////
			// Dialog error message box
			////////////////////////////

			// Message box for error messages
			_dlgErrorMessageBox = new ModalDialogMessageBox();
			_dlgErrorMessageBox.LanguageID = base.LanguageID;
			_dlgErrorMessageBox.ButtonType = ModalDialogMessageBox.ButtonTypeEnum.Ok;
			_dlgErrorMessageBox.MessageBoxType = ModalDialogMessageBox.MessageBoxTypeEnum.Error;
			_dlgErrorMessageBox.Visible = false;

			////////////////////////////
			// Adding controls
			////////////////////////////

			this.Controls.Add(@"<table cellpadding=""0"" cellspacing=""0"" style=""border-width:0px;width:100%;""><tr><td class=""WorkSpaceHeaderTxt"" style=""padding:0px 4px;"">" + this.Title + @"</td></tr><tr><td height=""9"" style=""height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;""><img height=""9"" src=""/img/tdot.gif"" style=""border-width:0px;""/></td></tr><tr><td><table cellpadding=""4"" cellspacing=""4"" style=""border-width:0px;width:100%;""><tr><td>" + CommonPhrases.GetText(base.LanguageID, CommonPhrases.USERNAME) + ":</td><td>");
			this.Controls.Add(_litUsername);
			this.Controls.Add(@"</td></tr><tr><td>" + CommonPhrases.GetText(base.LanguageID, CommonPhrases.FULLNAME) + ":</td><td>");
			this.Controls.Add(_litFullname);
			this.Controls.Add(@"</td></tr><tr><td>" + DataGridMailboxesTextResources.GetText(base.LanguageID, DataGridMailboxesTextResources.DataGridEmailAddresses) + ":</td><td>");
			this.Controls.Add(_litEmailAddresses);
			// Index 1 of the multiple-entry text provides the label for the wildcard address list.
			this.Controls.Add(@"</td></tr><tr><td valign=""top"">" + ExtendedSMTPFilteringTextResource.GetMultipleEntryText(base.LanguageID, ExtendedSMTPFilteringTextResource.ESpamAdminMultipleMailboxConfigTitel)[1] + ":</td><td>");
            this.Controls.Add(_repWildcardAddresses);
			this.Controls.Add(@"</td></tr><tr><td colspan=""2""><br/><br/>");
			this.Controls.Add(_txtRegularExpression);
			this.Controls.Add("&nbsp;");
			this.Controls.Add(_btnAdd);
            this.Controls.Add("</td></tr><tr><td colspan=\"2\">");
            this.Controls.Add("&nbsp;");
            this.Controls.Add(_btnAddAlphaCharRegex);
            this.Controls.Add("<br/>&nbsp;");
            this.Controls.Add(_btnAddNumberRegex);
            this.Controls.Add("<br/>&nbsp;");
            this.Controls.Add(_btnAddAnyCharRegex);
            this.Controls.Add("</tr></td></table></td></tr>");

			// The save and cancel buttons go in the dialog's bottom cell rather than in the body
			// table.
			this.RightBottomCell.Controls.Add(_btnSave);
			this.RightBottomCell.Controls.Add(new LiteralControl("&nbsp;"));
			this.RightBottomCell.Controls.Add(_btnCancel);
			
			this.Controls.Add("</table>");
			// The error box is added last, after the body markup.
			this.Controls.Add(_dlgErrorMessageBox);
		}

        /// <summary>
        /// Called when one of the buttons to
        /// insert a regex character are clicked.
        /// </summary>
        /// <param name="sender">Sender control.</param>
        /// <param name="e">Event arguments.</param>
        void _btnAddRegexChar_Click(object sender, EventArgs e)
        {
            // Only the three helper buttons share this handler. Any other sender leaves the text
            // box untouched.
            string regexToInsert = null;
            // The inserted classes are lowercase to match the lowercasing applied when the pattern
            // is added. Bracket contents themselves are never lowercased.
            if (sender == _btnAddAlphaCharRegex) regexToInsert = "[a-z]";
            else if (sender == _btnAddNumberRegex) regexToInsert = "[0-9]";
            else if (sender == _btnAddAnyCharRegex) regexToInsert = "[0-9a-z._-]";

            if (regexToInsert != null)
            {
                // An empty box is replaced rather than appended to, so no leftover content comes
                // before the inserted class.
                if (_txtRegularExpression.IsEmpty)
                {
                    _txtRegularExpression.Text = regexToInsert;
                }
                else
                {
                    _txtRegularExpression.Text += regexToInsert;
                }
            }
        }

        /// <summary>
        /// Lowercases all characters in an address, except those inside [] brackets.
        /// </summary>
        /// <param name="wildcardAddress">Address</param>
        /// <returns>Address where characters outside brackets are lowercased.</returns>
        private static string LowerCaseWildcardAddress(string wildcardAddress)
        {
            // Characters inside square brackets keep their case and all others are lowercased
            // invariantly. For example "Foo[A-Z]Bar" becomes "foo[A-Z]bar". A '[' inside a bracket
            // is copied unchanged and does not open a new level. An unclosed '[' leaves the rest
            // of the string as typed. An empty string returns an empty string. The output always
            // has the same length as the input.
            int length = wildcardAddress.Length;
            StringBuilder sb = new StringBuilder(length);
            bool insideBracket = false;
            for (int i = 0; i != length; ++i)
            {
                char c = wildcardAddress[i];
                // The closing ']' is appended after the state is reset, so the bracket characters
                // themselves are always copied unchanged.
                if (insideBracket)
                {
                    if (c == ']')
                    {
                        insideBracket = false;
                    }
                    sb.Append(c);
                }
                else if (!insideBracket && c == '[')
                {
                    insideBracket = true;
                    sb.Append(c);
                }
                else
                {
                    // ToLowerInvariant keeps the result independent of the server's current
                    // culture.
                    sb.Append(Char.ToLowerInvariant(c));
                }
            }
            return sb.ToString();
        }

		/// <summary>
		/// Called when clicking the add wildcard address button.
		/// </summary>		
		/// <param name="sender">Sender control.</param>
		/// <param name="e">Event arguments.</param>
		void _btnAdd_Click(object sender, EventArgs e)
		{
            if (!_txtRegularExpression.IsEmpty)
			{
                // Trim runs before lowercasing, so surrounding spaces never end up in the stored
                // pattern or change the parse check.
                string wildcardAddress = LowerCaseWildcardAddress(_txtRegularExpression.Text.Trim());

				// Get wildcard addresses info from view state
                ExtendedSMTPFilteringWildcardAddressInfo wildcardInfo = WildcardAddressInfo;

				// Validate the wildcard address
                if (ValidateWildcardAddress(wildcardAddress, wildcardInfo))
				{
					// Add the wildcard address to viewstate
                    wildcardInfo.WildcardEmailAddresses.Add(wildcardAddress);

					// Store the wildcard addresses in viewstate
                    WildcardAddressInfo = wildcardInfo;

					// Get the witlcard is and bind them
                    _repWildcardAddresses.DataSource = wildcardInfo.WildcardEmailAddresses;
					// The repeater is rebound right away so the new entry shows in the same
					// response.
					_repWildcardAddresses.DataBind();

					// Empty the wildcard address text box
					_txtRegularExpression.Text = string.Empty;
					// Returning here keeps the error box hidden after a successful add.
					return;
				}
			}
			
			// Show the error message
			_dlgErrorMessageBox.Message = ExtendedSMTPFilteringTextResource.GetText(base.LanguageID, ExtendedSMTPFilteringTextResource.ESpamAdminInvalidWildcardAddress);
			// InitializeDialog is set together with Visible so the message box gets set up when it
			// is shown.
			_dlgErrorMessageBox.Visible = true;
			_dlgErrorMessageBox.InitializeDialog = true;
		}

		/// <summary>
		/// Called when a wildcard address has been deleted from the repeater.
		/// </summary>
		/// <param name="wildcardAddress">The wildcard address to be deleted.</param>
		void _repWildcardAddresses_DeleteWildcardAddress(string wildcardAddress)
		{
			// Get wildcard addresses info from view state
            ExtendedSMTPFilteringWildcardAddressInfo wildcardInfo = WildcardAddressInfo;

			// Delete the wildcard and rebind the repeater
			wildcardInfo.WildcardEmailAddresses.Remove(wildcardAddress);

			// Store the wildcard addresses info
            WildcardAddressInfo = wildcardInfo;
            // The repeater is rebound after the ViewState write, so the displayed list and the
            // stored list stay in step.
            _repWildcardAddresses.DataSource = wildcardInfo.WildcardEmailAddresses;
			_repWildcardAddresses.DataBind();
		}

		/// <summary>
		/// Called when clicking the cancel button.
		/// </summary>
		/// <param name="sender">Sender control.</param>
		/// <param name="e">Event arguments.</param>
		void _btnCancel_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Called when clicking the save button.
		/// </summary>
		/// <param name="sender">Sender control.</param>
		/// <param name="e">Event arguments.</param>
		void _btnSave_Click(object sender, EventArgs e)
		{
            // A mailbox with no wildcard addresses cannot be saved. It gets the same
            // invalid-address message as a failed add.
            if (WildcardAddressInfo.WildcardEmailAddresses.Count == 0)
			{
				_dlgErrorMessageBox.Message = ExtendedSMTPFilteringTextResource.GetText(base.LanguageID, ExtendedSMTPFilteringTextResource.ESpamAdminInvalidWildcardAddress);
				_dlgErrorMessageBox.Visible = true;
				_dlgErrorMessageBox.InitializeDialog = true;
            }
            else
            {
                // Closing with this command lets the parent dialog tell a save apart from a plain
                // Close by cancel.
                this.Close(MODALDIALOG_SAVE_WILDCARDADDRESS);
            }
		}

		/// <summary>
		/// Validates the wildcard address.
		/// </summary>
		/// <param name="wildcardAddress">The wildcard address to validate.</param>
		/// <returns><b>True</b> if the wildcard address is valid: otherwise <b>False</b>.</returns>
		private bool ValidateWildcardAddress(string wildcardAddress, ExtendedSMTPFilteringWildcardAddressInfo wildcardInfo)
		{
            if (wildcardInfo.WildcardEmailAddresses.Contains(wildcardAddress))
			{
				return false;
			}

            foreach (ExtendedSMTPFilteringWildcardAddressInfo info in _parent.WildcardAddresses)
			{
                // Entries belonging to the same mailbox (equal UniqueUserID) are skipped, so the
                // dialog never rejects a mailbox against its own stored entry.
                if (info.UniqueUserID != wildcardInfo.UniqueUserID && info.WildcardEmailAddresses.Contains(wildcardAddress))
				{
					return false;
				}
			}

			// The parse check runs only after the loop above finds no other user's entry that
			// already lists this address.
			try
			{
                // The call only needs to get the pattern parsed. An invalid pattern makes the
                // Regex constructor throw an ArgumentException, which the catch below turns into
                // false. The pattern is matched against an empty string, so any pattern that
                // parses passes this step whatever it would match.
                return (Regex.Match(string.Empty, wildcardAddress, RegexOptions.CultureInvariant) != null);
			}
			catch
			{
				return false; // Invalid regular expression
			}
		}

        /// <summary>
        /// Called when initializing the dialog.
        /// </summary>
        protected override void OnInitializeDialog()
		{
            // Get wildcard addresses info from view state
            ExtendedSMTPFilteringWildcardAddressInfo wildcardInfo = WildcardAddressInfo;

			// Get the exchange user
            IExchangeUser exchangeUser = PellaLor.Enterprise.Administration.Controls.
                EnterpriseCacheManager.GetUserList(true).GetUser((wildcardInfo.UniqueUserID)) as IExchangeUser;

            // If the user is not found in the cached user list, the dialog closes instead of
            // showing empty fields.
            if (exchangeUser != null)
			{
				// Set the user information
				_litUsername.Text = exchangeUser.Username;
				_litFullname.Text = exchangeUser.Name;
				// The repeater is bound only when the user exists, so a closed dialog never binds
				// data.
				_litEmailAddresses.Text = PellaLor.Enterprise.Administration.Controls.Data.DataGridMailboxesBase.CTemplateMailboxAddresses.FormatEmailAddresses(exchangeUser);
				
				// Get the witlcard is and bind them
                _repWildcardAddresses.DataSource = wildcardInfo.WildcardEmailAddresses;
				_repWildcardAddresses.DataBind();
			}
			else
			{
				this.Close();
			}
		}

		#endregion		
	}
}
