/*
 * Searches a mail queue directory and shows matching transactions in a grid. The Search button
 * reads every file in the parent form's queue directory, loads each one as an inbound or outbound
 * transaction, filters by sender, recipient and UTC date range, and binds the matches to the grid.
 * The first file that loads decides whether the whole search is inbound or outbound, and so which
 * columns are built. Small cell subclasses tag each column so the CellFormatting handler knows how
 * to render its bound value. Export and double-click read the bound list and the directory saved
 * by the last search, and Dispose restarts the service if this panel stopped it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.MailGateway.Net.Routing;
using PellaLor.MailGateway.Processing.Transaction;
using static PellaLor.MailGateway.Processing.Queue.InboundQueue;
using static PellaLor.MailGateway.Processing.Queue.OutboundQueue;
using PellaLor.Common.Platform.Service;

namespace PellaLor.MailGateway.Windows.Applications.DecodeQueue
{
    public class SearchPanel : UserControl
    {
        /// <summary>
        /// Saved at the start of each search and reused later by export and double-click, so both
        /// always work against the directory of the most recent search, not the parent form's
        /// current value.
        /// </summary>
        private string _queueDirectory;
        private DecodeQueueApplication _parentForm;
        /// <summary>
        /// Set once the user agrees to stop the service during a search; Dispose reads it to start
        /// the service again when the panel is torn down.
        /// </summary>
        private bool _serviceStopped;

        private IContainer components;
        private Label label1;
        private TextBox _txtMailFrom;
        private Label label2;
        private TextBox _txtRcptTo;
        private Label Date;
        private DateTimePicker _pickerFromDate;
        private Button _btnSearch;
        private DataGridView _dgTransactionView;
        private ComboBox _cbMailFromMatchType;
        private CheckBox _chkIncludeFromDate;
        private ComboBox _cbRcptToMatchType;
        private Label label3;
        private DateTimePicker _pickerToDate;
        private CheckBox _chkIncludeToDate;
        private Button _btnExport;
        private FolderBrowserDialog _dlgExportDirectory;

        /// <summary>
        /// Columns are never generated from the bound type, because AutoGenerateColumns is off;
        /// only the columns added during a search appear. The formatting handler is attached here
        /// rather than in the designer method.
        /// </summary>
        public SearchPanel()
        {
            InitializeComponent();
            _dgTransactionView.RowHeadersVisible = false;
            _dgTransactionView.AutoGenerateColumns = false;
            _dgTransactionView.CellFormatting += _dgTransactionView_CellFormatting;
        }

        /// <summary>
        /// Only stores the owner form; nothing is loaded until the Search button is clicked.
        /// </summary>
        internal void Initialize(DecodeQueueApplication parentForm)
        {
            _parentForm = parentForm;
        }

        /// <summary>
        /// Strips every trailing backslash from both paths, then adds one back when a path ends in
        /// a drive colon, so a drive root keeps its separator. For example "C:\\" becomes "C:" and
        /// then "C:\", while "D:\Queue\" becomes "D:\Queue". The normalised strings are then
        /// compared with Functions.StringCompareIgnoreCase.
        /// </summary>
        private static bool CompareDirectoryPaths(string p1, string p2)
        {
            while (p1.EndsWith("\\", StringComparison.OrdinalIgnoreCase))
            {
                p1 = p1.Remove(p1.Length - 1);
            }
            while (p2.EndsWith("\\", StringComparison.OrdinalIgnoreCase))
            {
                p2 = p2.Remove(p2.Length - 1);
            }
            // Without re-adding the backslash, a drive root would be reduced to a bare "X:" form
            // and would no longer match the full name of the same root.
            if (p1.EndsWith(":", StringComparison.OrdinalIgnoreCase))
            {
                p1 += "\\";
            }
            if (p2.EndsWith(":", StringComparison.OrdinalIgnoreCase))
            {
                p2 += "\\";
            }
            return Functions.StringCompareIgnoreCase(p1, p2);
        }

        /// <summary>
        /// Runs the whole search. It leaves the grid untouched and returns early when the directory
        /// is empty, missing or has no files. It also returns early when the directory is the
        /// service's queue and the service cannot be stopped. Otherwise it rebuilds the columns,
        /// loads and filters every file, binds the matches and inserts a check box column at index
        /// 0.
        /// </summary>
        private void _btnSearch_Click(object sender, EventArgs e)
        {
            _queueDirectory = _parentForm.QueueDirectory;
            if (string.IsNullOrEmpty(_queueDirectory))
            {
                return;
            }
            // Copied from the parent form on every search, before any file is loaded.
            InboundTransactionData.Obfuscate = _parentForm.IsObfuscated;
            OutboundTransactionData.Obfuscate = _parentForm.IsObfuscated;
            DirectoryInfo rootDir = new DirectoryInfo(_queueDirectory);
            if (!rootDir.Exists)
            {
                return;
            }
            // check if is inbound input directory or outbound input directory
            bool isInUseByService = false;
            // The configured inbound queue path is checked first. Any failure while loading the
            // settings or building the path is swallowed and counts as "not in use".
            try
            {
                InboundQueueSettings iqs = new InboundQueueSettings();
                iqs.LoadConfigurationSection();
                DirectoryInfo iqdi = new DirectoryInfo(iqs.QueuePath);
                isInUseByService = CompareDirectoryPaths(rootDir.FullName, iqdi.FullName);
            }
            catch
            {
            }
            // The outbound queue path is only checked when the directory did not already match the
            // inbound one.
            if (!isInUseByService)
            {
                try
                {
                    OutboundQueueSettings oqs = new OutboundQueueSettings();
                    oqs.LoadConfigurationSection();
                    DirectoryInfo oqdi = new DirectoryInfo(oqs.QueuePath);
                    isInUseByService = CompareDirectoryPaths(rootDir.FullName, oqdi.FullName);
                }
                catch
                {
                }
            }
            // A running service is only challenged when the directory matches one of its
            // configured queue paths; any other directory is searched without a prompt.
            if (isInUseByService && SolutionServiceHelper.IsPellaLorServiceRunning())
            {
                if (MessageBox.Show(_parentForm, String.Format("This directory is in use by {0}. Should the service be stopped?",
                    WhitelabelConfiguration.ProductName), "Directory in use", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                {
                    MessageBox.Show(_parentForm, "Cannot browse this directory while the solution is running");
                    return;
                }
                // The flag is set before the stop attempt, so Dispose will call the start method
                // even when stopping reported failure.
                _serviceStopped = true;
                if (!SolutionServiceHelper.StopPellaLorService())
                {
                    MessageBox.Show(_parentForm, "Failed to stop the service " + WhitelabelConfiguration.SolutionServiceName,
                        String.Empty, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            // With no files the method returns before the columns are cleared, so the results of
            // the previous search stay on screen.
            FileInfo[] rootFiles = rootDir.GetFiles();
            if (rootFiles.Length == 0)
            {
                return;
            }

            // create columns in grid
            _dgTransactionView.SuspendLayout();
            // Columns and binding are cleared together because the new search may switch between
            // the inbound and outbound column sets.
            _dgTransactionView.Columns.Clear();
            _dgTransactionView.DataSource = null;

            // Both criteria go through the same MailStrategy conversion that is applied to the
            // stored addresses below, so the two sides are compared in the same form.
            string matchMailFrom = MailStrategy.ConvertToEmailAddress(_txtMailFrom.Text.Trim());

            string matchRcptTo = MailStrategy.ConvertToEmailAddress(_txtRcptTo.Text.Trim());

            // Picker values are reduced to their UTC calendar day, and entry times are reduced the
            // same way below, so the date filter compares whole days and both ends are inclusive.
            DateTime fromDate = _pickerFromDate.Value.ToUniversalTime().Date;

            DateTime toDate = _pickerToDate.Value.ToUniversalTime().Date;

            // Both tri-states start at Both, which means "not decided yet". The first file that
            // loads as inbound sets inbound True and outbound False; the first that loads as
            // outbound does the reverse. For example, with a .qui file followed by a .quo file,
            // the .quo file is never opened because the outbound side is already False.
            bool columnsCreated = false;
            TriState searchInboundData = TriState.Both;
            TriState searchOutboundData = TriState.Both;

            List<InboundTransactionDataManager> inboundMatches = new List<InboundTransactionDataManager>();
            List<OutboundTransactionDataManager> outboundMatches = new List<OutboundTransactionDataManager>();
            // Each file is handled inside its own try block, so a file that cannot be read or
            // parsed is skipped silently and the loop moves on to the next file.
            foreach (FileInfo fileInfo in rootFiles)
            {
                InboundTransactionData inboundEntry = null;
                OutboundTransactionData outboundEntry = null;
                try
                {
                    // The extension is lower-cased so that upper-case or mixed-case extensions are
                    // recognised too.
                    string fileExtension = Path.GetExtension(fileInfo.Name).ToLowerInvariant();
                    bool isLegacy = false;
                    // A .wrk file can be either kind. While the mode is Both it is tried as
                    // inbound first, and only when that load throws does the outbound block below
                    // try it as outbound.
                    if (searchInboundData != TriState.False)
                    {
                        if (fileExtension == ".qui")
                        {
                            Guid transactionGuid = TransactionDataProvider.GetTransactionGuidFromStorageFileName(fileInfo.Name, ".qui");
                            inboundEntry = TransactionDataProvider.LoadInboundTransactionData(transactionGuid, _queueDirectory);
                            isLegacy = false;
                        }
                        else if (fileExtension == ".wrk")
                        {
                            Guid transactionGuid = TransactionDataProvider.Legacy_GetTransactionGuidFromStorageFileName(fileInfo.Name);
                            try
                            {
                                inboundEntry = TransactionDataProvider.Legacy_LoadInboundTransactionData(transactionGuid, _queueDirectory);
                                isLegacy = true;
                            }
                            catch
                            {
                                // move to next file on errors
                                if (inboundEntry != null)
                                {
                                    inboundEntry.Dispose();
                                    inboundEntry = null;
                                }
                            }
                        }
                        // When the inbound side loaded an entry, outbound is switched to False
                        // here, so the outbound block below is skipped and at most one of the two
                        // entries is ever set.
                        if (searchInboundData == TriState.Both &&
                            inboundEntry != null)
                        {
                            searchInboundData = TriState.True;
                            searchOutboundData = TriState.False;
                        }
                    }
                    // This block runs for .quo files, and for .wrk files that did not load as
                    // inbound, as long as the search has not been locked to inbound.
                    if (searchOutboundData != TriState.False)
                    {
                        if (fileExtension == ".quo")
                        {
                            Guid transactionGuid = TransactionDataProvider.GetTransactionGuidFromStorageFileName(fileInfo.Name, ".quo");
                            outboundEntry = TransactionDataProvider.LoadOutboundTransactionData(transactionGuid, _queueDirectory);
                            isLegacy = false;
                        }
                        else if (fileExtension == ".wrk")
                        {
                            Guid transactionGuid = TransactionDataProvider.Legacy_GetTransactionGuidFromStorageFileName(fileInfo.Name);
                            try
                            {
                                outboundEntry = TransactionDataProvider.Legacy_LoadOutboundTransactionData(transactionGuid, _queueDirectory);
                                isLegacy = true;
                            }
                            catch
                            {
                                // move to next file on errors
                                if (outboundEntry != null)
                                {
                                    outboundEntry.Dispose();
                                    outboundEntry = null;
                                }
                            }
                        }
                        if (searchOutboundData == TriState.Both &&
                            outboundEntry != null)
                        {
                            searchInboundData = TriState.False;
                            searchOutboundData = TriState.True;
                        }
                    }

                    // construct columns depending
                    // on template type
                    if (!columnsCreated)
                    {
                        // add columns based on data type
                        if (inboundEntry != null)
                        {
                            DataGridView_AddColumn("MailFrom", "Mail from", new DataGridViewTextBoxCell());
                            DataGridView_AddColumn("Recipients", "Recipients", new RcptToDataGridViewCell());
                            DataGridView_AddColumn("SenderData", "Sender IP", new SenderIPDataGridViewCell());
                            DataGridView_AddColumn("SenderData", "HELO name", new HeloNameDataGridViewCell());
                            DataGridView_AddColumn("ReceiveTime", "Receive time", new DateTimeDataGridViewCell());
                            DataGridView_AddColumn("TransactionGUID", "Transaction guid", new GuidDateTimeDataGridViewCell());
                            columnsCreated = true;
                        }
                        else if (outboundEntry != null)
                        {
                            DataGridView_AddColumn("MailFrom", "Mail from", new DataGridViewTextBoxCell());
                            DataGridView_AddColumn("MailTo", "Recipients", new RcptToDataGridViewCell());
                            DataGridView_AddColumn("TransactionType", "Process type", new TransactionTypeDataGridViewCell());
                            DataGridView_AddColumn("RoutingSetting", "Use existing routings", new UseExistingRoutingsDataGridViewCell());
                            DataGridView_AddColumn("RoutingSetting", "Retry on failure", new RetryOnFailureDataGridViewCell());
                            DataGridView_AddColumn("RoutingSetting", "DNS autodiscovery", new DnsAutoDiscoveryDataGridViewCell());
                            DataGridView_AddColumn("RoutingSetting", "Save autodiscovery", new SaveAutoDiscoveryDataGridViewCell());
                            DataGridView_AddColumn("RoutingSetting", "Suppress NDR if failed", new SuppressNDRIfFailedDataGridViewCell());
                            DataGridView_AddColumn("TransactionGUID", "Transaction guid", new GuidDateTimeDataGridViewCell());
                            columnsCreated = true;
                        }
                    }


                    // Mail from must match first. After that at least one recipient must match,
                    // and then the optional date bounds are applied in order. An entry with no
                    // recipients never passes, because the loop never sets canInclude, even when
                    // the recipient field is empty.
                    if (inboundEntry != null)
                    {
                        // compare on the grounds of search criterials

                        // mail from
                        bool canInclude = CompareStringWithTransactionData(
                            matchMailFrom,
                            MailStrategy.ConvertToEmailAddress(inboundEntry.MailFrom),
                            _cbMailFromMatchType);
                        if (canInclude)
                        {
                            // recipients
                            canInclude = false;
                            for (int i = 0, iLen = inboundEntry.Recipients.Count; i != iLen; ++i)
                            {
                                if (CompareStringWithTransactionData(matchRcptTo,
                                    MailStrategy.ConvertToEmailAddress(inboundEntry.Recipients[i]),
                                    _cbRcptToMatchType))
                                {
                                    canInclude = true;
                                    break;
                                }
                            }
                            // from date
                            if (canInclude &&
                                _chkIncludeFromDate.Checked)
                            {
                                canInclude = inboundEntry.ReceiveTime.ToUniversalTime().Date >= fromDate;
                            }
                            // to date
                            if (canInclude &&
                                _chkIncludeToDate.Checked)
                            {
                                canInclude = inboundEntry.ReceiveTime.ToUniversalTime().Date <= toDate;
                            }
                        }
                        if (canInclude)
                        {
                            inboundMatches.Add(new InboundTransactionDataManager(inboundEntry, isLegacy));
                        }
                    }
                    else if (outboundEntry != null)
                    {
                        bool canInclude = CompareStringWithTransactionData(
                            matchMailFrom,
                            MailStrategy.ConvertToEmailAddress(outboundEntry.MailFrom),
                            _cbMailFromMatchType);
                        if (canInclude)
                        {
                            // recipients
                            canInclude = false;
                            for (int i = 0, iLen = outboundEntry.MailTo.Count; i != iLen; ++i)
                            {
                                if (CompareStringWithTransactionData(matchRcptTo,
                                    MailStrategy.ConvertToEmailAddress(outboundEntry.MailTo[i]),
                                    _cbRcptToMatchType))
                                {
                                    canInclude = true;
                                    break;
                                }
                            }
                            // from date
                            if (canInclude &&
                                _chkIncludeFromDate.Checked)
                            {
                                canInclude = outboundEntry.UtcCreateTime.ToUniversalTime().Date >= fromDate;
                            }
                            // to date
                            if (canInclude &&
                                _chkIncludeToDate.Checked)
                            {
                                canInclude = outboundEntry.UtcCreateTime.ToUniversalTime().Date <= toDate;
                            }
                        }
                        if (canInclude)
                        {
                            outboundMatches.Add(new OutboundTransactionDataManager(outboundEntry, isLegacy));
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    // Whichever entry was loaded is disposed here after every file, whether it
                    // matched, was skipped or threw.
                    if (inboundEntry != null)
                    {
                        inboundEntry.Dispose();
                        inboundEntry = null;
                    }
                    if (outboundEntry != null)
                    {
                        outboundEntry.Dispose();
                        outboundEntry = null;
                    }
                }
            }
            // Only one list can be non-empty because the mode is locked to one side, so the check
            // order only decides which list is bound.
            if (inboundMatches.Count > 0)
            {
                _dgTransactionView.DataSource = inboundMatches;
            }
            else if (outboundMatches.Count > 0)
            {
                _dgTransactionView.DataSource = outboundMatches;
            }
            else
            {
                _dgTransactionView.DataSource = null;
            }
            // append the checkbox column after
            // setting the datasource

            if (_dgTransactionView.DataSource != null)
            {
                // add checkbox column
                DataGridViewCheckBoxColumn colCheckbox = new DataGridViewCheckBoxColumn();
                _dgTransactionView.Columns.Insert(0, colCheckbox);
            }
            _dgTransactionView.ResumeLayout();
        }

        /// <summary>
        /// Returns true when the criterion is empty, so an empty text box matches everything.
        /// Otherwise the combo box's selected text picks the comparison, and these case labels must
        /// equal the item strings added in InitializeComponent. Selected text that matches none of
        /// the cases also falls through to true.
        /// </summary>
        private static bool CompareStringWithTransactionData(
            string matchString, 
            string data, 
            ComboBox matchComboBox)
        {
            if (matchString.Length != 0)
            {
                switch (matchComboBox.SelectedItem.ToString())
                {
                    case "Exact match":
                        return Functions.StringCompareIgnoreCase(matchString, data);
                    case "Starts with":
                        // The argument order is reversed from the exact match: the stored value is
                        // tested against the typed text as its prefix, so "sales" typed with
                        // "Starts with" matches any stored value that begins with "sales".
                        return Functions.StringStartsWith(data, matchString, true);
                    case "Ends with":
                        return Functions.StringEndsWith(data, matchString, true);
                }
            }
            return true;
        }

        /// <summary>
        /// Gathers the row indexes whose check box in column 0 is ticked and uses each one as an
        /// index into the bound list, so it relies on the grid rows being in the same order as that
        /// list. The folder dialog only opens when at least one row is ticked. Nothing is written
        /// when the chosen folder does not exist.
        /// </summary>
        private void _btnExport_Click(object sender, EventArgs e)
        {
            // Only one of these casts succeeds, depending on which kind of list the last search
            // bound. With no binding both are null, and the loop below does nothing.
            List<InboundTransactionDataManager> inboundTransactions = _dgTransactionView.DataSource as List<InboundTransactionDataManager>;
            List<OutboundTransactionDataManager> outboundTransactions = _dgTransactionView.DataSource as List<OutboundTransactionDataManager>;
            List<int> selectionList = new List<int>();
            // enumerate over selected items
            int index = 0;
            foreach (DataGridViewRow row in _dgTransactionView.Rows)
            {
                // Convert.ToBoolean turns an unset check box value (null) into false, so rows the
                // user never touched are not selected.
                if (Convert.ToBoolean(row.Cells[0].Value))
                {
                    selectionList.Add(index);
                }
                ++index;
            }
            // construct eml files for selected items
            if (selectionList.Count != 0 &&
                _dlgExportDirectory.ShowDialog(_parentForm) == DialogResult.OK)
            {
                string destination = _dlgExportDirectory.SelectedPath;
                if (Directory.Exists(destination))
                {
                    foreach (int indexT in selectionList)
                    {
                        if (inboundTransactions != null)
                        {
                            // Each manager reads from the directory of the last search and writes
                            // into the chosen folder.
                            inboundTransactions[indexT].Export(_queueDirectory, destination);
                        }
                        else if (outboundTransactions != null)
                        {
                            outboundTransactions[indexT].Export(_queueDirectory, destination);
                        }
                    }
                    // show result
                    MessageBox.Show(_parentForm, "Export completed", "");
                }
            }
        }

        /// <summary>
        /// Opens the selected transaction's message in a modal viewer. Clicks on the check box
        /// column (index 0) and on the header row (row index -1) are ignored, and the row index is
        /// used directly as the index into the bound list.
        /// </summary>
        private void _dgTransactionView_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex != 0 && e.RowIndex >= 0)
            {
                using (EmlViewForm viewForm = new EmlViewForm())
                {
                    List<InboundTransactionDataManager> inboundTransactions = _dgTransactionView.DataSource as List<InboundTransactionDataManager>;
                    List<OutboundTransactionDataManager> outboundTransactions = _dgTransactionView.DataSource as List<OutboundTransactionDataManager>;
                    if (inboundTransactions != null)
                    {
                        viewForm.Eml = inboundTransactions[e.RowIndex].GetEml(_queueDirectory);
                    }
                    else if (outboundTransactions != null)
                    {
                        viewForm.Eml = outboundTransactions[e.RowIndex].GetEml(_queueDirectory);
                    }
                    viewForm.ShowDialog(this.Parent);
                }
            }
        }

        /// <summary>
        /// Creates a bound column whose cell template decides both the declared value type and how
        /// CellFormatting renders the value. The column reads the property whose name is given.
        /// </summary>
        private void DataGridView_AddColumn(string propertyName, string headerText, DataGridViewCell template)
        {
            DataGridViewColumn column = new DataGridViewColumn();
            column.CellTemplate = template;
            column.HeaderText = headerText;
            column.DataPropertyName = propertyName;
            _dgTransactionView.Columns.Add(column);
        }

        /// <summary>
        /// Declares the bound value as a list of strings shown as a string; CellFormatting joins
        /// the list into one line.
        /// </summary>
        private sealed class RcptToDataGridViewCell : DataGridViewTextBoxCell
        {
            public override Type FormattedValueType
            {
                get { return typeof(string); }
            }
            public override Type ValueType
            {
                get
                {
                    return typeof(List<string>);
                }
            }
        }

        /// <summary>
        /// Bound to the whole sender data object; the formatting handler shows only its IP address.
        /// </summary>
        private sealed class SenderIPDataGridViewCell : DataGridViewTextBoxCell
        {
            public override Type FormattedValueType
            {
                get { return typeof(string); }
            }

            public override Type ValueType
            {
                get
                {
                    return typeof(MailFilterSenderData);
                }
            }
        }

        /// <summary>
        /// Bound to the same sender data object as the IP column; this template makes the
        /// formatting handler show the HELO name instead.
        /// </summary>
        private sealed class HeloNameDataGridViewCell : DataGridViewTextBoxCell
        {
            public override Type FormattedValueType
            {
                get { return typeof(string); }
            }

            public override Type ValueType
            {
                get
                {
                    return typeof(MailFilterSenderData);
                }
            }
        }

        /// <summary>
        /// Tags date columns so the value is shown in UTC with milliseconds.
        /// </summary>
        private sealed class DateTimeDataGridViewCell : DataGridViewTextBoxCell
        {
            public override Type FormattedValueType
            {
                get { return typeof(string); }
            }

            public override Type ValueType
            {
                get
                {
                    return typeof(DateTime);
                }
            }
        }

        /// <summary>
        /// Tags the transaction type column; the formatting handler turns the enum flags into one
        /// of three labels.
        /// </summary>
        private sealed class TransactionTypeDataGridViewCell : DataGridViewTextBoxCell
        {
            public override Type FormattedValueType
            {
                get { return typeof(string); }
            }
            public override Type ValueType
            {
                get
                {
                    return typeof(OutboundTransactionTypeEnum);
                }
            }
        }
        /// <summary>
        /// A check box cell that declares the routing enum as its value type. Each sealed subclass
        /// below picks one flag, which the formatting handler turns into the check box's true or
        /// false.
        /// </summary>
        private class RoutingSettingsDataGridViewCell : DataGridViewCheckBoxCell
        {
            public override Type ValueType
            {
                get
                {
                    return typeof(RoutingSettingEnum);
                }
            }
        }

        /// <summary>
        /// These empty subclasses exist only so the formatting handler can tell the five
        /// RoutingSetting columns apart by their template type.
        /// </summary>
        private sealed class UseExistingRoutingsDataGridViewCell : RoutingSettingsDataGridViewCell
        { }
        private sealed class DnsAutoDiscoveryDataGridViewCell : RoutingSettingsDataGridViewCell
        { }
        private sealed class SaveAutoDiscoveryDataGridViewCell : RoutingSettingsDataGridViewCell
        { }
        private sealed class RetryOnFailureDataGridViewCell : RoutingSettingsDataGridViewCell
        { }
        private sealed class SuppressNDRIfFailedDataGridViewCell : RoutingSettingsDataGridViewCell
        { }
        
        /// <summary>
        /// Tags the transaction guid column; the formatting handler prints the guid in the "N"
        /// format, which is 32 hex digits with no hyphens.
        /// </summary>
        private sealed class GuidDateTimeDataGridViewCell : DataGridViewTextBoxCell
        {
            public override Type ValueType
            {
                get
                {
                    return typeof(Guid);
                }
            }
        }

        /// <summary>
        /// Picks a rendering by the type of the column's cell template and sets FormattingApplied
        /// so the grid uses the new value as it is. Columns that match none of the branches, such
        /// as Mail from and the check box column, keep the grid's default formatting.
        /// </summary>
        private void _dgTransactionView_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (_dgTransactionView.Columns[e.ColumnIndex].CellTemplate is RcptToDataGridViewCell)
            {
                List<string> recipients = e.Value as List<string>;
                if (recipients != null)
                {
                    StringBuilder sb = new StringBuilder(256);
                    // Joins recipients with ';' and no spaces, so ["one", "two"] becomes
                    // "one;two". A value that is not a string list drops out of this branch
                    // unformatted.
                    for (int i = 0, iLen = recipients.Count; i != iLen; ++i)
                    {
                        if (i != 0)
                        {
                            sb.Append(';');
                        }
                        sb.Append(recipients[i]);
                    }
                    e.Value = sb.ToString();
                    e.FormattingApplied = true;
                    return;
                }
            }
            else if (_dgTransactionView.Columns[e.ColumnIndex].CellTemplate is SenderIPDataGridViewCell)
            {
                MailFilterSenderData senderData = e.Value as MailFilterSenderData;
                e.Value = senderData.SenderIPAddress.ToString();
                e.FormattingApplied = true;
                return;
            }
            else if (_dgTransactionView.Columns[e.ColumnIndex].CellTemplate is HeloNameDataGridViewCell)
            {
                MailFilterSenderData senderData = e.Value as MailFilterSenderData;
                e.Value = senderData.HeloName;
                e.FormattingApplied = true;
                return;
            }
            else if (_dgTransactionView.Columns[e.ColumnIndex].CellTemplate is DateTimeDataGridViewCell)
            {
                e.Value = Conversion.ToStringWithMilliseconds(((DateTime)e.Value).ToUniversalTime());
                e.FormattingApplied = true;
                return;
            }
            else if (_dgTransactionView.Columns[e.ColumnIndex].CellTemplate is TransactionTypeDataGridViewCell)
            {
                // Processed is tested first, so a value with both Processed and Bypassed set is
                // shown as "Processed". A value with neither flag is shown as "None".
                if (EnumHelper<Enum>.CheckFlag((OutboundTransactionTypeEnum)e.Value, OutboundTransactionTypeEnum.Processed))
                {
                    e.Value = "Processed";
                }
                else if (EnumHelper<Enum>.CheckFlag((OutboundTransactionTypeEnum)e.Value, OutboundTransactionTypeEnum.Bypassed))
                {
                    e.Value = "Bypassed";
                }
                else
                {
                    e.Value = "None";
                }
                e.FormattingApplied = true;
                return;
            }
            else if (_dgTransactionView.Columns[e.ColumnIndex].CellTemplate is SuppressNDRIfFailedDataGridViewCell)
            {
                // Each routing column returns a bool for its own flag, which the check box cell
                // displays as ticked or not.
                e.Value = EnumHelper<Enum>.CheckFlag((RoutingSettingEnum)e.Value, RoutingSettingEnum.SuppressNDRIfFailed);
                e.FormattingApplied = true;
                return;
            }
            else if (_dgTransactionView.Columns[e.ColumnIndex].CellTemplate is RetryOnFailureDataGridViewCell)
            {
                e.Value = EnumHelper<Enum>.CheckFlag((RoutingSettingEnum)e.Value, RoutingSettingEnum.RetryOnFailure);
                e.FormattingApplied = true;
                return;
            }
            else if (_dgTransactionView.Columns[e.ColumnIndex].CellTemplate is SaveAutoDiscoveryDataGridViewCell)
            {
                e.Value = EnumHelper<Enum>.CheckFlag((RoutingSettingEnum)e.Value, RoutingSettingEnum.SaveAutoDiscoveryResult);
                e.FormattingApplied = true;
                return;
            }
            else if (_dgTransactionView.Columns[e.ColumnIndex].CellTemplate is DnsAutoDiscoveryDataGridViewCell)
            {
                e.Value = EnumHelper<Enum>.CheckFlag((RoutingSettingEnum)e.Value, RoutingSettingEnum.AutoDiscoveryUsingDns);
                e.FormattingApplied = true;
                return;
            }
            else if (_dgTransactionView.Columns[e.ColumnIndex].CellTemplate is UseExistingRoutingsDataGridViewCell)
            {
                e.Value = EnumHelper<Enum>.CheckFlag((RoutingSettingEnum)e.Value, RoutingSettingEnum.UseExistingRoutings);
                e.FormattingApplied = true;
                return;
            }
            else if (_dgTransactionView.Columns[e.ColumnIndex].CellTemplate is GuidDateTimeDataGridViewCell)
            {
                e.Value = ((Guid)e.Value).ToString("N");
                e.FormattingApplied = true;
            }
        }

        /// <summary>
        /// Starts the service again only when disposing managed resources and only if a search in
        /// this panel stopped it; after that the designer components and the base control are
        /// disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && _serviceStopped)
            {
                SolutionServiceHelper.StartPellaLorService();
            }
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The match combo box item strings set up here must stay identical to the
        /// case labels in CompareStringWithTransactionData, and the grid's double-click and the two
        /// button click handlers are attached here.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new Label();
            this._txtMailFrom = new TextBox();
            this.label2 = new Label();
            this._txtRcptTo = new TextBox();
            this.Date = new Label();
            this._pickerFromDate = new DateTimePicker();
            this._btnSearch = new Button();
            this._dgTransactionView = new DataGridView();
            this._cbMailFromMatchType = new ComboBox();
            this._chkIncludeFromDate = new CheckBox();
            this._cbRcptToMatchType = new ComboBox();
            this.label3 = new Label();
            this._pickerToDate = new DateTimePicker();
            this._chkIncludeToDate = new CheckBox();
            this._btnExport = new Button();
            this._dlgExportDirectory = new FolderBrowserDialog();
            ((ISupportInitialize)(this._dgTransactionView)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(3, 6);
            this.label1.Name = "label1";
            this.label1.Size = new Size(55, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Mail From:";
            // 
            // _txtMailFrom
            // 
            this._txtMailFrom.Location = new Point(65, 3);
            this._txtMailFrom.Name = "_txtMailFrom";
            this._txtMailFrom.Size = new Size(440, 20);
            this._txtMailFrom.TabIndex = 0;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(3, 32);
            this.label2.Name = "label2";
            this.label2.Size = new Size(49, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "Rcpt To:";
            // 
            // _txtRcptTo
            // 
            this._txtRcptTo.Location = new Point(65, 29);
            this._txtRcptTo.Name = "_txtRcptTo";
            this._txtRcptTo.Size = new Size(440, 20);
            this._txtRcptTo.TabIndex = 2;
            // 
            // Date
            // 
            this.Date.AutoSize = true;
            this.Date.Location = new Point(3, 61);
            this.Date.Name = "Date";
            this.Date.Size = new Size(59, 13);
            this.Date.TabIndex = 0;
            this.Date.Text = "Date From:";
            // 
            // _pickerFromDate
            // 
            this._pickerFromDate.Location = new Point(65, 58);
            this._pickerFromDate.Name = "_pickerFromDate";
            this._pickerFromDate.Size = new Size(440, 20);
            this._pickerFromDate.TabIndex = 4;
            // 
            // _btnSearch
            // 
            this._btnSearch.Location = new Point(430, 108);
            this._btnSearch.Name = "_btnSearch";
            this._btnSearch.Size = new Size(75, 23);
            this._btnSearch.TabIndex = 6;
            this._btnSearch.Text = "Search";
            this._btnSearch.UseVisualStyleBackColor = true;
            this._btnSearch.Click += new EventHandler(this._btnSearch_Click);
            // 
            // _dgTransactionView
            // 
            this._dgTransactionView.AllowUserToAddRows = false;
            this._dgTransactionView.AllowUserToDeleteRows = false;
            this._dgTransactionView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this._dgTransactionView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this._dgTransactionView.Location = new Point(6, 137);
            this._dgTransactionView.MultiSelect = false;
            this._dgTransactionView.Name = "_dgTransactionView";
            this._dgTransactionView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this._dgTransactionView.ShowCellErrors = false;
            this._dgTransactionView.ShowCellToolTips = false;
            this._dgTransactionView.ShowEditingIcon = false;
            this._dgTransactionView.ShowRowErrors = false;
            this._dgTransactionView.Size = new Size(731, 282);
            this._dgTransactionView.TabIndex = 7;
            this._dgTransactionView.CellDoubleClick += new DataGridViewCellEventHandler(this._dgTransactionView_CellDoubleClick);
            // 
            // _cbMailFromMatchType
            // 
            this._cbMailFromMatchType.FormattingEnabled = true;
            this._cbMailFromMatchType.Items.AddRange(new object[] {
            "Exact match",
            "Starts with",
            "Ends with"});
            this._cbMailFromMatchType.Location = new Point(511, 3);
            this._cbMailFromMatchType.Name = "_cbMailFromMatchType";
            this._cbMailFromMatchType.Size = new Size(121, 21);
            this._cbMailFromMatchType.TabIndex = 8;
            this._cbMailFromMatchType.Text = "Exact match";
            // 
            // _chkIncludeFromDate
            // 
            this._chkIncludeFromDate.AutoSize = true;
            this._chkIncludeFromDate.Location = new Point(512, 60);
            this._chkIncludeFromDate.Name = "_chkIncludeFromDate";
            this._chkIncludeFromDate.Size = new Size(107, 17);
            this._chkIncludeFromDate.TabIndex = 9;
            this._chkIncludeFromDate.Text = "Include in search";
            this._chkIncludeFromDate.UseVisualStyleBackColor = true;
            // 
            // _cbRcptToMatchType
            // 
            this._cbRcptToMatchType.FormattingEnabled = true;
            this._cbRcptToMatchType.Items.AddRange(new object[] {
            "Exact match",
            "Starts with",
            "Ends with"});
            this._cbRcptToMatchType.Location = new Point(511, 29);
            this._cbRcptToMatchType.Name = "_cbRcptToMatchType";
            this._cbRcptToMatchType.Size = new Size(121, 21);
            this._cbRcptToMatchType.TabIndex = 8;
            this._cbRcptToMatchType.Text = "Exact match";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(3, 85);
            this.label3.Name = "label3";
            this.label3.Size = new Size(49, 13);
            this.label3.TabIndex = 0;
            this.label3.Text = "Date To:";
            // 
            // _pickerToDate
            // 
            this._pickerToDate.Location = new Point(65, 82);
            this._pickerToDate.Name = "_pickerToDate";
            this._pickerToDate.Size = new Size(440, 20);
            this._pickerToDate.TabIndex = 4;
            // 
            // _chkIncludeToDate
            // 
            this._chkIncludeToDate.AutoSize = true;
            this._chkIncludeToDate.Location = new Point(512, 84);
            this._chkIncludeToDate.Name = "_chkIncludeToDate";
            this._chkIncludeToDate.Size = new Size(107, 17);
            this._chkIncludeToDate.TabIndex = 9;
            this._chkIncludeToDate.Text = "Include in search";
            this._chkIncludeToDate.UseVisualStyleBackColor = true;
            // 
            // _btnExport
            // 
            this._btnExport.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this._btnExport.Location = new Point(6, 419);
            this._btnExport.Name = "_btnExport";
            this._btnExport.Size = new Size(90, 23);
            this._btnExport.TabIndex = 10;
            this._btnExport.Text = "Export selected";
            this._btnExport.UseVisualStyleBackColor = true;
            this._btnExport.Click += new EventHandler(this._btnExport_Click);
            // 
            // SearchPanel
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this._btnExport);
            this.Controls.Add(this._chkIncludeToDate);
            this.Controls.Add(this._chkIncludeFromDate);
            this.Controls.Add(this._cbRcptToMatchType);
            this.Controls.Add(this._cbMailFromMatchType);
            this.Controls.Add(this._dgTransactionView);
            this.Controls.Add(this._btnSearch);
            this.Controls.Add(this._pickerToDate);
            this.Controls.Add(this.label3);
            this.Controls.Add(this._pickerFromDate);
            this.Controls.Add(this.Date);
            this.Controls.Add(this._txtRcptTo);
            this.Controls.Add(this.label2);
            this.Controls.Add(this._txtMailFrom);
            this.Controls.Add(this.label1);
            this.Name = "SearchPanel";
            this.Size = new Size(740, 445);
            ((ISupportInitialize)(this._dgTransactionView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
