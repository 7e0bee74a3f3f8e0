/*
 * Shows a page where an unlock code is submitted to the server. If the code is accepted, the page
 * requests a service restart and polls until the solution service is Running and answers an admin
 * connection test, or until two minutes pass. It then clears the enterprise cache and reports the
 * outcome in a modal message box. The click handler reads the text box built in
 * CreateChildControls.
 */
#region Using

using System;
using System.ServiceProcess;
using System.Threading;
using System.Web.UI;
using System.Web.UI.WebControls;

using PellaLor.Common;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Administration;
using PellaLor.Common.Web.Controls.Administration.Client;
using PellaLor.Common.Web.Administration.Client; // (the factory of the interaction)

#endregion

namespace PellaLor.Enterprise.Administration.Controls
{
	/// <summary>
	/// EnterpriseSolutionBlockedUnblockerPluginPageControl.
	/// </summary>
	public sealed class EnterpriseSolutionBlockedUnblockerPluginPageControl : PellaLor.Common.Plugin.v1.Client.Web.Controls.PluginPageControl
	{
		#region Public properties

		public override bool RequiresAuthentication { get { return false; } }
		public override string ModuleDescription { get { return "Unblocks forcefully blocked solutions"; } }
		public override string ModuleFullName { get { return "Blocked solutions unblocker"; } }
		/// <summary>
		/// A new Guid is built on every read, but its value never changes, so comparisons by value
		/// stay stable.
		/// </summary>
		public override Guid ModuleGUID { get { return new Guid("{EB7689BB-3D0B-4F19-95E7-9FA105B8DB71}"); } }

		#endregion

		#region Private variables

		private ExTextBox _txtUnlockCode;
		private ExImageButton _btnUnblock;

		#endregion

		#region Construction
		
		public EnterpriseSolutionBlockedUnblockerPluginPageControl()
		{
		}

		#endregion

		#region Overriden methods

		/// <summary>
		/// Nothing here reacts to the administration status, so the unblock button stays enabled
		/// either way.
		/// </summary>
		protected override void SetControlAdministrationStatusCallback(bool administrationAllowed)
		{
		}

		protected override void InitializePluginPageControl()
		{
		}

		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			_txtUnlockCode = new ExTextBox();
			_txtUnlockCode.ID                = "_txtUnlockCode";
			_txtUnlockCode.WaterMarkText     = "Please enter the unlock code provided by PellaLor";
			_txtUnlockCode.Width             = Unit.Pixel(300);
			_txtUnlockCode.Height            = Unit.Pixel(200);

			_btnUnblock         = new ExImageButton();
			_btnUnblock.ID      = "_btnUnblock";
			_btnUnblock.Text    = "Unblock solution";
			_btnUnblock.Click  += new EventHandler(_btnUnblock_Click);

			// The heading is built from the ModuleFullName and ModuleDescription properties, so
			// editing those also changes the page text.
			Controls.Add(new LiteralControl(ModuleFullName + "<br/><br/>" + ModuleDescription + "<br/><br/>Please enter the unlock code provided by PellaLor:<br/><br/>"));
			Controls.Add(_txtUnlockCode);
			Controls.Add(new LiteralControl("<br/>"));
			Controls.Add(_btnUnblock);
		}

		#endregion

		private void _btnUnblock_Click(object sender, EventArgs e)
		{
			string message;
			// The code is trimmed before it is sent, so stray whitespace around a pasted code is
			// dropped. The returned bool decides which message is shown.
			if ((ServerInteraction.RemotingHandle as IAdminInteraction).UnblockForcefullyBlockedInstallation(_txtUnlockCode.Text.Trim()))
			{
				// The restart is only requested here; the loop below waits for the service to come
				// back before the cache is cleared.
				ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.RestartService();
				bool needsSleep = true;
				// The deadline is kept in UTC, so a local clock change cannot stretch or shorten
				// the two-minute wait.
				DateTime restartDeadline = DateTime.UtcNow.AddMinutes(2);
				try
				{
					do
					{
                        // If reading Status throws (for example, the service is not found), the
                        // outer catch ends the whole wait at once.
                        ServiceControllerStatus windowsStatusEnum = ServiceControllerStatus.Stopped;
                        using (ServiceController serviceController = new ServiceController(WhitelabelConfiguration.SolutionServiceName))
                        {
                            windowsStatusEnum = serviceController.Status;
                        }

						// A Running state alone does not end the wait. The admin connection test
						// must also succeed, and a failed test is swallowed so the loop polls
						// again.
						if (windowsStatusEnum == ServiceControllerStatus.Running)
						{
							try
							{
								ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.TestAdministrationConnection();
								needsSleep = false;
							}
							catch (Exception)
							{
							}
						}
                        if (needsSleep)
                        {
                            // Polling every 500 ms gives at most about 240 checks before the
                            // two-minute deadline.
                            Thread.Sleep(500);
                        }
					}
					while (needsSleep && DateTime.UtcNow < restartDeadline);
				}
				catch (Exception)
				{
				}

				// This runs after success, timeout or an error in the wait alike.
				EnterpriseCacheManager.ClearCache();
				message = "Solution has been unblocked successfully";
			}
			else
			{
				message = "Failed to unblock solution - please verify that the code is valid";
			}

			ModalDialogMessageBox dlgMessageBox = new ModalDialogMessageBox();
			dlgMessageBox.Title = "Result";
			dlgMessageBox.Message = message;
			dlgMessageBox.ButtonType = ModalDialogMessageBox.ButtonTypeEnum.Ok;
			// The box is added during the click event, after the other child controls, so it
			// renders below the button.
			Controls.Add(dlgMessageBox);
		}
	}
}
