/*
 * A post-installation wizard page with two sub-pages. Sub-page 0 asks whether Exchange is
 * clustered and, if so, collects the virtual server name and quorum drive, which it saves into
 * Enterprise.Configuration. When the cluster group cannot be located, Next switches to sub-page 1,
 * where the user moves resource types into a dependency list. That list is handed to a lazily
 * created static ClusterPellaLorServiceAdministration object, which all instances share and which
 * also backs InstallCluster, UninstallCluster, PutOnline and PutOffline. Next and Back hide the
 * current panel, may change _currentSubPage, call SetSubPage and then show the panel for the new
 * index.
 */
using System;
using System.Drawing;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Forms;
using System.Security.Principal;
using System.Reflection;
using Microsoft.Win32;

using PellaLor.Enterprise.Tools.Service;
using PellaLor.Enterprise.Tools.Service.Cluster;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.UserDirectory.Helper;
using PellaLor.Enterprise.MailServer;
using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.Windows.Controls;
using PellaLor.Enterprise.Resources;
using PellaLor.Enterprise.Tools.COM;

namespace PellaLor.Enterprise.PostInstallation
{
	public class ClusterConfiguration : BaseControl
	{
        /// <summary>
        /// Section key for every TextResourceHelper lookup on this page; each lookup also passes an
        /// index and the matching TEXT entry as the fallback.
        /// </summary>
        private const string TEXT_SECTION = "SEM-PI-ClusterConfiguration";
		private System.Windows.Forms.RadioButton _rdbIsExchangeCluster;
		private System.Windows.Forms.RadioButton _rdbStandardExchange;
		private System.Windows.Forms.Label _lblVirtualServerName;
		private System.Windows.Forms.TextBox _txtVirtualServerName;
		private System.Windows.Forms.Label _lblQuorumDisk;
        private DriveComboBox _cbQuorumDrive;

        /// <summary>
        /// Index 0 holds the cluster settings and index 1 the dependency lists; _currentSubPage
        /// indexes this array and Next/Back keep it at 0 or 1.
        /// </summary>
        private Panel[] _pnlSubPages = new Panel[2];
        protected int _currentSubPage = 0;

        private System.Windows.Forms.Label _lblHeader1;
        private System.Windows.Forms.Label _lblHeader2;

        private System.Windows.Forms.Label _lblVirtualServerNameError;
        private System.Windows.Forms.Label _lblQuorumError;

        private System.Windows.Forms.Label _lblClusterResourceHeader1;
        private System.Windows.Forms.Label _lblClusterResourceHeader2;
        private System.Windows.Forms.ListBox _lstClusterResources;
        private System.Windows.Forms.ListBox _lstClusterResourceDependencies;
        private AquaButtonLinked _btnClusterResourceAdd;
        private AquaButtonLinked _btnClusterResourceRemove;

        /// <summary>
        /// Each entry's position must match the index passed alongside it to GetTextResource, so
        /// reordering entries would show the wrong fallback text.
        /// </summary>
        private readonly string[] TEXT = new string[] {
            /* 00 */ "Cluster Configuration",
            /* 01 */ "Configure PellaLor Exchange Module for use in an Exchange Cluster",
            /* 02 */ "Exchange Server is clustered",
            /* 03 */ "Exchange Server is a standalone installation",
            /* 04 */ "Exchange Virtual Server Name:",
            /* 05 */ "Quorum disk (Shared cluster disk)",
            /* 06 */ "PellaLor Exchange Module Cluster Configuration",
            /* 07 */ "The installation has detected an Exchange Cluster. If you want SEM to be used in a clustered enviroment, please configure the following properties.",
            /* 08 */ "Please enter the name of the Exchange Virtual Server",
            /* 09 */ "Please select the Quorum disk used by the cluster",
            /* 10 */ "Restart PellaLor service... Please wait.",
            /* 11 */ "Installing PellaLor Exchange Module into Cluster...",
            /* 12 */ "Removing PellaLor Exchange Module from Cluster...",
            /* 13 */ "Cluster Group",
            /* 14 */ "Configure the resource dependencies the PellaLor cluster resource should be dependent on",
            /* 15 */ "Error",
            /* 16 */ "No resources chosen",
            /* 17 */ "PellaLor was unable to automatically detect the cluster resources the PellaLor cluster resource is dependent on. Please locate the following resources and add them to the dependency list (resources given in english): |RESOURCETYPES|"
        };

