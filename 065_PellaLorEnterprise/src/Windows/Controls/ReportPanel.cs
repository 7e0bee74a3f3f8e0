using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace PellaLor.Enterprise.Windows.Controls
{
	/// <summary>
	/// Scrolling list of items stacked top to bottom with 5-pixel gaps. Controls[0] is always a 1x1
	/// label kept below the last item and scrolled into view to reach the bottom.
	/// </summary>
	public class ReportPanel : Panel
	{
		private System.ComponentModel.Container components = null;
		protected string _resourcePath = null;
		protected Label _dummyLabel = new Label();
		protected bool _autoScrollToBottom = false;
		protected bool _isRecalculatingPositions = false;
		private bool _scrollNotificationDisabled = false;

		public delegate void HScroll(object sender, EventArgs e);
		public delegate void VScroll(object sender, EventArgs e);

		public event HScroll OnHScroll;
		public event VScroll OnVScroll;

		public ReportPanel()
		{
			// Required by WinForm designer
			InitializeComponent();

			AutoScroll = true;
			_resourcePath = "PellaLor.Enterprise.Windows.Resources.";
		}

		public ReportPanel(string resourcePath)
		{
			// Required by WinForm designer
			InitializeComponent();

			AutoScroll = true;
			_resourcePath = resourcePath;
		}

		// clean up any resources being used
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}

			base.Dispose(disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			_dummyLabel.Location = new System.Drawing.Point(0,0);
			_dummyLabel.Size = new System.Drawing.Size(1,1);
			Controls.Add (_dummyLabel);
		}
	
		public void Clear()
		{
			// Notifications are off so that OnResize and WndProc do not lay out a half-rebuilt
			// list. Controls.Clear also removes the label, which InitializeComponent re-adds at
			// index 0.
			_scrollNotificationDisabled = true;
			SuspendLayout();
			Control[] removed = new Control[Controls.Count];
			Controls.CopyTo(removed, 0);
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
			AutoScrollMinSize = new System.Drawing.Size(0,0);
			InitializeComponent();
			Invalidate();
			Update();
			ResumeLayout();
			_scrollNotificationDisabled = false;
		}

		public bool AutoScrollToBottom
		{
			get { return _autoScrollToBottom; }
			set { _autoScrollToBottom = value; }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if (!_isRecalculatingPositions)
			{
				base.OnPaint (e);
			}
		}

		public int Count
		{
			// Minus one for the label at index 0.
			get { return Controls.Count - 1; }
		}

		public ReportPanelItem AddItem(ReportPanelItem.ItemStatus status, string header)
		{
			SuspendLayout();

			int idx = Count;
			// For example, a previous item ending at 40 puts the new one at 45.
			int top = idx == 0?0:GetItem(idx-1).Bottom + 5; 

			ReportPanelItem item = new ReportPanelItem(_resourcePath, status, header);
			item.Name = "_reportPanelItem" + idx;

			Size size = AutoScrollMinSize;
				
			item.Location = new Point(0, top);
			Controls.Add(item);
			item.CalculateSize();			
			// Attached after the first CalculateSize, so the initial sizing does not trigger a
			// relayout.
			item.OnControlResize += new EventHandler(RecalculateLocations);

			// increase the scroll size to be suffice to show ALL panels
			size.Height = top;
			AutoScrollMinSize = size;

			ResumeLayout();

			return item;
		}

		public ReportPanelItem GetItem(int idx)
		{
			if ( idx < Count )
				return Controls[idx+1] as ReportPanelItem;
			return null;
		}
		
		private void RecalculateLocations(object sender, EventArgs e)
		{
			SuspendLayout();
			
			int width = 0;
			int height = 0;

			// items are added on index 1 and above.
			// first item (0) is an empty label to allow auto scroll to bottom
			int count = Count;
			ReportPanelItem item = null;
			for ( int i = 0; i != count; i++)
			{
				item = GetItem( i );
				if ( item != null )
				{
					height += item.Height;
					if (width<item.Width) width = item.Width;

					// sender is the control that generated the event.
					// aka. the control which changed its Height or Width
					if ( item == (ReportPanelItem)sender )
					{
						int top = item.Bottom;
						// Only the items after the one that changed are moved, each 5 pixels below
						// the one above.
						for (int j = i+1; j != Count; j ++)
						{
							item = GetItem( j );
							item.Top = top + 5;
							top = item.Bottom;
							height += item.Height;
						}
						// The label sits 1 pixel below the last item, so scrolling it into view
						// reveals the bottom.
						_dummyLabel.Top = top + 1;
						height ++;

						Size size = AutoScrollMinSize;
						size.Height = height + 5;
						AutoScrollMinSize = size;
						break;
					}
				}				
			}
			
			bool hasResized;
			for ( int i = 0; i != count; i++)
			{
				item = GetItem( i );
				if ( item != null )
				{
					hasResized = item.Width != width;
					if (hasResized)  item.Width = width;
					// An item whose width changed raises OnControlResize and reruns this layout;
					// unchanged items are remeasured silently.
					item.CalculateSize(hasResized);
				}				
			}

			if (_autoScrollToBottom)
			{
				ScrollControlIntoView(_dummyLabel);
				if (Parent != null) Parent.Invalidate();
			}

			ResumeLayout();
		}
		
		/// <summary>
		/// This is handled here to update the drawing when
		/// the window is resized.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnResize(EventArgs e)
		{
			if (!_scrollNotificationDisabled)
			{
				// A null sender matches no item, so only the width pass and the scrolling run.
				RecalculateLocations(null, EventArgs.Empty);
			}
			base.OnResize (e);
		}

		/// <summary>
		/// Overridden window procedure
		/// handles scroll messages by raising the scroll events
		/// or repainting the parent
		/// </summary>
		/// <param name="m"></param>
		protected override void WndProc(ref Message m)
		{
			if (!_scrollNotificationDisabled)
			{
				switch (m.Msg)
				{
					case 0x114:	// WM_HSCROLL_MSG
					{
						if (OnHScroll != null)
						{
							OnHScroll(this, EventArgs.Empty);
						}
						else 
						{
							this.Parent.Invalidate();
						}							
					}
					break;

					case 0x115:	// WM_VSCROLL_MSG
					{
						if (OnVScroll != null)
						{
							OnVScroll(this, EventArgs.Empty);
						}
						else 
						{
							this.Parent.Invalidate();
						}
					}
					break;

					default: break;
				}
			}
			// Scroll messages always reach the base procedure; the event or parent repaint only
			// runs first.
			base.WndProc(ref m);
		}
	
	}

	///<summary>
	/// Providing a simple design-time UI for control
	///</summary>
	public class ReportPanelDesigner : System.Windows.Forms.Design.ControlDesigner 
	{
		public ReportPanelDesigner() 
			: base() 
		{
		}

		///<summary>
		/// Hiding a few irrelevant properties
		///</summary>
		protected override void PostFilterProperties(System.Collections.IDictionary Properties) 
		{
			Properties.Remove("AutoScroll");
		}
	
	}
}
