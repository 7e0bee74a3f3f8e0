/*
 * Guides the user through capturing a memory dump of a running process and uploading it together
 * with installation details. Three panels share one location and act as pages. The welcome button
 * starts DumpProcesses on a worker thread, which fills _dumpFiles and then switches to the result
 * panel. The send button checks the input and starts SendData on another worker, which zips the
 * details and dumps, uploads the archive in chunks through License.Current and then closes the
 * form. Workers change controls through the Set helpers, which marshal onto the UI thread, and
 * closing the form ends the whole process.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.Tools.IO.Zip;
using ICSharpCode.SharpZipLib.Zip;
using PellaLor.Enterprise.Tools.IO;

namespace PellaLor.Enterprise.SystemDiagnostics
{
	using Environment = System.Environment;

	public class ProcessDumpForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Holds the most recently started worker, dump or send, so the Closing handler can abort
		/// it.
		/// </summary>
		private System.Threading.Thread _workerThread = null;
		private Windows.Controls.XpProgressBar _progressBar;
		private System.Windows.Forms.Button _btnStart;
		private System.Windows.Forms.Label _lblHeader;
		private System.Windows.Forms.CheckBox _chkDumpPellaLor;
		private System.Windows.Forms.Panel _pnlWelcome;
		private System.Windows.Forms.Panel _pnlWorking;
		private System.Windows.Forms.Label _lblProgress;
		private System.Windows.Forms.Panel _pnlResult;
		private Windows.Controls.XpProgressBar _sendProgressBar;
		private System.Windows.Forms.Button _btnSendData;
		private System.Windows.Forms.Label _lblResult;
		private System.Windows.Forms.TextBox _txtEmail;
		private System.Windows.Forms.Label _lblEmail;
		private System.Windows.Forms.CheckBox _chkFilterProblem;
		private System.Windows.Forms.CheckBox _chkShutdownProblem;
		private System.Windows.Forms.TextBox _txtProblemDescription;
		private System.Windows.Forms.Label _lblProblem;
		
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Creates a new ProcessDumpForm instance
		/// </summary>
		public ProcessDumpForm()
		{
			InitializeComponent();

			// All three panels share one location and size. The designer leaves the result panel
			// visible and it was added to Controls first, so hiding it here is what makes the
			// welcome panel the first page.
			_pnlWelcome.Visible = true;
			_pnlWorking.Visible = false;
			_pnlResult.Visible = false;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ProcessDumpForm));
			this._pnlWelcome = new System.Windows.Forms.Panel();
			this._btnStart = new System.Windows.Forms.Button();
			this._lblHeader = new System.Windows.Forms.Label();
			this._chkDumpPellaLor = new System.Windows.Forms.CheckBox();
			this._pnlWorking = new System.Windows.Forms.Panel();
			this._lblProgress = new System.Windows.Forms.Label();
			this._progressBar = new PellaLor.Enterprise.Windows.Controls.XpProgressBar();
			this._pnlResult = new System.Windows.Forms.Panel();
			this._lblProblem = new System.Windows.Forms.Label();
			this._txtProblemDescription = new System.Windows.Forms.TextBox();
			this._chkFilterProblem = new System.Windows.Forms.CheckBox();
			this._lblEmail = new System.Windows.Forms.Label();
			this._txtEmail = new System.Windows.Forms.TextBox();
			this._lblResult = new System.Windows.Forms.Label();
			this._sendProgressBar = new PellaLor.Enterprise.Windows.Controls.XpProgressBar();
			this._btnSendData = new System.Windows.Forms.Button();
			this._chkShutdownProblem = new System.Windows.Forms.CheckBox();
			this._pnlWelcome.SuspendLayout();
			this._pnlWorking.SuspendLayout();
			this._pnlResult.SuspendLayout();
			this.SuspendLayout();
			// 
			// _pnlWelcome
			// 
			this._pnlWelcome.Controls.Add(this._btnStart);
			this._pnlWelcome.Controls.Add(this._lblHeader);
			this._pnlWelcome.Controls.Add(this._chkDumpPellaLor);
			this._pnlWelcome.Location = new System.Drawing.Point(0, 0);
			this._pnlWelcome.Name = "_pnlWelcome";
			this._pnlWelcome.Size = new System.Drawing.Size(552, 368);
			this._pnlWelcome.TabIndex = 3;
			// 
			// _btnStart
			// 
			this._btnStart.Location = new System.Drawing.Point(28, 229);
			this._btnStart.Name = "_btnStart";
			this._btnStart.Size = new System.Drawing.Size(128, 23);
			this._btnStart.TabIndex = 5;
			this._btnStart.Text = "Begin analysis";
			this._btnStart.Click += new System.EventHandler(this._btnStart_Click);
			// 
			// _lblHeader
			// 
			this._lblHeader.Location = new System.Drawing.Point(20, 21);
			this._lblHeader.Name = "_lblHeader";
			this._lblHeader.Size = new System.Drawing.Size(512, 64);
			this._lblHeader.TabIndex = 4;
			this._lblHeader.Text = "PellaLor Process Analysis is a tool for investigation of possible machine depe" +
				"ndent issues, that can have influence on the running of PellaLor Exchange Modu" +
				"le. This tool will create a dump of the PellaLor process\' memory - and send it" +
				" to PellaLor for further investigation.";
			// 
			// _chkDumpPellaLor
			// 
			this._chkDumpPellaLor.Checked = true;
			this._chkDumpPellaLor.CheckState = System.Windows.Forms.CheckState.Checked;
			this._chkDumpPellaLor.Location = new System.Drawing.Point(28, 125);
			this._chkDumpPellaLor.Name = "_chkDumpPellaLor";
			this._chkDumpPellaLor.Size = new System.Drawing.Size(256, 24);
			this._chkDumpPellaLor.TabIndex = 3;
			this._chkDumpPellaLor.Text = "Dump PellaLor process for analysis";
			// 
			// _pnlWorking
			// 
			this._pnlWorking.Controls.Add(this._lblProgress);
			this._pnlWorking.Controls.Add(this._progressBar);
			this._pnlWorking.Location = new System.Drawing.Point(0, 0);
			this._pnlWorking.Name = "_pnlWorking";
			this._pnlWorking.Size = new System.Drawing.Size(552, 368);
			this._pnlWorking.TabIndex = 6;
			this._pnlWorking.Visible = false;
			// 
			// _lblProgress
			// 
			this._lblProgress.Location = new System.Drawing.Point(16, 128);
			this._lblProgress.Name = "_lblProgress";
			this._lblProgress.Size = new System.Drawing.Size(520, 88);
			this._lblProgress.TabIndex = 2;
			// 
			// _progressBar
			// 
			this._progressBar.ColorBackGround = System.Drawing.Color.White;
			this._progressBar.ColorBarBorder = System.Drawing.Color.FromArgb(((System.Byte)(170)), ((System.Byte)(240)), ((System.Byte)(170)));
			this._progressBar.ColorBarCenter = System.Drawing.Color.FromArgb(((System.Byte)(10)), ((System.Byte)(150)), ((System.Byte)(10)));
			this._progressBar.ColorText = System.Drawing.Color.Black;
			this._progressBar.Location = new System.Drawing.Point(8, 80);
			this._progressBar.Name = "_progressBar";
			this._progressBar.Position = 50;
			this._progressBar.PositionMax = 100;
			this._progressBar.PositionMin = 0;
			this._progressBar.Size = new System.Drawing.Size(526, 23);
			this._progressBar.SleepPeriod = 500;
			this._progressBar.TabIndex = 1;
			this._progressBar.Text = "50 %";
			// 
			// _pnlResult
			// 
			this._pnlResult.Controls.Add(this._lblProblem);
			this._pnlResult.Controls.Add(this._txtProblemDescription);
			this._pnlResult.Controls.Add(this._chkFilterProblem);
			this._pnlResult.Controls.Add(this._lblEmail);
			this._pnlResult.Controls.Add(this._txtEmail);
			this._pnlResult.Controls.Add(this._lblResult);
			this._pnlResult.Controls.Add(this._sendProgressBar);
			this._pnlResult.Controls.Add(this._btnSendData);
			this._pnlResult.Controls.Add(this._chkShutdownProblem);
			this._pnlResult.Location = new System.Drawing.Point(0, 0);
			this._pnlResult.Name = "_pnlResult";
			this._pnlResult.Size = new System.Drawing.Size(552, 368);
			this._pnlResult.TabIndex = 3;
			// 
			// _lblProblem
			// 
			this._lblProblem.Location = new System.Drawing.Point(16, 136);
			this._lblProblem.Name = "_lblProblem";
			this._lblProblem.Size = new System.Drawing.Size(128, 23);
			this._lblProblem.TabIndex = 7;
			this._lblProblem.Text = "Description of problem:";
			// 
			// _txtProblemDescription
			// 
			this._txtProblemDescription.Location = new System.Drawing.Point(16, 168);
			this._txtProblemDescription.Multiline = true;
			this._txtProblemDescription.Name = "_txtProblemDescription";
			this._txtProblemDescription.Size = new System.Drawing.Size(520, 64);
			this._txtProblemDescription.TabIndex = 6;
			this._txtProblemDescription.Text = "";
			// 
			// _chkFilterProblem
			// 
			this._chkFilterProblem.Location = new System.Drawing.Point(160, 136);
			this._chkFilterProblem.Name = "_chkFilterProblem";
			this._chkFilterProblem.Size = new System.Drawing.Size(152, 24);
			this._chkFilterProblem.TabIndex = 5;
			this._chkFilterProblem.Text = "PellaLor doesn\'t filter";
			// 
			// _lblEmail
			// 
			this._lblEmail.Location = new System.Drawing.Point(16, 104);
			this._lblEmail.Name = "_lblEmail";
			this._lblEmail.TabIndex = 4;
			this._lblEmail.Text = "Your email address:";
			this._lblEmail.Size = new System.Drawing.Size(110, 23);
			// 
			// _txtEmail
			// 
			this._txtEmail.Location = new System.Drawing.Point(128, 104);
			this._txtEmail.Name = "_txtEmail";
			this._txtEmail.Size = new System.Drawing.Size(408, 20);
			this._txtEmail.TabIndex = 3;
			this._txtEmail.Text = "textBox1";
			// 
			// _lblResult
			// 
			this._lblResult.Location = new System.Drawing.Point(16, 16);
			this._lblResult.Name = "_lblResult";
			this._lblResult.Size = new System.Drawing.Size(520, 72);
			this._lblResult.TabIndex = 2;
			// 
			// _sendProgressBar
			// 
			this._sendProgressBar.ColorBackGround = System.Drawing.Color.White;
			this._sendProgressBar.ColorBarBorder = System.Drawing.Color.FromArgb(((System.Byte)(170)), ((System.Byte)(240)), ((System.Byte)(170)));
			this._sendProgressBar.ColorBarCenter = System.Drawing.Color.FromArgb(((System.Byte)(10)), ((System.Byte)(150)), ((System.Byte)(10)));
			this._sendProgressBar.ColorText = System.Drawing.Color.Black;
			this._sendProgressBar.Location = new System.Drawing.Point(8, 328);
			this._sendProgressBar.Name = "_sendProgressBar";
			this._sendProgressBar.Position = 50;
			this._sendProgressBar.PositionMax = 100;
			this._sendProgressBar.PositionMin = 0;
			this._sendProgressBar.Size = new System.Drawing.Size(526, 23);
			this._sendProgressBar.SleepPeriod = 500;
			this._sendProgressBar.TabIndex = 1;
			this._sendProgressBar.Text = "50 %";
			// 
			// _btnSendData
			// 
			this._btnSendData.Location = new System.Drawing.Point(8, 296);
			this._btnSendData.Name = "_btnSendData";
			this._btnSendData.Size = new System.Drawing.Size(152, 23);
			this._btnSendData.TabIndex = 0;
			this._btnSendData.Text = "Send data to PellaLor";
			this._btnSendData.Click += new System.EventHandler(this._btnSendData_Click);
			// 
			// _chkShutdownProblem
			// 
			this._chkShutdownProblem.Location = new System.Drawing.Point(320, 136);
			this._chkShutdownProblem.Name = "_chkShutdownProblem";
			this._chkShutdownProblem.Size = new System.Drawing.Size(216, 24);
			this._chkShutdownProblem.TabIndex = 5;
			this._chkShutdownProblem.Text = "PellaLor is in stopping state";
			// 
			// ProcessDumpForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(544, 373);
			this.Controls.Add(this._pnlResult);
			this.Controls.Add(this._pnlWorking);
			this.Controls.Add(this._pnlWelcome);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "ProcessDumpForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "PellaLor Process Analysis";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.ProcessDumpForm_Closing);
			this._pnlWelcome.ResumeLayout(false);
			this._pnlWorking.ResumeLayout(false);
			this._pnlResult.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Clears the result page's inputs and the dump list before each run, so a repeated run
		/// starts with no earlier values or paths.
		/// </summary>
		private void _btnStart_Click(object sender, System.EventArgs e) {
			_pnlWelcome.Visible = false;
			_pnlWorking.Visible = true;
			_pnlResult.Visible = false;

			_chkFilterProblem.Checked = false;
			_chkShutdownProblem.Checked = false;
			_txtEmail.Text = "";
			_txtProblemDescription.Text = "";

			_dumpFiles.Clear();

			_progressBar.Position = 0;
	
			// The dump runs off the UI thread so the form keeps painting while the bar moves.
			_workerThread = new Thread(new ThreadStart(DumpProcesses));
			_workerThread.Start();
		}

		/// <summary>
		/// Runs on the worker thread. It finds the process and dumps it into a temp file, and
		/// records that path in _dumpFiles only when the dump succeeds. An empty _dumpFiles
		/// afterwards is what disables every send control on the result page.
		/// </summary>
		private void DumpProcesses() {

			SetProcessText(_lblProgress, "Retrieving PellaLor process details....");
			
			StartProgress(_progressBar, 1000);

			// int.MinValue is the sentinel for "no process found", which is tested after the
			// lookup.
			int pid = int.MinValue;

			try {
				System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName("PellaLor");
				// Only the first process named PellaLor is used. If none is running, the empty
				// array throws here, and the catch reports the error with pid left at the
				// sentinel.
				pid = processes[0].Id;
			} catch (Exception ex) {
				pid = int.MinValue;
				SetProcessText(_lblProgress, "ERROR: Could not retrieve process details." + Environment.NewLine +
					 ex.Message);
			}

			if(pid != int.MinValue) {
				// GetTempFileName creates an empty file, so when the dump fails that file is
				// deleted again.
				string tempFile = Path.GetTempFileName();
				try {
					SetProcessText(_lblProgress, "Dumping process image");
					MiniDump.MiniDumpToFile(tempFile, pid);

					_dumpFiles.Add(tempFile);
				} catch (Exception ex) {
					SetProcessText(_lblProgress, "ERROR: Could not dump process." + Environment.NewLine +
						ex.Message);

					FileUtilities.DeleteFile(tempFile);
				}
			} else {
				_dumpFiles.Clear();
			}
			
			// Stops the self-advancing bar and fills it, whether or not the dump worked.
			SetProgress(_progressBar, _progressBar.PositionMax);

			if(_dumpFiles.Count == 0) {
				SetEnable(_btnSendData, false);
				SetEnable(_chkFilterProblem, false);
				SetEnable(_chkShutdownProblem, false);
				SetEnable(_txtEmail, false);
				SetEnable(_txtProblemDescription, false);

				SetProcessText(_lblResult, 
					"No dumpfiles has been generated. Please ensure that the PellaLor process is running when when the test is running");
			} else {
				SetProcessText(_lblResult, 
					"Data has been successfully gathered. Please supply a short description of" +
					" the problem with PellaLor - and click the \"Send data to PellaLor\"-" +
					"button to send the data to PellaLor for analysis.");

				SetEnable(_btnSendData, true);
				SetEnable(_chkFilterProblem, true);
				SetEnable(_chkShutdownProblem, true);
				SetEnable(_txtEmail, true);
				SetEnable(_txtProblemDescription, true);
			}
			// Keeps the full bar and the last message on screen for a second before the page
			// switches.
			Thread.Sleep(1000);

			// Resets the send bar from its designer value of 50 before the result page appears.
			SetProgress(_sendProgressBar, 0);
			SetVisibility(_pnlWorking, false);
			SetVisibility(_pnlResult, true);
		}

		private delegate void SetProcessTextDelegate(Label lbl, string text);
		/// <summary>
		/// Each Set and Get helper follows the same pattern. Called off the UI thread, it re-runs
		/// itself through Invoke, which blocks until the UI thread has finished, and then returns.
		/// Called on the UI thread, it touches the control directly.
		/// </summary>
		private void SetProcessText(Label lbl, string text) {
			if(InvokeRequired) {
				Invoke(
					new SetProcessTextDelegate(SetProcessText),
					new object[]{ lbl, text }
					);
				return;
			}
			lbl.Text = text;
		}

		private delegate void SetVisibilityDelegate(Control ctrl, bool visible);
		private void SetVisibility(Control ctrl, bool visible) {
			if(InvokeRequired) {
				Invoke(
					new SetVisibilityDelegate(SetVisibility),
					new object[]{ ctrl, visible }
					);
				return;
			}

			ctrl.Visible = visible;
		}

		private delegate void SetEnableDelegate(Control ctrl, bool enabled);
		private void SetEnable(Control ctrl, bool enabled) {
			if(InvokeRequired) {
				Invoke(
					new SetEnableDelegate(SetEnable),
					new object[]{ ctrl, enabled }
					);
				return;
			}

			ctrl.Enabled = enabled;
		}

		private delegate string GetTextDelegate(Control ctrl);
		/// <summary>
		/// The Get helpers pass the value back through Invoke's object result, so SendData can read
		/// the inputs from its worker thread.
		/// </summary>
		private string GetText(Control ctrl) {
			if(InvokeRequired) {
				return (string)Invoke(new GetTextDelegate(GetText), new object[]{ ctrl });
			}
			return ctrl.Text;
		}

		private delegate bool GetCheckedDelegate(CheckBox chk);
		private bool GetChecked(CheckBox chk) {
			if(InvokeRequired) {
				return (bool)Invoke(new GetCheckedDelegate(GetChecked), new object[]{ chk });
			}
			return chk.Checked;
		}

		private delegate void StartProgressDelegate(Windows.Controls.XpProgressBar bar, int sleepPeriod);
		/// <summary>
		/// Moves the bar on by itself from 0 towards 100, one step each sleepPeriod milliseconds. The
		/// bar's timer runs on the thread that created the controls, so the change is invoked there.
		/// </summary>
		private void StartProgress(Windows.Controls.XpProgressBar bar, int sleepPeriod) {
			if(InvokeRequired) {
				Invoke(new StartProgressDelegate(StartProgress), new object[]{ bar, sleepPeriod });
				return;
			}
			bar.SleepPeriod = sleepPeriod;
			bar.StartProgress(0, 100);
		}

		private delegate void SetProgressDelegate(Windows.Controls.XpProgressBar bar, int position);
		/// <summary>
		/// Stops the bar's moving and sets it to position.
		/// </summary>
		private void SetProgress(Windows.Controls.XpProgressBar bar, int position) {
			if(InvokeRequired) {
				Invoke(new SetProgressDelegate(SetProgress), new object[]{ bar, position });
				return;
			}
			bar.StopProgress();
			bar.Position = position;
		}

		/// <summary>
		/// Paths of the temp dump files written by DumpProcesses. SendData and the Closing handler
		/// delete every listed file.
		/// </summary>
		private System.Collections.Specialized.StringCollection
			_dumpFiles = new System.Collections.Specialized.StringCollection();

		/// <summary>
		/// Runs on the UI thread, so it reads the controls directly. An email is required, plus at
		/// least one checked box or a non-blank description. For example, an email with both boxes
		/// unchecked and a description made only of spaces is refused.
		/// </summary>
		private void _btnSendData_Click(object sender, System.EventArgs e) {
			//being sure that the user has supplied all needed info
			if(_txtEmail.Text.Trim().Length == 0) {
				MessageBox.Show(this, "Please supply a contact email address", 
					"Insufficient information", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			if(!_chkFilterProblem.Checked && !_chkShutdownProblem.Checked &&
				_txtProblemDescription.Text.Trim().Length == 0) {
				MessageBox.Show(this, 
					"Please either check one of the checkboxes - or supply a description of the problem",
					"Insufficient information", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			// The inputs are disabled before the worker starts, so they cannot change while
			// SendData reads them.
			_btnSendData.Enabled = false;
			_txtEmail.Enabled = false;
			_txtProblemDescription.Enabled = false;
			_chkFilterProblem.Enabled = false;
			_chkShutdownProblem.Enabled = false;

			_workerThread = new Thread(new ThreadStart(SendData));
			_workerThread.Start();
		}

		/// <summary>
		/// Writes a details text file, zips it with the dumps into miniDumpFile, then uploads the
		/// archive. The same identifier is passed with every chunk and to the cancel call on
		/// failure. The temp files and dumps are deleted whatever the outcome, and the form closes
		/// at the end.
		/// </summary>
		private void SendData() {
			string miniDumpFile = Path.GetTempFileName();
			string dataFile = Path.GetTempFileName();
			string identifier = Guid.NewGuid().ToString("D");

			try {
				//send text info
				StartProgress(_sendProgressBar, 1500);

				using(StreamWriter writer = new StreamWriter(dataFile, false)) {
					writer.WriteLine("Identity: " + Configuration.Identity);
					writer.WriteLine("Framework: " + Configuration.FrameworkVersion);
					writer.WriteLine("SEM version: " + Configuration.SEMVersion);
					writer.WriteLine("Core version: " + Configuration.CoreVersion);
					writer.WriteLine("Windows version: " + Tools.OSInfo.GetOSName());
					writer.WriteLine("Is 64 bit: " + Configuration.Is64Bit);
					writer.WriteLine("Contact email: " + GetText(_txtEmail));
					writer.WriteLine("Filter problem: " + GetChecked(_chkFilterProblem));
					writer.WriteLine("Shutdown problem: " + GetChecked(_chkShutdownProblem));
					writer.WriteLine("Problem description: " + GetText(_txtProblemDescription));
					writer.Flush();
					writer.Close();
				}
			
				//perform compression
				ZipOutputStream zip = new ZipOutputStream(File.Create(miniDumpFile, 4096));
				// AddFile swallows errors, so a file it cannot read is left out of the archive
				// instead of failing the send.
				AddFile(ref zip, dataFile, "installationDetails.txt");

				// Only index 0 gets an entry name. DumpProcesses adds at most one file per run, so
				// the archive holds installationDetails.txt and PellaLor.dmp.
				for(int index = 0, count = _dumpFiles.Count; index != count; ++index) {
					string entryName = null;
					
					switch(index) {
						case 0:
							entryName = "PellaLor.dmp";
							break;
					}
					
					AddFile(ref zip, _dumpFiles[index], entryName);
				}
				zip.Finish();
				zip.Close();
				zip = null;

				//transfer stuff
				StartProgress(_sendProgressBar, 500);
			
				// The archive is uploaded in chunks of up to 2 MB. totalSize counts the bytes
				// still to send, and the chunk that brings it to zero is flagged as the last. For
				// example, a 5 MB archive goes as 2 MB, then 2 MB, then 1 MB with the final flag.
				long totalSize = new FileInfo(miniDumpFile).Length;
				const int bufferSize = 1024*1024*2; //2 mb
				using(FileStream inputStream = new FileStream(miniDumpFile, FileMode.Open, FileAccess.Read)) {
					byte[] buffer1 = new byte[bufferSize];
					byte[] buffer2;
					int count = 0;
					while(totalSize != 0) {
						count = inputStream.Read(buffer1, 0, bufferSize);
						if(count == 0)
							continue;

						// A short read is copied into an array of exactly that size, so the call
						// gets only the bytes read. A full read passes the buffer itself.
						if(bufferSize != count) {
							buffer2 = new byte[count];
							Buffer.BlockCopy(buffer1, 0, buffer2, 0, count);
						} else {
							buffer2 = buffer1;
						}

						totalSize -= count;

						bool res = false;
						res = License.Current.SendMiniDump(identifier, buffer2, totalSize == 0);
						// A false result becomes an exception, so the catch below cancels the
						// transfer under the same identifier.
						if(res != true)
							throw new Exception("Could not send data");
					}
				}
				SetProgress(_sendProgressBar, _sendProgressBar.PositionMax);
				MessageBox.Show(this, "Data successfully transfered." + Environment.NewLine +
					Environment.NewLine + "Thank you very much for the information. PellaLor's" +
					" technicians have received the data and will analyse it as soon as possible." +
					" When the data has been analysed - PellaLor Support will contact you." +
					Environment.NewLine + Environment.NewLine + "The program will now close.", 
					"Success", MessageBoxButtons.OK, 
					MessageBoxIcon.Information
					);
			} catch(Exception) {
				SetProgress(_sendProgressBar, _sendProgressBar.PositionMax);
				License.Current.CancelMiniDumpTransfer(identifier);
				MessageBox.Show(this, "Data failed to be transfered - please run test again", 
					"Error", MessageBoxButtons.OK, 
					MessageBoxIcon.Error
					);
			} finally {
				// Runs after both success and failure, so neither the archive, the details file
				// nor any dump stays in the temp folder.
				FileUtilities.DeleteFile(miniDumpFile);
				FileUtilities.DeleteFile(dataFile);
				foreach(string str in _dumpFiles) {
					FileUtilities.DeleteFile(str);
				}
				SetProgress(_sendProgressBar, _sendProgressBar.Position);
			}

			// Close has to run on the UI thread. This call blocks the worker until it has run, and
			// closing then raises the Closing handler.
			Invoke(new MethodInvoker(Close));
		}

		/// <summary>
		/// Writes the whole file at path as one entry named entryPath, read into a single buffer
		/// sized to the file. Any exception is dropped, which can leave the entry empty or missing.
		/// </summary>
		private void AddFile(ref ZipOutputStream zip, string path, string entryPath) {
			try {
				ZipEntry entry = new ZipEntry(entryPath);
				zip.PutNextEntry(entry);
		
				using(FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read)) {
					byte[] buffer = new byte[stream.Length];
					stream.Read(buffer, 0, buffer.Length);
					zip.Write(buffer, 0, buffer.Length);
					stream.Close();
				}
			} catch(Exception) {	//ignore files that cannot be opened for whatever reason
			}
		}

		/// <summary>
		/// Only a worker whose state is exactly Running is aborted. A worker blocked in Invoke or
		/// Thread.Sleep is in another state and is left alone. The listed dumps are deleted, and
		/// the finally block exits the process with code 0 even if the cleanup throws.
		/// </summary>
		private void ProcessDumpForm_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
			try {
				if(_workerThread != null) {
					if(ThreadState.Running == _workerThread.ThreadState) {
						try {
							_workerThread.Abort();
						} catch(Exception) {
						}
					}
					_workerThread = null;
				}

				foreach(string str in _dumpFiles) {
					FileUtilities.DeleteFile(str);
				}
			} catch(Exception) {
			} finally {
				Environment.Exit(0);
			}
		}
	}
}