        /// <summary>
        /// When true, Next stops and then starts the service after saving the cluster settings.
        /// </summary>
        private bool _restartService = false;
        /// <summary>
        /// Starts as the inverse of Environment.IsCluster, can be overridden through SetCanSkip,
        /// and is what CanSkip reports.
        /// </summary>
        private bool _canSkip = false;

        /// <summary>
        /// Static, so dependencies chosen on sub-page 1 stay on the same object that InstallCluster
        /// uses later, even across instances of this page.
        /// </summary>
        private static ClusterPellaLorServiceAdministration _clusAdmin;

        private System.ComponentModel.Container components = null;

        #region Initialize

        /// <summary>
        /// InitializeComponent must run first because every later step reads the controls it
        /// creates.
        /// </summary>
        public ClusterConfiguration(ref System.Collections.Specialized.StringDictionary sharedData) : base(ref sharedData)
        {
            InitializeComponent();
            this.Name = this.Name = TextResourceHelper.GetTextResource(TEXT_SECTION, 0, TEXT[0]);
            AddTab(this.Name);

			AddSubPage(this.Name, TextResourceHelper.GetTextResource(TEXT_SECTION, 1, TEXT[1]));
            AddSubPage(TextResourceHelper.GetTextResource(TEXT_SECTION, 13, TEXT[13]), TextResourceHelper.GetTextResource(TEXT_SECTION, 14, TEXT[14]));

            

            this.SetSelected(_currentSubPage);
            this.SetSubPage(_currentSubPage);

			this.HeaderLabel = TextResourceHelper.GetTextResource(TEXT_SECTION, 0, TEXT[0]);

            //HACK: To make sure everything is fine if tabs are disabled
            if (!this.UseTabs)
            {
                // Only controls already in this.Controls at this point move up; the sub-page
                // panels are added afterwards and InitializeSubPages places them at y 0 in this
                // case.
                foreach (Control ctrl in this.Controls)
                {
                    Point pt = ctrl.Location;
                    pt.Y -= 30;
                    ctrl.Location = pt;
                }
            }

            // The panels must exist before InitializeSubPages adds controls into them.
            for (int i = 0; i != _pnlSubPages.Length; i++)
                _pnlSubPages[i] = new Panel();
            InitializeSubPages();

            // Localized texts replace the designer defaults.
            _rdbIsExchangeCluster.Text = TextResourceHelper.GetTextResource(TEXT_SECTION, 2, TEXT[2]);
            _rdbStandardExchange.Text = TextResourceHelper.GetTextResource(TEXT_SECTION, 3, TEXT[3]);
            _lblVirtualServerName.Text = TextResourceHelper.GetTextResource(TEXT_SECTION, 4, TEXT[4]);
            _lblQuorumDisk.Text = TextResourceHelper.GetTextResource(TEXT_SECTION, 5, TEXT[5]);
            _lblHeader1.Text = TextResourceHelper.GetTextResource(TEXT_SECTION, 6, TEXT[6]);
            _lblHeader2.Text = TextResourceHelper.GetTextResource(TEXT_SECTION, 7, TEXT[7]);
            _lblVirtualServerNameError.Text = TextResourceHelper.GetTextResource(TEXT_SECTION, 8, TEXT[8]);
            _lblQuorumError.Text = TextResourceHelper.GetTextResource(TEXT_SECTION, 9, TEXT[9]);
            _lblClusterResourceHeader1.Text = TextResourceHelper.GetTextResource(TEXT_SECTION, 13, TEXT[13]);

            // The default list applies to any version except Exchange 2003, whose list leaves out
            // the SMTP server instance.
            string dependenies = "\"Microsoft Exchange Information Store\", \"Microsoft Exchange SMTP Server Instance\", \"Microsoft Exchange System Attendant\"";
                   
            if (Environment.ExchangeVersion == ExchangeServerVersion.Exchange2003)
                dependenies = "\"Microsoft Exchange Information Store\", \"Microsoft Exchange System Attendant\"";

            // The quoted dependency list is passed as the only format argument to text 17.
            _lblClusterResourceHeader2.Text = string.Format(TextResourceHelper.GetTextResource(TEXT_SECTION, 17, TEXT[17]), dependenies);

            // On a server that is not clustered, the standalone option is preselected and the
            // constructor returns early, so the name, quorum and resource list stay unfilled.
            _canSkip = !Environment.IsCluster;

            if (_canSkip)
            {
                _rdbStandardExchange.Checked = true;
                return;
            }

            _rdbIsExchangeCluster.Checked = true;

            // A value saved in configuration wins; the detected environment value is used only
            // when the saved one is null.
            string name = Enterprise.Configuration.ClusterName;
            if (name == null)
                name = Environment.ClusterName;
            if (name != null)
                _txtVirtualServerName.Text = name;

            string quorum = Enterprise.Configuration.ClusterQuorum;
            if (quorum == null)
                quorum = Environment.ClusterQuorum;
            // The match is case-insensitive against each item's ItemValue, and the first match is
            // selected. For example, a stored "Q:" selects an item whose ItemValue is "q:". If no
            // item matches, the selection is left untouched.
            if (quorum != null && quorum.Length > 0)
            {
                quorum = quorum.ToLower();
                int i = 0;
                foreach (ImageComboItem item in _cbQuorumDrive.Items)
                {
                    if (item.ItemValue.ToLower() == quorum)
                    {
                        _cbQuorumDrive.SelectedIndex = i;
                        break;
                    }
                    i++;
                }
            }

            // The left-hand list is filled only in the cluster case; it is sorted, so the display
            // order does not follow this enumeration.
            foreach (string resourceType in ClusterAdministrationInstance.ClusterResourceTypeNames)
                _lstClusterResources.Items.Add(resourceType);
		}

