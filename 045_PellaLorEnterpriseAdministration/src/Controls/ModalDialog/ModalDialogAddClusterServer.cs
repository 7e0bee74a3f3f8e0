/*
 * A modal dialog that asks for the network name or IP address of a server to add to a cluster.
 * BuildPage lays out a title, one tab, an address box, an error row and Save/Cancel buttons, with
 * texts looked up by index in TEXT_SECTION. Load empties the box only when the dialog is being
 * initialised. Save checks that a real value was entered and then closes; Cancel closes without
 * checks. Close clears all child controls before handing the result to the base dialog.
 */
#region Using

using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using PellaLor.Enterprise;
using PellaLor.Enterprise.Resources.Text;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Common;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Administration;

#endregion
namespace PellaLor.Enterprise.Administration.Controls.ModalDialog
{
	/// <summary>
	/// ModalDialogAddClusterServer.
	/// </summary>
    public sealed class ModalDialogAddClusterServer : PellaLor.Common.Web.Controls.SecureModalDialog, IEnterpriseTextSection
	{
        #region Private constants

        /// <summary>
        /// This pixel size is applied in the constructor; a caller can still change Width and
        /// Height afterwards.
        /// </summary>
        private const int DEFAULT_WIDTH_IN_PIXELS = 600;
        private const int DEFAULT_HEIGHT_IN_PIXELS = 300;
        private const string TEXT_SECTION = "EnterpriseModalDialogAddClusterServer";

        /// <summary>
        /// Each entry's position is the text index passed with TEXT_SECTION: 0 title, 1 tab, 2
        /// watermark, 3 field label, 4 empty-address error. Reordering them mismatches the lookups.
        /// </summary>
        private static readonly string[] TEXT = new string[]
        {
            "Add Cluster Server",
            "New Cluster Server",
            "Enter network name or IP address of server to add to cluster",
            "Address of server",
            "Please enter the address of the server"
        };

        #endregion

        #region Private variables

        /// <summary>
        /// This literal sits inside the inner table and stays empty until SetErrorMessage fills it
        /// with a whole table row.
        /// </summary>
        private System.Web.UI.LiteralControl _errorMessage;
		private PellaLor.Common.Web.Controls.TabCtrl _tabCtrl;
		private PellaLor.Common.Web.Controls.ExImageButton _btnSaveChanges;
		private PellaLor.Common.Web.Controls.ExImageButton _btnCancel;
		private PellaLor.Common.Web.Controls.ExTextBox _txtIPAddress;

        #endregion

        #region Public constructors

		/// <summary>
		/// ModalDialogAddClusterServer.
		/// </summary>
		public ModalDialogAddClusterServer()
		{
			// Set default properties.
			Width  = Unit.Pixel(DEFAULT_WIDTH_IN_PIXELS);
			Height = Unit.Pixel(DEFAULT_HEIGHT_IN_PIXELS);
		}

		#endregion

		#region Overridden methods

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			// Load is hooked in OnInit, so the handler runs during this control's own Load phase.
			Load += new EventHandler(ModalDialogAddClusterServer_Load);
		}

		private void ModalDialogAddClusterServer_Load(object sender, EventArgs e)
		{
			// The address is reset only when the dialog is being initialised. On ordinary
			// postbacks the typed text is kept so ValidateData can read it.
			if (InitializeDialog)
			{
				EnsureChildControls(); // Ensure to initialize child controls.

				_txtIPAddress.Text = string.Empty;
			}
		}
		#endregion

		#region Builde page

