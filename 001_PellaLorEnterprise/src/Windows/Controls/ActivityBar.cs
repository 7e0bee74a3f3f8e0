/*
 * Draws an animated indeterminate activity band that slides along a WinForms control. A Windows
 * Forms timer ticks every UpdateSpeed milliseconds. Each tick moves currentPos by ActivityStep of
 * the bar's width or height, then either wraps the band back to the start edge or reverses it, and
 * invalidates the control. OnPaint fills the background, clips inside the border, and draws a band
 * centred on currentPos as a solid or gradient fill. It can cut the band into blocks, then draws
 * the border. A docked transparent label shows Text over the bar.
 */
#region Using directives

using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Drawing2D;

#endregion


namespace PellaLor.Enterprise.Windows.Controls
{
	#region Activity Bar

	public class ActivityBar : UserControl
	{
		#region Member Variables

		/// <summary>
		/// In the Blocks styles, block boundaries repeat every BLOCK_SIZE + BLOCK_GAP = 14 pixels.
		/// Each boundary is painted as two one-pixel BackColor lines, which makes the 2-pixel gap.
		/// </summary>
		private const int BLOCK_SIZE = 12;
		private const int BLOCK_GAP = 2;

		private Container components = null;
		/// <summary>
		/// Centre of the activity band in pixels along the travel axis. It goes below zero and past
		/// the far edge so the band can slide fully in and out of view.
		/// </summary>
		private int currentPos;
		private System.Windows.Forms.Timer timer;

		private int updateSpeed;
		private double activityRatio;
		private double activityStep;
		private ActivityRenderStyle activityRenderStyle;
		private Color fillColor;
		private BorderStyle borderStyle;
		private Orientation orientation;
		private WrapStyle wrapStyle;
	
		// internal
		private bool isRebounding;

		/// <summary>
		/// Used only for the FixedSingle border. It is created by the first ForeColor assignment,
		/// which the constructor makes.
		/// </summary>
		private Pen outlinePen;
		private Label textLabel;
		/// <summary>
		/// Cached brush for the enabled background. It is rebuilt each time BackColor is set.
		/// </summary>
		private Brush backgroundBrush;


		#endregion


		#region Public Properties

		[Category("Appearance"), Browsable(true), Description("The background colour of the activity bar.")]
		public override Color BackColor
		{
			get
			{
				return base.BackColor;
			}

			set
			{
				base.BackColor = value;
				if(backgroundBrush != null) backgroundBrush.Dispose();
				// The previous brush is disposed before being replaced so each colour change
				// releases its GDI handle.
				backgroundBrush = new SolidBrush(BackColor);
				this.Invalidate();
			}
		}

        [Category("Appearance"), Browsable(true), Description("The foreground colour of the activity bar. Used to render single-style border and any label text.")]
		public override Color ForeColor
		{
			get
			{
				return base.ForeColor;
			}

			set
			{
				base.ForeColor = value;
				// textLabel must already exist here, which is why the constructor calls
				// InitializeComponent before assigning ForeColor.
				textLabel.ForeColor = value;
				if(outlinePen == null)
					outlinePen = new Pen(value);
				else
					outlinePen.Color = value;
				this.Invalidate();
			}
		}

        [Browsable(true), Category("Appearance"), Description("The colour used to fill the activity part of the activity bar.")]
		public Color FillColor
		{
			get
			{
				return this.fillColor;
			}

			set
			{
				fillColor = value;
				this.Invalidate();
			}
		}

		[Browsable(true), DefaultValue(BorderStyle.Fixed3D), Category("Appearance"), Description("The style of border used for the activity bar.")]
		public BorderStyle BorderStyle
		{
			get
			{
				return this.borderStyle;
			}

			set
			{
				borderStyle = value;
				this.Invalidate();
			}
		}

		[Browsable(true),  Description("Specifies the direction the activity animation travels."), Category("Appearance"), DefaultValue(Orientation.Horizontal)]
		public Orientation Orientation
		{
			get
			{
				return orientation;
			}

			set
			{
                // currentPos is measured along the current axis, so an old horizontal offset could
                // lie far beyond the new height; restarting at 0 avoids that.
                currentPos = 0;
				orientation = value;
				this.Invalidate();
			}
		}