        /// <summary>
        /// Distributes the controls between the two panels, sizes each panel to the page below the
        /// tab strip, and shows only the current sub-page.
        /// </summary>
        private void InitializeSubPages()
        {
            this._pnlSubPages[0].Controls.Add(this._lblHeader2);
            this._pnlSubPages[0].Controls.Add(this._lblHeader1);
            this._pnlSubPages[0].Controls.Add(this._cbQuorumDrive);
            this._pnlSubPages[0].Controls.Add(this._txtVirtualServerName);
            this._pnlSubPages[0].Controls.Add(this._lblVirtualServerName);
            this._pnlSubPages[0].Controls.Add(this._rdbIsExchangeCluster);
            this._pnlSubPages[0].Controls.Add(this._rdbStandardExchange);
            this._pnlSubPages[0].Controls.Add(this._lblQuorumDisk);
            this._pnlSubPages[0].Controls.Add(this._lblVirtualServerNameError);
            this._pnlSubPages[0].Controls.Add(this._lblQuorumError);

            this._pnlSubPages[1].Controls.Add(this._lstClusterResources);
            this._pnlSubPages[1].Controls.Add(this._lstClusterResourceDependencies);
            this._pnlSubPages[1].Controls.Add(this._btnClusterResourceAdd);
            this._pnlSubPages[1].Controls.Add(this._btnClusterResourceRemove);
            this._pnlSubPages[1].Controls.Add(this._lblClusterResourceHeader1);
            this._pnlSubPages[1].Controls.Add(this._lblClusterResourceHeader2);

            // With tabs, a page 400 high gives panels 365 high placed at y 35; without tabs they
            // fill the whole page.
            int y = this.UseTabs ? 35 : 0;

            for (int i = 0; i != _pnlSubPages.Length; i++)
            {
                _pnlSubPages[i].Size = new Size(this.Width, this.Height - y);
                _pnlSubPages[i].Location = new Point(0, y);

                this.Controls.Add(_pnlSubPages[i]);

                _pnlSubPages[i].Visible = (i == _currentSubPage);
            }
        }

