/*
 * Windows Forms dialog that moves sender lists out of the registry in two user-triggered steps.
 * Step 1 reads every subkey under the Rules\Senders key and writes its "Addresses" and "Domains"
 * multi-string values as semicolon-separated UTF-8 text files in an "SMTP Export" folder on the
 * desktop, then lists the files it created. Step 2 starts sfservice.exe hidden with fixed
 * arguments and closes the form. Execute runs the form as the message loop, so it returns only
 * after that close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

using Microsoft.Win32;

using PellaLor.Common;
using PellaLor.Common.IO;
using PellaLor.Common.Platform;
using PellaLor.Common.Platform.Process;
using PellaLor.Common.Windows;
using PellaLor.Common.Windows.Controls;

namespace PellaLor.SMTP.Windows.Applications.SMTPServerSenderListExporter
{
  public class SMTPServerSenderListExporterApplication : Form, IApplicationEntryPoint
  {
    #region Constructor / Destructor

    /// <summary>
    /// Sets the language ID to a fixed default; callers can replace it through LanguageID.
    /// </summary>
    public SMTPServerSenderListExporterApplication()
    {
      _languageID = 0x809;
      InitializeComponent();
    }

    #endregion

    #region Variables

    private const string APPLICATION_NAME = "SMTPServerSenderListExporter";

    /// <summary>
    /// Only stored and returned through Started; nothing here sets it.
    /// </summary>
    private bool _isStarted;
    private int _languageID;

    #endregion

    #region Properties (private)

    private bool _showSplashScreen;
    private XPPanel _pnlMain;
    private OutlookGroupBox _grpStep1;
    private Label _lblStep1Introduction;
    private GlassButton _btnStep1Export;
    private OutlookGroupBox _grpStep2;
    private GlassButton _btnStep2Import;
    private Label label1;

    #endregion

    #region IApplicationEntryPoint Members

    public bool ShowSplashScreen
    {
      get { return _showSplashScreen; }
      set { _showSplashScreen = value; }
    }


    public ApplicationTypeEnum ApplicationType
    {
      get { return ApplicationTypeEnum.Mixed; }
    }

    public int LanguageID
    {
      get { return _languageID; }
      set { _languageID = value; }
    }

    public string ApplicationName
    {
      get { return APPLICATION_NAME; }
    }

    /// <summary>
    /// Blocks in Application.Run until the form closes. The arguments are ignored and the result is
    /// always 0.
    /// </summary>
    public int Execute(string[] args)
    {
      Application.EnableVisualStyles();
      Application.DoEvents();
      Application.Run(this);

      return 0;
    }


    public bool Started
    {
      get { return _isStarted; }
      set { _isStarted = value; }
    }

    #endregion

    private void _btnStep1Export_Click(object sender, EventArgs e)
    {
      RegistryKey keyRoot = null;
      RegistryKey keyList = null;
      StreamWriter sw = null;

      try
      {
        // When Is64BitMode is true, the path goes through Wow6432Node, the 32-bit registry view
        // seen from a 64-bit process.
        if (EnvironmentEx.Is64BitMode == true)
        {
          keyRoot = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\PellaLor Filter Server\\Rules\\Senders", false);
        }
        else
        {
          keyRoot = Registry.LocalMachine.OpenSubKey("SOFTWARE\\PellaLor Filter Server\\Rules\\Senders", false);
        }

        // Holds bare file names for the summary. If the root key is missing, it stays empty and
        // the success message still appears with no files listed.
        List<string> foundLists = new List<string>();

        if (keyRoot != null)
        {
          string detinationPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "SMTP Export");
          DirectoryHelper.DirectoryEnsureExists(detinationPath);

          foreach (string keyName in keyRoot.GetSubKeyNames())
          {
            keyList = keyRoot.OpenSubKey(keyName, false);

            // The `as` cast turns a value that is absent or not a string array into null, and that
            // list is then skipped.
            string[] addresses = keyList.GetValue("Addresses", null) as string[];
            string[] domains = keyList.GetValue("Domains", null) as string[];

            if ((addresses != null) && (addresses.Length > 0))
            {
              string exportName = keyName + " E-mail address list export.txt";

              foundLists.Add(exportName);
              exportName = Path.Combine(detinationPath, exportName);

              // Any earlier export of the same name is removed before rewriting.
              FileHelper.FileDelete(exportName);

              sw = new StreamWriter(exportName, false, Encoding.UTF8);

              // A separator is written before every element except the first, so ["a","b","c"]
              // becomes "a;b;c", with no trailing separator or newline.
              for (int i = 0, j = addresses.Length; i != j; i++)
              {
                if (i != 0)
                {
                  sw.Write(';');
                }

                sw.Write(addresses[i]);
              }

              sw.Flush();
              sw.Close();
              sw.Dispose();
              // Set to null so the finally block does not close the writer a second time.
              sw = null;
            }

            if ((domains != null) && (domains.Length > 0))
            {
              string exportName = keyName + " Domain list export.txt";

              foundLists.Add(exportName);
              exportName = Path.Combine(detinationPath, exportName);

              FileHelper.FileDelete(exportName);

              sw = new StreamWriter(exportName, false, Encoding.UTF8);

              for (int i = 0, j = domains.Length; i != j; i++)
              {
                if (i != 0)
                {
                  sw.Write(';');
                }

                sw.Write(domains[i]);
              }

              sw.Flush();
              sw.Close();
              sw.Dispose();
              sw = null;
            }

            keyList.Close();
            // Nulled after each subkey so the finally block only closes a key left open by an
            // exception.
            keyList = null;
          }
        }

        {
          StringBuilder sb = new StringBuilder(128);

          sb.Append("The following files have been placed on your desktop in a folder named \"SMTP Export\":" + Environment.NewLine);

          foreach (string exportName in foundLists)
          {
            sb.Append(Environment.NewLine + exportName);
          }

          sb.Append(Environment.NewLine + Environment.NewLine + "You can now proceed to step 2");

          MessageBox.Show(this, sb.ToString(), "Export successfull", MessageBoxButtons.OK);
        }

      }
      catch (Exception ex)
      {
        // Files written before the failure stay on disk, and no summary is shown.
        MessageBox.Show(this, ex.Message, "Export failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
      finally
      {
        // Releases the writer and keys left open when an exception interrupted the export.
        if (sw != null)
        {
          sw.Flush();
          sw.Close();
          sw.Dispose();
          sw = null;
        }

        if (keyList != null)
        {
          keyList.Close();
          keyList = null;
        }

        if (keyRoot != null)
        {
          keyRoot.Close();
          keyRoot = null;
        }
      }
    }

    private void _btnStep2Import_Click(object sender, EventArgs e)
    {
      string sservicePath = Path.Combine(Configuration.AssemblyPath, "sfservice.exe");

      ProcessHelper.LaunchProcess(sservicePath, "StartApplication SolutionAdministratorLogin synenor.dll", true, ProcessWindowStyle.Hidden);
      // Closing the form ends Application.Run in Execute.
      Close();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }

      base.Dispose(disposing);
    }

    private System.ComponentModel.IContainer components;

    /// <summary>
    /// Builds the layout, loads the icons and intro text from resources, and attaches both Click
    /// handlers.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SMTPServerSenderListExporterApplication));
      this._pnlMain = new PellaLor.Common.Windows.Controls.XPPanel();
      this._grpStep2 = new PellaLor.Common.Windows.Controls.OutlookGroupBox(this.components);
      this._grpStep1 = new PellaLor.Common.Windows.Controls.OutlookGroupBox(this.components);
      this._btnStep1Export = new PellaLor.Common.Windows.Controls.GlassButton();
      this._lblStep1Introduction = new System.Windows.Forms.Label();
      this.label1 = new System.Windows.Forms.Label();
      this._btnStep2Import = new PellaLor.Common.Windows.Controls.GlassButton();
      this._pnlMain.SuspendLayout();
      this._grpStep2.SuspendLayout();
      this._grpStep1.SuspendLayout();
      this.SuspendLayout();
      // 
      // _pnlMain
      // 
      this._pnlMain.BackgroundGradiant = true;
      this._pnlMain.BackgroundImage = null;
      this._pnlMain.Border = true;
      this._pnlMain.BorderColor = System.Drawing.SystemColors.ActiveCaption;
      this._pnlMain.BorderWidth = 1;
      this._pnlMain.Caption = true;
      this._pnlMain.CaptionBeginColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(225)))), ((int)(((byte)(155)))));
      this._pnlMain.CaptionEndColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(165)))), ((int)(((byte)(78)))));
      this._pnlMain.CaptionGradientDirection = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
      this._pnlMain.CaptionHeight = 24;
      this._pnlMain.CaptionText = "PellaLor Filter Server SenderList Exporter";
      this._pnlMain.CaptionTextAlignment = System.Drawing.StringAlignment.Near;
      this._pnlMain.CaptionTextColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
      this._pnlMain.Controls.Add(this._grpStep2);
      this._pnlMain.Controls.Add(this._grpStep1);
      this._pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
      this._pnlMain.Font = new System.Drawing.Font("Arial", 14F);
      this._pnlMain.GradientDirection = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
      this._pnlMain.GradientEnd = System.Drawing.Color.DarkGray;
      this._pnlMain.GradientStart = System.Drawing.Color.Gainsboro;
      this._pnlMain.IconVisible = true;
      this._pnlMain.Location = new System.Drawing.Point(0, 0);
      this._pnlMain.Name = "_pnlMain";
      this._pnlMain.Padding = new System.Windows.Forms.Padding(0, 24, 0, 0);
      this._pnlMain.PanelIcon = ((System.Drawing.Icon)(resources.GetObject("_pnlMain.PanelIcon")));
      this._pnlMain.Size = new System.Drawing.Size(547, 302);
      this._pnlMain.Style = PellaLor.Common.Windows.Controls.XPPanel.BorderStyleEnum.VisualStudio;
      this._pnlMain.TabIndex = 0;
      this._pnlMain.TextAntialias = true;
      // 
      // _grpStep2
      // 
      this._grpStep2.BackColor = System.Drawing.Color.Transparent;
      this._grpStep2.Controls.Add(this._btnStep2Import);
      this._grpStep2.Controls.Add(this.label1);
      this._grpStep2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this._grpStep2.Icon = ((System.Drawing.Icon)(resources.GetObject("_grpStep2.Icon")));
      this._grpStep2.Image = null;
      this._grpStep2.IsTransparent = true;
      this._grpStep2.LineColor = System.Drawing.SystemColors.Highlight;
      this._grpStep2.Location = new System.Drawing.Point(12, 184);
      this._grpStep2.Name = "_grpStep2";
      this._grpStep2.Padding = new System.Windows.Forms.Padding(4, 22, 4, 4);
      this._grpStep2.Size = new System.Drawing.Size(523, 107);
      this._grpStep2.TabIndex = 1;
      this._grpStep2.Text = "Step 2 :: Import Sender List from files";
      // 
      // _grpStep1
      // 
      this._grpStep1.BackColor = System.Drawing.Color.Transparent;
      this._grpStep1.Controls.Add(this._btnStep1Export);
      this._grpStep1.Controls.Add(this._lblStep1Introduction);
      this._grpStep1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this._grpStep1.Icon = ((System.Drawing.Icon)(resources.GetObject("_grpStep1.Icon")));
      this._grpStep1.Image = null;
      this._grpStep1.IsTransparent = true;
      this._grpStep1.LineColor = System.Drawing.SystemColors.Highlight;
      this._grpStep1.Location = new System.Drawing.Point(12, 27);
      this._grpStep1.Name = "_grpStep1";
      this._grpStep1.Padding = new System.Windows.Forms.Padding(4, 22, 4, 4);
      this._grpStep1.Size = new System.Drawing.Size(523, 119);
      this._grpStep1.TabIndex = 0;
      this._grpStep1.Text = "Step 1 :: Export Sender List from registry to files";
      // 
      // _btnStep1Export
      // 
      this._btnStep1Export.Location = new System.Drawing.Point(407, 89);
      this._btnStep1Export.Name = "_btnStep1Export";
      this._btnStep1Export.Size = new System.Drawing.Size(109, 23);
      this._btnStep1Export.TabIndex = 1;
      this._btnStep1Export.Text = "Begin export";
      this._btnStep1Export.Click += new System.EventHandler(this._btnStep1Export_Click);
      // 
      // _lblStep1Introduction
      // 
      this._lblStep1Introduction.Location = new System.Drawing.Point(39, 26);
      this._lblStep1Introduction.Name = "_lblStep1Introduction";
      this._lblStep1Introduction.Size = new System.Drawing.Size(477, 43);
      this._lblStep1Introduction.TabIndex = 0;
      this._lblStep1Introduction.Text = resources.GetString("_lblStep1Introduction.Text");
      // 
      // label1
      // 
      this.label1.Location = new System.Drawing.Point(39, 22);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(477, 43);
      this.label1.TabIndex = 1;
      this.label1.Text = "This step will open the PellaLor Mail Gateway administration module - which enables you to import the lists exported in step 1.";
      // 
      // _btnStep2Import
      // 
      this._btnStep2Import.Location = new System.Drawing.Point(407, 68);
      this._btnStep2Import.Name = "_btnStep2Import";
      this._btnStep2Import.Size = new System.Drawing.Size(109, 23);
      this._btnStep2Import.TabIndex = 2;
      this._btnStep2Import.Text = "Begin import";
      this._btnStep2Import.Click += new System.EventHandler(this._btnStep2Import_Click);
      // 
      // SMTPServerSenderListExporterApplication
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(547, 302);
      this.Controls.Add(this._pnlMain);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.Name = "SMTPServerSenderListExporterApplication";
      this.Text = "PellaLor Mail Gateway";
      this._pnlMain.ResumeLayout(false);
      this._grpStep2.ResumeLayout(false);
      this._grpStep1.ResumeLayout(false);
      this.ResumeLayout(false);

    }
  }
}
