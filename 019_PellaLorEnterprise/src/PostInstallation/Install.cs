/*
 * Runs the last page of a setup wizard: a WinForms control that shows a progress bar, and when
 * DoWork is called it runs the install steps on a background thread. DoInstall stops and
 * unregisters the service and resets COM+. It then sets up the service account, registers COM+
 * again and sets its identity, reinstalls the service, sets up the administration web and starts
 * the service. If asked to, it also stores the account details once an admin connection exists.
 * The worker thread reports progress through PerformProgressStep, which uses Invoke to move each
 * update onto the UI thread. Account username, password and domain are read from SharedData, and
 * only a cancelled connection retry makes the result passed to the finished delegate false.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using PellaLor.Enterprise.MailServer;
using PellaLor.Enterprise.Tools.IIS;
using PellaLor.Enterprise.Tools.IO;
using PellaLor.Enterprise.Tools.Service;
using PellaLor.Enterprise.Windows.Controls;

namespace PellaLor.Enterprise.PostInstallation
{
    /// <summary>
    /// Configure page_install
    /// </summary>
    public class Install : BaseControl
  {
    #region TEXT
    /// <summary>
    /// Resource key used by every GetTextResource call here, together with a numeric index and an
    /// English fallback text.
    /// </summary>
    private const string TEXT_RESOURCE = "SEM-PI-Installing";
    #endregion TEXT

    /// <summary>
    /// Never assigned in InitializeComponent, so it stays null and Dispose skips it.
    /// </summary>
    private System.ComponentModel.Container components = null;
    private PellaLor.Enterprise.Windows.Controls.XpProgressBar _progressBar;
    private Label _lblHeader1;
    private Label _lblHeader2;
    private Label _lblAction;
    /// <summary>
    /// The two wizard callbacks are kept in fields because the worker thread's entry point,
    /// DoInstall, takes no arguments.
    /// </summary>
    private BeginWorkDelegate _beginDelegate;
    private FinishedWorkDelegate _endDelegate;
    /// <summary>
    /// Read by DoInstall to decide whether to connect and store the account info; set it before
    /// DoWork.
    /// </summary>
    private bool _configureUserAccount;
    /// <summary>
    /// The signatures match the two PerformProgressStep overloads so each overload can pass itself
    /// to Invoke.
    /// </summary>
    private delegate void ProgressRangeHandler(int fromPos, int toPos, string message);
    private delegate void ProgressStepHandler(int step, string message);
		/// <summary>
		/// Initializes a new instance of Install.
		/// </summary>
		/// <param name="sharedData"></param>
    public Install(ref StringDictionary sharedData) : base(ref sharedData)
    {
      // This call is required by the Windows.Forms Designer.
      InitializeComponent();
      // Customize control here
      #region Name 
      Name = Name = TextResourceHelper.GetTextResource(TEXT_RESOURCE, 13, "Install"); 
      #endregion Name
      
      #region Pages
      // The tab and its single sub page share the localized page name; index 0 selects them.
      AddTab( Name );
      AddSubPage( Name, TextResourceHelper.GetTextResource(TEXT_RESOURCE, 10, "Ready to complete installation.") );
      SetSelected( 0 );
      SetSubPage( 0 );
      #endregion Pages
      this.HeaderLabel = this.Name;
      
      #region Repositions
      // Without tabs the area the tab strip would use is freed by moving every child control up 30
      // pixels, e.g. _progressBar from y=184 to y=154.
      if( !UseTabs )
      {
        foreach(Control c in Controls)
        {
          Point location = c.Location;
          location.Y -= 30;
          c.Location = location;
        }
      }
      #endregion Repositions
      
      #region Init focus
      FocusControl = null;
      #endregion Init focus
      // These replace the designer's English texts with localized ones; index 10 is also the sub
      // page title.
      _lblHeader1.Text = TextResourceHelper.GetTextResource(TEXT_RESOURCE, 10, "Ready to complete installation.");
      _lblHeader2.Text = TextResourceHelper.GetTextResource(TEXT_RESOURCE, 11, "Your service account information has been validated.") + ' ' +
                         TextResourceHelper.GetTextResource(TEXT_RESOURCE, 12, "PellaLor is now completing the installation process.");
      _lblAction.Text = TextResourceHelper.GetTextResource(TEXT_RESOURCE, 20, "Ready...");
    }
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      // Managed components are released only on an explicit Dispose, not from a finalizer.
      if( disposing )
      {
        if(components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }
    #region Windows Form Designer generated code
		/// <summary>
		/// 
		/// </summary>
    private void InitializeComponent()
    {
      this._lblHeader1 = new System.Windows.Forms.Label();
      this._lblHeader2 = new System.Windows.Forms.Label();
      this._progressBar = new PellaLor.Enterprise.Windows.Controls.XpProgressBar();
      this._lblAction = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // _lblHeader1
      // 
      this._lblHeader1.Location = new System.Drawing.Point(24, 56);
      this._lblHeader1.Name = "_lblHeader1";
      this._lblHeader1.Size = new System.Drawing.Size(320, 23);
      this._lblHeader1.TabIndex = 0;
      this._lblHeader1.Text = "Ready to complete installation.";
      // 
      // _lblHeader2
      // 
      this._lblHeader2.Location = new System.Drawing.Point(40, 96);
      this._lblHeader2.Name = "_lblHeader2";
      this._lblHeader2.Size = new System.Drawing.Size(408, 48);
      this._lblHeader2.TabIndex = 1;
      this._lblHeader2.Text = "Your service account information has been validated. PellaLor is now completi" +
        "ng the installation process.";
      // 
      // _progressBar
      // 
      this._progressBar.ColorBackGround = System.Drawing.Color.White;
      this._progressBar.ColorBarBorder = System.Drawing.Color.FromArgb(170, 240, 170);
      this._progressBar.ColorBarCenter = System.Drawing.Color.FromArgb(10, 150, 10);
      this._progressBar.ColorText = System.Drawing.SystemColors.ControlText;
      this._progressBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this._progressBar.ForeColor = System.Drawing.SystemColors.ControlText;
      this._progressBar.Location = new System.Drawing.Point(32, 184);
      this._progressBar.Name = "_progressBar";
      this._progressBar.Position = 0;
      this._progressBar.PositionMax = 100;
      this._progressBar.PositionMin = 0;
      this._progressBar.Size = new System.Drawing.Size(406, 32);
      this._progressBar.TabIndex = 2;
      this._progressBar.TabStop = false;
      this._progressBar.Text = "0 %";
      this._progressBar.TextShadow = false;
      // 
      // _lblAction
      // 
      this._lblAction.Location = new System.Drawing.Point(32, 224);
      this._lblAction.Name = "_lblAction";
      this._lblAction.Size = new System.Drawing.Size(408, 23);
      this._lblAction.TabIndex = 3;
      this._lblAction.Text = "Ready...";
      // 
      // Install
      // 
      this.Controls.Add(this._lblAction);
      this.Controls.Add(this._progressBar);
      this.Controls.Add(this._lblHeader2);
      this.Controls.Add(this._lblHeader1);
      this.Name = "Install";
      this.ResumeLayout(false);

    }
    #endregion Windows Form Designer generated code
    #region Properties
		/// <summary>
		/// Gets or sets a value indicating whether it should configure user account.
		/// </summary>
		public bool ConfigureUserAccount
		{
			// Plain flag with no side effects; it only matters once DoInstall reaches the account
			// step.
			get{ return _configureUserAccount;}
			set{ _configureUserAccount = value;}
		}
    #endregion Properties
		/// <summary>
		/// Does the work for this page.
		/// </summary>
		/// <param name="beginDelegate">BeginWorkDelegate</param>
		/// <param name="endDelegate">FinishedWorkDelegate</param>
    public override void DoWork( ref BeginWorkDelegate beginDelegate, ref FinishedWorkDelegate endDelegate )
    {
      // DoWork returns at once; the begin and end callbacks are invoked later from the worker
      // thread.
      _beginDelegate = beginDelegate;
      _endDelegate = endDelegate;
      Thread thread = new Thread(new ThreadStart(DoInstall));
      thread.Name = "PostInstallation :: Install :: DoWork";
      // Copying both cultures makes text resources loaded on the worker thread use the same
      // language as the UI.
      thread.CurrentCulture = Thread.CurrentThread.CurrentCulture;
      thread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
      thread.Start();
    }
    private void DoInstall()
    {
      // Called before any step so the host sees the work start before the first progress update.
      _beginDelegate();
	    Cursor.Current = Cursors.WaitCursor;
      // Becomes false only when the user picks Cancel in the connection loop; errors recorded in
      // ActionState entries leave it true.
      bool workDone = true;
			ArrayList actionStates = new ArrayList();
			
      // The framework folder is where InstallUtil.exe is looked for; assemblyPath is the folder of
      // the running executable, where PellaLor.exe is expected.
      string frameworkInstallPath = FrameWorkHelper.GetInstallPathAndConfigureAspNetIfNeeded();
      string assemblyPath = Path.GetDirectoryName(Application.ExecutablePath);
      // Create a WSHShell instance
      Type t = Type.GetTypeFromProgID("WScript.Shell");
      // WScript.Shell is late-bound, so its Run method is reached through InvokeMember.
      object wsh = Activator.CreateInstance(t);

      // Progress ranges run 0-10, 10-15, 15-25, 25-35, 35-45, 45-90 and 90-100, so the bar only
      // moves forward across the steps.
      PerformProgressStep(0, 10, TextResourceHelper.GetTextResource(TEXT_RESOURCE, 21, "Initializing..."));
      FrameWorkHelper.GetInstallPathAndConfigureAspNetIfNeeded();
      IISHelper.RunISSSetupScript(string.Empty, true);
      // Stopping PellaLor service
      try
      {
        // Any failure to stop is ignored; the service may not be installed yet on a first run.
        ServiceHelper.StopPellaLorService();
      }
      catch{}
			string mailServerPath = Path.Combine( assemblyPath, "PellaLor.exe" );
			// InstallUtil /u unregisters PellaLor.exe as a service before COM+ removal and
			// reinstall. The path is quoted because the install folder may contain spaces.
			string regasmString = Path.Combine(frameworkInstallPath, "InstallUtil.exe /u") + " \"" + mailServerPath + "\"";
      // WScript.Shell Run arguments: the command line, window style 0 (hidden) and true to wait
      // until the command ends.
      t.InvokeMember("Run",
        BindingFlags.InvokeMethod, null, wsh,
        new object[] {regasmString, 0, true});
      
      // Remove COM+ Package and Assembly from COM+ if it already exists
      COMHelper.RemoveCOMPlus(ref actionStates);

      // Only on Exchange 2000 with both service checks matching does the module's registry key get
      // SMTPDisabled set to "true"; if the key is missing nothing is written.
      if(Environment.ExchangeVersion == ExchangeServerVersion.Exchange2000 
          && !ServiceHelper.CheckServiceInstalled("MSExchangeTransport") 
          && ServiceHelper.CheckServiceDisabled("MSExchangeTransport") )
      {
        RegistryKey rkModules = Registry.LocalMachine.OpenSubKey(
          "Software\\PellaLor\\Enterprise\\Modules\\E000835D-EEFB-41e2-AFEA-D77C7795C78D", true );
        if (rkModules!=null)
        {
          rkModules.SetValue("SMTPDisabled" , "true");
          rkModules.Close();
          rkModules = null;
        }
      }
      
      // First ACTION:
      ActionState state = new ActionState("Set identity details");
      // One ActionState covers both identity blocks below, so if both fail, the second block's
      // message and exception replace the first's before the single Add.
      PerformProgressStep(10, 15, TextResourceHelper.GetTextResource(TEXT_RESOURCE, 24, "Configuring service account..."));
      try 
      {
        ServiceAccount.RunIdentityScript(SharedData["ServiceAccountUsername"],SharedData["ServiceAccountDomain"]);
      } 
      catch( Exception e ) 
      {
        state.Error = ActionState.ERRORTYPE.SEVERE_ERROR;
        state.ErrorMessage = TextResourceHelper.GetTextResource(TEXT_RESOURCE, 52, "Failed to set identity details.");
        state.ErrorException = e;
      			
        // The failure is shown and recorded, but installation carries on with the next step.
        MessageBox.Show(state.ErrorMessage + "\n Error:" + e.Message, "Error...");
      }
      try 
      {
        	ServiceAccount.CreateSEMAdministrationGroup( SharedData["ServiceAccountDomain"] );
					ServiceAccount.ConfigureUserAccount( SharedData["ServiceAccountUsername"] );
      } 
      catch( Exception e ) 
      {
        state.Error = ActionState.ERRORTYPE.SEVERE_ERROR;
        state.ErrorMessage = TextResourceHelper.GetTextResource(TEXT_RESOURCE, 55, "Failed to set identity memberships.");
        state.ErrorException = e;
      			
        MessageBox.Show(state.ErrorMessage + "\nError:" + e.Message, "Error...");
      }
	    
      actionStates.Add(state);
    	
      // COMHelper methods get actionStates by ref, and on failure the last entry is read for its
      // message.
      PerformProgressStep(15, 25, TextResourceHelper.GetTextResource(TEXT_RESOURCE, 22, "Registering COM+ Component..."));
      // Register COM+ Package and Assembly
      if (!COMHelper.RegisterCOMPlus(ref actionStates))
      {
        state = (ActionState)actionStates[actionStates.Count - 1];
        		
        // Uses the last entry's ErrorException, so this path expects that entry to carry an
        // exception.
        MessageBox.Show(state.ErrorMessage + "\nError:" + state.ErrorException.Message);
      }
			PerformProgressStep(25, 35, TextResourceHelper.GetTextResource(TEXT_RESOURCE, 23, "Configuring COM+ Component..."));
			// COM+ identity
      if (!COMHelper.COMPlusSetIdentity(SharedData["ServiceAccountUsername"],SharedData["ServiceAccountPassword"],SharedData["ServiceAccountDomain"],ref actionStates))
      {
        state = (ActionState)actionStates[actionStates.Count - 1];
        		
        MessageBox.Show(state.ErrorMessage + "\nError:" + state.ErrorException.Message);
      }      

		  IISHelper.CheckPorts();
      
			#region ACTION: Remove service
      // Second ACTION:
      state = new ActionState("Remove service");
      PerformProgressStep(35, 45, TextResourceHelper.GetTextResource(TEXT_RESOURCE, 25, "Installing PellaLor engine server"));
      // PellaLor.exe
      mailServerPath = Path.Combine( assemblyPath, "PellaLor.exe" );
      // Trying to stop the service before writing objects PellaLor.dll and PellaLor.exe.
      try
      {
       // Any exception from the stop request is recorded on this state, and the unregister still
       // runs afterwards.
       using( ServiceController controller = new ServiceController("PellaLor") )
       {
        if( controller != null )
        {
          controller.Stop();
        }
       }   
      }
      catch( Exception e )
      {
       state.Error = ActionState.ERRORTYPE.SEVERE_ERROR;
       state.ErrorMessage = "Could not stop PellaLor service";
       state.ErrorException = e;
      }
      // Example: with framework folder C:\fw and app folder C:\App this runs C:\fw\InstallUtil.exe
      // /u "C:\App\PellaLor.exe", hidden, waiting for it to end.
      regasmString = Path.Combine(frameworkInstallPath, "InstallUtil.exe /u") + " \"" + mailServerPath + "\"";
			t.InvokeMember("Run",
       BindingFlags.InvokeMethod, null, wsh,
       new object[] {regasmString, 0, true});
      actionStates.Add( state );
      #endregion ACTION: Remove service
      
      #region ACTION: Install service
      // Third ACTION:
      state = new ActionState("Install service");
      // This state is added with no error set, since no try block wraps the install call.
      ServiceHelper.InstallPellaLorService();
      actionStates.Add( state );
      #endregion ACTION: Install service
      
      #region ACTION: Install Administration web
      // Fourth ACTION:
      state = new ActionState("Install Administration web");
      // The largest share of the bar (45 to 90) goes to the administration web step.
      PerformProgressStep(45, 90, TextResourceHelper.GetTextResource(TEXT_RESOURCE, 26, "Setting up Administration web"));
      IISHelper.InstallAdministrationWeb(); 
      actionStates.Add(state);
      #endregion ACTION: Install Administration web
      
      #region ACTION: Start PellaLor service
      // Fifth ACTION:
      state = new ActionState("Start PellaLor service");
      bool counterResetProgressBar = false;
      PerformProgressStep(90, 100, TextResourceHelper.GetTextResource(TEXT_RESOURCE, 27, "Starting PellaLor service"));
      try
      {
        // The loop pre-decrements, so at most two start attempts run: tries 3→2 (attempt), 2→1
        // (attempt), 1→0 stops; it also stops on the first success.
        int tries = 3;
        while(!counterResetProgressBar && --tries != 0)
        {
          counterResetProgressBar = ServiceHelper.StartPellaLorService();
        }
        if(!counterResetProgressBar)
        {
          // Turns a failed start into the same catch path as an exception thrown by
          // StartPellaLorService.
          throw new Exception("Could not start PellaLor service");
        }
      }
      catch(Exception e)
      {
        state.Error = ActionState.ERRORTYPE.SEVERE_ERROR;
        state.ErrorMessage = "Could not start service";
        state.ErrorException = e;
      }
      actionStates.Add(state);
      #endregion ACTION: Start PellaLor service
      
      #region ACTION: Configure user account
      
			// The wait form text comes from the Configuration page's resource key, with its
			// TEXT[12] entry as fallback.
			if(this._configureUserAccount)
			{
				ShowWaitForm(TextResourceHelper.GetTextResource(PellaLor.Enterprise.PostInstallation.Configuration.TEXT_RESOURCE, 12, PellaLor.Enterprise.PostInstallation.Configuration.TEXT[12]));
				bool retry = false;
				bool connected = false;
				do
				{
					// Each failed attempt hides the wait form before asking, and shows it again on
					// Retry. Cancel marks the work as not done and leaves the loop.
					if(!(connected = AdminInterface.EnsureConnection()))
					{
						HideWaitForm();
						retry = MessageBox.Show(TextResourceHelper.GetTextResource(TEXT_RESOURCE, 57, "Could not establish connection to SEM server."), "Warning", MessageBoxButtons.RetryCancel) == DialogResult.Retry;
						if(!retry)
						{
							// After Cancel the wait form is still shown again at the end of the
							// branch, and the loop ends because retry is false.
							workDone = false;
						}
						ShowWaitForm(TextResourceHelper.GetTextResource(PellaLor.Enterprise.PostInstallation.Configuration.TEXT_RESOURCE, 12, PellaLor.Enterprise.PostInstallation.Configuration.TEXT[12]));
					}
					else
					{
						retry = false;
					}
				} while(retry);
				// Account info is stored only after a successful connection; a cancelled loop
				// skips it.
				if(connected)
				{
					ServiceAccount.SetUserAccountInfo( SharedData["ServiceAccountUsername" ],
						SharedData["ServiceAccountPassword"],
						SharedData["ServiceAccountDomain"]);
				}
			}
			#endregion ACTION: Configure user account
      
			// Hides the wait form left from the loop above; it also runs when no account
			// configuration took place.
			HideWaitForm();
      PerformProgressStep(100, TextResourceHelper.GetTextResource(TEXT_RESOURCE, 28, "Finished..."));
      // Keeps "Finished..." at 100 % visible for 2.5 seconds before the end callback.
      Thread.Sleep(2500);
	    Cursor.Current = Cursors.Default;
      // The end callback comes before the bar is reset, so the host gets the result while the bar
      // still shows 100 %.
      _endDelegate(workDone);
      PerformProgressStep(0, "");
    }
    
    private void PerformProgressStep(int fromPos, int toPos, string message)
    {
      // Called from the worker thread, so the call is handed to the UI thread and the first call
      // returns without touching any control.
      if(InvokeRequired)
      {
        Invoke(new ProgressRangeHandler(PerformProgressStep), new object[] {fromPos, toPos, message});
        return;
      }
	    // StartProgress runs the bar over the given range, unlike the other overload, which sets a
	    // fixed position.
	    _progressBar.StartProgress(fromPos, toPos);
      _progressBar.Refresh();
      _lblAction.Text = message;
      // DoEvents lets the label and bar repaint before control goes back to the worker.
      System.Windows.Forms.Application.DoEvents();
    }
    private void PerformProgressStep(int step, string message)
    {
      if(InvokeRequired)
      {
        Invoke(new ProgressStepHandler(PerformProgressStep), new object[] {step, message});
        return;
      }
		  // Stops any running range animation so the fixed position set next stays; e.g. step 100
		  // shows "100 %".
		  _progressBar.StopProgress();
      _progressBar.Position = step;
      _progressBar.Text = String.Format("{0} %", step);
      _progressBar.Refresh();
      _lblAction.Text = message;
      System.Windows.Forms.Application.DoEvents();
    }

    private static string EscapeVbsString(string value)
    {
      // Doubles each quote for a VBScript string literal: a"b becomes a""b; null stays null, and
      // string concatenation then adds nothing.
      return value == null ? null : value.Replace("\"", "\"\"");
    }

    private void RunIdentityScript()
    {
      // The script's SetExchServerFullPerm adds an ACE for the trustee to the server object's
      // DACL, then ReorderDacl rebuilds the list as deny, deny object, allow, allow object, then
      // inherited entries. ServerP looks up the Exchange server by name through CDOEXM and stores
      // its ADsPath in the global sServerADPath.
      string script = @"

	Function SetExchServerFullPerm(sServer , sTrustee )
'    On Error GoTo ErrHandler
    Dim oAce                 ' variable for the new ACE
    Dim oDacl                ' variable for the DACL of the object
    Dim oSD                  ' variable for the Security Descriptor of the object
    Dim oADObj       ' Variable to contiain the Directory object
    
    ' Create an ACE object
    Set oAce = CreateObject(""AccessControlEntry"")
    
    ' Retreive the Security Descriptor for the given Directory Object
    Set oADObj = GetObject(sServer)
    Set oSD = oADObj.Get(""ntSecurityDescriptor"")
    
    ' Retrieve the Discrestionary ACL for the Object
    Set oDacl = oSD.DiscretionaryAcl
    
    ' Set the IADsAccessControlEntry::Trustee attribute
    oAce.Trustee = sTrustee
    
    ' Set the IADsAccessControlEntry::AccessMask attribute
    oAce.AccessMask = 983551
    
    ' Set the IADsAccessControlEntry::AceType attribute
    oAce.AceType = 0
    
    ' Set the IADsAccessControlEntry::AceFlags attribute
    oAce.AceFlags = 2
    
    oAce.InheritedObjectType = ""{BF967ABA-0DE6-11D0-A285-00AA003049E2}""
    
    ' Place the Ace on the DACL
    oDacl.AddAce oAce
    
    'Reorder the DACL
    ReorderDacl oDacl
    
    ' Place the DACL back onto the SD
    oSD.DiscretionaryAcl = oDacl
    
    ' Stuff the SD back onto the object
    oADObj.Put ""ntSecurityDescriptor"", oSD
    oADObj.SetInfo
    
    ' Clean up
    Set oAce = Nothing
    Set oDacl = Nothing
    Set oSD = Nothing
    Set oADObj = Nothing
    SetExchServerFullPerm = True
    Exit Function
ErrHandler:
    SetExchServerFullPerm = False
End Function

' Sub to reorder an ACL
' Comments in the subroutine explain how the ACL should be ordered.
' The IADsAccessControlList::AddAce method makes not attempt to properly
' order the ACE being added.
'
Sub ReorderDacl(dacl)
   '
   ' Initialize all of the new ACLs
   '
   ' VBS methods of creating the ACL bins
   '
   Set newdacl = CreateObject(""AccessControlList"")
   Set ImpDenyDacl = CreateObject(""AccessControlList"")
   Set InheritedDacl = CreateObject(""AccessControlList"")
   Set ImpAllowDacl = CreateObject(""AccessControlList"")
   Set InhAllowDacl = CreateObject(""AccessControlList"")
   Set ImpDenyObjectDacl = CreateObject(""AccessControlList"")
   Set impAllowObjectDacl = CreateObject(""AccessControlList"")
   '
   ' Sift the DACL into 5 bins:
   ' Inherited Aces
   ' Implicit Deny Aces
   ' Implicit Deny Object Aces
   ' Implicit Allow Aces
   ' Implicit Allow object aces
   '
   For Each ace In dacl
      '
      ' Sort the orignal ACEs into thier appropriate
      ' ACLs
      '
      If ((ace.AceFlags And ADS_ACEFLAG_INHERITED_ACE) = ADS_ACEFLAG_INHERITED_ACE) Then
         '
         ' Don't really care about the order of inherited aces.  Since we are
         ' adding them to the top of a new list, when they are added back
         ' to the Dacl for the object, they will be in the same order as
         ' they were orginally.  Just a positive side affect of adding items
         ' of a LIFO ( Last In First Out) type list.
         '
         InheritedDacl.AddAce ace
      Else
         '
         ' We have an Implicit ACE, lets put it the proper pool
         '
         Select Case ace.AceType
         Case ADS_ACETYPE_ACCESS_ALLOWED
            '
            ' We have an implicit allow ace
            '
            ImpAllowDacl.AddAce ace
         Case ADS_ACETYPE_ACCESS_DENIED
            '
            ' We have a implicit Deny ACE
            '
            ImpDenyDacl.AddAce ace
         Case ADS_ACETYPE_ACCESS_ALLOWED_OBJECT
            '
            ' We have an object allowed ace
            ' Does it apply to a property? or an Object?
            '
            impAllowObjectDacl.AddAce ace
         Case ADS_ACETYPE_ACCESS_DENIED_OBJECT
            '
            ' We have a object Deny ace
            '
            ImpDenyObjectDacl.AddAce ace
         Case Else
            '
            ' Missed a bin?
            '
         End Select
      End If
   Next
   '
   ' Combine the ACEs in the proper order
   ' Implicit Deny
   ' Implicit Deny Object
   ' Implicit Allow
   ' Implicit Allow Object
   ' Inherited aces
   '
   ' Implicit Deny
   '
   For Each ace In ImpDenyDacl
       newdacl.AddAce ace
   Next
   '
   ' Implicit Deny Object
   '
   For Each ace In ImpDenyObjectDacl
        newdacl.AddAce ace
   Next
   '
   ' Implicit Allow
   '
   For Each ace In ImpAllowDacl
        newdacl.AddAce ace
   Next
   '
   ' Implicit Allow Object
   '
   For Each ace In impAllowObjectDacl
      newdacl.AddAce ace
   Next
   '
   ' Inherited Aces
   '
   For Each ace In InheritedDacl
        newdacl.AddAce ace
   Next
   '
   ' Clean up
   '
   Set InheritedDacl = Nothing
   Set ImpAllowDacl = Nothing
   Set ImpDenyObjectDacl = Nothing
   Set ImpDenyDacl = Nothing
   '
   ' Set the appropriate revision level
   '  for the DACL
   '
   newdacl.AclRevision = dacl.AclRevision
   '
   ' Replace the Security Discriptor
   '
   Set dacl = Nothing
   Set dacl = newdacl
End Sub
Dim sServerADPath
Function ServerP(sServer)
    IsExchange2003 = False
    On Error Resume Next
    Dim iServer : set iServer = CreateObject(""CDOEXM.ExchangeServer"")
    Dim sTemp
    iServer.DataSource.Open sServer
    sServerADPath = iServer.Fields(""ADsPath"")
End Function

";
      string mainScript = script;
      // The appended call lines run after the function definitions: ServerP fills sServerADPath
      // for this machine, and SetExchServerFullPerm then uses it.
      mainScript +=  "ServerP(\"" + System.Environment.MachineName + "\")" + System.Environment.NewLine;
      mainScript  += "SetExchServerFullPerm sServerADPath,\"" + EscapeVbsString(SharedData["ServiceAccountDomain"]) + "\\" + EscapeVbsString(SharedData["ServiceAccountUsername"]) + "\"";
      string tempfilename = Path.GetTempPath() + "_0x1248445_.vbs";
      // Append is false, so an existing file with the same name is overwritten.
      StreamWriter writer = new StreamWriter(tempfilename, false);
      writer.WriteLine(mainScript);
      writer.Close();
      // The path is quoted because the temp folder may contain spaces.
      SimpleLaunchWsh wsh = new SimpleLaunchWsh("\"" + tempfilename + "\"" ,"" ,true);
      wsh.Launch();
      File.Delete(tempfilename);
      // The exit code is checked after the file is deleted, so the file is removed whether or not
      // the script succeeded.
      if (wsh.ExitCode != 0)
      {
        throw new Exception("Failed to set access attributes: ExitCode=" + wsh.ExitCode);
      }
    }
  }
}