        #endregion

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                if (components != null)
                    components.Dispose();
            base.Dispose(disposing);

        }
        #endregion
		#region Component Designer generated code
		/// <summary>
		/// Creates the controls, sets their layout and wires the two button handlers; the controls
		/// reach the page only when InitializeSubPages puts them into the panels.
		/// </summary>
		private void InitializeComponent()
		{
            this._rdbIsExchangeCluster = new System.Windows.Forms.RadioButton();
            this._rdbStandardExchange = new System.Windows.Forms.RadioButton();
            this._lblVirtualServerName = new System.Windows.Forms.Label();
            this._txtVirtualServerName = new System.Windows.Forms.TextBox();
            this._lblQuorumDisk = new System.Windows.Forms.Label();
            this._cbQuorumDrive = new DriveComboBox();
            this._lblHeader1 = new System.Windows.Forms.Label();
            this._lblHeader2 = new System.Windows.Forms.Label();
            this._lblVirtualServerNameError = new System.Windows.Forms.Label();
            this._lblQuorumError = new System.Windows.Forms.Label();
            this._btnClusterResourceAdd = new AquaButtonLinked();
            this._btnClusterResourceRemove = new AquaButtonLinked();
            this._lstClusterResources = new System.Windows.Forms.ListBox();
            this._lstClusterResourceDependencies = new System.Windows.Forms.ListBox();
            this._lblClusterResourceHeader1 = new System.Windows.Forms.Label();
            this._lblClusterResourceHeader2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // _rdbIsExchangeCluster
            // 
            this._rdbIsExchangeCluster.Location = new System.Drawing.Point(48, 144);
            this._rdbIsExchangeCluster.Name = "_rdbIsExchangeCluster";
            this._rdbIsExchangeCluster.Size = new System.Drawing.Size(368, 24);
            this._rdbIsExchangeCluster.TabIndex = 0;
            this._rdbIsExchangeCluster.Text = "Exchange Server is clustered";
            // 
            // _rdbStandardExchange
            // 
            this._rdbStandardExchange.Location = new System.Drawing.Point(48, 176);
            this._rdbStandardExchange.Name = "_rdbStandardExchange";
            this._rdbStandardExchange.Size = new System.Drawing.Size(368, 24);
            this._rdbStandardExchange.TabIndex = 0;
            this._rdbStandardExchange.Text = "Exchange Server is a standalone installation";
            // 
            // _lblVirtualServerName
            // 
            this._lblVirtualServerName.Location = new System.Drawing.Point(48, 216);
            this._lblVirtualServerName.Name = "_lblVirtualServerName";
            this._lblVirtualServerName.Size = new System.Drawing.Size(384, 23);
            this._lblVirtualServerName.TabIndex = 1;
            this._lblVirtualServerName.Text = "Exchange Virtual Server Name:";
            // 
            // _txtVirtualServerName
            // 
            this._txtVirtualServerName.Location = new System.Drawing.Point(48, 240);
            this._txtVirtualServerName.Name = "_txtVirtualServerName";
            this._txtVirtualServerName.Size = new System.Drawing.Size(384, 20);
            this._txtVirtualServerName.TabIndex = 2;
            this._txtVirtualServerName.Text = "";
            // 
            // _lblQuorumDisk
            // 
            this._lblQuorumDisk.Location = new System.Drawing.Point(48, 296);
            this._lblQuorumDisk.Name = "_lblQuorumDisk";
            this._lblQuorumDisk.Size = new System.Drawing.Size(384, 23);
            this._lblQuorumDisk.TabIndex = 1;
            this._lblQuorumDisk.Text = "Quorum disk (Shared cluster disk)";
            // 
            // _cbQuorumDrive
            // 
            this._cbQuorumDrive.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this._cbQuorumDrive.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cbQuorumDrive.Location = new System.Drawing.Point(48, 320);
            this._cbQuorumDrive.Name = "_cbQuorumDrive";
            this._cbQuorumDrive.Size = new System.Drawing.Size(384, 21);
            this._cbQuorumDrive.TabIndex = 3;
            //
            // _lblHeader1
            //
            this._lblHeader1.Location = new System.Drawing.Point(16, 56);
            this._lblHeader1.Name = "_lblHeader1";
            this._lblHeader1.Size = new System.Drawing.Size(416, 23);
            this._lblHeader1.TabIndex = 4;
            this._lblHeader1.Text = "PellaLor Exchange Module Cluster Configuration";
            //
            // _lblHeader2
            //
            this._lblHeader2.Location = new System.Drawing.Point(24, 88);
            this._lblHeader2.Name = "_lblHeader2";
            this._lblHeader2.Size = new System.Drawing.Size(432, 48);
            this._lblHeader2.TabIndex = 5;
            this._lblHeader2.Text = "The installation has detected an Exchange Cluster. If you wish SEM to be used in a clustered enviroment, please configure the following properties.";


            this._lblVirtualServerNameError.ForeColor = System.Drawing.Color.Red;
            this._lblVirtualServerNameError.Location = new System.Drawing.Point(48, 264);
            this._lblVirtualServerNameError.Name = "_lblVirtualServerNameError";
            this._lblVirtualServerNameError.Size = new System.Drawing.Size(384, 23);
            this._lblVirtualServerNameError.TabIndex = 1;
            this._lblVirtualServerNameError.Text = "Please enter the name of the Exchange Virtual Server";
            this._lblVirtualServerNameError.Visible = false;


            this._lblQuorumError.ForeColor = System.Drawing.Color.Red;
            this._lblQuorumError.Location = new System.Drawing.Point(48, 344);
            this._lblQuorumError.Name = "_lblQuorumError";
            this._lblQuorumError.Size = new System.Drawing.Size(384, 23);
            this._lblQuorumError.TabIndex = 1;
            this._lblQuorumError.Text = "Please select the Quorum disk used by the cluster";
            this._lblQuorumError.Visible = false;




            this._lblClusterResourceHeader1.Location = new System.Drawing.Point(16, 40);
            this._lblClusterResourceHeader1.Name = "_lblSenderFilterDomainListHeader1";
            this._lblClusterResourceHeader1.Size = new System.Drawing.Size(416, 24);
            this._lblClusterResourceHeader1.TabIndex = 0;
            this._lblClusterResourceHeader1.Text = "Cluster Group";
            //
            // _lblClusterResourceHeader2
            //
            this._lblClusterResourceHeader2.Location = new System.Drawing.Point(32, 72);
            this._lblClusterResourceHeader2.Name = "_lblClusterResourceHeader2";
            this._lblClusterResourceHeader2.Size = new System.Drawing.Size(392, 72);
            this._lblClusterResourceHeader2.TabIndex = 1;
            this._lblClusterResourceHeader2.Text = "_lblClusterResourceHeader2";
            //
            // _lstClusterResources
            //
            this._lstClusterResources.Location = new System.Drawing.Point(24, 160);
            this._lstClusterResources.Name = "_lstClusterResources";
            this._lstClusterResources.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this._lstClusterResources.Size = new System.Drawing.Size(176, 173);
            this._lstClusterResources.Sorted = true;
            this._lstClusterResources.HorizontalScrollbar = true;
            this._lstClusterResources.TabIndex = 1;
            //
            // _lstClusterResourceDependencies
            //
            this._lstClusterResourceDependencies.Location = new System.Drawing.Point(272, 160);
            this._lstClusterResourceDependencies.Name = "_lstClusterResourceDependencies";
            this._lstClusterResourceDependencies.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this._lstClusterResourceDependencies.Size = new System.Drawing.Size(176, 173);
            this._lstClusterResourceDependencies.Sorted = true;
            this._lstClusterResourceDependencies.HorizontalScrollbar = true;
            this._lstClusterResourceDependencies.TabIndex = 2;
            //
            // _btnClusterResourceAdd
            //
            this._btnClusterResourceAdd.BackColor = System.Drawing.SystemColors.ControlLight;
            this._btnClusterResourceAdd.Location = new System.Drawing.Point(208, 208);
            this._btnClusterResourceAdd.Name = "_btnClusterResourceAdd";
            this._btnClusterResourceAdd.ResourcePath = "PellaLor.Enterprise.Resources.PostInstallation.";
            this._btnClusterResourceAdd.Size = new System.Drawing.Size(56, 30);
            this._btnClusterResourceAdd.SizeToLabel = false;
            this._btnClusterResourceAdd.TabIndex = 2;
            this._btnClusterResourceAdd.Text = ">>";
            this._btnClusterResourceAdd.Click += new System.EventHandler(this._btnClusterResourceAdd_Click);
            //
            // _btnClusterResourceRemove
            //
            this._btnClusterResourceRemove.BackColor = System.Drawing.SystemColors.ControlLight;
            this._btnClusterResourceRemove.Location = new System.Drawing.Point(208, 240);
            this._btnClusterResourceRemove.Name = "_btnClusterResourceRemove";
            this._btnClusterResourceRemove.ResourcePath = "PellaLor.Enterprise.Resources.PostInstallation.";
            this._btnClusterResourceRemove.Size = new System.Drawing.Size(56, 30);
            this._btnClusterResourceRemove.SizeToLabel = false;
            this._btnClusterResourceRemove.TabIndex = 2;
            this._btnClusterResourceRemove.Text = "<<";
            this._btnClusterResourceRemove.Click += new System.EventHandler(this._btnClusterResourceRemove_Click);
            // 
            // ClusterConfiguration
            // 
            this.Name = "ClusterConfiguration";
            this.ResumeLayout(false);
            
            
		}
		#endregion
        #region Get/Set
        public bool RestartService
        {
            get
            {
                return _restartService;
            }
            set
            {
                _restartService = value;
            }
        }
        /// <summary>
        /// Overrides the value the constructor derived from Environment.IsCluster.
        /// </summary>
        public void SetCanSkip(bool value)
        {
            _canSkip = value;
        }
        #endregion

        
        #region Overrides
        public override void Prepare_Show()
        {
            this._rdbIsExchangeCluster.Focus();
            base.Prepare_Show();
        }
        /// <summary>
        /// Returns true only when the wizard may leave this page. Returning false keeps the user
        /// here, either on the same sub-page with an error shown or on sub-page 1 after a switch.
        /// </summary>
        public override bool Next()
        {
            bool ret = false;

            // The panel is hidden before _currentSubPage may change; the panel for the resulting
            // index is shown again at the end.
            this._pnlSubPages[_currentSubPage].Visible = false;

            if (_currentSubPage == 0)
            {
                // Both error labels are reset on every attempt, so only the current problem is
                // displayed.
                _lblVirtualServerNameError.Visible = false;
                _lblQuorumError.Visible = false;

                if (_rdbIsExchangeCluster.Checked)
                {
                    ret = false;
                    // The name is trimmed, so a name made only of whitespace counts as empty.
                    string vname = _txtVirtualServerName.Text.Trim();
                    if (vname.Length == 0)
                    {
                        ret = false;
                        _lblVirtualServerNameError.Visible = true;
                    }
                    else if (_cbQuorumDrive.SelectedIndex == -1)
                    {
                        ret = false;
                        _lblQuorumError.Visible = true;
                    }
                    else
                    {
                        ImageComboItem item = _cbQuorumDrive.SelectedItem as ImageComboItem;

                        Enterprise.Configuration.ClusterName = vname;
                        Enterprise.Configuration.ClusterQuorum = item.ItemValue;
                        // A node ID is generated only once and then kept. The "D" format gives 32
                        // hex digits split by hyphens.
                        if (Enterprise.Configuration.ClusterNodeID == null)
                            Enterprise.Configuration.ClusterNodeID = Guid.NewGuid().ToString("D");

                        if (_restartService)
                        {
                            ShowWaitForm(TextResourceHelper.GetTextResource(TEXT_SECTION, 10, TEXT[10]));
                            PellaLor.Enterprise.Tools.Service.ServiceHelper.StopPellaLorService();
                            PellaLor.Enterprise.Tools.Service.ServiceHelper.StartPellaLorService();
                            HideWaitForm();
                        }

                        // If the cluster group is found, the page is complete. Otherwise Next
                        // returns false and switches to sub-page 1, so the user can pick
                        // dependencies; the next call to Next handles that sub-page.
                        if (ClusterAdministrationInstance.LocateClusterGroup())
                            ret = true;
                        else
                            _currentSubPage = 1;
                        
                    }
                }
                else
                {
                    // Choosing standalone clears any saved cluster name and quorum.
                    Enterprise.Configuration.ClusterName = null;
                    Enterprise.Configuration.ClusterQuorum = null;
                    ret = true;
                }
            }
            else if (_currentSubPage == 1)
            {
                // Every item in the right-hand list is taken, not just the selected ones. An empty
                // list keeps the user on this sub-page.
                StringCollection strColl = new StringCollection();

                foreach (string str in this._lstClusterResourceDependencies.Items)
                    strColl.Add(str);

                if (strColl.Count > 0)
                {
                    // The list is stored on the shared static instance, where InstallCluster's
                    // resource creation can use it.
                    ClusterAdministrationInstance.DependentResourceTypes = strColl;
                    ret = true;
                }
                else
                {
                    MessageBox.Show(this, TextResourceHelper.GetTextResource(TEXT_SECTION, 15, TEXT[15]), TextResourceHelper.GetTextResource(TEXT_SECTION, 16, TEXT[16]), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    ret = false;
                }
            }

            SetSubPage(_currentSubPage);

            _pnlSubPages[_currentSubPage].Visible = true;

            return ret;
        }
        /// <summary>
        /// On sub-page 0, returns true so the wizard can go to the previous page; on sub-page 1, it
        /// steps back to sub-page 0 and returns false.
        /// </summary>
        public override bool Back()
        {
            bool ret = false;

            this._pnlSubPages[_currentSubPage].Visible = false;

            if (_currentSubPage == 0)
                ret = true;
            else
                _currentSubPage--;

            SetSubPage(_currentSubPage);

            _pnlSubPages[_currentSubPage].Visible = true;

            return ret;
        }
        public override bool CanSkip()
        {
            return _canSkip;
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Moves every selected item to the dependency list. SelectedIndex is re-read after each
        /// removal because removing an item shifts the indices; the loop ends once nothing stays
        /// selected.
        /// </summary>
        private void _btnClusterResourceAdd_Click(object sender, System.EventArgs e)
        {
            int selIndex;

            while ((selIndex = this._lstClusterResources.SelectedIndex) != -1)
            {
                object item = this._lstClusterResources.Items[selIndex];
                this._lstClusterResourceDependencies.Items.Add(item);
                this._lstClusterResources.Items.RemoveAt(selIndex);
            }
        }

        /// <summary>
        /// The reverse of the add handler, moving selected dependencies back to the available list
        /// in the same re-reading loop.
        /// </summary>
        private void _btnClusterResourceRemove_Click(object sender, System.EventArgs e)
        {
            int selIndex;

            while ((selIndex = this._lstClusterResourceDependencies.SelectedIndex) != -1)
            {
                object item = this._lstClusterResourceDependencies.Items[selIndex];
                this._lstClusterResources.Items.Add(item);
                this._lstClusterResourceDependencies.Items.RemoveAt(selIndex);
            }
        }

        #endregion

        #region Cluster

        /// <summary>
        /// Installs the PellaLor service Cluster Resource
        /// </summary>
        public bool InstallCluster(bool isSilent)
        {
            // Returns true only if the resource was created and brought online; an exception from
            // PutOnline counts as not online.
            bool online = false;

            if (!isSilent)
                ShowWaitFormFree(TextResourceHelper.GetTextResource(TEXT_SECTION, 11, TEXT[11]));

            if (ClusterAdministrationInstance.IsCluster)
            {
                // Uses the quorum drive that Next saved into configuration.
                ClusterAdministrationInstance.ClusterQuorumDrive = Enterprise.Configuration.ClusterQuorum;
                // The service is stopped while the resource is created, and it is started again
                // only if it was running before and is not running afterwards.
                bool _serviceRunning = ServiceHelper.IsPellaLorServiceRunning();
                if (_serviceRunning)
                    ServiceHelper.StopPellaLorService();

                if (ClusterAdministrationInstance.CreateClusterResource())
                {
                    try
                    {
                        online = ClusterAdministrationInstance.PutOnline();
                    }
                    catch (Exception)
                    {
                        online = false;
                    }
                }

                if (_serviceRunning && !ServiceHelper.IsPellaLorServiceRunning())
                    ServiceHelper.StartPellaLorService();
            }

            // The wait form is hidden even when isSilent suppressed showing it.
            HideWaitFormFree();

            return online;
        }

        /// <summary>
        /// Created on first use with the detected Exchange version; the setter can replace the
        /// shared instance.
        /// </summary>
        private static ClusterPellaLorServiceAdministration ClusterAdministrationInstance
        {
            get
            {
                if (_clusAdmin == null)
                    _clusAdmin = new ClusterPellaLorServiceAdministration(Environment.ExchangeVersion);
                return _clusAdmin;
            }
            set
            {
                _clusAdmin = value;
            }
        }

        /// <summary>
        /// Uninstalls the PellaLor service Cluster Resource
        /// </summary>
        public bool UninstallCluster(bool isSilent)
        {
            // Takes the resource offline, then deletes it. Only the result of the delete is
            // returned. PellaLorClusterActive is cleared even when the server is not clustered.
            bool offline = false;

            // isSilent only suppresses the wait form; the cluster work runs either way.
            if (!isSilent)
                ShowWaitFormFree(TextResourceHelper.GetTextResource(TEXT_SECTION, 12, TEXT[12]));

            if (ClusterAdministrationInstance.IsCluster)
            {
                ClusterAdministrationInstance.PutOffline();
                offline = ClusterAdministrationInstance.DeleteClusterResource();
                ClusterAdministrationInstance.PellaLorClusterActive = false;
            }
            ClusterAdministrationInstance.PellaLorClusterActive = false;

            HideWaitFormFree();

            return offline;
        }
        /// <summary>
        /// Gets a value indicating whether the service is installed into an Exchange
        /// cluster environment.
        /// </summary>
        public bool IsCluster
        {
            get
            {
                return ClusterAdministrationInstance.IsCluster;
            }
        }
        /// <summary>
        /// Gets a value indicating whether the PellaLor service resource
        /// group is active.
        /// </summary>
        public bool IsPellaLorClusterActive
        {
            get
            {
                // Reports false without asking the resource group when the server is not
                // clustered.
                bool b = false;
                if (ClusterAdministrationInstance.IsCluster)
                {
                    b = ClusterAdministrationInstance.PellaLorClusterActive;
                }
                return b;
            }
        }
        public bool IsActiveClusterNode
        {
            get
            {
                bool b = false;
                if (ClusterAdministrationInstance.IsCluster)
                {
                    // Only TriState.True counts as active; any other state gives false.
                    b = ClusterAdministrationInstance.IsActiveClusterNode == TriState.True;
                }
                return b;
            }
        }
        /// <summary>
        /// Acts only on the active cluster node; on any other node it returns false without calling
        /// the administration object.
        /// </summary>
        public bool PutOnline(bool isSilent)
        {
            bool _isOnline = false;
            if (IsActiveClusterNode)
                _isOnline = ClusterAdministrationInstance.PutOnline();
            return _isOnline;
        }
        public bool PutOffline(bool isSilent)
        {
            bool _isOffline = false;
            // Like PutOnline, this does nothing and returns false unless this is the active
            // cluster node.
            if (IsActiveClusterNode)
                _isOffline = ClusterAdministrationInstance.PutOffline();
            return _isOffline;
        }

        #endregion

	}
}