        [Browsable(true), DefaultValue(WrapStyle.Wrap), Category("Appearance"), Description("Specifies how the activity portion of the activity bar wraps when it reaches the end of the bar.")]
		public WrapStyle WrapStyle
		{
			get
			{
				return this.wrapStyle;
			}

			set
			{
				// Clearing the flag makes the band move forward under the new style. Only the
				// Rebound branch of the tick handler ever clears it, so a Wrap bar left rebounding
				// would keep a negative step.
				this.isRebounding = false;
				wrapStyle = value;
			}
		}

		[Category("Appearance"), Browsable(true), Description("The text to display within the activity bar."), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public override string Text
		{
			get
			{
				return base.Text;
			}

			set
			{
				base.Text = value;
				textLabel.Text = value;
				this.Invalidate();
			}
		}


		[Category("Appearance"), Browsable(true), Description("The font used to render any text within the activity bar.")]
		public override Font Font
		{
			set
			{
				base.Font = value;
				textLabel.Font = value;
				this.Invalidate();
			}
		}

        [Category("Appearance"), Browsable(true), DefaultValue(ContentAlignment.MiddleCenter), Description("How activity bar label text should be aligned.")]
		public ContentAlignment TextAlign
		{
			get
			{
				return textLabel.TextAlign;
			}
			set
			{
				textLabel.TextAlign = value;
				this.Invalidate();
			}
		}
        
        [Browsable(true), Category("Appearance"), DefaultValue(0.7), Description("An activity:empty ratio dictating how much space is dedicated to the activity animation and how much is left empty.")]
		public double ActivityRatio
		{
			get
			{
				return activityRatio;
			}

			set
			{
				activityRatio = value;
				this.Invalidate();
			}
		}

        /// <summary>
        /// Fraction of the bar's length moved per tick. It is converted to whole pixels in the tick
        /// handler.
        /// </summary>
        [Browsable(true), Category("Appearance"), DefaultValue(0.05), Description("How far the activity bar should move on each update. 1 = 100%, 0.5 = 50% etc.")]
		public double ActivityStep
		{
			get
			{
				return activityStep;
			}

			set
			{
				activityStep = value;
			}
		}

        [Browsable(true), Category("Appearance"), DefaultValue(ActivityRenderStyle.GradientSolid), Description("How the activity portion of the bar is rendered.")]
		public ActivityRenderStyle ActivityRenderStyle
		{
			get
			{
				return activityRenderStyle;
			}

			set
			{
				activityRenderStyle = value;
				this.Invalidate();
			}
		}

        [Browsable(true), DefaultValue(50), Category("Appearance"), Description("How often, in milliseconds, the activity bar will be updated.")]
		public int UpdateSpeed
		{
			get
			{
				return updateSpeed;
			}

			set
			{
				updateSpeed = value;
				timer.Interval = UpdateSpeed;
				// Assigning UpdateSpeed also starts the timer outside the designer, so the
				// constructor's assignment is what starts the animation.
				timer.Enabled = !this.DesignMode;
			}
		}

		private bool IsHorizontal
		{
			get
			{
				return Orientation == Orientation.Horizontal;
			}
		}

		#endregion


		#region Constructors and Destructors

		public ActivityBar()
		{
			InitializeComponent();

			// Opaque and AllPaintingInWmPaint skip the separate background erase, so OnPaint must
			// cover the whole client area itself. DoubleBuffer removes flicker from the frequent
			// redraws.
			this.SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

			// The timer must exist before UpdateSpeed is assigned below, because that setter
			// writes timer.Interval.
			timer = new System.Windows.Forms.Timer();
			timer.Tick += new EventHandler(TimerEventProcessor);
			this.EnabledChanged += new EventHandler(ActivityBar_EnabledChanged);
			
			this.Size = new Size(100, 23);
			BackColor = SystemColors.Control;
			ForeColor = SystemColors.ControlText;
			FillColor = SystemColors.ActiveCaption;

			UpdateSpeed = 50;
			ActivityRatio = 0.7;
			ActivityStep = 0.05;
			this.ActivityRenderStyle = ActivityRenderStyle.GradientSolid;
			BorderStyle = BorderStyle.Fixed3D;
		}

		
		#endregion


		#region Event Handlers

		// get the length of the activity animation
		private int GetActivityLength()
		{
			// The length is rounded up to an even number so the half-length is exact. Example:
			// ratio 0.7 and width 173 give 121, which becomes 122, with half-length 61.
			int length = (int)(ActivityRatio * (IsHorizontal ? this.Width : this.Height));
                   if ((length % 2) != 0) length++;
                   return length;
		}

		// determine the length of the activity animation between 0 and the current position
		private int GetActivityPartLength()
		{
			// Distance from currentPos to each edge of the band.
			return GetActivityLength() / 2;

		}

		private void ActivityBar_EnabledChanged(object sender, EventArgs e)
		{
			// A disabled bar stops animating, and OnPaint then shows a plain grey fill.
			timer.Enabled = this.Enabled;
			this.Invalidate();
		}

		private void TimerEventProcessor(Object myObject, EventArgs myEventArgs) 
		{
			int size = IsHorizontal ? this.Width : this.Height;
			// Example: step 0.05 on width 173 gives 8 pixels per tick. On very small bars the cast
			// yields 0, which is bumped to 1 so the band still moves.
			int step = (int)(ActivityStep * size);

			if(step == 0) step++;
			if(isRebounding) step *= -1;

			currentPos += step;

			if(this.WrapStyle == WrapStyle.Rebound)
			{
				if(isRebounding)
				{
					// In Rebound mode the direction flips only once the centre passes 0 or the far
					// edge, so half the band slides out of view before it turns.
					if(currentPos < 0) isRebounding = false;
				}
				else
				{
					if(currentPos > size) isRebounding = true;
				}
			}
			else
			{
				int length = GetActivityPartLength();
				// In Wrap mode, once the centre is more than half a band past the end, the band
				// has fully left the bar and restarts just off the start edge. Example: width 173
				// and half-length 61 restart when currentPos exceeds 234, setting it to -61.
				if(currentPos > size + length) currentPos = -length;
			}

			this.Invalidate();

		}

		#endregion


		#region Public Methods

        // call at app termin to dispose unmanaged objects
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components != null) 
				{
					components.Dispose();
				}
				if(outlinePen != null) 
				{
					outlinePen.Dispose();
				}
				if(backgroundBrush != null) 
				{
					backgroundBrush.Dispose();
				}
				if(timer != null)
				{
					timer.Stop();
					// The handler is detached and the timer stopped before disposal so no tick can
					// fire on a disposed control.
					timer.Tick -= new EventHandler(TimerEventProcessor);
					timer.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.textLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// textLabel
			// 
			this.textLabel.BackColor = System.Drawing.Color.Transparent;
			this.textLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textLabel.Location = new System.Drawing.Point(0, 0);
			this.textLabel.Name = "textLabel";
			this.textLabel.Size = new System.Drawing.Size(173, 20);
			this.textLabel.TabIndex = 0;
			this.textLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.textLabel.UseMnemonic = false;
			// 
			// ActivityBar
			// 
			this.Controls.Add(textLabel);
			this.Name = "ActivityBar";
			this.Size = new System.Drawing.Size(173, 20);
			this.ResumeLayout(false);
		}

		
		// Call to rest the activity position
		public void Reset()
		{
			// A centre of 0 leaves only the trailing half of the band visible at the start edge.
			currentPos = 0;
			this.Invalidate();
		}