		/// <summary>
		/// BuildPage.
		/// </summary>
		protected override void BuildPage()
        {
            // Title is set before the controls are built because the header literal below writes
            // it out.
            Title = TextResource.GetText(LanguageID, TEXT_SECTION, 0, TEXT[0]);

			 // Create child controls.
			_errorMessage = new System.Web.UI.LiteralControl("");

			_tabCtrl    = new PellaLor.Common.Web.Controls.TabCtrl();
			_tabCtrl.ID = "_tabCtrl";

			_tabCtrl.AddTab(TextResource.GetText(LanguageID, TEXT_SECTION, 1, TEXT[1]));

			_btnSaveChanges         = new PellaLor.Common.Web.Controls.ExImageButton();
			_btnSaveChanges.ID      = "_btnSaveChanges";
			_btnSaveChanges.Text    = CommonPhrases.GetText(LanguageID, CommonPhrases.Save);
			_btnSaveChanges.Click  += new EventHandler(_btnSaveChanges_Click);

			_btnCancel         = new PellaLor.Common.Web.Controls.ExImageButton();
			_btnCancel.ID      = "_btnCancel";
			_btnCancel.Text    = CommonPhrases.GetText(LanguageID, CommonPhrases.Cancel);
			_btnCancel.Click  += new EventHandler(_btnCancel_Click);

			_txtIPAddress = new ExTextBox();
			_txtIPAddress.ID = "_txtIPAddress";
            _txtIPAddress.WaterMarkText = TextResource.GetText(LanguageID, TEXT_SECTION, 2, TEXT[2]);
			_txtIPAddress.Width = new Unit("100%");

			// The button is passed by ID, so _btnSaveChanges.ID must already be set when this call
			// runs.
			PellaLor.Common.Web.Controls.ASPNetHelper.RegisterDefaultButton(_txtIPAddress, _btnSaveChanges.ID);

			// Add controls.
			Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"0\" style=\"border-width:0px;width:100%;\"><tr><td class=\"WorkSpaceHeaderTxt\">"));
			Controls.Add(new LiteralControl(Title));
			Controls.Add(new LiteralControl("</td></tr><tr><td>"));
			Controls.Add(_tabCtrl);
			Controls.Add(new LiteralControl("</td></tr><tr><td height=\"9\" style=\"height:9px;background-image:url('/img/hdot.gif');background-repeat:repeat-x;\"><img height=\"9\" src=\"/img/tdot.gif\" style=\"border-width:0px;\"/></td></tr>"));

			// Address.
			Controls.Add(new LiteralControl("<tr><td>"));
			Controls.Add(new LiteralControl("<table cellpadding=\"4\" cellspacing=\"4\" style=\"border-width:0px;width:100%;\">"));
			// The error row is placed before the address row, so any message appears above the
			// field.
			Controls.Add(_errorMessage);
			Controls.Add(new LiteralControl("<tr><td nowrap>"));
			Controls.Add(new LiteralControl(TextResource.GetText(LanguageID, TEXT_SECTION, 3, TEXT[3]) + ":</td><td width=\"100%\">"));
			Controls.Add(_txtIPAddress);
			Controls.Add(new LiteralControl("</td></tr>"));

			Controls.Add(new LiteralControl("</table></td></tr>"));
			// Save and Cancel go into the base dialog's RightBottomCell, not into the table built
			// here.
			RightBottomCell.Controls.Add(_btnSaveChanges);
			RightBottomCell.Controls.Add(new LiteralControl("&nbsp;"));
			RightBottomCell.Controls.Add(_btnCancel);
			Controls.Add(new LiteralControl("</table>"));
		}

		/// <summary>
		/// The null check covers calls made before BuildPage has created the button. Only Save is
		/// toggled, so Cancel always stays usable.
		/// </summary>
		protected override void SetPageAdministrationState(bool adminAllowed)
		{
			if (_btnSaveChanges != null)
			{
				_btnSaveChanges.Enabled = adminAllowed;
			}
		}

		#endregion

		#region Private methods

		private void SetErrorMessage(Exception ex)
		{
			SetErrorMessage(ex.Message);
		}

		private void SetErrorMessage(string msg)
		{
			// The text is inserted into the markup as given and wrapped as a full two-column row
			// of the inner table.
			_errorMessage.Text = "<tr><td colspan=\"2\"><font color=\"red\">" + msg + "</font></td></tr>";
		}

		private bool ValidateData()
		{
			string ipAddress = _txtIPAddress.Text.Trim();
			
			// Both empty and watermark-equal input are rejected. For example, "   " trims to ""
			// and fails, and so does the watermark sentence itself.
			if (ipAddress.Length == 0 || ipAddress == _txtIPAddress.WaterMarkText)
			{
				SetErrorMessage(TextResource.GetText(LanguageID, TEXT_SECTION, 4, TEXT[4]));
				return false;
			}

			return true;
		}

		/// <summary>
		/// HandleClick: _btnSaveChanges.
		/// </summary>
		private void _btnSaveChanges_Click(object sender, EventArgs e)
		{
			if (ValidateData())
			{
				try
				{
					// An exception thrown while closing is shown in the error row, and the dialog
					// stays open.
					Close();
				}
				catch (Exception ex)
				{
					SetErrorMessage(ex);
				}
			}
		}

		/// <summary>
		/// HandleClick: _btnCancel.
		/// </summary>
		private void _btnCancel_Click(object sender, EventArgs e)
		{
			// Cancel closes without validating, whatever is in the address box.
			Close();
		}
		
		#endregion

		#region Public methods

		/// <summary>
		/// Close the dialog and save the result.
		/// </summary>
		/// <param name="result">Result to save with the dialog state.</param>
		public override void Close(string result)
		{
			Controls.Clear(); // Clear controls in order to reinitialize later. 
			// The controls are already gone when the result is handed to the base dialog.
			base.Close(result);
		}

		#endregion
	}
}
