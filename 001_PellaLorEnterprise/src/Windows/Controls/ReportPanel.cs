using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace PellaLor.Enterprise.Windows.Controls
{
	public class ReportPanel : System.Windows.Forms.Panel
	{
		private System.ComponentModel.Container components;

		/// <summary>
		/// This prefix is passed to every item this panel creates.
		/// </summary>
		protected string _resourcePath;
				protected bool _isRecalculatingPositions;		protected bool _autoScrollToBottom;
		protected Label _dummyLabel = new Label();
		private bool _scrollNotificationDisabled;


		public delegate void HScroll(object sender, EventArgs e);
		public event HScroll OnHScroll;

		public delegate void VScroll(object sender, EventArgs e);
		public event VScroll OnVScroll;

		/// <summary>
		/// Initialized with hard-coded path to resources
		/// </summary>
		public ReportPanel()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			AutoScroll = true;
			_resourcePath = "PellaLor.Enterprise.Windows.Resources.";
		}

		/// <summary>
		/// Initialized with specific resource bundle name
		/// </summary>
		public ReportPanel(string resourcePath)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			AutoScroll = true;
			_resourcePath = resourcePath;
		}

		/// <summary>
		/// Clean all resources used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			// ReportPanel.
			components = new System.ComponentModel.Container();
			///
			/// Dummy label.
			/// 
			_dummyLabel.Location = new System.Drawing.Point(0, 0);
			_dummyLabel.Size = new System.Drawing.Size(1, 1);
			Controls.Add(_dummyLabel);
		}
		#endregion

		public void Clear()
		{
			// Stops OnResize and the scroll messages from acting while the children are removed
			// and the dummy label is added back. Without the dummy label, Count would be -1.
			_scrollNotificationDisabled = true;

			SuspendLayout();

			/// Destroy all children.
			Control[] removed = new Control[Controls.Count];
			for (int i = 0; i < removed.Length; i++)
			{
				removed[i] = Controls[i];
			}
			Controls.Clear();
			foreach (Control c in removed)
			{
				ReportPanelItem item = c as ReportPanelItem;
				if (item != null)
				{
					item.OnControlResize -= new EventHandler(RecalculateLocations);
					item.Dispose();
				}
			}

			/// Clean up scroll state.
			AutoScrollMinSize = new Size(0, 0);

			/// Recreate dummy control.
			InitializeComponent();

			Invalidate();
			Update();
			ResumeLayout();

			_scrollNotificationDisabled = false;
		}

		public bool AutoScrollToBottom
		{
			get
			{
				return _autoScrollToBottom;
			}
			set
			{
				_autoScrollToBottom = value;
			}
		}

		/// <summary>
		/// Override this to suppress paint code during a
		/// recalculation cycle.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			if (!_isRecalculatingPositions)
			{
				base.OnPaint (e);
			}
		}

		/// <summary>
		/// Count of children not including the dummy control.
		/// </summary>
		public int Count
		{
			get { return Controls.Count - 1; }
		}

		/// <summary>
		/// Create one report panel item and
		/// add it to the end of the list.
		/// </summary>
		public ReportPanelItem AddItem(ReportPanelItem.ItemStatus status, string header)
		{
			SuspendLayout();

			int idx = Count;
			// Items are stacked with a 5-pixel gap. For example, if the previous item's bottom is
			// 120, the new item's top is 125.
			int top = (idx == 0) ? 0 : GetItem(idx - 1).Bottom + 5;
			ReportPanelItem item = new ReportPanelItem(_resourcePath, status, header);
			item.Name = "_reportPanelItem" + idx;
			Size s = AutoScrollMinSize;
			item.Location = new Point(0, top);
			Controls.Add(item);
			item.CalculateSize();
			// The handler is attached only after CalculateSize, so a resize during this first
			// sizing does not reach RecalculateLocations.
			item.OnControlResize += new EventHandler(RecalculateLocations);
			s.Height = top;
			AutoScrollMinSize = s;

			ResumeLayout();

			return item;
		}

		/// <summary>
		/// Get a reference to the 'idx'-th child.
		/// </summary>
		public ReportPanelItem GetItem(int idx)
		{
			if (idx < Count)
			{
				// Index 0 always holds the dummy label, so item idx sits at Controls[idx + 1], and
				// an index at or past Count returns null.
				return Controls[idx + 1] as ReportPanelItem;
			}
			return null;
		}

		/// <summary>
		/// Recalculate vertical scrolling span for entire
		/// list of children.
		/// </summary>
		private void RecalculateLocations(object sender, EventArgs e)
		{
			SuspendLayout();

			int w = 0;
			int h = 0;
			int count = Count;
			ReportPanelItem item = null;
			for (int i = 0; i != count; i++)
			{
				item = GetItem(i);
				if (item != null)
				{
					h += item.Height;
					if (w < item.Width)
					{
						w = item.Width;
					}
					// When called from OnResize, sender is null and never matches an item. Then
					// only the width pass below runs, and the positions and scroll span stay as
					// they were.
					if (item == sender as ReportPanelItem)
					{
						///
						/// aha, we found the culprit, that resized itself 
						///
						int top = item.Bottom;
						for (int j = i + 1; j != Count; j++)
						{
							item = GetItem(j);
							item.Top = top + 5;
							top = item.Bottom;
							h += item.Height;
						}

						/// 
						/// update bottom label for future use.
						/// 
						_dummyLabel.Top = top + 1;
						// Adds 1 for the one-pixel dummy label and 5 more for a bottom margin.
						h += 1;
						Size s = AutoScrollMinSize;
						s.Height = h + 5;

						AutoScrollMinSize = s;
						break;
					}
				}
			}

			///
			/// Resize all items to fill away all blank space.
			/// 
			for (int i = 0; i != count; i++)
			{
				item = GetItem(i);
				if (item != null)
				{
					// Every item takes the widest item's width, and CalculateSize is told whether
					// that width actually changed.
					bool sizeChanged = (item.Width != w);
					if (sizeChanged) 
					{
						item.Width = w;
					}
					item.CalculateSize(sizeChanged);
				}
			}

			///
			/// if "Autoscroll to Bottom" feature is requested.
			/// 
			if (_autoScrollToBottom)
			{
				// The dummy label sits just below the last item, so scrolling it into view reaches
				// the bottom.
				ScrollControlIntoView(_dummyLabel);
				if (Parent != null)
					Parent.Invalidate();
			}

			ResumeLayout();
		}

		/// <summary>
		/// Notice resizes of parent control and
		/// adjust ourselves accordingly.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			if (!_scrollNotificationDisabled)
			{
				RecalculateLocations(null, EventArgs.Empty);
			}
			base.OnResize (e);
		}

		/// <summary>
		/// Override to catch scroll events.
		/// NOTE: Child controls may get scroll events too.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			if (!_scrollNotificationDisabled)
			{
				switch (m.Msg)
				{
					// These are WM_HSCROLL and WM_VSCROLL. With no subscriber, the parent is
					// repainted instead.
					case 0x114:
						if (OnHScroll != null)
							OnHScroll (this, EventArgs.Empty);
						else
							Parent.Invalidate();
						break;
					case 0x115:
						if (OnVScroll != null)
							OnVScroll(this, EventArgs.Empty);
						else
							Parent.Invalidate();
						break;
				}
			}
			base.WndProc (ref m);
		}
	}
}