		#endregion


		#region Render Code

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);
			Graphics g = e.Graphics;

			if(this.Enabled)
			{
				// Because the control is Opaque, this fill is what clears the previous frame.
				g.FillRectangle(backgroundBrush, this.ClientRectangle);
				int length = GetActivityPartLength();
				// The clip is saved so the border, drawn after it is restored, is not clipped
				// away.
				Region oldClip = g.Clip;
			
				// clip if necessary
				if(BorderStyle == BorderStyle.Fixed3D || BorderStyle == BorderStyle.FixedSingle)
				{
					// The 2-pixel inset keeps the band from painting over either border style.
					Rectangle innerRect = new Rectangle(2, 2, this.Width - 4, this.Height - 4);
					g.SetClip(innerRect);
				}

				int activityLength = GetActivityLength();
				int BlockSize = BLOCK_SIZE + BLOCK_GAP;

				Rectangle rcPosition;
				if(IsHorizontal) rcPosition = new Rectangle(currentPos - length, 0,  length * 2, this.Height);
				else rcPosition = new Rectangle(0, currentPos - length,  this.Width, length * 2);
			
				// deal with case where end result will not have equal number of blocks
				if(ActivityRenderStyle == ActivityRenderStyle.Blocks || ActivityRenderStyle == ActivityRenderStyle.GradientBlocks)
				{
					if((activityLength % BlockSize) != 0)
					{
						// Example: length 122 with 14-pixel blocks leaves remainder 10, so the
						// band grows to 132 and is recentred on currentPos.
						activityLength = activityLength + (activityLength % BlockSize);
						if(IsHorizontal) rcPosition = new Rectangle(currentPos - activityLength / 2, 0,  activityLength, this.Height);
						else rcPosition = new Rectangle(0, currentPos - activityLength / 2,  this.Width, activityLength);
					}
				}


				switch(ActivityRenderStyle)
				{
						// solid blocks
					case ActivityRenderStyle.Solid:
					case ActivityRenderStyle.Blocks:
                        using (Brush brush = new SolidBrush(FillColor))
                        {
                            g.FillRectangle(brush, rcPosition);
                        }
						break;
					default:

						// gradient blocks and solid
						// draw the filled part

                        ColorBlend colorBlend1 = new ColorBlend(3);
                        // BackColor at both ends and FillColor in the middle make the band fade in
                        // and out. InterpolationColors overrides the two colours given to the
                        // brush constructor.
                        colorBlend1.Colors = new Color[] { BackColor, FillColor, BackColor };
                        colorBlend1.Positions = new float[] { 0.0f, 0.5f, 1.0f };

						using(LinearGradientBrush brush = new LinearGradientBrush(rcPosition, FillColor, BackColor, IsHorizontal ? LinearGradientMode.Horizontal : LinearGradientMode.Vertical))
						{

							brush.GammaCorrection = true;
							brush.InterpolationColors = colorBlend1;

							g.FillRectangle(brush, rcPosition);
						}

						break;
				}

				if(this.ActivityRenderStyle == ActivityRenderStyle.Blocks || this.ActivityRenderStyle == ActivityRenderStyle.GradientBlocks)
				{

					// draw 'BackColor' lines over the top
					using(Pen bgPen = new Pen(BackColor))
					{

						// Boundary lines start at the band's leading edge and repeat every 14
						// pixels. Each boundary is drawn at i and i + 1, giving the 2-pixel gap.
						int start = IsHorizontal ? rcPosition.Left : rcPosition.Top;
						int stop = IsHorizontal ? rcPosition.Right : rcPosition.Bottom;
				

						// draw out lines

						for(int i = start; i < stop; i+= BlockSize)
						{
							if(IsHorizontal)
							{
								g.DrawLine(bgPen, new Point(i, 0), new Point(i, this.Height - 1));
								g.DrawLine(bgPen, new Point(i + 1, 0), new Point(i + 1, this.Height - 1));
							}
							else
							{
								g.DrawLine(bgPen, new Point(0, i), new Point(this.Width  - 1, i));
								g.DrawLine(bgPen, new Point(0, i + 1), new Point(this.Width  - 1, i + 1));
							}
						}
					}
				}
		

				g.Clip = oldClip;
			}
			else
			{
				// A disabled bar draws no band and sets no clip.
				using(Brush disabledBrush = new SolidBrush(SystemColors.ControlDark))
				   g.FillRectangle(disabledBrush, this.ClientRectangle);
			}

		
			// The border is drawn last, over everything else. BorderStyle.None draws nothing.
			switch(BorderStyle)
			{
				case BorderStyle.Fixed3D:
					ControlPaint.DrawBorder3D(g, this.ClientRectangle, Border3DStyle.SunkenOuter);
					break;
				case BorderStyle.FixedSingle:
					g.DrawRectangle(outlinePen, 0, 0, this.Width - 1, this.Height - 1);
					break;
			}

			// The designer can still enable the timer through EnabledChanged, so painting in
			// design mode switches it off again.
			if(this.DesignMode && timer.Enabled)
				timer.Enabled = false;
        }

		#endregion
	}

	#endregion
}
